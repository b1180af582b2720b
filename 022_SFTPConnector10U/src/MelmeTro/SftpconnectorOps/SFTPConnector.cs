/*
 * Exposes RSB operations for an SFTP connector. Several of them are thin wrappers: they run the
 * license check and then hand Info and Exec to an inner operation object. The local-settings
 * operation keeps an XML settings file in the profile data directory and creates a default one
 * when the file is missing or empty. It merges incoming prop: inputs into that file, writes it
 * back, and re-reads it so each stored setting comes out as an output attribute. Util supplies the
 * shared pieces: the info namespace tag, error creation with the fa: prefix, and the
 * data-directory lookup. The remaining operations test an automation send URL against the
 * certificate from the local settings feed, and load a certificate store to report its subject and
 * expiry.
 */
using System;
using System.Text;

using MelmeTro;


using System.Globalization;

using SFTPConnector10U;

namespace MelmeTro.SftpconnectorOps
{
    /// <summary>
    /// Forwards Info unchanged to an inner receive operation, and lets Exec reach that operation
    /// only after the license check has run.
    /// </summary>
    public class HttpReceive : RSBOperation
    {
        public string Info()
        {
            string info = obj.Info();

            return info;
        }
        public void Exec(RSBContext ctx)
        {

            // The check runs before delegation, so if it throws, the inner operation never
            // executes.
            LicenseManager.CheckLicense(ctx);


            obj.Exec(ctx);
        }

        /// <summary>
        /// One inner instance is created per wrapper and reused by both Info and Exec.
        /// </summary>
        MelmeTro.HttpOps.Receive obj = new MelmeTro.HttpOps.Receive();
    }

    #region LocalSettings
    /// <summary>
    /// Reads and updates the connector's local settings file. The output item always carries
    /// errorcode and errormessage, plus one attribute per stored setting.
    /// </summary>
    public class LocalSettings : RSBOperation
    {
        const string FileName = "LocalSettings.xml";
        const string RootXPath = "/LocalSettings";
        /// <summary>
        /// Push joins every value found under this path into the single Tasks entry.
        /// </summary>
        const string TaskXPath = RootXPath + "/Tasks";

        public string Info()
        {
            // Builds the operation descriptor by concatenating fixed XML fragments around the
            // shared namespace tag.
            string s = "<rsb:info desc='Gets or sets configuration of the local settings.'>";
            s += Util.NS;
            s += "<input name='prop:*' desc='Sets configuration of the local settings.'/>";
            s += "<input name='task:*' desc='Sets task of the local settings.'/>";
            s += "<output name='*' desc='Properties of local settings.'/>";
            s += "</rsb:info>";
            return s;
        }

        /// <summary>
        /// The default file is DEFAULT_CONTENT1 + url + DEFAULT_CONTENT2: a LocalSettings root
        /// holding an empty Tasks element and an AutomatedSendUrl element that contains the url.
        /// </summary>
        const string DEFAULT_CONTENT1 = "<LocalSettings>\r\n" +
            "  <Tasks>\r\n" +
            "  </Tasks>\r\n" +
            "<AutomatedSendUrl>";

        const string DEFAULT_CONTENT2 = "</AutomatedSendUrl>\r\n" +
            "</LocalSettings>";

        public void Exec(RSBContext ctx)
        {
            // One-element arrays let ApplyLicense fill in the code and message, and let the
            // finally block read them even after an exception.
            int[] errorCode = new int[1];
            string[] errorMessage = new string[1];

            try
            {
                // Holds the latest exception swallowed by the best-effort steps below; those steps
                // do not stop the operation when they fail.
                Exception exc = null;

                try
                {

                    #region ValidateEval


                    try
                    {
                        // A time-limited license sets a fixed code and message here; any other
                        // license lets ApplyLicense fill both values.
                        bool isEval = LicenseValidator.IsTimeLimited();

                        if (isEval)
                        {
                            errorMessage[0] = "BETA";
                            errorCode[0] = 1000;
                        }
                        else
                        {
                            LicenseManager.ApplyLicense(ctx, errorMessage, errorCode);

                        }
                    }
                    catch (Exception ex)
                    {
                        exc = ex;
                        // If the license step throws, the error code is reset to 0 and processing
                        // continues rather than failing.
                        errorCode[0] = 0;
                    }

                    #endregion

                    string dataDir = Util.GetDataDirectory(ctx);
                    string localSettingsFile = StringHelper.CombinePath(dataDir, FileName);

                    // A missing or zero-length file is replaced with default content, so Push
                    // always has a document to parse.
                    if (!StringHelper.FileExists(localSettingsFile) || StringHelper.GetFileLength(localSettingsFile) == 0)
                    {
                        // generate default automated url using heartbeat manifest,
                        // if exception occurs, use the sendall manifest as the
                        // automated url
                        string url = "http://localhost:8181/as2/pub/sendall.rst";
                        try
                        {
                            // If the lookup throws, the fallback url assigned above is kept.
                            url = LocalizationLookup.GetHttpPathForVfsPath(ctx, "~/sftpconnector/pub/heartbeat.rsb");
                        }
                        catch (Exception ex)
                        {
                            exc = ex;
                        }

                        LocalizationLookup.WriteAllText(ctx, localSettingsFile, string.Concat(new string[] { DEFAULT_CONTENT1, url, DEFAULT_CONTENT2 }), false);
                    }

                    // Parses the file before any input is applied. The returned table holds the
                    // current values under lowercase names, with the joined task values under
                    // "Tasks", and it is the base for the merge below.
                    PropertyTable item = Push(ctx, localSettingsFile);

                    // Null when the request carries no prop: inputs, which is why every later use
                    // checks for null first.
                    PropertyTable htSettings = StringHelper.GetObj(ctx.GetInputItem(), "prop:*");

                    if ((htSettings != null) && (htSettings.ContainsKey("culture")))
                    {
                        // The culture is applied globally before anything is written.
                        LocalizationLookup.Culture = (string)htSettings.GetValue("culture");
                    }

                    //Auto Detect automatedSURL
                    if ((htSettings != null) && (htSettings.ContainsKey("autodetectautomationurl")))
                    {
                        string sAutoDetectautomationurl;
                        sAutoDetectautomationurl = ((string)htSettings.GetValue("autodetectautomationurl"));
                        // The comparison is case-insensitive, so "TRUE" also enables detection.
                        // The detected URL replaces any automatedsendurl sent in the same request,
                        // and the merge below writes it. If detection fails, the supplied value
                        // stays.
                        if (!String.IsNullOrEmpty(sAutoDetectautomationurl) && sAutoDetectautomationurl.ToLower(CultureInfo.InvariantCulture) == "true")
                        {
                            try
                            {
                                string url = LocalizationLookup.GetHttpPathForVfsPath(ctx, "~/sftpconnector/pub/heartbeat.rsb");
                                htSettings.ReplaceValue("automatedsendurl", url);


                            }
                            catch (Exception ex)
                            {
                                exc = ex;

                            }
                        }
                    }

                    ////localhost AutoPopulation Code
                    if ((htSettings != null) && (htSettings.ContainsKey("localhost")))
                    {
                        string sLocalhostval = ((string)htSettings.GetValue("localhost"));
                        if (!String.IsNullOrEmpty(sLocalhostval))
                        {
                            try
                            {
                                htSettings.ReplaceValue("localhost", sLocalhostval);


                            }
                            catch (Exception ex)
                            {
                                exc = ex;

                            }
                        }
                    }

                    ////LogDebug AutoPopulation Code
                    if ((htSettings != null) && (htSettings.ContainsKey("logdebug")))
                    {
                        string sLogDebugval = ((string)htSettings.GetValue("logdebug"));
                        if (!String.IsNullOrEmpty(sLogDebugval))
                        {
                            try
                            {
                                htSettings.ReplaceValue("logdebug", sLogDebugval);


                            }
                            catch (Exception ex)
                            {
                                exc = ex;

                            }
                        }
                    }

                    ////Enable Recovery Logs AutoPopulation Code
                    if ((htSettings != null) && (htSettings.ContainsKey("enablerecoverylogs")))
                    {
                        string sEnableRecoveryLogs = ((string)htSettings.GetValue("enablerecoverylogs"));
                        if (!String.IsNullOrEmpty(sEnableRecoveryLogs))
                        {
                            try
                            {
                                htSettings.ReplaceValue("enablerecoverylogs", sEnableRecoveryLogs);


                            }
                            catch (Exception ex)
                            {
                                exc = ex;

                            }
                        }
                    }

                    ////MaxFilesPerPartnerPerThread
                    ////MaxFilesPerPartnerPerThread AutoPopulation Code
                    if ((htSettings != null) && (htSettings.ContainsKey("maxfilesperpartnerperthread")))
                    {
                        string sMaxFilesPerPartnerPerThread = ((string)htSettings.GetValue("maxfilesperpartnerperthread"));
                        if (!String.IsNullOrEmpty(sMaxFilesPerPartnerPerThread))
                        {
                            try
                            {
                                htSettings.ReplaceValue("maxfilesperpartnerperthread", sMaxFilesPerPartnerPerThread);


                            }
                            catch (Exception ex)
                            {
                                exc = ex;

                            }
                        }
                    }


                    ////MaxConcurrentThreads
                    ////MaxConcurrentThreads AutoPopulation Code
                    if ((htSettings != null) && (htSettings.ContainsKey("maxconcurrentthreads")))
                    {
                        string sMaxConcurrentThreads = ((string)htSettings.GetValue(""));
                        if (!String.IsNullOrEmpty(sMaxConcurrentThreads))
                        {
                            try
                            {
                                htSettings.ReplaceValue("maxconcurrentthreads", sMaxConcurrentThreads);


                            }
                            catch (Exception ex)
                            {
                                exc = ex;

                            }
                        }
                    }


                    ////MaxFilesToUpload
                    ////MaxFilesToUpload AutoPopulation Code
                    if ((htSettings != null) && (htSettings.ContainsKey("maxfilestoupload")))
                    {
                        string sMaxFilesToUpload = ((string)htSettings.GetValue("maxfilestoupload"));
                        if (String.IsNullOrEmpty(sMaxFilesToUpload))
                        {
                            try
                            {
                                htSettings.ReplaceValue("maxfilestoupload", sMaxFilesToUpload);


                            }
                            catch (Exception ex)
                            {
                                exc = ex;

                            }
                        }
                    }

                    //automatedsendurl
                    if ((htSettings != null) && (htSettings.ContainsKey("automatedsendurl")))
                    {
                        // The in-memory send URL follows the input, including any value
                        // auto-detected above, and is set before the file is rewritten.
                        LocalizationLookup.AutomatedSendUrl = (string)htSettings.GetValue("automatedsendurl");
                    }





                    #region INPUT OBJECT

                    // The file is rewritten only when at least one prop: input exists; otherwise
                    // it is left untouched and the outputs from the first Push stand.
                    if ((htSettings != null) && (htSettings.GetSize() > 0))
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append("<LocalSettings>").Append(StringHelper.NewLine);

                        // The first pass keeps the file's key order. When the input holds the key
                        // (matched in lowercase), the input value wins and the key is removed from
                        // the input table, so the second pass sees only new keys. Example: file
                        // logdebug=false; input logdebug=true and maxconcurrentthreads=4. The
                        // first pass writes logdebug=true and the second adds
                        // maxconcurrentthreads=4.
                        ItemEnumerator keySet = item.GetKeyEnumerator();

                        while (keySet.HasNext())
                        {
                            string key = (string)keySet.NextItem();
                            String value = ((string)item.GetValue(key));

                            if ((htSettings != null) && (htSettings.ContainsKey(key.ToLower(CultureInfo.InvariantCulture))))
                            {
                                // Replace old value
                                value = (string)htSettings.GetValue(key.ToLower(CultureInfo.InvariantCulture));
                                htSettings.RemoveValue(key.ToLower(CultureInfo.InvariantCulture));
                            }

                            // Empty values are skipped, so sending an empty value for an existing
                            // key drops that setting from the rewritten file.
                            if (!String.IsNullOrEmpty(value))
                                sb.Append("  ").Append(LocalizationLookup.MakeXmlElement(key, value));
                        }


                        if (htSettings != null)
                        {
                            // Whatever is left in the input table after the first pass is written
                            // as new elements.
                            ItemEnumerator newKeys = htSettings.GetKeyEnumerator();

                            while (newKeys.HasNext())
                            {
                                string key = (string)newKeys.NextItem();
                                // Create a new value
                                string value = (string)htSettings.GetValue(key);
                                if (!String.IsNullOrEmpty(value))
                                    sb.Append("  ").Append(LocalizationLookup.MakeXmlElement(key, value));
                            }
                        }

                        sb.Append("</LocalSettings>").Append(StringHelper.NewLine);

                        LocalizationLookup.WriteAllText(ctx, localSettingsFile, sb.ToString(), false);

                        // Clears the attributes set by the first Push, so the re-read below
                        // reports only the values now on disk.
                        ctx.GetOutputItem().ClearAttrs("*");

                        // Re-reading the saved file makes the outputs reflect exactly what was
                        // written, including removals.
                        Push(ctx, localSettingsFile);
                    }

                    #endregion





                }
                catch (Exception ex)
                {
                    // Any failure is rethrown as an fa:GetLocalSettings error carrying the
                    // original message; the finally block still runs.
                    throw Util.CreateException("GetLocalSettings", StringHelper.ExceptionMessage(ex));
                }
            }
            finally
            {
                // error props
                ctx.SetOutput("errorcode", StringHelper.IntToString(errorCode[0]));
                // These error attributes are set whether or not the body threw, before the item is
                // pushed.
                ctx.SetOutput("errormessage", errorMessage[0]);



                // An item is pushed on both success and failure, so the caller always gets the
                // error fields.
                ctx.PushItem();
            }


        }

        /// <summary>
        /// Parses the settings file and visits each name returned for the root. It skips errorcode
        /// and errormessage so they cannot overwrite the error outputs that Exec sets. Tasks is
        /// read by re-resolving the whole file text and joining the values under TaskXPath. Every
        /// other name is stored in the table in lowercase and set as an output under its original
        /// spelling.
        /// </summary>
        private PropertyTable Push(RSBContext ctx, String path)
        {
            XmlDocumentParser doc = new XmlDocumentParser();
            doc.Parse(ctx, path);

            // the output item
            PropertyTable item = new PropertyTable();

            string[] names = doc.SelectPaths(RootXPath, 1);
            if (names != null)
            {
                for (int i = 0; i < names.Length; i++)
                {
                    String name = names[i];

                    if (name.ToLower(CultureInfo.InvariantCulture) == "errorcode" || name.ToLower(CultureInfo.InvariantCulture) == "errormessage")
                        continue;
                    else if (name.ToLower(CultureInfo.InvariantCulture) == "tasks")
                    {
                        // The tasks branch works on the raw file text rather than on the already
                        // parsed document.
                        String id = StringHelper.ReadAllText(path);

                        XPathResolver tp = new XPathResolver(ctx, id);
                        item.ReplaceValue("Tasks", tp.JoinValues(TaskXPath));
                    }
                    else
                    {
                        // Repositions the parser on this child so GetDocumentValue returns that
                        // element's value.
                        doc.ParseAll(RootXPath + "/" + name);
                        item.ReplaceValue(name.ToLower(CultureInfo.InvariantCulture), doc.GetDocumentValue());
                        ctx.SetOutput(name, doc.GetDocumentValue());
                    }
                }
            }

            // An empty table comes back when the root yields no names.
            return item;
        }
    }
    #endregion // LocalSettings

    /// <summary>
    /// Uses the same wrapper pattern as HttpReceive: a license check, then delegation to an inner
    /// download operation.
    /// </summary>
    public class SftpDownload : RSBOperation
    {
        public string Info()
        {
            string info = obj.Info();

            return info;
        }
        public void Exec(RSBContext ctx)
        {

            LicenseManager.CheckLicense(ctx);


            obj.Exec(ctx);
        }

        MelmeTro.SftpportOps.DownloadFile obj = new MelmeTro.SftpportOps.DownloadFile();
    }

    /// <summary>
    /// Uses the same wrapper pattern, delegating to an inner send operation after the license
    /// check.
    /// </summary>
    public class SftpUpload : RSBOperation
    {
        public string Info()
        {
            string info = obj.Info();

            return info;
        }
        public void Exec(RSBContext ctx)
        {

            LicenseManager.CheckLicense(ctx);


            obj.Exec(ctx);
        }

        MelmeTro.SftpportOps.SendFile obj = new MelmeTro.SftpportOps.SendFile();
    }

    /// <summary>
    /// Tries the given automation URL using the certificate from the local settings feed.
    /// </summary>
    public class TestAutomateSendURL : RSBOperation
    {
        public string Info()
        {
            string s = "<rsb:info desc='Test automate send URL.'>";
            s += Util.NS;
            s += "<input name='url' desc='Automate send url.' required='true'/>";
            s += "<input name='localsettingsfeed' desc='Local settings feed.' />";
            s += "</rsb:info>";
            return s;
        }

        public void Exec(RSBContext ctx)
        {
            LicenseManager.CheckLicense(ctx);

            string url = ctx.GetInput("url");

            // An empty url skips the test, and an item is still pushed.
            if (!StringHelper.IsEmpty(url))
            {
                try
                {
                    LocalSettingsFeed feed = new LocalSettingsFeed(ctx);
                    LocalizationLookup.TestSendUrl(url, feed.AutomationCert());
                }
                catch (Exception ex)
                {
                    // Any failure, including one while building the feed, is wrapped in
                    // SftpConnectorException, so no item is pushed.
                    throw new SftpConnectorException(ex);
                }
            }

            ctx.PushItem();
        }
    }

    /// <summary>
    /// Holds static helpers shared by the operations in this namespace; most forward directly to
    /// StringHelper.
    /// </summary>
    public class Util
    {
        public const string NS = "<ns prefix='fa' name='http://www.connector.example/ns?As2connectorOps/v2/'/>";
        public const string NS_PREFIX = "fa";
        public static readonly string LineSeparator = StringHelper.ValueSeparator;

        public static bool IsEmpty(string value) { return StringHelper.IsEmpty(value); }
        public static int GetIntegerValue(string value, int defaultValue) { return StringHelper.ParseIntOrDefault(value, defaultValue); }
        public static string GetStringValue(string value, string defaultValue) { return StringHelper.DefaultIfEmpty(value, defaultValue); }
        public static string GetStringValue(int value) { return StringHelper.IntToString(value); }

        public static RSBException CreateException(string name, string message)
        {
            // The "fa:" prefix matches NS_PREFIX, which ties error names to the namespace declared
            // in every Info descriptor.
            return new RSBException("fa:" + name, message);
        }

        /// <summary>
        /// Requests the profile from the rsbProfile feed with action "get" and reads the first
        /// returned item. A non-empty connector-specific data dir wins, and "profiles" is appended
        /// to its mapped path. Otherwise the default data dir is mapped and
        /// "sftpconnector/profiles" is appended.
        /// </summary>
        public static string GetDataDirectory(RSBContext ctx)
        {
            RSBItem request = ctx.CreateItem();
            request.SetAttr("action", "get");
            RSBItem[] profile = ctx.GetFeed("rsbProfile", request);

            string dataDir = profile[0].GetAttr("profile:sftpconnector_datadir_global");

            if (dataDir != null && dataDir.Length > 0)
            {
                return StringHelper.CombinePath(ctx.MapPath(dataDir), "profiles");
            }

            string defaultDataDir = profile[0].GetAttr("profile:default_datadir_global");
            return StringHelper.CombinePath(ctx.MapPath(defaultDataDir), "sftpconnector/profiles");
        }
    }

    /// <summary>
    /// Loads a certificate from a file or inline data and reports its subject, expiration date and
    /// days remaining. Load failures are turned into an error output.
    /// </summary>
    public class VerifyCert : RSBOperation
    {
        const int StoreTypePfxFile = 2;
        const int StoreTypePfxBlob = 3;
        const int StoreTypePemKeyBlob = 7;
        const int StoreTypePublicKeyFile = 8;
        const int StoreTypePublicKeyBlob = 9;

        public string Info()
        {
            string s = "<rsb:info desc='Verify the certificate.'>";
            s += Util.NS;
            s += "<input name='store' desc='The store of certificate.' required='true'/>";
            s += "<input name='password' desc='The password of certificate.' />";
            s += "<output name='subject' desc='The subject of certificate.' />";
            s += "<output name='expdate' desc='The expiration date of certificate.' />";
            s += "<output name='expdays' desc='The days to expiration date of certificate.' />";
            s += "<output name='error' desc='The error message.' />";
            s += "</rsb:info>";
            return s;
        }

        public void Exec(RSBContext ctx)
        {
            LicenseManager.CheckLicense(ctx);

            CertificateInfo cert = new CertificateInfo();
            string store = ctx.GetInput("store");
            string password = ctx.GetInput("password");
            int storeType;

            // A store matching StorePattern returns at once, without setting outputs or pushing an
            // item.
            if (LocalizationLookup.StorePattern.IsMatch(store))
            {
                return;
            }

            // A path to an existing file has its type detected from the file; anything else is
            // treated as an inline PEM key blob.
            if (StringHelper.FileExists(store))
            {
                storeType = LocalizationLookup.GetStoreType(store);
            }
            else
            {
                storeType = StoreTypePemKeyBlob;
            }

            try
            {
                cert.Load(storeType, store, password, "*");
                ctx.SetOutput("subject", cert.GetSubject());

                string expDate = cert.GetExpirationDate();
                ctx.SetOutput("expdate", expDate);

                try
                {
                    DateTime expiration = StringHelper.ParseDate(expDate);
                    // A result of zero or less means the certificate has expired. It is still
                    // reported, with a warning added.
                    int days = StringHelper.DaysBetween(expiration, StringHelper.GetNow());
                    ctx.SetOutput("expdays", StringHelper.IntToString(days));

                    if (days <= 0)
                    {
                        ctx.SetOutput("error", "This certificate has expired. It can be used, but your trading partner(s) may not accept this certificate.");
                    }
                }
                catch (Exception)
                {
                }
            }
            catch (Exception ex)
            {
                // Picks the message by the exception code first and then by the store type. A
                // failure with any other store type sets no error output, and the item is pushed
                // regardless.
                if (ex is QuadeRix.BusConnectException && ((QuadeRix.BusConnectException)ex).GetCode() == 271)
                {
                    ctx.SetOutput("error", "The certificate store could not be opened. " + StringHelper.ExceptionMessage(ex));
                }
                else if (storeType == StoreTypePublicKeyFile)
                {
                    ctx.SetOutput("error", "This file is not a valid X.509 public key certificate. " + StringHelper.ExceptionMessage(ex));
                }
                else if (storeType == StoreTypePublicKeyBlob)
                {
                    ctx.SetOutput("error", "The specified data is not a valid X.509 public key. If a file was specified, the file cannot be found. " + StringHelper.ExceptionMessage(ex));
                }
                else if (storeType == StoreTypePfxFile || storeType == StoreTypePfxBlob)
                {
                    ctx.SetOutput("error", "WARNING: " + StringHelper.ExceptionMessage(ex));
                }
            }

            ctx.PushItem();
        }
    }
}
