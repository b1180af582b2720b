using System;
using System.Timers;
using System.Collections;
using System.Management;

namespace MelmeTro.SysOps
{
    /// <summary>
    /// Lists processes running on the target servers
    /// </summary>
    public class Processes : SystemOperation, RSBOperation
    {
        public string Info()
        {
            string desc =
                @"
        <rsb:info desc='Lists the processes on the specified computer(s).'><ns prefix=sys name=http://www.vendor.example/ns?SysOps/v1/><input name=computer desc='Servers to query. Leave empty for this computer, otherwise separate names with spaces.  Use double-quotes for names with embedded spaces. Enter * for all servers.' default=''/>
                                         <output name=computer desc='The name of the computer from which this data was extracted.'/>
        <output name=desc desc='Process description'/>
        <output name=pid desc='Process ID'/>
        <output name=cmd desc='Command line call'/>
        <output name=start desc='Process start time'/>
        <output name=syscpu desc='Total kernel CPU usage (seconds)'/>
        <output name=usrcpu desc='Total user CPU usage (seconds)'/>
        <output name=ram desc='Physical memory used'/>
        </rsb:info>";
            return (desc);
        }

        public void Exec(RSBContext ctx)
        {
            // When license data is supplied, only the signature is produced and no processes are
            // listed.
            if(ctx.GetInput("license:data") != null)
            {
                ctx.SetOutput("license:signature", SysOpsi.ByteTables.p(ctx.GetInput("license:data")));

                return;
            }

            // Get parameters
            string serversrequest = SysOpsi.ValueReader.q<string>(ctx.GetInput("computer"), 'B', 61);

            string vdesc = "";
            string vpid = "";
            string vcmd = "";
            string vstart = "";
            string vkcpu = "";
            string vucpu = "";
            string vram = "";

            ArrayList servers;

            // Get the local host name
            string whoami = GetWhoAmI();

            // A request naming this computer is handled the same as an empty request.
            if(SysOpsi.ValueReader.q<string>(serversrequest, '\u034F', 975) == SysOpsi.ValueReader.q<string>(whoami, '\u01F3', 371)) serversrequest = "";

            servers = GetServerList(serversrequest, whoami);

            foreach(string srv in servers)
            {
                string servername = srv;

                // An empty entry means the local machine, which WMI addresses as ".".
                if(servername.Length < 1) servername = "."; // WMI default = localhost

                ManagementScope scope; // Open scope
                ManagementObjectSearcher searcher;
                ManagementObjectCollection processes;

                try
                {
                    // Each server is queried in its root\cimv2 namespace, where Win32_Process
                    // lives.
                    scope = new ManagementScope(@"\\" + servername + @"\root\cimv2");
                    scope.Connect();
                
                    ObjectQuery query = new ObjectQuery("Select * from Win32_Process");
                    searcher = new ManagementObjectSearcher(scope, query);
                    processes = searcher.Get();
                }
                catch(Exception)
                {
                    // A server that cannot be connected to or queried is skipped silently, and the
                    // remaining servers are still processed.
                    continue;
                }

                if(processes != null)
                {
                    foreach(ManagementObject mgmtObj in processes)
                    {
                        // Processes with no Description are left out of the output entirely.
                        if(null == mgmtObj["Description"]) continue;

                        vdesc = mgmtObj["Description"].ToString();
                        // Reset every field per process so that a missing property does not carry
                        // over the previous process's value.
                        vpid = "";
                        vcmd = "";
                        vstart = "";
                        vkcpu = "";
                        vucpu = "";
                        vram = "";

                        if(null != mgmtObj["ProcessId"])
                        {
                            vpid = mgmtObj["ProcessId"].ToString();
                        }

                        if(null != mgmtObj["CommandLine"])
                        {
                            vcmd = mgmtObj["CommandLine"].ToString();
                        }

                        if(null != mgmtObj["CreationDate"])
                        {
                            vstart = mgmtObj["CreationDate"].ToString();
                        }

                        if(null != mgmtObj["KernelModeTime"])
                        {
                            vkcpu = mgmtObj["KernelModeTime"].ToString();
                        }

                        if(null != mgmtObj["UserModeTime"])
                        {
                            vucpu = mgmtObj["UserModeTime"].ToString();
                        }

                        if(null != mgmtObj["WorkingSetSize"])
                        {
                            vram = mgmtObj["WorkingSetSize"].ToString();
                        }

                        // KernelModeTime and UserModeTime are in 100-nanosecond units, so the last
                        // seven digits are the fraction of a second. Padding with seven zeros
                        // keeps the Substring calls below in range even for short or empty values.
                        vkcpu = "0000000" + vkcpu;
                        vucpu = "0000000" + vucpu;

                        // Splits off the whole seconds and keeps three fractional digits
                        // (milliseconds). For example, "12345678" is padded to "000000012345678"
                        // and becomes "00000001.234"; after zero stripping it reads "1.234".
                        vkcpu = vkcpu.Substring(0, vkcpu.Length - 7) + "." + vkcpu.Substring(vkcpu.Length - 7, 3);
                        vucpu = vucpu.Substring(0, vucpu.Length - 7) + "." + vucpu.Substring(vucpu.Length - 7, 3);

                        // This loop always ends because the "." is never a zero. A zero or missing
                        // time becomes ".000", with no digit before the point.
                        while(vkcpu.Substring(0, 1) == "0") // remove leading zeros
                        {
                            vkcpu = WriteEventLog.SubstringFrom<string>(vkcpu, 1, '\u037A', 792);
                        }

                        while(vucpu.Substring(0, 1) == "0") // remove leading zeros
                        {
                            vucpu = vucpu.Substring(1);
                        }

                        // servername may have been replaced with "." above, so it is taken again
                        // from the list entry for output.
                        servername = srv.ToString();

                        // The local host is reported by its own name rather than as "." or empty.
                        if(servername.Length < 1) servername = whoami; // last tweak before output.

                        // The process ID doubles as the item guid.
                        ctx.SetOutput("rss:guid", vpid);
                        ctx.SetOutput("computer", servername);
                        ctx.SetOutput("desc", vdesc);
                        ctx.SetOutput("pid", vpid);
                        ctx.SetOutput("cmd", vcmd);
                        ctx.SetOutput("start", vstart);
                        ctx.SetOutput("syscpu", vkcpu);
                        ctx.SetOutput("usrcpu", vucpu);
                        ctx.SetOutput("ram", vram);
                        ctx.PushItem(vdesc, "process " + vdesc + " is pid " + vpid);
                    } // end foreach process
                } // end if processes != null

                // The searcher is disposed only after its results have been enumerated.
                searcher.Dispose();
            }
        }

        internal static int MeasureText<T0>(T0 text, char key, int seed) where T0 : class
        {
            return (text as string).Length;
        }

        internal static string ConvertToText<T0>(T0 value, char key, short seed)
        {
            return value.ToString();
        }

        internal static OperatingSystem GetOperatingSystem(int key, int seed)
        {
            return Environment.OSVersion;
        }

        internal static ManagementObjectCollection RunSearch<T0>(T0 searcher, short key, int seed) where T0 : ManagementObjectSearcher
        {
            return searcher.Get();
        }

        internal static void SetTimerEnabled<T0>(T0 timer, bool enabled, int key, int seed) where T0 : System.Timers.Timer
        {
            timer.Enabled = enabled;
        }

        internal static PropertyDataCollection GetPropertyData<T0>(T0 source, char key, short seed) where T0 : ManagementBaseObject
        {
            return source.Properties;
        }
    }


    /// <summary>
    /// Writes messages to the event log on the target servers
    /// </summary>
    public class WriteEventLog : SystemOperation, RSBOperation
    {
        public string Info()
        {
            string desc =
                @"<rsb:info desc='Writes messages to the event log on the specified computer(s)'><ns prefix=sys name=http://www.vendor.example/ns?SysOps/v1/><input name=computer desc='Servers to query. Leave empty for this computer, otherwise separate names with spaces.  Use double-quotes for names with embedded spaces. Enter * for all servers.' default=''/>
                                         <output name=computer desc='The name of the computer from which this data was extracted.'/>
        <input name=log desc='Indicate which log to write: sys(System), sec(Security), app(Application), separated by spaces.' values='APPLICATION,SYSTEM,SECURITY' default='APPLICATION'/>
        <input name=src desc='The source of the message to write.'/>
        <input name=sev desc='The severity level of the message: i(nfo), e(rror), w(arning), s(uccess audit), or f(ailure audit)' default='i'/>
        <input name=id desc='The message's associated EventID'/>
        <input name=msg desc='The text of the message'/>
        </rsb:info>";
            return (desc);
        }

        public void Exec(RSBContext ctx)
        {
            string req_log = SysOpsi.ValueReader.q<string>(ctx.GetInput("log"), '\u0348', 968);
            string severity = SysOpsi.ValueReader.q<string>(SysOpsi.ValueReader.q<string>(ctx.GetInput("sev"), '\u0092', 237), '\u0298', 536);
            string src = SysOpsi.ValueReader.q<string>(ctx.GetInput("src"), '\u0148', 311);
            string msg = SysOpsi.ValueReader.q<string>(ctx.GetInput("msg"), '\u00EA', 149);
            string evid = ctx.GetInput("id");
            string log = "";

            // Only these three exact values select a log. Anything else leaves log empty and is
            // rejected below.
            switch (SysOpsi.ValueReader.q<string>(req_log, '\u00C5', 68))
            {
                case "APPLICATION":
                    log = "Application";
                    break;
                case "SECURITY":
                    log = "Security";
                    break;
                case "SYSTEM":
                    log = "System";
                    break;
            }

            // Nothing is written unless a log was selected.
            if (log.Length < 1) throw new RSBException("evt01", "No valid log file request found.");

            System.Diagnostics.EventLog EvLog = new System.Diagnostics.EventLog();

            SystemOperation.WriteEventLogEntry<System.Diagnostics.EventLog, string>(EvLog, src, 485, 490);

            SystemOperation.WriteEventLogEntry<System.Diagnostics.EventLog, string>(EvLog, log, 878, 894);

            // With no severity, the message goes through the plain path and any id input is
            // ignored.
            if (null == severity || severity.Length == 0)
            {
                SystemOperation.WriteEventLogEntry<System.Diagnostics.EventLog, string>(EvLog, msg, 190, 175);
            }
            else
            {
                // Severity values other than I, E, W, S or F keep this Information default.
                System.Diagnostics.EventLogEntryType type = System.Diagnostics.EventLogEntryType.Information;

                switch (SysOpsi.ValueReader.q<string>(severity, '\u0008', 137))
                {
                    case "I":
                        type = System.Diagnostics.EventLogEntryType.Information;
                        break;
                    case "E":
                        type = System.Diagnostics.EventLogEntryType.Error;
                        break;
                    case "W":
                        type = System.Diagnostics.EventLogEntryType.Warning;
                        break;
                    case "S":
                        type = System.Diagnostics.EventLogEntryType.SuccessAudit;
                        break;
                    case "F":
                        type = System.Diagnostics.EventLogEntryType.FailureAudit;
                        break;
                }

                // An empty id writes the entry without an EventID.
                if (null == evid || evid.Length == 0)
                {
                    EvLog.WriteEntry(msg, type); // string message, entry type
                }
                else
                {
                    // int.Parse throws when the id is not an integer or does not fit in an int, so
                    // no entry is written.
                    EvLog.WriteEntry(msg, type, int.Parse(evid)); // string message, entry type, int eventID
                }
            } // End non-default message, severity, id section.
        } // End Exec

        internal static IEnumerator GetArrayEnumerator<T0>(T0 list, int key, int seed) where T0 : ArrayList
        {
            return list.GetEnumerator();
        }

        internal static Microsoft.Win32.RegistryKey OpenRegistryKey<T0>(Microsoft.Win32.RegistryHive hive, T0 machineName, char key, char seed) where T0 : class
        {
            return Microsoft.Win32.RegistryKey.OpenRemoteBaseKey(hive, machineName as string);
        }

        internal static void ConnectScope<T0>(T0 scope, char key, short seed) where T0 : ManagementScope
        {
            scope.Connect();
        }

        /// <summary>
        /// Throws when startIndex is greater than the string length. The Processes loop only calls
        /// it on strings of at least one character, with startIndex 1.
        /// </summary>
        internal static string SubstringFrom<T0>(T0 text, int startIndex, char key, short seed) where T0 : class
        {
            return (text as string).Substring(startIndex);
        }

        internal static int CountObjects<T0>(T0 collection, int key, int seed) where T0 : ManagementObjectCollection
        {
            return collection.Count;
        }

        internal static DateTime AddDaysTo(ref DateTime date, double days, short key, int seed)
        {
            return date.AddDays(days);
        }
    } // End Class WriteEventLog

} // End Namespace MelmeTro.SysOps
