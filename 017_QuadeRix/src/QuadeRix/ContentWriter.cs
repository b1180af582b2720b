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

		protected RSBContext GetInput () {
			return Context;
		}

		protected void ClearOutputItem () {
			Context.GetOutputItem().ClearAttrs("*");
		}
	}
}
