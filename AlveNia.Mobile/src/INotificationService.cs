/*
 * Contract for the live device-status service: EnsureConnected opens the connection for a router,
 * reports arrive through DeviceStatusReceived and OnDeviceStatusReceived, and push-notification
 * data is handed out by TakeNotificationData.
 */
using AlveNia.Core.Model.Schedule;
using AlveNia.Mobile.Model;

namespace AlveNia.Mobile;

public interface INotificationService
{
    event EventHandler<StatusReport>? OnDeviceStatusReceived;

    /// <summary>
    /// Raised with null while connecting, then with the connection's result.
    /// </summary>
    event EventHandler<bool?>? OnServiceConnectionChanged;

    StatusReport? StatusReport { get; }

    Task<bool> EnsureConnected(ulong routerId);
    Task Disconnect();
    Task DeviceStatusReceived(StatusReport statusReport);
    Task RequestStatusReport(ulong routerId);
    void RegisterUserDevice(string userId);
    NotificationData? TakeNotificationData();
}
