namespace QuadeRix
{
	/// <summary>Holds ImapClient's settings and the state of the message it works on.</summary>
	internal static class ImapClientData
	{
		/// <summary>
		/// The mailbox, message set, flags, message headers and text, byte range, lists and options of
		/// an ImapClient session, each set by the constructor and read by its members.
		/// </summary>
		internal sealed class ImapSettings
		{
			internal string o;
			internal int gxl;
			internal string N;
			internal string l;
			internal string W;
			internal string H;
			internal string J;
			internal string b;
			internal int M;
			internal ElementList V;
			internal string R;
			internal string P;
			internal string F;
			internal string C;
			internal string A;
			internal string g;
			internal long K;
			internal ByteBuffer5 I;
			internal string q;
			internal string T;
			internal string S;
			internal string Y;
			internal bool e;
			internal bool U;
			internal bool x;
			internal bool z;
			internal bool @do;
			internal long dd;
			internal long dN;
			internal bool dl;
			internal bool dW;
			internal string dH;
			internal IMetadataWriter dJ;
			internal int db;
			internal ElementList dM;
			internal ElementList dV;
			internal bool dR;
			internal MultiFormatCodec dP;
			internal bool dF;
		}
	}
}
