using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace MelmeTro.Server.Tests
{
    /// <summary>
    /// The SFTP connector's partner-profile operations (022, MelmeTro.SftpconnectorOps.As2profile*)
    /// run by name through the engine, in the data folder rsbProfile names (the program's data folder
    /// plus sftpconnector/profiles).
    /// </summary>
    public class Part022ProfileTests : IClassFixture<Part017OpsTests.AppRoot>
    {
        private readonly string root;

        public Part022ProfileTests(Part017OpsTests.AppRoot app)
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
            RSBEngine engine = new RSBEngine(root, Path.GetDirectoryName(typeof(Part022ProfileTests).Assembly.Location));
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
                foreach (string table in new[] { "cdata_apps (id INTEGER PRIMARY KEY, app_name TEXT)", "cdata_groups (id INTEGER PRIMARY KEY, group_name TEXT, app_id INTEGER)", "cdata_properties (group_id INTEGER, prop_name TEXT, prop_value TEXT, PRIMARY KEY (group_id, prop_name))" })
                    Assert.Null(Call("dbQuery", db.Concat(new[] { "query", "CREATE TABLE " + table }).ToArray()).Error);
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
    }
}
