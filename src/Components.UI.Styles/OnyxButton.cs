using System.Windows;
using System.Windows.Controls;

namespace Components.UI.Styles;

/// <summary>
/// Button drawn by the library's theme (Themes/Generic.xaml).
/// </summary>
public class OnyxButton : Button
{
    static OnyxButton()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(OnyxButton), new FrameworkPropertyMetadata(typeof(OnyxButton)));
    }
}
