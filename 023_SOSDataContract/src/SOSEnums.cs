/*
 * Holds four enumerations nested in one class, covering session names, partition states, sender
 * kinds and Windows editions, with no logic of their own.
 */
namespace SOSDataContract
{
    
    public class SOSEnums
    {
        public enum AppSessionMnemonicNames
        {
            osritool,
            sossession
        }
        public enum PartitionStatus
        {
            Good,
            Mountable,
            Missing
        }
        /// <summary>
        /// The explicit values pin each sender to its integer, so reordering members keeps them
        /// unchanged.
        /// </summary>
        public enum SenderEnum
        {
            agent = 0,
            sos = 1,
            helper = 2,
            audit = 3
        }              
        public enum WinEditions
        {
            WIN10_PRO,
            WIN10_HOME,
            WIN10_ENTERPRISE,
            WIN10_S,
            WIN10_HOME_CHS,
            OTHER
        }
    }
}
