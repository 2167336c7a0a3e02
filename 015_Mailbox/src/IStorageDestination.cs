namespace Mailbox
{
    /// <summary>
    /// Where a mailbox is stored: the flash (FlashStorageDestination) or a local file (LocalFileStorageDestination).
    /// </summary>
    internal interface IStorageDestination
    {
    }
}
