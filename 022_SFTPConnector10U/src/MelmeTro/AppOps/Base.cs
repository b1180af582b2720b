/*
 * Shared helpers for the transfer operations. They load settings and task lists from XML files,
 * move a file to a unique name, mail a notice through a configured feed, write a log file for each
 * transfer, and start an external script after expanding macros in its arguments. The static
 * strings are the property names that callers pass to PropertyMgr. Both EvalMacros overloads
 * replace their placeholders first and then hand the result to EvalDateMacro, which fills in a
 * single %dateformat:...% pattern.
 */
using MelmeTro;
using System;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace MelmeTro.AppOps
{
    public class Base
    {
        public string tasksRoot = "Tasks";
        public string xmlRoot = "Settings";
        public bool logDebug = false;
        /// <summary>
        /// Timestamp prefix for log file names. It runs from year down to ten-thousandths of a
        /// second, so log names sort in the order they were written.
        /// </summary>
        public const string LOG_DATE_FORMAT = "yyyy-MM-dd-HH-mm-ss-ffff";
        public static string NS = "";

        public static string AFTER_RECV;
        public static string AFTER_RECV_ARGS;
        public static string AFTER_SEND;
        public static string AFTER_SEND_ARGS;
        public static string BEFORE_SEND;
        public static string BEFORE_SEND_ARGS;
        public static string CONTINUE;
        public static string DELETE_AFTER_DOWNLOAD; //bool
        public static string DOWNLOAD_FILE_MASK;
        public static string DOWNLOAD_LOCAL_PATH;
        public static string DOWNLOAD_OVERWRITE; //bool
        public static string DOWNLOAD_REMOTE_PATH;
        public static string DOWNLOAD_TEMP_EXTENSION;
        public static string DOWNLOAD_TEMP_PATH;
        public static string DIR_LOCKS;
        public static string DIR_SENT;
        public static string DIR_LOGS;
        public static string EMAIL_ON_FAIL;
        public static string IS_AUTO;
        public static string LAST_POLL;
        public static string LOCAL_FILE;
        public static string LOCAL_FILE_SCHEME;
        public static string MAX_ATTEMPTS;
        public static string MAIL_FEED;
        public static string POLL_INTERVAL;
        public static string PROFILE_NAME;
        public static string RETRY_INTERVAL;
        public static string UPLOAD_LOCAL_PATH;
        public static string LOG_DEBUG = "LogDebug";

        public static string UPLOAD_REMOTE_PATH;
        public static string UPLOAD_TEMP_EXTENSION;
        public static string UPLOAD_TEMP_PATH;
        public static string APP_ORGNAME = "AppOrgName";
        public static string LOG_UPLOAD = "Upload";
        public static string LOG_DOWNLOAD = "Download";
        public static string STRING0 = "";
        protected internal static char[] pass;

        /// <summary>
        /// Publishes the text as the "warning#" output of the current call.
        /// </summary>
        public void Warning(RSBContext ctx, string warning)
        {
            ctx.SetOutput("warning#", warning);
        }

        /// <summary>
        /// Returns one item that holds the name and value of each child of the document's first
        /// element. Repeated names get rising indexes: children a=1, a=2, b=3 give a[0]=1, a[1]=2
        /// and b[0]=3.
        /// </summary>
        public RSBItem GetSettings(RSBContext ctx, string item, string fileName)
        {
            RSBItem items = ctx.CreateItem();
            string path = IOUtility.RemoveNS(IOUtility.ResolvePath(ctx, fileName));
            XmlHelper xmlDocument = new XmlHelper(ctx, path);
            xmlDocument.SetBasePath("/");
            // Holds the last index used for each element name, which is how duplicates get the
            // next index.
            StringDictionary error = new StringDictionary();

            int count = xmlDocument.GetChildCount();
            // Child positions in these paths are 1-based, so the loop runs from 1 to count
            // inclusive.
            for (int i = 1; i <= count; i++)
            {
                xmlDocument.SetBasePath("/[1]/[" + i + "]");

                string key = xmlDocument.GetName();
                string value = xmlDocument.GetValue();
                int j = 0;

                if (error.ContainsKey(key))
                    j = (int)error.GetInt(key) + 1;

                items.SetAttr(key, value, j);
                error.AddObject(key, j);
            }
            return items;
        }

        /// <summary>
        /// When an element named by item exists, each of its children becomes a Task built from
        /// that child's XML. The Task is stored under the child's element name.
        /// </summary>
        public static StringDictionary GetTasks(RSBContext ctx, string item, string fileName)
        {
            string path = IOUtility.RemoveNS(IOUtility.ResolvePath(ctx, fileName));
            XmlHelper xmlDocument = new XmlHelper(ctx, path);

            StringDictionary list = new StringDictionary();

            if (xmlDocument.HasChild(item))
            {
                xmlDocument.SetBasePath(item);
                int count = xmlDocument.GetChildCount();
                for (int i = 1; i <= count; i++)
                {
                    string basePath = item + "/[" + i + "]/";
                    xmlDocument.SetBasePath(basePath);
                    string key = xmlDocument.GetName();
                    Task taskItem = new Task();
                    taskItem.SetXml(ctx, xmlDocument.GetXml(basePath));
                    list.AddObject(key, taskItem);
                }
            }
            return list;
        }

        /// <summary>
        /// Cuts the path at the first ".failed." found after position 0, so "x.csv.failed.2"
        /// becomes "x.csv". It then asks FileUnique for a target in newDirectory and moves the
        /// original file there.
        /// </summary>
        public static void MoveFileUnique(RSBContext ctx, string fileName, string newDirectory)
        {
            IOUtility.CreateDirIfNeeded(ctx, newDirectory);
            string onlyFile = fileName.IndexOf(".failed.") > 0 ? fileName.Substring(0, fileName.IndexOf(".failed.")) : fileName;
            onlyFile = IOUtility.FileUnique(ctx, onlyFile, newDirectory);
            IOUtility.MoveFile(fileName, onlyFile);
        }

        /// <summary>
        /// Sends nothing when the MAIL_FEED input is empty. An RSBException from the feed call is
        /// logged and swallowed, so a mail failure does not interrupt the caller.
        /// </summary>
        public static void SendEmail(RSBContext ctx, string subject, string message)
        {
            try
            {
                string feed = ctx.GetInput(MAIL_FEED);
                if (!IOUtility.IsNullOrEmpty(feed))
                {
                    RSBItem itm = ctx.CreateItem();
                    itm.SetAttr("subject", subject);
                    itm.SetAttr("message", message);
                    ctx.Call(feed, itm);
                }
            }
            catch (RSBException e)
            {
                RSBLogService log = (RSBLogService)ctx.GetService("log.service");
                log.LogError("An attempt was made to notify the administrator via email that has failed: " + e.GetErrorMessage());
            }
        }

        /// <summary>
        /// The log is named timestamp + "." + the file's name + ".err" or ".log", and it is placed
        /// in path. Each entry is written with an extra newline, which leaves a blank line between
        /// entries, and each entry is also emitted as a "log#" output. Any failure is logged, not
        /// thrown, so logging cannot fail a transfer.
        /// </summary>
        public static void WriteLog(RSBContext ctx, SynchronizedList logs, string path, string file, bool hasError)
        {
            try
            {
                string logFile = IOUtility.ToDateTimeString(IOUtility.Now(), LOG_DATE_FORMAT);
                logFile = logFile + "." + IOUtility.GetFileName(ctx, file);
                logFile = logFile + (hasError ? ".err" : ".log");

                logFile = IOUtility.AppendFile(path, logFile);
                RSBFileService fileManager = IOUtility.GetFileDBService(ctx);

                using (StreamWriter writer = new StreamWriter(fileManager.Open(logFile, "w", true), System.Text.Encoding.UTF8))
                {
                    for (int i = 0; i < logs.GetSize(); i++)
                    {
                        string temp = Convert.ToString(logs.GetItem(i));
                        writer.WriteLine(temp + Environment.NewLine);

                        ctx.SetOutput("log#", temp);
                    }
                }
                // Set only after the writer has been disposed, so the reported file is complete.
                ctx.SetOutput("logfile#", logFile);
            }
            catch (Exception e)
            {
                RSBLogService log = (RSBLogService)ctx.GetService("log.service");
                log.LogError("Unable to create a log for file transfer: " + IOUtility.GetErrorMessage(e));
            }
        }

        /// <summary>
        /// Macros are expanded before cmd is checked, and an empty cmd does nothing. The process
        /// starts hidden, without the shell and with stdin redirected, and it is not waited on. A
        /// start failure is rethrown with the command name.
        /// </summary>
        public static void RunScript(RSBContext ctx, string cmd, string args, PropertyMgr propertyMgr)
        {
            args = EvalMacros(args, propertyMgr, ctx);
            if (!IOUtility.IsNullOrEmpty(cmd))
            {
                try
                {
                    Process proc = new Process();
                    proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    if (args != null && !args.Equals("")) proc.StartInfo.Arguments = args;
                    proc.StartInfo.RedirectStandardInput = true;
                    proc.StartInfo.FileName = cmd;
                    proc.StartInfo.UseShellExecute = false;
                    proc.Start();
                }
                catch (Exception e)
                {
                    throw new Exception(IOUtility.GetMessage("{0} could not be run: {1}", cmd, IOUtility.GetErrorMessage(e)));
                }
            }
        }

        /// <summary>
        /// %filename% takes the value of the property whose name is the op:filename input, which
        /// Download sets to the remote file name. The two date macros are quoted when they contain
        /// spaces.
        /// </summary>
        public static string EvalMacros(string evalString, PropertyMgr propertyMgr, RSBContext ctx)
        {
            if (IOUtility.IsNullOrEmpty(evalString))
            {
                return evalString;
            }

            //%filename%
            evalString = IOUtility.StrReplace(evalString, "%filename%", propertyMgr.GetProperty(ctx.GetInput("op:filename")));

            //%connection%
            evalString = IOUtility.StrReplace(evalString, "%connection%", propertyMgr.GetProperty(APP_ORGNAME));

            //%shortdate%
            evalString = IOUtility.StrReplace(evalString, "%shortdate%", AddQuotes(IOUtility.ToShortDateString(IOUtility.Now())));

            //%longdate%
            evalString = IOUtility.StrReplace(evalString, "%longdate%", AddQuotes(IOUtility.ToString(IOUtility.Now())));

            //%dateformat:yyyy-MM-dd%
            return EvalDateMacro(evalString);
        }

        /// <summary>
        /// Fills %name% and %ext% from the given file path. Each value is quoted when needed.
        /// </summary>
        public static string EvalMacros(string evalString, string file, RSBContext ctx)
        {
            if (IOUtility.IsNullOrEmpty(evalString))
            {
                return evalString;
            }

            //%name%
            evalString = IOUtility.StrReplace(evalString, "%name%", AddQuotes(IOUtility.GetFileNameWithoutExtension(ctx, file)));

            //%ext%
            evalString = IOUtility.StrReplace(evalString, "%ext%", AddQuotes(IOUtility.GetFileExtension(file)));

            //%dateformat:yyyy-MM-dd%
            return EvalDateMacro(evalString);
        }

        /// <summary>
        /// Only the first match is used. The greedy group runs to the last % in the string, so
        /// "a_%dateformat:yyyyMMdd%.txt" uses the format yyyyMMdd.
        /// </summary>
        protected internal static string EvalDateMacro(string evalString)
        {
            Regex regex = new Regex("%dateformat:(.+)%");
            Match m = regex.Match(evalString);
            if (m.Success)
            {
                return evalString.Replace(m.Groups[0].Value, IOUtility.FormatDateTime(DateTime.Now, m.Groups[1].Value));
            }
            return evalString;
        }

        /// <summary>
        /// Wraps the value in double quotes when it is empty or contains a space, &lt; or &gt;.
        /// Null becomes "\"\"", "my file" becomes "\"my file\"" and "a.txt" is returned unchanged.
        /// </summary>
        private static string AddQuotes(string R)
        {
            if (R == null) R = "";
            if ((R.IndexOf(" ") < 0)
            && (R.IndexOf("<") < 0)
            && (R.IndexOf(">") < 0)
            && (R.Length != 0))
            {
                return R;
            }
            else
            {
                return ("\"" + R + "\"");
            }
        }
    }
}
