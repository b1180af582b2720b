/*
 * Uploads a file into a port's send or receive folder. Exec checks the inputs and maps the folder
 * name to the port's folder. It then either writes base-64 content directly, as a plain file or as
 * a MimeMessage3 when a message id is given, or hands an HTTP upload to httpReceive. It ends by
 * echoing the inputs as one output item. The three static helpers at the end each wrap a single
 * library call.
 */
using System;

using System.IO;

using MelmeTro;
using QuadeRix;

namespace MelmeTro.PortOps {
public class SetFiles : RSBOperation {
  public string Info() {
    return @"<rsb:info desc='Upload unsent files.'><input name='portid'    description='The name of the port.'/><input name='folder'    description='The folder of the file.' values='Send,Receive'/><input name='filename'  description='The name of the file.'/><input name='messageid' description='The id of the message.'/><input name='inputname' description='The name of the file input tag.'/><input name='content'   description='The file contents.'/><input name='overwrite' description='Indicate whether overwrite the existing files.' def='false' values='true, false'/></rsb:info>";
  }

public void Exec(RSBContext ctx) {

	object portId = ctx.GetInput("portid"), fileName = ctx.GetInput("filename"), folder = ctx.GetInput("folder"), messageId = ctx.GetInput("messageid"), content;

	try {
	content = ctx.GetInput("content");
					
	bool  overwrite = FileUtils.ParseBool(ctx.GetInput("overwrite"), false);
        
	// Passes when inputname is set, or when portid, filename and folder are all set; messageid is
	// not checked here.
	if (!(!FileUtils.IsNullOrEmpty(ctx.GetInput("inputname")) ||
			!FileUtils.IsNullOrEmpty((string)portId) && !FileUtils.IsNullOrEmpty((string)fileName) && !FileUtils.IsNullOrEmpty((string)folder))) {
		throw new RSBException("SetFiles", "Invalid Request. PortId, Folder, Filename and MessageId are required.");
	}
					
		Port2 port = Port2.GetPort(DbHelper.ReadDataPath(ctx), (string)portId) as Port2;
		// Folder names compare case-insensitively; anything other than Send or Receive stops the
		// call.
		if (TextCodec.EqualsIgnoreCase((string)folder, "Send")) { 
			folder = port.GetSendFolder(); 
        } else if (TextCodec.EqualsIgnoreCase((string)folder, "Receive")) { 
            folder = port.GetReceiveFolder(); 
        } else { 
            throw new RSBException("SetFiles", TransferPump.ReplaceText<string, string, string>("Unknown Folder [", (string)folder, "].", '\u021F', '\u0214')); 
        }
           
		if (!FileUtils.IsNullOrEmpty((string)content)) {
            // With a message id the target is built from that id and ".eml", otherwise it is the
            // file name, inside the chosen folder.
            object targetFile = FileUtils.CombineRelativePath((string)folder, FileUtils.IsNullOrEmpty((string)messageId) ? (string)fileName : PathAndCryptoSupport.JoinPaths<string, string>((string)messageId, ".eml", 262, 289));
			// The folder root gets one trailing separator, and a target that resolves outside it,
			// such as "..\x", is rejected.
			string baseDir = Path.GetFullPath((string)folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			if (!Path.GetFullPath((string)targetFile).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase)) {
				throw new RSBException("SetFiles", "Invalid file name.");
			}
			if (FileUtils.FileExists((string)targetFile)) {
				// An existing target is removed only when overwrite is true; with the default of
				// false it is reported as an error instead.
				if (overwrite) {
					FileUtils.DeleteDirectory((string)targetFile); 
				} else {
    						
					throw new RSBException("SetFiles", TransferPump.ReplaceText<string, string, string>("[", FileUtils.GetPathName((string)targetFile), "] already exists.", '\u02FC', '\u02F7'));
				}
			}
            
			FileUtils.EnsureDirectory((string)folder);                    
			if (FileUtils.IsNullOrEmpty((string)messageId)) {
				FileUtils.WriteAllBytes(ctx, FileUtils.Base64DecodeStandard((string)content), (string)targetFile);                        
			} else {
				MimeMessage3 msg = new MimeMessage3(messageId as string);                            	
				msg.SetFileName((string)fileName);
				
				// Decoded content goes into the message's content stream, which is closed in
				// finally even if the write fails, before the message is saved to the folder.
				Stream os = msg.GetContentStream() as Stream;
        if (os != null) {
          try {
            byte[] output = FileUtils.Base64DecodeStandard(content as string);					
            RsaPublicKeyDecoder.WriteToStream<Stream>(os, output, 0, output.Length, 588, 633);
          } finally {
            IoHelper.CloseStream<Stream>(os, '\u01BC', 439);
          }
        } else {
          throw new RSBException("SetFiles", "Can't get Output Stream.");
        }

				msg.SaveRaw((string)folder);
			}
		} else if (!FileUtils.IsNullOrEmpty(ctx.GetInput("inputname"))) {
			FileUtils.EnsureDirectory((string)folder);
			RSBItem inItem = ctx.CreateItem();
			inItem.SetAttr("inputname#", ctx.GetInput("inputname"));
			inItem.SetAttr("path#", (string)folder);
			ctx.Call("httpReceive", inItem);
		}
	
	ctx.SetOutput("portid", (string)portId);
	ctx.SetOutput("filename", (string)fileName);
	// Only the name part of the resolved folder is reported.
	ctx.SetOutput("folder", FileUtils.GetPathName((string)folder));
	ctx.SetOutput("messageId", (string)messageId);
		
	ctx.PushItem();
	} catch (System.Exception ex) {
    // Every failure is rethrown with only its message carried over.
    throw new RSBException("SetFiles", FileUtils.ExceptionMessage(ex));
	}
}

	/// <summary>
	/// Returns the entry with the given name from settings cast to
	/// ConnectionStringSettingsCollection; the two key arguments are not used.
	/// </summary>
	internal static object b<T0, T1>(T0 settings, T1 name, int key1, int key2) where T0 : class where T1 : class
	{
		return (settings as System.Configuration.ConnectionStringSettingsCollection)[name as string];
	}
	/// <summary>
	/// Returns the address's IPv6 scope id; the key arguments are not used.
	/// </summary>
	internal static long ReadScopeId(System.Net.IPAddress address, int key1, char key2) { return address.ScopeId; }
	/// <summary>
	/// Hashes the stream with the given algorithm, reading from its current position to the end.
	/// </summary>
	internal static byte[] ComputeStreamHash<T0, T1>(T1 algorithm, T0 stream, int key1, int key2) where T0 : System.IO.Stream where T1 : System.Security.Cryptography.HashAlgorithm { return algorithm.ComputeHash(stream); }
}
}
