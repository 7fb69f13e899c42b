using CommunityToolkit.Mvvm.Input;
using AlveNia.Mobile.Resources.Languages;

namespace AlveNia.Mobile.ViewModel;

/// <summary>
/// An item of the project page's device list, with its swipe commands.
/// </summary>
public partial class DeviceItemViewModel
{
    private readonly ApplicationService _appViewModel;

    public DeviceItemViewModel(ApplicationService appViewModel, DeviceViewModel device)
    {
        _appViewModel = appViewModel;
        Device = device;
    }

    public DeviceViewModel Device { get; }

    /// <summary>
    /// No server call identifies a device, so this shows what identifies it.
    /// </summary>
    [RelayCommand]
    private Task Identify() => _appViewModel.ShellService.DisplayAlert(AppResources.Context_Menu_Identify,
        $"{Device.Name}\n{AppResources.Device_Type_Label}: {Device.Type}\n{AppResources.Device_Settings_Serial_Number_Text}: {Device.Id}",
        AppResources.Alert_Button_OK);

    /// <summary>
    /// Opens the device's settings, where its pump link is set.
    /// </summary>
    [RelayCommand]
    private async Task OpenConnectionMenu()
    {
        _appViewModel.CurrentProject!.CurrentDevice = Device;
        Device.BeginEditSettings();
        await _appViewModel.OpenViewAsync(DeviceSettingsViewModel.ViewName);
    }
}
