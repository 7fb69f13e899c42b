using AlveNia.Mobile.ViewModel;

namespace AlveNia.Mobile.Views;

public partial class SchedulePage : ContentPage
{
    /// <summary>
    /// Page receives its view model by constructor injection and uses it as the binding context;
    /// the casts below skip a binding context of another type.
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
        (BindingContext as ScheduleViewModel)?.OnAppearingAsync();
    }

    protected override bool OnBackButtonPressed()
    {
        var viewModel = BindingContext as ScheduleViewModel;

        // Ask view model to handle navigation instead of handling all the back handling logic
        viewModel?.GoBackCommand.Execute(this);
        // Do not let android handle the back button
        return true;
    }
}
