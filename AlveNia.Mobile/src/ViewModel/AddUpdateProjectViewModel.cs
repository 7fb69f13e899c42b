/*
 * Backs a page that either adds or edits a project for an account, taking ProjectId, AccountId and
 * ModemRef as Shell query parameters. OnAppearing must run first. It looks up ProjectId in the
 * project list held by the state service and, if it finds one, copies that project's fields into
 * the bound properties. CreateProject checks the name and then takes one of two paths. It either
 * writes the edits onto that same project object and calls UpdateProject, or it builds a new
 * Project and calls CreateProject. On success both paths go to HomePage with the account id; on
 * failure they show an alert and re-enable the button.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System;
using AlveNia.Core.Model.Schedule.Services;
using AlveNia.Infra.Contracts.UI;
using AlveNia.Mobile.Resources.Languages;
using AlveNia.Mobile.Views;

namespace AlveNia.Mobile.ViewModel;


using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

using AlveNia.Core.Model.Persistance;
using AlveNia.Core.Model.Schedule;



[QueryProperty(nameof(ProjectId), "ProjectId")]
[QueryProperty(nameof(AccountId), "AccountId")]
[QueryProperty(nameof(ModemRef), "ModemRef")]
public partial class AddUpdateProjectViewModel: ObservableObject
{
    private readonly INavigationService _navigationService;
    private readonly IProjectService _projectService;
    private readonly IStateService _stateService;
    
    /// <summary>
    /// Set to false when CreateProject starts and back to true on every exit path: the empty-name
    /// case, a failed update or create, and after a successful navigation.
    /// </summary>
    [ObservableProperty]
    public bool isSaveBtnEnabled = true;
    
    [ObservableProperty]
    public string accountId;
    
    [ObservableProperty]
    public bool isBusy;
    
    [ObservableProperty]
    public string saveLabel = AppResources.Add_Project_Text_Button;
    
    [ObservableProperty]
    public string modemRef;

    [ObservableProperty]
    public ObservableCollection<Project> projects;

    [ObservableProperty]
    public string name;

    [ObservableProperty]
    public int projectSize;

    [ObservableProperty]
    public string projectPlanting;
    
    /// <summary>
    /// Turns red after a save is tried with an empty or whitespace-only name; nothing in this class
    /// sets it back to light gray.
    /// </summary>
    [ObservableProperty]
    public Color projectNameBorder = Colors.LightGray;

    [ObservableProperty]
    public string projectLocation;

    [ObservableProperty]
    public string projectId;

    [ObservableProperty] 
    public Project project;

    public AddUpdateProjectViewModel(
        INavigationService navigationService,
        IProjectService projectService,
        IStateService stateService)
    {
        _navigationService = navigationService;
        _projectService = projectService;
        _stateService = stateService;
    }
    
    internal virtual async Task OnAppearing()
    {
        // Ids are compared as strings, so ProjectId must equal Project.Id.ToString() exactly. A
        // null or unknown ProjectId leaves Project null, which keeps the page in add mode.
        Project = _stateService.Projects.FirstOrDefault(project => project.Id.ToString() == ProjectId);

        if (Project == null)
        {
            SaveLabel = AppResources.Add_Project_Text_Button;
        }
        else
        {
            SaveLabel = AppResources.Add_Update_Project_Save;
            Name = Project.Name;
            ProjectSize = Project.Size;
            ProjectLocation = Project.Location;
            ProjectPlanting = Project.Planting;
        }
    }

    [RelayCommand]
    async Task CreateProject()
    {
        IsBusy = true;
        IsSaveBtnEnabled = false;
        SaveLabel = AppResources.Add_Update_Project_Saving;

        // Whitespace-only names count as empty. The label restored here uses the same test as the
        // branch below, so it matches the mode the save would have used.
        if (string.IsNullOrWhiteSpace(Name))
        {
            IsBusy = false;
            SaveLabel = string.IsNullOrEmpty(ProjectId) || Project == null ? AppResources.Add_Project_Text_Button : AppResources.Add_Update_Project_Save;
            IsSaveBtnEnabled = true;

            await Shell.Current.DisplayAlert(AppResources.Alert_Title_Error,
                AppResources.Project_Empty_Name_Message, AppResources.Alert_Button_OK);
            ProjectNameBorder = Colors.Red;
            return;
        }

        // Edit mode needs ProjectId and the Project that OnAppearing loaded for it; without that
        // project the page shows the add label and creates one.
        if (!string.IsNullOrEmpty(ProjectId) && Project != null)
        {
            // Project is the instance taken from the state service's list, so the field changes
            // below show up there at once; this tuple is the snapshot the catch block restores.
            // Project.ProjectSchedule must be non-null when this line runs.
            var saved = (Project.Name, Project.Size, Project.Planting, Project.Location, Project.ProjectSchedule.ScheduleVersion, Project.ProjectSchedule.TimeLine, Project.ProjectSchedule.OriginTime);
            Project.Name = Name;
            Project.Size = ProjectSize;
            Project.Planting = ProjectPlanting;
            Project.Location = ProjectLocation;
            // Each edit raises the version by one, so 3 becomes 4. TimeLine and OriginTime are
            // reset to the same fixed values that a new project gets.
            Project.ProjectSchedule.ScheduleVersion++;
            Project.ProjectSchedule.TimeLine = 604800;
            Project.ProjectSchedule.OriginTime = 1714867200;
            
            try
            {
                await _projectService.UpdateProject(AccountId, Project);
            }
            catch (Exception e)
            {
                // The edits made above are rolled back, so the shared project keeps its saved values.
                (Project.Name, Project.Size, Project.Planting, Project.Location, Project.ProjectSchedule.ScheduleVersion, Project.ProjectSchedule.TimeLine, Project.ProjectSchedule.OriginTime) = saved;
                Console.WriteLine(e);
                await Shell.Current.DisplayAlert(AppResources.Alert_Title_Error,
                    AppResources.Alert_External_Error, AppResources.Alert_Button_OK);
                IsBusy = false;
                SaveLabel = AppResources.Add_Update_Project_Save;
                IsSaveBtnEnabled = true;
                
                return;
            }
            
            var newState = new Dictionary<string, object>
            {
                { "AccountId", AccountId },
            };

            // The busy state is cleared only after GoToAsync finishes, so the page stays busy
            // while the navigation runs.
            await Shell.Current.GoToAsync("HomePage", newState);
            IsBusy = false;
            SaveLabel = AppResources.Add_Update_Project_Save;
            IsSaveBtnEnabled = true;
        }
        else
        {
            // Replaces whatever OnAppearing found; on this path it was null or ProjectId was
            // empty.
            Project = new Project();

            if (!string.IsNullOrEmpty(ModemRef))
            {
                // Convert.ToInt64 throws for text that is not a whole number within the long
                // range. With no ModemRef, Modem is never set on the new project.
                long modemReferenceLong = Convert.ToInt64(ModemRef);
                
                Project.Modem = new Modem
                {
                    ModemReference = modemReferenceLong
                };
            }

            Project.Name = Name;
            Project.Size = ProjectSize;
            Project.Planting = ProjectPlanting;
            Project.Location = ProjectLocation;
            
            // New projects start at version 0, and each later update through the edit path
            // increments it.
            Project.ProjectSchedule = new ProjectSchedule
            {
                ScheduleVersion = 0,
                TimeLine = 604800,
                OriginTime = 1714867200,
            };

            try
            {
                await _projectService.CreateProject(AccountId, Project);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                await Shell.Current.DisplayAlert(AppResources.Alert_Title_Error,
                    AppResources.Alert_External_Error, AppResources.Alert_Button_OK);
                IsBusy = false;
                SaveLabel = AppResources.Add_Project_Text_Button;
                IsSaveBtnEnabled = true;
                
                return;
            }

            var newState = new Dictionary<string, object>
            {
                { "AccountId", AccountId },
            };

            await Shell.Current.GoToAsync("HomePage", newState);
            
            IsBusy = false;
            SaveLabel = AppResources.Add_Project_Text_Button;
            IsSaveBtnEnabled = true;
        }
    }

    [RelayCommand]
    async Task GoBack()
    {
        // Leaves without saving or clearing the bound fields and passes only the account id back
        // to HomePage.
        var newState = new Dictionary<string, object>
        {
            { "AccountId", AccountId },
        };

        await Shell.Current.GoToAsync("HomePage", newState);
    }
}
