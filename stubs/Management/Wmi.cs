// Stand-in for Windows Management Instrumentation (System.Management): Mono's System.Management
// throws NotImplementedException for every query. It holds only the members that the SysOps
// operations call and answers "SELECT <properties|*> FROM <class> [WHERE ...]" (comparisons joined
// by AND/OR) for this computer only, from what the machine reports: Win32_Process (the running
// processes), Win32_ComputerSystem (the machine name), Win32_NTLogEvent (the entries of the event
// logs that Mono keeps, see MONO_EVENTLOG_TYPE) and Win32_SoftwareFeature (Windows Installer
// features: none here). Any other class or another computer is refused.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ConnectionOptions
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class ManagementScope
    {
        private readonly string path;

        public ConnectionOptions Options { get; set; }

        public ManagementScope(string path) : this(path, null) { }

        public ManagementScope(string path, ConnectionOptions options)
        {
            this.path = path;
        }

        /// <summary>
        /// Accepts an empty path, "\\.\..." and "\\name\..." where name is this computer.
        /// </summary>
        public void Connect()
        {
            string server = path ?? "";
            if (server.StartsWith(@"\\")) server = server.Substring(2).Split('\\')[0];
            if (server.Length > 0 && server != "." && !server.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                && !server.Equals("localhost", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("WMI stand-in: only this computer can be queried, not " + server + ".");
            }
        }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly ManagementScope scope;
        private readonly ObjectQuery query;

        public ManagementObjectSearcher() { }

        public ManagementObjectSearcher(ObjectQuery query) : this(new ManagementScope(""), query) { }

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.scope = scope;
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            scope.Connect();
            Match m = Regex.Match(query.QueryString, @"^\s*select\s+(.+?)\s+from\s+(\w+)(?:\s+where\s+(.+?))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!m.Success) throw new NotSupportedException("WMI stand-in: only SELECT ... FROM class [WHERE ...] is answered: " + query.QueryString);
            List<string> where = new List<string>();
            foreach (Match t in Regex.Matches(m.Groups[3].Value, @"'[^']*'|[\w.]+|<>|!=|<=|>=|[=<>()]")) where.Add(t.Value);
            string[] selected = m.Groups[1].Value.Trim() == "*" ? null : Regex.Split(m.Groups[1].Value.Trim(), @"\s*,\s*");
            List<ManagementObject> rows = new List<ManagementObject>();
            foreach (Dictionary<string, object> row in ReadClass(m.Groups[2].Value))
            {
                int at = 0;
                if (where.Count > 0 && !Or(where, ref at, row)) continue;
                rows.Add(new ManagementObject(row, selected));
            }
            return new ManagementObjectCollection(rows);
        }

        public void Dispose() { }

        private static IEnumerable<Dictionary<string, object>> ReadClass(string className)
        {
            switch (className.ToLowerInvariant())
            {
                case "win32_computersystem":
                    return new[] { new Dictionary<string, object> { { "Name", Environment.MachineName } } };
                case "win32_softwarefeature":
                    return new Dictionary<string, object>[0];
                case "win32_process":
                    return ReadProcesses();
                case "win32_ntlogevent":
                    return ReadEventLogs();
                default:
                    throw new NotSupportedException("WMI stand-in: class " + className + " is not served.");
            }
        }

        private static IEnumerable<Dictionary<string, object>> ReadProcesses()
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            foreach (Process p in Process.GetProcesses())
            {
                Dictionary<string, object> row = new Dictionary<string, object>();
                try { row["Name"] = p.ProcessName; }
                catch (SystemException) { continue; } // the process ended while the list was read
                row["Description"] = p.ProcessName;
                row["ProcessId"] = (uint)p.Id;
                row["CommandLine"] = Read(() => File.ReadAllText("/proc/" + p.Id + "/cmdline").Replace('\0', ' ').Trim());
                row["CreationDate"] = Read(() => { DateTime t = p.StartTime; TimeSpan o = TimeZone.CurrentTimeZone.GetUtcOffset(t); return t.ToString("yyyyMMddHHmmss.ffffff") + (o < TimeSpan.Zero ? "-" : "+") + ((int)Math.Abs(o.TotalMinutes)).ToString("000"); });
                row["KernelModeTime"] = Read(() => (ulong)p.PrivilegedProcessorTime.Ticks);
                row["UserModeTime"] = Read(() => (ulong)p.UserProcessorTime.Ticks);
                row["WorkingSetSize"] = Read(() => (ulong)p.WorkingSet64);
                rows.Add(row);
            }
            return rows;
        }

        private static IEnumerable<Dictionary<string, object>> ReadEventLogs()
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            foreach (EventLog log in EventLog.GetEventLogs())
            {
                foreach (EventLogEntry e in log.Entries)
                {
                    int type = e.EntryType == EventLogEntryType.Error ? 1 : e.EntryType == EventLogEntryType.Warning ? 2
                        : e.EntryType == EventLogEntryType.Information ? 3 : e.EntryType == EventLogEntryType.SuccessAudit ? 4 : 5;
                    Dictionary<string, object> row = new Dictionary<string, object>();
                    row["Logfile"] = log.Log;
                    row["SourceName"] = e.Source;
                    row["EventCode"] = (ushort)e.InstanceId;
                    row["EventType"] = (byte)type;
                    row["Type"] = new[] { "Error", "Warning", "Information", "Audit Success", "Audit Failure" }[type - 1];
                    row["TimeGenerated"] = e.TimeGenerated.ToString("yyyyMMddHHmmss.ffffff") + "+000";
                    row["Message"] = e.Message;
                    rows.Add(row);
                }
            }
            return rows;
        }

        // where := term (OR term)*; term := factor (AND factor)*; factor := ( where ) | property op 'value'
        private static bool Or(List<string> t, ref int at, Dictionary<string, object> row)
        {
            bool result = And(t, ref at, row);
            while (at < t.Count && t[at].Equals("or", StringComparison.OrdinalIgnoreCase)) { at++; result = And(t, ref at, row) | result; }
            return result;
        }

        private static bool And(List<string> t, ref int at, Dictionary<string, object> row)
        {
            bool result = Factor(t, ref at, row);
            while (at < t.Count && t[at].Equals("and", StringComparison.OrdinalIgnoreCase)) { at++; result = Factor(t, ref at, row) & result; }
            return result;
        }

        private static bool Factor(List<string> t, ref int at, Dictionary<string, object> row)
        {
            if (t[at] == "(")
            {
                at++;
                bool inner = Or(t, ref at, row);
                at++;
                return inner;
            }
            string name = t[at], op = t[at + 1], literal = t[at + 2].Trim('\'');
            at += 3;
            object value = null;
            foreach (KeyValuePair<string, object> pair in row) if (pair.Key.Equals(name, StringComparison.OrdinalIgnoreCase)) value = pair.Value;
            if (value == null) return false;
            double left, right;
            int c = double.TryParse(value.ToString(), out left) && double.TryParse(literal, out right)
                ? left.CompareTo(right) : string.CompareOrdinal(value.ToString(), literal);
            switch (op)
            {
                case "=": return c == 0;
                case "<": return c < 0;
                case ">": return c > 0;
                case "<=": return c <= 0;
                case ">=": return c >= 0;
                default: return c != 0;
            }
        }

        // A process that ended or is not readable leaves the property null, as WMI does.
        private static object Read<T>(Func<T> value)
        {
            try { return value(); } catch (Exception) { return null; }
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> rows;

        internal ManagementObjectCollection(List<ManagementObject> rows)
        {
            this.rows = rows;
        }

        public int Count { get { return rows.Count; } }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(rows.GetEnumerator());
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public void Dispose() { }

        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            private List<ManagementObject>.Enumerator inner;

            internal ManagementObjectEnumerator(List<ManagementObject>.Enumerator inner)
            {
                this.inner = inner;
            }

            public ManagementBaseObject Current { get { return inner.Current; } }
            object IEnumerator.Current { get { return inner.Current; } }
            public bool MoveNext() { return inner.MoveNext(); }
            public void Reset() { throw new NotSupportedException(); }
            public void Dispose() { inner.Dispose(); }
        }
    }

    public class ManagementBaseObject
    {
        private readonly PropertyDataCollection properties = new PropertyDataCollection();

        internal ManagementBaseObject(Dictionary<string, object> row, string[] selected)
        {
            foreach (KeyValuePair<string, object> pair in row)
            {
                if (selected == null || Array.Exists(selected, s => s.Equals(pair.Key, StringComparison.OrdinalIgnoreCase)))
                {
                    properties.Add(new PropertyData(pair.Key, pair.Value));
                }
            }
        }

        public PropertyDataCollection Properties { get { return properties; } }

        public object this[string propertyName] { get { return GetPropertyValue(propertyName); } }

        public object GetPropertyValue(string propertyName)
        {
            PropertyData data = properties[propertyName];
            if (data == null) throw new ArgumentException("Not found: " + propertyName);
            return data.Value;
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(Dictionary<string, object> row, string[] selected) : base(row, selected) { }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }
    }

    public class PropertyDataCollection : IEnumerable
    {
        private readonly List<PropertyData> items = new List<PropertyData>();

        internal void Add(PropertyData data) { items.Add(data); }

        public int Count { get { return items.Count; } }

        public PropertyData this[string propertyName]
        {
            get { return items.Find(p => p.Name.Equals(propertyName, StringComparison.OrdinalIgnoreCase)); }
        }

        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }
}
