using System.Collections.Generic;

namespace OSRIUtils
{
    /// <summary>
    /// Download Group to contain related files in each group
    /// </summary>
    public class DownloadGroup
    {
        /// <summary>
        /// Download Group Type
        /// </summary>
        public DownloadGroupType DownloadGroupType { get; set; }

        /// <summary>
        /// Files which belong to this group
        /// </summary>
        public List<DownloadSourceFile> FileList { get; set; }

        /// <summary>
        /// Swb package ID
        /// </summary>
        public string SwbId { get; set; }

        /// <summary>
        /// Title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Release date
        /// </summary>
        public string ReleaseDate { get; set; }
    }
}
