/*
 * Lists initialization states; Unknown is zero, so it is the default.
 */
namespace Torritix.RENLABEX.Platinum.ClientRequestHandler.Interfaces
{
    public enum InitializationState
    {
        Unknown,
        NotInitialized,
        Initialized
    }
}
