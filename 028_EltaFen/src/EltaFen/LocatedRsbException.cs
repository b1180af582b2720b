/*
 * RSBException that records where a node sits in its source file. FormatLocation builds the file
 * and line text that is passed to the base constructor. The constructor stores the same file name
 * and line in FileName and LineNumber, along with the node. The line is node.lineNumber minus
 * source.JS, so a lineNumber of 42 with a JS of 10 gives 32.
 */
using MelmeTro;
using EltaFen;

namespace EltaFen
{
	internal class LocatedRsbException : RSBException
	{
		/// <summary>
		/// Returns an empty string when node, its source or source.ana is null. In that case the
		/// base constructor gets no location text.
		/// </summary>
		private static string FormatLocation(ConfigNode node)
		{
			string location = "";
			bool flag = node != null && node.source != null && node.source.ana != null;
			if (flag)
			{
				location = SoapResponseWriter.ConcatArgs(new object[]
				{
					"\n File: ",
					ValueConverter.bx(node.source.ana),
					"\n Line: ",
					node.lineNumber - node.source.JS
				}, 'ɢ', 563) as string;
			}
			return location;
		}

		internal string FileName = "";

		internal int LineNumber = 0;

		internal ConfigNode SourceNode;

		internal LocatedRsbException(string code, string message, ConfigNode node) : base(code, message, LocatedRsbException.FormatLocation(node))
		{
			// Only node.source is checked here, so FileName and LineNumber can be set even when
			// the message has no location text.
			bool flag = node != null && node.source != null;
			if (flag)
			{
				this.FileName = ValueConverter.bx(node.source.ana);
				this.LineNumber = node.lineNumber - node.source.JS;
			}
			this.SourceNode = node;
		}
	}
}
