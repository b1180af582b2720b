/*
 * Copies one stored message or file from a source port's sent or receive folder into a destination
 * port's send folder. Exec reads its inputs and resolves both ports from the data path. It derives
 * the source file name, which comes from the message id when a message-format port is read in the
 * Receive direction, and checks that this name stays inside the source folder. It then loads the
 * file as a MimeMessage3, applies the duplicate policy and saves it at the destination. Info lists
 * the same inputs for callers.
 */
using System;
using System.IO;
using System.Security.Principal;

using MelmeTro;
using QuadeRix;

namespace MelmeTro.PortOps {
public class SendToPort : RSBOperation  {
		/// <summary>The most characters an encoding makes of a number of bytes; the last two arguments are not used.</summary>
		internal static int CalcMaxCharCount<T0>(T0 encoding, int byteCount, int key1, int key2) where T0 : System.Text.Encoding
		{
			// The result is an upper bound for the encoding, not the number of characters a given
			// byte sequence decodes to.
			return encoding.GetMaxCharCount(byteCount);
		}


public string Info() {
  return "<rsb:info desc='Implement SendToPort.'>" +
"<input  name='portid'  desc='The source port id.' required='true' />" +
"<input  name='port'  desc='The destination port id.' required='true' />" +
"<input  name='direction'  desc='The direction of message.' values='Send, Receive' required='true' />" +
"<input  name='messageid'  desc='The id of message.'/>" +
"<input  name='filename'  desc='The name of file.'/>" +
"<input  name='duplicate'  desc='The action when the file already exists in the destination.' values='rename, overwrite, fail' def='rename'/>" +
"</rsb:info>";
}

public void Exec(RSBContext ctx) {
	object portId = ctx.GetInput("portid");
	object destPortId = ctx.GetInput("port");
	object msgId = ctx.GetInput("messageid");
	object fileName = ctx.GetInput("filename");
	object direction = ctx.GetInput("direction");
	object dup = ctx.GetInput("duplicate");

	Port2 port = Port2.GetPort(DbHelper.ReadDataPath(ctx), (string)portId) as Port2;
	Port2 destPort = Port2.GetPort(DbHelper.ReadDataPath(ctx), destPortId as string) as Port2;

	// Only a direction matching "Send" picks the sent folder; any other value, "Receive" included,
	// reads from the receive folder.
	string dir = TextHelper2.Matches<string, string>((string)direction, "Send", 604, 619) ? port.GetSentFolder() : port.GetReceiveFolder();
	
    // A Receive request on a message-format port is addressed by message id, so the file name is
    // built from the id and ".eml" and any filename input is ignored; every other case needs
    // filename.
    if (TextHelper2.Matches<string, string>(direction as string, "Receive", 390, 433) && port.IsMessageFormat()) {
        if (FileUtils.IsNullOrEmpty(msgId as string)) {
            throw new RSBException("RSBSendKeyWord", "Message ID can't be null or empty");
        } else {
            fileName = PathAndCryptoSupport.JoinPaths<string, string>(msgId as string, ".eml", 876, 843);
        }
    } else if (FileUtils.IsNullOrEmpty(fileName as string)) {
        throw new RSBException("RSBSendKeyWord", "Filename can't be null or empty");
    }
        
    // An empty filepath defaults to dir, so the check below passes; a filepath that does not match
    // dir skips all the work and raises no error.
    string fpath = FileUtils.DefaultIfEmpty(ctx.GetInput("filepath"), dir);

    if (TextHelper2.Matches<string, string>(fpath, dir, 498, 458)) {
        string tmp = FileUtils.CombineRelativePath(dir, (string)fileName);
        // The root gets exactly one trailing separator, so "C:\ports\Sent" becomes
        // "C:\ports\Sent\" and a sibling such as "C:\ports\Sent2\x" fails the prefix test; a name
        // like "..\x" that resolves outside the root is rejected.
        string rootDir = Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        if (!Path.GetFullPath(tmp).StartsWith(rootDir, StringComparison.OrdinalIgnoreCase)) {
            throw new RSBException("RSBSendKeyWord", "Invalid filename.");
        }
        if (FileUtils.FileExists(tmp)) {
            MimeMessage3 src = MimeMessage3.LoadMessage((string)portId, tmp) as MimeMessage3;
            // The destination name follows the source port's format: the message id with ".eml",
            // or the stored file name.
            string afile = destPort.GetSendFolder();
            if (port.IsMessageFormat()) {
                afile = FileUtils.CombineRelativePath(afile, PathAndCryptoSupport.JoinPaths<string, string>(src.GetMessageId(), ".eml", 971, 1004));
            } else {
                afile = FileUtils.CombineRelativePath(afile, src.GetFileName());
            }

        if (FileUtils.FileExists(afile)) {
            if (FileUtils.EqualsIgnoreCase(dup as string, "rename")) {
                if (port.IsMessageFormat()) {
                    char ch = 'A';
                    bool exists;
                    do {
                        // Each pass rebuilds the id from its current value, "-" and the letter ch,
                        // then moves ch to the next letter; because the changed id feeds the next
                        // pass, suffixes build up until no such .eml exists in the destination
                        // send folder.
                        src.SetMessageId(Asn1BitString.JoinValues<object, object, object>(src.GetMessageId(), "-", ch, 455, 423));
                        ch++;
                        exists = FileUtils.FileExists(FileUtils.CombineRelativePath(destPort.GetSendFolder(), PathAndCryptoSupport.JoinPaths<string, string>(src.GetMessageId(), ".eml", 764, 731)));
                    } while (exists);
                } else {
                    try {
                        // For plain files the new name comes from ResolveTemplatePath against the
                        // destination send folder, keeping only the name part; an IOException is
                        // rethrown as RSBException with the original as inner exception.
                        object tmp1 = FileUtils.ResolveTemplatePath(ctx, src.GetFileName(), destPort.GetSendFolder());
                        src.SetFileName(FileUtils.GetPathName(tmp1 as string));
                    } catch (IOException e) {
                        throw new RSBException("RSBSendKeyWord", FileUtils.ExceptionMessage(e), e);
                    }
                }
            } else if (FileUtils.EqualsIgnoreCase(dup as string, "overwrite")) {
                FileUtils.DeleteDirectory(afile);
            } else {
                throw new RSBException("RSBSendKeyWord", "File [" + (port.IsMessageFormat() ? src.GetFileName() : PathAndCryptoSupport.JoinPaths<string, string>(src.GetMessageId(), ".eml", 569, 542)) + "] exists in " + destPort.GetPortId() + ".");
            }
        }

        // The raw flag follows whether the source port is message-format.
        src.SaveWithRawOption(destPort.GetSendFolder(), port.IsMessageFormat());
    		} else {
    			throw new RSBException("RSBSendKeyWord", "Message or File doesn't exist.");

    		}
    	}
	
}
}
}
