/*
 * Database and storage helpers for the bus operations. The Open*Connection methods build
 * BusDbConnector instances with auto-commit off from connection strings held by AppDataSettings.
 * The logs (secondary) and users (primary) connections fall back to the default connection, and
 * CreateStore and CreateFallbackStore choose database storage when a connection exists, otherwise
 * a file store at GetSettingsPath. CountRows and WriteRows bind positional parameters and read a
 * COUNT column; OutputRowsWithCount turns each result row into a pushed item through
 * ToStringValue. The remaining helpers convert parameter values, resolve paths, pad keys for the
 * Rijndael EncryptValue and DecryptValue pair, add a missing column, and collect odata:key names.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using MelmeTro;

namespace QuadeRix
{
    public class DbHelper
    {
        /// <summary>
        /// This one instance is passed to every FileStorage created by CreateStore and
        /// CreateFallbackStore, so all of them receive the same lock object.
        /// </summary>
        private static SyncLock syncLock = new SyncLock();
        public static string ReadDataPath(MelmeTro.RSBContext a)
        {
            // Returns the "data" folder under the application data directory, creating it first if
            // it is absent.
            string text = FileUtils.CombineRelativePath(AppDataSettings.GetDataDirectory(), "data");
            FileUtils.EnsureDirectory(text);
            return text;
        }

        public static string GetProviderName()
        {
            string text = "System.Data.SQLite";
            return text;
        }

        /// <summary>
        /// Resolves d against the database folder and creates the file empty when it does not exist
        /// (it is opened and immediately closed). It then returns a SQLite connection string with
        /// normal synchronous mode and WAL journaling. For example, d "jobs.db" gives "Data
        /// Source=&lt;dbpath&gt;/jobs.db;synchronous=normal;journal mode=WAL;".
        /// </summary>
        public static string BuildConnectionString(MelmeTro.RSBContext a, string d)
        {
            string text = AppDataSettings.GetDbPath();
            string text2 = FileUtils.CombineRelativePath(text, d);
            if (!FileUtils.FileExists(text2))
            {
                IoHelper.CloseStream<Stream>(FileOpener.OpenFile<string>(text2, 717, 710), 'Ĥ', 303);
            }
            string text3 = "Data Source=" + text2 + ";synchronous=normal;journal mode=WAL;";
            return text3;
        }

        /// <summary>
        /// Returns null when no default connection string is configured; CreateStore reads that
        /// null as the signal to use file storage.
        /// </summary>
        public static BusDbConnector OpenDefaultConnection()
        {
            BusDbConnector connector;
            string providerName = AppDataSettings.GetDbProviderName();
            string text = AppDataSettings.GetDbConnectionString();
            if (!FileUtils.IsNullOrEmpty(text))
            {
                // Every connector built here follows the same order: auto-commit off, connection
                // info set, and enabled last.
                connector = new BusDbConnector(8);
                connector.SetAutoCommit(false);
                connector.SetConnectionInfo(providerName, text, null, null);
                connector.SetEnabled(true);
                return connector;
            }
            return null;
        }

        /// <summary>
        /// Uses the logs connection string when one is set, otherwise the default connection, which
        /// can itself be null.
        /// </summary>
        public static BusDbConnector OpenSecondaryConnection()
        {
            BusDbConnector connector;
            string providerName = AppDataSettings.GetLogsProviderName();
            string text = AppDataSettings.GetLogsConnectionString();
            if (!FileUtils.IsNullOrEmpty(text))
            {
                connector = new BusDbConnector(8);
                connector.SetAutoCommit(false);
                connector.SetConnectionInfo(providerName, text, null, null);
                connector.SetEnabled(true);
                return connector;
            }
            connector = OpenDefaultConnection();
            return connector;
        }

        /// <summary>
        /// Same pattern for the users connection: its own string when set, otherwise
        /// OpenDefaultConnection, possibly null.
        /// </summary>
        public static BusDbConnector OpenPrimaryConnection()
        {
            BusDbConnector connector;
            string text = AppDataSettings.GetUsersProviderName();
            string text2 = AppDataSettings.GetUsersConnectionString();
            if (!FileUtils.IsNullOrEmpty(text2))
            {
                connector = new BusDbConnector(8);
                connector.SetAutoCommit(false);
                connector.SetConnectionInfo(text, text2, null, null);
                connector.SetEnabled(true);
                return connector;
            }
            connector = OpenDefaultConnection();
            return connector;
        }

        /// <summary>
        /// Always returns a SQLite connector for the named file, creating that file through
        /// BuildConnectionString when needed; unlike the other Open methods, it never returns null.
        /// </summary>
        public static BusDbConnector OpenNamedConnection(MelmeTro.RSBContext a, string d)
        {
            BusDbConnector connector = new BusDbConnector(8);
            connector.SetAutoCommit(false);
            connector.SetConnectionInfo(GetProviderName(), BuildConnectionString(a, d), null, null);
            connector.SetEnabled(true);
            return connector;
        }

        /// <summary>
        /// Database storage on the default connection; when none is configured, a file store at
        /// GetSettingsPath that shares syncLock.
        /// </summary>
        internal static IJobScheduler CreateStore(MelmeTro.RSBContext a)
        {
            BusDbConnector connector = OpenDefaultConnection();
            IJobScheduler store;
            if (connector != null)
            {
                store = new DatabaseStorage(connector);
            }
            else
            {
                string text = GetSettingsPath(a);
                store = new FileStorage(text, syncLock);
            }
            return store;
        }

        /// <summary>
        /// Same choice as CreateStore, but keyed on the users connection, which already falls back
        /// to the default before the file store is used.
        /// </summary>
        internal static IJobScheduler CreateFallbackStore(MelmeTro.RSBContext a)
        {
            BusDbConnector connector = OpenPrimaryConnection();
            IJobScheduler store;
            if (connector != null)
            {
                store = new DatabaseStorage(connector);
            }
            else
            {
                string text = GetSettingsPath(a);
                store = new FileStorage(text, syncLock);
            }
            return store;
        }

        public static string GetSettingsPath(MelmeTro.RSBContext a)
        {
            string text;
            // When the two literals compare equal, the path is profile.cfg in the data folder;
            // otherwise it is settings.cfg under app_data of the site root.
            if (FileUtils.EqualsIgnoreCase("MelmeTro Connect", "MelmeTro Connect"))
            {
                text = FileUtils.CombineRelativePath(ReadDataPath(a), "profile.cfg");
            }
            else
            {
                text = FileUtils.CombineRelativePath(FileUtils.CombineRelativePath(a.MapPath("~"), "app_data"), "settings.cfg");
            }
            return text;
        }

        /// <summary>
        /// Get count of table
        /// </summary>
        /// <param name="a">wwo</param>
        /// <param name="d"></param>
        /// <param name="f">columns metas</param>
        /// <param name="h">columns datas</param>
        /// <param name="o">metas</param>
        /// <returns></returns>
        public static int CountRows(BusDbConnector a, string d, TypedList<Token> f, TypedList<Token> h, TypedTable<string, string> o)
        {
            // Binds the parameters first, so query d must use the positional parameters "1", "2"…
            // that WriteRows creates from f, h and o.
            WriteRows(a, f, h, o);
            DataResult wlb = (DataResult)a.Query(d);
            int result = -1;
            if (wlb != null)
            {
                try
                {
                    // Only the first row is examined. The wanted column is the one whose
                    // GetStringValue matches COUNT case-insensitively (for RowReader that is the
                    // column name), and if several columns match, the last one wins.
                    if (wlb.Read())
                    {
                        int num = 0;
                        while (num < wlb.GetFieldCount())
                        {
                            if (TextCodec.EqualsIgnoreCase(wlb.GetStringValue(num), "COUNT"))
                            {
                                result = NumberParser.ParseIntValue<string>(EdiHelpers.FormatAsString<object>(wlb.GetValue(num), '̲', 884), 786, 835);
                            }
                            num++;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Read or parse errors are wrapped with the getCount tag, and the finally
                    // block still closes the result.
                    throw new MelmeTro.RSBException("getCount", FileUtils.ExceptionMessage(ex));
                }
                finally
                {
                    wlb.Close();
                }
            }
            // -1 marks "not found". A null result, no rows, no COUNT column, or a parsed negative
            // value all end here with the same error.
            if (result < 0)
            {
                throw new MelmeTro.RSBException("getCount", "The count could not be obtained.");
            }
            return result;
        }

        /// <summary>
        /// 将d中指定的列添加到a中
        /// </summary>
        /// <param name="a"></param>
        /// <param name="d">Column meta</param>
        /// <param name="f">Column data</param>
        /// <param name="h">Column types</param>
        public static void WriteRows(BusDbConnector a, TypedList<Token> d, TypedList<Token> f, TypedTable<string, string> h)
        {
            // Resets the command before binding, then adds one parameter per entry of f, named by
            // its 1-based position. For example, three values give parameters "1", "2" and "3".
            a.ResetCommand();
            int num = 0;
            // The loop runs over f's count, so d needs at least as many entries, because d's entry
            // at the same index supplies the column name.
            while (num < f.CountItems())
            {
                string name = TransferEventsBase.EncodeValue<string>(d.PeekAt(num).Text, 'ț', 512);
                string value = f.PeekAt(num).Text;
                // When h has a type for the encoded column name, the text is converted by
                // MapSqlType and ConvertValue. For example, h["age"]="int" gives type 2, and "42"
                // is bound as an integer. Otherwise the raw text is bound with type 1.
                if (h != null && SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(h, name, 157, 'Æ'))
                {
                    int type = MapSqlType(h.Get(name));
                    a.AddTypedParameter((num + 1).ToString(), ConvertValue(type, value), type);
                }
                else
                {
                    a.AddTypedParameter((num + 1).ToString(), value, 1);
                }
                num++;
            }
        }

        /// <summary>
        /// Maps a column type name to a parameter type:
        /// "datetime" returns 5, "int" returns 2, "long" returns 14, anything else 1.
        /// </summary>
        /// <param name="h"></param>
        /// <returns></returns>
        public static int MapSqlType(string h)
        {
            int result;
            // An empty type name gets the same type 1 as an unrecognised one.
            if (FileUtils.IsNullOrEmpty(h))
            {
                result = 1;
            }
            else if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(h, '\u0019', 2), "datetime", 589, 634))
            {
                result = 5;
            }
            else if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(h, '\u009C', 135), "int", 185, 142))
            {
                result = 2;
            }
            else if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(h, 'ϯ', 1012), "long", 569, 526))
            {
                result = 14;
            }
            else
            {
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// Converts the value d to the parameter type a:
        /// 5 to a date, 2 to an integer, 14 to a long; empty values become null.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="d"></param>
        /// <returns></returns>
        public static object ConvertValue(int a, string d)
        {
            object result;
            // Any type code other than 2, 5 or 14 returns d unchanged, null included. For those
            // three codes, null or empty text becomes null instead of being parsed.
            int num = a;
            if (num != 2)
            {
                if (num != 5)
                {
                    if (num != 14)
                    {
                        result = d;
                    }
                    else if (FileUtils.IsNullOrEmpty(d))
                    {
                        result = null;
                    }
                    else
                    {
                        result = MelmeTro.help.mft.pg_RSBcheck_rst.ParseLong<string>(d, '3', 88);
                    }
                }
                else if (FileUtils.IsNullOrEmpty(d))
                {
                    result = null;
                }
                else
                {
                    result = FlexibleDateTime.TryParse(d).GetDateTime();
                }
            }
            else if (FileUtils.IsNullOrEmpty(d))
            {
                result = null;
            }
            else
            {
                result = NumberParser.ParseIntValue<string>(d, 179, 226);
            }
            return result;
        }

        public static void OutputAllRows(MelmeTro.RSBContext a, DataResult d)
        {
            // Passes -1 so that no count output is added to the rows.
            OutputRowsWithCount(a, d, -1);
        }

        public static int OutputRowsWithCount(MelmeTro.RSBContext a, DataResult d, int f)
        {
            // Each row becomes one pushed item, with outputs named by GetStringValue and valued by
            // ToStringValue, and a positive f adds a "count" output equal to f to every item. For
            // example, f=25 adds count "25", while 0 or -1 adds nothing. Returns the number of
            // items pushed, 0 for a null d, and d is closed on both success and failure.
            int num = 0;
            try
            {
                while (d != null && d.Read())
                {
                    int num5 = 0;
                    while (num5 < d.GetFieldCount())
                    {
                        a.SetOutput(d.GetStringValue(num5), ToStringValue(d.GetValue(num5)));
                        num5++;
                    }
                    if (f > 0)
                    {
                        a.SetOutput("count", FileUtils.IntToString(f));
                    }
                    a.PushItem();
                    num++;
                }
            }
            catch (Exception ex)
            {
                throw new MelmeTro.RSBException("outputRow", FileUtils.ExceptionMessage(ex));
            }
            finally
            {
                if (d != null)
                {
                    d.Close();
                }
            }
            return num;
        }

        public static string ToStringValue(object a)
        {
            string result;
            // null and DBNull both give null. A DateTime is formatted by FlexibleDateTime with an
            // empty format, a byte array goes through BytesToUtf8, and anything else through
            // FormatAsString.
            if (a != null && !(a is DBNull))
            {
                if (a is DateTime)
                {
                    FlexibleDateTime text = new FlexibleDateTime((DateTime)a);
                    result = text.FormatWith("");
                    return result;
                }
                if (a is byte[])
                {
                    result = FileUtils.BytesToUtf8(a as byte[]);
                    return result;
                }
                result = EdiHelpers.FormatAsString<object>(a, '÷', 177);
            }
            else
            {
                result = null;
            }
            return result;
        }

        public static bool HasCountMeta(MelmeTro.RSBContext a)
        {
            // True when the request's meta item carries at least one odata:count attribute.
            bool result = a.GetMetaItem().GetAttrCount("odata:count") > 0;
            return result;
        }

        /// <summary>
        /// Resolves the <paramref name="d"/> path relative to <paramref name="a"/> when d is not an existing file but the combined path is.
        /// </summary>
        /// <param name="a">base directory</param>
        /// <param name="d">path</param>
        /// <returns></returns>
        public static string ResolvePath(string a, string d)
        {

            // d comes back unchanged when it is empty, when it exists as given, when the combined
            // path does not exist, or when a file check throws. For example, a="/app" and
            // d="cfg/x.json", with only /app/cfg/x.json present, returns "/app/cfg/x.json".
            bool flag = !FileUtils.IsNullOrEmpty(d);
            if (flag)
            {
                try
                {
                    flag = (FileUtils.FileExists(d) || !FileUtils.FileExists(FileUtils.CombineRelativePath(a, d)));
                    if (!flag)
                    {
                        d = FileUtils.CombineRelativePath(a, d);
                    }
                }
                catch (Exception)
                {
                }
            }
            return d;
        }

        public static DatabaseProvider GetDbFactory(BusDbConnector a)
        {
            // The connector's GetCatalog value serves as the provider name, and an empty one
            // defaults to System.Data.SQLite. GetCatalog sits outside the try, so only provider
            // lookup failures are wrapped, with the original as inner exception.
            string obj = a.GetCatalog();
            DatabaseProvider result;
            try
            {
                if (FileUtils.IsNullOrEmpty(obj))
                {
                    obj = "System.Data.SQLite";
                }
                result = DatabaseProvider.GetProvider(obj);
            }
            catch (Exception ex)
            {
                throw new MelmeTro.RSBException("GetDbFactory", FileUtils.ExceptionMessage(ex), ex);
            }
            return result;
        }

        /// <summary>
        /// 对string加密
        /// </summary>
        /// <param name="encryptKey"></param>
        /// <param name="encryptString"></param>
        /// <returns></returns>
        public static string EncryptValue(string encryptKey, byte[] encryptString)
        {
            string text;
            // The length check runs before the try, so a key over 16 characters throws a bare
            // Exception with its own message. A shorter key is right-padded with spaces to 16
            // characters, so "secret" becomes "secret" plus ten spaces.
            if (encryptKey.Length > 16) 
            {
                throw new Exception("The password of encrypt should be less than 16 bit.");
            }
            if (encryptKey.Length < 16)
            {
                encryptKey = DbHelper.PadKey(encryptKey, ' ', 16);
            }
            try
            {
				byte[] key = RsaKeyBase2.GetEncoding(322, 'İ').GetBytes(encryptKey);
                RijndaelManaged rijndaelManaged = new RijndaelManaged();
				rijndaelManaged.Key = key;
                // ECB and PKCS7 must match DecryptValue's settings, and so must the key padding
                // and encoding; otherwise the output cannot be decrypted.
                rijndaelManaged.Mode = CipherMode.ECB;
                rijndaelManaged.Padding = PaddingMode.PKCS7;
                ICryptoTransform transform = DirectoryEntry.CreateCryptoTransform<SymmetricAlgorithm>(rijndaelManaged, 609, 'ȩ');
            	byte[] result = transform.TransformFinalBlock(encryptString, 0, encryptString.Length);
				// The encrypted bytes are returned as Base64 text, which is the form DecryptValue
				// expects.
				text = Convert.ToBase64String(result, 0, result.Length);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to decrypt value: " + ex.Message);
            }
            return text;
        }
		
		/// <summary>
		/// 对字符串解密
		/// </summary>
		/// <param name="encryptKey">解密秘钥</param>
		/// <param name="encryptString">待解密的字符串</param>
		/// <returns>返回解密后的字节</returns>
		
		public static byte[] DecryptValue(string encryptKey, string encryptString)
		{
			byte[] array;
			// Applies the same key rule as EncryptValue, so the same padded key is rebuilt before
			// decrypting.
			if (encryptKey.Length > 16) 
			{
				throw new Exception("The password of decrypt should be less than 16 bit.");
			}
			if (encryptKey.Length < 16)
			{
				encryptKey = DbHelper.PadKey(encryptKey, ' ', 16);
			}
			try
			{
                byte[] key = RsaKeyBase2.GetEncoding(726, 'ʤ').GetBytes(encryptKey);
				RijndaelManaged rijndaelManaged = new RijndaelManaged();
				rijndaelManaged.Key = key;
				rijndaelManaged.Mode = CipherMode.ECB;
				rijndaelManaged.Padding = PaddingMode.PKCS7;
				ICryptoTransform transform = DirectoryEntry.CreateCryptoTransform<SymmetricAlgorithm>(rijndaelManaged, 103, ' ');
				// Input must be Base64. Bad Base64 and transform failures alike are rethrown as
				// Exception with the "Unable to decrypt value:" prefix.
				byte[] data = Convert.FromBase64String(encryptString);
				byte[] result = transform.TransformFinalBlock(data, 0, data.Length);
				array = result;
			}
			catch (Exception ex)
			{
				throw new Exception("Unable to decrypt value: " + ex.Message);
			}
			return array;
		}


        public static string PadKey(string a, char d, int f)
        {
            // Appends d until the length reaches f; longer strings come back unchanged. For
            // example, PadKey("ab", '-', 4) gives "ab--".
            int num = a.Length;
            while (num < f)
            {
                a += d;
                num++;
            }
            return a;
        }

        /// <summary>
        /// Add column 'f' if can't select 'f' from table 'd'.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="d">Table</param>
        /// <param name="f">Column</param>
        /// <param name="h">sql typename</param>
        public static void EnsureColumn(BusDbConnector a, string d, string f, string h)
        {
            // Probes the column with a query that matches no rows, and any failure of that probe
            // is treated as a missing column, which triggers ALTER TABLE ADD. d, f and h are
            // placed into the SQL as they are, so they must be valid identifiers and a valid type
            // name. The connector is disabled for the ALTER and re-enabled afterwards.
            string text = "SELECT " + f + " FROM " + d + " WHERE 0=1";
            try
            {
                a.Query(text).Close();
            }
            catch (Exception) 
            {
				string text2 = "ALTER TABLE " + d + " ADD " + f + " " + h;
                a.SetEnabled(false);
                a.ExecuteNonQueryOnly(text2);
                a.SetEnabled(true);
            }
        }

        /// <summary>
        /// Gets the key column names from the "odata:key" attributes.
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        public static TypedList<string> ReadKeyList(MelmeTro.RSBItem a)
        {
            // Every odata:key attribute value is passed, in attribute order, to CollectState along
            // with the list; an item with none gives an empty list.
            TypedList<string> keys = new TypedList<string>();
            int attrCount = a.GetAttrCount("odata:key");
            int i = 0;
            while (i < attrCount)
            {
                SessionHandler.CollectState<ArrayList, object>(keys, a.GetAttr("odata:key", i), 746, 655);
                i++;
            }
            return keys;
        }
    }
}
