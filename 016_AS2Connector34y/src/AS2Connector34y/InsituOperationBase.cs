/*
 * Base class for operations invoked through an RSBContext. ExecuteWithContext copies the id,
 * configdir and insitudir inputs into fields, runs the subclass's Run, and pushes the context item
 * even if Run throws. Two logs are kept: LogMessage writes numbered "log" outputs to the context
 * at once, while AppendLog and LogError accumulate text in a string that FlushInsituLog writes to
 * an insitulog file under InsituDir. The path helpers and the flush depend on InsituDir, so
 * LoadInputs must run before them.
 */
using System;
using System.Diagnostics;
using System.Web;
using MelmeTro;

namespace AS2Connector34y {
    public abstract class InsituOperationBase {
        #region Protected Members

        protected internal RSBContext Context;

        protected internal string InputId;
        protected internal string ConfigDir;
        protected internal string InsituDir;

        #endregion

        #region Private Variables

        private string m_opname;

        /// <summary>
        /// Index for the next "log" output item, starting at 0 and advanced by each LogMessage
        /// call.
        /// </summary>
        private int m_logcount;
        private string m_log;

        #endregion

        protected internal InsituOperationBase(string operationName) {

            // init
            m_logcount = 0;
            m_log = "";
            this.m_opname = operationName;
        }

        public abstract void Run();


        /// <summary>
        /// The same input description is returned for every subclass; it declares the three inputs
        /// that LoadInputs reads.
        /// </summary>
        protected internal string GetDescription() {
            string infoStr = "<rsb:info desc='Sends a file to a partner'>" +
                                    "<ns prefix='as2' name='http://www.melmetro.com/ns?As2Ops/v2/'/>" +
                                    "<input name='id' desc='' />" +
                                    "<input name='configdir' desc='' />" +
                                    "<input name='insitudir' desc='' />" +
                                "</rsb:info>";
            return infoStr;
        }


        /// <summary>
        /// Executes the operation
        /// </summary>
        /// <param name="context"></param>
        protected internal void ExecuteWithContext(RSBContext context) {
            try {

                this.LoadInputs(context);

                this.Run();

            } finally {
                // Runs whether Run succeeds or throws; an exception from Run still propagates to
                // the caller after the push.
                context.PushItem();
            }
        }

        protected internal void LoadInputs(RSBContext context) {

            this.Context = context;

            this.InputId = context.GetInput("id");
            this.ConfigDir = context.GetInput("configdir");
            this.InsituDir = context.GetInput("insitudir");

        }


        #region Log/Error Procs

        /// <summary>
        /// Writes a log item to the operation's output
        /// </summary>
        /// <param name="sMessage"></param>
        protected internal void LogMessage(string sMessage) {
            // Post-increment uses the current index and then advances it, so the first message is
            // item 0 and the second is item 1.
            Context.SetOutput("log", sMessage, m_logcount++);
        }




        /// <summary>
        /// Saves an Error
        /// </summary>
        /// <param name="ex"></param>
        protected internal void LogError(Exception ex) {
            // Unlike AppendLog, no operation name or timestamp is added, and the stack trace comes
            // before the message.
            this.m_log += "ERROR:\r\n***BEGIN ERROR***\r\n" + ex.StackTrace + ex.Message + "\r\n***END ERROR***\r\n";
        }

        /// <summary>
        /// Saves a log item in a string
        /// </summary>
        /// <param name="sMessage"></param>
        public void AppendLog(string sMessage) {
            // Each entry has the form "[name] [timestamp] message" followed by CRLF, where name is
            // the string passed to the constructor.
            this.m_log += "[" + m_opname + "] [" + FileHelper.getTimestamp(FileHelper.now()) + "] " + sMessage + "\r\n";
        }

        /// <summary>
        /// Saves the complete log file (m_log) to a log file of the insitu storage
        /// </summary>
        public void FlushInsituLog() {
            string fileout = FileHelper.combinePath(this.InsituDir, "insitulog");
            // The whole accumulated string is written; m_log is not cleared afterwards.
            As2Helper.WriteAsciiFile(this.Context, fileout, this.m_log, true);
        }

        public string GetRequest() {
            // Each of these helpers returns a fixed file name joined onto InsituDir, so they
            // return usable paths only after LoadInputs has run.
            return FileHelper.combinePath(this.InsituDir, "req");
        }

        public string GetOld() {
            return FileHelper.combinePath(this.InsituDir, "old");
        }

        public string GetOutput() {
            return FileHelper.combinePath(this.InsituDir, "out");
        }

        public string GetPayload() {
            return FileHelper.combinePath(this.InsituDir, "payload");
        }

        #endregion

        internal sealed class HandlerHolder {
            internal XmlParser Handler;

            internal HandlerHolder() {
            }
        }

    }
}
