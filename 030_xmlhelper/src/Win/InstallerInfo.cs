/*
 * Describes one installer to run: the installer file (inherited from FullFileInfo), the program it
 * installs, its arguments, a priority used for ordering, an estimated duration in seconds, and a
 * Windows-installer flag. The copy constructor copies each field, and priorityComparison orders
 * instances by Priority.
 */
using utilities;
using System.IO;
using System.Text;

namespace xmlhelper.Win
{
    /// <summary>
    /// SRR action config defined in SOS
    /// </summary>
    public class InstallerInfo : FullFileInfo
    {

        #region data definition
        /// <summary>
        /// Unspecified priority is -1, so under priorityComparison these entries sort ahead of any
        /// priority of 0 or more.
        /// </summary>
        public const int DEFAULT_Priority = -1;
        public const int DEFAULT_EstimatedSeconds = 60;
        #endregion data definition


        #region properties
        public ProgramInfo Program { get; private set; }
        public string Arguments { get; private set; }
        public int Priority { get; private set; }
        public int EstimatedSeconds { get; private set; }
        public bool IsWinInstaller { get; private set; }
        #endregion properties


        #region constructure
        /// <summary>
        /// Field-by-field copy; Program is a reference, so the copy and the source share the same
        /// ProgramInfo object.
        /// </summary>
        public InstallerInfo(InstallerInfo src) : base(src)
        {
            this.Program = src.Program;
            this.Arguments = src.Arguments;
            this.Priority = src.Priority;
            this.EstimatedSeconds = src.EstimatedSeconds;
            this.IsWinInstaller = src.IsWinInstaller;
        }
        public InstallerInfo(
            ProgramInfo program,
            FullFileInfo installerFile,
            string arguments,
            int estimatedSeconds = DEFAULT_EstimatedSeconds,
            int priority = DEFAULT_Priority,
            bool isInstaller = false
        ) : base(installerFile)
        {
            this.Program = program;
            this.Arguments = arguments;
            this.Priority = priority;
            this.EstimatedSeconds = estimatedSeconds;
            this.IsWinInstaller = isInstaller;

        }
        #endregion constructure

        #region public static functions
        /// <summary>
        /// Fits Comparison&lt;InstallerInfo&gt; for List.Sort, giving ascending order. For example,
        /// priorities 5 and -1 give 6, which puts -1 first.
        /// </summary>
        public static int priorityComparison(InstallerInfo x, InstallerInfo y)
        {
            return x.Priority - y.Priority;
        }
        #endregion


        #region override function
        public override string ToString()
        {
            StringBuilder desc = new StringBuilder();
            // The base FullFileInfo description is appended last, after this type's own fields.
            desc.Append("Program:").Append(Program).
                Append(", Arguments:").Append(Arguments).
                Append(", Priority:").Append(Priority).
                Append(", EstimatedSeconds:").Append(EstimatedSeconds).
                Append(", IsWinInstaller:").Append(IsWinInstaller).
                Append(", FileInfo:").Append(base.ToString());
            return desc.ToString();
        }
        #endregion override function
    }
}
