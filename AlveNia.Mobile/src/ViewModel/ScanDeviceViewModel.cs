/*
 * Drives a screen where the user types or scans a numeric reference for either a modem or a
 * device; OnAppearing picks which one from the previous view name. Manual entry and QR detection
 * both run IsInRange, which sets the field's border colour and its button-enable flag.
 * TakeModemRef checks the modem against the home view's projects, fetches it through the state
 * service, stores it on the project and navigates on. TakeDeviceRef rejects duplicates or a
 * project without a modem, then creates a new device and opens its settings. Failures are thrown
 * as exceptions whose message text is mapped to a localized alert.
 */
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AlveNia.Core.Model.Persistance;
using AlveNia.Mobile.Resources.Languages;

namespace AlveNia.Mobile.ViewModel;
public partial class ScanDeviceViewModel : PageViewModel
{
    private readonly IShellService _shellService;
    private readonly IStateService _stateService;
    public static string ViewName { get; set; }

    [ObservableProperty]
    public string modemRef;

    [ObservableProperty]
    public string deviceRef;

    [ObservableProperty]
    public Color modemBorderColor = Colors.LightGray;

    [ObservableProperty]
    public Color deviceBorderColor = Colors.LightGray;

    [ObservableProperty]
    public bool isDeviceButtonEnable;

    [ObservableProperty]
    public bool isModemButtonEnable;

    [ObservableProperty]
    public bool isDevice;

    [ObservableProperty]
    public bool isModem;
    public ScanDeviceViewModel(ApplicationService appViewModel) : base(appViewModel)
    {
        _shellService = appViewModel.ShellService;
        _stateService = appViewModel.StateService;
        // The project reference is captured once here, so a later change to CurrentProject is not
        // seen by this view model.
        Project = appViewModel.CurrentProject;
    }

    public ProjectViewModel Project { get; }

    internal virtual void OnAppearing()
    {
        var previousView = AppViewModel.PreviousView;
        // Any other previous view, including null, puts the screen in modem mode.
        IsDevice = previousView == "ProjectDevicesView" || previousView == "DeviceSettingsView";
        IsModem = !IsDevice;
    }

    [RelayCommand]
    public void ManualModemEntered(string value)
    {
        // Null input leaves the stored reference, border and button state unchanged.
        if (value is null) return;
        // The value is stored even when out of range, so the field keeps what was typed while the
        // border turns red.
        ModemRef = value;
        if (IsInRange(value))
        {
            ModemBorderColor = Colors.LightGray;
            IsModemButtonEnable = true;
        }
        else
        {
            ModemBorderColor = Colors.Red;
            IsModemButtonEnable = false;
        }
    }

    [RelayCommand]
    public void ManualDeviceEntered(string value)
    {
        if (value is null) return;
        DeviceRef = value;
        if (IsInRange(value))
        {
            DeviceBorderColor = Colors.LightGray;
            IsDeviceButtonEnable = true;
        }
        else
        {
            DeviceBorderColor = Colors.Red;
            IsDeviceButtonEnable = false;
        }
    }

    public static bool IsInRange(string value)
    {
        // Any string longer than 15 characters is rejected before parsing is tried.
        if (value.Length > 15) return false;

        if (!ulong.TryParse(value, out ulong val)) return false;
        // The bounds are hex literals but the text is parsed as decimal, so the accepted range is
        // 16777216 through 281474976710655; "16777215" is rejected, as is "281474976710656"
        // although it is only 15 characters.
        if (val < 0X1000000 || val > 0XFFFFFFFFFFFF) return false;

        return true;
    }

    [RelayCommand]
    public async Task QRCodeDetected(string value)
    {
        // The property updates are run through the shell dispatcher rather than on the calling
        // thread.
        await Shell.Current.Dispatcher.DispatchAsync(() =>
        {
            Color qrBorderColor;
            bool isButtonEnable;
            if (IsInRange(value))
            {
                qrBorderColor = Colors.LightGray;
                isButtonEnable = true;
            } 
            else
            {
                qrBorderColor = Colors.Red;
                isButtonEnable = false;
            }
            // The mode set in OnAppearing decides which field receives the scanned value.
            if (IsDevice)
            {
                DeviceRef = value;
                DeviceBorderColor = qrBorderColor;
                IsDeviceButtonEnable = isButtonEnable;
            }
            else
            {
                ModemRef = value;
                ModemBorderColor = qrBorderColor;
                IsModemButtonEnable = isButtonEnable;
            } 
        });
    }

    [RelayCommand]
    public async Task TakeModemRef()
    {
        // Every path below closes this overlay: the parse failure, the success branch and the
        // catch.
        var waitingOverlay = _shellService.ShowWaitingOverlay();

        // Only parseability is checked here; the IsInRange bounds are not applied again.
        if (!ulong.TryParse(ModemRef, out ulong modemReference))
        {
            waitingOverlay.Close();
            await Shell.Current.DisplayAlert(AppResources.Alert_Title_Error, AppResources.Alert_Invalid_Modem, AppResources.Alert_Button_OK);
            return;
        }

        try
        {
            // Throws "Already_Assigned" before any fetch; the catch turns it into the matching
            // alert.
            CheckExistance(modemReference);
            await _stateService.GetModem(modemReference);
            // Set only after GetModem returns without throwing; the catch clears it again if
            // saving or navigation fails.
            Project.ModemId = modemReference;

            var prms = new Dictionary<string, object>();
            if (AppViewModel.PreviousView == "CreateProjectInvite")
            {
                // The text reference, not the parsed number, is passed on, and the project is not
                // saved on this path.
                prms.Add("ModemRef", ModemRef);
                await _shellService.GoToAsync(ProjectSettingsViewModel.ViewName, prms);
            }
            else
            {
                // A failed validation becomes an exception carrying its error message, which
                // HandleExceptionAsync maps to the generic external-error alert unless that text
                // equals one of its codes.
                if (await Project.Save() is var result && result != ValidationResult.Success) throw new Exception(result.ErrorMessage);
                // Recorded before navigating so the next view can tell where it came from.
                AppViewModel.PreviousView = "ScanDevice";
                await _shellService.GoToAsync("HomePage");
            }
            waitingOverlay.Close();
        }
        catch (Exception ex)
        {
            waitingOverlay.Close();
            // Cleared even when the failure happened before ModemId was set.
            Project.ModemId = null;
            await HandleExceptionAsync(ex);
        }
    }

    void CheckExistance(ulong modemReference)
    {
        // Gathers the ModemId of every project on the home view; a match means the modem belongs
        // to some project already.
        var projectModemIDs = AppViewModel.HomeView.Projects.Select(prj => prj.Project.ModemId).ToHashSet();
        if (projectModemIDs.Contains(modemReference))
            throw new Exception("Already_Assigned");

    }
    private async Task HandleExceptionAsync(Exception ex)
    {
        string exceptionMsg;
        // Matching is on the exact message text; several codes share one alert, and any other
        // message falls to the external-error alert.
        switch (ex.Message)
        {
            case "Modem_NotFound":
                exceptionMsg = AppResources.Alert_Modem_Notfound;
                break;
            case "Invalid_Modem":
                exceptionMsg = AppResources.Alert_Invalid_Modem;
                break;
            case "Already_Assigned":
                exceptionMsg = AppResources.Alert_Modem_Assigned;
                break;
            case "Already_Paired":
                exceptionMsg = AppResources.Alert_Device_Exist;
                break;
            case "Device_NotFound":
                exceptionMsg = AppResources.Alert_Device_Notfound;
                break;
            case "Modem_IsNull":
                exceptionMsg = AppResources.Alert_Invalid_Modem;
                break;
            case "Device_IsNull":
                exceptionMsg = AppResources.Alert_Device_Notfound;
                break;
            case "Invalid_State":
                exceptionMsg = AppResources.Alert_Device_State;
                break;
            case "Invalid_State_Or_User_Manager":
                exceptionMsg = AppResources.Alert_Device_State;
                break;
            case "no_modem_assigned":
                exceptionMsg = AppResources.Alert_Invalid_Modem;
                break;
            case "Modem_Already_Assigned":
                exceptionMsg = AppResources.Alert_Non_Pairable_Device;
                break;
            case "Device_Already_Paired":
                exceptionMsg = AppResources.Alert_Non_Pairable_Device;
                break;
            case "Device_Non_Pairable":
                exceptionMsg = AppResources.Alert_Non_Pairable_Device;
                break;
            case "Modem_Non_Assignable":
                exceptionMsg = AppResources.Alert_Non_Pairable_Device;
                break;
            default:
                exceptionMsg = AppResources.Alert_External_Error;
                break;
        }
        await Shell.Current.DisplayAlert(AppResources.Alert_Title_Error, exceptionMsg, AppResources.Alert_Button_OK);
    }

    [RelayCommand]
    public async Task TakeDeviceRef()
    {
        ulong deviceId = ulong.Parse(DeviceRef);
        var waitingOverlay = _shellService.ShowWaitingOverlay();
        try
        {
            // A count above zero means the project already holds a device with this Id.
            int deviceCount = Project.Devices.Count(device => device.Id == deviceId);
            if (deviceCount > 0)
                throw new Exception("Already_Paired");

            // A device is only added once the project has a modem; this is checked before the
            // device is fetched.
            if (Project.ModemId is null)
                throw new Exception("no_modem_assigned");

            var device = await _stateService.GetDevice(deviceId);
            // The fetched MAC and type seed a new device that becomes the project's current device
            // for the settings view.
            Project.CurrentDevice = Project.CreateNewDevice(device.MAC, device.Type);

            waitingOverlay.Close();
            await AppViewModel.OpenViewAsync(DeviceSettingsViewModel.ViewName);
        }
        catch (Exception ex)
        {
            waitingOverlay.Close();
            await HandleExceptionAsync(ex);
        }
    }


    [RelayCommand]
    public async Task GoBack()
    {
        // The current device is cleared before leaving, whichever destination the mode selects.
        Project.CurrentDevice = DeviceViewModel.None;
        AppViewModel.PreviousView = "ScanDevice";
        if (IsDevice)
            await AppViewModel.OpenProjectDevicesAsync(Project);
        else
            await _shellService.GoToAsync("HomePage");
    }
}
