using System.Windows;
using System.Windows.Controls.Primitives;

namespace Components.UI.Styles;

/// <summary>
/// Toggle button drawn by the library's theme (Themes/Generic.xaml).
/// </summary>
public class OnyxToggleButton : ToggleButton
{
    static OnyxToggleButton()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(OnyxToggleButton), new FrameworkPropertyMetadata(typeof(OnyxToggleButton)));
    }
}
