/*
 * Edits the shared current project on a settings page and saves it. The constructor copies the
 * project's values into local observable fields, so edits stay local until CreateProject copies
 * them back through UpdateProject and saves. A failed save rolls the project back and shows a
 * localized alert chosen from the error text. A successful save refreshes the home list and
 * navigates to the home page. Changes to Name drive the save button and the name border color.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using AlveNia.Core.Model.Persistance;
using AlveNia.Mobile.Resources.Languages;
using AlveNia.Mobile.Views;

namespace AlveNia.Mobile.ViewModel;

[QueryProperty(nameof(ModemRef), nameof(ModemRef))]
public partial class ProjectSettingsViewModel : PageViewModel
{
    private readonly IShellService _shellService;
    private readonly IStateService _stateService;

    [ObservableProperty] public bool isBusy;
    [ObservableProperty] public bool isSaveBtnEnabled = true;
    [ObservableProperty] public string saveLabel = AppResources.Add_Project_Text_Button;
    [ObservableProperty] public Color projectNameBorder = Colors.LightGray;
    [ObservableProperty] public string modemRef;
    [ObservableProperty] private string _name;
    [ObservableProperty] private int _size;
    [ObservableProperty] private string _planting;
    [ObservableProperty] private string _location;
    [ObservableProperty] private bool _isStandBy;
    [ObservableProperty] private TimeSpan? _standbyStart;
    [ObservableProperty] private TimeSpan? _standbyDuration;
    [ObservableProperty] private bool _isValidChanged;

    public static string ViewName { get; set; }
    public ProjectViewModel Project { get; }

    public ProjectSettingsViewModel(ApplicationService appViewModel) : base(appViewModel)
    {
        _shellService = appViewModel.ShellService;
        _stateService = appViewModel.StateService;
        Project = appViewModel.CurrentProject;

        // Backing fields are set directly, so no change notifications fire here, and a null
        // Project yields empty defaults.
        _name = Project?.Name ?? string.Empty;
        _size = Project?.Size ?? 0;
        _planting = Project?.Planting ?? string.Empty;
        _location = Project?.Location ?? string.Empty;
        _isStandBy = Project?.IsStandBy ?? false;
        _standbyStart = Project?.StandByStart;
        _standbyDuration = Project?.StandByDuration;

        // A null Project falls into the update label, because only a non-null new project gets the
        // add label.
        SaveLabel = Project != null && Project.IsNew ?
            AppResources.Add_Project_Text_Button :
            AppResources.Add_Update_Project_Save;

        // Subscribing after the fields are filled keeps the initial values from running the
        // handler.
        PropertyChanged += OnPropertyChanged;
    }

    private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // A name counts as valid from three characters: "ab" gives a red border and a disabled
        // button, while "abc" gives a gray border and an enabled button.
        if (e.PropertyName == nameof(Name))
        {
            ProjectNameBorder = Name.Length >= 3 ? Colors.LightGray : Colors.Red;
            IsSaveBtnEnabled = Name.Length > 2;
            IsValidChanged = false;
            return;
        }
        // Any property other than Name sets IsValidChanged to true.
        IsValidChanged = true;
    }

    public void OnAppearing()
    {
    }

    [RelayCommand]
    public async Task CreateProject()
    {
        Project.Validate();
        // Busy state and the saving label are shown before any awaited work starts.
        IsBusy = true;
        IsSaveBtnEnabled = false;
        SaveLabel = AppResources.Add_Update_Project_Saving;

        UpdateProject();

        // HasErrors is checked after UpdateProject has copied the edited fields, and the user is
        // told the name is empty.
        if (Project.HasErrors)
        {
            IsBusy = false;
            SaveLabel = AppResources.Add_Update_Project_Save;
            IsSaveBtnEnabled = true;
            await _shellService.DisplayAlert(AppResources.Alert_Title_Error, AppResources.Project_Empty_Name_Message, AppResources.Alert_Button_OK);
            ProjectNameBorder = Colors.Red;
            return;
        }

        // IsNew decides the path: an existing project is only refreshed in the home list, while a
        // new one may also be added to it.
        if (!Project.IsNew)
        {
            await SaveExistingProject();
        }
        else
        {
            await SaveNewProject();
        }
    }

    private void UpdateProject()
    {
        Project.Name = Name;
        Project.Size = Size;
        Project.Planting = Planting;
        Project.Location = Location;
        Project.IsStandBy = IsStandBy;
        // Standby times are kept only when standby is on and a value was entered. For example,
        // IsStandBy false with a start of 06:00 stores TimeSpan.Zero.
        Project.StandByStart = StandbyStart.HasValue && IsStandBy != false ? StandbyStart.Value : TimeSpan.Zero;
        Project.StandByDuration = StandbyDuration.HasValue && IsStandBy != false ? StandbyDuration.Value : TimeSpan.Zero;
    }

    private async Task SaveExistingProject()
    {
        if (await TrySaveProject(AppResources.Add_Update_Project_Save))
        {
            await AppViewModel.HomeView.RefreshProjectsAsync();
            await NavigateToHomePage(AppResources.Add_Update_Project_Save);
        }
    }

    private async Task SaveNewProject()
    {
        if (await TrySaveProject(AppResources.Add_Project_Text_Button))
        {
            // The new project is added to the home list only when no ModemRef arrived through the
            // query.
            if (string.IsNullOrEmpty(ModemRef))
                AppViewModel.HomeView.Projects.Add(new ProjectItemViewModel(AppViewModel, Project));
            AppViewModel.DestroySharedViewsBindings();
            await AppViewModel.HomeView.RefreshProjectsAsync();
            await NavigateToHomePage(AppResources.Add_Project_Text_Button);
        }
    }

    private async Task<bool> TrySaveProject(string saveLabel)
    {
        var result = await Project.Save();
        // Anything but ValidationResult.Success counts as failure, including a null result. The
        // error text is wrapped in an Exception for mapping, and the project is rolled back after
        // the alert.
        if (result != ValidationResult.Success)
        {
            await HandleSaveException(new Exception(result?.ErrorMessage), saveLabel);
            Project.RollbackChanges();
            return false;
        }
        return true;
    }

    private async Task HandleSaveException(Exception ex, string saveLabel)
    {
        SetBusyState(false, saveLabel);
        // Known error codes map to localized messages; any other text, including an empty one,
        // falls back to the external-error alert.
        var message = ex.Message switch
        {
            "Unauthorized_Account" => AppResources.Alert_Account_Unauthorized,
            "User_Unidentified" => AppResources.Alert_User_Unidentified,
            "Not_Found" => AppResources.Alert_Project_Not_Found,
            "project_invalid" => AppResources.Alert_Invalid_Project,
            "device_invalid" => AppResources.Alert_Invalid_Device,
            "Wrong_Modem_Or_Device_Status" => AppResources.Alert_Wrong_Modem_Or_Device_Status,
            _ => AppResources.Alert_External_Error
        };
        await _shellService.DisplayAlert(AppResources.Alert_Title_Error, message, AppResources.Alert_Button_OK);
    }

    private async Task NavigateToHomePage(string saveLabel)
    {
        AppViewModel.PreviousView = nameof(ProjectSettingsPage);
        AppViewModel.DestroySharedViewsBindings();
        await _shellService.GoToAsync(nameof(HomePage));
        // The busy state is cleared only after navigation finishes, restoring the label given by
        // the caller.
        SetBusyState(false, saveLabel);
    }

    private void SetBusyState(bool isBusy, string label)
    {
        IsBusy = isBusy;
        SaveLabel = label;
        IsSaveBtnEnabled = !isBusy;
    }

    [RelayCommand]
    public async Task GoBack()
    {
        // Going back copies no fields into Project, so unsaved edits never reach it.
        AppViewModel.PreviousView = nameof(ProjectSettingsPage);
        await _shellService.GoToAsync(nameof(HomePage));
    }
}
