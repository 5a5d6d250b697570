/*
 * Extends OnyxButton with a numeric range and value, two brushes and an error flag, all as
 * dependency properties so a style or template can bind to them. A static constructor points the
 * default style key at this type, so WPF looks up this type's own theme style. No property has a
 * change or coerce callback, so each value is stored exactly as set.
 */
using System.Windows;
using System.Windows.Media;

namespace Components.UI.Styles;

public class OnyxButtonExtended : OnyxButton
{
    /// <summary>
    /// Registered without coercion, so nothing keeps Value between MinValue and MaxValue. The
    /// defaults of 0, 100 and 50 put Value at the midpoint of the 0 to 100 range.
    /// </summary>
    public static readonly DependencyProperty MinValueProperty =
        DependencyProperty.Register("MinValue", typeof(double), typeof(OnyxButtonExtended),
            new UIPropertyMetadata(0.0));

    public double MinValue
    {
        get => (double)GetValue(MinValueProperty);
        set => SetValue(MinValueProperty, value);
    }

    public static readonly DependencyProperty MaxValueProperty =
        DependencyProperty.Register("MaxValue", typeof(double), typeof(OnyxButtonExtended),
            new UIPropertyMetadata(100.0));

    public double MaxValue
    {
        get => (double)GetValue(MaxValueProperty);
        set => SetValue(MaxValueProperty, value);
    }

    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register("Value", typeof(double), typeof(OnyxButtonExtended),
            new UIPropertyMetadata(50.0));

    public double Value
    {
        get => (double)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    /// <summary>
    /// Both brushes default to null until they are set directly or supplied by a style.
    /// </summary>
    public static readonly DependencyProperty ProgressBrushProperty =
        DependencyProperty.Register("ProgressBrush", typeof(Brush), typeof(OnyxButtonExtended),
            new UIPropertyMetadata(null));

    public Brush ProgressBrush
    {
        get => (Brush)GetValue(ProgressBrushProperty);
        set => SetValue(ProgressBrushProperty, value);
    }

    public static readonly DependencyProperty ErrorBrushProperty =
        DependencyProperty.Register("ErrorBrush", typeof(Brush), typeof(OnyxButtonExtended),
            new UIPropertyMetadata(null));

    public Brush ErrorBrush
    {
        get => (Brush)GetValue(ErrorBrushProperty);
        set => SetValue(ErrorBrushProperty, value);
    }

    public static readonly DependencyProperty IsErrorProperty =
        DependencyProperty.Register("IsError", typeof(bool), typeof(OnyxButtonExtended),
            new UIPropertyMetadata(false));

    public bool IsError
    {
        get => (bool)GetValue(IsErrorProperty);
        set => SetValue(IsErrorProperty, value);
    }

    /// <summary>
    /// Without this override the control would keep the base type's default style key and be drawn
    /// with that style.
    /// </summary>
    static OnyxButtonExtended()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(OnyxButtonExtended),
            new FrameworkPropertyMetadata(typeof(OnyxButtonExtended)));
    }
}
