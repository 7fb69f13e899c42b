using BarcodeScanning;
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Maui.Core;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http.Resilience;
using Microsoft.Identity.Client;
using Polly;
using AlveNia.Core.Model;
using AlveNia.Core.Model.Accounts.Services;
using AlveNia.Core.Model.Persistance;
using AlveNia.Mobile.Views;
using AlveNia.Mobile.ViewModel;
using AlveNia.Services.ApiClient;
using AlveNia.Services.Local;
using System.Threading;
using AlveNia.Core.Model.Schedule;
using Microsoft.Maui.Handlers;

namespace AlveNia.Mobile;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder()
            .UseMauiCommunityToolkit()
            .UseMauiCommunityToolkitMarkup()
            .UseMauiApp<App>();

        builder.UseMauiCommunityToolkit()
                .ConfigureFonts(fonts =>
                {
                    fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                    fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                    fonts.AddFont("MaterialSymbolsOutlinedFILLGRAD24-200-0-0.ttf", "MaterialIcons-Outlined-Regular");
                })
                .UseBarcodeScanning();

#if ANDROID
        TimePickerHandler.Mapper.AppendToMapping("TimePicker", (handler, view) =>
        {
            //sets the background to transparent because otherworse this is rendered within a dialog which renders the same as ios, where no background should always
            //be set
            handler.PlatformView.SetBackgroundColor(Android.Graphics.Color.Transparent);
        });
#endif

        SetupServices(builder);
        SetupPages(builder);
        SetupViewModels(builder);

        return builder.Build();
    }

    private static void SetupServices(MauiAppBuilder builder)
    {
        var settings = new AppSettings();
        var publicClient = PublicClientApplicationBuilder
                .Create(settings.ClientID)
                .WithB2CAuthority(settings.Authority)
                .Build();
        
        var httpResilienceOptions = new HttpStandardResilienceOptions
        {
            TotalRequestTimeout =
            {
                // Defines the maximum amount of time the entire operation is allowed to run
                Timeout = TimeSpan.FromSeconds(70),
            },
            AttemptTimeout =
            {
                // Defines the maximum amount of time a single attempt is allowed to run
                Timeout = TimeSpan.FromSeconds(20),
            },
            Retry =
            {
                // Define the maximum number of retry attempts in case of failure
                MaxRetryAttempts = 3,

                // Define the delay strategy between retries (Exponential backoff increases delay)
                Delay = TimeSpan.FromSeconds(2),
                BackoffType = DelayBackoffType.Exponential
            },
            CircuitBreaker =
            {
                SamplingDuration = TimeSpan.FromSeconds(120),
                MinimumThroughput = 24,
                FailureRatio = 0.9,
                BreakDuration = TimeSpan.FromSeconds(30),
            }
        };

        builder.Services.AddHttpClient("client", client => client.BaseAddress = settings.BaseAddressUri)
            .AddHttpMessageHandler<TokenHandler>()
            .AddStandardResilienceHandler(option =>
            {
                option.TotalRequestTimeout = httpResilienceOptions.TotalRequestTimeout;
                option.AttemptTimeout = httpResilienceOptions.AttemptTimeout;
                option.Retry = httpResilienceOptions.Retry;
                option.CircuitBreaker = httpResilienceOptions.CircuitBreaker;
            });

        builder.Services.AddHttpClient("subscription", client => client.BaseAddress = settings.BaseAddressUri)
            .AddStandardResilienceHandler(option =>
            {
                option.TotalRequestTimeout = httpResilienceOptions.TotalRequestTimeout;
                option.AttemptTimeout = httpResilienceOptions.AttemptTimeout;
                option.Retry = httpResilienceOptions.Retry;
                option.CircuitBreaker = httpResilienceOptions.CircuitBreaker;
            });

        builder.Services.AddSingleton<ISettings>(settings);
        builder.Services.AddSingleton(publicClient);

        builder.Services.AddSingleton<IStateService, StateService>();
        builder.Services.AddSingleton<IShellService, ShellService>(sp => new ShellService(Shell.Current));

        builder.Services.AddSingleton<AlveNia.Core.Model.Accounts.Services.IAuthenticationService, AuthenticationService>();
        builder.Services.AddTransient<TokenHandler>();
        builder.Services.AddTransient<CancellationTokenSource>();

        builder.Services.AddSingleton<ISubscriptionService, SubscriptionService>();
        builder.Services.AddSingleton<INotificationService, NotificationService>();
    }

    private static void SetupPages(MauiAppBuilder builder)
    {
        builder.Services.AddTransient<LanguagePage>();
        builder.Services.AddTransient<WelcomePage>();
        builder.Services.AddTransient<RegisterPage>();
        builder.Services.AddTransient<ValidationPage>();
        builder.Services.AddTransient<CreateProjectInvite>();
        builder.Services.AddTransient<ScanDevice>();
        builder.Services.AddTransient<ConnectionPage>();
        builder.Services.AddTransient<ProjectSettingsPage>();
        builder.Services.AddTransient<DeviceSettingsView>();
        builder.Services.AddTransient<HistoryView>();

        builder.Services.AddTransient<HomePage>();
        builder.Services.AddTransient<AccountPage>();
        builder.Services.AddSingleton<ProjectDevicesView>();
        builder.Services.AddSingleton<DeviceScheduleView>();
    }

    private static void SetupViewModels(MauiAppBuilder builder)
    {
        HomePageViewModel.ViewName = "HomePage";
        ProjectDevicesViewModel.ViewName = "ProjectDevicesView";
        
        LanguagePageViewModel.ViewName = "LanguagePage";
        WelcomePageViewModel.ViewName = "WelcomePage";
        RegisterPageViewModel.ViewName = "RegisterPage";
        ValidationPageViewModel.ViewName = "ValidationPage";
        CreateProjectInviteViewModel.ViewName = "CreateProjectInvite";
        ScanDeviceViewModel.ViewName = "ScanDevice";
        AccountViewModel.ViewName = "AccountPage";
        ConnectionPageViewModel.ViewName = "ConnectionPage";
        DeviceScheduleViewModel.ViewName = "DeviceScheduleView";
        ProjectSettingsViewModel.ViewName = "ProjectSettingsPage";
        DeviceSettingsViewModel.ViewName = "DeviceSettingsView";
        HistoryViewModel.ViewName = "HistoryView";

        builder.Services.AddSingleton<ApplicationService>();
        builder.Services.AddTransient<LanguagePageViewModel>();
        builder.Services.AddTransient<WelcomePageViewModel>();
        builder.Services.AddTransient<RegisterPageViewModel>();
        builder.Services.AddTransient<ValidationPageViewModel>();
        builder.Services.AddTransient<CreateProjectInviteViewModel>();
        builder.Services.AddTransient<ScanDeviceViewModel>();

        builder.Services.AddTransient<HomePageViewModel>();
        builder.Services.AddTransient<AccountViewModel>();
        builder.Services.AddTransient<ProjectDevicesViewModel>();
        builder.Services.AddTransient<ConnectionPageViewModel>();
        builder.Services.AddTransient<DeviceScheduleViewModel>();
        builder.Services.AddTransient<ProjectSettingsViewModel>();
        builder.Services.AddTransient<DeviceSettingsViewModel>();
        builder.Services.AddTransient<HistoryViewModel>();
    }
}
