/*
 * Gives the rest of the app one object through which it reaches navigation, notification, state,
 * authentication and subscription services and the home page view model. Each service is pulled
 * from the injected provider the first time its property is read, and the same instance is
 * returned after that. The home view model receives this object and the token source held here, so
 * it reaches the same services and token.
 */
using System;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using AlveNia.Core.Model.Accounts.Services;
using AlveNia.Core.Model.Persistance;
using AlveNia.Core.Model.Schedule;
using AlveNia.Infra.Contracts.UI;

namespace AlveNia.Mobile.ViewModel
{
    /// <summary>
    /// Holds app-wide services, resolved from the service provider on first use rather than at
    /// construction.
    /// </summary>
    public class ApplicationViewModel
    {
        readonly IServiceProvider _serviceProvider;
        readonly Lazy<INavigationService> _navigationService;
        readonly Lazy<INotificationService> _notificationService;
        readonly Lazy<IStateService> _stateService;
        readonly Lazy<IAuthenticationService> _authenticationService;
        readonly Lazy<ISubscriptionService> _subscriptionService;

        /// <summary>
        /// One token source, shared with the home view model built below.
        /// </summary>
        readonly CancellationTokenSource _cancellationTokenSource;

        readonly Lazy<HomePageViewModel> _homeView;

        public ApplicationViewModel(IServiceProvider serviceProvider)
        {
            // This is assigned before the factories below are created, and those factories read it
            // only when they first run.
            _serviceProvider = serviceProvider;
            // GetRequiredService throws when a type is not registered, so a missing registration
            // shows up on the first read of the matching property rather than here; Lazy in its
            // default mode keeps that exception and rethrows it on later reads.
            _navigationService = new Lazy<INavigationService>(() => _serviceProvider.GetRequiredService<INavigationService>());
            _notificationService = new Lazy<INotificationService>(() => _serviceProvider.GetRequiredService<INotificationService>());
            _stateService = new Lazy<IStateService>(() => _serviceProvider.GetRequiredService<IStateService>());
            _authenticationService = new Lazy<IAuthenticationService>(() => _serviceProvider.GetRequiredService<IAuthenticationService>());
            _subscriptionService = new Lazy<ISubscriptionService>(() => _serviceProvider.GetRequiredService<ISubscriptionService>());

            // Every view model made by BuildHomeViewModel gets this same source, so cancelling it
            // reaches all of them at once.
            _cancellationTokenSource = new CancellationTokenSource();

            // Built once, on the first HomeView read, and handed this instance and the shared
            // token source.
            _homeView = new Lazy<HomePageViewModel>(() => BuildHomeViewModel());

            Console.WriteLine("Application view model created");
        }


        /// <summary>
        /// Returns a new instance on every call; only HomeView caches one.
        /// </summary>
        public HomePageViewModel BuildHomeViewModel()
        {
            return new HomePageViewModel(this, _cancellationTokenSource);
        }

        public HomePageViewModel HomeView
        {
            // Default Lazy mode lets only one thread run the factory, so concurrent first reads
            // still share one home view model.
            get { return _homeView.Value; }
        }

        public IServiceProvider ServiceProvider
        {
            get
            {
                // This is returned as given, with no resolution step, so callers can resolve types
                // that have no property here.
                return _serviceProvider;
            }
        }

        public INavigationService NavigationService
        {
            get
            {
                return _navigationService.Value;
            }
        }

        public INotificationService NotificationService
        {
            get
            {
                return _notificationService.Value;
            }
        }

        public IStateService StateService
        {
            get
            {
                return _stateService.Value;
            }
        }

        public IAuthenticationService AuthenticationService
        {
            get
            {
                return _authenticationService.Value;
            }
        }

        public ISubscriptionService SubscriptionService
        {
            get
            {
                return _subscriptionService.Value;
            }
        }
    }
}
