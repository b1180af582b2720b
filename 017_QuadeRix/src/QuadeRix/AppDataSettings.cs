/*
 * Loads the application's paths and database connection settings from configuration into static
 * fields, then serves them through static getters. InitializeAll runs every initializer; each one
 * reads a configuration entry or maps a virtual path through the RSBContext and writes one or two
 * fields. The data directory comes from the AppDirectory setting when present, otherwise from the
 * parent of the application root. The native flag records which case applied, and the database
 * folder depends on it.
 */
using System;
using System.Configuration;
using System.IO;
using MelmeTro;

namespace QuadeRix
{
    internal sealed class AppDataSettings
    {
        public AppDataSettings()
        {
        }
        /// <summary>
        /// These are shared across the process. Each field stays null until InitializeAll sets it.
        /// </summary>
        private static string dir = null;
        private static string cstr = null;
        private static string provider = null;

        private static string logcstr = null;
        private static string logprovider = null;

        private static string usercstr = null;
        private static string userProvider = null;

        private static string apipath = null;

        private static string dbdir = null;
        
        /// <summary>
        /// Becomes false only after a configured AppDirectory has been created and adopted. False
        /// switches the database folder to a db subfolder of dir.
        /// </summary>
        private static bool native = true;

        private const string APP_DIR_PARAM = "AppDirectory";
        private const string APP_LOG_KEY = "AppLogs";
        private const string APP_USERS_KEY = "AppUsers";
        public static string GetDataDirectory() { return dir; }
        public static string GetDbConnectionString() { return cstr; }
        public static string GetDbProviderName() { return provider; }
        public static string GetLogsConnectionString() { return logcstr; }
        public static string GetLogsProviderName() { return logprovider; }
        public static string GetUsersConnectionString() { return usercstr; }
        public static void SetUsersConnectionString(string value) { usercstr = value; }
        public static string GetUsersProviderName() { return userProvider; }
        public static void SetUsersProviderName(string value) { userProvider = value; }
        public static string GetApiPath() { return apipath; }
        public static string GetDbPath() { return dbdir; }
        /// <summary>
        /// Returns the folder one level above the mapped application root, creating it if needed.
        /// </summary>
        public static string ResolveDataRoot(RSBContext context)
        {
            string root = context.MapPath("~");
            // The trailing separator is removed because Directory.GetParent on such a path returns
            // that same folder. For example, "C:\site\app\" becomes "C:\site\app", whose parent is
            // "C:\site".
            if (root.EndsWith("\\") || root.EndsWith("/"))
            {
                root = root.Substring(0, root.Length - 1);
            }

            string parent = Directory.GetParent(root).FullName;
            FileUtils.EnsureDirectory(parent);

            return parent;
        }

        /// <summary>
        /// Runs the initializers in a fixed sequence. An exception from any step stops the later
        /// ones, so their fields keep their earlier values.
        /// </summary>
        public static void InitializeAll(RSBContext context)
        {
            InitDbPath(context);
            InitDbConnectionString(context);
            InitDbProviderName(context);

            InitLogsConnectionString(context);
            InitLogsProviderName(context);
            InitUsersConnectionString(context);
            InitUsersProviderName(context);
            InitDataDirectory(context);
            InitApiPath(context);
        }

        private static void InitDataDirectory(RSBContext context)
        {
            try
            {
                string configured = null;

                configured = ConfigurationManager.AppSettings[APP_DIR_PARAM];
                if (!FileUtils.IsNullOrEmpty(configured))
                {
                    // If creating the configured folder throws, native stays true and the catch
                    // block falls back to the default root.
                    FileUtils.EnsureDirectory(configured);

                    dir = configured;
                    native = false;
                    return;
                }

                dir = ResolveDataRoot(context);
            }
            catch (Exception firstError)
            {
                // The default root is retried so that a bad configured path does not stop startup.
                // Only if this second attempt also fails is the first error logged and the second
                // rethrown wrapped.
                try
                {
                    dir = ResolveDataRoot(context);
                }
                catch (Exception secondError)
                {
                    ((RSBLogService)context.GetService("log.service")).LogError(firstError);
                    throw new RSBException("InitAppDataDirectory", FileUtils.ExceptionMessage(secondError), secondError);
                }

                ((RSBLogService)context.GetService("log.service")).LogError(firstError);
                ((RSBLogService)context.GetService("log.service")).Log("info", "Using default DataDirectory");
            }
        }

        private static void InitApiPath(RSBContext context)
        {
            // Stores whatever the wrapper reports for the mapped "~/api/" location; no folder is
            // created here.
            apipath = new FileInfoWrapper(context.MapPath("~/api/")).GetPath();
        }

        private static void InitDbPath(RSBContext context)
        {
            string path = FileUtils.CombineRelativePath(dir, "db");
            // While native is true, the database folder is App_Data under the application root
            // instead of a db folder under dir.
            if (native)
            {
                path = FileUtils.CombineRelativePath(context.MapPath("~"), "App_Data");
            }
            FileUtils.EnsureDirectory(path);
            dbdir = path;
            // The AppDb connection string names |DataDirectory|, which ASP.NET sets to this App_Data
            // folder; in another process (the console run from the web root) nothing sets it.
            if (AppDomain.CurrentDomain.GetData("DataDirectory") == null) AppDomain.CurrentDomain.SetData("DataDirectory", path);
        }


        private static void InitDbConnectionString(RSBContext context)
        {
            // A missing AppDb entry clears cstr, so a repeated InitializeAll never keeps an old
            // value; the logs connection string behaves the same way.
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings["AppDb"];
            if (settings != null)
            {
                cstr = settings.ConnectionString;
            }
            else
            {
                cstr = null;
            }
        }

        private static void InitDbProviderName(RSBContext context)
        {
            // Unlike the connection string, the provider keeps its previous value when AppDb is
            // absent, and so do the log and user providers.
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings["AppDb"];
            if (settings != null)
            {
                provider = settings.ProviderName;
            }
        }

        private static void InitLogsConnectionString(RSBContext context)
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[APP_LOG_KEY];
            if (settings != null)
            {
                logcstr = settings.ConnectionString;
            }
            else
            {
                logcstr = null;
            }
        }


        private static void InitLogsProviderName(RSBContext context)
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[APP_LOG_KEY];
            if (settings != null)
            {
                logprovider = settings.ProviderName;
            }
        }

        private static void InitUsersConnectionString(RSBContext context)
        {
            // A missing AppUsers entry leaves usercstr unchanged, so a value set earlier through
            // SetUsersConnectionString survives.
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[APP_USERS_KEY];
            if (settings != null)
            {
                usercstr = settings.ConnectionString;
                
            }
        }

        private static void InitUsersProviderName(RSBContext context)
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[APP_USERS_KEY];
            if (settings != null)
            {
                userProvider = settings.ProviderName;

            }
        }
    }
}
