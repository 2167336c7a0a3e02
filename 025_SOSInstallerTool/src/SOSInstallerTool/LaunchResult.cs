/*
 * Holds one launch's verb and outcome; the DataContract attributes let DataContractJsonSerializer
 * write both properties, despite their private setters, into the result file.
 */
using System.Runtime.Serialization;

namespace SOSInstallerTool
{
    [DataContract]
    class LaunchResult
    {
        [DataMember]
        public string Verb
        {
            get; private set;
        }

        [DataMember]
        public string Result
        {
            get; private set;
        }


        public LaunchResult(string verb, string result)
        {
            Verb = verb;
            Result = result;
        }
    }
}
