/*
 * Implements a script-signing operation. Info returns the XML description of its inputs and
 * outputs. Exec takes the script text from the data input, or from the file named by the file
 * input when data is absent. It then parses the text, signs it with the given key, signature type
 * and other data, and pushes one item holding the signed text, the signature and the script's
 * process name. The two static helpers pass straight through to File.Open and Convert.ToUInt16 and
 * ignore their trailing integer arguments.
 */
using System;
using System.IO;
using shared30l;
using MelmeTro;

namespace MelmeTro.BeldeVio
{
	public class SignScript: RSBOperation
	{
		internal String    PendingName = null;
		internal RSBContext Context = null;

		public String Info()
		{
			String info = RandomSource.JoinParts("<rsb:info desc='Adds a digital signature to the RSBScript.' treatas='list'>", ScriptHelpers.RsbNamespaceDeclaration,
				"<input name=key desc='The key used to be used to sign.' req='true'/>" +
				"<input name=sigtype desc='The type of the signature.' def='hash-exact'/>" +
				"<input name=file desc='The filename of the script. If data is specified the filename is ignored.'/>" +
				"<input name=data desc='The data to be signed.'/>" +
				"<input name=other desc='Other data (like time stamp etc.) included in the signature.'/>" +
				"<output name=data desc='The signed script.'/>" +
				"<output name=hash desc='The hash computed for the script.'/>" +
				"</rsb:info>", 152, 237);
			return info;
		}


		public void Exec(RSBContext ctx)
		{
			// Stored so that other members can reach the current context; each call to Exec
			// overwrites it.
			Context = ctx;
			String sigType     = ctx.GetInput("sigtype");
			String data     = ctx.GetInput("data");
			String file     = ctx.GetInput("file");
			String key     = ctx.GetInput("key");
			String other = ctx.GetInput("other");

			// With neither input there is nothing to sign, so the operation stops with an
			// RSBException before any parsing.
			if(data==null && file==null)
				throw new RSBException("rsbSignScript", "Either data or file must be specified to sign a script.");

			// When both inputs are given the file is never read, because data takes precedence.
			if(data==null && file!=null)
				data = WebUtils.ReadFileText(ctx, file);

			ScriptParser parser = new ScriptParser(null);
			parser.Parse(null, null, data, null, null);
			// Sign works on the script that Parse just loaded, so the two calls must stay in this
			// order. GetSignature and Script are read from the same parser afterwards.
			String signedData = parser.Sign(sigType, key, other);
			// All outputs are set before PushItem, which emits them together as a single item.
			ctx.SetOutput("hash", parser.GetSignature());
			ctx.SetOutput("hashsemantic", parser.Script.GetProcessName());
			ctx.SetOutput("data", signedData);
			ctx.PushItem();
		}

		internal static FileStream OpenFileStream(string path, FileMode mode, FileAccess access, FileShare share, int a, int b)
		{
			return File.Open(path, mode, access, share);
		}

		internal static ushort ToUShort(object value, int a, int b)
		{
			return Convert.ToUInt16(value);
		}
	}
}
