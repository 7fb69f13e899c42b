using AlveNia.Mobile.ViewModel;

namespace AlveNia.Mobile.Views;

public partial class SchedulePage : ContentPage
{
    /// <summary>
    /// Page receives its view model by constructor injection and uses it as the binding context;
    /// the casts below assume BindingContext stays a ScheduleViewModel.
    /// </summary>
    public SchedulePage(ScheduleViewModel VM)
    {
        InitializeComponent();
        BindingContext = VM;
    }

    /// <summary>
    /// Loading is started without awaiting, so the page appears before data arrives.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        ((ScheduleViewModel)BindingContext)?.OnAppearingAsync();
    }

    protected override bool OnBackButtonPressed()
    {
        var viewModel = (ScheduleViewModel)BindingContext;

        // Ask view model to handle navigation instead of handling all the back handling logic
        viewModel?.GoBackCommand.Execute(this);
        // Do not let android handle the back button
        return true;
    }
}
