/*
 * Turns messages and exceptions into log entries. LogException and LogMessage build a text from
 * the message and from the exception's code, message and details. WriteLogEntry stamps that text
 * with the script, type and time, queues it on the event manager under "log" when a manager is
 * set, and always writes it to Trace. The event manager given at construction is the only state
 * kept.
 */
namespace FormulaEngine {
    using System;
    using System.Diagnostics;
    using MelmeTro;

    internal sealed class ErrorLogger {
        /// <summary>
        /// May be null; entries are then written only to Trace.
        /// </summary>
        private EventManager events = null;
        public static String LogCategory = SolviTiaion.ProviderName;

        internal ErrorLogger(EventManager events) {
            this.events = events;
        }

        public void LogException(string message, System.Exception error) {
            // No script is known here, so an empty script name is passed on.
            this.LogMessage("", message, error);
        }

        public void LogMessage(string script, string message, System.Exception error) {
            string text = "";
            bool cond = message != null;
            if (!cond) {
            }
            else {
                text = text + message + " \n";
            }

            // A WrappedRsbException produces no entry at all, not even for the message text built
            // above.
            cond = !(error is WrappedRsbException);
            if (!cond) {
                // don't log it, we already took care of it
            }
            else {
                // Located exceptions are tested before RSBException, so a type matching both gets
                // the longer code, message and details form.
                cond = !(error is LocatedScriptException);
                if (!cond) {
                    LocatedScriptException located = (LocatedScriptException) error;
                    text = text + located.GetCode() + ": " + located.GetMessage() + " \n" + located.GetDetails();
                }
                else {
                    cond = !(error is RSBException);
                    if (!cond) {
                        RSBException rsbError  = (RSBException) error;
                        text = text + rsbError.GetCode() + ": " + rsbError.GetMessage();
                    }
                    else {
                        text = text + CodedException.GetExceptionMessage(error);
                    }
                }
                this.WriteLogEntry(script, "error", text);
            }
        }

        public void WriteLogEntry(string script, string type, string message) {
            bool cond;

            // Null or empty text writes nothing, neither to the event queue nor to Trace.
            cond = ((message != null) && (message.Length > 0));
            if (cond) {
                // Only a script name that exists as a file is rewritten into an app-relative "~/"
                // path; other names are logged as given. Example: a file that RemoveAppPath turns
                // into "scripts\a.rsb" becomes "scripts/a.rsb", then "~/scripts/a.rsb", while
                // "/a.rsb" becomes "~/a.rsb".
                cond = (new FileEntry2(script)).ExistsOnDisk(); // it's a file name
                if (cond) {
                    script = RequestHelpers.RemoveAppPath(script);
                    script = script.Replace("\\", "/");

                    cond = script.StartsWith("/");
                    if (cond) {
                        script = "~" + script;
                    }

                    cond = script.StartsWith("~");
                    if (!cond) {
                        script = "~/" + script;
                    }
                }

                AttributeItem entry = new AttributeItem();
                entry.ReplaceAttr("script", script);
                entry.ReplaceAttr("type", type);
                entry.ReplaceAttr("message", message);
                entry.ReplaceAttr("timestamp", ErrorLogger.GetTimestamp());

                cond = this.events != null;
                if (cond) {
                    this.events.QueueScript("log", entry, null);
                }

                Trace.WriteLine(message, type);
            }
        }

        public static string GetTimestamp() {
            FlexibleDateTime now = new FlexibleDateTime();
            String text = now.Format("yyyy-MM-dd'T'HH:mm:ss.fff zzzz");
		    return text;
        }
    
}

	}
