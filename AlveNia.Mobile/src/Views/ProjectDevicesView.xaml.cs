using AlveNia.Mobile.Converter;
using AlveNia.Mobile.Extension;
using AlveNia.Mobile.Model;
using AlveNia.Mobile.ViewModel;
using Microsoft.Extensions.DependencyInjection;

namespace AlveNia.Mobile.Views {
    public partial class ProjectDevicesView : ContentPage, ISharedView {

        private readonly ApplicationService _appViewModel;

        #region Constructors

        public ProjectDevicesView (ApplicationService appViewModel) {
            InitializeComponent ();
            _appViewModel = appViewModel;
            _appViewModel.ProjectDevicesView = this;

            // The swiped item of the XAML template shows the device item of CreateDeviceItemTemplate.
            var swipeTemplate = devicesCollectionView.ItemTemplate;
            var itemTemplate = CreateDeviceItemTemplate();
            devicesCollectionView.ItemTemplate = new DataTemplate(() =>
            {
                var swipeView = (SwipeView)swipeTemplate.CreateContent();
                swipeView.Content = (View)itemTemplate.CreateContent();
                return swipeView;
            });
        }

        #endregion

        /// <summary>
        /// The view model is made for the current project when the page appears after
        /// DestroyBindings (the page itself is a singleton).
        /// </summary>
        protected override void OnAppearing () {
            base.OnAppearing ();
            if (BindingContext is null) {
                var viewModel = _appViewModel.ServiceProvider.GetRequiredService<ProjectDevicesViewModel> ();
                BindingContext = viewModel;
                viewModel.ConnectNotificationServiceCommand.Execute (null);
            }
        }

        public void DestroyBindings () {
            var viewModel = BindingContext;
            BindingContext = null;
            (viewModel as IDisposable)?.Dispose ();
        }

    }
}
