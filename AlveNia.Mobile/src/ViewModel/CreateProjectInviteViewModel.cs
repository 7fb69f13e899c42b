/*
 * Receives the AccountId query parameter on navigation and copies it into the shared application
 * service. GoToScanDevice then makes an empty project current and opens the scanner, while
 * GoToHomePage goes straight to the project list.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace AlveNia.Mobile.ViewModel;

/// <summary>
/// First page after sign-up: scan the modem of a first project, or go to the project list.
/// </summary>
[QueryProperty(nameof(AccountId), nameof(AccountId))]
public partial class CreateProjectInviteViewModel : PageViewModel
{
    [ObservableProperty] private string _accountId = string.Empty;

    public static string ViewName { get; set; } = null!;

    public CreateProjectInviteViewModel(ApplicationService appViewModel) : base(appViewModel)
    {
    }

    /// <summary>
    /// Runs on each set, including the one from the query, so the application service holds the
    /// latest id.
    /// </summary>
    partial void OnAccountIdChanged(string value) => AppViewModel.AccountId = value;

    [RelayCommand]
    private async Task GoToScanDevice()
    {
        // This page is recorded as the current view before the scanner opens.
        AppViewModel.CurrentView = ViewName;
        AppViewModel.CurrentProject = new ProjectViewModel(AppViewModel);
        await AppViewModel.OpenViewAsync(ScanDeviceViewModel.ViewName);
    }

    [RelayCommand]
    private async Task GoToHomePage()
    {
        await AppViewModel.OpenViewAsync(HomePageViewModel.ViewName);
    }
}
