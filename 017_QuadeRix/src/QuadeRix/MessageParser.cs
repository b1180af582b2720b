/*
 * Reads an XML schema into a SegmentBuilder through SAX-style callbacks. Include elements load
 * .segment files through SchemaHandler and .codelist files through ElementHandler, with each href
 * resolved against the directory of the schema being read. A Group whose name passes the "message"
 * checks opens the message scope. Inside that scope, Segment and Group elements become
 * MessageNodes, and a stack of open groups decides where each node is attached. Meta text
 * (release, agency, version) is gathered as elements close, and the closing meta element applies
 * it to the builder.
 */
using System;
using System.Runtime.InteropServices;

namespace QuadeRix
{
	internal sealed class MessageParser : XmlParser
	{
		[StructLayout(LayoutKind.Auto)]
		internal struct ParseFrame
		{
			internal TextBuffer2 Element;

			internal TextBuffer2 Parent;

			internal bool IsGroup;

			internal int Counter;

			internal bool IsSegment;

			internal bool IsMessage;

			internal bool IsCodeList;

			internal bool HasChildren;

			internal bool IsComplete;
		}

		private SegmentBuilder builder;

		private TextBuffer2 text;

		private ElementHandler codeLists;

		/// <summary>
		/// Shared parse state: First holds the release, Second the agency, Third the version and
		/// Fourth the schema path; Reporter is the stack of open groups, Options is the node
		/// receiving attributes, and Index is the group depth (-1 means outside the message scope).
		/// </summary>
		private FileEventBase.Context context;

		/// <summary>
		/// The schema's segments and code lists are read into the given builder.
		/// </summary>
		public MessageParser(SegmentBuilder builder) : base(null, new object())
		{
			this.builder = builder;
			text = new TextBuffer2();
			codeLists = new ElementHandler();
			context = new FileEventBase.Context();
			context.First = new TextBuffer2();
			context.Second = new TextBuffer2();
			context.Third = new TextBuffer2();
			context.Fourth = new TextBuffer2();
			context.Reporter = new ElementList();
			// Included .segment files are read through a SchemaHandler bound to the same builder,
			// so their content lands in the same model as this file's.
			context.Handler = new SchemaHandler(builder);
		}

		/// <summary>
		/// Resets depth to -1, the current node, release, agency and the group stack before
		/// reading, so a builder can be fed several schema files one after another.
		/// </summary>
		public void GetAttributeValueByName(string path)
		{
			context.Index = -1;
			context.Options = null;
			context.First.Reset();
			context.Second.Reset();
			ResetParser();
			SetBuildDom(false);
			ListClearer.ClearList<System.Collections.ArrayList>(context.Reporter, '˖', 'ʅ');
			context.Fourth.Set(path);
			ReadFile(path);
		}

		private void LoadInclude(string href)
		{
			// The href is resolved against the directory of the schema currently being read, taken
			// from context.Fourth.
			FileWrapper file = new FileWrapper(new FileWrapper(context.Fourth.GetText()).GetDirectory(), href);
			TextBuffer2 name = new TextBuffer2();
			name.Set(href);
			name.z();
			if (name.dy(".segment"))
			{
				context.Handler.SetDefaultNamespace(file.GetPathOrFallback());
			}
			else if (name.dy(".codelist"))
			{
				codeLists.AddSignedElementId(file.GetPathOrFallback());
			}
		}

		/// <summary>
		/// Both agency and release must be non-empty, or an exception is thrown. X12 gets segment
		/// index 0 and a release number normalised to five characters; any other agency gets index
		/// 1 and an element name built from the version text and the release.
		/// </summary>
		private void ApplyMeta()
		{
			if (!(context.Second.GetLength() > 0 && context.First.GetLength() > 0))
			{
				throw EdiHelpers.UnsupportedValue("Schema file is missing required information in the <Meta> element.");
			}
			if (context.Second.dv("X12"))
			{
				builder.SegmentIndex(0);
				int release = EdiHelpers.ToInt(context.First.GetText());
				if (context.First.dy("0"))
				{
					// Drops the last digit of the number, so a release of 4010 becomes 401 before
					// it is padded with '0' to five characters.
					release /= 10;
				}
				context.First.Reset();
				EdiHelpers.AppendNumberPadded(release, '0', 5, context.First);
				builder.ElementName(context.First.GetText());
			}
			else
			{
				TextBuffer2 version = new TextBuffer2();
				version.bo(context.Third);
				version.Append(context.First.GetText());
				builder.SegmentIndex(1);
				context.First.bo(version);
				builder.ElementName(context.First.GetText());
			}
		}

		private void ReadNodeAttributes()
		{
			// Attributes are applied in document order, so a repeated attribute overwrites the
			// earlier value. Callers must set context.Options before calling this.
			for (int index = 0; index < attributes.GetCount(); index++)
			{
				PropertyEntry attribute = (PropertyEntry)attributes.GetItem(index);
				if (attribute.MatchesKey("name"))
				{
					context.Options.SetKey(attribute.GetContent());
				}
				else if (attribute.MatchesKey("ref"))
				{
					context.Options.SetName(attribute.GetContent());
				}
				else if (attribute.MatchesKey("minOccurs"))
				{
					context.Options.SetMinOccurs(EdiHelpers.ToInt(attribute.GetContent()));
				}
				else if (attribute.MatchesKey("maxOccurs"))
				{
					TextBuffer2 value = new TextBuffer2();
					value.Set(attribute.GetContent());
					value.z();
					if (value.dn("unbounded"))
					{
						// -1 stands for no upper limit on occurrences.
						context.Options.SetMaxOccurs(-1);
					}
					else
					{
						context.Options.SetMaxOccurs(EdiHelpers.ToInt(value.GetText()));
					}
				}
			}
		}

		private void PushGroup(MessageNode group)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(context.Reporter, group, 755, 662);
		}

		private MessageNode PeekGroup()
		{
			if (context.Reporter.GetCount() > 0)
			{
				return (MessageNode)context.Reporter.GetItem(context.Reporter.GetCount() - 1);
			}
			return null;
		}

		/// <summary>
		/// Returns null and leaves the stack as it is when no group is open.
		/// </summary>
		private MessageNode PopGroup()
		{
			MessageNode group = PeekGroup();
			if (group != null)
			{
				context.Reporter.TrimTo(context.Reporter.GetCount() - 1);
			}
			return group;
		}

		public override void OnElementStart(string elementNamespace, string elementName, string qualifiedName, bool isEmptyElement)
		{
			TextBuffer2 name = new TextBuffer2();
			// Character text is cleared at every element start, so only leaf elements such as
			// release or agency end with their full text in the buffer.
			text.Reset();
			name.Set(elementName);
			if (name.dv("Include"))
			{
				LoadInclude(GetAttributeValueOrNull("href"));
			}
			else if (context.Index >= 0)
			{
				// A segment is attached at once to the innermost open group, or becomes a root
				// when no nested group is open.
				if (name.dv("Segment"))
				{
					MessageNode segment = new MessageNode();
					context.Options = segment;
					MessageNode parent = PeekGroup();
					if (parent != null)
					{
						parent.AddChild(segment);
					}
					else
					{
						builder.AddRoot(segment);
					}
					ReadNodeAttributes();
				}
				else if (name.dv("Group"))
				{
					// A nested group is only pushed here; it is attached to its parent when it
					// closes.
					context.Index = context.Index + 1;
					MessageNode group = new MessageNode();
					context.Options = group;
					PushGroup(group);
					ReadNodeAttributes();
				}
			}
			else if (name.dv("Group"))
			{
				TextBuffer2 groupName = new TextBuffer2();
				groupName.Set(GetAttributeValueOrNull("name"));
				groupName.z();
				// Opening the message group sets depth 0 and drops any groups left on the stack.
				if (groupName.dn("message") || groupName.dE("message_"))
				{
					context.Index = 0;
					ListClearer.ClearList<System.Collections.ArrayList>(context.Reporter, 'á', '²');
				}
			}
		}

		public override void OnElementEnd(string elementNamespace, string qualifiedName, string elementName, bool isEmptyElement)
		{
			TextBuffer2 name = new TextBuffer2();
			TextBuffer2 messageType = new TextBuffer2();
			name.Set(elementName);
			name.z();
			if (name.dn("release"))
			{
				context.First.bo(text);
				EdiHelpers.TrimWhitespace(context.First);
			}
			else if (name.dn("agency"))
			{
				context.Second.bo(text);
				EdiHelpers.TrimWhitespace(context.Second);
			}
			else if (name.dn("version"))
			{
				context.Third.bo(text);
				EdiHelpers.TrimWhitespace(context.Third);
			}
			else if (name.dn("messagetype"))
			{
				messageType.bo(text);
				EdiHelpers.TrimWhitespace(messageType);
				builder.ValueText(messageType.GetText());
			}
			else if (name.dn("meta"))
			{
				ApplyMeta();
			}
			else if (context.Index >= 0 && name.dn("group"))
			{
				// Example: inside <Group name="message">, which sets depth 0, a nested group sets
				// depth 1; closing it brings depth back to 0, so it is popped and attached.
				// Closing the message group gives -1, and nothing is attached.
				context.Index = context.Index - 1;
				if (context.Index >= 0)
				{
					context.Options = PopGroup();
					MessageNode parent = PeekGroup();
					if (parent != null)
					{
						// Because a group is attached only at its end, it is placed after any
						// sibling segments that follow it inside the same parent: SegA, Group G,
						// SegB end up ordered SegA, SegB, G.
						parent.AddChild(context.Options);
					}
					else
					{
						builder.AddRoot(context.Options);
					}
					context.Options = null;
				}
			}
		}

		public override void OnCharacterData(string data)
		{
			// Character data can arrive in several chunks, so each chunk is appended to the
			// buffer.
			text.Append(data);
		}
	}
}
