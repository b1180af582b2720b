namespace ZipOpsc
{
	/// <summary>The fields ZipEntry keeps in its holder x.</summary>
	internal sealed class EntryOptions
	{
		internal string s;
		internal int J;
		internal int v;
		internal int f;
		internal long X;
		internal long m;
		internal bool K;
		internal bool A;
		internal int H;
		internal int d;
		internal int T;
		internal bool P;
		internal byte[] E;
		internal int B;
	}
}
