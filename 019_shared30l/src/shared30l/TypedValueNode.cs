/*
 * Script node that carries a type name and a value for its parent element and runs nothing itself.
 * The value comes from its value attribute, or else from the buffered text of a child print
 * template. It also records the node's start and end offsets and reports them relative to its
 * parse context.
 */
using shared30l;
using System.IO;
using MelmeTro;

namespace shared30l
{
	internal sealed class TypedValueNode : shared30l.IProcessor
	{
		private XPathNode node;

		private string typeName = "";

		private string value = null;

		private int startOffset = -1;

		private int endOffset = -1;

		public TypedValueNode(XPathNode node)
		{
			this.node = node;
			startOffset = this.node.StartOffset;
			endOffset = this.node.EndOffset2;
			// The tag created for the parent is not kept here.
			TagParserFactory.CreateTag(this.node.GetParent());
			// Only "type" and "value" are read; other attributes are ignored without error.
			AttributeEnumerator enumerator = node.Attributes.nt();
			while (enumerator.nl())
			{
				PrefixedEntry attribute = (PrefixedEntry)enumerator.nU();
				string name = attribute.GetName();
				string attributeValue = attribute.GetValue();
				if (AttributeNameMatcher.rr(name, "type"))
				{
					typeName = attributeValue;
				}
				else if (AttributeNameMatcher.rr(name, "value"))
				{
					value = attributeValue;
				}
			}
		}

		public int GetLineNumber()
		{
			// Both positions subtract the same node.Context.aqu from the node's stored offsets.
			int result = node.StartOffset - node.Context.aqu;
			return result;
		}

		public int GetColumnNumber()
		{
			int result = node.EndOffset2 - node.Context.aqu;
			return result;
		}

		public string GetTypeName()
		{
			string result = typeName;
			return result;
		}

		/// <summary>
		/// The value attribute takes precedence, and an absent one yields "" when no print template
		/// child exists. With several template children the last one's text wins, because each
		/// overwrites the result.
		/// </summary>
		public string GetValue()
		{
			string result = "";
			if (value != null)
			{
				result = value;
			}
			else
			{
				StringList children = node.ToList();
				AttributeEnumerator enumerator = children.nt();
				while (enumerator.nl())
				{
					XPathNode child = (XPathNode)enumerator.nU();
					IProcessor processor = (IProcessor)child.Tag;
					if (processor != null && processor is PrintTemplate)
					{
						PrintTemplate template = (PrintTemplate)processor;
						result = template.GetBufferText();
					}
				}
			}
			return result;
		}

		public void Process(QuerySession session)
		{
		}

		public string GetProcessName()
		{
			string result = "";
			return result;
		}

		/// <summary>
		/// Closes the reader; b and h are not used.
		/// </summary>
		internal static void CloseReader(TextReader reader, int b, int h)
		{
			reader.Close();
		}
	}
}
