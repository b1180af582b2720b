using System;
using System.IO;
using System.Xml;
using Xunit;

namespace MelmeTro.Server.Tests
{
    // InstallProvider's commands, run as its Main runs them, on files made in a temporary folder.
    // Needs MONO_IOMAP=all (the README's command sets it): the program writes Windows paths.
    [Collection("environment")]
    public class Part007Tests
    {
        private static string Run(params string[] args)
        {
            TextWriter old = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try { InstallProvider.Program.Main(args); }
            finally { Console.SetOut(old); }
            return output.ToString();
        }

        private static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void RegistersAndRemovesTheProviderInAMachineConfigCopy()
        {
            string root = TempDir();
            Version v = Environment.Version;
            string configDir = Path.Combine(root, "Microsoft.NET", "Framework", string.Format("v{0}.{1}.{2}", v.Major, v.Minor, v.Build), "CONFIG");
            Directory.CreateDirectory(configDir);
            string config = Path.Combine(configDir, "machine.config");
            File.WriteAllText(config, "<configuration><system.data><DbProviderFactories><add invariant='Other' /></DbProviderFactories></system.data></configuration>");
            Environment.SetEnvironmentVariable("WINDIR", root);
            Environment.SetEnvironmentVariable("GAC_ROOT", Path.Combine(root, "gac"));
            string assembly = typeof(MelmeTro.RSBOperation).Assembly.Location;

            Run("System.Data.RSSBus.Excel", assembly, "System.Data.RSSBus.Excel.ExcelProviderFactory");
            Run("System.Data.RSSBus.Excel", assembly, "System.Data.RSSBus.Excel.ExcelProviderFactory");
            XmlDocument doc = new XmlDocument();
            doc.Load(config);
            XmlNodeList added = doc.SelectNodes("//DbProviderFactories/add[@invariant='System.Data.RSSBus.Excel']");
            Assert.Equal(1, added.Count);
            Assert.StartsWith("System.Data.RSSBus.Excel.ExcelProviderFactory, MelmeTro.Server,", added[0].Attributes["type"].Value);
            Assert.False(string.IsNullOrEmpty(added[0].Attributes["name"].Value));
            Assert.True(File.Exists(Path.Combine(root, "gac", Path.GetFileName(assembly))));

            Run("/u", "System.Data.RSSBus.Excel", assembly);
            doc.Load(config);
            Assert.Null(doc.SelectSingleNode("//add[@invariant='System.Data.RSSBus.Excel']"));
            Assert.NotNull(doc.SelectSingleNode("//add[@invariant='Other']"));
            Assert.False(File.Exists(Path.Combine(root, "gac", Path.GetFileName(assembly))));
        }

        [Fact]
        public void RemoveConnectionDropsOnlyTheProvidersEntries()
        {
            string home = TempDir();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "VisualStudio", "10.0", "ServerExplorer");
            Directory.CreateDirectory(dir);
            string view = Path.Combine(dir, "DefaultView.SEView");
            Guid id = Guid.NewGuid();
            File.WriteAllText(view,
                "<Envelope><Body>" +
                "<RootNode id='r'><Root href='#a1'/></RootNode>" +
                "<Array id='a1' arrayType='x[1]'><item href='#s1'/></Array>" +
                "<NodeSite id='s1'><Node href='#d1'/><Children href='#a2'/></NodeSite>" +
                "<DataConnectionsNode id='d1'/>" +
                "<Array id='a2' arrayType='NodeSite[2]'><item href='#c1'/><item href='#c2'/></Array>" +
                "<NodeSite id='c1'><Node href='#v1'/></NodeSite><DataViewNode id='v1'><Provider>" + id.ToString().ToUpper() + "</Provider></DataViewNode>" +
                "<NodeSite id='c2'><Node href='#v2'/></NodeSite><DataViewNode id='v2'><Provider>" + Guid.NewGuid() + "</Provider></DataViewNode>" +
                "</Body></Envelope>");

            Run("/removeconnection", id.ToString("B"));

            XmlDocument doc = new XmlDocument();
            doc.Load(view);
            Assert.Null(doc.SelectSingleNode("//*[@id='c1']"));
            Assert.Null(doc.SelectSingleNode("//*[@id='v1']"));
            Assert.NotNull(doc.SelectSingleNode("//*[@id='c2']"));
            Assert.Equal("NodeSite[1]", doc.SelectSingleNode("//*[@id='a2']").Attributes["arrayType"].Value);
            Assert.Contains("Invaild GUID", Run("/removeconnection", "not-a-guid"));
        }

        [Fact]
        public void InstallsAndUninstallsTheReportServerExtension()
        {
            string server = TempDir();
            string bin = Path.Combine(server, "bin");
            Directory.CreateDirectory(bin);
            string config = Path.Combine(server, "rsreportserver.config");
            File.WriteAllText(config, "<Configuration><Extensions><Data><Extension Name='SQL' Type='a,b'/></Data></Extensions></Configuration>");

            Run("/installssrs", bin);
            XmlDocument doc = new XmlDocument();
            doc.Load(config);
            Assert.Equal("MelmeTro.SSRS.ExcelConnection,MelmeTro.Server", doc.SelectSingleNode("//Data/Extension[@Name='MelmeTro.Excel']").Attributes["Type"].Value);
            Assert.True(File.Exists(Path.Combine(bin, "MelmeTro.Server.dll")));

            Run("/uninstallssrs", bin);
            doc.Load(config);
            Assert.Null(doc.SelectSingleNode("//Data/Extension[@Name='MelmeTro.Excel']"));
            Assert.NotNull(doc.SelectSingleNode("//Data/Extension[@Name='SQL']"));
            Assert.False(File.Exists(Path.Combine(bin, "MelmeTro.Server.dll")));
        }

        [Fact]
        public void WrongArgumentCountsPrintTheUsage()
        {
            Assert.StartsWith("usage:", Run());
            Assert.StartsWith("usage:", Run("/u", "invariant"));
            Assert.StartsWith("usage:", Run("a", "b", "c", "d"));
            Assert.StartsWith("usage:", Run("invariant", "file.dll"));
        }
    }
}
