namespace OSRIUtils
{
    public class DownloadSourceFile
    {
        /// <summary>
        /// gets or sets the download source file url
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// gets or sets the download source file size
        /// </summary>
        public string Size { get; set; }

        /// <summary>
        /// gets or sets the download source file path
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// gets or sets the file sha256 hash
        /// </summary>
        public string Sha256 { get; set; }

        /// <summary>
        /// Flag for File downloaded
        /// </summary>
        public bool IsDownloaded { get; set; }

        /// <summary>
        /// Ignore flag for downloading 
        /// </summary>
        public bool IsIgnore { get; set; }

        /// <summary>
        /// Download File group
        /// </summary>
        public DownloadGroupType GroupType { get; set; }

        /// <summary>
        /// Compares 2 instances of DownloadSource object for equal values using the objects properties.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>boolean</returns>
        public override bool Equals(object obj)
        {
            //Check for null and compare run-time types.
            if ((obj == null) || !GetType().Equals(obj.GetType()))
            {
                return false;
            }
            else
            {
                DownloadSourceFile downloadSourceFileObj = obj as DownloadSourceFile;
                // Identity is Url, Path, Sha256 and Size, compared ordinally and case-sensitively.
                // IsDownloaded, IsIgnore and GroupType are ignored, so a file keeps its identity
                // while its flags change.
                return downloadSourceFileObj != null && string.Equals(Url, downloadSourceFileObj.Url) && string.Equals(Path, downloadSourceFileObj.Path) && string.Equals(Sha256, downloadSourceFileObj.Sha256) && string.Equals(Size, downloadSourceFileObj.Size);
            }
        }

        public override int GetHashCode()
        {
            // Url and Path must be non-null here. Sha256 is lowercased, and a null or blank hash
            // contributes -1, so files without a hash still hash consistently.
            return Url.GetHashCode() ^ Path.GetHashCode() ^ (!string.IsNullOrWhiteSpace(Sha256) ? Sha256.ToLower().GetHashCode() : -1);
        }
    }
}
