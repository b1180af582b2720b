/*
 * Applies a retention period to transaction records and port log folders, using the Application
 * profile's action (keep, archive or delete) and its retention count in days. Exec builds one
 * CutoffFilter from that count and deletes older app_transactions rows. Then, for each port, it
 * gathers the log folders and archives or deletes the entries the filter accepts. The profile,
 * action code and filter are shared by all ports in a run.
 */
using System;
using System.Collections;
using QuadeRix;
using System.Data;

namespace MelmeTro.PortOps
{
    public class AutomationTask : TransactionTable, RSBOperation
    {
        /// <summary>
        /// Folder name added under a port's own directory when the profile has no archivefolder
        /// value.
        /// </summary>
        public static string ArchiveFolder = "Archive";
        /// <summary>
        /// Equals 86400. It is multiplied by the retention count as an int, so the product fits
        /// only for counts up to 24855.
        /// </summary>
        public static int SecondsPerDay = 1 * 24 * 60 * 60;

        /// <summary>
        /// Codes returned by GetActionType. Exec stops at once for KeepAction.
        /// </summary>
        public static int KeepAction = 0;
        public static int ArchiveAction = 1;
        public static int DeleteAction = 2;

		public string Info ()
		{
			return "<rsb:info desc='Automatically process logs for all ports.'></rsb:info>";
		}

        public void Exec(RSBContext context)
        {
            RSBLogService serv = (RSBLogService)context.GetService("log.service");

            PortBase2 node = ConnectionProfile.GetProfile(DbHelper.ReadDataPath(context), "Application");
            int stype = GetActionType(((ConnectionProfile)node).AutoTaskType());
            int retains = ((ConnectionProfile)node).AutoTaskInterval();
            // Nothing at all is done when the action is keep or the retention count is zero or
            // negative.
            if (stype == KeepAction || retains <= 0)
                return;

            // The cutoff is the current UTC time minus retains days. For example, retains 30 moves
            // it back 2,592,000 seconds.
            CutoffFilter aa = new CutoffFilter(retains);

            // This block has no catch, so a database failure leaves Exec before any port folder is
            // touched.
            try
            {
                Initialize(context);

                Database.ResetCommand();
                // Rows stamped strictly earlier than the cutoff are removed, and a row stamped
                // exactly at the cutoff stays.
                Database.AddTypedParameter("timestamp", aa.GetCutoff(), (int)DbType.Date);
                Database.ExecuteNonQueryOnly("DELETE FROM app_transactions WHERE timestamp<@timestamp");
            }
            finally
            {
                Database.GetAutoCommit();
            }

            TypedList<Port2> ports = Port2.ListAllPorts(DbHelper.ReadDataPath(context));
            // Each port has its own try, so a failure on one port is logged through the log
            // service and the rest still run.
            for (int i = 0; i < ports.CountItems(); i++)
            {
                try
                {
                    Port2 port = ports.PeekAt(i);
                    var files = new TypedList<string>();
                    

                    CollectPaths(files, port.GetLogFolder());
                    // AS2 ports, compared ignoring case, also add their pending-info folder.
                    if (FileUtils.EqualsIgnoreCase(port.GetPortType(), "AS2")) SessionHandler.CollectState<ArrayList, object>(files, port.GetPendingInfoFolder(), 203, 174);


                    string dir;

                    if (ArchiveAction == stype)
                    {
                        dir = ((ConnectionProfile)node).GetValue("archivefolder") as string;
                        // With no configured folder, each port archives under its own directory.
                        // With one, ports are kept apart by a subfolder named after the port id.
                        if (FileUtils.IsNullOrEmpty(dir)) dir = FileUtils.CombineRelativePath(Port2.GetPortDirectory(port.DataDirectory(), port.GetPortId()), ArchiveFolder);
                        else dir = FileUtils.CombineRelativePath(dir, port.GetPortId());

                        ArchiveFiles(files, aa, dir);
                    }
                    else
                    {
                        DeleteFiles(files, aa);
                    }
                }
                catch (Exception ex)
                {
                    serv.LogError(ex);
                }
            }
        }

        /// <summary>
        /// Any value that matches neither archive nor delete falls back to KeepAction.
        /// </summary>
        private int GetActionType(string type)
        {
            type = TransferEventsBase.EncodeValue(type, '΄', 927);

            if (TextHelper2.Matches(type, "archive", 170, 157)) return ArchiveAction;
            if (TextHelper2.Matches(type, "delete", 759, 704)) return DeleteAction;

            return KeepAction;
        }

        /// <summary>
        /// Mirrors each collected folder under archdir by its last path name, so a folder ending in
        /// Sent ends up as archdir/Sent. Subdirectories the filter accepts are moved there, and
        /// plain files go through CopyFileIfNewer.
        /// </summary>
        private void ArchiveFiles(TypedList<string> paths, CutoffFilter aa, string archdir)
        {
            FileUtils.EnsureDirectory(archdir);

            for (int j = 0; j < paths.CountItems(); j++)
            {
                var dir = paths.PeekAt(j);
                var files = new FileInfoWrapper(dir as string).List(aa);
                if (files == null) continue;

                var td = FileUtils.CombineRelativePath(archdir, FileUtils.GetPathName(dir as string));
                FileUtils.EnsureDirectory(td);

                for (int i = 0; i < files.Length; i++)
                {
                    var f = FileUtils.CombineRelativePath(dir, files[i]);
                    if (FileUtils.IsDirectory(f)) FileUtils.MoveFile(f, FileUtils.CombineRelativePath(td, FileUtils.GetPathName(f)));
                    else FileUtils.CopyFileIfNewer(f, FileUtils.CombineRelativePath(td, FileUtils.GetPathName(f)));
                }
            }
        }

        private void DeleteFiles(TypedList<string> paths, CutoffFilter aa)
        {
            for (int j = 0; j < paths.CountItems(); j++)
            {
                var dir = paths.PeekAt(j);                
                var files = new FileInfoWrapper(dir as string).List(aa);
                if (files == null) continue;

                for (int i = 0; i < files.Length; i++)
                {
                    var f = FileUtils.CombineRelativePath(dir, files[i]);
                    if (FileUtils.IsDirectory(f)) FileUtils.CreateFolderRecursive(f);
                    else FileUtils.DeleteDirectory(f);
                }
            }
        }

        private TypedList<string> CollectPaths(TypedList<string> paths, string path)
        {
            // The log folder's own old entries (message folders, loose log files) go first, then
            // those of each of its subfolders (Sent, Received ...) still there.
            SessionHandler.CollectState<ArrayList, object>(paths, path, 289, 324);
            var ps = FileUtils.SplitStringStrict(path, "*");
            for (int i = 0; i < ps.Length; i++)
            {
                SessionHandler.CollectState<ArrayList, object>(paths, ps[i], 289, 324);
            }

            return paths;
        }

        /// <summary>
        /// The cutoff is fixed once, at construction, so the database delete and every port in one
        /// run share the same moment.
        /// </summary>
        private class CutoffFilter : ICutoffChecker
        {
            private Extensions.TimeValue cutoff = new Extensions.TimeValue();

            public CutoffFilter(int retains)
            {
                cutoff.Timestamp = FileUtils.AddSeconds(FileUtils.GetUtcNow(), -(retains * SecondsPerDay));
            }

            /// <summary>
            /// Accepts an entry whose last-modified time is not later than the cutoff, and a time
            /// equal to the cutoff counts as before it. With a 7-day cutoff, a file touched 10 days
            /// ago gives true and one touched 3 days ago gives false.
            /// </summary>
            public bool IsBeforeCutoff(FileInfoWrapper dps, string path)
            {
                var fi = UnixTime.FromUnixMillis((new FileInfoWrapper(dps.GetPath(), path)).GetLastModified());

                if (new DateTime(fi).CompareTo(cutoff.Timestamp) > 0) return false;

                return true;
            }

            public DateTime GetCutoff()
            {
                return cutoff.Timestamp;
            }
        }
    }
}
