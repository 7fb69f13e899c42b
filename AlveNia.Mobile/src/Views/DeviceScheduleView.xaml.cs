using AlveNia.Mobile.ViewModel;

namespace AlveNia.Mobile.Views;

/// <summary>
/// One page for every device: its view model is built for the current device each time it appears.
/// </summary>
public partial class DeviceScheduleView : ContentPage, ISharedView
{
    private readonly ApplicationService _appViewModel;

    public DeviceScheduleView(ApplicationService appViewModel)
    {
        InitializeComponent();
        _appViewModel = appViewModel;
        appViewModel.DeviceScheduleView = this;
    }

    public void DestroyBindings()
    {
        (BindingContext as IDisposable)?.Dispose();
        BindingContext = null;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        DestroyBindings();
        BindingContext = new DeviceScheduleViewModel(_appViewModel);
    }

    protected override bool OnBackButtonPressed()
    {
        (BindingContext as DeviceScheduleViewModel)?.GoBackCommand.Execute(null);
        return true;
    }
}
