namespace QuadeRix
{
	internal partial class KeyRingIo
	{
		/// <summary>
		/// The options of an rsb:render: the input, output and to names, where to save the result,
		/// its rsb:catch statements, an error found while building, the input item, what to do on
		/// error, its label and the finally block.
		/// </summary>
		internal sealed class RenderOptions
		{
			internal FormatParser Input;
			internal FormatParser Output;
			internal FormatParser To;
			internal FormatParser SaveAs;
			internal UntypedList CatchStatements;
			internal string ChildError;
			internal ChannelInfo InputItem;
			internal string OnError;
			internal string Label;
			internal ItemCallback FinallyHandler;
		}
	}
}
