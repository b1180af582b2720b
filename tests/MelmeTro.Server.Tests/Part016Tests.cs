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
        private readonly string root;
        private readonly string unique = Guid.NewGuid().ToString("N").Substring(0, 8);

        public Part016Tests(Part017OpsTests.AppRoot app)
        {
            root = app.Root;
            Call("appWebStart");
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
            RSBEngine engine = new RSBEngine(root, Path.GetDirectoryName(typeof(Part016Tests).Assembly.Location));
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
                Feed sent = Call("as2connectorAs2SendFile", "portid", port, "file", "a.edi");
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
            Feed info = Call("as2connectorGetLicenseInfo");
            Assert.Null(info.Error);
            Assert.Equal("0", info.Items.Single()["license:maxpartners"]);
        }
    }
}
