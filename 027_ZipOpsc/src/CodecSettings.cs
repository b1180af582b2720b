namespace ZipOpsc
{
	/// <summary>The fields CodecStream keeps in its holder settings.</summary>
	internal sealed class CodecSettings
	{
		internal int F;
		internal int bw;
		internal string v;
		internal bool n;
		internal int q;
		internal long T;
		internal int y;
		internal int M;
		internal int k;
		internal bool W;
		internal string J;
	}
}
