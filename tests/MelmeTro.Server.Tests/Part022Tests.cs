using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace MelmeTro.Server.Tests
{
    /// <summary>
    /// The SFTP connector's operations (022, MelmeTro.SftpconnectorOps) run by name through the
    /// engine: the transfers are 017's SFTP port operations behind the connector's licence check.
    /// No licence ships, so a transfer ends at that check.
    /// </summary>
    public class Part022Tests : IClassFixture<Part017OpsTests.AppRoot>
    {

        public Part022Tests(Part017OpsTests.AppRoot app)
        {
            Call("appWebStart");
        }

        private static Engine.Feed Call(string operation, params string[] inputs)
        {
            return Engine.Run(operation, inputs);
        }

        /// <summary>
        /// sftpconnectorSftpUpload and sftpconnectorSftpDownload for an SFTP port whose server is on
        /// 127.0.0.1: the licence check comes first and refuses both (no licence), so nothing
        /// connects to the server and the file waiting to be sent stays.
        /// </summary>
        [Fact]
        public void AnSftpUploadOrDownloadEndsAtTheLicenceCheck()
        {
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            string port = "s" + Guid.NewGuid().ToString("N").Substring(0, 8);
            try
            {
                string file = Path.Combine(Call("portCreatePort", "portid", port, "porttype", "SFTP").Items.Single()["sendfolder"], "a.txt");
                File.WriteAllText(file, "hello");
                Call("portSetPort", "portid", port, "remotehost", "127.0.0.1", "remoteport", ((IPEndPoint)server.LocalEndpoint).Port.ToString(), "sshuser", "u", "sshpassword", "p");
                foreach (string operation in new[] { "sftpconnectorSftpUpload", "sftpconnectorSftpDownload" })
                    Assert.Equal("License", Call(operation, "portid", port).Error.GetCode());
                Assert.True(File.Exists(file));
                Assert.False(server.Pending());
            }
            finally
            {
                server.Stop();
                Call("portDeletePort", "portid", port);
            }
        }

        /// <summary>
        /// sftpconnectorLocalSettings (not licence-gated: it reports the licence in errorcode and
        /// errormessage) writes a prop: input into LocalSettings.xml of the connector's data folder
        /// (rsbProfile's default_datadir_global plus sftpconnector/profiles) and reads it back.
        /// </summary>
        [Fact]
        public void ALocalSettingIsSetAndReadBack()
        {
            string data = Call("rsbProfile", "action", "get").Items.Single()["profile:default_datadir_global"];
            try
            {
                Engine.Feed set = Call("sftpconnectorLocalSettings", "prop:logdebug", "true");
                Assert.Null(set.Error);
                Dictionary<string, string> read = Call("sftpconnectorLocalSettings").Items.Single();
                Assert.Equal("true", read["fa:logdebug"]);
            }
            finally
            {
                Directory.Delete(Path.Combine(data, "sftpconnector"), true);
            }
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
            Engine.Feed info = Call("sftpconnectorGetLicenseInfo");
            Assert.Null(info.Error);
            Assert.Equal("0", info.Items.Single()["license:maxhosts"]);
        }

        /// <summary>
        /// A partner is rows of the app in cdata_groups/cdata_properties (a SQLite file here) and a
        /// folder NAME/partner.cfg in the profiles folder, which the first write makes: SetPartner
        /// creates one, GetPartner reads its folders, ListPartners lists it, DeletePartner removes
        /// rows and folder.
        /// </summary>
        [Fact]
        public void APartnerProfileIsCreatedListedAndDeleted()
        {
            string partner = "p" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string database = Path.Combine(Path.GetTempPath(), "part022-" + partner + ".db");
            string[] db = { "provider", "System.Data.SQLite", "conn", "Data Source=" + database, "app", "sftp" };
            string folder = null;
            try
            {
                Assert.Null(Call("sftpconnectorAs2profileSetPartner", db.Concat(new[] { "neworgname", partner, "friendlyname", "Partner " + partner, "url", "http://127.0.0.1:1/pub/Receive.rsb" }).ToArray()).Error);
                folder = Path.GetDirectoryName(Call("sftpconnectorAs2profileGetPartner", "orgname", partner).Items.Single()["a2p:dirincoming"]);
                Assert.EndsWith(Path.Combine("sftpconnector", "profiles", partner), folder);
                Assert.True(File.Exists(Path.Combine(folder, "partner.cfg")));
                Dictionary<string, string> listed = Call("sftpconnectorAs2profileListPartners", db).Items.Single();
                Assert.Equal(partner, listed["a2p:orgname"]);
                Assert.Equal("Partner " + partner, listed["a2p:friendlyname"]);
                Assert.Equal("True", Call("sftpconnectorAs2profileDeletePartner", db.Concat(new[] { "orgname", partner }).ToArray()).Items.Single()["a2p:success"]);
                Assert.Empty(Call("sftpconnectorAs2profileListPartners", db).Items);
                Assert.False(Directory.Exists(folder));
            }
            finally
            {
                foreach (string file in Directory.GetFiles(Path.GetTempPath(), Path.GetFileName(database) + "*"))
                    File.Delete(file);
                if (folder != null) Directory.Delete(Path.GetDirectoryName(Path.GetDirectoryName(folder)), true);
            }
        }

        /// <summary>
        /// Renaming a partner to the name of another partner is refused with a warning and leaves
        /// the other partner as it was; a list built from the folders (updatecache) sorts partners
        /// that lack the sort attribute by their name.
        /// </summary>
        [Fact]
        public void APartnerIsNotRenamedOntoAnotherAndTheUpdatedListSorts()
        {
            string partner = "p" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string other = partner + "b";
            string database = Path.Combine(Path.GetTempPath(), "part022-" + partner + ".db");
            string[] db = { "provider", "System.Data.SQLite", "conn", "Data Source=" + database, "app", "sftp" };
            string folder = null;
            try
            {
                Assert.Null(Call("sftpconnectorAs2profileSetPartner", db.Concat(new[] { "neworgname", partner, "friendlyname", "A" }).ToArray()).Error);
                Assert.Null(Call("sftpconnectorAs2profileSetPartner", db.Concat(new[] { "neworgname", other, "friendlyname", "B" }).ToArray()).Error);
                folder = Path.GetDirectoryName(Call("sftpconnectorAs2profileGetPartner", "orgname", partner).Items.Single()["a2p:dirincoming"]);
                Engine.Feed renamed = Call("sftpconnectorAs2profileSetPartner", db.Concat(new[] { "orgname", partner, "neworgname", other, "friendlyname", "A" }).ToArray());
                Assert.Contains("already exists", renamed.Items.Single()["a2p:warning"]);
                Dictionary<string, string> listed = Call("sftpconnectorAs2profileListPartners", db).Items.Single(i => i["a2p:orgname"] == other);
                Assert.Equal("B", listed["a2p:friendlyname"]);

                Engine.Feed sorted = Call("sftpconnectorAs2profileListPartners", db.Concat(new[] { "updatecache", "true", "sortattr", "automationenabled" }).ToArray());
                Assert.Null(sorted.Error);
                Assert.Equal(new[] { partner, other }, sorted.Items.Select(i => i["a2p:orgname"]).ToArray());
            }
            finally
            {
                foreach (string file in Directory.GetFiles(Path.GetTempPath(), Path.GetFileName(database) + "*"))
                    File.Delete(file);
                if (folder != null) Directory.Delete(Path.GetDirectoryName(Path.GetDirectoryName(folder)), true);
            }
        }
    }
}
