using System;
using System.IO;
using Excal;
using Xunit;

namespace Tests.Utilities
{
    public class DiagsLogTests
    {
        [Fact]
        public void DiagsLogReader_TurnsTheLogIntoKeyValueLines()
        {
            string esp = TestDirs.Create();
            string log = Path.Combine(esp, @"EFI\Torritix\logs\diags_current.xml");
            TestDirs.WriteWindowsPath(log, "<SupportAssistPrebootDiagnosticLog><LogNumber>7</LogNumber><ePSA_Data>" +
                "<ePSAFullVersion>4301.12</ePSAFullVersion><LogData><ErrorCode>2000-0141</ErrorCode></LogData></ePSA_Data>" +
                "<BIOS_Data><ErrorCategory>Storage</ErrorCategory></BIOS_Data></SupportAssistPrebootDiagnosticLog>");

            string text = new DiagsLogReader(esp).Current.ToString();

            string nl = Environment.NewLine;
            Assert.Equal("LogNumber=7" + nl + "EpsaData.ePSAFullVersion=4301.12" + nl + "EpsaData.LogData.ErrorCode=2000-0141" + nl
                + "BiosData.ErrorCategory=Storage" + nl, text);
            Assert.Equal("4301.12", DiagsLogReader.ReadESPAversion(esp));
            Assert.Equal("unknown", DiagsLogReader.ReadESPAversion(TestDirs.Create()));
        }
    }
}
