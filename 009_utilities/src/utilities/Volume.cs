namespace utilities
{
    /// <summary>A mounted volume.</summary>
    public class Volume
    {
        public Volume(string logicalDrive)
        {
            this.logicalDrive = logicalDrive;
        }

        /// <summary>Its drive, without a trailing separator ("E:").</summary>
        public string logicalDrive { get; }
    }
}
