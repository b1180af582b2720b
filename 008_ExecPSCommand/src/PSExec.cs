/*
 * Drives SharePoint solution and feature administration from the command line by running
 * PowerShell commands in a single in-process runspace that has the SharePoint snap-in loaded. Main
 * reads a verb from the first argument, builds one CPSWrapper, dispatches to one of its public
 * operations and turns the boolean result into exit code 0 or 1. Each operation builds command
 * text, quoting identities and paths through Quote, and hands it to ExecuteCommand, which runs it
 * on the shared runspace and logs each step to a file next to the executable. Construction must
 * come first, since it opens the log and the runspace, and CleanUp must come last to close them.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security.Permissions;
using System.Text.RegularExpressions;

namespace ExecPSCommand
{
    /// <summary>
    /// Holds the runspace and log writer that all methods share; both are created in the
    /// constructor and released only by CleanUp.
    /// </summary>
    class CPSWrapper
    {
        #region Data Members
        /// <summary>
        /// Snap-in added to the runspace at setup so the SharePoint cmdlets used below resolve.
        /// </summary>
        static string SHAREPOINT_SNAPIN = "Microsoft.SharePoint.Powershell";
        /// <summary>
        /// Placed beside the executable and opened for appending, so runs accumulate in one file
        /// rather than overwriting it.
        /// </summary>
        static string LOG_FILE = "SolutionInstallation.log";

        private Runspace _runspace;
        private StreamWriter _logger;
        private string _exepath;
        #endregion

        #region Methods/Functions
        internal CPSWrapper()
        {
            // Directory of the running assembly, so the log lands beside the executable regardless
            // of the current working directory.
            _exepath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            String sLogPath = Path.Combine(_exepath, LOG_FILE);
            // The writer must exist before SetupEnvironment runs, because that method logs its
            // progress.
            _logger = File.AppendText(sLogPath);

            SetupEnvironment();
        }

        /// <summary>
        /// A failure does not stop the loop: every identity is still tried and the result is false
        /// if any one failed, e.g. three identities with the second failing yields false after all
        /// three ran.
        /// </summary>
        public bool AddConnectors(string path, string[] identities)
        {
            bool retval = true;
            foreach (string identity in identities)
            {
                bool res = AddConnector(Path.Combine(path, identity), identity);
                if (!res) retval = false;
            }
            return retval;
        }
        
        public bool AddWebPart(string path, string identity)
        {
            // Finally build the complete path.
            path = Path.Combine(path, identity);

            // If adding fails, the solution is uninstalled and removed, and then the whole add is
            // attempted again.
            string command = String.Format("Add-SPSolution -LiteralPath {0}", Quote(path));
            if (!ExecuteCommand(command))
            {
                command = String.Format("Uninstall-SPSolution -Identity {0}", Quote(identity));
                if (!ExecuteCommand(command)) return false;
                command = String.Format("Remove-SPSolution -Identity {0}", Quote(identity));
                if (!ExecuteCommand(command)) return false;
                // path already ends with identity here, so its directory is passed back to let the
                // recursive call rebuild the same full path.
                return AddWebPart(Path.GetDirectoryName(path), identity);
            }
            else
            {
                // Web parts go to the GAC and to all web applications; unlike AddConnector, no
                // admin job is started before polling.
                command = String.Format("Install-SPSolution -Identity {0} -GACDeployment -AllWebApplications", Quote(identity));
                if (!ExecuteCommand(command)) return false;
            }

            // Polls every 2 seconds while the solution still has a pending job, giving up after 40
            // passes, so the wait is at most about 80 seconds; the do-while sleeps at least once,
            // and a timeout still counts as success because the script itself completes.
            command = String.Format(
@"
$count = 0
do{{
  $count += 1
  Start-Sleep 2
}}while(((Get-SPSolution {0}).JobExists) -and ($count -lt 40))", Quote(identity));
            if (!ExecuteCommand(command)) return false;

            return true;
        }

        public bool EnableFeature(string guid)
        {
            // Runs once per site collection reported by get-spsite; failures are only logged, and
            // the result is true whatever happens.
            List<string> listSiteURLs = GetSiteURLs();
            foreach (string siteURL in listSiteURLs)
            {
                string command = String.Format("Enable-SPFeature -Identity {0} -Url {1}", Quote(guid), Quote(siteURL));
                ExecuteCommand(command);
            }
            return true;
        }

        public bool DisableFeature(string guid)
        {
            List<string> listSiteURLs = GetSiteURLs();
            foreach (string siteURL in listSiteURLs)
            {
                // Same per-site loop as EnableFeature, with the same result that is true in every
                // case.
                string command = String.Format("Disable-SPFeature -Identity {0} -url {1}", Quote(guid), Quote(siteURL));
                ExecuteCommand(command);
            }
            return true;
        }

        public bool RemoveConnectors()
        {
            bool retval = true;
            // Only solutions picked by the name filter in GetInstalledConnectors are removed; a
            // failure is recorded but the loop goes on.
            string[] identities = GetInstalledConnectors();
            foreach (string path in identities)
            {
                // GetFileName leaves a plain solution name unchanged and only strips a leading
                // directory if one is present.
                string identity = Path.GetFileName(path);
                if (!RemoveConnector(identity)) retval = false;
            }
            return retval;
        }

        public bool RemoveWebPart(string identity)
        {
            try
            {
                /*===================================
                  Uninstall the web parts.
                 *===================================*/
                string command = String.Format("Uninstall-SPSolution -Identity {0} -AllWebApplications", Quote(identity));
                if (!ExecuteCommand(command)) return false;

                /*===================================
                  Finally start the admin job (the uninstallation
                  job will next be queued).
                 *===================================*/
                command = "Start-SPAdminJob";
                // The result of starting the admin job is not checked, so removal continues either
                // way.
                ExecuteCommand(command);

                // Remove-SPSolution follows only after the retraction job is gone or the polling
                // limit of 40 passes is reached.
                command = String.Format(
@"
$count = 0
do{{
  $count += 1
  Start-Sleep 2
}}while(((Get-SPSolution {0}).JobExists) -and ($count -lt 40))", Quote(identity));
                if (!ExecuteCommand(command)) return false;

                command = String.Format("Remove-SPSolution -Identity {0}", Quote(identity));
                if (!ExecuteCommand(command)) return false;
            }
            catch (Exception e)
            {
                Log(String.Format("Error removing webpart [{0}] : {1}.", identity, e.Message));
                return false;
            }
            return true;
        }

        public void CleanUp()
        {
            // Both resources are shared by every operation, so this must be the last call made on
            // the wrapper.
            _logger.Close();
            _runspace.Close();
        }

        private bool AddConnector(string path, string identity)
        {
            // Same add, or uninstall-remove-retry, sequence as AddWebPart, but path is already
            // complete, so the retry passes it on unchanged.
            string command = String.Format("Add-SPSolution -LiteralPath {0}", Quote(path));
            if (!ExecuteCommand(command))
            {
                command = String.Format("Uninstall-SPSolution -Identity {0}", Quote(identity));
                if (!ExecuteCommand(command)) return false;
                command = String.Format("Remove-SPSolution -Identity {0}", Quote(identity));
                if (!ExecuteCommand(command)) return false;
                return AddConnector(path, identity);
            }
            else
            {
                // Connectors go to the GAC without -AllWebApplications, and Start-SPAdminJob is
                // run so the queued deployment job executes before polling.
                command = String.Format("Install-SPSolution -Identity {0} -GACDeployment", Quote(identity));
                if (!ExecuteCommand(command)) return false;

                command = "Start-SPAdminJob";
                ExecuteCommand(command);
            }


            
            command = String.Format(
@"
$count = 0
do{{
  $count += 1
  Start-Sleep 2
}}while(((Get-SPSolution {0}).JobExists) -and ($count -lt 40))", Quote(identity));
            if (!ExecuteCommand(command)) return false;

            return true;
        }

        /// <summary>
        /// Uninstalls without -AllWebApplications, unlike RemoveWebPart, and an exception only
        /// yields false; ExecuteCommand has already logged its own failures.
        /// </summary>
        public bool RemoveConnector(string identity)
        {
            try
            {
                /*===================================
                  Uninstall the solution.
                 *===================================*/
                string command = String.Format("Uninstall-SPSolution -Identity {0}", Quote(identity));
                if (!ExecuteCommand(command)) return false;

                /*===================================
                  Finally start the admin job (the uninstallation
                  job will next be queued).
                 *===================================*/
                command = "Start-SPAdminJob";
                ExecuteCommand(command);

                command = String.Format(
@"
$count = 0
do{{
  $count += 1
  Start-Sleep 2
}}while(((Get-SPSolution {0}).JobExists) -and ($count -lt 40))", Quote(identity));
                if (!ExecuteCommand(command)) return false;

                command = String.Format("Remove-SPSolution -Identity {0}", Quote(identity));
                if (!ExecuteCommand(command)) return false;

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs Start-SPAdminJob on its own so that pending jobs execute; the result is true only
        /// when that pipeline completes.
        /// </summary>
        public bool Commit()
        {
            try
            {
                string command = "Start-SPAdminJob";
                if (!ExecuteCommand(command)) return false;
                return true;
            }
            catch (Exception e)
            {
                Log(String.Format("Error starting admin job: {0}.", e.Message));
                return false;
            }
        }

        private bool ExecuteCommand(string command)
        {
            List<PSObject> output;
            return ExecuteCommand(command, out output);
        }

        /// <summary>
        /// Success means the pipeline reached the Completed state; entries on the error stream are
        /// logged one by one but do not on their own make the result false. On an exception the
        /// message is logged, output is null and the result is false.
        /// </summary>
        private bool ExecuteCommand(string command, out List<PSObject> output)
        {
            bool retval;
            try
            {
                Pipeline pipeline = _runspace.CreatePipeline(command);
                Log("Invoking PS command: " + command);
                Collection<PSObject> o = pipeline.Invoke();
                if (pipeline.Error != null && pipeline.Error.Count > 0)
                {
                    Log("ERROR: There were pipeline errors...\n");
                    foreach (object item in pipeline.Error.ReadToEnd())
                    {
                        Log("Error: " + item.ToString() + "\n");
                    }
                }
                output = new List<PSObject>(o);
                Log("Finished PS command: " + command);
                if (pipeline.PipelineStateInfo.State == PipelineState.Completed) retval = true;
                else retval = false;
            }
            catch (Exception e)
            {
                Log(String.Format("Error execuing PS command [{0}]: {1}.", command, e.Message));
                retval = false;
                output = null;
            }
            return retval;
        }

        private bool SetupEnvironment()
        {
            bool retval;
            try
            {
                Log("Setting up PowerShell environment.");
                // The runspace uses the CPSHost host object and is opened before the snap-in is
                // loaded into it.
                _runspace = RunspaceFactory.CreateRunspace(new CPSHost());
                _runspace.Open();
                Pipeline pipeline = _runspace.CreatePipeline(String.Format("Add-PSSnapin {0}", SHAREPOINT_SNAPIN));
                pipeline.Invoke();
                if (pipeline.PipelineStateInfo.State == PipelineState.Completed) retval = true;
                else retval = false;
                Log("Finished setting up PowerShell environment.");
            }
            catch (Exception e)
            {
                Log(String.Format("Error setting up environment: {0}.", e.Message));
                retval = false;
            }
            return retval;
        }

        private List<string> GetSiteURLs()
        {
            List<string> listSiteURLs = new List<string>();
            List<PSObject> output;
            ExecuteCommand("get-spsite", out output);
            foreach(PSObject site in output) {
                // Each site object's Url property is converted to a string, in the order
                // get-spsite returned the sites.
                listSiteURLs.Add(site.Properties["Url"].Value.ToString());
            }
            return listSiteURLs;
        }
        
        private void Log(String message)
        {
            try
            {
                // The G format gives the culture's general date and long time, and a period is
                // appended to every message.
                string sMessage = string.Format("{0:G}: {1}.", System.DateTime.Now, message);
                _logger.WriteLine(sMessage);
                // Flushing after each line keeps the log complete even if the process ends
                // abruptly.
                _logger.Flush();
            }
            catch (IOException)
            {
                // A write failure is swallowed, so logging never turns an operation into an error.
                return;
            }
        }

        private string[] GetInstalledConnectors()
        {
            string[] identities;
            // Wildcard match on the solution name selects only solutions whose names start with
            // the given prefix and a dot.
            string command = "get-spsolution | where-object{$_.Name -like \"melmetro.*\"}";
            List<PSObject> output;
            ExecuteCommand(command, out output);
            // The array is sized to the pipeline output, so each matched solution fills one slot,
            // in order.
            identities = new string[output.Count];
            int i = 0;
            foreach (PSObject solution in output)
            {
                identities[i] = solution.Properties["Name"].Value.ToString();
                i++;
            }
            return identities;
        }

        // Wraps a value as a single-quoted PowerShell literal.
        private static string Quote(string value)
        {
            // Doubles every single quote, including the typographic variants that PowerShell also
            // treats as quotes, so the value cannot close the literal early; e.g. a'b becomes
            // 'a''b', and null becomes ''.
            return "'" + Regex.Replace(value ?? String.Empty, "(['\u2018\u2019\u201A\u201B])", "$1$1") + "'";
        }
        #endregion
   }

    /// <summary>
    /// Command-line entry point that maps a verb to one wrapper operation and returns the process
    /// exit code.
    /// </summary>
    class PSExec
   {
        static int Main(string[] args)
        {
            CPSWrapper wrapper = new CPSWrapper();
            int retval = 0;
            try
            {
                // With no arguments this indexing throws, and the catch turns that into exit code
                // 1.
                string cmd = args[0];

                // Package files are looked up in the executable's own directory.
                string path = ResolvePath();
                switch(cmd.ToLower())
                {
                    case "add_provider":
                    case "add_connectors":
                        // Every argument after the verb is a connector identity, so two names
                        // after the verb give a two-element array.
                        string[] identities = new string[args.Length - 1];
                        for (int i = 1; i < args.Length; i++) identities[i - 1] = args[i];
                        if (!wrapper.AddConnectors(path, identities)) retval = 1;
                        break;
                    case "add_spsolution":
                        // Single-value verbs take the last argument, so any extra arguments
                        // between the verb and it are ignored.
                        string identity = args[args.Length - 1];
                        if (!wrapper.AddWebPart(path, identity)) retval = 1;
                        break;
                    case "enable_spfeature":
                        string guid_e = args[args.Length - 1];
                        if (!wrapper.EnableFeature(guid_e)) retval = 1;
                        break;
                    case "disable_spfeature":
                        string guid_d = args[args.Length - 1];
                        if (!wrapper.DisableFeature(guid_d)) retval = 1;
                        break;
                    case "remove_spsolution":
                        string id = args[args.Length - 1];
                        if (!wrapper.RemoveWebPart(id)) retval = 1;
                        break;
                    case "remove_provider":
                    case "remove_connector":
                        string path_name = args[args.Length - 1];
                        wrapper.RemoveConnector(path_name);
                        break;
                    case "remove_connectors":
                        if (!wrapper.RemoveConnectors()) retval = 1;
                        break;
                    case "start_spjob":
                        wrapper.Commit();
                        break;
                    // Unknown verbs return exit code 1 without running any command.
                    default:
                        retval = 1;
                        break;
                }
            }
            catch (Exception)
            {
                retval = 1;
            }
            finally
            {
                // Runs whether the operation succeeded, failed or threw, so the log and runspace
                // are always closed.
                wrapper.CleanUp();
            }
            return retval;
        }

        /// <summary>
        /// A rooted path is returned as is; a relative one such as pkg\a.wsp is placed under the
        /// executable's directory.
        /// </summary>
        private static string ResolvePath(string path)
        {
            if (Path.IsPathRooted(path)) return path;
            // If it's a relative path, then create an absolute path based
            // on our path.
            string whereami = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            return Path.Combine(whereami, path);
        }

        private static string ResolvePath()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }
    }
}
