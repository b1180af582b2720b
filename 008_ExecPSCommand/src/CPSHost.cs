using System.Management.Automation.Host;

namespace ExecPSCommand
{
    // The host that CPSWrapper hands to its PowerShell runspace.
    class CPSHost : PSHost
    {
    }
}
