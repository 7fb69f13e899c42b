/*
 * The root shell loads its XAML and then ties its flow direction to the shared ChangeDirection
 * instance. That lets the layout flip when the language changes. It then registers string routes
 * so pages that are not in the shell's visual tree can be reached by name.
 */
using AlveNia.Mobile.Extension;
using AlveNia.Mobile.Views;


namespace AlveNia.Mobile
{
    public partial class AppShell : Shell
    {
        #region Constructor
        public AppShell()
        {
            InitializeComponent();

            // Right to left for Arabic: the shell's pages inherit the direction of the chosen language.
            SetBinding(FlowDirectionProperty, new Binding(nameof(ChangeDirection.FlowDirection), source: ChangeDirection.Instance));

            // Each route name matches its page type, so navigating to "WelcomePage" creates a new
            // WelcomePage.
            Routing.RegisterRoute("WelcomePage", typeof(WelcomePage));
            Routing.RegisterRoute("RegisterPage", typeof(RegisterPage));
            Routing.RegisterRoute("ConnectionPage", typeof(ConnectionPage));
            Routing.RegisterRoute("ValidationPage", typeof(ValidationPage));
            Routing.RegisterRoute("CreateProjectInvite", typeof(CreateProjectInvite));
            Routing.RegisterRoute("ScanDevice", typeof(ScanDevice));

            Routing.RegisterRoute("HomePage", typeof(HomePage));
            Routing.RegisterRoute("AccountPage", typeof(AccountPage));

            Routing.RegisterRoute("ProjectDevicesView", typeof(ProjectDevicesView));
            Routing.RegisterRoute("DeviceScheduleView", typeof(DeviceScheduleView));

            Routing.RegisterRoute("ProjectSettingsPage", typeof(ProjectSettingsPage));
            Routing.RegisterRoute("DeviceSettingsView", typeof(DeviceSettingsView));
            Routing.RegisterRoute("HistoryView", typeof(HistoryView));
        }
        #endregion
    }
}
