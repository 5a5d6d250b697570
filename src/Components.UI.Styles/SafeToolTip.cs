/*
 * Applies the context-menu logic to a ToolTip. On its first opening it finds its host Popup and,
 * if transparency is allowed, turns it off, moves the popup up by 2 units, and closes the tooltip
 * to reopen it later.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace Components.UI.Styles;

public class SafeToolTip : ToolTip
{
    public SafeToolTip()
    {
        if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
        {
            Opened += SafeToolTipOpened;
        }
    }

    static SafeToolTip()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SafeToolTip), new FrameworkPropertyMetadata(typeof(SafeToolTip)));
    }

    private void SafeToolTipOpened(object sender, RoutedEventArgs e)
    {
        {
            Visual? visual = sender as ToolTip;
            FrameworkElement? frameworkElement = null;

            while (visual is not null)
            {
                frameworkElement = visual as FrameworkElement;
                visual = VisualTreeHelper.GetParent(visual) as Visual;
            }

            Popup? popup = null;

            if (frameworkElement is not null)
            {
                popup = frameworkElement.Parent as Popup;
            }

            if (popup is not null && popup.AllowsTransparency == true)
            {
                popup.PlacementTarget = popup.PlacementTarget;
                popup.VerticalOffset = -2;
                popup.AllowsTransparency = false;
                e.Handled = true;
                (sender as ToolTip)!.IsOpen = false;

                // Runs after the close, so it reopens only if a placement target still exists and
                // the mouse is over it; otherwise the tooltip stays closed.
                void Reopen() {
                    if (popup.PlacementTarget is not null && popup.PlacementTarget.IsMouseOver == true)
                    {
                        ((sender as ToolTip)!).IsOpen = true;
                    }
                }
                // Queues on this tooltip's dispatcher when called from its thread, else on the
                // application dispatcher. ApplicationIdle waits until higher-priority work is
                // done.
                if (Dispatcher.CheckAccess())
                {
                    Dispatcher.BeginInvoke((Action)Reopen, DispatcherPriority.ApplicationIdle);
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke((Action)Reopen, DispatcherPriority.ApplicationIdle);
                }
            }
        }
        // Detached on every path, so the check runs once per instance and the queued reopen does
        // not trigger it again.
        Opened -= SafeToolTipOpened;
    }
}
