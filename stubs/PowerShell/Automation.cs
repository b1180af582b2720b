// Stand-in for System.Management.Automation (Windows PowerShell), which does not run under Mono.
// It holds only the members that ExecPSCommand calls. A pipeline does not run PowerShell: Invoke
// records the command it was given in its runspace's Commands and completes with no output objects.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.Management.Automation
{
    public class PSObject
    {
        public PSMemberInfoCollection Properties { get; } = new PSMemberInfoCollection();
    }

    public class PSPropertyInfo
    {
        public object Value { get; set; }
    }

    public class PSMemberInfoCollection
    {
        private readonly Dictionary<string, PSPropertyInfo> _members = new Dictionary<string, PSPropertyInfo>(StringComparer.OrdinalIgnoreCase);

        public PSPropertyInfo this[string name]
        {
            get { PSPropertyInfo p; return _members.TryGetValue(name, out p) ? p : null; }
        }
    }
}

namespace System.Management.Automation.Host
{
    public abstract class PSHost
    {
    }
}

namespace System.Management.Automation.Runspaces
{
    using System.Management.Automation.Host;

    public enum PipelineState { NotStarted, Running, Stopping, Stopped, Completed, Failed, Disconnected }

    public class PipelineStateInfo
    {
        internal PipelineStateInfo(PipelineState state) { State = state; }
        public PipelineState State { get; }
    }

    public class PipelineReader
    {
        public int Count { get { return 0; } }
        public Collection<object> ReadToEnd() { return new Collection<object>(); }
    }

    public class Pipeline
    {
        private readonly Runspace _runspace;
        private readonly string _command;

        internal Pipeline(Runspace runspace, string command)
        {
            _runspace = runspace;
            _command = command;
            PipelineStateInfo = new PipelineStateInfo(PipelineState.NotStarted);
        }

        public PipelineReader Error { get; } = new PipelineReader();
        public PipelineStateInfo PipelineStateInfo { get; private set; }

        public Collection<PSObject> Invoke()
        {
            if (!_runspace.IsOpen) throw new InvalidOperationException("The runspace is not open.");
            _runspace.Commands.Add(_command);
            PipelineStateInfo = new PipelineStateInfo(PipelineState.Completed);
            return new Collection<PSObject>();
        }
    }

    public class Runspace
    {
        internal Runspace(PSHost host) { Host = host; }
        public PSHost Host { get; }
        public List<string> Commands { get; } = new List<string>();
        internal bool IsOpen { get; private set; }
        public void Open() { IsOpen = true; }
        public void Close() { IsOpen = false; }
        public Pipeline CreatePipeline(string command) { return new Pipeline(this, command); }
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace(PSHost host) { return new Runspace(host); }
    }
}
