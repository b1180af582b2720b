/*
 * Adds or replaces headers on a stored message. Exec finds the message by port, direction and id,
 * gathers every header:* input, merges each into the message's header values under the duplicate
 * rule, and saves the message back to its source path.
 */
using System.Collections;

using MelmeTro;
using QuadeRix;

namespace MelmeTro.PortOps {
public class SetMessageHeader : RSBOperation {
public string Info() {
  return "<rsb:info desc='Sets the Message Headers.'>" +
"<input name='PortId'    desc='The id of the partner.' required='true'/>" +
"<input name='MessageId' desc='The message Id.' required='true'/>" +
"<input name='Direction' desc='The direction of the file transaction.' values='Send, Receive' required='true'/>" +
"<input name='Header:*'  desc='The headers.'/>" +
"<input name='Duplicate' desc='The action when the header already exists.' values='Append, Overwrite' def='Append'/>" +
"</rsb:info>";  
}

public void Exec(RSBContext ctx) {
	 
	PortBase2 port = Port2.GetPort(DbHelper.ReadDataPath(ctx), ctx.GetInput("portid"));
	
	object msgId = ctx.GetInput("messageid");
        object direction = ctx.GetInput("direction");

	object folder = ((Port2)port).GetSendFolder();
	// Only "Receive" switches to the receive folder; any other direction, a missing one included,
	// uses the send folder.
	if (FileUtils.EqualsIgnoreCase(direction as string, "Receive")) {
	
		folder = ((Port2)port).GetReceiveFolder();

	}
	
    string msgIdText = msgId as string;
    // A message id containing a slash or backslash, or in rooted form, is rejected so the .eml
    // path stays inside the folder.
    if (msgIdText != null && (msgIdText.IndexOf('/') >= 0 || msgIdText.IndexOf('\\') >= 0 || System.IO.Path.IsPathRooted(msgIdText))) {
      throw new RSBException("SetMessageHeader", "Invalid message id.");
    }
    object f = MimeMessage3.LoadMessage(((Port2)port).GetPortId(), FileUtils.CombineRelativePath((string)folder, PathAndCryptoSupport.JoinPaths<string, string>((string)msgId, ".eml", 781, 810)));

    if (!(f is MimeMessage3)) {
      throw new RSBException("SetMessageHeader", TransferPump.ReplaceText<string, string, string>("Can't find Message [", (string)msgId, "].", '\u0231', '\u023A'));
    }

	object attrs = ctx.GetInputItem().ListAttrs("header:*");
	// Without any header:* input the message is loaded but never saved.
	if (attrs is string[] && ((string[])attrs).Length > 0) {
		for (int i=0; i< ((string[])attrs).Length ; i++) {		
			
			if (!FileUtils.IsNullOrEmpty(((string[])attrs)[i]) && EncodeStream.GetStringLength<string>(((string[])attrs)[i], 587, 636) > 7) { 
				
				// Drops the 7-character "header:" prefix, so "header:Subject" updates Subject;
				// attributes of 7 characters or fewer are skipped.
				string headerName = OpmlReader.SliceFrom<string>(((string[])attrs)[i], 7, 230, 232);
			    
		        object values = (f as MimeMessage3).GetHeaderValues(headerName);
			        
			        // Existing values are kept only when they form a TypedList and duplicate is
			        // not Overwrite; otherwise a new empty list replaces them.
			        if (!(values is TypedList<string> && !FileUtils.EqualsIgnoreCase(ctx.GetInput("duplicate"), "Overwrite"))) { 
				        values = new TypedList<string>();
				} 

				// Every value given for a repeated header input is passed to CollectState together
				// with the list.
				for (int j=0; j<ctx.GetInputCount(((string[])attrs)[i]); j++) { 
				    SessionHandler.CollectState<ArrayList, object>(values as TypedList<string>, ctx.GetInput(((string[])attrs)[i], j), 538, 639);
				}
	
				(f as MimeMessage3).SetHeaderValues(headerName, values as TypedList<string>);

			}
		}

		((MimeMessage3)f).SaveRaw(FileUtils.NormalizePath(((MimeMessage3)f).GetSourcePath()));		
	}
}

internal sealed class HeaderPayload {
	internal string Name;
	internal string Value;
	internal int Length;
	internal string Folder;
	internal string PortId;
	internal byte[] Data;
}

internal sealed class HeaderState {
	internal OutputBuffer Context;
}
}
}
