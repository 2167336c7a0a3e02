using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using utilities;

namespace OSRIUtils
{
    /// <summary>
    /// Singleton class used to parse Osri schema manifest files and return Osri schema manifest instance.
    /// </summary>
    public class PartitionManifestParser : Singleton<PartitionManifestParser>
    {
        /// <summary>
        /// Gets or sets the file path of OSRI schema manifest which will be parsed.
        /// </summary>
        protected string FilePath{ get; set;}
        public Disklayouts DisklayoutsData { get; set; }

        /// <summary>
        /// Parses specific Osri schema manifest file with the corresponding condition and mode values and sets the properties of the parser singleton instance.
        /// </summary>
        /// <param name="file"> The path of the OSRI schema manifest file to parse.</param>
        /// <param name="condition"> The value of the condition attribute of the disklayout elements to select.</param>
        /// <param name="mode"> The value of the mode attribute of the disklayout elements to select.</param>
        /// <returns>Returns a boolean indicates whether the OsriSchemaManifestParser has successfully parsed the Osri schema manifest file.</returns>
        public bool Parse(string file = null, SchemaCondition condition = SchemaCondition.None, SchemaMode mode = SchemaMode.None)
        {
            bool result = false;
            try
            {
                //Parse specific property values in Osri manifest and save them in current instance.
                if(!string.IsNullOrWhiteSpace(file))
                {
                    FilePath = file;
                }
                file = FilePath;

                LogWrapper.Logger.Info("PartitionManifestParser file: " + file);
                if (!File.Exists(file))
                {
                    LogWrapper.Logger.Warn("PartitionManifestParser file not existed: " + file);
                    return false;
                }
                // Release builds refuse a manifest whose signature does not verify, before any XML
                // is loaded.
                if(Utils.IsReleaseBuild() && !UpdateChecker.verifyManifest(file, false))
                {
                    LogWrapper.Logger.Error("Failed to pass Partition Manifest file signature checking: " + file);
                    return false;
                }

                XDocument doc = XDocument.Load(file);
                // DisklayoutsData is replaced only once the file loads. Earlier failures leave the
                // previous value in place.
                DisklayoutsData = QueryDisklayouts(doc, condition, mode);
                
                result = true;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("PartitionManifestParser.Parse exception: " + ex);

            }

            return result;
        }

        /// <summary>
        /// Queries specific disklayout element with OSRI schema condition in 'condition' attribute and OSRI schema mode in 'mode' attribute.
        /// </summary>
        /// <param name="doc">The XDocument loaded with OSRI layout manifest file.</param>
        /// <param name="condition">The value of 'condition' attribute of element <disklayout>.</param>
        /// <param name="mode">The value of 'mode' attribute of element <disklayout>.</param>
        /// <returns>Returns a list of elements <disklayout> following the condition in arguments.</returns>
        private Disklayouts QueryDisklayouts(XDocument doc, SchemaCondition condition, SchemaMode mode)
        {
            Disklayouts disklayouts = null;
            var root = doc.Root;
            XNamespace ns = root.GetDefaultNamespace();
            IEnumerable<Disklayout> disklayoutsCollection = null;

            try
            {
                // The path to the disklayout elements is evaluated at once, so a missing Object or
                // disklayouts element throws here and the method returns null. The where and
                // select parts run later, at ToList.
                disklayoutsCollection = from e in doc.Root.Element(ns + "Object").Element(ns + "disklayouts").Elements(ns + "disklayout")
                                             where condition!= SchemaCondition.None ?  (string)e.Attribute("condition") == condition.ToString(): true
                                             where mode != SchemaMode.None? (string)e.Attribute("mode") == mode.ToString(): true
                                             select new Disklayout
                                             {
                                                 PartionList = (from r in e.Elements(ns + "partition")
                                                                select new PartitionSchema
                                                                {
                                                                    // Absent attributes read as null through the string
                                                                    // casts. Attribute names are case-sensitive, and
                                                                    // 'Index', 'GUID' and 'FSType' differ in case from
                                                                    // the rest.
                                                                    Size = (string)r.Attribute("size"),
                                                                    Index = (string)r.Attribute("Index"),
                                                                    Type = (string)r.Attribute("type"),
                                                                    Label = (string)r.Attribute("label"),
                                                                    GUID = (string)r.Attribute("GUID"),
                                                                    FSType = (string)r.Attribute("FSType"),
                                                                    Kind = (string)r.Attribute("kind"),
                                                                    Weight = (string)r.Attribute("weight")
                                                                }).ToList(),
                                                 Condition = (string)e.Attribute("condition"),
                                                 Mode = (string)e.Attribute("mode"),
                                                 IsDefault = e.Attribute("default") != null && bool.Parse(e.Attribute("default").Value),
                                                 MinVersion = e.Attribute("minversion") == null ? string.Empty : e.Attribute("minversion").Value
                                             };
            }
            catch (Exception ex)
            {
                disklayoutsCollection = null;
                LogWrapper.Logger.Error("PartitionManifestParser.QuerySettings exception: " + ex);
            }

            if (disklayoutsCollection != null)
            {
                disklayouts = new Disklayouts();
                // Exceptions from the deferred filter and projection surface here, outside the
                // try, and reach the catch in Parse. When no layout matches, the list is empty
                // rather than null.
                disklayouts.DisklayoutList = disklayoutsCollection.ToList();
                disklayouts.DisklayoutList.ForEach(p =>
                    {
                        p.PartionList.ForEach(t =>
                        {
                            // An explicit GUID attribute wins. Otherwise the type GUID is looked
                            // up by exact label, so a label that differs in case gets none.
                            if (string.IsNullOrEmpty(t.GUID) && t.Label != null
                            && PartitionTypeGUIDMatchDic.ContainsKey(t.Label))
                            {
                                t.GUID = PartitionTypeGUIDMatchDic[t.Label];
                            }
                        });
                    });
            }

            return disklayouts;
        }

        /// <summary>
        /// Standard GPT partition type GUIDs: EFI System for ESP, Microsoft Reserved for MSR, basic
        /// data for OS and DATA, and Windows recovery for the remaining three.
        /// </summary>
        protected Dictionary<string, string> PartitionTypeGUIDMatchDic { get; }
        = new Dictionary<string, string>
        {
            {SchemaPartitionType.ESP.ToString(), "C12A7328-F81F-11D2-BA4B-00A0C93EC93B"},
            {SchemaPartitionType.MSR.ToString(), "E3C9E316-0B5C-4DB8-817D-F92DF00215AE"},
            {SchemaPartitionType.OS.ToString(), "EBD0A0A2-B9E5-4433-87C0-68B6B72699C7"},
            {SchemaPartitionType.DATA.ToString(), "EBD0A0A2-B9E5-4433-87C0-68B6B72699C7"},
            {SchemaPartitionType.WINRETOOLS.ToString(), "DE94BBA4-06D1-4D40-A16A-BFD50179D6AC"},
            {SchemaPartitionType.Image.ToString(), "DE94BBA4-06D1-4D40-A16A-BFD50179D6AC"},
            {SchemaPartitionType.DELLSUPPORT.ToString(), "DE94BBA4-06D1-4D40-A16A-BFD50179D6AC"}
        };
    }
}
