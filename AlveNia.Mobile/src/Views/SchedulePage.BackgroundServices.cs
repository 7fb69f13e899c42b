/*
 * Sets the schedule view model as binding context, then creates a GetDataFromServer (calling
 * SetData), a WindowsBackgroundRecieverService (calling RecieveFromService) and a
 * WindowsPushNotificationService, all before InitializeComponent builds the page.
 */
using AlveNia.Core.Model.Schedule;
using AlveNia.Infra.Contracts.Notification;
using AlveNia.Infra.Services.Notification;
using AlveNia.Mobile.Notification;
using AlveNia.Mobile.Services.BackgroundService;

namespace AlveNia.Mobile.Views;


using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;

using AlveNia.Mobile.ViewModel;

public partial class SchedulePage : ContentPage
{
    private bool _isScan;
    public SchedulePage(SchedulePageViewModel schedulePageViewModel)
    {
        BindingContext = schedulePageViewModel;

        new GetDataFromServer().SetData();
        
        new WindowsBackgroundRecieverService().RecieveFromService();
        
        new WindowsPushNotificationService();
        
        InitializeComponent();
    }
}
