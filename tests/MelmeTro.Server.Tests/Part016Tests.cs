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
    /// The AS2 connector's operations (016, MelmeTro.As2connectorOps) run by name through the engine,
    /// joined to the AS2 port of 017: a partner is an AS2 port, the send is the port's send, the
    /// licence is the program's. No licence ships, so the send ends at the licence check.
    /// </summary>
    public class Part016Tests : IClassFixture<Part017OpsTests.AppRoot>
    {
        private readonly string unique = Guid.NewGuid().ToString("N").Substring(0, 8);

        public Part016Tests(Part017OpsTests.AppRoot app)
        {
            Call("appWebStart");
        }

        private static Engine.Feed Call(string operation, params string[] inputs)
        {
            return Engine.Run(operation, inputs);
        }

        /// <summary>
        /// as2connectorAs2SendFile sends a file to a partner listening on 127.0.0.1: the licence check
        /// comes first and refuses it (no licence), so nothing reaches the partner and the file stays.
        /// </summary>
        [Fact]
        public void AnAs2SendToAPartnerEndsAtTheLicenceCheck()
        {
            TcpListener partner = new TcpListener(IPAddress.Loopback, 0);
            partner.Start();
            string port = "a" + unique;
            try
            {
                string url = "http://127.0.0.1:" + ((IPEndPoint)partner.LocalEndpoint).Port + "/pub/Receive.rsb";
                string folder = Call("portCreatePort", "portid", port, "porttype", "AS2", "url", url, "as2identifier", port).Items.Single()["sendfolder"];
                string file = Path.Combine(folder, "a.edi");
                File.WriteAllText(file, "ISA*00*");
                Engine.Feed sent = Call("as2connectorAs2SendFile", "portid", port, "file", "a.edi");
                Assert.Equal("License", sent.Error.GetCode());
                Assert.True(File.Exists(file));
                Assert.False(partner.Pending());
            }
            finally
            {
                partner.Stop();
                Call("portDeletePort", "portid", port);
            }
        }

        /// <summary>
        /// The licence operations read the program's licence: as2connectorCheckLicense refuses
        /// without one, as do the receive-MDN and restart operations before they read an input;
        /// as2connectorGetLicenseInfo reports no partners.
        /// </summary>
        [Fact]
        public void WithoutALicenceNoPartnerIsLicensed()
        {
            foreach (string operation in new[] { "as2connectorCheckLicense", "as2connectorAs2ReceiveMDN", "as2connectorAs2RestartFile" })
                Assert.Equal("License", Call(operation, "portid", "p" + unique, "etag", "e", "filename", "f", "as2identifier", "a", "as2from", "a", "as2to", "b").Error.GetCode());
            Engine.Feed info = Call("as2connectorGetLicenseInfo");
            Assert.Null(info.Error);
            Assert.Equal("0", info.Items.Single()["license:maxpartners"]);
        }

        /// <summary>
        /// The EDI operations (begin, write, read and end a document through a reader or writer
        /// handle) are found by name and refused by the licence check before they read an input.
        /// </summary>
        [Fact]
        public void TheEdiOperationsAreRefusedWithoutALicence()
        {
            foreach (string operation in new[] { "EdiLoadFile", "EdiPut", "EdiGet", "EdiUnloadFile" })
                Assert.Equal("License", Call("as2connector" + operation, "edifile", "a.edi", "standard", "X12", "mode", "READ", "handle", "1", "type", "SEGMENT", "xpath", "/").Error.GetCode());
        }

        /// <summary>
        /// The certificate, automation-URL and receive operations are found by name and stop at the
        /// licence check, as their 022 twins do.
        /// </summary>
        [Fact]
        public void TheCertificateUrlAndReceiveOperationsAreRefusedWithoutALicence()
        {
            foreach (string operation in new[] { "VerifyCert", "TestAutomateSendURL", "CreateCert", "As2ReceiveFile", "HttpReceive" })
                Assert.Equal("License", Call("as2connector" + operation, "store", "x", "url", "http://127.0.0.1:1/", "as2identifier", "a", "as2from", "a", "as2to", "b", "inputname", "doc").Error.GetCode());
        }

        /// <summary>
        /// as2connectorLocalSettings keeps prop:* inputs in LocalSettings.xml of the profiles folder
        /// and gives them back on a later call.
        /// </summary>
        [Fact]
        public void LocalSettingsAreSetAndReadBack()
        {
            Assert.Null(Call("as2connectorLocalSettings", "prop:logdebug", "true", "prop:localhost", "h" + unique).Error);
            Dictionary<string, string> read = Call("as2connectorLocalSettings").Items.Single();
            Assert.Equal("true", read["fa:logdebug"]);
            Assert.Equal("h" + unique, read["fa:localhost"]);
        }

        /// <summary>
        /// The partner operations that the As2profile* operations wrap, run by type name through the
        /// engine with the data folder as an input (the wrappers take it from rsbProfile): a partner is
        /// rows of the app in cdata_groups/cdata_properties (a SQLite file here) and a folder
        /// NAME/partner.cfg; set creates one, list and get read it back, delete removes rows and folder.
        /// </summary>
        [Fact]
        public void AProfilePartnerIsCreatedListedAndDeleted()
        {
            string database = Path.Combine(Path.GetTempPath(), "part016-" + unique + ".db");
            string db = "Data Source=" + database;
            string partner = "p" + unique;
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "part016-" + unique)).FullName;
            try
            {
                Engine.Feed set = Call("AS2Connector34y.PartnerConfigOperation", "datadir", dir, "provider", "System.Data.SQLite", "conn", db, "app", "as2", "neworgname", partner, "friendlyname", "Partner " + unique, "url", "http://127.0.0.1:1/pub/Receive.rsb");
                Assert.Null(set.Error);
                Assert.Equal(partner, set.Items.Single()["a2p:orgname"]);
                Dictionary<string, string> listed = Call("AS2Connector34y.As2PartnerListOperation", "datadir", dir, "provider", "System.Data.SQLite", "conn", db, "app", "as2").Items.Single();
                Assert.Equal(partner, listed["a2p:orgname"]);
                Assert.Equal("Partner " + unique, listed["a2p:friendlyname"]);
                Dictionary<string, string> read = Call("AS2Connector34y.PartnerConfigOperation2", "datadir", dir, "orgname", partner).Items.Single();
                Assert.Equal("http://127.0.0.1:1/pub/Receive.rsb", read["a2p:url"]);
                string folder = Path.GetDirectoryName(read["a2p:dirincoming"]);
                Assert.True(File.Exists(Path.Combine(folder, "partner.cfg")));
                Assert.Equal("True", Call("AS2Connector34y.DeletePartnerOperation", "datadir", dir, "provider", "System.Data.SQLite", "conn", db, "app", "as2", "orgname", partner).Items.Single()["a2p:success"]);
                Assert.Empty(Call("AS2Connector34y.As2PartnerListOperation", "datadir", dir, "provider", "System.Data.SQLite", "conn", db, "app", "as2").Items);
                Assert.False(Directory.Exists(folder));
            }
            finally
            {
                foreach (string file in Directory.GetFiles(Path.GetTempPath(), Path.GetFileName(database) + "*"))
                    File.Delete(file);
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// The local organization's profile: LocalOrgSettingsOperation (As2profileSetSelf) writes
        /// me.cfg, As2SelfProfileOperation (As2profileGetSelf) reads it back by the same input names.
        /// </summary>
        [Fact]
        public void TheSelfProfileIsWrittenAndReadBack()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "part016-" + unique)).FullName;
            try
            {
                Assert.Null(Call("AS2Connector34y.LocalOrgSettingsOperation", "datadir", dir, "orgname", "me" + unique, "email", "me@127.0.0.1", "fwtype", "SOCKS5").Error);
                Dictionary<string, string> self = Call("AS2Connector34y.As2SelfProfileOperation", "datadir", dir).Items.Single();
                Assert.Equal("me" + unique, self["a2p:orgname"]);
                Assert.Equal("me@127.0.0.1", self["a2p:email"]);
                // A firewall type is stored as its code, whatever its case.
                Assert.Equal("3", self["a2p:fwtype"]);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// The rules the partner operations rest on: a new name that is taken is refused with a
        /// warning and leaves the partner as it was; an unknown partner cannot be read; dbonly keeps
        /// the partner folder.
        /// </summary>
        [Fact]
        public void APartnerNameIsNotTakenTwiceAndDbOnlyKeepsTheFolder()
        {
            string database = Path.Combine(Path.GetTempPath(), "part016-" + unique + ".db");
            string db = "Data Source=" + database;
            string partner = "p" + unique;
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "part016-" + unique)).FullName;
            try
            {
                Call("AS2Connector34y.PartnerConfigOperation", "datadir", dir, "provider", "System.Data.SQLite", "conn", db, "app", "as2", "neworgname", partner, "url", "http://127.0.0.1:1/a");
                Engine.Feed again = Call("AS2Connector34y.PartnerConfigOperation", "datadir", dir, "provider", "System.Data.SQLite", "conn", db, "app", "as2", "neworgname", partner, "url", "http://127.0.0.1:1/b");
                Assert.Contains("already exists", again.Items.Single()["a2p:warning"]);
                Assert.Equal("http://127.0.0.1:1/a", Call("AS2Connector34y.PartnerConfigOperation2", "datadir", dir, "orgname", partner).Items.Single()["a2p:url"]);
                Assert.Equal("a2p:GetPartner", Call("AS2Connector34y.PartnerConfigOperation2", "datadir", dir, "orgname", "q" + unique).Error.GetCode());
                Assert.Empty(Call("AS2Connector34y.DeletePartnerOperation", "datadir", dir, "provider", "System.Data.SQLite", "conn", db, "app", "as2", "orgname", partner, "dbonly", "true").Items.Single().Keys.Where(k => k == "a2p:success"));
                Assert.Empty(Call("AS2Connector34y.As2PartnerListOperation", "datadir", dir, "provider", "System.Data.SQLite", "conn", db, "app", "as2").Items);
                Assert.True(File.Exists(Path.Combine(dir, partner, "partner.cfg")));
                // updatecache lists the folders again into the app's groups.
                Assert.Equal(partner, Call("AS2Connector34y.As2PartnerListOperation", "datadir", dir, "provider", "System.Data.SQLite", "conn", db, "app", "as2", "updatecache", "true").Items.Single()["a2p:orgname"]);
            }
            finally
            {
                foreach (string file in Directory.GetFiles(Path.GetTempPath(), Path.GetFileName(database) + "*"))
                    File.Delete(file);
                Directory.Delete(dir, true);
            }
        }
    

        /// <summary>
        /// The wrapped operations by their own names: as2connectorAs2profileSetSelf and GetSelf take
        /// their data folder from rsbProfile (default_datadir_global, the program's data folder, plus
        /// as2connector/profiles), which the set makes when it is not there yet.
        /// </summary>
        [Fact]
        public void TheSelfProfileOpsRunByNameInTheProfilesDataFolder()
        {
            string data = Call("rsbProfile", "action", "get").Items.Single()["profile:default_datadir_global"];
            string dir = Path.Combine(data, "as2connector", "profiles");
            try
            {
                Assert.Null(Call("as2connectorAs2profileSetSelf", "orgname", "me" + unique, "email", "me@127.0.0.1").Error);
                Assert.True(File.Exists(Path.Combine(dir, "me.cfg")));
                Assert.Equal("me" + unique, Call("as2connectorAs2profileGetSelf").Items.Single()["a2p:orgname"]);
            }
            finally
            {
                Directory.Delete(Path.Combine(data, "as2connector"), true);
            }
        }

        /// <summary>
        /// Renaming a partner to the name of another partner is refused with a warning and leaves
        /// the other partner as it was.
        /// </summary>
        [Fact]
        public void APartnerIsNotRenamedOntoAnother()
        {
            string database = Path.Combine(Path.GetTempPath(), "part016-" + unique + ".db");
            string db = "Data Source=" + database;
            string partner = "p" + unique;
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "part016-" + unique)).FullName;
            try
            {
                Call("AS2Connector34y.PartnerConfigOperation", "datadir", dir, "provider", "System.Data.SQLite", "conn", db, "app", "as2", "neworgname", partner, "url", "http://127.0.0.1:1/a");
                Call("AS2Connector34y.PartnerConfigOperation", "datadir", dir, "provider", "System.Data.SQLite", "conn", db, "app", "as2", "neworgname", partner + "b", "url", "http://127.0.0.1:1/b");
                Engine.Feed renamed = Call("AS2Connector34y.PartnerConfigOperation", "datadir", dir, "provider", "System.Data.SQLite", "conn", db, "app", "as2", "orgname", partner, "neworgname", partner + "b", "url", "http://127.0.0.1:1/a");
                Assert.Contains("already exists", renamed.Items.Single()["a2p:warning"]);
                Assert.Equal("http://127.0.0.1:1/b", Call("AS2Connector34y.PartnerConfigOperation2", "datadir", dir, "orgname", partner + "b").Items.Single()["a2p:url"]);
            }
            finally
            {
                foreach (string file in Directory.GetFiles(Path.GetTempPath(), Path.GetFileName(database) + "*"))
                    File.Delete(file);
                Directory.Delete(dir, true);
            }
        }
}
}
