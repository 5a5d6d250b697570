/*
 * A ContextMenu that, on its first opening outside the designer, finds the Popup hosting it. If
 * that popup allows transparency, it turns transparency off and closes the menu, then reopens it
 * at idle priority.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;

namespace Components.UI.Styles;

public class SafeContextMenu : ContextMenu
{
    public SafeContextMenu()
    {
        if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
        {
            Opened += SafeContextMenuOpened;
        }
    }

    static SafeContextMenu()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SafeContextMenu), new FrameworkPropertyMetadata(typeof(SafeContextMenu)));
    }

    private void SafeContextMenuOpened(object sender, RoutedEventArgs e)
    {
        {
            // Climbs to the visual root. frameworkElement ends as that root if the root is a
            // FrameworkElement, else null, and the root's logical Parent is taken as the hosting
            // Popup.
            Visual? visual = sender as ContextMenu;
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
                // Assigning the property to itself stores its current effective target as a local
                // value before the popup is changed.
                popup.PlacementTarget = popup.PlacementTarget;
                popup.AllowsTransparency = false;
                e.Handled = true;
                (sender as ContextMenu)!.IsOpen = false;
                Application.Current.Dispatcher.BeginInvoke((Action)(() => { (sender as ContextMenu)!.IsOpen = true; }), DispatcherPriority.ApplicationIdle, null);
            }
        }
        // Runs on every path, so only the first Opened is handled. It detaches before the queued
        // reopen fires, so that reopen does not repeat the check.
        Opened -= SafeContextMenuOpened;
    }
}
