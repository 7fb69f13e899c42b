/*
 * Holds the app-wide state that view models share: the account id, the current project, a one-step
 * navigation history, and the shared project-devices and device-schedule views. Services are
 * resolved from the service provider on first use through Lazy wrappers. The home view model is
 * built on demand, with this object and a single shared cancellation source. Navigation goes
 * through OpenViewAsync, which updates the history before asking the shell to move. Reset clears
 * the account and the history, then tears down the shared views and the current project.
 */
using AlveNia.Core.Model.Persistance;
using AlveNia.Core.Model.Accounts.Services;
using AlveNia.Core.Model.Accounts;
using System;
using System.Threading.Tasks;
using AlveNia.Mobile.Extension;
using AlveNia.Core.Model;
using Microsoft.Extensions.DependencyInjection;
using System.Timers;
using static Microsoft.Maui.ApplicationModel.Communication.Sms;
using AlveNia.Mobile;
using System.Threading;
using System.Xml.Serialization;
using static System.Collections.Specialized.BitVector32;

namespace AlveNia.Mobile.ViewModel
{
    public class ApplicationService
    {
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// Each service is resolved on first property access, not in the constructor, so a missing
        /// registration makes GetRequiredService throw InvalidOperationException at that first
        /// access.
        /// </summary>
        private readonly Lazy<IShellService> _shellService;
        private readonly Lazy<INotificationService> _notificationService;
        private readonly Lazy<IStateService> _stateService;
        private readonly Lazy<IAuthenticationService> _authenticationService;
        private readonly Lazy<ISubscriptionService> _subscriptionService;

        private readonly LazyViewModel<HomePageViewModel> _homeView;

        /// <summary>
        /// Created once and handed to every HomePageViewModel that BuildHomeViewModel builds, so
        /// rebuilt home views share this one source.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource;

        public ApplicationService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
            _shellService = new Lazy<IShellService>(() => _serviceProvider.GetRequiredService<IShellService>());
            _notificationService = new Lazy<INotificationService>(() => _serviceProvider.GetRequiredService<INotificationService>());
            _stateService = new Lazy<IStateService>(() => _serviceProvider.GetRequiredService<IStateService>());
            _authenticationService = new Lazy<IAuthenticationService>(() => _serviceProvider.GetRequiredService<IAuthenticationService>());
            _subscriptionService = new Lazy<ISubscriptionService>(() => _serviceProvider.GetRequiredService<ISubscriptionService>());

            _cancellationTokenSource = new CancellationTokenSource();

            _homeView = new LazyViewModel<HomePageViewModel>(() => BuildHomeViewModel());

            PreviousView = null;
            MustReloadDeviceList = true;
            Console.WriteLine("Application view model created");
        }
        public string? CurrentView { get; set; }

        public string? PreviousView { get; set; }
        


        public ProjectViewModel? CurrentProject { get; set; }

        public bool MustReloadDeviceList { get; set; }

        public string AccountId { get; set; } = String.Empty;

        public HomePageViewModel BuildHomeViewModel()
        {
            return new HomePageViewModel(this, _cancellationTokenSource);
        }

        public async Task OpenProjectDevicesAsync(ProjectViewModel project)
        {
            // The devices view's bindings are destroyed only when a different project instance is
            // opened; reopening the same instance keeps them.
            if (CurrentProject != project)
            {
                ProjectDevicesView?.DestroyBindings();
            }

            CurrentProject = project;
            await OpenViewAsync(ProjectDevicesViewModel.ViewName);
            // Saved after navigation, so if navigation throws, the favorite is not recorded.
            StateService.SaveFavoriteProject(project.AccountId, project.Id);
        }
        /// <summary>
        /// Needs a project already chosen, for example through OpenProjectDevicesAsync; the device
        /// is stored on that project before navigating.
        /// </summary>
        public async Task OpenDeviceScheduleAsync(DeviceViewModel device)
        {
            if (CurrentProject == null)
            {
                throw new InvalidOperationException("CurrentProject must be set before opening a device schedule.");
            }
            CurrentProject.CurrentDevice = device;
            await OpenViewAsync(DeviceScheduleViewModel.ViewName);
        }

        public async Task OpenViewAsync(string viewName)
        {
            // Keeps one step of history. Going from the home view to the devices view leaves
            // PreviousView at the home name and CurrentView at the devices name. Both are set
            // before GoToAsync, so they change even if navigation fails.
            PreviousView = CurrentView;
            CurrentView = viewName;

            await ShellService.GoToAsync(viewName);
        }

        public void DestroySharedViewsBindings()
        {
            ProjectDevicesView?.DestroyBindings();
            DeviceScheduleView?.DestroyBindings();
            _homeView.Reset();
            // The current project is disposed as well as cleared, so code still holding the old
            // instance would be working with a disposed object.
            CurrentProject?.Dispose();
            CurrentProject = null;
        }

        /// <summary>
        /// Clears the account and the history first, then the shared views; MustReloadDeviceList is
        /// left as it is.
        /// </summary>
        public void Reset()
        {
            AccountId = string.Empty;
            CurrentView = null;
            PreviousView = null;
            
            
                
            DestroySharedViewsBindings();
           
        }

        public HomePageViewModel HomeView => _homeView.Value;

        public IServiceProvider ServiceProvider => _serviceProvider;
        public IShellService ShellService => _shellService.Value;
        public INotificationService NotificationService => _notificationService.Value;
        public IStateService StateService => _stateService.Value;
        public IAuthenticationService AuthenticationService => _authenticationService.Value;
        public ISubscriptionService SubscriptionService => _subscriptionService.Value;

        public ISharedView? ProjectDevicesView { get; set; }
        public ISharedView? DeviceScheduleView { get; set; }
    }


}
