/*
 * Deletes one file from a port's send or receive folder after mapping the folder name and
 * confirming with IsInsideFolder that the path stays within it. Files ending in .eml must also
 * match the file name stored in the message. Any failure, including the checks' own errors, is
 * rethrown as a DeleteFiles RSBException.
 */
using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;

using MelmeTro;
using MelmeTro.PortOps;
using QuadeRix;

namespace MelmeTro.PortOps 
{
	public class DeleteFiles: RSBOperation 
	{	
		public string Info ()
		{
			return @"<rsb:info desc='Delete unsent files.'><input name='portid'   description='The id of the port.' required='true'/><input name='folder'   description='The folder of the file.' values='Send,Receive'/><input name='filename' description='The name of the file.'/><input name='messageid' description='The id of the file.'/></rsb:info>";
		} // Info
		
		public void Exec(RSBContext pContext)
		{								
			try
			{
				var portid = pContext.GetInput("portid");
				var dir = pContext.GetInput("folder");
				var filename = pContext.GetInput("filename");
				var messageid = pContext.GetInput("messageid");

				// messageid must be present but may be empty; portid, filename and folder must be
				// non-empty.
				if(FileUtils.IsNullOrEmpty(portid)
					|| FileUtils.IsNullOrEmpty(filename)
					|| FileUtils.IsNullOrEmpty(dir)
					|| ((string)messageid) == null)
				{
					throw (new RSBException("SetFiles", "Invalid Request. PortId, Folder, Filename and MessageId are required."));
				}
				
				string dirpath = DbHelper.ReadDataPath(pContext);
				var port = Port2.GetPort(dirpath, (string)portid);
				
				if(TextCodec.EqualsIgnoreCase((string)dir, "Send"))
				{
					dir = port.GetSendFolder();
				}
				else if(TextCodec.EqualsIgnoreCase((string)dir, "Receive"))
				{
					dir = port.GetReceiveFolder();
				}
				else
				{
					throw( new RSBException("SetFiles", "Unknown Folder [" + dir + "]."));
				}
				
				// Delete Unsent.
				string file = FileUtils.CombineRelativePath(dir, FileUtils.IsNullOrEmpty((string)messageid) ? (string)filename : ((string)messageid + ".eml"));
				// A non-empty message id selects "<messageid>.eml", otherwise the filename input
				// is used; a path resolving outside the folder, such as "../x", is refused.
				if(!IsInsideFolder((string)dir, file))
				{
					throw (new RSBException("DeleteFiles", "Can't find file."));
				}
				if(FileUtils.FileExists(file))
				{
					var ext = FileUtils.ToStringOrEmpty(file);						
					if(TextCodec.EqualsIgnoreCase(ext, ".eml"))
					{
						var reader = MimeMessage3.LoadMessage(port.GetPortId(), file);
						// The filename input must match the name stored in the message, so a
						// message id alone cannot remove a different file.
						if(!TextHelper2.Matches<string, string>(filename as string, reader.GetFileName(), 178, 133))
						{
							throw (new RSBException("DeleteFiles", "Can't find file."));
						}
						reader.Reset();
					}
					else
					{
						FileUtils.DeleteDirectory(file);
					}
				}
				else
				{
					throw (new RSBException("DeleteFiles", "Can't find file."));
				}
			}
			catch( Exception ex )
			{
				throw( new RSBException("DeleteFiles", FileUtils.ExceptionMessage(ex)));
			}
		} // Exec

		/// <summary>
		/// The root gets exactly one trailing separator, so "/data/send" accepts "/data/send/a.eml"
		/// but not "/data/sendx/a"; an empty folder means the current directory and case is
		/// ignored.
		/// </summary>
		private static bool IsInsideFolder(string folder, string path)
		{
			var root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
				.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			var full = Path.GetFullPath(path);
			return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}
	} // class DeleteFiles	
} // namespace MelmeTro.PortOps
