/*
 * Describes a device by a 64-bit MAC value and a type string.
 */
namespace AlveNia.Core.Model.DeviceManagement
{
    public class Device
    {
        public ulong MAC { get; set; }
        public string Type { get; set; }
    }
}
