namespace Mailbox
{
    /// <summary>
    /// The IStorageDestination implementation for flash.
    /// </summary>
    internal class FlashStorageDestination : IStorageDestination
    {
    }
}
