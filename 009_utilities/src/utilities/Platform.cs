/*
 * Holds a platform's settings as a list of Settings name/value pairs.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace utilities
{
	public class Platform
	{
        public List<Settings> PFSettings { get; set; }//platform setting
    }
}
