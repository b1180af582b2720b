/*
 * Lists the log files kept under one port's received, sent and async MDN folders, pushing one
 * output item per file. Exec chooses the folders from the direction input and narrows them to
 * message folders named by MessageId inputs when any are given. It then hands each message folder,
 * and each entry inside it, to GetLogDetails, which applies the Type filter and writes the
 * outputs. IsInsideFolder stops MessageId values from resolving outside the folder being searched,
 * and any failure in the scan is rethrown as an RSBException.
 */
using System;
using System.IO;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.PortOps
{
	public class GetTransactionDetails : RSBOperation
	{
    	public string Info()
    	{
    		return @"<rsb:info desc='Gets the transaction log.'>" +
					"<input name='PortId' description='The id of the partner.' required='true'/>" +
					"<input name='MessageId' description='The message Id.'/>" +
					"<input name='direction' description='The direction of the file transaction.' values='Send,Receive'/>" +
					"<input name='Type' description='The type of the log file.'/>" +
					"<input name='IncludeContent'  description='Whether to return the content of the log file.' values='True,False' def='False'/>" +
					"<output name='TimeCreated'    description='The time the log file was created.'/>" +
					"<output name='Type'           description='The type of the log file.'/>" +
					"<output name='File'           description='The name of the log file.'/>" +
					"<output name='Path'           description='The path of the log file.'/>" +
					"<output name='Content'        description='The Base64 encoded content of the log file.'/>" +
   					"</rsb:info>";
    	}

        /// <summary>
		/// Gets the transaction log.<para/>
		/// </summary>
        public void Exec(RSBContext context)
        {
			var username = DbHelper.ReadDataPath(context);
			var portId = context.GetInput("portid");
			var direction = context.GetInput("direction");
			var transactionType = context.GetInput("type");
			var includeContent = FileUtils.ParseBool(context.GetInput("includecontent"), false);
			TypedList<string> messageIdFilters = null;
			// A null list means no MessageId filter; otherwise every given value is kept in input
			// order, including empty ones, which are passed over when paths are built.
			if(context.GetInputCount("messageid") > 0)
			{messageIdFilters = new TypedList<string>();
				for(int i=0; i < context.GetInputCount("messageid"); i++)
				messageIdFilters.Add(context.GetInput("messageid",i));}
			var ep = Port2.GetPort(username, portId);
			var logType = new TypedList<string>();
			var snd = ep.GetSentSubfolder();

			var rcv = ep.GetReceivedSubfolder();
			var ass = ep.GetAsyncMdnFolder();

			// Receive selects only the received folder and Send selects the sent and async MDN
			// folders; with no direction all three are searched, and any other value leaves the
			// list empty so nothing is output.
			if(!FileUtils.IsNullOrEmpty(direction))
			{if(TextCodec.EqualsIgnoreCase(direction, "Receive"))
					logType.Add(rcv);else if(TextCodec.EqualsIgnoreCase(direction, "Send"))
				{logType.Add(snd);
					logType.Add(ass);}}else{
				logType.Add(rcv);
				logType.Add(snd);
				logType.Add(ass);}
			try
			{
				for(int x=0; x < logType.CountItems(); x++)
				{
					var messagedir = logType.PeekAt(x);
					var asynchFolder = false;
					if(!FileUtils.FileExists(messagedir))
					continue;

					// The reported direction comes from the folder being scanned rather than the
					// input, so an unfiltered search reports Receive for received logs and Send
					// for both sent and async MDN logs.
					if(TextCodec.EqualsIgnoreCase(messagedir, rcv))
						direction = "Receive";
					else
						direction = "Send";
					if(TextCodec.EqualsIgnoreCase(messagedir, ass))
						asynchFolder = true;

					string[] logDirectories = null;
					if (messageIdFilters == null)
						logDirectories = FileUtils.SplitStringStrict(messagedir, "*");
					else
					{
						// Each slot matches the filter at the same index; slots for empty ids, or
						// for ids that resolve outside the folder, stay null.
						logDirectories = new string[messageIdFilters.CountItems()];
						for(int i = 0; i < messageIdFilters.CountItems(); i++)
						{
							if(!FileUtils.IsNullOrEmpty(messageIdFilters.PeekAt(i)))
							{
								var candidate = FileUtils.CombineRelativePath(messagedir, messageIdFilters.PeekAt(i));
								if(IsInsideFolder(messagedir, candidate))
									logDirectories[i] = candidate;
							}
						}
					}
			        foreach(string logDirectory in logDirectories)
					{
					    if(!FileUtils.FileExists(logDirectory)){
					        continue;
						}
						// The message folder is read first with no prefix, then each entry inside
						// it is read with that entry's name and a space as the prefix, so the Type
						// output tells nested logs apart.
						GetLogDetails(context,logDirectory,portId,direction,transactionType,asynchFolder,includeContent,"");
						
						foreach(string d in FileUtils.SplitStringStrict(logDirectory, "*"))
					        GetLogDetails(context,d, portId, direction,transactionType, asynchFolder, includeContent, FileUtils.GetPathName(d) + " ");
					}
			    }
			}catch(Exception ex){throw new RSBException("GetTransactionDetails",FileUtils.ExceptionMessage(ex));}
        }

		/// <summary>
		/// Resolves both paths to absolute form and checks, ignoring case, that the candidate
		/// starts with the base plus a trailing separator. For base /data/in, the id ../out gives
		/// /data/out and fails, and the id . gives /data/in itself, which also fails because the
		/// separator is required. The separator also keeps /data/inbox from matching /data/in. Any
		/// exception during resolution counts as outside.
		/// </summary>
		private static bool IsInsideFolder(string baseDir, string path)
		{
			try
			{
				var root = Path.GetFullPath(baseDir);
				if(!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
					root += Path.DirectorySeparatorChar;
				var full = Path.GetFullPath(path);
				return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
			}
			catch(Exception)
			{
				return false;
			}
		}

		private void GetLogDetails(RSBContext context,String messagedir,String portId,String direction,String transactionType,bool asynchFolder, bool includeContent, String msgId)
		{
			if(FileUtils.FileExists(messagedir))
    		{
				// MessageId output is the folder's own name, not the prefix passed in.
				var messageId = FileUtils.GetPathName(messagedir);
				String[] children = FileUtils.SplitString(messagedir, "*"); 
				foreach(String child in children)
				{
					
					// Skips the child whose file name equals the folder's own file name.
					if(string.Equals(FileUtils.GetFileName3(context, child), FileUtils.GetFileName3(context, messagedir)))
					continue;
					
					
					// The type is the prefix plus the file kind, with Async put in front for async
					// MDN folders. A prefix of ab plus a space and a kind K in an async folder
					// therefore gives Async ab K, and a non-empty Type input must wildcard-match
					// that whole string.
					var log = msgId + As2Connector.GetFileKind(child);
					if(asynchFolder)
					log = "Async " + log;
					if(!FileUtils.IsNullOrEmpty(transactionType) && !WildcardMatcher2.IsMatch(log, transactionType))
					continue;
					
					context.SetOutput("portid", portId);
					context.SetOutput("messageid", messageId);
					context.SetOutput("direction", direction);
					context.SetOutput("path", child);
					context.SetOutput("file", FileUtils.GetFileName3(context, child));
					context.SetOutput("type", log);
					context.SetOutput("timecreated", As2Connector.WrapFileInfo(child).FormatWith("s"));
					// File bytes are read and Base64-encoded only when IncludeContent is true, so
					// the default listing never opens file contents.
					if(includeContent)
                        context.SetOutput("content", FileUtils.Base64EncodeToString(FileUtils.ReadAllBytes(context, child)));
					// Ends the current output row, so each child becomes its own item.
					context.PushItem();
					}
			}
		}
		internal static void SetLocalPhoneNumber<T0, T1>(T0 entry, T1 value, int key, char seed) where T0 : nsoftware.Sys.Internal.Public.RASENTRY where T1 : class { entry.szLocalPhoneNumber = (string)(object)value; }
	}
}
