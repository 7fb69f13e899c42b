/*
 * Shows the device settings page bound to a supplied view model and writes a trace line each time
 * the page appears.
 */
using System.Diagnostics;
using AlveNia.Mobile.ViewModel;

namespace AlveNia.Mobile.Views;

public partial class DeviceSettingsView : ContentPage
{
    public DeviceSettingsView(DeviceSettingsViewModel deviceSettingsViewModel)
    {
        InitializeComponent();
        // Child elements created by InitializeComponent inherit this context for their bindings.
        BindingContext = deviceSettingsViewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        Trace.WriteLine($"[UI] {nameof(DeviceSettingsView)}: appearing");
    }
}
