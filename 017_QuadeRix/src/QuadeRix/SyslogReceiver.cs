/*
 * Sends and receives BSD-style syslog messages, defaulting to port 514 in both directions and to
 * the broadcast address. Send builds one packet from a priority, timestamp, host and message and
 * sends it under the shared lock. OnDataReceived decodes incoming text, reads the groups of
 * SyslogPattern, splits the priority into facility and severity, and passes everything to
 * Dispatch. Dispatch names the codes and raises the event on the handler given to the constructor.
 * UseHostname and UseLocalTime, set through ApplyConfigProperty, change only what Send writes.
 */
using System;

namespace QuadeRix
{
    /// <summary>
    /// A Syslog Server that clients can send messages to.
    /// </summary>
    internal sealed class SyslogReceiver : RssSession
    {


        #region Variables
        /// <summary>
        /// Groups: 1 is a priority of up to three digits, 2 the whole timestamp, 3 the day, 4 an
        /// optional four-digit year, 5 optional extra digits after the seconds, 6 the host and 7
        /// the rest of the message.
        /// </summary>
        private const string SyslogPattern = "<(\\d{1,3})>((?:Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec) ([ \\d]?\\d)( \\d{4})? \\d{2}:\\d{2}:\\d{2}(:\\d{2,3})?) ([^ ]+) (.*)";

        private static ListingPatternParser facilityParser;
        /// <summary>
        /// Indexed by facility code, with 24 names for codes 0 to 23; Dispatch reports higher codes
        /// as unknown.
        /// </summary>
        private static string[] facilityTypes = {"Kernel", "User-level", "Mail System", "System Daemons",
        "Security/authorization", "Internal", "Line Printer Subsystem",
        "Network News Subsystem", "UUCP Subsystem", "Clock Daemon",
        "Security/Authorization", "FTP", "NTP Subsystem", "Log Audit",
        "Log Alert", "Clock Daemon", "Local Use 0", "Local Use 1",
        "Local Use 2", "Local Use 3", "Local Use 4", "Local Use 5",
        "Local Use 6", "Local Use 7"};

        /// <summary>
        /// Indexed by severity code, 0 to 7.
        /// </summary>
        private static string[] severityTypes = {"Emergency: System Is Unusable",
        "Alert: Action Must Be Taken Immediately", "Critical Condition",
        "Error Condition", "Warning Condition",
        "Notice: Normal But Significant Condition", "Informational Message",
         "Debug-level Messages"};

        private bool useHostname = true;
        private bool useLocalTime = false;
        private IChunkHeader eventHandler = null;
        #endregion


        #region Constructors
        static SyslogReceiver()
        {
            facilityParser = new ListingPatternParser(SyslogPattern, 5);
        }

        /// <summary>
        /// The first argument also serves as the event handler when it implements IChunkHeader;
        /// otherwise no events are raised. A ConnectionException from applying the defaults is
        /// swallowed, so construction still succeeds.
        /// </summary>
        public SyslogReceiver(object err, object sp) : base(err, sp)
        {
            if (err is IChunkHeader)
            {
                eventHandler = (IChunkHeader)err;
            }

            try
            {
                SetTimeout(0);
                SetLocalPort(514);
                SetRemotePort(514);
                SetRemoteHost("255.255.255.255");
            }
            catch (ConnectionException)
            {
            }
        }
        #endregion


        #region Server procedures- Thread Safe

        /// <summary>
        /// A value request returns the current flag as text, such as "True"; setting a value
        /// returns an empty string; any other name goes to the base class.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet dc)
        {
            if (dc.Is("UseHostname"))
            {
                if (dc.IsValueRequest())
                {
                    return "" + useHostname;
                }
                useHostname = dc.AsBool();
            }
            else if (dc.Is("UseLocalTime"))
            {
                if (dc.IsValueRequest())
                {
                    return "" + useLocalTime;
                }
                useLocalTime = dc.AsBool();
            }
            else
            {
                return base.ApplyConfigProperty(dc);
            }
            return "";
        }


        public void Send(int facility, int severity, string message)
        {
            // Priority is facility times 8 plus severity, keeping five bits of facility and three
            // of severity. Facility 4 with severity 2 gives 34, and facility 33 wraps to 1.
            byte priority = (byte)(facility << 3 & 248 | severity & 7);
            DateTimeHelper now = new DateTimeHelper();
            string format = "";

            // Days below 10 get two spaces before a single digit, so the day field is always two
            // characters wide, as in "Mar  5 09:01:02".
            if (now.GetDay() < 10)
            {
                format = "MMM  d HH:mm:ss";
            }
            else
            {
                format = "MMM dd HH:mm:ss";
            }

            string timestamp = "";
            if (useLocalTime)
            {
                timestamp = now.Format(format);
            }
            else
            {
                timestamp = now.FormatTimestamp(format);
            }

            string hostname = "";
            try
            {
                if (useHostname)
                {
                    hostname = NetworkHelper.ReadStatusText();
                }
                else
                {
                    hostname = NetworkHelper.GetDefaultAddressText();
                }
            }
            catch (Exception)
            {
                // If the host lookup fails, the name stays empty, which leaves two spaces between
                // the timestamp and the message.
                hostname = "";
            }

            string packet = "<" + priority + ">" + timestamp + " " + hostname + " " + message;

            // The lock keeps the GetSigningCertificate2 check, the BoolToString call and the send
            // together across threads.
            lock (syncObject)
            {
                if (!GetSigningCertificate2())
                {
                    this.BoolToString(true);
                }
                SendPayload(EncodingHelper.EncodeWithCharset(packet, timeoutWaiter.GetCharset()));
            }
        }


        public override void OnDataReceived(byte[] data, string remIP, int remPort)
        {
            // The text is decoded with the charset from timeoutWaiter.GetValue() before it is
            // handed to facilityParser.
            MatchEnumerator message = facilityParser.b(EncodingHelper.DecodeWithCharset(data, timeoutWaiter.GetValue()));
            if (message.IsFinished())
            {
                int Priority = int.Parse(message.GetGroupValue(1));
                // The priority splits back into facility and severity: 34 gives facility 4 and
                // severity 2, and masking with 31 keeps facility within 0 to 31.
                int Facility = (Priority >> 3) & 31;
                int Severity = Priority & 7;
                string Time = message.GetGroupValue(2);
                // The timestamp counts as local only when a day is present and neither a year nor
                // extra digits after the seconds were given.
                bool UseLocalTimestamp = message.GetGroupValue(3).Length > 0 && message.IsGroupEmpty(4) && message.IsGroupEmpty(5);
                string Hostname = message.GetGroupValue(6);
                string Text = message.GetGroupValue(7);
                Dispatch(Facility, Severity, Time, Hostname, Text, UseLocalTimestamp, data, remIP, remPort);
            }
            else
            {
                // Unmatched input is still reported, with the raw bytes, zero codes and empty
                // fields. Because 0 indexes both tables, the handler sees the Kernel and Emergency
                // names.
                Dispatch(0, 0, "", "", "", false, data, remIP, remPort);
            }
        }


        /// <summary>
        /// Does nothing without a handler. Codes outside the tables map to "&lt;unknown
        /// facility&gt;" or "&lt;unknown severity&gt;" instead of throwing.
        /// </summary>
        public void Dispatch(int facility, int severity, string timestamp, string hostname, string message, bool isLocal, byte[] data, string remoteIp, int remPort)
        {
            if (eventHandler != null)
            {
                string fString = "<unknown facility>";
                if (facility > -1 && facility < facilityTypes.Length)
                {
                    fString = facilityTypes[facility];
                }
                string sString = "<unknown severity>";
                if (severity > -1 && severity < severityTypes.Length)
                {
                    sString = severityTypes[severity];
                }
                eventHandler.RaiseDatagram(facility, fString, severity, sString, timestamp, hostname, message, isLocal, data, remoteIp, remPort);
            }
        }

        #endregion
    }
}
