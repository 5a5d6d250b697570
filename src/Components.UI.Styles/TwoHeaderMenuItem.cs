/*
 * A MenuItem with a second string header, Header2, and its own default style key so a template for
 * this type can show it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Components.UI.Styles;

public class TwoHeaderMenuItem : MenuItem
{
    /// <summary>
    /// Defaults to an empty string rather than null.
    /// </summary>
    public static readonly DependencyProperty Header2Property =
        DependencyProperty.Register(
            "Header2",
            typeof(string),
            typeof(TwoHeaderMenuItem),
            new UIPropertyMetadata(""));

    static TwoHeaderMenuItem()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(TwoHeaderMenuItem), new FrameworkPropertyMetadata(typeof(TwoHeaderMenuItem)));
    }

    public string Header2
    {
        get => (string)GetValue(Header2Property);
        set => SetValue(Header2Property, value);
    }
}
