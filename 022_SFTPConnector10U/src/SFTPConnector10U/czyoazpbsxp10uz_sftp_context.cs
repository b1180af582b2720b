/*
 * Holds one named schedule's settings (last run, run interval, script and script inputs) and
 * converts them between a config read through XPathResolver and XML text, plus helpers that build
 * and create lock files. Load walks the config tree and feeds each known child through the
 * matching setter, and ToXml writes the same fields back out as nested elements. The isDirty flag
 * ties the two together: every setter raises it, Load clears it once loading ends, and ToXml
 * returns ConfigPath untouched while nothing has changed. LockFileHelper works on its own,
 * creating a ".lock" file per name in a directory and touching it on release.
 */
using System;
using MelmeTro;

namespace SFTPConnector10U
{
    public class ScheduleConfig
    {
        /// <summary>
        /// Raised by LoadDocument, SetName, SetRunInterval, SetScript and AddScriptInput, cleared
        /// only at the end of Load, and read by ToXml to decide whether to rebuild the XML.
        /// </summary>
        private bool isDirty = false;
        public string Name = "";
        public string Script = "";
        public string ConfigPath = "";
        public DateHelper Document = DateHelper.l();
        public long RunInterval = 0L;
        public PropertyTable ScriptInputs = new PropertyTable();

        public ScheduleConfig()
        {
        }

        /// <summary>
        /// Child positions are 1-based: with three children the loop visits "/[1]/[1]/" to
        /// "/[1]/[3]/", and children whose names match none of the four branches are skipped.
        /// </summary>
        public void Load(MelmeTro.RSBContext context, string config)
        {
            ConfigPath = config;
            XPathResolver resolver = new XPathResolver(context, config);
            resolver.SetPath("/");
            SetName(resolver.GetRoot() as string);
            int count = resolver.GetCount();
            int index = 1;
            while (index <= count)
            {
                resolver.SetPath("/[1]/[" + index + "]/");
                if (CodeLengthEncoder.AreStringsEqual<string, string>(resolver.GetRoot(), "LastRun", 'Ƌ', 447))
                {
                    LoadDocument(resolver.GetPathValue());
                }
                else if (CodeLengthEncoder.AreStringsEqual<string, string>(resolver.GetRoot(), "RunInterval", '͊', 894))
                {
                    SetRunInterval(resolver.GetPathValue());
                }
                else if (CodeLengthEncoder.AreStringsEqual<string, string>(resolver.GetRoot(), "Script", 'ˣ', 727))
                {
                    SetScript(resolver.GetPathValue());
                }
                else if (CodeLengthEncoder.AreStringsEqual<string, string>(resolver.GetRoot(), "ScriptInputs", 'ȡ', 533))
                {
                    // GetCount runs while the path still points at the ScriptInputs element, so it
                    // counts that element's children; the inner path then goes one level deeper,
                    // e.g. child 3, input 2 gives "/[1]/[3]/[2]/".
                    int inputCount = resolver.GetCount();
                    int inputIndex = 1;
                    while (inputIndex <= inputCount)
                    {
                        resolver.SetPath("/[1]/[" + index + "]/[" + inputIndex + "]/");
                        AddScriptInput(resolver.GetRoot(), resolver.GetPathValue());
                        inputIndex++;
                    }
                }
                index++;
            }
            // Cleared last because the setters used above all raise the flag, so a freshly loaded
            // config counts as unchanged.
            isDirty = false;
        }

        public string GetLastRun()
        {
            return Document.t("s") as string;
        }

        /// <summary>
        /// A parse failure is rethrown as SftpConnectorException; the throw skips the flag update,
        /// so Document and isDirty stay as they were.
        /// </summary>
        public void LoadDocument(string lastRun)
        {
            try
            {
                Document = DateHelper.P(lastRun);
            }
            catch (Exception ex)
            {
                throw new SftpConnectorException(ex);
            }
            isDirty = true;
        }

        public string GetName()
        {
            return Name;
        }

        public void SetName(string name)
        {
            Name = name;
            isDirty = true;
        }

        public string GetRunInterval()
        {
            return StringHelper.Qd(RunInterval) as string;
        }

        public void SetRunInterval(string interval)
        {
            RunInterval = StringHelper.Ql(interval);
            isDirty = true;
        }

        public string GetScript()
        {
            return this.Script;
        }

        public void SetScript(string script)
        {
            this.Script = script;
            isDirty = true;
        }

        public PropertyTable GetScriptInputs()
        {
            return ScriptInputs;
        }

        public void AddScriptInput(string param, string paramval)
        {
            if (!StringHelper.Z(param))
            {
                // The stored key is param as returned by ReadEnvironmentVariable, not param
                // itself; the flag is raised only when this branch runs.
                ScriptInputs.ReplaceValue((object)SetOfAttributeEntries.ReadEnvironmentVariable<string>(param, 815, 859), (object)paramval);
                isDirty = true;
            }
        }

        /// <summary>
        /// Returns ConfigPath itself when it is non-empty and isDirty is false; otherwise builds
        /// XML from the current fields, returning "" when StringHelper.Z(name) holds. With indent
        /// "" and name "Daily" the output opens with "&lt;Daily&gt;" and each field is indented two
        /// spaces.
        /// </summary>
        public string ToXml(string indent)
        {
            if (!(ConfigPath == null || ConfigPath.Length <= 0 || isDirty))
            {
                return ConfigPath;
            }
            string name = GetName();
            if (StringHelper.Z(name))
            {
                return "";
            }
            if (indent == null)
            {
                indent = "";
            }
            TextBuilder builder = new TextBuilder();
            builder.AppendString(indent).AppendString("<").AppendString(name).AppendString(">").AppendString(StringHelper.N);
            builder.AppendString(indent).AppendString("  ").AppendString(XmlElement("LastRun", GetLastRun()));
            builder.AppendString(indent).AppendString("  ").AppendString(XmlElement("RunInterval", GetRunInterval()));
            builder.AppendString(indent).AppendString("  ").AppendString(XmlElement("Script", GetScript()));
            // The ScriptInputs block is written only when Script is non-empty and the table has at
            // least one entry, so inputs kept alongside an empty script are left out of the
            // output.
            if (!(this.Script == null || this.Script.Length <= 0 || !(ScriptInputs.GetSize() > 0)))
            {
                builder.AppendString(indent).AppendString("  ").AppendString("<").AppendString("ScriptInputs").AppendString(">").AppendString(StringHelper.N);
                ItemEnumerator keys = (ItemEnumerator)ScriptInputs.GetKeyEnumerator();
                while (keys.HasNext())
                {
                    // Each key becomes an element name, nested four spaces past indent.
                    string key = ObjectStack.ConvertToStringOrNull<object>(keys.NextItem(), 932, 'Κ') as string;
                    string value = ObjectStack.ConvertToStringOrNull<object>(ScriptInputs.GetValue(key), 87, 'i') as string;
                    builder.AppendString(indent).AppendString("  ").AppendString("  ").AppendString(XmlElement(key, value));
                }
                builder.AppendString(indent).AppendString("  ").AppendString("</").AppendString("ScriptInputs").AppendString(">").AppendString(StringHelper.N);
            }
            builder.AppendString(indent).AppendString("</").AppendString(name).AppendString(">").AppendString(StringHelper.N);
            return builder.ToString();
        }

        /// <summary>
        /// Only the value is escaped; name is inserted exactly as given.
        /// </summary>
        public static string XmlElement(string name, string value)
        {
            // The parts give "<name>value</name>" followed by StringHelper.N, the value escaped.
            string[] parts = new string[8];
            parts[0] = "<";
            parts[1] = name;
            parts[2] = ">";
            parts[3] = System.Security.SecurityElement.Escape(value);
            parts[4] = "</";
            parts[5] = name;
            parts[6] = ">";
            parts[7] = StringHelper.N;
            return string.Concat(parts);
        }
    }

    public class LockFileHelper
    {
        /// <summary>
        /// Returns "" both when StringHelper.x rejects the built path and when TryCreate returns
        /// false; only a successful create yields the path. StringHelper.r is called on the
        /// directory before the file is created.
        /// </summary>
        public static string GetLockPath(MelmeTro.RSBContext context, string directory, string name)
        {
            string lockPath = StringHelper.i(directory, StringHelper.t(context, name) + ".lock") as string;
            string result;
            if (!StringHelper.x(lockPath))
            {
                result = "";
            }
            else
            {
                StringHelper.r(context, directory);
                bool created = new FileHandle(lockPath).TryCreate();
                result = created ? lockPath : "";
            }
            return result;
        }

        /// <summary>
        /// Calls TryTouch on the lock file, and only when StringHelper.x accepts lockPath.
        /// </summary>
        public static void ReleaseLock(MelmeTro.RSBContext context, string lockPath)
        {
            if (StringHelper.x(lockPath))
            {
                new FileHandle(lockPath).TryTouch();
            }
        }

        public LockFileHelper()
        {
        }
    }
}
