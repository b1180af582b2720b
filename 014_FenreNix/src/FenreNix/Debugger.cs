using System;
using System.Diagnostics;

namespace FenreNix
{
	public static class Debugger
    {
        /// <summary>        
        /// Sets the TraceMode to the mode specified.
        /// </summary>
        public static void SetMode(TraceLevel level) {
            m_switch.Level = level;
        }

		#region TRACE

		/// <summary>
		/// Writes a trace message to the trace listeners in the Listeners 
		/// collection if informational tracing is enabled.
        /// </summary>
        public static void TR(string message) {
            System.Diagnostics.Trace.WriteLineIf(
                m_switch.TraceInfo, GetHeader() + message);
        }

		public static void TR(string message, object exception) {
			System.Diagnostics.Trace.WriteLineIf(
				m_switch.TraceInfo,
				GetHeader() + string.Concat(message, exception));
		}

		public static void TR(string message, params object[] args) {
			System.Diagnostics.Trace.WriteLineIf(m_switch.TraceInfo, GetHeader() + String.Format(message, args));
		}

        /// <summary>
        /// Writes a message to the trace listeners in the Listeners
        /// collection if verbose tracing is enabled.
        /// </summary>
        public static void W(string message) {
            System.Diagnostics.Trace.WriteLineIf(
				m_switch.TraceVerbose, GetHeader() + message);
        }

		public static void W(string message, object exception) {
			System.Diagnostics.Trace.WriteLineIf(
				m_switch.TraceVerbose,
				GetHeader() + string.Concat(message, exception));
		}

		public static void W(string message, params object[] args) {
			System.Diagnostics.Trace.WriteLineIf(m_switch.TraceVerbose, GetHeader() + String.Format(message, args));
		}		

		public static void D(string message) {
			System.Diagnostics.Trace.WriteLineIf(
				m_switch.TraceError || m_switch.TraceWarning, GetHeader() + message);
		}

		public static void D(string message, params object[] args) {
			System.Diagnostics.Trace.WriteLineIf(m_switch.TraceError || m_switch.TraceWarning,
				GetHeader() + String.Format(message, args));
		}

        /// <summary>
        /// Writes an error message to the trace listeners in the Listeners
        /// collection if error or warning tracing is enabled. The exception
        /// details are written in full when verbose tracing is enabled.
        /// </summary>
        public static void E(string message, Exception exception) {
			string m = exception == null ? null : (m_switch.TraceVerbose ? exception.ToString() : exception.Message);

			if (exception != null) {
				System.Diagnostics.Trace.WriteLineIf(
					m_switch.TraceError || m_switch.TraceWarning, GetHeader() + 
					string.Concat(message, "\r\nException details: ", m));
			}
			else {
				System.Diagnostics.Trace.WriteLineIf(m_switch.TraceError || m_switch.TraceWarning, GetHeader() +
					string.Format("{0}", message));
			}
        }

		private static string GetHeader() {
			DateTime d = DateTime.Now;
			string prefix = (d.ToShortDateString() + " " + d.ToLongTimeString() + ": ");

			return prefix;
		}
    
		// Set the default switch
		static TraceSwitch m_switch = 
			new TraceSwitch("RSBTrace", "MelmeTro Integration Server Trace Switch");

		#endregion
	}
}
