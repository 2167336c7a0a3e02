/*
 * Describes one disk image chosen for writing to a USB drive, built either from a local file path
 * or from downloaded package contents. The path constructor reads the file's length, converts it
 * to gigabytes and picks a format from the extension. The package constructor marks the image as
 * EXCAL, sets a flag on a shared singleton, then takes the first existing ServiceOS file found by
 * GetExcalSingleFile, which delegates to GetExcalFiles. Those lookups read ExcalContents, so it
 * must be assigned before they run.
 */
using System.Collections.Generic;
using System.IO;
using utilities;
using WinIso2Usb.Utils.ExcaliburUtils;

namespace WinIso2Usb.Models
{   
    public class ImageInfo
    {
        #region Fields
        /// <summary>
        /// Bytes per gigabyte, 1,073,741,824; a 4,294,967,296-byte file gives Size 4.0.
        /// </summary>
        private const ulong gb = 1024U * 1024U * 1024U;
        private string drive;
        private string imageFile;
        private ImageFormatType imageFormat;
        private float extractedSize;
        /// <summary>
        /// The field is readonly but the array is not, so callers can still replace its elements.
        /// </summary>
        public static readonly string[] UbuntuOsCode = new string[] {  
            "1204A",  // Ubuntu 12.04 diff os 
            "UB14A",  // Ubuntu 14.04 diff os 
            "U1404",  // Ubuntu 14.04 MP
            "14041",  // Ubuntu 14.04 MP WYSE
            "UB14C",  // Ubuntu 14.04 diff os 
            "UIOT2",  // Ubuntu 14.04 IoT MP
            "UB154",  // Ubuntu 15.04 diff os
            "UIOT1",   // Ubuntu 15.04 IoT MP
            "UB16G", // Ubuntu 16.04 gaming 
            "U1604",  // Ubuntu 16.04 diff os
            "UB16P",  // Ubuntu 16.04 premium  
            "U16SP",  // Ubuntu 16.04 Server Premium diff os
            "UB164",  // Ubuntu 16.04 MP
            "16041",  // Ubuntu 16.04 MP WYSE
            "US164",  // Ubuntu 16.04 IoT MP
            "S1604",  // Ubuntu 16.04 IoT MP WYSE
            "UBS184", // Ubuntu 18.04 IoT
            "S1804"   // Ubuntu 18.04 IoT ISO 
        }; 
        #endregion
        #region Ctor

        public ImageInfo(string path, string oslogo)
        {
            // If the file is missing, only OSLogo is set; Size stays 0, Name and FullPath stay
            // null, and ImageFormat is never assigned.
            if (File.Exists(path))
            {
                FileInfo info = new FileInfo(path);
                // Length is cast to float before dividing, so fractions of a gigabyte are kept,
                // e.g. 1,610,612,736 bytes gives 1.5, with float precision.
                this.Size = (float)info.Length / gb;
                // Starts equal to the file size; callers may overwrite it later through the public
                // setter.
                this.ExtractedSize = this.Size;
                this.Name = info.Name;
                this.FullPath = path;

                this.ImageFormat = ImageFormatType.Unknown;
                this.ImageFile = null;
                // GetExtension keeps the leading dot, so "Setup.ISO" yields ".ISO", which the
                // case-insensitive check below accepts.
                string ext = Path.GetExtension(this.FullPath);
                
                if (ext.Equals(".iso", System.StringComparison.OrdinalIgnoreCase))
                {
                    this.ImageFormat = ImageFormatType.ISO;
                }
                else if (ext.Equals(".zip", System.StringComparison.OrdinalIgnoreCase))
                {
                    // A .zip file is classified as IMG; any other extension leaves the format
                    // Unknown.
                    this.ImageFormat = ImageFormatType.IMG;
                }
            }
            this.OSLogo = oslogo;
        }

        /// <summary>
        /// contents might be ERI or ERM Packages
        /// </summary>
        public ImageInfo(ExcalDownloadInfo contents)
        {
            this.ExcalContents = contents;
            this.ImageFormat = ImageFormatType.EXCAL;
            // This changes process-wide state, so any other code reading the singleton sees the
            // flag as soon as this constructor runs.
            Singleton<ExcalSystemInfo>.Instance.IsExcalibur = true;

            // Must follow the ExcalContents assignment, since the lookup reads it and would
            // otherwise find nothing.
            string path = GetExcalSingleFile(ExcalFileType.ServiceOS);
            // When no ServiceOS file exists, Size stays 0 and Name and FullPath stay null, though
            // the format is still EXCAL.
            if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
            {
                FileInfo info = new FileInfo(path);
                this.Size = (float)info.Length / gb;
                this.ExtractedSize = this.Size;
                this.Name = info.Name;
                this.FullPath = path;
            }
        }
        #endregion

        #region Properties
        public string Drive
        {
            get
            {
                return drive;
            }
            set
            {
                drive = value;
            }
        }

        public string ImageFile
        {
            get
            {
                return imageFile;
            }
            set
            {
                imageFile = value;
            }
        }

        public ImageFormatType ImageFormat
        {
            get
            {
                return imageFormat;
            }
            set
            {
                imageFormat = value;
            }
        }
        /// <summary>
        /// Size of the ISO in GBs
        /// </summary>
        public float Size
        {
            get;
            private set;
        }

        /// <summary>
        /// Name of the ISO/IMG
        /// </summary>
        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Path to ISO/IMG
        /// </summary>
        public string FullPath
        {
            get;
            private set;
        }

        /// <summary>
        /// OS Name such as windows, ubuntu, etc.
        /// </summary>
        public string OSLogo
        {
            get;
            private set;
        }
        
        public float ExtractedSize
        {
            get
            {
                return extractedSize;
            }
            set
            {
                extractedSize = value;
            }
        }

        /// <summary>
        /// Only the package constructor sets this; for path-based images it stays null and the file
        /// lookups return nothing.
        /// </summary>
        public ExcalDownloadInfo ExcalContents { get; private set; }

        /// <summary>
        /// store the Locally Excal downloaded ERI unzipped HDPT image path 
        /// </summary>
        public string ExcalImagePath { get; set; }

        #endregion

        #region Methods
        /// <summary>
        /// Walks groups then files in list order, skipping null groups, null file lists and null
        /// files, and keeps paths whose type matches, are not blank and exist on disk at call time.
        /// Duplicate paths are kept. The result is empty, never null, when nothing matches.
        /// </summary>
        public List<string> GetExcalFiles(ExcalFileType type)
        {
            List<string> results = new List<string>();
            if (this.ExcalContents?.GroupList == null)
            {
                return results;
            }
            foreach (var group in this.ExcalContents.GroupList)
            {
                if (group?.FileList != null)
                {
                    foreach (var file in group.FileList)
                    {
                        if (file != null
                            && file.Type == type
                            && !string.IsNullOrWhiteSpace(file.DstFullPath)
                            && File.Exists(file.DstFullPath))
                        {
                            results.Add(file.DstFullPath);
                        }
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// get single file path 
        /// </summary>
        public string GetExcalSingleFile(ExcalFileType type)
        {               
            // Returns the first match in group-then-file order, or string.Empty when none exists
            // on disk.
            List <string> fileList = GetExcalFiles(type);
            if (fileList != null && fileList.Count > 0)
            {
                return fileList[0];
            }
            else
            {
                return string.Empty;
            }
        }

        #endregion
    }
}
