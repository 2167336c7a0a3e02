/*
 * Turns a diagnostic XML log into a flat text report made of key=value lines, one line for each
 * recognized element. DiagsLog.Parse walks the root's direct children and passes the ePSA_Data and
 * BIOS_Data subtrees to the nested EpsaData and BiosData parsers. EpsaData passes its LogData
 * subtree on to LogData.Parse in the same way. Each level builds its own ret string, and the
 * parent appends the child's ret as soon as the child returns, so lines follow document order. A
 * few values (LogNum, EpsaFullVersion, ErrCat) are also kept in fields, and elements with unknown
 * names are written to the debug log and skipped.
 */
using System;
using System.Diagnostics;
using System.Xml;

namespace Excal
{
    public class DiagsLog
    {
        /// <summary>
        /// The reader compares N_ROOT against document-level nodes. The other constants are
        /// compared against node.Name in the Parse switches, where matching is exact and
        /// case-sensitive.
        /// </summary>
        public const string N_ROOT = "SupportAssistPrebootDiagnosticLog";
        public const string N_SCHEMA = "Schema";
        public const string N_LOGTIMESTAMP = "LogTimeStamp";
        public const string N_LOGNUMBER = "LogNumber";
        public const string N_EPSADATA = "ePSA_Data";
        public const string N_BIOSDATA = "BIOS_Data";
        public const string N_DEVICE = "Device";
        public const string N_LOGDATA = "LogData";
        public const string N_MEMRXCOUNT = "MemRxCount";
        public const string N_DIMMIDENTIFIER  = "DimmIdentifier";
        public const string N_DIMMMANUFACTURER  = "DimmManufacturer";
        public const string N_RESULT = "Result";
        public const string N_RETCODE = "ReturnCode";
        public const string N_DEVTESTED = "DevicesTested";
        public const string N_EPSAFULLVERSION = "ePSAFullVersion";
        public const string N_EPSAINVOCATIONCOUNT = "ePSAInvocationCount";
        public const string N_QRCODEURL = "QRCodeURL";

        public const string N_EPSALOGTIMESTAMP = "ePSALogTimeStamp";
        public const string N_EPSAVERSION = "ePSAVersion";
        public const string N_VALIDCODE = "ValidationCode";
        public const string N_ERRCODE = "ErrorCode";
        public const string N_ERRMSG = "ErrorMessage";
        public const string N_MEMRXHEALED = "MemRxHealed";

        public const string N_ERRCAT = "ErrorCategory";
        public const string N_FLAGS = "Flags";
        public const string N_FRU = "FRU_String";
        public const string N_SOSAVAIL = "SOS_Available";
        public const string N_TIMEOUTSEC = "TimeOutSeconds";
        public const string N_OSBOOTFAILCOUNT = "OSBootFailCount";
        
        /// <summary>
        /// Each recorded value becomes one line. For example, the key LogNumber with the text 17
        /// gives "LogNumber=17" followed by Environment.NewLine, so every line of the report ends
        /// with a newline.
        /// </summary>
        public static readonly string KVFMT = "{0}={1}" + Environment.NewLine;
        
        /// <summary>
        /// Holds the text of the last LogNumber element seen, and stays empty if the log has none.
        /// </summary>
        public string LogNum   = string.Empty;
        /// <summary>
        /// The report grows only by appending and nothing resets it, so parsing twice into the same
        /// instance repeats the lines.
        /// </summary>
        public string ret = string.Empty;
        public EpsaData epsaData;
        public BiosData biosData;

        /// <summary>
        /// Parses the log file and stores the data in variables
        /// </summary>
        /// <param name="parent">Root node of the log</param>
        public void Parse(XmlNode parent) {

            // Only direct children are examined. Comment nodes appear here as "#comment" and fall
            // through to the default branch.
            foreach (XmlNode node in parent.ChildNodes) {
                switch (node.Name) {
                    case N_SCHEMA:
                        // An element with no text gives an empty InnerText, which produces a line
                        // such as "Schema=".
                        ret += string.Format(KVFMT, N_SCHEMA, node.InnerText);
                        break;
                    case N_LOGNUMBER:
                        LogNum = node.InnerText;
                        ret += string.Format(KVFMT, N_LOGNUMBER, LogNum);
                        break;
                    case N_LOGTIMESTAMP:
                        ret += string.Format(KVFMT, N_LOGTIMESTAMP, node.InnerText);
                        break;
                    case N_EPSADATA:
                        // The sub-parser fills its own ret first, and that whole accumulated
                        // string is then appended here.
                        epsaData.Parse(node);
                        ret += epsaData.ret;
                        break;
                    case N_BIOSDATA:
                        biosData.Parse(node);
                        ret += biosData.ret;
                        break;
                    default:
                        // An unrecognized element does not stop the loop; parsing continues with
                        // the next sibling.
                        LogWrapper.Logger.Debug("Unknown node: " + node.Name);
                        break;
                }

            }
        }

        /// <summary>
        /// Both sub-parsers exist before Parse runs, so Parse can call them directly. If a log
        /// lacks those sections, their fields simply stay empty.
        /// </summary>
        public DiagsLog() {
            epsaData = new EpsaData();
            biosData = new BiosData();
        }

        /// <summary>
        /// Returns the accumulated report, which is empty until Parse has been called.
        /// </summary>
        public override string ToString() {
            return ret;
        }

        /// <summary>
        /// Parses the LogData element nested inside ePSA_Data. Keys carry the prefix
        /// "EpsaData.LogData", so ErrorCode becomes "EpsaData.LogData.ErrorCode=…".
        /// </summary>
        public class LogData {
            protected const string pref = "EpsaData.LogData";
            public string ret = string.Empty;

            public void Parse(XmlNode parent) {
                foreach (XmlNode node in parent.ChildNodes) {
                    switch (node.Name) {
                        case N_EPSALOGTIMESTAMP:
                            ret += string.Format(KVFMT, pref + ".ePSALogTimeStamp", node.InnerText);
                            break;
                        case N_EPSAVERSION:
                            ret += string.Format(KVFMT, pref + ".ePSAVersion", node.InnerText);
                            break;
                        case N_ERRCODE:
                            ret += string.Format(KVFMT, pref + ".ErrorCode", node.InnerText);
                            break;
                        case N_VALIDCODE:
                            ret += string.Format(KVFMT, pref + ".ValidationCode", node.InnerText);
                            break;
                        case N_ERRMSG:
                            ret += string.Format(KVFMT, pref + ".ErrorMessage", node.InnerText);
                            break;
                        case N_MEMRXHEALED:
                            // MemRxHealed is also matched in EpsaData, and only the prefix tells
                            // the two levels apart in the report.
                            ret += string.Format(KVFMT, pref + ".MemRxHealed", node.InnerText);
                            break;
                        default:
                            LogWrapper.Logger.Debug("Unknown node: " + node.Name);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Parses the ePSA_Data element, prefixing its keys with "EpsaData". It also delegates the
        /// nested LogData element to its own LogData instance.
        /// </summary>
        public class EpsaData {
            public string EpsaFullVersion = string.Empty;
            public string ret = string.Empty;
            public LogData logData;

            protected const string pref = "EpsaData";

            public EpsaData() {
                logData = new LogData();
            }

            public void Parse(XmlNode parent) {
                foreach (XmlNode node in parent.ChildNodes) {
                    switch (node.Name) {
                        case N_DEVTESTED:
                            ret += string.Format(KVFMT, pref + ".DevicesTested", node.InnerText);
                            break;
                        case N_LOGDATA:
                            // The nested LogData lines are placed inline, at the position of the
                            // LogData element among its siblings.
                            logData.Parse(node);
                            ret += logData.ret;
                            break;
                        case N_EPSAFULLVERSION:
                            ret += string.Format(KVFMT, pref + ".ePSAFullVersion", node.InnerText);
                            // Kept separately so that DiagsLogReader.ReadESPAversion can read it.
                            // When the element appears more than once, the last one wins.
                            EpsaFullVersion = node.InnerText;
                            break;
                        case N_EPSAINVOCATIONCOUNT:
                            ret += string.Format(KVFMT, pref + ".ePSAInvocationCount", node.InnerText);
                            break;
                        case N_SCHEMA:
                            // The same Schema name as at the root is matched here, but it is
                            // recorded under the EpsaData prefix.
                            ret += string.Format(KVFMT, pref + ".Schema", node.InnerText);
                            break;
                        case N_RESULT:
                            ret += string.Format(KVFMT, pref + ".Result", node.InnerText);
                            break;
                        case N_RETCODE:
                            ret += string.Format(KVFMT, pref + ".ReturnCode", node.InnerText);
                            break;
                        case N_QRCODEURL:
                            ret += string.Format(KVFMT, pref + ".QRCodeURL", node.InnerText);
                            break;
                        case N_MEMRXHEALED:
                            ret += string.Format(KVFMT, pref + ".MemRxHealed", node.InnerText);
                            break;
                        case N_MEMRXCOUNT:
                            ret += string.Format(KVFMT, pref + ".MemRxCount", node.InnerText);
                            break;
                        case N_DIMMIDENTIFIER:
                            ret += string.Format(KVFMT, pref + ".DimmIdentifier", node.InnerText);
                            break;
                        case N_DIMMMANUFACTURER:
                            ret += string.Format(KVFMT, pref + ".DimmManufacturer", node.InnerText);
                            break;
                        default:
                            LogWrapper.Logger.Debug("Unknown node: " + node.Name);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Parses the BIOS_Data element, prefixing its keys with "BiosData" and keeping the last
        /// ErrorCategory text in ErrCat.
        /// </summary>
        public class BiosData {
            public string ErrCat = string.Empty;

            public string ret = string.Empty;
            protected string pref = "BiosData";

            /// <summary>
            /// The enumerators take default values 0 through 3, in declaration order.
            /// </summary>
            public enum Flag : int {
                BIOS_FL_SOS_AVAILABLE,
                BIOS_FL_DBAR_AVAILABLE,
                BIOS_FL_DISABLE_IN_SETUP,
                BIOS_FL_SHUTDOWN
            }

            public void Parse(XmlNode parent) {
                foreach (XmlNode node in parent.ChildNodes) {
                    switch (node.Name) {
                        case N_ERRCAT:
                            ErrCat = node.InnerText;
                            ret += string.Format(KVFMT, pref + ".ErrorCategory", ErrCat);
                            break;
                        case N_ERRMSG:
                            ret += string.Format(KVFMT, pref + ".ErrorMessage", node.InnerText);
                            break;
                        case N_FLAGS:
                            // The Flags text is recorded exactly as written, without being
                            // interpreted.
                            ret += string.Format(KVFMT, pref + ".Flags", node.InnerText);
                            break;
                        case N_FRU:
                            ret += string.Format(KVFMT, pref + ".FRU_String", node.InnerText);
                            break;
                        case N_SOSAVAIL:
                            ret += string.Format(KVFMT, pref + ".SOS_Available", node.InnerText);
                            break;
                        case N_TIMEOUTSEC:
                            ret += string.Format(KVFMT, pref + ".TimeOutSeconds", node.InnerText);
                            break;
                        case N_OSBOOTFAILCOUNT:
                            ret += string.Format(KVFMT, pref + ".OSBootFailCount", node.InnerText);
                            break;
                        default:
                            LogWrapper.Logger.Debug("Unknown node: " + node.Name);
                            break;
                    }
                }
            }
        }
    }
}
