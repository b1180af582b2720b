using System;
using System.IO;
using MelmeTro;

namespace QuadeRix {
	/// <summary>
	/// Base of the handlers that write the call's input item to a file format and read a file back
	/// into the output item (VCardHandler is one).
	/// </summary>
	internal abstract class ContentWriter {
		internal RSBContext Context;
		protected ObjectTable Params = new ObjectTable();
		protected string lastKey = "";
		public Exception LastError;

		public abstract void Reset ();
		public abstract void WriteCard (StreamWriter Q);
		public abstract void ReadCard (StreamReader Q);

		/// <summary>
		/// The handler of the call's "format" input, reset and bound to the call. VCARD is the one
		/// format 017 holds a handler for; any other is refused as unsupported.
		/// </summary>
		internal static ContentWriter b (RSBContext context) {
			if (context == null)
				throw new RSBException("mirorel:context", "The context cannot be null.");
			string format = ((string)context.GetInput("format") ?? "").Trim();
			if (!string.Equals(format, "VCARD", StringComparison.OrdinalIgnoreCase))
				throw new RSBException("mirorel:format", "Unable to read the item from the file. The format of the file is not supported.");
			ContentWriter handler = new VCardHandler();
			handler.Reset();
			handler.Context = context;
			return handler;
		}

		protected RSBContext GetInput () {
			return Context;
		}

		protected void ClearOutputItem () {
			Context.GetOutputItem().ClearAttrs("*");
		}
	}
}
