using System;
using System.Windows;
using System.Windows.Interop;

namespace Application_Network_TestPatterns
{
    /// <summary>
    /// Lets the user resize a borderless window by dragging its edges and corners. It spans the
    /// whole window and answers the window's hit test near the edges, so it takes no clicks from
    /// the content laid over it.
    /// </summary>
    public class WindowResizeBorder : FrameworkElement
    {
        private const int WM_NCHITTEST = 0x0084;
        private const int HTLEFT = 10;
        private const int HTRIGHT = 11;
        private const int HTTOP = 12;
        private const int HTBOTTOM = 15;
        private const double EdgeWidth = 6;

        public WindowResizeBorder()
        {
            IsHitTestVisible = false;
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoaded;
            var source = PresentationSource.FromVisual(this) as HwndSource;
            if (source != null)
            {
                source.AddHook(WndProc);
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg != WM_NCHITTEST)
                return IntPtr.Zero;

            var window = Window.GetWindow(this);
            if (window == null || window.WindowState != WindowState.Normal)
                return IntPtr.Zero;

            // lParam holds the pointer's screen position, x in the low word and y in the high one.
            var position = lParam.ToInt64();
            var point = PointFromScreen(new Point((short)(position & 0xFFFF), (short)((position >> 16) & 0xFFFF)));

            // The corners follow their edges: HTTOPLEFT is HTTOP + 1, HTTOPRIGHT HTTOP + 2, and
            // the same from HTBOTTOM.
            var hit = point.Y < EdgeWidth ? HTTOP : point.Y >= ActualHeight - EdgeWidth ? HTBOTTOM : 0;
            if (point.X < EdgeWidth)
            {
                hit = hit == 0 ? HTLEFT : hit + 1;
            }
            else if (point.X >= ActualWidth - EdgeWidth)
            {
                hit = hit == 0 ? HTRIGHT : hit + 2;
            }

            if (hit == 0)
                return IntPtr.Zero;

            handled = true;
            return new IntPtr(hit);
        }
    }
}
