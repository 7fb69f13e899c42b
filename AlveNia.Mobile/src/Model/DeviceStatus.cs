/*
 * Device status record whose nullable DeviceId reads null, not zero, when unset.
 */
namespace AlveNia.Mobile.Model
{
    public class DeviceStatus
    {
        public long? DeviceId { get; set; }

        public int BatteryLevel { get; set; }

        public int SignalStrength { get; set; }

        public bool State { get; set; }
    }
}
