/*
 * On launch, the activity asks for notification permission if it is denied, starts the
 * notification hub and Firebase, logs their identifiers, and on Android 8 and later registers a
 * high-importance notification channel. If the launching intent carries extras, each key and its
 * string value are copied into a dictionary and passed to NotificationService. OnNewIntent only
 * calls the base class, so extras on later intents are not read here.
 */
using Android.App;
using Android.OS;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using WindowsAzure.Messaging.NotificationHubs;
using Firebase;
using Android.Content;
using AlveNia.Mobile.Model;
using CommunityToolkit.Maui.Core;
using Android.Content.PM;

namespace AlveNia.Mobile;

[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
[IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, "io.obriza.notification" })]
public class MainActivity : MauiAppCompatActivity
{
    // Id of the channel registered in OnCreate; notifications posted with this id go into that
    // channel.
    internal static readonly string CHANNEL_ID = "obriza_notification_channel";
    internal static readonly int NotificationID = 200;

    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.PostNotifications) == Permission.Denied)
        {
            // The request is asynchronous, so setup below continues without waiting for the user's
            // answer; 1 is the request code.
            ActivityCompat.RequestPermissions(this, new[] { Android.Manifest.Permission.PostNotifications }, 1);
        }

        NotificationHub.Start(this.Application, "dev-notification-hub", "Endpoint=sb://notification-hub.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<shared-access-key>");

        Android.Util.Log.Debug("MainActivity", "Notification Installation Id: " + NotificationHub.InstallationId);
        Android.Util.Log.Debug("MainActivity", "Notification Push Channel: " + NotificationHub.PushChannel);
        Android.Util.Log.Debug("MainActivity", "Notification User: " + NotificationHub.UserId);

        var app = FirebaseApp.InitializeApp(this);
        Android.Util.Log.Debug("MainActivity", "FirebaseApp Token: " + app.PersistenceKey);

        // NotificationChannel exists only from API 26, so older versions skip channel creation.
        if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
        {
            var notificationChannel = new NotificationChannel(CHANNEL_ID, "Background Service Channel", NotificationImportance.High);
            var notificationManager = this.GetSystemService(Android.Content.Context.NotificationService) as NotificationManager;
            if (notificationManager != null)
            {
                notificationManager.CreateNotificationChannel(notificationChannel);
            }
        }
        if (Intent?.Extras != null)
        {
            ExtractNotificationData(Intent.Extras);
        }
    }

    protected override void OnNewIntent(Intent? intent)
    {
        base.OnNewIntent(intent);
    }

    private static void ExtractNotificationData(Bundle extras)
    {
        var data = new Dictionary<string, string>();
        // A null key set falls back to an empty array, so an empty dictionary is still pushed.
        foreach (var key in extras.KeySet() ?? Array.Empty<string>())
        {
            // GetString yields null for values that are not strings, so such keys map to null.
            data[key] = extras.GetString(key);
        }
        AlveNia.Mobile.NotificationService.PushNotificationData(data);
    }
}
