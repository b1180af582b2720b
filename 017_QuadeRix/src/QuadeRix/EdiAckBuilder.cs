/*
 * Builds and reads EDIFACT CONTRL acknowledgements held as tagged XML-like text, and splits an
 * interchange with several transactions into one message per transaction. On the checking side,
 * ValidateInterchangeHeader compares UNB values with an EdifactConnection. WriteAckTransaction
 * then walks groups and sets through a SolviTiaion4 navigator and appends a TX-4.1-CONTRL
 * transaction to a TextBuilder. On the reading side, BuildUciResults and BuildUcfResults turn a
 * received acknowledgement into control number, A/R flag, code and description. Text is assembled
 * by small helpers that end in FormatNode, with FileUtils.ValueSeparator between block nodes.
 * Navigator reads act on a single movable target, so each read is preceded by SetTarget. Code
 * descriptions come from a static table that is filled on first lookup.
 */
using System;
using System.IO;

namespace QuadeRix
{
	/// <summary>
	/// Stateless helper: every member in use is static, and the only shared state is the lazily
	/// filled description table.
	/// </summary>
	internal sealed class EdiAckBuilder
	{
		public EdiAckBuilder()
		{
		}

		private const string NoSchemaTag = "TX-NoSchema";

		private const string ContrlTag = "TX-4.1-CONTRL";

		/// <summary>
		/// Shared by all callers and filled once by EnsureErrorDescriptions; lookups key on the
		/// code as a string, not a number.
		/// </summary>
		private static TypedTable<string, string> errorDescriptions = new TypedTable<string, string>();

		/// <summary>
		/// Ends in a slash so child names such as "UCF/[4]" can be appended directly;
		/// BuildUcfResults also uses it as the group path when no UCFLoop1 exists.
		/// </summary>
		private const string ContrlPath = "/Interchange/TransactionSet/TX-4.1-CONTRL/";

		/// <summary>
		/// Wraps a bare transaction or group fragment in a full Interchange envelope; any other
		/// trimmed content comes back unchanged.
		/// </summary>
		public static string BuildInterchange(EdifactConnection connection, string content)
		{
			// Trimming first makes the EndsWith checks below see the real closing tag rather than
			// trailing whitespace.
			content = FileUtils.TrimOrEmpty(content);
			if ((content.Contains("<TransactionSet>") && content.EndsWith("</TransactionSet>")) || (content.Contains("<FunctionalGroup>") && content.EndsWith("</FunctionalGroup>")))
			{
				// Searching from offset 16 (the length of "<TransactionSet>") finds a second set
				// when the content opens with the first one. For example, two sets with no group
				// give a match greater than 0 and get a synthetic FunctionalGroup, while a single
				// set is wrapped in the Interchange directly.
				if (!content.Contains("<FunctionalGroup>") && content.Contains("<TransactionSet>") && content.IndexOf("<TransactionSet>", 16) > 0)
				{
					// The group meta is built from the message identifier of the sets themselves,
					// so BuildGroupMeta throws if the sets hold different message types.
					content = string.Concat("<FunctionalGroup>", FileUtils.ValueSeparator, EdiAckBuilder.BuildGroupMeta(connection, content), FileUtils.ValueSeparator, content, FileUtils.ValueSeparator, "</FunctionalGroup>");
				}
				content = string.Concat("<Interchange xmlns=\"http://www.melmetro.com\">", FileUtils.ValueSeparator, EdiAckBuilder.BuildInterchangeMeta(connection), FileUtils.ValueSeparator, content, FileUtils.ValueSeparator, "</Interchange>");
			}
			return content;
		}

		/// <summary>
		/// True when the CONTRL transaction carries an interchange-level UCI segment.
		/// </summary>
		public static bool HasControlUci(SolviTiaion4 navigator)
		{
			bool result = navigator.PathExists("/Interchange/TransactionSet/TX-4.1-CONTRL/UCI");
			return result;
		}

		/// <summary>
		/// True when no UCI segment sits under the TX-NoSchema element, the tag used for content
		/// without a schema.
		/// </summary>
		public static bool LacksNoSchemaUci(SolviTiaion4 navigator)
		{
			bool result = !navigator.PathExists("/Interchange/TransactionSet/TX-NoSchema/UCI");
			return result;
		}

		/// <summary>
		/// Depth 1 records only the direct children of the CONTRL node, each with an empty value.
		/// Exactly Meta plus UCI therefore means an acknowledgement at interchange level only, with
		/// no group or message loops.
		/// </summary>
		public static bool HasValidAckMeta(SolviTiaion4 navigator)
		{
			TypedTable<string, string> values = EdiAckBuilder.LoadSegments(navigator, EdiAckBuilder.ContrlPath, 1);
			bool result = (values.CountEntries() == 2) && (values.ContainsKey("Meta") && values.ContainsKey("UCI"));
			return result;
		}

		/// <summary>
		/// More than the two header entries, plus at least one group loop (UCFLoop1) or message
		/// loop (UCMLoop1), means the acknowledgement reports on lower levels.
		/// </summary>
		public static bool HasAckLoops(SolviTiaion4 navigator)
		{
			TypedTable<string, string> values = EdiAckBuilder.LoadSegments(navigator, EdiAckBuilder.ContrlPath, 1);
			bool result = (values.CountEntries() > 2) && (values.ContainsKey("Meta") && values.ContainsKey("UCI") && (values.ContainsKey("UCMLoop1") || values.ContainsKey("UCFLoop1")));
			return result;
		}

		/// <summary>
		/// Result order is control number, "A" or "R", code, then description. If UCI/[1] is
		/// missing the list is empty, and if UCI/[4] is missing only the control number is
		/// returned.
		/// </summary>
		public static TypedList<string> BuildUciResults(SolviTiaion4 navigator)
		{
			TypedList<string> results = new TypedList<string>();
			string path = "/Interchange/TransactionSet/TX-4.1-CONTRL/UCI/[1]";
			if (navigator.PathExists(path))
			{
				navigator.SetTarget(path);
				results.Add(navigator.GetRemark());
				path = "/Interchange/TransactionSet/TX-4.1-CONTRL/UCI/[4]";
				if (navigator.PathExists(path))
				{
					navigator.SetTarget(path);
					string code = "0";
					// Only an action value of "4" is treated as rejection; any other value leaves
					// code "0" and yields "A".
					if (navigator.GetRemark().Equals("4"))
					{
						path = "/Interchange/TransactionSet/TX-4.1-CONTRL/UCI/[5]";
						if (navigator.PathExists(path))
						{
							navigator.SetTarget(path);
							code = navigator.GetRemark();
						}
						else
						{
							// A rejection with no reason element is reported as code 18, so the
							// flag and the code stay consistent.
							code = "18";
						}
					}
					results.Add((code.Equals("0")) ? "A" : "R");
					results.Add(code);
					results.Add(EdiAckBuilder.GetErrorDescription(code));
				}
			}
			return results;
		}

		/// <summary>
		/// Returns the same four-item list as BuildUciResults, but takes the code from the first
		/// group or message that is rejected.
		/// </summary>
		public static TypedList<string> BuildUcfResults(SolviTiaion4 navigator)
		{
			TypedList<string> results = new TypedList<string>();
			string path = "/Interchange/TransactionSet/TX-4.1-CONTRL/UCI/[1]";
			if (navigator.PathExists(path))
			{
				navigator.SetTarget(path);
				results.Add(navigator.GetRemark());
				TypedList<string> groupPaths = new TypedList<string>();
				// Loop names depend on nesting: messages directly under the CONTRL use the
				// ...Loop1 names, and messages inside UCFLoop1 groups use the ...Loop2 names.
				string ucsLoop = "UCSLoop1";
				string code = "0";
				bool hasGroups = false;
				path = "/Interchange/TransactionSet/TX-4.1-CONTRL/UCFLoop1[1]/";
				int index;
				// Collects UCFLoop1[1], [2], ... until one is missing; index starts at 2 because
				// the path for [1] is set before the loop.
				for (index = 2; navigator.PathExists(path); ++index)
				{
					groupPaths.Add(path);
					hasGroups = true;
					path = string.Concat("/Interchange/TransactionSet/TX-4.1-CONTRL/UCFLoop1[", index, "]/");
				}
				if (!hasGroups)
				{
					// With no group loops, the CONTRL node itself is scanned as the single group,
					// so its UCMLoop1 entries are still read.
					groupPaths.Add(EdiAckBuilder.ContrlPath);
				}
				else
				{
					ucsLoop = "UCSLoop2";
				}
				foreach (string groupPath in groupPaths)
				{
					// Group-level rejection is checked first; if it sets a code, the message loop
					// below is skipped for that group.
					path = groupPath + "UCF/[4]";
					if (navigator.PathExists(path))
					{
						navigator.SetTarget(path);
						if (navigator.GetRemark().Equals("4"))
						{
							path = groupPath + "UCF/[5]";
							if (navigator.PathExists(path))
							{
								navigator.SetTarget(path);
								code = navigator.GetRemark();
							}
							else
							{
								code = "18";
							}
						}
					}
					if (code.Equals("0"))
					{
						string loopPath = groupPath + ((hasGroups) ? "UCMLoop2" : "UCMLoop1");
						string messagePath = loopPath + "[1]/";
						// Walks UCM loops in order and stops at the first message whose code is
						// non-zero.
						for (index = 2; code.Equals("0") && navigator.PathExists(messagePath); ++index)
						{
							path = messagePath + "UCM/[3]";
							if (navigator.PathExists(path))
							{
								navigator.SetTarget(path);
								// For a rejected message the reason is searched in order: UCM/[4],
								// then the UCS/[2] of its segment loop, then UCD/[1]. If all three
								// are missing, code 18 is used.
								if (navigator.GetRemark().Equals("4"))
								{
									path = messagePath + "UCM/[4]";
									if (navigator.PathExists(path))
									{
										navigator.SetTarget(path);
										code = navigator.GetRemark();
									}
									else
									{
										path = string.Concat(messagePath, ucsLoop, "/UCS/[2]");
										if (navigator.PathExists(path))
										{
											navigator.SetTarget(path);
											code = navigator.GetRemark();
										}
										else
										{
											path = string.Concat(messagePath, ucsLoop, "/UCD/[1]");
											if (navigator.PathExists(path))
											{
												navigator.SetTarget(path);
												code = navigator.GetRemark();
											}
											else
											{
												code = "18";
											}
										}
									}
								}
							}
							messagePath = string.Concat(loopPath, "[", index, "]/");
						}
					}
					// The code is shared across groups, so stopping here keeps the first failure
					// rather than letting a later group overwrite it.
					if (!code.Equals("0"))
					{
						break;
					}
				}
				results.Add(code.Equals("0") ? "A" : "R");
				results.Add(code);
				results.Add(EdiAckBuilder.GetErrorDescription(code));
			}
			return results;
		}

		/// <summary>
		/// Returns the original message alone when the interchange holds a single transaction set.
		/// Otherwise each transaction element becomes a cloned message holding the interchange
		/// header, the group header if there is one, that transaction and closing tags.
		/// </summary>
		public static TypedList<MimeMessage3> BuildGroupedMessages(MimeMessage3 message, SolviTiaion4 navigator)
		{
			TypedList<MimeMessage3> messages = new TypedList<MimeMessage3>();
			// Three checks cover a second group, a second set in the first group, and a second
			// ungrouped set; if none of them holds, no split is needed.
			if (!navigator.PathExists("/Interchange/FunctionalGroup[2]/") && !navigator.PathExists("/Interchange/FunctionalGroup[1]/TransactionSet[2]/") && !navigator.PathExists("/Interchange/TransactionSet[2]/"))
			{
				messages.Add(message);
				return messages;
			}
			string fileNameFormat = FileUtils.ToStringOrEmpty(message.GetFileName());
			// The file name becomes a format string with two placeholders, later filled with the
			// group control number and the transaction control number.
			fileNameFormat = message.GetFileName().Replace(fileNameFormat, "_{0}_{1}") + fileNameFormat;
			// {0} is later filled with a letter from (char)(65 + parts so far): the first part
			// gets "_A", the third "_C".
			string messageIdFormat = message.GetMessageId() + "_{0}";
			const string metaEnd = "</Meta>";
			try
			{
				string content = FileUtils.DecodeBytes(FileUtils.ReadStreamBytes(message.GetBodyStream()), "utf-8");
				// Header is everything up to and including the first "</Meta>", which is the
				// Interchange opening tag with its UNB meta, followed by a separator.
				byte[] header = FileUtils.GetUtf8Bytes(TextCodec.Substring(content, 0, content.IndexOf(metaEnd) + metaEnd.Length) + FileUtils.ValueSeparator);
				byte[] groupHeader = null;
				// This footer closes the TransactionSet, FunctionalGroup and Interchange elements;
				// the ungrouped branch below replaces it with one that has no group close.
				byte[] footer = FileUtils.GetUtf8Bytes(FileUtils.ValueSeparator + "</TransactionSet>" + FileUtils.ValueSeparator + "</FunctionalGroup>" + FileUtils.ValueSeparator + "</Interchange>");
				string groupControl = null;
				string groupPath = "/Interchange/FunctionalGroup[1]/";
				int groupStart = content.IndexOf("<FunctionalGroup>");
				// A group tag at offset 0 would fail this test, but the interchange header always
				// comes before any group in this content.
				if (groupStart > 0)
				{
					for (int index = 2; navigator.PathExists(groupPath); ++index)
					{
						// Each group's header spans from its "<FunctionalGroup>" tag through its
						// own "</Meta>", and is prefixed to every part cut from that group.
						groupHeader = FileUtils.GetUtf8Bytes(TextCodec.Substring(content, groupStart, content.IndexOf(metaEnd, groupStart) + metaEnd.Length) + FileUtils.ValueSeparator);
						navigator.SetTarget(groupPath + "Meta/UNG5");
						groupControl = navigator.GetRemark();
						EdiAckBuilder.AppendSplitMessages(message, navigator, content, groupPath, groupStart, groupControl, messageIdFormat, fileNameFormat, header, groupHeader, footer, messages);
						// The navigator path and the text offset advance together, so group N in
						// the tree is matched with the Nth "<FunctionalGroup>" tag in the text.
						groupPath = string.Concat("/Interchange/FunctionalGroup[", index, "]/");
						groupStart = content.IndexOf("<FunctionalGroup>", groupStart + 1);
					}
				}
				else if (navigator.PathExists("/Interchange/TransactionSet"))
				{
					groupPath = "/Interchange/";
					// Ungrouped transactions have no UNG5, so "1" is used as the group number in
					// file names and no group header is written.
					groupControl = "1";
					groupStart = 0;
					footer = FileUtils.GetUtf8Bytes(FileUtils.ValueSeparator + "</TransactionSet>" + FileUtils.ValueSeparator + "</Interchange>");
					EdiAckBuilder.AppendSplitMessages(message, navigator, content, groupPath, groupStart, groupControl, messageIdFormat, fileNameFormat, header, groupHeader, footer, messages);
				}
			}
			catch (IOException ex)
			{
				// Read failures on the body surface as BusException carrying the IOException
				// message.
				throw new BusException(FileUtils.ExceptionMessage(ex));
			}
			// Called only after the body has been read for splitting; the early single-message
			// return above skips it.
			message.Reset();
			return messages;
		}

		/// <summary>
		/// Checks are ordered and the first mismatch wins, so a wrong sender hides any later
		/// recipient or version problem. Returns the code with its description.
		/// </summary>
		public static string[] ValidateInterchangeHeader(TypedTable<string, string> values, EdifactConnection connection)
		{
			string code = "0";
			if (!values.Get("UNB2.1").Equals(connection.Load()))
			{
				code = "23";
			}
			else if (!values.Get("UNB3.1").Equals(connection.GetDataElementSeparator()))
			{
				code = "7";
			}
			else if (!FileUtils.DefaultIfEmpty(values.Get("UNB2.2"), "").Equals(connection.GetEdiSuffix()) || !FileUtils.DefaultIfEmpty(values.Get("UNB3.2"), "").Equals(connection.GetXmlSuffix()))
			{
				code = "17";
			}
			else
			{
				// A missing or non-numeric version is taken as 1. For example, "5" gives code 12,
				// and "4" with GetPortId "3" gives code 2.
				int version = FileUtils.ParseIntOrDefault(values.Get("UNB1.2"), 1);
				if (version > 4 || version < 1)
				{
					code = "12";
				}
				else if (version > FileUtils.ParseIntOrDefault(connection.GetPortId(), 1))
				{
					code = "2";
				}
			}
			return new string[]
			{
				code,
				EdiAckBuilder.GetErrorDescription(code)
			};
		}

		/// <summary>
		/// Builds a complete interchange-level CONTRL TransactionSet from the UNB values of the
		/// received interchange.
		/// </summary>
		public static string BuildUciElement(TypedTable<string, string> values, string code)
		{
			string result = EdiAckBuilder.BuildUnbSegment(values.Get("UNB2.1"), values.Get("UNB2.2"), values.Get("UNB3.1"), values.Get("UNB3.2"), values.Get("UNB5"), code);
			return result;
		}

		/// <summary>
		/// Produces a TransactionSet wrapping a TX-4.1-CONTRL node, which holds UNH meta with
		/// reference "1" followed by the UCI segment for the given code.
		/// </summary>
		public static string BuildUnbSegment(string senderId, string senderQualifier, string recipientId, string recipientQualifier, string controlNumber, string code)
		{
			string uci = EdiAckBuilder.BuildUciSegment(senderId, senderQualifier, recipientId, recipientQualifier, controlNumber, code);
			string result = EdiAckBuilder.BuildElement("TransactionSet", EdiAckBuilder.WrapLines(EdiAckBuilder.BuildNode("TX-4.1-CONTRL", EdiAckBuilder.WrapLines(EdiAckBuilder.BuildUnhMeta("1") + uci), "type=\"TransactionSet\"")));
			return result;
		}

		/// <summary>
		/// Appends a full CONTRL transaction to the builder and returns the code with its
		/// description. Groups are checked against the connection, and message loops are written
		/// for grouped and ungrouped transaction sets.
		/// </summary>
		public static string[] WriteAckTransaction(SolviTiaion4 navigator, EdifactConnection connection, TypedTable<string, string> values, TextBuilder builder)
		{
			string code = "0";
			int messageCount = 0;
			builder.Append("<TransactionSet>").Append(FileUtils.ValueSeparator);
			builder.Append("<").Append("TX-4.1-CONTRL").Append(" type=\"TransactionSet\">").Append(FileUtils.ValueSeparator);
			builder.Append(EdiAckBuilder.BuildUnhMeta("1"));
			// The UCI is written before any group is checked, with a null code that
			// BuildUciSegment treats as "0".
			builder.Append(EdiAckBuilder.BuildUciSegment(values.Get("UNB2.1"), values.Get("UNB2.2"), values.Get("UNB3.1"), values.Get("UNB3.2"), values.Get("UNB5"), null));
			string groupPath = "/Interchange/FunctionalGroup[1]/";
			// Group processing stops after the first group that fails a check, but that group's
			// UCFLoop1 is still closed below.
			for (int index = 2; code.Equals("0") && navigator.PathExists(groupPath); ++index)
			{
				builder.Append("<UCFLoop1 type=\"Loop\">").Append(FileUtils.ValueSeparator);
				// Depth 2 flattens composite children, so keys such as "UNG2.1" and "UNG3.1" are
				// available directly.
				TypedTable<string, string> groupValues = EdiAckBuilder.LoadSegments(navigator, groupPath + "/Meta/", 2);
				if (!groupValues.Get("UNG2.1").Equals(connection.GroupSenderIdentifier()))
				{
					code = "23";
				}
				else if (!groupValues.Get("UNG3.1").Equals(connection.GroupRecipientIdentifier()))
				{
					code = "7";
				}
				builder.Append(EdiAckBuilder.BuildUcfSegment(groupValues, code));
				if (code.Equals("0"))
				{
					string[] loopResult = EdiAckBuilder.WriteMessageLoops(navigator, groupPath, messageCount, true, builder);
					code = loopResult[0];
					// The message count runs on across groups, so numbering continues rather than
					// restarting for each group.
					messageCount = FileUtils.ParseIntOrDefault(loopResult[1], 0);
				}
				builder.Append("</UCFLoop1>").Append(FileUtils.ValueSeparator);
				groupPath = string.Concat("/Interchange/FunctionalGroup[", index, "]/");
			}
			// Ungrouped transaction sets directly under Interchange are acknowledged after the
			// groups, using the ...Loop1 names.
			if (code.Equals("0") && navigator.PathExists("/Interchange/TransactionSet"))
			{
				groupPath = "/Interchange/";
				string[] loopResult = EdiAckBuilder.WriteMessageLoops(navigator, groupPath, messageCount, false, builder);
				code = loopResult[0];
			}
			builder.Append("</").Append("TX-4.1-CONTRL").Append(">").Append(FileUtils.ValueSeparator);
			builder.Append("</TransactionSet>");
			return new string[]
			{
				code,
				EdiAckBuilder.GetErrorDescription(code)
			};
		}

		/// <summary>
		/// Flattens the subtree at path into a key to value table, looking at most depth levels
		/// down; see CollectValues.
		/// </summary>
		public static TypedTable<string, string> LoadSegments(SolviTiaion4 navigator, string path, int depth)
		{
			TypedTable<string, string> values = new TypedTable<string, string>();
			EdiAckBuilder.CollectValues(navigator, path, depth, values);
			return values;
		}

		/// <summary>
		/// The navigator row order and the text search position advance together, so the Nth
		/// transaction element in the tree is cut from the Nth matching opening tag in the text.
		/// </summary>
		private static void AppendSplitMessages(MimeMessage3 message, SolviTiaion4 navigator, string content, string groupPath, int groupStart, string groupControl, string messageIdFormat, string fileNameFormat, byte[] header, byte[] groupHeader, byte[] footer, TypedList<MimeMessage3> messages)
		{
			string transactionControl = null;
			int setStart = content.IndexOf("<TransactionSet>", groupStart);
			string setPath = groupPath + "TransactionSet[1]/";
			for (int index = 2; navigator.PathExists(setPath); setPath = string.Concat(groupPath, "TransactionSet[", index, "]/"), setStart = content.IndexOf("<TransactionSet>", setStart + 1), ++index)
			{
				navigator.SetTarget(setPath);
				int position = setStart;
				int count = navigator.GetRowCount();
				for (int row = 0; row < count; ++row)
				{
					string name = navigator.GetRowKey(row);
					string closeTag = "</" + name + ">";
					// Searching from position + 1 moves past the previous match, so repeated
					// elements with the same name are found one after another.
					position = content.IndexOf("<" + name + " type=\"TransactionSet\">", position + 1);
					navigator.SetTarget(setPath + name + "/Meta/[1]");
					// The first Meta child of the transaction gives its control number, which
					// fills the {1} placeholder in the file name.
					transactionControl = navigator.GetRemark();
					MimeMessage3 part = As2Connector.CloneWithoutFileHeaders(message);
					part.SetMessageId(string.Format(messageIdFormat, (char)(65 + messages.CountItems())));
					part.SetFileName(string.Format(fileNameFormat, groupControl, transactionControl));
					Stream stream = part.GetContentStream();
					stream.Write(header, 0, header.Length);
					if (groupHeader != null)
					{
						stream.Write(groupHeader, 0, groupHeader.Length);
					}
					byte[] bytes = FileUtils.GetUtf8Bytes("<TransactionSet>" + FileUtils.ValueSeparator);
					stream.Write(bytes, 0, bytes.Length);
					// Copies the transaction element verbatim, from its opening tag through its
					// first closing tag after that point.
					bytes = FileUtils.GetUtf8Bytes(TextCodec.Substring(content, position, content.IndexOf(closeTag, position) + closeTag.Length));
					stream.Write(bytes, 0, bytes.Length);
					stream.Write(footer, 0, footer.Length);
					stream.Close();
					messages.Add(part);
				}
			}
		}

		/// <summary>
		/// Writes one UCM loop per transaction element found under each TransactionSet of
		/// groupPath. Returns the code and the updated message count as strings.
		/// </summary>
		private static string[] WriteMessageLoops(SolviTiaion4 navigator, string groupPath, int messageCount, bool inGroup, TextBuilder builder)
		{
			string setPath = groupPath + "TransactionSet[1]/";
			string code = "0";
			string ucmLoop = inGroup ? "UCMLoop2" : "UCMLoop1";
			string ucsLoop = inGroup ? "UCSLoop2" : "UCSLoop1";
			for (int index = 2; code.Equals("0") && navigator.PathExists(setPath); setPath = string.Concat(groupPath, "TransactionSet[", index, "]/"), ++index)
			{
				navigator.SetTarget(setPath);
				int count = navigator.GetRowCount();
				for (int row = 0; code.Equals("0") && row < count; ++row)
				{
					builder.Append("<").Append(ucmLoop).Append(" type=\"Loop\">").Append(FileUtils.ValueSeparator);
					string name = navigator.GetRowKey(row);
					// The UCM copies the message reference and UNH2 identifier from the
					// transaction's Meta, read at depth 2.
					builder.Append(EdiAckBuilder.BuildUcmSegment(EdiAckBuilder.LoadSegments(navigator, setPath + name + "/Meta/", 2), code));
					if (!code.Equals("0"))
					{
						builder.Append("<").Append(ucsLoop).Append(" type=\"Loop\">").Append(FileUtils.ValueSeparator).Append(EdiAckBuilder.BuildUcsSegment("" + (++messageCount))).Append("</").Append(ucsLoop).Append(">").Append(FileUtils.ValueSeparator);
					}
					builder.Append("</").Append(ucmLoop).Append(">").Append(FileUtils.ValueSeparator);
				}
			}
			return new string[]
			{
				code,
				"" + messageCount
			};
		}

		/// <summary>
		/// The reference goes into UNH1; UNH2 always names CONTRL with the fixed components built
		/// by BuildUnhComposite.
		/// </summary>
		private static string BuildUnhMeta(string reference)
		{
			string result = EdiAckBuilder.BuildElement("Meta", EdiAckBuilder.WrapLines(EdiAckBuilder.BuildElement("UNH1", reference) + EdiAckBuilder.BuildUnhComposite()));
			return result;
		}

		private static string BuildUciSegment(string senderId, string senderQualifier, string recipientId, string recipientQualifier, string controlNumber, string code)
		{
			// An empty or null code means accepted. Action "7" is written for "0" and "4"
			// otherwise, and only a rejection carries UCI05 with the code.
			code = FileUtils.DefaultIfEmpty(code, "0");
			// Sub-elements use FormatNode with an empty suffix so they sit on one line inside
			// their composite, while whole segments get a line separator through BuildNode.
			string sender = EdiAckBuilder.FormatNode("S00201", senderId, null, "") + EdiAckBuilder.FormatNode("S00202", senderQualifier, null, "");
			string recipient = EdiAckBuilder.FormatNode("S00301", recipientId, null, "") + EdiAckBuilder.FormatNode("S00302", recipientQualifier, null, "");
			string content = string.Concat(EdiAckBuilder.BuildElement("UCI01", controlNumber), EdiAckBuilder.BuildNode("S002", sender, "type=\"Composite\""), EdiAckBuilder.BuildNode("S003", recipient, "type=\"Composite\""), EdiAckBuilder.BuildElement("UCI04", ((code.Equals("0")) ? "7" : "4")));
			if (!code.Equals("0"))
			{
				content += EdiAckBuilder.BuildElement("UCI05", code);
			}
			string result = EdiAckBuilder.BuildNode("UCI", EdiAckBuilder.WrapLines(content), "type=\"Segment\"");
			return result;
		}

		private static string BuildUcmSegment(TypedTable<string, string> values, string code)
		{
			string content = "";
			int index = 0;
			// Looks for UNH2.1 up to UNH2.n, where n is the table size. With UNH1 plus UNH2.1 to
			// UNH2.4 (five entries), keys 1 to 5 are tried, UNH2.5 is absent, and S00901 to S00904
			// are written.
			while (index < values.CountEntries())
			{
				string key = "UNH2." + (++index);
				if (values.ContainsKey(key))
				{
					content = content + EdiAckBuilder.FormatNode("S0090" + index, values.Get(key), null, "");
				}
			}
			content = string.Concat(EdiAckBuilder.BuildElement("UCM01", values.Get("UNH1")), EdiAckBuilder.BuildNode("S009", content, "type=\"Composite\""), EdiAckBuilder.BuildElement("UCM03", ((code.Equals("0")) ? "7" : "4")));
			if (!code.Equals("0"))
			{
				content += EdiAckBuilder.BuildElement("UCM04", code);
			}
			string result = EdiAckBuilder.BuildNode("UCM", EdiAckBuilder.WrapLines(content), "type=\"Segment\"");
			return result;
		}

		private static string BuildUcsSegment(string position)
		{
			string result = EdiAckBuilder.BuildNode("UCS", EdiAckBuilder.WrapLines(EdiAckBuilder.BuildElement("UCS01", position)), "type=\"Segment\"");
			return result;
		}

		/// <summary>
		/// Mirrors BuildUciSegment at group level, taking the sender, recipient and group reference
		/// from the UNG values.
		/// </summary>
		private static string BuildUcfSegment(TypedTable<string, string> values, string code)
		{
			code = FileUtils.DefaultIfEmpty(code, "0");
			string sender = EdiAckBuilder.FormatNode("S00601", values.Get("UNG2.1"), null, "") + EdiAckBuilder.FormatNode("S00602", values.Get("UNG2.2"), null, "");
			string recipient = EdiAckBuilder.FormatNode("S00701", values.Get("UNG3.1"), null, "") + EdiAckBuilder.FormatNode("S00702", values.Get("UNG3.2"), null, "");
			string content = string.Concat(EdiAckBuilder.BuildElement("UCF01", values.Get("UNG5")), EdiAckBuilder.BuildNode("S006", sender, "type=\"Composite\""), EdiAckBuilder.BuildNode("S007", recipient, "type=\"Composite\""), EdiAckBuilder.BuildElement("UCF04", ((code.Equals("0")) ? "7" : "4")));
			if (!code.Equals("0"))
			{
				content += (EdiAckBuilder.BuildElement("UCF05", code));
			}
			string result = EdiAckBuilder.BuildNode("UCF", EdiAckBuilder.WrapLines(content), "type=\"Segment\"");
			return result;
		}

		private static string BuildUnhComposite()
		{
			string result = EdiAckBuilder.BuildNode("UNH2", string.Concat(EdiAckBuilder.FormatNode("UNH2.1", "CONTRL", null, ""), EdiAckBuilder.FormatNode("UNH2.2", "4", null, ""), EdiAckBuilder.FormatNode("UNH2.3", "1", null, ""), EdiAckBuilder.FormatNode("UNH2.4", "UN", null, "")), "type=\"Composite\"");
			return result;
		}

		/// <summary>
		/// The UNB1 to UNB3 component counts depend on whether GetPortId is "4". Optional UNB6 to
		/// UNB11 are written only up to the last one that has a value.
		/// </summary>
		private static string BuildInterchangeMeta(EdifactConnection connection)
		{
			TextBuilder builder = new TextBuilder("<Meta>" + FileUtils.ValueSeparator);
			if (connection.GetPortId().Equals("4"))
			{
				builder.Append(EdiAckBuilder.BuildComposite("UNB1", new string[] { connection.GetSendFolder(), connection.GetPortId(), connection.GetSettingsCursor(), connection.GetJsonUseId() })).Append(EdiAckBuilder.BuildComposite("UNB2", new string[] { connection.Load(), connection.GetEdiSuffix(), connection.GetSettings(), connection.SenderInternalSubIdentifier() })).Append(EdiAckBuilder.BuildComposite("UNB3", new string[] { connection.GetDataElementSeparator(), connection.GetXmlSuffix(), connection.RecipientInternalIdentifier(), connection.RecipientInternalSubIdentifier() }));
			}
			else
			{
				builder.Append(EdiAckBuilder.BuildComposite("UNB1", new string[] { connection.GetSendFolder(), connection.GetPortId() })).Append(EdiAckBuilder.BuildComposite("UNB2", new string[] { connection.Load(), connection.GetEdiSuffix(), connection.GetPendingFolder() })).Append(EdiAckBuilder.BuildComposite("UNB3", new string[] { connection.GetDataElementSeparator(), connection.GetXmlSuffix(), connection.GetPendingInfoFolder() }));
			}
			builder.Append(EdiAckBuilder.BuildComposite("UNB4", new string[] { connection.InterchangeDate(), connection.InterchangeTime() })).Append(EdiAckBuilder.BuildElement("UNB5", connection.PaddedControlNumber()));
			// elementCount ends as one more than the last optional UNB element to write. The
			// checks run from UNB11 down to UNB6, and the first present value stops the countdown.
			// With only an application reference set it stays at 8, so UNB6 and UNB7 are written;
			// with nothing set it reaches 6 and none are written.
			int elementCount = 12;
			do
			{
				if (connection.TestIndicator().Equals("1"))
				{
					break;
				}
				--elementCount;
				if (!FileUtils.IsNullOrEmpty(connection.CommunicationAgreement()))
				{
					break;
				}
				--elementCount;
				if (connection.AckRequested() || connection.TechnicalAckRequested())
				{
					break;
				}
				--elementCount;
				if (!FileUtils.IsNullOrEmpty(connection.ProcessingPriorityCode()))
				{
					break;
				}
				--elementCount;
				if (!FileUtils.IsNullOrEmpty(connection.ApplicationReferenceId()))
				{
					break;
				}
				--elementCount;
				if (!FileUtils.IsNullOrEmpty(connection.RecipientPassword()))
				{
					break;
				}
				--elementCount;
			}
			while (false);
			// Earlier optional elements are still written when empty, so later ones keep their
			// positions.
			if (elementCount > 6)
			{
				builder.Append(EdiAckBuilder.BuildComposite("UNB6", new string[] { connection.RecipientPassword(), connection.RecipientPasswordQualifier() }));
				if (elementCount > 7)
				{
					builder.Append(EdiAckBuilder.BuildElement("UNB7", connection.ApplicationReferenceId()));
					if (elementCount > 8)
					{
						builder.Append(EdiAckBuilder.BuildElement("UNB8", connection.ProcessingPriorityCode()));
						if (elementCount > 9)
						{
							builder.Append(EdiAckBuilder.BuildElement("UNB9", connection.AckCode()));
							if (elementCount > 10)
							{
								builder.Append(EdiAckBuilder.BuildElement("UNB10", connection.CommunicationAgreement()));
								if (elementCount > 11)
								{
									builder.Append(EdiAckBuilder.BuildElement("UNB11", connection.TestIndicator()));
								}
							}
						}
					}
				}
			}
			string result = builder.Append("</Meta>").ToString();
			return result;
		}

		/// <summary>
		/// UNG1 takes item 0 of the message identifier, UNG6 takes item 3, and UNG7 takes items 1
		/// and 2. The other values come from the connection's group settings.
		/// </summary>
		private static string BuildGroupMeta(EdifactConnection connection, string content)
		{
			TypedList<string> identifier = EdiAckBuilder.GetMessageIdentifier(content);
			string[] parts = new string[] { "<Meta>", FileUtils.ValueSeparator, EdiAckBuilder.BuildElement("UNG1", identifier.PeekAt(0)), EdiAckBuilder.BuildComposite("UNG2", new string[] { connection.GroupSenderIdentifier() }), EdiAckBuilder.BuildComposite("UNG3", new string[] { connection.GroupRecipientIdentifier() }), EdiAckBuilder.BuildComposite("UNG4", new string[] { connection.GroupDate(), connection.GroupTime() }), EdiAckBuilder.BuildElement("UNG5", connection.PaddedGroupNumber()), EdiAckBuilder.BuildElement("UNG6", identifier.PeekAt(3)), EdiAckBuilder.BuildComposite("UNG7", new string[] { identifier.PeekAt(1), identifier.PeekAt(2) }), "</Meta>" };
			return string.Concat(parts);
		}

		/// <summary>
		/// Parses each "&lt;TransactionSet&gt;" fragment in turn and checks that all transaction
		/// elements share one name, throwing BusException if they differ. Returns the tags of the
		/// children of the second Meta entry of the last fragment parsed.
		/// </summary>
		private static TypedList<string> GetMessageIdentifier(string content)
		{
			SolviTiaion4 navigator = null;
			string setPath = "/TransactionSet/";
			string setEnd = "</TransactionSet>";
			string messageType = "";
			int position = 0;
			int count = 0;
			while (position != -1)
			{
				navigator = new SolviTiaion4();
				// Every fragment runs from the current offset to the next "</TransactionSet>" and
				// is handed to a fresh navigator through RemoveItem.
				navigator.RemoveItem(TextCodec.Substring(content, position, content.IndexOf(setEnd, position) + setEnd.Length));
				if (navigator.PathExists(setPath))
				{
					navigator.SetTarget(setPath);
					count = navigator.GetRowCount();
					for (int row = 0; row < count; ++row)
					{
						if (messageType.Length > 0 && !messageType.Equals(navigator.GetRowKey(row)))
						{
							throw new BusException("There are more than one kind of transactions in current file: " + string.Format("<{0}, {1}, ...>", messageType, navigator.GetRemark()));
						}
						messageType = navigator.GetRowKey(row);
					}
				}
				// The loop ends when no further opening tag is found after the current one.
				position = content.IndexOf("<TransactionSet>", position + 1);
			}
			TypedList<string> values = new TypedList<string>(4);
			navigator.SetTarget(setPath + messageType + "/Meta/[2]");
			count = navigator.GetRowCount();
			for (int row = 0; row < count; ++row)
			{
				values.Add(navigator.GetRowTag(row));
			}
			return values;
		}

		/// <summary>
		/// Trailing empty values are dropped but the first is always kept. For example,
		/// ["A","","B",""] writes name.1=A, name.2 empty and name.3=B, and all-empty input writes a
		/// single empty name.1.
		/// </summary>
		private static string BuildComposite(string name, string[] values)
		{
			string content = "";
			int last;
			for (last = values.Length - 1; last > 0 && FileUtils.IsNullOrEmpty(values[last]); --last)
			{
			}
			for (int index = 0; index <= last; ++index)
			{
				content = content + EdiAckBuilder.FormatNode(string.Concat(name, ".", index + 1), values[index], null, "");
			}
			string result = EdiAckBuilder.BuildNode(name, content, "type=\"Composite\"");
			return result;
		}

		private static string BuildElement(string name, string value)
		{
			string result = EdiAckBuilder.BuildNode(name, value, null);
			return result;
		}

		private static string BuildNode(string name, string value, string attributes)
		{
			string result = EdiAckBuilder.FormatNode(name, value, attributes, FileUtils.ValueSeparator);
			return result;
		}

		/// <summary>
		/// Null values become empty text and no escaping is done. Attributes, when present, are
		/// inserted verbatim after the element name.
		/// </summary>
		private static string FormatNode(string name, string value, string attributes, string suffix)
		{
			string result;
			if (value == null)
			{
				value = "";
			}
			if (FileUtils.IsNullOrEmpty(attributes))
			{
				result = string.Format("<{0}>{1}</{2}>", name, value, name) + suffix;
			}
			else
			{
				object[] args = new object[] { name, attributes, value, name };
				result = string.Format("<{0} {1}>{2}</{3}>", args) + suffix;
			}
			return result;
		}

		/// <summary>
		/// Puts a separator before the content, so nested children start on a new line under their
		/// parent's opening tag.
		/// </summary>
		private static string WrapLines(string content)
		{
			string result = EdiAckBuilder.Surround(content, FileUtils.ValueSeparator, "");
			return result;
		}

		private static string Surround(string content, string prefix, string suffix)
		{
			string result;
			result = string.Format("{0}{1}{2}", prefix, content, suffix);
			return result;
		}

		/// <summary>
		/// Rows with a value are stored under their key. Rows without a value are searched one
		/// level deeper, and the key is stored with an empty value when nothing is found below or
		/// depth has run out. Returns whether the path had any rows.
		/// </summary>
		private static bool CollectValues(SolviTiaion4 navigator, string path, int depth, TypedTable<string, string> values)
		{
			int count = 0;
			if (depth > 0 && navigator.PathExists(path))
			{
				navigator.SetTarget(path);
				count = navigator.GetRowCount();
				for (int row = 0; row < count; ++row)
				{
					string key = navigator.GetRowKey(row);
					string value = navigator.GetRowTag(row);
					if (value.Length > 0)
					{
						values.Put(key, value);
					}
					else
					{
						if (!EdiAckBuilder.CollectValues(navigator, path + key + "/", depth - 1, values))
						{
							values.Put(key, value);
						}
						// The recursive call moves the navigator target, so it is reset here
						// before the next row is read from this level.
						navigator.SetTarget(path);
					}
				}
			}
			bool result = count > 0;
			return result;
		}

		/// <summary>
		/// The code is looked up as text, exactly as produced by the checks and readers above.
		/// </summary>
		private static string GetErrorDescription(string code)
		{
			EdiAckBuilder.EnsureErrorDescriptions();
			string result = EdiAckBuilder.errorDescriptions.Get(code);
			return result;
		}

		private static void EnsureErrorDescriptions()
		{
			// The outer check avoids locking once the table is filled; the inner check stops a
			// second thread from filling it again after waiting on the lock.
			if (EdiAckBuilder.errorDescriptions.CountEntries() == 0)
			{
				lock (EdiAckBuilder.errorDescriptions)
				{
					if (EdiAckBuilder.errorDescriptions.CountEntries() == 0)
					{
						EdiAckBuilder.errorDescriptions.Put("0", "Success");
						EdiAckBuilder.errorDescriptions.Put("2", "Syntax version or level not supported");
						EdiAckBuilder.errorDescriptions.Put("7", "Interchange recipient not actual recipient");
						EdiAckBuilder.errorDescriptions.Put("12", "Invalid value");
						EdiAckBuilder.errorDescriptions.Put("13", "Missing");
						EdiAckBuilder.errorDescriptions.Put("14", "Value not supported in this position");
						EdiAckBuilder.errorDescriptions.Put("15", "Not supported in this position");
						EdiAckBuilder.errorDescriptions.Put("16", "Too many constituents");
						EdiAckBuilder.errorDescriptions.Put("17", "No agreement");
						EdiAckBuilder.errorDescriptions.Put("18", "Unspecified error");
						EdiAckBuilder.errorDescriptions.Put("19", "Invalid decimal notation");
						EdiAckBuilder.errorDescriptions.Put("20", "Character invalid as service character");
						EdiAckBuilder.errorDescriptions.Put("21", "Invalid character(s)");
						EdiAckBuilder.errorDescriptions.Put("22", "Invalid service character(s)");
						EdiAckBuilder.errorDescriptions.Put("23", "Unknown Interchange sender");
						EdiAckBuilder.errorDescriptions.Put("24", "Too old");
						EdiAckBuilder.errorDescriptions.Put("25", "Test indicator not supported");
						EdiAckBuilder.errorDescriptions.Put("26", "Duplicate detected");
						EdiAckBuilder.errorDescriptions.Put("27", "Security function not supported");
						EdiAckBuilder.errorDescriptions.Put("28", "References do not match");
						EdiAckBuilder.errorDescriptions.Put("29", "Control count does not match number of instances received");
						EdiAckBuilder.errorDescriptions.Put("30", "Groups and messages/packages mixed");
						EdiAckBuilder.errorDescriptions.Put("31", "More than one message type in group");
						EdiAckBuilder.errorDescriptions.Put("32", "Lower level empty");
						EdiAckBuilder.errorDescriptions.Put("33", "Invalid occurrence outside message, package, or group");
						EdiAckBuilder.errorDescriptions.Put("34", "Nesting indicator not allowed");
						EdiAckBuilder.errorDescriptions.Put("35", "Too many data element or segment repetitions");
						EdiAckBuilder.errorDescriptions.Put("36", "Too many segment group repetitions");
						EdiAckBuilder.errorDescriptions.Put("37", "Invalid type of character(s)");
						EdiAckBuilder.errorDescriptions.Put("38", "Missing digit in front of decimal sign");
						EdiAckBuilder.errorDescriptions.Put("39", "Data element too long");
						EdiAckBuilder.errorDescriptions.Put("40", "Data element too short");
						EdiAckBuilder.errorDescriptions.Put("41", "Permanent communication network error");
						EdiAckBuilder.errorDescriptions.Put("42", "Temporary communication network error");
						EdiAckBuilder.errorDescriptions.Put("43", "Unknown interchange recipient");
						EdiAckBuilder.errorDescriptions.Put("45", "Trailing separator");
						EdiAckBuilder.errorDescriptions.Put("46", "Character set not supported");
						EdiAckBuilder.errorDescriptions.Put("47", "Envelope functionality not supported");
						EdiAckBuilder.errorDescriptions.Put("48", "Dependency Notes condition violated");
					}
				}
			}
		}
	}
}
