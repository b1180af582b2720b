namespace QuadeRix
{
	internal partial class KeyRingIo
	{
		/// <summary>
		/// The options of an rsb:render: the input (x), output (e) and to (F) names, where to save
		/// the result (j), the attributes it copies (S), an error found while building (D), the
		/// input item (K), what to do on error (v), its label (M) and the finally block (R).
		/// </summary>
		internal sealed class RenderOptions
		{
			internal FormatParser x;
			internal FormatParser e;
			internal FormatParser F;
			internal FormatParser j;
			internal UntypedList S;
			internal string D;
			internal ChannelInfo K;
			internal string v;
			internal string M;
			internal ItemCallback R;
		}
	}
}
