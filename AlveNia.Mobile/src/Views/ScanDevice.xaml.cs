/*
 * Shows the scan page bound to the injected ScanDeviceViewModel. It passes the page's appearance,
 * back presses and each edit of the modem and device entries on to that view model.
 */
using AlveNia.Mobile.ViewModel;

namespace AlveNia.Mobile.Views;

public partial class ScanDevice : ContentPage
{
    public ScanDevice(ScanDeviceViewModel VM)
    {
        InitializeComponent();
        BindingContext = VM;
    }

    private ScanDeviceViewModel ViewModel => (ScanDeviceViewModel)BindingContext;

    protected override void OnAppearing()
    {
        base.OnAppearing();
        ViewModel.OnAppearing();
    }

    protected override bool OnBackButtonPressed()
    {
        ViewModel.GoBackCommand.Execute(null);
        // Returning true stops the system's own back navigation, so GoBackCommand alone decides
        // what happens.
        return true;
    }

    // Typing checks the reference as it goes, which enables or disables the button.
    private void ModemEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        ViewModel.ManualModemEnteredCommand.Execute(e.NewTextValue);
    }

    private void DeviceEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Checks the device reference on each keystroke, just as the modem entry does.
        ViewModel.ManualDeviceEnteredCommand.Execute(e.NewTextValue);
    }
}
