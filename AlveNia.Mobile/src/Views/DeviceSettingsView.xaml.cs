/*
 * Code-behind for a XAML page whose constructor only builds its layout.
 */
using AlveNia.Mobile.ViewModel;

namespace AlveNia.Mobile.Views;

public partial class DeviceSettingsView : ContentPage
{
    public DeviceSettingsView()
    {
        // Builds the controls declared in the page's XAML.
        InitializeComponent();
    }
}
