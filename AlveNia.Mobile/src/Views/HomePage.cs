/*
 * Binds the home page to the application service's HomeView and takes it again on every
 * appearance, passes the reload and cancel buttons on to the view model, and builds the project
 * list's item template in code. In each project card, the labels read "Project." paths from the
 * list element itself. Its button, tap and swipe actions instead bind to commands of the
 * HomePageViewModel found up the visual tree, and pass that list element as the parameter.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using AlveNia.Mobile.ViewModel;

namespace AlveNia.Mobile.Views
{
    public partial class HomePage : ContentPage
    {
        private readonly ApplicationService _appViewModel;

        public HomePage(ApplicationService appViewModel)
        {
            // Kept so OnAppearing can read HomeView again instead of holding the instance taken
            // here.
            _appViewModel = appViewModel;
            InitializeComponent();
            BindingContext = appViewModel.HomeView;
        }

        /// <summary>
        /// A direct cast, so a binding context of another type throws InvalidCastException, and a
        /// null one fails on first use.
        /// </summary>
        private HomePageViewModel ViewModel => (HomePageViewModel)BindingContext;

        /// <summary>
        /// HomeView is rebuilt after the shared views are reset (e.g. a language change), so it is
        /// taken again each time the page appears.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            BindingContext = _appViewModel.HomeView;
            // A new CancellationTokenSource is made on each appearance. The method is async void,
            // so the page does not wait for the load to finish.
            await ViewModel.OnNavigatedTo(new CancellationTokenSource());
        }

        private async void Reload_Button_Clicked(object sender, EventArgs e)
        {
            // Both the try-again button and the two reload buttons built in InitializeComponent
            // call this handler.
            await ViewModel.RefreshProjectsAsync();
        }

        private void Cancel_Button_Clicked(object sender, EventArgs e)
        {
            ViewModel.CancelOperation();
        }

        private static DataTemplate CreateProjectItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // The item's own binding context is a list element, so commands are looked up on
                // the nearest ancestor whose binding context is a HomePageViewModel.
                var pageContext = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(HomePageViewModel));

                var nameLabel = new Label { FontAttributes = FontAttributes.Bold, FontSize = 18 };
                nameLabel.SetBinding(Label.TextProperty, "Project.Name");

                var idLabel = new Label { FontSize = 10 };
                idLabel.SetBinding(Label.TextProperty, "Project.Id");

                var locationLabel = new Label();
                locationLabel.SetBinding(Label.TextProperty, "Project.Location");

                var serverTimeLabel = new Label();
                serverTimeLabel.SetBinding(Label.TextProperty, "Project.State.ServerTime");

                var sizeLabel = new Label();
                sizeLabel.SetBinding(Label.TextProperty, "Project.Size");

                var plantingLabel = new Label();
                plantingLabel.SetBinding(Label.TextProperty, "Project.Planting");

                var modemLabel = new Label();
                modemLabel.SetBinding(Label.TextProperty, "Project.ModemId");

                var devicesButton = new Button { Text = "Devices" };
                devicesButton.SetBinding(Button.CommandProperty, new Binding(nameof(HomePageViewModel.GoToDeviceListViewCommand), source: pageContext));
                // "." passes the whole list element, not just its Project, to the command.
                devicesButton.SetBinding(Button.CommandParameterProperty, ".");

                var content = new VerticalStackLayout
                {
                    Padding = new Thickness(10),
                    Spacing = 4,
                    Children =
                    {
                        nameLabel,
                        idLabel,
                        locationLabel,
                        serverTimeLabel,
                        sizeLabel,
                        plantingLabel,
                        modemLabel,
                        devicesButton
                    }
                };

                // Tapping anywhere on the card runs UpdateProjectCommand for that element.
                var tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(HomePageViewModel.UpdateProjectCommand), source: pageContext));
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                content.GestureRecognizers.Add(tap);

                // These actions are shown when the card is swiped to reveal its right side.
                var swipeItems = new SwipeItems
                {
                    CreateSwipeItem("Delete", nameof(HomePageViewModel.DeleteProjectCommand), pageContext),
                    CreateSwipeItem("Pair modem", nameof(HomePageViewModel.PairModemCommand), pageContext),
                    CreateSwipeItem("Unpair modem", nameof(HomePageViewModel.UnpairModemCommand), pageContext),
                    CreateSwipeItem("Replace modem", nameof(HomePageViewModel.ReplaceModemCommand), pageContext)
                };

                return new SwipeView
                {
                    RightItems = swipeItems,
                    Content = content
                };
            });
        }

        /// <summary>
        /// Binds the item to the named command on the page view model, and passes the list element
        /// the swipe view belongs to.
        /// </summary>
        private static SwipeItem CreateSwipeItem(string text, string commandPath, RelativeBindingSource pageContext)
        {
            var item = new SwipeItem { Text = text };
            item.SetBinding(SwipeItem.CommandProperty, new Binding(commandPath, source: pageContext));
            item.SetBinding(SwipeItem.CommandParameterProperty, ".");
            return item;
        }
    }
}
