namespace AlveNia.Mobile.Model
{
    /// <summary>
    /// Bits 0-1 of a device's state byte; Disconnected is never reported by a device.
    /// </summary>
    public enum ActuatorPositions
    {
        Undefined = 0,
        Stopped = 1,
        Running = 2,
        Disconnected = 4
    }

    /// <summary>
    /// Bits 2-3 of a device's state byte.
    /// </summary>
    public enum ActuatorApprovals
    {
        None = 0
    }

    /// <summary>
    /// High nibble of a device's state byte.
    /// </summary>
    public enum DeviceStates
    {
        DeviceInit = 0
    }

    /// <summary>
    /// The modem's state byte.
    /// </summary>
    public enum ByteState : byte
    {
        Running = 1
    }

    public enum UpdateStatuses
    {
        Unknown = 0,
        Modified,
        Synced,
        Outdated,
        UnSaved,
        UnSynced,
        NotConnected
    }
}
