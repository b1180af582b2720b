/*
 * Downloads files by running operations whose names arrive as op:* inputs (connect, list,
 * download, delete, disconnect) through context.Call, passing this object as the callback so every
 * item those operations fire is copied into the shared Items list. Execute may first skip an auto
 * run whose poll interval has not passed. It then connects, downloads either one file (no list
 * operation) or every listed file, disconnects and, for auto runs, saves the poll time. Per-file
 * failures are collected in Err and thrown together at the end, while connection-level errors are
 * thrown at once. Items is cleared before each call whose fired results are read.
 */
using System;

using MelmeTro;
using QuadeRix;

namespace QuadeRix
{
	/// <summary>
	/// Download from a remote server.
	/// </summary>
	class DownloadFilesOperation : TransferHelper, RSBCallback
	{
		/// <summary>
		/// Gets one line per failed file; if it is non-empty when Execute finishes, a single
		/// RSBException lists them all.
		/// </summary>
		private string Err = "";
		private string destPath = "";
		/// <summary>
		/// Reset for each file; it decides the remote delete, which after-receive command runs, and
		/// the status written to the transfer log.
		/// </summary>
		private bool hasError = false;
		/// <summary>
		/// Set at the start of Execute; FireItem uses it to create copies, so callbacks are only
		/// valid after Execute has begun.
		/// </summary>
		private RSBContext currentContext = null;
		private string oper = "Download";
		private ObjectTable sourceInfo = new ObjectTable ();
		/// <summary>
		/// Staging folder: it equals destPath unless a temp download path is set, and files are
		/// copied on to destPath only when the two differ.
		/// </summary>
		private string tmpPath = "";
		/// <summary>
		/// When set, it is joined with ":" to attribute names read from result items; for example,
		/// prefix "remote" and filename attribute "Name" give "remote:Name".
		/// </summary>
		private string op_prefix = "";
		/// <summary>
		/// Name of a result-item attribute whose value is written to the log after a download.
		/// </summary>
		private string op_log = "";
		/// <summary>
		/// srcPath and filePath are kept for the "Found N files" summary line.
		/// </summary>
		private string srcPath = "";
		private string filePath = "";

		public DownloadFilesOperation ()
		{
			Lookup = new ObjectTable ();
			Items = new UntypedList ();
			ProfileKey = "";
		}

		/// <summary>
		/// The op:* inputs hold names of other operations or of attribute names on their items, not
		/// data values.
		/// </summary>
		public string GetInfo ()
		{
			return "<rsb:info desc='Download files from the remote server.'>" +
				"<ns prefix='app' name='http://www.melmetro.com/ns?AppOps/v1/'/>" +
				"<input name='isauto' desc='If true, automation is enabled.'/>" +
				"<input name='propmgr:*' desc='Property manager inputs.'/>" +
				"<input name='op:connect' desc='Operation to connect.'/>" +
				"<input name='op:listdirectory' desc='Operation to list directory.'/>" +
				"<input name='op:download' desc='Operation to download.'/>" +
				"<input name='op:delete' desc='Operation to delete file.'/>" +
				"<input name='op:disconnect' desc='Operation to disconnect.'/>" +
				"<input name='op:filename' desc='The filename attr for the ops.'/>" +
				"<input name='op:remotepath' desc='The remote path attr for the download operation.' />" +
				"<input name='op:synctimecheck' desc='The attr name of file last modified time for sync.'/>" +
				"<input name='op:syncsizecheck' desc='The attr name of file size for sync.'/>" +
				"<input name='op:prefix' desc='The prefix for the operation.'/>" +
				"<input name='appprefix' desc='The prefix for the app.'/>" +
				"</rsb:info>";
		}

		public void Execute ( RSBContext context )
		{
			currentContext = context;
			OperationArgs args = new OperationArgs ( context );
			// When on, exception logs in the listed-download path include the full exception text.
			IsActive = args.GetBool ( LogDebugKey, false );
			bool isAuto = FileUtils.ParseBool ( context.GetInput ( IsAutoKey ), false );
			if ( isAuto )
			{
				// Any failure while reading or comparing the last poll time is swallowed, so an
				// unreadable LastPoll lets the run go ahead.
				try
				{
					////If executed on trigger, make sure the poll interval has passed.
					int latency = args.GetInt ( PollIntervalKey, 60 );
					////Grab the latest poll time to check if we are in latency.
					if ( !FileUtils.IsNullOrEmpty ( args.Get ( LastPollKey ) ) )
					{
						FlexibleDateTime tmpCnv = FlexibleDateTime.TryParse ( args.Get ( LastPollKey ) );
						tmpCnv.SetHour ( latency );
						// The last poll time, shifted by latency through SetHour, is compared with
						// now; if it is still later than now, Execute returns without connecting.
						if ( tmpCnv.CompareValue ( FlexibleDateTime.Create () ) > 0 )
						{
							return;
						}
					}
				}
				catch ( Exception )
				{
				}
			}

			//Parse inputs and report params.
			srcPath = args.Get ( RemotePathDownloadKey );
			filePath = args.Get ( "FileMask" );
			destPath = args.Get ( DirIncomingKey );
			tmpPath = destPath;
			string tempDownloadPath = args.Get ( TempDownloadPathKey );
			if ( !FileUtils.IsNullOrEmpty ( tempDownloadPath ) )
			{
				tmpPath = tempDownloadPath;
			}
			// ProfileKey prefixes the AppSetSettings call and the event path; left empty, it turns
			// off AfterDownload events.
			ProfileKey = context.GetInput ( "appprefix" );
			op_prefix = context.GetInput ( "op:prefix" );
			op_log = context.GetInput ( "op:log" );
			hasError = false;
			try
			{
				////Connect.
				string strTmp = context.GetInput ( "op:connect" );
				if ( strTmp != null && strTmp.Length > 0 )
				{
					LogMessage ( "Connecting to the server." );
					Items.Clear ();
					// The connect call fires items through this callback, which is why Items was
					// cleared first.
					context.Call ( context.GetInput ( "op:connect" ), args.GetItem (), this, context.CreateItem (), null );
					LogMessage ( "Connected to the server successfully." );
				}

				////Get the file(s) from the remote server.
				Items.Clear ();
				// The remote path is stored under the attribute name given by op:remotepath, so
				// the list and download operations receive it in args.
				args.Set ( context.GetInput ( "op:remotepath" ), srcPath );
				strTmp = context.GetInput ( "op:listdirectory" );
				if ( FileUtils.IsNullOrEmpty ( strTmp ) )
				{
					DownloadSingleFile ( context, args );
				}
				else
				{
					DownloadListedFiles ( context, args, strTmp );
				}

				////Disconnect
				strTmp = context.GetInput ( "op:disconnect" );
				if ( strTmp != null && strTmp.Length > 0 )
				{
					LogMessage ( "Disconnecting from the server." );
					Items.Clear ();
					context.Call ( context.GetInput ( "op:disconnect" ), args.GetItem (), this, context.CreateItem (), null );
					LogMessage ( "Disconnected from the server." );
				}
				// Per-file failures caught inside DownloadListedFiles do not stop this update;
				// they are only reported by the Err check below.
				if ( isAuto )
				{
					////Update last poll successful time.
					object poll = context.CreateItem ();
					( poll as RSBItem ).SetAttr ( "filename", context.GetInput ( "propmgr:profilefilename" ) );
					( poll as RSBItem ).SetAttr ( "rec:LastPoll", FlexibleDateTime.Create ().FormatWith ( "" ) );
					// The settings call name is ProfileKey plus "AppSetSettings", for example
					// "app1AppSetSettings".
					context.Call ( ProfileKey + "AppSetSettings", poll as RSBItem );
				}
			}
			catch ( Exception ex )
			{
				// Exceptions thrown from DownloadSingleFile also arrive here, as do connect and
				// disconnect failures.
				LogMessage ( FileUtils.ExceptionMessage ( ex ) );
				throw new RSBException ( oper, "Error communicating with Server! " + FileUtils.ExceptionMessage ( ex ) );
			}
			if ( !FileUtils.IsNullOrEmpty ( Err ) )
			{
				throw new RSBException ( oper, "One or more files could not be transferrred!\r\n\t" + Err );
			}
		}

		/// <summary>
		/// Makes one download call into tmpPath, then handles each item it fired back that has a
		/// file name. For each such item it checks the item's error attribute, optionally renames
		/// the file, copies it to destPath, optionally deletes it remotely, runs a command, fires
		/// the event and writes a transfer log.
		/// </summary>
		private void DownloadSingleFile ( RSBContext context, OperationArgs args )
		{
			////Specify the file name.
			args.Set ( LocalFileKey, tmpPath );
			context.Call ( context.GetInput ( "op:download" ), args.GetItem (), this, context.CreateItem (), null );
			string srcFileName = context.GetInput ( "op:filename" );
			// This holds the attribute name that carries the remote path, which is read later for
			// the remote delete.
			string destFileName = context.GetInput ( "op:remotefile" );

			////Check for prefix.
			if ( !FileUtils.IsNullOrEmpty ( op_prefix ) )
			{
				srcFileName = op_prefix + ":" + srcFileName;
				destFileName = op_prefix + ":" + destFileName;
			}

			// op:error names a per-item attribute; a non-empty value there marks that file as
			// failed.
			string strError = context.GetInput ( "op:error" );
			for ( int i = 0; i < Items.CountItems (); i++ )
			{
				hasError = false;
				string srcFile = ( (RSBItem) Items.PeekAt ( i ) ).GetAttr ( srcFileName );
				if ( !FileUtils.IsNullOrEmpty ( srcFile ) )
				{
					if ( !FileUtils.IsNullOrEmpty ( strError ) )
					{
						string errStr = ( (RSBItem) Items.PeekAt ( i ) ).GetAttr ( strError );
						if ( !FileUtils.IsNullOrEmpty ( errStr ) )
						{
							hasError = true;
							LogMessage ( errStr );
							Err += "Error downloading file " + srcFile + "\t" + errStr + "\r\n";
						}
					}

					////Rename if required.
					if ( !FileUtils.IsNullOrEmpty ( args.Get ( LocalFileSchemeKey ) ) )
					{
						// The file is copied to the scheme-expanded name inside tmpPath, and the
						// later steps use that copy.
						string tmpFileName = ExpandNameTokens ( args.Get ( LocalFileSchemeKey ), srcFile, context );
						FileUtils.CopyFileIfNewer ( srcFile, FileUtils.CombineRelativePath ( tmpPath, tmpFileName ) );
						srcFile = FileUtils.CombineRelativePath ( tmpPath, tmpFileName );
					}

					// The plain file name is stored in args under the op:filename attribute, so
					// the commands and the delete call see it.
					args.Set ( context.GetInput ( "op:filename" ), FileUtils.GetFileName3 ( context, srcFile ) );
					LogMessage ( ( (RSBItem) Items.PeekAt ( i ) ).GetAttr ( op_log ) );
					if ( !hasError )
					{
						LogMessage ( srcFile + " was downloaded successfully." );
					}

					string destTmpFile = FileUtils.CombineRelativePath ( destPath, FileUtils.GetFileName3 ( context, srcFile ) );
					// When TextHelper2.Matches does not report tmpPath and destPath as matching,
					// the file is copied on into destPath and any existing file there is removed
					// first.
					if ( !TextHelper2.Matches ( tmpPath, destPath, 206, 249 ) )
					{
						if ( FileUtils.FileExists ( destTmpFile ) )
						{
							FileUtils.DeleteDirectory ( destTmpFile );
						}
						FileUtils.CopyFileIfNewer ( srcFile, destPath );
					}
					//The file should be deleted from remote server only if the Delete attr is true
					//and no error occurred while downloading the file.
					if ( !hasError && args.IsTrue ( "Delete" ) )
					{
						// The delete call passes no callback, so Items is not changed while this
						// loop is still reading it.
						string sFile = ( (RSBItem) Items.PeekAt ( i ) ).GetAttr ( destFileName );
						args.Set ( context.GetInput ( "op:remotefile" ), sFile );
						context.Call ( context.GetInput ( "op:delete" ), args.GetItem (), null, null, null );
						LogMessage ( sFile + " was deleted successfully." );
					}

					if ( !hasError )
					{
						RunProcess ( context, args.Get ( CmdAfterRecvKey ), args.Get ( "CmdAfterRecvArgs" ), args );
					}
					else
					{
						RunProcess ( context, args.Get ( CmdAfterRecvFailureKey ), args.Get ( CmdAfterRecvFailureArgsKey ), args );
					}

					FireAfterDownloadEvent ( context, ProfileKey, args.Get ( ProfileNameKey ), destTmpFile, true, "" );
					// A transfer log is written under DirLogs/ReceivedStatus for each file;
					// LogSink is then replaced, so the next file's log starts empty.
					OpenTransferLog ( context, LogSink, FileUtils.CombineRelativePath ( args.Get ( DirLogsKey ), ReceivedStatus ), destTmpFile, args.Get ( DirIncomingKey ), hasError );
					LogSink = new System.Text.StringBuilder ();
					context.PushItem ();
				}
			}
		}

		/// <summary>
		/// Lists the remote folder, filters the entries by subdirectory and optional sync rules,
		/// and downloads each chosen entry to the staging folder and then to destPath. Each file's
		/// failure is caught so the loop goes on. In mirror mode, local files that have no listed
		/// counterpart are deleted after all downloads.
		/// </summary>
		private void DownloadListedFiles ( RSBContext context, OperationArgs args, string ListOp )
		{
			string syncModel = args.Get ( SyncDownloadModelKey );
			bool fileSyncFlag = false;
			long lastSync = 0;
			long fileSyncNow = 0;
			// Sync is on for any sync model other than empty or ModeNone; fileSyncNow takes the
			// current ticks for DeleteSentFiles.
			if ( !FileUtils.IsNullOrEmpty ( syncModel ) && !TextCodec.EqualsIgnoreCase ( syncModel, ModeNone ) )
			{
				fileSyncFlag = true;
				UploadFile ( args, context );
				fileSyncNow = FlexibleDateTime.Create ().GetTicks ();
			}

			bool recurse = FileUtils.ParseBool ( args.Get ( RecurseSubDirectoriesKey ), false );
			string updSyncInfo = context.GetInput ( "op:synctimecheck" );
			string updSyncInfoSize = context.GetInput ( "op:syncsizecheck" );
			if ( !FileUtils.IsNullOrEmpty ( updSyncInfo ) )
			{
				updSyncInfo = op_prefix + ":" + updSyncInfo;
			}
			if ( !FileUtils.IsNullOrEmpty ( updSyncInfoSize ) )
			{
				updSyncInfoSize = op_prefix + ":" + updSyncInfoSize;
			}

			UntypedList item = new UntypedList ();
			UntypedList fileItems = new UntypedList ();

			LogMessage ( "Listing files in directory." );
			// Items was cleared in Execute just before this call, so it holds only the listing
			// results.
			context.Call ( ListOp, args.GetItem (), this, context.CreateItem (), null );
			string srcFileName = context.GetInput ( "op:filename" );

			//Check for prefix.
			if ( !FileUtils.IsNullOrEmpty ( op_prefix ) )
			{
				srcFileName = op_prefix + ":" + srcFileName;
			}

			if ( fileSyncFlag )
			{
				//Get files list first, which are not synced yet.
				if ( !FileUtils.IsNullOrEmpty ( srcFileName ) && !FileUtils.IsNullOrEmpty ( updSyncInfo ) )
				{
					// The returned value becomes lastSync for IsDownloadDue; if either attribute
					// name is empty, lastSync stays 0.
					lastSync = DeleteSentFiles ( args, context, Items, srcFileName, updSyncInfo, fileSyncNow );
				}
			}

			for ( int i = 0; i < Items.CountItems (); i++ )
			{
				//Get the file name and skip files in subdirectories unless recursing.
				string strObj = ( (RSBItem) Items.PeekAt ( i ) ).GetAttr ( srcFileName );
				string relativeName = CombinePath ( strObj, args.Get ( RemotePathDownloadKey ) );
				// An entry is kept when TextHelper2.Matches accepts its bare name against its path
				// relative to the remote folder, or when recursion is on.
				if ( !( TextHelper2.Matches ( FileUtils.GetFileName3 ( context, strObj ), relativeName, 696, 655 ) || recurse ) )
				{
					continue;
				}

				if ( fileSyncFlag )
				{
					string xyz = "";
					string abc = "";

					if ( !FileUtils.IsNullOrEmpty ( updSyncInfo ) )
					{
						xyz = ( (RSBItem) Items.PeekAt ( i ) ).GetAttr ( updSyncInfo );
					}
					if ( !FileUtils.IsNullOrEmpty ( updSyncInfoSize ) )
					{
						abc = ( (RSBItem) Items.PeekAt ( i ) ).GetAttr ( updSyncInfoSize );
					}
					string localFileName = FileUtils.CombineRelativePath ( destPath, relativeName );
					// With sync on, an entry is queued only when IsDownloadDue accepts its remote
					// time and size against the local copy; an attribute that is not configured is
					// passed as "".
					if ( IsDownloadDue ( localFileName, xyz, abc, true, lastSync ) )
					{
						item.Add ( strObj );
					}
				}
				else
				{
					item.Add ( strObj );
				}
			}

			//Get local files that no longer exist on the server.
			if ( fileSyncFlag && TextCodec.EqualsIgnoreCase ( syncModel, ModeMirror ) )
			{
				string[] localFiles = FileUtils.SplitString ( destPath, "*" );
				for ( int i = 0; i < localFiles.Length; i++ )
				{
					bool MatchFound = true;
					string localName = FileUtils.GetFileName3 ( context, localFiles[i] );
					for ( int m = 0; m < Items.CountItems (); m++ )
					{
						string strTemp = ( (RSBItem) Items.PeekAt ( m ) ).GetAttr ( srcFileName );
						string srcName = FileUtils.GetFileName3 ( context, strTemp );
						if ( TextHelper2.Matches ( localName, srcName, 467, 484 ) )
						{
							MatchFound = false;
							break;
						}
					}

					if ( MatchFound )
					{
						fileItems.Add ( localFiles[i] );
					}
				}
			}

			LogMessage ( "Found " + FileUtils.IntToString ( item.CountItems () ) + " files matching pattern " + this.filePath + " in " + this.srcPath + "." );

			for ( int i = 0; i < item.CountItems (); i++ )
			{
				hasError = false;
				string srcFileItemName = Convert.ToString ( item.PeekAt ( i ) );
				// Lookup records every name that is attempted, each with an empty value.
				Lookup.Set ( srcFileItemName, "" );
				sourceInfo.Set ( "SOURCEFILENAME", srcFileItemName );
				string destFileName = srcFileItemName;
				string fileToSave = FileUtils.GetFileName3 ( context, destFileName );
				try
				{
					//Check for rename file in new location.
					if ( !FileUtils.IsNullOrEmpty ( args.Get ( LocalFileSchemeKey ) ) )
					{
						destFileName = ExpandNameTokens ( args.Get ( LocalFileSchemeKey ), srcFileItemName, context );
					}

					//Add suffix, if any.
					string tmpExtension = args.Get ( TempDownloadExtensionKey );
					// The extension is added only to the staging name fileToSave; destFileName
					// keeps the plain name, so the copy into destPath drops it.
					if ( !FileUtils.IsNullOrEmpty ( tmpExtension ) )
					{
						if ( !TextHelper2.Matches ( tmpExtension, ".", 81, 105 ) )
						{
							tmpExtension = "." + tmpExtension;
						}
						fileToSave = fileToSave + tmpExtension;
					}
					// subDir is the relative path with the bare file name removed; for example,
					// "in/report.csv" leaves "in/".
					string subDir = CombinePath ( srcFileItemName, args.Get ( RemotePathDownloadKey ) ).Replace ( FileUtils.GetFileName3 ( context, srcFileItemName ), "" );
					string tmpDir = FileUtils.CombineRelativePath ( tmpPath, subDir );
					fileToSave = FileUtils.CombineRelativePath ( tmpDir, fileToSave );
					string destCheck = FileUtils.CombineRelativePath ( FileUtils.CombineRelativePath ( destPath, subDir ), FileUtils.GetFileName3 ( context, destFileName ) );
					// Both the staging path and the final path must resolve inside their folders;
					// otherwise the file fails before any directory is created or data is fetched.
					if ( !IsInsideFolder ( tmpPath, fileToSave ) || !IsInsideFolder ( destPath, destCheck ) )
					{
						throw new RSBException ( oper, "Can not download " + srcFileItemName + ", the file name points outside the download folder." );
					}
					FileUtils.CreateDirectory ( context, tmpDir );

					//File exists option.
					if ( !args.IsTrue ( "OverwriteDownload" ) && ( FileUtils.FileExists ( fileToSave ) || FileUtils.FileExists ( destCheck ) ) && !fileSyncFlag )
					{
						throw new RSBException ( oper, "Can not download " + destFileName + ", it already exists in download folder." );
					}
					LogMessage ( "Downloading " + srcFileItemName + " to " + fileToSave + "..." );

					// Clearing Items makes Items[0] the result item of this download.
					Items.Clear ();
					args.Set ( LocalFileKey, fileToSave );
					args.Set ( context.GetInput ( "op:filename" ), srcFileItemName );
					context.Call ( context.GetInput ( "op:download" ), args.GetItem (), this, context.CreateItem (), null );
					if ( !FileUtils.IsNullOrEmpty ( op_log ) )
					{
						LogMessage ( ( (RSBItem) Items.PeekAt ( 0 ) ).GetAttr ( op_log ) );
					}
					LogMessage ( srcFileItemName + " was downloaded successfully." );

					// The remote delete runs right after a download that did not throw and before
					// the copy into destPath; any earlier exception skips it.
					if ( args.IsTrue ( "Delete" ) )
					{
						LogMessage ( "Deleting " + srcFileItemName + "..." );
						Items.Clear ();
						context.Call ( context.GetInput ( "op:delete" ), args.GetItem (), this, context.CreateItem (), null );
						LogMessage ( srcFileItemName + " was deleted successfully." );
					}

					string localName = FileUtils.GetFileName3 ( context, destFileName );
					destFileName = FileUtils.CombineRelativePath ( destPath, subDir );
					FileUtils.CreateDirectory ( context, destFileName );
					destFileName = FileUtils.CombineRelativePath ( destFileName, localName );
					// The copy into destPath happens only when Matches does not pair the staging
					// path with the final path.
					if ( !TextHelper2.Matches ( fileToSave, destFileName, 87, 96 ) )
					{
						if ( FileUtils.FileExists ( destFileName ) )
						{
							FileUtils.DeleteDirectory ( destFileName );
						}
						LogMessage ( "Moving " + fileToSave + " to " + destFileName + "..." );
						FileUtils.CopyFileIfNewer ( fileToSave, destFileName );
					}
					RunProcess ( context, args.Get ( CmdAfterRecvKey ), args.Get ( "CmdAfterRecvArgs" ), args );
					FireAfterDownloadEvent ( context, ProfileKey, args.Get ( ProfileNameKey ), destFileName, true, "" );
				}
				catch ( Exception ex )
				{
					hasError = true;
					FireAfterDownloadEvent ( context, ProfileKey, args.Get ( ProfileNameKey ), destFileName, false, FileUtils.ExceptionMessage ( ex ) );
					RunProcess ( context, args.Get ( CmdAfterRecvFailureKey ), args.Get ( CmdAfterRecvFailureArgsKey ), args );
					if ( IsActive )
					{
						LogMessage ( FileUtils.ExceptionMessage ( ex ) + FileUtils.ExceptionText ( ex ) );
					}
					else
					{
						LogMessage ( FileUtils.ExceptionMessage ( ex ) );
					}
					Err += "Error downloading file " + srcFileItemName + "\t" + FileUtils.ExceptionMessage ( ex ) + "\r\n";
				}
				finally
				{
					// Runs for success and failure alike, so each attempted file gets a transfer
					// log and one pushed item.
					OpenTransferLog ( context, LogSink, FileUtils.CombineRelativePath ( args.Get ( DirLogsKey ), ReceivedStatus ), destFileName, args.Get ( DirIncomingKey ), hasError );
					LogSink = new System.Text.StringBuilder ();
					context.PushItem ();
				}
			}

			////Delete the local files that are gone from the server.
			for ( int i = 0; i < fileItems.CountItems (); i++ )
			{
				FileUtils.DeleteDirectory ( fileItems.PeekAt ( i ).ToString () );
			}
		}

		/// <summary>
		/// Resolves both paths to absolute form and requires the full path to start with the root
		/// plus a trailing separator, ignoring case. The separator stops "C:\in" from accepting
		/// "C:\inbox\a.txt". An empty baseDir means the current directory.
		/// </summary>
		private static bool IsInsideFolder ( string baseDir, string path )
		{
			string root = System.IO.Path.GetFullPath ( string.IsNullOrEmpty ( baseDir ) ? "." : baseDir );
			string sep = System.IO.Path.DirectorySeparatorChar.ToString ();
			if ( !root.EndsWith ( sep ) )
			{
				root += sep;
			}
			string full = System.IO.Path.GetFullPath ( path );
			return full.StartsWith ( root, StringComparison.OrdinalIgnoreCase );
		}

		/// <summary>
		/// Does nothing when appPrefix is empty; otherwise it fires the event synchronously at "~/"
		/// + appPrefix + "/events/AfterDownload.rsb". Any failure, including a missing event
		/// service, goes to the log service if present and is never rethrown, so an event error
		/// never fails a download.
		/// </summary>
		private void FireAfterDownloadEvent ( RSBContext context, string appPrefix, string connection, string fileName, bool success, string errorMessage )
		{
			try
			{
				if ( appPrefix == null || appPrefix.Length == 0 )
				{
					return;
				}
				RSBItem item = context.CreateItem ();
				item.SetAttr ( "Connection", connection );
				item.SetAttr ( "Filename", fileName );
				item.SetAttr ( "Status", success ? "SUCCESS" : "FAIL" );
				if ( !string.IsNullOrEmpty ( errorMessage ) )
				{
					item.SetAttr ( "ErrorMessage", errorMessage );
				}
				RSBEventService eventService = context.GetService ( "event.service" ) as RSBEventService;
				if ( eventService != null )
				{
					eventService.FireEventSync ( "~/" + appPrefix + "/events/AfterDownload.rsb", item );
				}
				else
				{
					throw new RSBException ( "event", "Unable to load the event service." );
				}
			}
			catch ( Exception ex )
			{
				RSBLogService logService = context.GetService ( "log.service" ) as RSBLogService;
				if ( logService != null )
				{
					logService.LogError ( ex );
				}
			}
		}

		/// <summary>
		/// Callback for every context.Call that passes this object; it stores a copy of each fired
		/// item, not the fired instance, in Items.
		/// </summary>
		public void FireItem ( RSBItem item )
		{
			RSBItem copy = currentContext.CreateItem ();
			copy.CopyFrom ( item );
			Items.Add ( copy );
		}
	}
}
