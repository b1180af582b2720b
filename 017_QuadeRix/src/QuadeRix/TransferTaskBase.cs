/*
 * Runs one transfer on an IDOC connection and keeps a per-run log file around it. Start stores the
 * context, connection and profile, reads the license state and the isauto input, then calls the
 * subclass's Execute; an exception is logged and rethrown as a PortRegistry error, and Finish runs
 * in every case. The log file is opened lazily on the first WriteLogFile, named from a timestamp
 * plus -sent or -received, and placed in the folder for the run's direction. LogFileTransfer
 * records each transfer and queues a copy target for the log, and Finish closes the log, copies it
 * to those targets and usually deletes it.
 */
using System;
using MelmeTro;
using MelmeTro.BeldeVio;
using MelmeTro.PortOps;
using System.IO;

namespace QuadeRix {
    public abstract class TransferTaskBase {
		/// <summary>The addresses of a host name; the last two arguments are not used.</summary>
		internal static System.Net.IPAddress[] ResolveHostAddresses<T0>(T0 hostName, int key1, int key2) where T0 : class
		{
			return System.Net.Dns.GetHostAddresses((string)(object)hostName);
		}

        protected internal IdocConnection connection;

        protected internal ConnectionProfile serverInfo;

        /// <summary>
        /// True until the first Start, which alone runs the license routine for this instance.
        /// </summary>
        protected internal bool firstRun;

        protected internal RSBContext context;

        protected internal RSBLogService logService;

        protected internal string portId;

        protected internal bool licensed;

        protected internal bool isAutomated;

        protected internal bool sendLogEnabled;

        protected internal string logPath;

        protected internal FileLogger logWriter;

        /// <summary>
        /// Copy targets for the run log, added by LogFileTransfer and used by WriteEntries and
        /// Finish.
        /// </summary>
        protected internal TypedList<string> logEntries;

        /// <summary>
        /// A value of 1 means send and selects the sent folder and the -sent suffix; any other
        /// value is treated as receive.
        /// </summary>
        protected internal int direction;

        protected internal bool debugEnabled;

        protected internal string messageId;

        /// <summary>
        /// Base name of the current run's log. CreateLogFile, DeleteLogFile, WriteEntries and
        /// LogFileTransfer all share it so they build the same path; it stays empty until a log
        /// file is created.
        /// </summary>
        private CDataMySqlProvider.ProviderInfo logName;

        internal ConnectionProxy2 fileHandler;

        internal int retries;

        protected internal abstract void Execute();

        /// <summary>
        /// Sets each field to its default, then overwrites direction with the argument.
        /// </summary>
        public TransferTaskBase(int a) {
            this.logName = new CDataMySqlProvider.ProviderInfo();
            this.connection = null;
            this.serverInfo = null;
            this.firstRun = true;
            this.context = null;
            this.logService = null;
            this.portId = "";
            this.licensed = false;
            this.isAutomated = false;
            this.sendLogEnabled = false;
            this.logPath = "";
            this.logWriter = null;
            this.logEntries = new TypedList<string>();
            this.direction = 1;
            this.debugEnabled = false;
            this.messageId = "";
            this.logName.Value = "";
            this.direction = a;
        }

        public void Start(RSBContext a, IdocConnection d, ConnectionProfile f) {
            try {
                this.context = a;
                this.logService = (RSBLogService)this.context.GetService("log.service");
                // The license routine runs only on this instance's first Start, while IsEnabled is
                // read again on every run.
                if (this.firstRun) {
                    GetLicenseInfo.RunWithEmptyBuffers(this.context);
                    this.firstRun = false;
                }
                this.licensed = GetLicenseInfo.IsEnabled();
                // AutomationService sets isauto to TRUE; when the input is absent, false is the
                // fallback.
                this.isAutomated = FileUtils.ParseBool(this.context.GetInput("isauto"), false);
                this.connection = d;
                this.serverInfo = f;
                // The cast selects Port2's string GetPortId; IdocConnection's own GetPortId
                // returns the parsed system number instead.
                this.portId = ((Port2)this.connection).GetPortId();
                this.debugEnabled = this.connection.IsLogDebug();
                this.messageId = "";
                Execute();
            } catch (Exception e) {
                LogException(e);
                // The original exception goes to the log service first; callers then get a
                // PortRegistry error that carries only its message.
                throw PortRegistry.CreateError(logPath, FileUtils.ExceptionMessage(e));
            } finally {
                Finish();
            }
        }

        /// <summary>
        /// Order matters here: the writer is closed before WriteEntries copies the file, and the
        /// copying happens before the possible delete. The file is kept only when debug logging is
        /// on and no transfer was recorded. For example, debug on with two recorded transfers
        /// copies the log twice and then deletes it, while debug off always deletes it.
        /// </summary>
        protected internal virtual void Finish() {
            CloseLogFile();
            this.WriteEntries(this.direction);
            bool flag = this.connection.IsLogDebug() && !(this.logEntries.CountItems() > 0);
            if (!flag) {
                this.DeleteLogFile(this.direction);
            }
        }

        protected internal void LogException(Exception a) {
            if (this.logService != null)
                this.logService.LogError(a);
        }

        /// <summary>
        /// Sends the text to the log service at error level; it is dropped when Start has not yet
        /// set the service.
        /// </summary>
        protected internal void LogMessage(string a) {
            if (this.logService != null)
                this.logService.LogError(a);
        }

        /// <summary>
        /// Always goes to the log service at debug level, but reaches the run log file only when
        /// the connection has debug logging on.
        /// </summary>
        protected internal void Debug(string a) {
            this.WriteLog("debug", a);
            if (this.debugEnabled) {
                this.WriteLogFile(a);
            }
        }

        protected internal void WriteLog(string a, string d) {
            if (this.logService != null) {
                this.logService.Log(a, d);
            }
        }

        /// <summary>
        /// Opens the log on first use. On any failure the error is reported and the writer is
        /// closed, so a later call tries to open a fresh one.
        /// </summary>
        protected internal virtual void WriteLogFile(string a) {
            try {
                bool flag = this.logWriter == null;
                if (flag) {
                    this.CreateLogFile(this.direction);
                }
                this.logWriter.WriteEntry(a);
            } catch (Exception e) {
                this.LogMessage("(FTP) Unable to write log file (" + FileUtils.ExceptionMessage(e) + " ).");
                this.CloseLogFile();
            }
        }

        protected internal void CreateLogFile(int a) {
            try {
                // Direction 1 gives the -sent suffix and any other value -received; the delete,
                // copy and transfer-log steps reuse this same base name.
                this.logName.Value = (FlexibleDateTime.Create().FormatWith("") + ((a == 1) ? "-sent" : "-received"));
                string folder = (a == 1) ? ((Port2)this.connection).GetSentSubfolder() : this.connection.GetReceivedSubfolder();
                FileUtils.CreateDirectory(this.context, folder);
                string path = FileUtils.CombineRelativePath(folder, this.logName.Value) + ".log";
                this.logWriter = new FileLogger("IDOC", path);
            } catch (Exception) {
                // Any failure, including in folder creation, surfaces as a BusException carrying
                // the base name built so far.
                throw new BusException("unable to create logfile" + this.logName.Value);
            }
        }

        protected internal void CloseLogFile() {
            bool flag = this.logWriter != null;
            if (flag) {
                try {
                    this.logWriter.Close();
                    this.logWriter = null;
                } catch (Exception) {
                }
            }
        }

        protected internal void DeleteLogFile(int a) {
            try {
                // Rebuilds the path CreateLogFile used, so the direction must match the one the
                // log was created with.
                string folder = (a == 1) ? ((Port2)this.connection).GetSentSubfolder() : this.connection.GetReceivedSubfolder();
                string path = FileUtils.CombineRelativePath(folder, this.logName.Value) + ".log";
                bool flag = FileUtils.FileExists(path);
                if (flag) {
                    FileUtils.DeleteDirectory(path);
                }
            } catch (Exception) {
                throw new BusException("Exception happens during delete log: " + this.logName.Value);
            }
        }

        protected internal void WriteEntries(int a) {
            try {
                string folder = (a == 1) ? ((Port2)this.connection).GetSentSubfolder() : this.connection.GetReceivedSubfolder();
                string path = FileUtils.CombineRelativePath(folder, this.logName.Value) + ".log";
                // Nothing is copied when no log file was written during the run; otherwise each
                // queued target receives its own copy.
                if (FileUtils.FileExists(path)) {
                    for (int i = 0; i < this.logEntries.CountItems(); i++) {
                        FileUtils.CopyFile(path, this.logEntries.PeekAt(i), true);
                    }
                }
            } catch (Exception) {
                throw new BusException("Exception happens during delete log: " + this.logName.Value);
            }
        }

        /// <summary>
        /// Each line goes through WriteLogFile, so unlike Debug these entries reach the run log
        /// regardless of the debug setting, opening it if needed.
        /// </summary>
        protected internal void LogControlRecord(RemoteSessionClient a) {
            this.WriteLogFile("The Control Record Info:");
            this.WriteLogFile("\tTABNAM: " + a.GetSpan());
            this.WriteLogFile("\tMANDT: " + a.GetProxyPassword());
            this.WriteLogFile("\tDOCNUM: " + a.GetDomain());
            this.WriteLogFile("\tDOCREL: " + a.GetCertificateName());
            this.WriteLogFile("\tSTATUS: " + a.GetFlag());
            this.WriteLogFile("\tDIRECT: " + a.GetDatabaseName());
            this.WriteLogFile("\tOUTMOD: " + a.GetOutputMode());
            this.WriteLogFile("\tEXPRSS: " + a.GetProxyHost());
            this.WriteLogFile("\tTEST: " + a.GetTest());
            this.WriteLogFile("\tIDOCTYP: " + a.GetProxyUser());
            this.WriteLogFile("\tCIMTYP: " + a.GetUserName());
            this.WriteLogFile("\tMESTYP: " + a.GetLabel());
            this.WriteLogFile("\tMESCOD: " + a.GetUrl());
            this.WriteLogFile("\tMESFCT: " + a.GetData());
            this.WriteLogFile("\tSTD: " + a.GetRange());
            this.WriteLogFile("\tSTDVRS: " + a.GetLink());
            this.WriteLogFile("\tSTDMES: " + a.GetLimit());
            this.WriteLogFile("\tSNDPOR: " + a.GetSenderPort());
            this.WriteLogFile("\tSNDPRT: " + a.GetSenderPartnerType());
            this.WriteLogFile("\tSNDPFC: " + a.GetSenderPartnerFunction());
            this.WriteLogFile("\tSNDPRN: " + a.GetSenderPartnerNumber());
            this.WriteLogFile("\tSNDSAD: " + a.GetSenderAddress());
            this.WriteLogFile("\tSNDLAD: " + a.GetSenderLogicalAddress());
            this.WriteLogFile("\tRCVPOR: " + a.GetReceiverPort());
            this.WriteLogFile("\tRCVPRT: " + a.GetReceiverPartnerType());
            this.WriteLogFile("\tRCVPFC: " + a.GetReceiverPartnerFunction());
            this.WriteLogFile("\tRCVPRN: " + a.GetReceiverPartnerNumber());
            this.WriteLogFile("\tRCVSAD: " + a.GetReceiverAddress());
            this.WriteLogFile("\tRCVLAD: " + a.GetReceiverLogicalAddress());
            this.WriteLogFile("\tCREDAT: " + a.GetPassword());
            this.WriteLogFile("\tCRETIM: " + a.GetServerHost());
            this.WriteLogFile("\tREFINT: " + a.GetKey());
            this.WriteLogFile("\tREFGRP: " + a.GetWire());
            this.WriteLogFile("\tREFMES: " + a.GetNote());
            this.WriteLogFile("\tARCKEY: " + a.GetSessionName());
            this.WriteLogFile("\tSERIAL: " + a.GetSerial());
        }

        protected internal void LogFileTransfer(string a, MimeMessage3 d, string f, int n) {
            try {
                // The message id f becomes a subfolder of a, created if needed, and that folder
                // receives the copy of the run log.
                a = FileUtils.CombineRelativePath(a, f);
                FileUtils.EnsureDirectory(a);
                try {
                    Object item = this.context.CreateItem();
                    ((RSBItem)item).SetAttr("portid", ((Port2)this.connection).GetPortId());
                    ((RSBItem)item).SetAttr("messageId", f);
                    ((RSBItem)item).SetAttr("filename", d.GetFileName());
                    ((RSBItem)item).SetAttr("filepath", d.GetSourcePath());
                    ((RSBItem)item).SetAttr("filesize", ("" + d.GetDataLength()));
                    ((RSBItem)item).SetAttr("timestamp", "" + FlexibleDateTime.Create().FormatWith("yyyy-MM-dd'T'HH:mm:ss.fff"));
                    // Status mapping: when sending, 2 is Sent and 3 is Send Error; when receiving,
                    // 2 is Received and 1 is Receive Error; any other code is Unknown.
                    if (this.direction == 1) {
                        ((RSBItem)item).SetAttr("direction", "Send");
                        if (n == 2) {
                            ((RSBItem)item).SetAttr("status", "Sent");
                        } else if (n == 3) {
                            ((RSBItem)item).SetAttr("status", "Send Error");
                        } else {
                            ((RSBItem)item).SetAttr("status", "Unknown");
                        }
                    } else {
                        ((RSBItem)item).SetAttr("direction", "Receive");
                        if (n == 2) {
                            ((RSBItem)item).SetAttr("status", "Received");
                        } else if (n == 1) {
                            ((RSBItem)item).SetAttr("status", "Receive Error");
                        } else {
                            ((RSBItem)item).SetAttr("status", "Unknown");
                        }
                    }
                    // A failure to record the transaction is only logged, so the log copy target
                    // is still queued below.
                    this.context.Call(new SetTransactionLogs(), (RSBItem)item);
                } catch (Exception e) {
                    this.LogMessage("Can't write send log: " + FileUtils.ExceptionMessage(e));
                }
                string logFileName = this.logName.Value;
                // Codes 3 and 1 give an .err name in either direction and other codes give .log;
                // for example, a send with code 3 queues the base name plus .err under the a and f
                // folder.
                if (n == 3 || n == 1) {
                    logFileName += ".err";
                } else {
                    logFileName += ".log";
                }
                this.logEntries.Add(FileUtils.CombineRelativePath(a, logFileName));
            } catch (Exception e3) {
                this.LogMessage("Unable to create a log for file transfer: " + FileUtils.ExceptionMessage(e3));
            }
        }

        internal sealed class StateHolder {
            internal CellStyleWrapper owner;
        }
    }
}
