namespace AlveNia.Core.Model.Schedule
{
    public class DeviceStatus
    {
        public ulong DeviceId { get; set; }
        public byte? State { get; set; }
        public byte? BatteryLevel { get; set; }
        public byte? SignalQuality { get; set; }
        public ushort? DataVersion { get; set; }

        /// <summary>
        /// Seconds between the device's last message and the report.
        /// </summary>
        public ushort? StatusAge { get; set; }
        public string SystemVersion { get; set; }
    }
}
