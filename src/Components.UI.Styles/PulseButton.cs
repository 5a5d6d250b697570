/*
 * A ToggleButton with one extra flag, IsPulsing, and its own default style key so a theme style
 * for this type is used.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Components.UI.Styles;

public class PulseButton : ToggleButton
{
    /// <summary>
    /// Defaults to false and has no change callback; only styles or bindings react to it.
    /// </summary>
    public static readonly DependencyProperty IsPulsingProperty =
        DependencyProperty.Register(
            "IsPulsing",
            typeof(bool),
            typeof(PulseButton),
            new UIPropertyMetadata(false));

    static PulseButton()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(PulseButton), new FrameworkPropertyMetadata(typeof(PulseButton)));
    }

    public bool IsPulsing
    {
        get => (bool)GetValue(IsPulsingProperty);
        set => SetValue(IsPulsingProperty, value);
    }
}
