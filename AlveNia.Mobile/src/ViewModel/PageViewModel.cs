/*
 * Base view model for pages, giving derived pages access to the application service and its
 * service provider, and turning one loading status into a set of visibility flags for the view.
 * Assigning LoadingStatus stores the value and then sets every flag in one switch. For each status
 * other than LoadingSlow and Initialized, exactly one flag ends up true and the rest false.
 * LoadingSlow shows the progress indicator together with the cancel button. Initialized changes no
 * flags.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using Microsoft.Extensions.DependencyInjection;

namespace AlveNia.Mobile.ViewModel
{
    public partial class PageViewModel : ObservableObject, IDisposable
    {
        private readonly ApplicationService _applicationViewModel;
        public PageViewModel(ApplicationService applicationViewModel)
        {
            _applicationViewModel = applicationViewModel;
        }

        /// <summary>
        /// Lets derived pages resolve services from the same provider the application service
        /// holds.
        /// </summary>
        protected IServiceProvider ServiceProvider => _applicationViewModel.ServiceProvider;
        protected ApplicationService AppViewModel => _applicationViewModel;

        /// <summary>
        /// Has an empty body here; derived pages can override it to release their own resources.
        /// </summary>
        public virtual void Dispose()
        {

        }

        /// <summary>
        /// Starts as Initialized, which the setter's switch leaves untouched, so every flag stays
        /// false until a real status is assigned.
        /// </summary>
        private PageStatus _pageStatus = PageStatus.Initialized;

        /// <summary>
        /// The toolkit generates ShowLoadingProgress and the other Show properties from these
        /// fields; the setter assigns through them so bound views receive change notifications.
        /// </summary>
        [ObservableProperty]
        public bool _showLoadingProgress = false;

        [ObservableProperty]
        public bool _showData = false;

        [ObservableProperty]
        public bool _showNoData = false;

        [ObservableProperty]
        public bool _showLoadError = false;

        [ObservableProperty]
        public bool _showLoadingCanceled = false;

        [ObservableProperty]
        public bool _showDataLoading = false;

        [ObservableProperty]
        public bool _showCancelButton = false;

        [ObservableProperty]
        public bool _showInternetAccessFailure = false;


        /// <summary>
        /// Has no notification of its own; views follow the page state through the Show properties
        /// it sets. Assigning the current status again reruns the switch and reapplies the same
        /// flags.
        /// </summary>
        public PageStatus LoadingStatus
        {
            get => _pageStatus;
            set
            {
                _pageStatus = value;

                // Each case writes all eight flags, so no flag left over from an earlier status
                // survives a transition. For example, going from LoadingSlow to LoadedData turns
                // ShowCancelButton and ShowLoadingProgress off and ShowData on.
                switch (_pageStatus)
                {
                    case PageStatus.Loading:
                        ShowLoadingProgress = true;
                        ShowData = false;
                        ShowNoData = false;
                        ShowLoadError = false;

                        // ShowDataLoading is set false in every case, so this setter never turns
                        // it on.
                        ShowDataLoading = false;
                        ShowLoadingCanceled = false;
                        ShowCancelButton = false;
                        ShowInternetAccessFailure = false;
                        break;
                    // Matches Loading except that ShowCancelButton is true, so the user can cancel
                    // a load that has become slow.
                    case PageStatus.LoadingSlow:
                        ShowLoadingProgress = true;
                        ShowData = false;
                        ShowNoData = false;
                        ShowLoadError = false;

                        ShowDataLoading = false;
                        ShowLoadingCanceled = false;
                        ShowCancelButton = true;
                        ShowInternetAccessFailure = false;
                        break;
                    case PageStatus.LoadedData:
                        ShowLoadingProgress = false;
                        ShowData = true;
                        ShowNoData = false;
                        ShowLoadError = false;

                        ShowDataLoading = false;
                        ShowLoadingCanceled = false;
                        ShowCancelButton = false;
                        ShowInternetAccessFailure = false;
                        break;
                    case PageStatus.LoadedNoData:
                        ShowLoadingProgress = false;
                        ShowData = false;
                        ShowNoData = true;
                        ShowLoadError = false;

                        ShowDataLoading = false;
                        ShowLoadingCanceled = false;
                        ShowCancelButton = false;
                        ShowInternetAccessFailure = false;
                        break;
                    case PageStatus.LoadingFailed:
                        ShowLoadingProgress = false;
                        ShowData = false;
                        ShowNoData = false;
                        ShowLoadError = true;

                        ShowDataLoading = false;
                        ShowLoadingCanceled = false;
                        ShowCancelButton = false;
                        ShowInternetAccessFailure = false;
                        break;
                    case PageStatus.LoadingCanceled:
                        ShowLoadingProgress = false;
                        ShowData = false;
                        ShowNoData = false;
                        ShowLoadError = false;

                        ShowDataLoading = false;
                        ShowLoadingCanceled = true;
                        ShowCancelButton = false;
                        ShowInternetAccessFailure = false;
                        break;
                    // Separate from LoadingFailed so the view can show a connectivity message
                    // instead of a general load error.
                    case PageStatus.NoInternetAccess:
                        ShowLoadingProgress = false;
                        ShowData = false;
                        ShowNoData = false;
                        ShowLoadError = false;

                        ShowDataLoading = false;
                        ShowLoadingCanceled = false;
                        ShowCancelButton = false;
                        ShowInternetAccessFailure = true;
                        break;
                    // No flags change here, so assigning Initialized after another status keeps
                    // that status's flags on screen.
                    case PageStatus.Initialized:
                        break;
                }
            }
        }
    }
}
