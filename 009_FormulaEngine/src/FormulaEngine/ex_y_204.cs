/*
 * Script error types built on RSBException. LocatedScriptException appends a file and line text to
 * the exception details and keeps the same data in fields; its subclasses fix the code and message
 * for break and continue cases, and the other types cover read-only items and copy another
 * RSBException's code, message and details.
 */
using System;
using MelmeTro;
namespace FormulaEngine
{
	/// <summary>
	/// Script exception that carries the file and line of the script node that caused it.
	/// </summary>
	internal class LocatedScriptException: MelmeTro.RSBException
	{
		/// <summary>
		/// FormatLocation runs as a base constructor argument, before the fields below are set. The
		/// line is the node's ordinal minus the document's cqz value.
		/// </summary>
		internal LocatedScriptException(string code, string message, XmlNode node): base(code, message, LocatedScriptException.FormatLocation(node))
		{
			bool missing = node == null || node.document == null;
			if (!missing) {
				this.Location = RequestHelpers.GetResolvedFileName (node.document.crb);
				this.LineNumber = node.ordinal - node.document.cqz;
			}
			this.SourceNode = node;
		}
		internal string Location = "";
		internal int LineNumber = 0;
		internal XmlNode SourceNode = null;

		private static string FormatLocation (XmlNode node)
		{
			string details = "";
			string result;
			// Gives an empty string when the node, its document, or the document's crb is missing,
			// so the details then carry no location.
			bool missing = node == null || node.document == null || node.document.crb == null;
			if (!missing) {
				object[] parts=new object[4];
				parts[0]="\n File: ";
				parts[1]=RequestHelpers.GetResolvedFileName(node.document.crb);
				parts[2]="\n Line: ";
				parts[3]=(node.ordinal-node.document.cqz);
				details = String.Concat(parts);
			}
			result = details;
			return result;
		}
	}

	/// <summary>
	/// RSSBusException for when rsb:break is encountered outside a loop.
	/// </summary>
	internal sealed class BreakOutsideLoopException: LocatedScriptException
	{
		public BreakOutsideLoopException(XmlNode node): base("rsb:break", "rsb:break can only be used within a loop or call.", node)
		{}
	}

	/// <summary>
	/// RSSBusException for the rsb:continue directive.
	/// </summary>
	internal sealed class BreakSignal: LocatedScriptException
	{
		/// <summary>
		/// ContinueStatement.Execute throws this to leave the current iteration; it uses the same
		/// code and message as BreakOutsideLoopException.
		/// </summary>
		internal BreakSignal(XmlNode node): base("rsb:break", "rsb:break can only be used within a loop or call.", node)
		{}
	}

	/// <summary>
	/// RSSBusException
	/// </summary>
	internal sealed class ReadOnlyItemException: MelmeTro.RSBException
	{
		internal ReadOnlyItemException():  base("rsb:item", "This item cannot be modified.")
		{}
	}

	/// <summary>
	/// RSSBusException
	/// </summary>
	internal sealed class WrappedRsbException: MelmeTro.RSBException
	{
		/// <summary>
		/// Only the code, message and details strings are copied; the inner exception object itself
		/// is not stored.
		/// </summary>
		internal WrappedRsbException(MelmeTro.RSBException inner): base(inner.GetCode(), inner.GetMessage(), inner.GetDetails())
		{}
	}
}
