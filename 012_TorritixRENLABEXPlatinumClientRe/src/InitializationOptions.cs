namespace Torritix.RENLABEX.Platinum.ClientRequestHandler.Interfaces
{
    /// <summary>
    /// Initialization options for Platinum Service on a client machine
    /// </summary>
    public class InitializationOptions
    {
        /// <summary>
        /// If true, do not allow sending data until unified consent framework has user consent
        /// </summary>
        public bool EnforceUnifiedConsent { get; set; }
    }
}
