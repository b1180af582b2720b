using System.Runtime.InteropServices;

namespace QuadeRix
{
	internal sealed class SessionAdapter : ResponseReader
	{
	    public SessionAdapter(object owner, object config) : base(owner, config)
		{
		}

		// The JSON reader's settings and calls by the names RemoteConnection uses: BuildDOM (q, c),
		// TransferredData (dB parses the given data as a response), XChildren (L), XElement (U),
		// XErrorPath (I, j), XParent (P), XPath (w), XSubTree (n), XText (A), HasXPath (L) and Reset (b).
		public bool q() { return IsComplete(); }
		/// <summary>
		/// Members marked new hide base members of the same name. A call through a base-class
		/// reference still reaches the base member, not these.
		/// </summary>
		public new void c(bool value) { SetIgnoreWhitespace(value); }
		/// <summary>
		/// The bytes are decoded with timeoutWaiter before WriteText, so dB takes raw response
		/// data.
		/// </summary>
		public void dB(byte[] value) { WriteText(timeoutWaiter.DecodeBytes(value)); }
		public new ElementList L() { return GetAttributes(); }
		public bool L(string path) { return CheckOption(path); }
		public new string U() { return GetCurrentName(); }
		public string I() { return GetPendingText(); }
		public new void j(string value) { SetPendingText(value); }
		public string P() { return GetTagName(); }
		public new string w() { return GetCurrentValue(); }
		public new void w(string path) { SetCurrentValue(path); }
		public string n() { return GetLabel(); }
		public string A() { return GetErrorMessage(); }
		public void b() { Initialize(); }
	
	    #region Nested Types
	
	    [StructLayout(LayoutKind.Auto)]
	    internal struct SessionEntry
		{
		    internal SshCommandChannel Key;
		    internal IPublicStreamSink Value;
		}
	    #endregion
	}
}
