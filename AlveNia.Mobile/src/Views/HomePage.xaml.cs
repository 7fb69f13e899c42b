/*
 * Builds the home page layout in code, showing state panels according to view-model flags.
 */
using AlveNia.Mobile.Extension;
using AlveNia.Mobile.Model;
using AlveNia.Mobile.Resources.Languages;
using AlveNia.Mobile.ViewModel;

namespace AlveNia.Mobile.Views;

public partial class HomePage : ContentPage
{
	private Label title;

	private void InitializeComponent()
	{
		title = new Label();
		this.MaximumWidthRequest = 400;
		this.BackgroundColor = (Color)Application.Current.Resources["Primary"];
		this.Title = "OBRIZA";
		Shell.SetBackButtonBehavior(this, new BackButtonBehavior { IsVisible = false });
		title.SetBinding(Label.TextProperty, new Binding(nameof(HomePageViewModel.Title)));
		title.TextColor = (Color)Application.Current.Resources["Tertiary"];
		title.FontSize = 24;
		title.FontAttributes = FontAttributes.Bold;
		title.HorizontalTextAlignment = TextAlignment.Start;

		Shell.SetTitleView(this, title);

		Grid grid = new Grid();
		grid.RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = GridLength.Star }, new RowDefinition { Height = new GridLength(80) } };

		int row = 0;

		StackLayout stackLayoutOfflineInfoView = new StackLayout();
		stackLayoutOfflineInfoView.SetBinding(Label.IsVisibleProperty, new Binding(nameof(HomePageViewModel.ShowInternetAccessFailure)));
		stackLayoutOfflineInfoView.SetValue(Grid.RowProperty, row);
		stackLayoutOfflineInfoView.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
		stackLayoutOfflineInfoView.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);

		Image imageInternet = new Image
		{
			Source = ImageSource.FromFile("internet.png"),
			WidthRequest = 130,
			HeightRequest = 130,
			Margin = 30
		};

		stackLayoutOfflineInfoView.Children.Add(imageInternet);

		Label labelNoInternet = new Label
		{
			Text = AppResources.No_Internet_Access_Text1,
			Style = (Style)Application.Current.Resources["Title"],
			TextColor = (Color)Application.Current.Resources["White"]
		};
		Label labelNoInternetSmall = new Label
		{
			Text = AppResources.No_Internet_Access_Text2,
			Style = (Style)Application.Current.Resources["SmallText"],
			TextColor = (Color)Application.Current.Resources["Tertiary"]
		};

		stackLayoutOfflineInfoView.Children.Add(labelNoInternet);
		stackLayoutOfflineInfoView.Children.Add(labelNoInternetSmall);

		Button buttonTryAgain = new Button
		{
			Text = AppResources.Try_Again_Text
		};

		buttonTryAgain.Clicked += Reload_Button_Clicked;
		stackLayoutOfflineInfoView.Children.Add(buttonTryAgain);
		grid.Children.Add(stackLayoutOfflineInfoView);

		ActivityIndicator indicatorView = new ActivityIndicator
		{
			Color = (Color)Application.Current.Resources["Secondary"],
			WidthRequest = 70,
			HeightRequest = 70
		};

		StackLayout stackLayoutActivityIndicatiorView = new StackLayout();
		stackLayoutActivityIndicatiorView.SetBinding(Label.IsVisibleProperty, new Binding(nameof(HomePageViewModel.ShowLoadingProgress)));
		stackLayoutActivityIndicatiorView.SetValue(Grid.RowProperty, row);
		stackLayoutActivityIndicatiorView.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
		stackLayoutActivityIndicatiorView.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);

		indicatorView.SetBinding(ActivityIndicator.IsRunningProperty, new Binding(nameof(HomePageViewModel.ShowLoadingProgress)));

		indicatorView.SetValue(ActivityIndicator.ColorProperty, (Color)Application.Current.Resources["Secondary"]);
		indicatorView.SetValue(WidthRequestProperty, 70d);
		indicatorView.SetValue(HeightRequestProperty, 70d);

		stackLayoutActivityIndicatiorView.Children.Add(indicatorView);

		Label labelLoadIndicator = new Label
		{
			Text = AppResources.Activity_Indicator_Text,
			TextColor = (Color)Application.Current.Resources["Secondary"],
			FontSize = 25,
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.Center
		};

		stackLayoutActivityIndicatiorView.Children.Add(labelLoadIndicator);

		var buttonCancel = new Button
		{
			Text = AppResources.Popup_Device_Cancel_Text_Button,
			FontSize = 20
		};

		buttonCancel.SetBinding(Label.IsVisibleProperty, new Binding(nameof(HomePageViewModel.ShowCancelButton)));

		buttonCancel.Clicked += Cancel_Button_Clicked;

		buttonCancel.SetValue(BackgroundColorProperty, (Color)Application.Current.Resources["Secondary"]);
		buttonCancel.SetValue(Button.MarginProperty, new Thickness(0, 30, 0, 0));
		stackLayoutActivityIndicatiorView.Children.Add(buttonCancel);

		grid.Children.Add(stackLayoutActivityIndicatiorView);

		StackLayout stackLayoutLoadFailView = new StackLayout();
		stackLayoutLoadFailView.SetBinding(Label.IsVisibleProperty, new Binding(nameof(HomePageViewModel.ShowLoadError)));
		stackLayoutLoadFailView.SetValue(Grid.RowProperty, row);
		stackLayoutLoadFailView.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
		stackLayoutLoadFailView.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
		stackLayoutLoadFailView.SetValue(StackBase.SpacingProperty, 50d);

		Label labelFetchStopped = new Label
		{
			Text = AppResources.Alert_Home_Page_Load_Fail,
			TextColor = (Color)Application.Current.Resources["Secondary"],
			FontSize = 20
		};
		labelFetchStopped.SetValue(View.MarginProperty, new Thickness(40, 0, 40, 0));
		labelFetchStopped.SetValue(Label.LineBreakModeProperty, LineBreakMode.CharacterWrap);
		labelFetchStopped.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
		labelFetchStopped.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
		stackLayoutLoadFailView.Children.Add(labelFetchStopped);

		Button buttonTryReload = new Button
		{
			Text = AppResources.Alert_Home_Page_Reload_Button,
			HorizontalOptions = LayoutOptions.Center,
			Style = (Style)Application.Current.Resources["PrimaryButtonStyle"],
			VerticalOptions = LayoutOptions.Center,
			IsEnabled = true,
			Padding = new Thickness(15),
			TextColor = (Color)Application.Current.Resources["White"],
			FontSize = 20
		};
		buttonTryReload.Clicked += Reload_Button_Clicked;
		stackLayoutLoadFailView.Children.Add(buttonTryReload);

		grid.Children.Add(stackLayoutLoadFailView);

		StackLayout stackLayoutCanceledView = new StackLayout();
		stackLayoutCanceledView.SetBinding(Label.IsVisibleProperty, new Binding(nameof(HomePageViewModel.ShowLoadingCanceled)));
		stackLayoutCanceledView.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
		stackLayoutCanceledView.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
		stackLayoutCanceledView.SetValue(StackBase.SpacingProperty, 50d);

		Label labelFetchStoppedCanceled = new Label
		{
			Text = AppResources.Alert_Home_Page_Load_Canceled,
			TextColor = (Color)Application.Current.Resources["Secondary"],
			FontSize = 20
		};
		labelFetchStoppedCanceled.SetValue(View.MarginProperty, new Thickness(40, 0, 40, 0));
		labelFetchStoppedCanceled.SetValue(Label.LineBreakModeProperty, LineBreakMode.CharacterWrap);
		labelFetchStoppedCanceled.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
		labelFetchStoppedCanceled.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
		stackLayoutCanceledView.Children.Add(labelFetchStoppedCanceled);

		Button buttonTryReloadCanceled = new Button
		{
			Text = AppResources.Alert_Home_Page_Reload_Button,
			HorizontalOptions = LayoutOptions.Center,
			VerticalOptions = LayoutOptions.Center,
			IsEnabled = true,
			Padding = new Thickness(15),
			TextColor = (Color)Application.Current.Resources["White"],
			FontSize = 20
		};
		buttonTryReloadCanceled.Clicked += Reload_Button_Clicked;
		stackLayoutCanceledView.Children.Add(buttonTryReloadCanceled);

		grid.Children.Add(stackLayoutCanceledView);

		StackLayout stackLayoutNoDataView = new StackLayout();
		stackLayoutNoDataView.SetBinding(Label.IsVisibleProperty, new Binding(nameof(HomePageViewModel.ShowNoData)));
		stackLayoutNoDataView.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
		stackLayoutNoDataView.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);

		Button buttonAddProject = new Button
		{
			Text = AppResources.Add_Project_Text_Button,
			HorizontalOptions = LayoutOptions.Center,
			VerticalOptions = LayoutOptions.Center,
			IsEnabled = true,
			Padding = new Thickness(15),
			TextColor = (Color)Application.Current.Resources["White"],
			FontSize = 20
		};

		buttonAddProject.SetBinding(Button.CommandProperty, new Binding(nameof(HomePageViewModel.AddProjectCommand)));

		stackLayoutNoDataView.Children.Add(buttonAddProject);

		grid.Children.Add(stackLayoutNoDataView);

		CollectionView collectionViewProject = new CollectionView();
		collectionViewProject.SetBinding(Label.IsVisibleProperty, new Binding(nameof(HomePageViewModel.ShowData)));
		collectionViewProject.SetBinding(ItemsView.ItemsSourceProperty, new Binding(nameof(HomePageViewModel.Projects)));

		GridItemsLayout gridItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical)
		{
			VerticalItemSpacing = 20,
		};

		collectionViewProject.SetValue(StructuredItemsView.ItemsLayoutProperty, gridItemsLayout);
		collectionViewProject.ItemTemplate = CreateProjectItemTemplate();

		grid.Children.Add(collectionViewProject);

		Grid gridShortCut = new Grid
		{
			ColumnSpacing = 20,
			ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Star } },
		};
		gridShortCut.SetValue(Grid.RowProperty, 1);

		VerticalStackLayout stackLayoutAddProject = new VerticalStackLayout
		{
			BackgroundColor = (Color)Application.Current.Resources["Primary"],
			VerticalOptions = LayoutOptions.Center,
			Padding = new Thickness(20, 0),
		};
		stackLayoutAddProject.SetValue(Grid.ColumnProperty, 0);

		stackLayoutAddProject.SetBinding(View.HorizontalOptionsProperty, new OnOrientationExtension
		{
			Portrait = LayoutOptions.Center,
			Landscape = LayoutOptions.End
		}.ProvideValue(null));

		StackLayout addProjectStackLayout = new StackLayout();
		addProjectStackLayout.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
		addProjectStackLayout.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
		addProjectStackLayout.SetValue(StackBase.SpacingProperty, 2d);

		Label labelAddProjectImage = new Label
		{
			Text = FontIcon.NewProject,
			HorizontalTextAlignment = TextAlignment.Center,
			VerticalTextAlignment = TextAlignment.Center,
			TextColor = (Color)Application.Current.Resources["Secondary"],
			FontSize = 30,
			FontFamily = "MaterialIcons-Outlined-Regular"
		};

		addProjectStackLayout.Children.Add(labelAddProjectImage);

		Label labelAddProjectTitle = new Label
		{
			Text = AppResources.Add_Project_Text_Button,
			TextColor = (Color)Application.Current.Resources["Tertiary"]
		};

		addProjectStackLayout.Children.Add(labelAddProjectTitle);

		Border borderAddProject = new Border
		{
			Content = addProjectStackLayout,
			HeightRequest = 80,
			WidthRequest = 120,
			BackgroundColor = Colors.Transparent,
			Stroke = Brush.Transparent,
			StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = new CornerRadius(40) }
		};

		var touchAddProjectBehavior = new CommunityToolkit.Maui.Behaviors.TouchBehavior
		{
			DefaultAnimationDuration = 100,
			PressedAnimationEasing = Microsoft.Maui.Easing.CubicIn,
			PressedBackgroundColor = Colors.White,
			PressedOpacity = 0.4
		};

		borderAddProject.Behaviors.Add(touchAddProjectBehavior);

		TapGestureRecognizer tapGestureRecognizerAddProject = new TapGestureRecognizer();
		tapGestureRecognizerAddProject.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(HomePageViewModel.AddProjectCommand)));
		borderAddProject.GestureRecognizers.Add(tapGestureRecognizerAddProject);

		stackLayoutAddProject.Children.Add(borderAddProject);

		VerticalStackLayout stackLayoutAccount = new VerticalStackLayout
		{
			VerticalOptions = LayoutOptions.Center,
			Padding = new Thickness(20, 0),
			BackgroundColor = (Color)Application.Current.Resources["Primary"],
		};
		stackLayoutAccount.SetValue(Grid.ColumnProperty, 1);

		stackLayoutAccount.SetBinding(View.HorizontalOptionsProperty, new OnOrientationExtension
		{
			Portrait = LayoutOptions.Center,
			Landscape = LayoutOptions.Start
		}.ProvideValue(null));

		StackLayout accountStackLayout = new StackLayout();
		accountStackLayout.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
		accountStackLayout.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
		accountStackLayout.SetValue(StackBase.SpacingProperty, 2d);

		Label labelAccountImage = new Label
		{
			Text = FontIcon.Account,
			HorizontalTextAlignment = TextAlignment.Center,
			VerticalTextAlignment = TextAlignment.Center,
			TextColor = (Color)Application.Current.Resources["Secondary"],
			FontSize = 30,
			FontFamily = "MaterialIcons-Outlined-Regular"
		};

		accountStackLayout.Children.Add(labelAccountImage);

		Label labelAccountTitle = new Label
		{
			Text = AppResources.Project_Info_Text_Button,
			TextColor = (Color)Application.Current.Resources["Tertiary"]
		};

		accountStackLayout.Children.Add(labelAccountTitle);

		Border borderAccount = new Border
		{
			Content = accountStackLayout,
			HeightRequest = 80,
			WidthRequest = 120,
			BackgroundColor = Colors.Transparent,
			Stroke = Brush.Transparent,
			StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = new CornerRadius(40) }
		};

		var touchAccountBehavior = new CommunityToolkit.Maui.Behaviors.TouchBehavior
		{
			DefaultAnimationDuration = 100,
			PressedAnimationEasing = Microsoft.Maui.Easing.CubicIn,
			PressedBackgroundColor = Colors.White,
			PressedOpacity = 0.4
		};

		borderAccount.Behaviors.Add(touchAccountBehavior);

		TapGestureRecognizer tapGestureRecognizerAccount = new TapGestureRecognizer();
		tapGestureRecognizerAccount.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(HomePageViewModel.AccountPageCommand)));
		borderAccount.GestureRecognizers.Add(tapGestureRecognizerAccount);

		stackLayoutAccount.Children.Add(borderAccount);

		gridShortCut.Children.Add(stackLayoutAddProject);
		gridShortCut.Children.Add(stackLayoutAccount);

		grid.Children.Add(gridShortCut);
		Content = grid;
	}
}
