using System;

namespace AlveNia.Core.Model.Schedule
{
    /// <summary>
    /// The modem's own status is the entry of DevicesStatus whose DeviceId is the modem id.
    /// </summary>
    public class StatusReport
    {
        public bool Connected { get; set; }
        public DateTime ReportDate { get; set; }
        public DeviceStatus[] DevicesStatus { get; set; } = [];
    }
}
