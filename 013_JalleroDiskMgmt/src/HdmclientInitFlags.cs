namespace Jallero.DiskMgmt
{
    /// <summary>
    /// Bit values to combine with |. Without [Flags], EnableRunMultiple | ReadOnly prints as 3.
    /// </summary>
    public enum HdmclientInitFlags
    {
        None = 0x00,
        EnableRunMultiple = 0x01, //Any number of client processes can use PM engine
        ReadOnly = 0x02, //Any partition modification operation are restricted
    }
}
