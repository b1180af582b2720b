/*
 * Represents one EDI element value, linked to an optional ElementNode source and a name held in
 * holder.context, and writes the value through EdifactSyntaxBase.
 */
using nsoftware.Sys.Internal.Public;
namespace AS2Connector34y
{
	internal sealed class EdiSegmentState : EdiNodeBase
	{
		private HeaderEntry value;

		private ElementNode source;

		private CertificateExportSettings.StateHolder holder;

		public EdiSegmentState()
		{
			holder = new CertificateExportSettings.StateHolder();
			holder.context = new HeaderEntry();
			value = new HeaderEntry();
			source = null;
		}

		public void Attach(ElementNode node)
		{
			AttachWithName(node, "");
		}

		/// <summary>
		/// The value text follows the node: it takes the node's name, or it is cleared when node is
		/// null.
		/// </summary>
		public void AttachWithName(ElementNode node, string name)
		{
			source = node;
			holder.context.L(name);
			if (source != null)
			{
				value.L(source.GetName());
			}
			else
			{
				value.A();
			}
		}

		public string GetValue()
		{
			return value.b();
		}

		public void SetValue(string text)
		{
			value.L(text);
		}

		public string GetName()
		{
			return holder.context.b();
		}

		public void SetName(string name)
		{
			holder.context.L(name);
		}

		public ElementNode GetSource()
		{
			return source;
		}

		/// <summary>
		/// Unlike AttachWithName, passing null here leaves the previous value text in place.
		/// </summary>
		public void SetSource(ElementNode node)
		{
			source = node;
			if (source != null)
			{
				value.L(source.GetName());
			}
		}

		public bool IsEmpty()
		{
			return source == null || source.IsOptional();
		}

		/// <summary>
		/// True when n() of the name entry is zero or less.
		/// </summary>
		public bool GetDnName()
		{
			return holder.context.n() <= 0;
		}

		public void Write(SyntaxCharacters syntax, HeaderEntry output)
		{
			// The element is skipped only when it is empty and also has no name; a name alone is
			// enough to write it.
			if (!(IsEmpty() && GetDnName()))
			{
				EdifactSyntaxBase.WriteFormattedElement(source, holder.context.b(), syntax, output);
			}
		}

		/// <summary>
		/// The clone shares the same source node reference, but gets its own HeaderEntry objects,
		/// filled from the originals through cc.
		/// </summary>
		public override object Clone()
		{
			EdiSegmentState copy = new EdiSegmentState();
			copy.source = source;
			copy.holder.context.cc(holder.context);
			copy.value.cc(value);
			return copy;
		}
	}
}
