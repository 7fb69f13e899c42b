/*
 * Holds push-notification extras as strings; PushNotificationData fills each field from the key of
 * the same name and leaves it null when that key is absent.
 */
namespace AlveNia.Mobile.Model
{
    /// <summary>
    /// The extras of a push notification.
    /// </summary>
    public class NotificationData
    {
        public string Type { get; set; }
        public string Scope { get; set; }
        public string AccountId { get; set; }
        public string ProjectId { get; set; }
        public string DeviceId { get; set; }
        public string View { get; set; }
        public string Item { get; set; }
    }
}
