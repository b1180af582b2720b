using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace MelmeTro.Server.Tests
{
    /// <summary>
    /// The SFTP connector's licence operations (022, MelmeTro.SftpconnectorOps) run by name through
    /// the engine. No licence ships, so the licence check refuses: the check and the task operations
    /// behind it stop there, and the licence info reports no hosts.
    /// </summary>
    public class Part022LicenseTests : IClassFixture<Part017OpsTests.AppRoot>
    {
        private readonly string root;

        public Part022LicenseTests(Part017OpsTests.AppRoot app)
        {
            root = app.Root;
        }

        private sealed class Feed : RSBCallback
        {
            public List<Dictionary<string, string>> Items = new List<Dictionary<string, string>>();
            public RSBException Error;

            public void FireItem(RSBItem item)
            {
                Items.Add(item.ListAttrs().Distinct().ToDictionary(name => name, name => item.GetAttr(name)));
            }
        }

        private Feed Call(string operation, params string[] inputs)
        {
            Hashtable args = new Hashtable();
            for (int i = 0; i < inputs.Length; i += 2) args[inputs[i]] = inputs[i + 1];
            Feed feed = new Feed();
            RSBEngine engine = new RSBEngine(root, Path.GetDirectoryName(typeof(Part022LicenseTests).Assembly.Location));
            engine.SetResponseCallBack(feed);
            engine.SetInput(args);
            try
            {
                engine.Call(operation);
            }
            catch (RSBException e)
            {
                feed.Error = e;
            }
            engine.Dispose();
            return feed;
        }

        /// <summary>
        /// sftpconnectorCheckLicense and the task operations AppSetTask and AppRunTasks are refused by the
        /// licence check (the task file is not written); sftpconnectorGetLicenseInfo comes back with no
        /// hosts.
        /// </summary>
        [Fact]
        public void WithoutALicenceTheCheckRefuses()
        {
            string file = Path.Combine(Path.GetTempPath(), "part022-" + Guid.NewGuid().ToString("N") + ".xml");
            Assert.Equal("License", Call("sftpconnectorCheckLicense").Error.GetCode());
            foreach (string operation in new[] { "sftpconnectorAppSetTask", "sftpconnectorAppRunTasks" })
                Assert.Equal("License", Call(operation, "filename", file, "taskname", "t", "script", "s").Error.GetCode());
            Assert.False(File.Exists(file));
            Feed info = Call("sftpconnectorGetLicenseInfo");
            Assert.Null(info.Error);
            Assert.Equal("0", info.Items.Single()["license:maxhosts"]);
        }
    }
}
