/*
 * Backs the home page's project list. On navigation it loads the account's projects once, tracks
 * progress in LoadingStatus, and may jump straight to a project's device list. LoadProjects races
 * the project and server-time requests against a 5-second slow-load marker and a 60-second
 * cancellable timeout. It then appends one ProjectItemViewModel per project and pushes the server
 * time into each one. Relay commands edit, add, delete, pair, unpair or replace a project's modem,
 * or open the account page, and most set AppViewModel.PreviousView and CurrentProject before
 * navigating; delete and unpair failures go through HandleExceptionAsync, which turns known error
 * names into localized alerts.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Graphics;
using System.ComponentModel.DataAnnotations;
using System.Collections.ObjectModel;
using AlveNia.Core.Model.Accounts;
using AlveNia.Core.Model.Persistance;
using AlveNia.Core.Model.Schedule;
using AlveNia.Mobile.Extension;
using AlveNia.Mobile.Resources.Languages;
using AlveNia.Mobile.Views;

namespace AlveNia.Mobile.ViewModel
{
    [QueryProperty("AccountId", "AccountId")]
    public partial class HomePageViewModel : PageViewModel
    {
        private readonly IShellService _shellService;
        private readonly IStateService _stateService;
        private readonly INotificationService _notificationService;
        /// <summary>
        /// Replaced at the start of every LoadProjects call, so CancelOperation cancels the token
        /// of the most recent load on this instance, which ends that load's 60-second wait early.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Server time fetched together with the last project load and handed to every project's
        /// state.
        /// </summary>
        private DateTimeOffset _serverTime;

        public static string ViewName { get; set; }

        [ObservableProperty]
        public ObservableCollection<ProjectItemViewModel> _projects = [];

        [ObservableProperty]
        public string title = AppResources.Home_Page_Title;

        public HomePageViewModel(ApplicationService appViewModel, CancellationTokenSource cancellationTokenSource) : base(appViewModel)
        {
            _shellService = appViewModel.ShellService;
            _stateService = appViewModel.StateService;
            _notificationService = appViewModel.NotificationService;
            _cancellationTokenSource = cancellationTokenSource;
        }

        public override void Dispose()
        {
        }

        /// <summary>
        /// Has a visible effect only while LoadProjects is waiting, where it completes the timeout
        /// task and the load reports LoadingCanceled.
        /// </summary>
        public void CancelOperation()
        {
            _cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Decides what the page shows after navigation. A list that already has items is kept as
        /// it is, so only a fresh load can trigger automatic navigation. With one project it opens
        /// that project's devices; with several it opens the favorite project stored for the
        /// account, if that project is still in the list. Any exception leaves the page in
        /// LoadingFailed.
        /// </summary>
        internal virtual async Task OnNavigatedTo(CancellationTokenSource cancellationTokenSource)
        {
            AppViewModel.CurrentView = nameof(HomePage);

            try
            {
                if (!_stateService.IsInternetAccessAvailable)
                {
                    LoadingStatus = PageStatus.NoInternetAccess;
                    return;
                }

                if (Projects.Count > 0)
                {
                    LoadingStatus = PageStatus.LoadedData;
                    return;
                }

                var status = await LoadProjects(cancellationTokenSource);

                if (status != PageStatus.LoadedData)
                {
                    LoadingStatus = status;
                    return;
                }

                if (Projects.Count == 1)
                {
                    await GoToDeviceListView(Projects.First());
                }

                if (Projects.Count > 1)
                {
                    var lastSelectedProject = _stateService.GetFavoriteProject(AppViewModel.AccountId);
                    if (lastSelectedProject != Guid.Empty)
                    {
                        var lastSelectedProjectViewModel = Projects.FirstOrDefault(prj => prj.Project.Id == lastSelectedProject);
                        if (lastSelectedProjectViewModel != null)
                        {
                            await GoToDeviceListView(lastSelectedProjectViewModel);
                        }
                    }
                }

                // Reached whether or not a device list was opened, and status is LoadedData at
                // this point.
                LoadingStatus = status;
            }
            catch (Exception)
            {
                LoadingStatus = PageStatus.LoadingFailed;
            }
        }

        /// <summary>
        /// Returns a status and leaves it to callers to assign it to LoadingStatus. Projects are
        /// appended, not replaced, so a caller that reloads must clear the list first.
        /// </summary>
        public async Task<PageStatus> LoadProjects(CancellationTokenSource cancellationTokenSource)
        {
            _cancellationTokenSource = cancellationTokenSource;
            LoadingStatus = PageStatus.Loading;

            try
            {
                if (!_stateService.IsInternetAccessAvailable)
                {
                    return PageStatus.NoInternetAccess;
                }

                // Four tasks start together: a 60-second delay that also ends when the token is
                // cancelled, a 5-second marker, the project request and the server-time request.
                var cancelationTask = Task.Delay(60000, cancellationTokenSource.Token);
                var delayTask = Task.Delay(5000);
                var loadProjectsTask = _stateService.LoadProjects(AppViewModel.AccountId);
                var serverTimeTask = _stateService.GetServerTime();
                // Only the first finisher is checked. LoadingSlow appears only when none of the
                // other three ends within 5 seconds, e.g. projects at 7 s and server time at 8 s.
                // If server time answers at 1 s, the slow status is never set even though projects
                // take 7 s.
                var firstCompletedTask = await Task.WhenAny(new List<Task> { delayTask, loadProjectsTask, serverTimeTask, cancelationTask });

                if (firstCompletedTask == delayTask)
                {
                    LoadingStatus = PageStatus.LoadingSlow;
                }

                // A cancelled token completes the Delay task as cancelled, and WhenAny returns it
                // rather than throwing. Both cancellation and reaching the 60-second limit
                // therefore yield LoadingCanceled.
                var operationCompletedTask = await Task.WhenAny(loadProjectsTask, cancelationTask);

                if (operationCompletedTask == cancelationTask)
                {
                    return PageStatus.LoadingCanceled;
                }

                // Server time has no timeout of its own, so this await can keep waiting after the
                // projects have arrived. A failure here reaches the catch before any project is
                // added.
                _serverTime = await serverTimeTask;

                foreach (var project in await loadProjectsTask)
                {
                    Projects.Add(new ProjectItemViewModel(AppViewModel, new ProjectViewModel(AppViewModel, project)));
                }

                SetProjectsServerTime(_serverTime);

                return Projects.Count == 0 ? PageStatus.NoProject : PageStatus.LoadedData;
            }
            catch (Exception ex)
            {
                // Any failure, including one from either request, yields LoadingFailed; only the
                // message is logged.
                Console.WriteLine(ex.Message);
                return PageStatus.LoadingFailed;
            }
        }

        [RelayCommand]
        public void UpdateProject(ProjectItemViewModel item)
        {
            // Hands the tapped project over through AppViewModel state before navigating; the
            // navigation call is started without awaiting it.
            AppViewModel.PreviousView = nameof(HomePage);
            AppViewModel.CurrentProject = item.Project;
            _shellService.GoToAsync("ProjectSettingsPage");
        }

        [RelayCommand]
        public void AddProject()
        {
            // Same route as UpdateProject, but CurrentProject is a new ProjectViewModel built from
            // AppViewModel alone rather than a listed project.
            AppViewModel.PreviousView = nameof(HomePage);
            AppViewModel.CurrentProject = new ProjectViewModel(AppViewModel);
            _shellService.GoToAsync("ProjectSettingsPage");
        }

        [RelayCommand]
        public async Task DeleteProject(ProjectItemViewModel item)
        {
            var result = await _shellService.ShowConfirmationPopup(AppResources.Popup_Delete_Project_Message);
            // Runs only when the popup answers "yes"; the waiting overlay is closed in finally
            // whatever the outcome.
            if (result == "yes")
            {
                var popupView = _shellService.ShowWaitingOverlay();

                try
                {
                    await item.Project.DeleteProject(item.Project.Id);
                    Console.WriteLine($"The project {item.Project.Id} has been deleted");
                    Projects.Remove(item);
                    // Recomputed so that deleting the last project switches the page to NoProject.
                    LoadingStatus = Projects.Count == 0 ? PageStatus.NoProject : PageStatus.LoadedData;
                }
                catch (Exception ex)
                {
                    // A NotFound message is handled as if the delete succeeded: the item is
                    // removed with no alert, and LoadingStatus is left as it was.
                    if (ex.Message == "NotFound")
                    {
                        Projects.Remove(item);
                        return;
                    }
                    await HandleExceptionAsync(ex);
                }
                finally
                {
                    popupView.Close();
                }
            }
        }

        /// <summary>
        /// Gives each listed project's state the server time from the last load.
        /// </summary>
        private void SetProjectsServerTime(DateTimeOffset serverTime)
        {
            foreach (var projectItemViewModel in Projects)
            {
                projectItemViewModel.Project.State.SetServerTime(serverTime);
            }
        }

        private async Task ValidateUserTime(DateTimeOffset serverTime)
        {
            // Alerts when the device and server clocks differ by more than 60 seconds in either
            // direction. For example, a device 90 seconds behind gives |−90| > 60 and shows the
            // alert, while 30 seconds does not.
            if (Math.Abs((serverTime - DateTimeOffset.Now).TotalSeconds) > 60)
            {

                await ShowTimeAlertAsync();
            }
        }

        private async Task ShowTimeAlertAsync()
        {
            // The message names the device's local time zone, and the alert follows the
            // right-to-left setting of the current culture.
            var timeZone = TimeZoneInfo.Local;
            var flowDirection = System.Globalization.CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            await Shell.Current.DisplayAlert(AppResources.Alert_Title_Warning, string.Format(AppResources.Alert_Fix_Local_Time, timeZone.DisplayName), AppResources.Alert_Button_OK, flowDirection);
        }

        [RelayCommand]
        public async Task PairModem(ProjectItemViewModel item)
        {
            // Sets the same state and route as ReplaceModem, so the scan page receives identical
            // values from both commands.
            AppViewModel.PreviousView = nameof(HomePage);
            AppViewModel.CurrentProject = item.Project;
            await _shellService.GoToAsync("ScanDevice");
        }

        [RelayCommand]
        public async Task UnpairModem(ProjectItemViewModel item)
        {
            var result = await _shellService.ShowConfirmationPopup(AppResources.Popup_Unpair_Project_Message);
            if (result == "yes")
            {
                await UnpairProjectAsync(item);
            }
        }

        /// <summary>
        /// Reloads the list in finally, after success and failure alike, and closes the overlay
        /// only after that reload ends.
        /// </summary>
        private async Task UnpairProjectAsync(ProjectItemViewModel item)
        {
            var popupView = _shellService.ShowWaitingOverlay();

            try
            {
                // An already unpaired project is reported as an error. Its message matches no case
                // in HandleExceptionAsync, so the user sees the generic external-error alert.
                if (item.Project.ModemId == null)
                {
                    throw new Exception("project_alread_unpaired");
                }

                // Modem and devices are cleared on the listed item before saving, and a
                // non-Success ValidationResult is rethrown with its message to take the same alert
                // path. The reload in finally then replaces these edited items with freshly loaded
                // ones.
                item.Project.ModemId = null;
                item.Project.Devices.Clear();
                if (await item.Project.Save() is var result && result != ValidationResult.Success) throw new Exception(result.ErrorMessage);

                await _shellService.DisplayAlert(AppResources.Alert_Title_Sucess, AppResources.Alert_Unassigned_Modem, AppResources.Alert_Button_OK);
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex);
            }
            finally
            {
                await RefreshProjectsAsync();
                popupView.Close();
            }
        }

        /// <summary>
        /// Works on AppViewModel.HomeView, which need not be this instance. The list is cleared
        /// first because LoadProjects appends, and a new token source is used because the last one
        /// may have been cancelled.
        /// </summary>
        public async Task RefreshProjectsAsync()
        {
            AppViewModel.HomeView.Projects.Clear();
            // LoadProjects sets Loading and LoadingSlow on HomeView, while its final result is
            // assigned here to this instance.
            LoadingStatus = await AppViewModel.HomeView.LoadProjects(new CancellationTokenSource());
        }

        private async Task HandleExceptionAsync(Exception ex)
        {
            // Messages equal to a ServiceException member name map to a localized alert. Every
            // other message, including plain exception text, gets the generic external-error text.
            var message = ex.Message switch
            {
                nameof(ServiceException.Modem_NotFound) => AppResources.Alert_Modem_Notfound,
                nameof(ServiceException.Invalid_Modem) => AppResources.Alert_Invalid_Modem,
                nameof(ServiceException.Unauthorized_Account) => AppResources.Alert_Account_Unauthorized,
                nameof(ServiceException.User_Unidentified) => AppResources.Alert_User_Unidentified,
                nameof(ServiceException.Not_Found) => AppResources.Alert_Project_Not_Found,
                _ => AppResources.Alert_External_Error
            };
            await _shellService.DisplayAlert(AppResources.Alert_Title_Error, message, AppResources.Alert_Button_OK);
        }

        [RelayCommand]
        public async Task ReplaceModem(ProjectItemViewModel item)
        {
            AppViewModel.PreviousView = nameof(HomePage);
            AppViewModel.CurrentProject = item.Project;
            await _shellService.GoToAsync("ScanDevice");
        }

        //RelayCommand when clicking on project 
        [RelayCommand]
        public async Task GoToDeviceListView(ProjectItemViewModel item)
        {
            // Used both for taps on a project and by OnNavigatedTo's automatic navigation.
            await AppViewModel.OpenProjectDevicesAsync(item.Project);
        }

        [RelayCommand]
        public async Task AccountPage()
        {
            await AppViewModel.OpenViewAsync(AccountViewModel.ViewName);
        }
    }
}
