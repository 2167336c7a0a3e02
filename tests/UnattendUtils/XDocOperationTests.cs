using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using UnattendUtils;
using UnattendUtils.Components;
using UnattendUtils.Helper;
using Xunit;

namespace Tests.UnattendUtils
{
    /// <summary>
    /// XDocOperation's Create, Update and Insert* parse their XPath with Constants, whose static fields take the root of
    /// Environment.SystemDirectory: empty under Mono, so Constants does not load here (README). These tests run the
    /// parts of those jobs that load: finding and reading a node of an unattend file, and the node that Create writes.
    /// </summary>
    public class XDocOperationTests
    {
        private const string Unattend = "urn:schemas-microsoft-com:unattend";

        [Fact]
        public void XDocOperation_FindsAndReadsANodeAndSerializesTheOneCreateWrites()
        {
            string file = Path.Combine(TestDirs.Create(), "unattend.xml");
            File.WriteAllText(file, "<unattend xmlns='" + Unattend + "' xmlns:wcm='http://schemas.microsoft.com/WMIConfig/2002/State'>" +
                "<settings pass='oobeSystem'><component name='Microsoft-Windows-Shell-Setup'><FirstLogonCommands>" +
                "<SynchronousCommand wcm:action='add'><CommandLine>cmd /c a.cmd</CommandLine><Description>A</Description><Order>2</Order></SynchronousCommand>" +
                "</FirstLogonCommands></component></settings></unattend>");

            using (var op = new XDocOperation<FirstLogonCommands>(file, false))
            {
                Assert.True(op.Init());
                XElement node = op.Find("//settings[@pass='oobeSystem']/component[@name='Microsoft-Windows-Shell-Setup']/FirstLogonCommands");
                SynchronousCommand command = SerializerHelper.Deserialize<FirstLogonCommands>(node, op.DefaultNS).SynchronousCommands.Single();
                Assert.Equal(("cmd /c a.cmd", 2u, "add"), (command.CommandLine, command.Order, command.Action));
            }

            var schema = new UnattendSchema { Settings = new[] { new Settings { Pass = SettingType.OOBESystem, ComponentBases = new ComponentBase[]
                { new ShellSetupComponent { ComponentType = ComponentType.ShellSetup, AutoLogon = new AutoLogon { Username = "anna" } } } } } };
            var ns = new XmlSerializerNamespaces();
            ns.Add("wcm", "http://schemas.microsoft.com/WMIConfig/2002/State");
            XElement created = SerializerHelper.Serialize(schema, ns, Unattend, ComponentType.ShellSetup);

            XNamespace u = Unattend;
            XElement component = created.Element(u + "settings").Element(u + "component");
            Assert.Equal(("oobeSystem", "Microsoft-Windows-Shell-Setup"), ((string)created.Element(u + "settings").Attribute("pass"), (string)component.Attribute("name")));
            Assert.Equal("anna", (string)component.Element(u + "AutoLogon").Element(u + "Username"));
        }
    }
}
