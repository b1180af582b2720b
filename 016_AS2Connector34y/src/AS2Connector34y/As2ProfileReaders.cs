using System;
using System.Collections;
using MelmeTro;

namespace AS2Connector34y
{
    /// <summary>
    /// Lists the trading partners of As2profileListPartners: the groups that PartnerConfigOperation
    /// keeps for the app in cdata_groups/cdata_properties, or, with updatecache, first the partner
    /// folders (NAME/partner.cfg) under the data directory copied into them, as the SFTP connector's
    /// PartnerListOperation does.
    /// </summary>
    public class As2PartnerListOperation : PartnerContext, RSBOperation, QuadeRix.IRouteTableSink
    {
        private static readonly string[] Listed = { "FriendlyName", "PartnerType", "AutomateSend" };
        private ArrayList partnerNames = new ArrayList();

        public string Info()
        {
            return "<rsb:info desc='List all trading partners'><ns prefix='a2p' name='http://www.melmetro.com/ns?As2profileOps/v1/'/>" +
                "<input name='datadir' source='tp_datadir' desc='Directory where the trading partner data is stored' default=''/>" +
                "<input name='conn' desc='The connection string' />" +
                "<input name='app' desc='The app name of settings.' req='true'/>" +
                "<input name='updatecache' desc='When true, the cache will be updated from the partner folders.' def='false' />" +
                "<output name='orgname' desc='The organization Name.' />" +
                "<output name='friendlyname' desc='The friendly name.' />" +
                "<output name='type' desc='Partner type'/>" +
                "<output name='automationenabled' desc='If true, enable automation'/>" +
                "</rsb:info>";
        }

        private static RSBItem Params(RSBContext ctx, params string[] pairs)
        {
            RSBItem item = ctx.CreateItem();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                item.SetAttr("paramname", pairs[i], i / 2);
                item.SetAttr("paramvalue", pairs[i + 1] ?? "", i / 2);
            }
            return item;
        }

        public void Exec(RSBContext ctx)
        {
            try
            {
                if (DataDirectory == null || DataDirectory.Length == 0) DataDirectory = ctx.MapPath(ctx.GetInput("datadir"));
                string conn = ctx.GetInput("conn"), provider = ctx.GetInput("provider");
                // Names are stored with single quotes doubled, as PartnerConfigOperation stores them.
                RSBItem app = Params(ctx, "app", ctx.GetInput("app").Replace("'", "''"));
                QuadeRix.SqliteOperations.CreateAppTables(ctx, provider, conn, "");
                RSBItem[] rows = QuadeRix.SqliteOperations.QueryRowsWithParent(ctx, provider, conn, "SELECT id FROM cdata_apps WHERE app_name=@app", "", app);
                if (QuadeRix.FileUtils.ParseBool(ctx.GetInput("updatecache"), false))
                {
                    if (rows.Length == 0)
                    {
                        QuadeRix.SqliteOperations.QueryRowsWithParent(ctx, provider, conn, "INSERT INTO cdata_apps (app_name) VALUES (@app)", "", app);
                        rows = QuadeRix.SqliteOperations.QueryRowsWithParent(ctx, provider, conn, "SELECT id FROM cdata_apps WHERE app_name=@app", "", app);
                    }
                    QuadeRix.SecureStoreClient store = new QuadeRix.SecureStoreClient(this);
                    store.SetLabel(DataDirectory);
                    partnerNames.Clear();
                    store.OpenStore();
                    foreach (string name in partnerNames)
                    {
                        store.ConnectStore(name);
                        RSBItem group = Params(ctx, "group", name.Replace("'", "''"), "appid", rows[0].GetAttr("id"));
                        RSBItem[] ids = QuadeRix.SqliteOperations.QueryRowsWithParent(ctx, provider, conn, "SELECT id FROM cdata_groups WHERE group_name=@group AND app_id=@appid", "", group);
                        if (ids.Length == 0)
                        {
                            QuadeRix.SqliteOperations.QueryRowsWithParent(ctx, provider, conn, "INSERT INTO cdata_groups (group_name, app_id) VALUES (@group, @appid)", "", group);
                            ids = QuadeRix.SqliteOperations.QueryRowsWithParent(ctx, provider, conn, "SELECT id FROM cdata_groups WHERE group_name=@group AND app_id=@appid", "", group);
                        }
                        QuadeRix.SqliteOperations.QueryRowsWithParent(ctx, provider, conn,
                            "REPLACE INTO cdata_properties(group_id, prop_name, prop_value) SELECT @group_id, @name1, @value1 UNION ALL SELECT @group_id, @name2, @value2 UNION ALL SELECT @group_id, @name3, @value3", "",
                            Params(ctx, "group_id", ids[0].GetAttr("id"), "name1", Listed[0], "value1", QuadeRix.FileUtils.DefaultIfEmpty(store.ResolveStoreText(Listed[0]), name),
                                "name2", Listed[1], "value2", QuadeRix.FileUtils.DefaultIfEmpty(store.ResolveStoreText(Listed[1]), "AS2"), "name3", Listed[2], "value3", store.ResolveStoreText(Listed[2])));
                    }
                }
                // An app that never had a partner lists none.
                if (rows.Length == 0) return;
                RSBItem[] groups = QuadeRix.SqliteOperations.QueryRowsWithParent(ctx, provider, conn, "SELECT id, group_name FROM cdata_groups WHERE app_id=@appid ORDER BY group_name", "", Params(ctx, "appid", rows[0].GetAttr("id")));
                foreach (RSBItem group in groups)
                {
                    Hashtable values = new Hashtable();
                    foreach (RSBItem prop in QuadeRix.SqliteOperations.QueryRowsWithParent(ctx, provider, conn, "SELECT prop_name, prop_value FROM cdata_properties WHERE group_id=@group_id AND (prop_name=@name1 OR prop_name=@name2 OR prop_name=@name3)", "",
                        Params(ctx, "group_id", group.GetAttr("id"), "name1", Listed[0], "name2", Listed[1], "name3", Listed[2])))
                        values[prop.GetAttr("prop_name")] = prop.GetAttr("prop_value");
                    string name = group.GetAttr("group_name").Replace("''", "'");
                    ctx.SetOutput("orgname", name);
                    ctx.SetOutput("friendlyname", QuadeRix.FileUtils.DefaultIfEmpty((string)values[Listed[0]], name));
                    ctx.SetOutput("type", QuadeRix.FileUtils.DefaultIfEmpty((string)values[Listed[1]], "AS2"));
                    ctx.SetOutput("automationenabled", (string)values[Listed[2]]);
                    ctx.PushItem();
                }
            }
            catch (Exception e)
            {
                throw MiscHelpers.CreateProtocolException("ListPartners", QuadeRix.FileUtils.ExceptionMessage(e));
            }
        }

        public void ReservedSettingHook(int code, string message) { }
        /// <summary>Each partner folder found by OpenStore is reported here with its name.</summary>
        public void RemovePartnerEntry(string name, string value) { partnerNames.Add(name); }
        public void ReservedListHook(string name, string[] items) { }
        public void MapProfileSetting(string name, string value) { }
    }

    /// <summary>
    /// Reads back what LocalOrgSettingsOperation (As2profileSetSelf) writes: the "self" profile
    /// (me.cfg in the data directory), each setting under the input name that sets it.
    /// </summary>
    public class As2SelfProfileOperation : ValueHolder, RSBOperation
    {
        private static readonly string[] Settings = {
            "orgname", "Organization", "email", "Email", "sendurl", "AutomatedSendUrl", "certpfx", "EncryptionCert",
            "certpassword", "EncryptionCertPassword", "encryptioncertsubject", "EncryptionCertSubject", "publiccert", "PublicCert",
            "asyncmdnurl", "AsyncMDNUrl", "asyncmdnsslurl", "AsyncMDNSSLUrl", "recvurl", "ReceiveUrl",
            "enablepublicprofile", "EnablePublicProfile", "publicprofilebanner", "PublicProfileBanner", "smtpserver", "SMTPServer",
            "smtpuser", "SMTPUser", "smtppassword", "SMTPPassword", "isreliability", "IsReliability", "fwtype", "FirewallType",
            "fwhost", "FirewallHost", "fwport", "FirewallPort", "fwuser", "FirewallUser", "fwpassword", "FirewallPassword",
            "allownonfipscompliantalgorithms", "AllowNonFIPSCompliantAlgorithms", "extensionmap", "ExtensionMap",
            "sslservercert", "SSLServerCert", "sslcertpassword", "SSLCertPassword", "sslpubliccert", "SSLPublicCert" };

        public string Info()
        {
            string info = "<rsb:info desc='Gets the configuration of the local organization'><ns prefix='a2p' name='http://www.melmetro.com/ns?As2profileOps/v1/'/>" +
                "<input name='datadir' source='tp_datadir' desc='Directory where the trading partner data is stored' default=''/>";
            for (int i = 0; i < Settings.Length; i += 2) info += "<output name='" + Settings[i] + "'/>";
            return info + "</rsb:info>";
        }

        public void Exec(RSBContext context)
        {
            try
            {
                if (Value == null || Value.Length == 0) Value = context.MapPath(context.GetInput("datadir"));
                QuadeRix.SecureStoreClient self = new QuadeRix.SecureStoreClient();
                self.SetLabel(Value);
                self.ConnectStore("self");
                for (int i = 0; i < Settings.Length; i += 2) context.SetOutput(Settings[i], self.ResolveStoreText(Settings[i + 1]));
            }
            catch (Exception e)
            {
                throw MiscHelpers.CreateProtocolException("GetSelf", QuadeRix.FileUtils.ExceptionMessage(e));
            }
            context.PushItem();
        }
    }
}
