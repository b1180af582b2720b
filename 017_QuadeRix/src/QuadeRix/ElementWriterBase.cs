/*
 * Base class for the grid keywords. WriteTo prepares the context, picks a default writer when none
 * is set, runs the subclass's WriteContent, and wraps any failure in an exception tagged with the
 * element name.
 */
using System;
using MelmeTro;

namespace QuadeRix
{
	/// <summary>
	/// Base of the keywords that write grid elements.
	/// </summary>
	internal abstract class ElementWriterBase : ISyntaxVisitor
	{
		internal int indentLevel;

		protected internal abstract string GetElementName();

		protected internal abstract void WriteContent(ScriptContext context);

		protected internal XPathNode options = null;
		protected internal IAliasWriter writer = null;
		protected internal string text = null;

		public ElementWriterBase(XPathNode node, IAliasWriter writer, string text)
		{
			options = node;
			this.writer = writer;
			this.text = text;
		}

		public void SetWriter(IAliasWriter writer)
		{
			this.writer = writer;
		}

		public void SetText(string text)
		{
			this.text = text;
		}

		public void WriteTo(ScriptContext context)
		{
			// Finish and SetLevel run before any content is written, using the node's position.
			context.Finish();
			context.SetLevel(options.Position);
			try
			{
				if (writer == null)
				{
					// The default writer is stored in the field, so later calls reuse it.
					writer = new GridTextWriter(context.GetConfigSource());
				}

				WriteContent(context);
			}
			catch (Exception ex)
			{
				// Every exception is rethrown as RsbScriptException carrying the node, so errors
				// point at the failing keyword.
				throw new RsbScriptException("rsb:" + TransferEventsBase.EncodeValue(GetElementName(), '̟', 772), ProtocolException.GetMessage(ex), options);
			}
		}

		public void Compile(CodeWriter codeWriter)
		{
			// These keywords only run through WriteTo, so compiling always throws.
			throw new RSBException("rsb:compile", TransferPump.ReplaceText("RSB", GetElementName(), "KeyWord cannot be compiled.", '¯', '¤'));
		}

		internal struct ElementInfo
		{
			internal string prefix;
			internal string text;
			internal XPathNode owner;
		}
	}
}
