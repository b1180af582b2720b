/*
 * Runs a set of child nodes once per value taken from an integer or single-character range, from a
 * separator-split list, or from the attributes and values of an item. Options come either from a
 * parsed node's attributes or from the callback constructor, and are kept as FormatParser
 * instances that are evaluated against the ScriptContext at run time. ExecuteItem chooses the
 * source, writes per-pass values such as _value, _index, _attr, _count and _separator onto a
 * reused enum item, and pushes that item on the context for the children. The first handler runs
 * before the first pass, and the last handler runs after the loop only if a pass ran. Compile
 * emits code instead of running.
 */
using System.Collections;

namespace QuadeRix
{
	internal sealed class EnumKeyword : ISyntaxVisitor, INodeVisitor
	{
		private const string SuffixName = "_suffix";
		private const string AttrName = "_attr";
		private const string ValueName = "_value";
		private const string EnumItemName = "_enum";
		private const string IndexName = "_index";
		private const string SuffixAttribute = "_suffix";
		private const string CountName = "_count";
		private const string SeparatorName = "_separator";
		private FormatParser prefixParser;
		private FormatParser recurseParser;
		private FormatParser rangeParser;
		/// <summary>
		/// When true, an attribute with several values yields one pass per value instead of one
		/// pass with the values joined.
		/// </summary>
		private bool expand = false;
		private FormatParser namespaceParser;
		private FirstHandler firstHandler;
		private LastKeyword lastKeyword;
		/// <summary>
		/// ExecuteItem resets this and the first pass sets it, so the first handler runs once and
		/// the last handler runs only when at least one pass occurred.
		/// </summary>
		private bool hasStarted = false;
		private ItemCallback firstCallback;

		/// <summary>
		/// Slot roles as this class uses them: Primary holds listseparator, Secondary list,
		/// Tertiary sep, Quaternary item, Logger the enum item carrying per-pass values, Options
		/// the children callback, Context the last callback, and Cache the source node.
		/// </summary>
		private RuleStore.Wiring wiring = new RuleStore.Wiring();

		public EnumKeyword(XPathNode node)
		{
			wiring.Primary = null;
			recurseParser = null;
			wiring.Secondary = null;
			rangeParser = null;
			wiring.Tertiary = null;
			expand = false;
			firstHandler = null;
			lastKeyword = null;
			wiring.Logger = null;
			hasStarted = false;
			wiring.Options = null;
			firstCallback = null;
			wiring.Context = null;
			// The node is kept so that its attributes, children, position and error reporting can
			// be reached later, and every FormatParser built below is bound to it.
			wiring.Cache = node;

			// Each entry pairs an attribute name with its raw text. The name selects which parser
			// is built, and any unrecognised name aborts construction.
			ListCursor cursor = (ListCursor)wiring.Cache.Namespaces.GetIterator();
			while (cursor.HasNext())
			{
				ServerEntry entry = (ServerEntry)cursor.Next();
				string key = entry.GetKey() as string;
				object value = entry.GetExtra();

				if (TextCodec.EqualsIgnoreCase(key, "item"))
				{
					wiring.Quaternary = new FormatParser((string)value, wiring.Cache);
				}
				else if (TextCodec.EqualsIgnoreCase(key, "attr") || TextCodec.EqualsIgnoreCase(key, "prefix"))
				{
					// "attr" and "prefix" are two spellings of the same setting, and the later one
					// read wins.
					prefixParser = new FormatParser(value as string, wiring.Cache);
				}
				else if (TextCodec.EqualsIgnoreCase(key, "ns"))
				{
					namespaceParser = new FormatParser(value as string, wiring.Cache);
				}
				else if (TextHelper2.Matches<string, string>(key, "sep", 361, 337))
				{
					wiring.Tertiary = new FormatParser((string)value, wiring.Cache);
				}
				else if (TextHelper2.Matches<string, string>(key, "listseparator", 94, 102))
				{
					wiring.Primary = new FormatParser(value as string, wiring.Cache);
				}
				else if (TextCodec.EqualsIgnoreCase(key, "range"))
				{
					rangeParser = new FormatParser(value as string, wiring.Cache);
				}
				else if (TextCodec.EqualsIgnoreCase(key, "list"))
				{
					wiring.Secondary = new FormatParser((string)value, wiring.Cache);
				}
				else if (TextCodec.EqualsIgnoreCase(key, "recurse"))
				{
					recurseParser = new FormatParser((string)value, wiring.Cache);
				}
				else if (TextCodec.EqualsIgnoreCase(key, "expand"))
				{
					// Only a value equal to "true" under EqualsIgnoreCase enables expansion; any
					// other text leaves it off.
					expand = TextCodec.EqualsIgnoreCase(value as string, "true");
				}
				else
				{
					throw new RsbScriptException("rsb:enum", TransferPump.ReplaceText<string, string, string>("Unknown attribute ", key, ".", '\u017e', '\u0175'), wiring.Cache);
				}
			}

			// These checks run after all attributes are read, so attribute order does not matter.
			// Prefix and ns exclude each other, list excludes item, prefix, ns and range, and
			// range excludes item, prefix and ns.
			if (namespaceParser != null && prefixParser != null)
			{
				throw new RsbScriptException("rsb:enum", "An item can be enumerated based on a prefix OR a namespace, not both.", wiring.Cache);
			}

			if (wiring.Secondary != null && (wiring.Quaternary != null || prefixParser != null || namespaceParser != null || rangeParser != null))
			{
				throw new RsbScriptException("rsb:enum", "Only list and separator may be specified when enumerating through a list.", wiring.Cache);
			}

			if (rangeParser != null && (wiring.Quaternary != null || prefixParser != null || namespaceParser != null))
			{
				throw new RsbScriptException("rsb:enum", "Item, prefix or separator should not be specified while enumerating through a range", wiring.Cache);
			}
		}

		/// <summary>
		/// Runs one pass of the children. The _separator value is listseparator if given, else sep,
		/// else ",". On the very first pass it is forced to "" after the first handler runs, so
		/// templates can put _separator before each value: for values a, b and c with no options
		/// the passes see "", "," and ",". A BreakException thrown by a child ends only this pass,
		/// and the caller's loop moves on to the next value.
		/// </summary>
		private static void ExecuteIteration(EnumKeyword keyword, ScriptContext context)
		{
			try
			{
				string separator = ",";
				if (keyword.wiring.Tertiary != null)
				{
					separator = keyword.wiring.Tertiary.EvaluateRequired(context);
				}

				if (keyword.wiring.Primary != null)
				{
					separator = keyword.wiring.Primary.EvaluateRequired(context);
				}

				if (!keyword.hasStarted)
				{
					keyword.ExecuteFirst(context);
					separator = "";
				}

				keyword.hasStarted = true;
				keyword.wiring.Logger.SetValue(SeparatorName, separator);

				keyword.ExecuteChildren(context);
			}
			catch (BreakException)
			{
			}
		}

		/// <summary>
		/// Evaluates list, splits it using sep (newline by default) and runs one pass per trimmed
		/// piece that does not match "". _count is the number of split pieces including blank ones,
		/// and _index is the piece's 1-based position in the split, so blanks leave gaps: splitting
		/// "a,,b" on "," gives _count 3 and passes with _index 1 and 3.
		/// </summary>
		private static void EnumerateList(EnumKeyword keyword, ScriptContext context)
		{
			string list = keyword.wiring.Secondary.EvaluateRequired(context);
			string separator = "\n";

			if (keyword.wiring.Tertiary != null)
			{
				separator = keyword.wiring.Tertiary.EvaluateRequired(context);
			}

			string[] values = (string[])MelmeTro.RnifportOps.ReceiveFile.SplitString<string>(list, ConfigKeys5.ConvertToChars<string>(separator, 786, 895), '{', 88);
			keyword.wiring.Logger.SetValue(CountName, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", values.Length, 511, 498));
			for (int index = 0; index < values.Length; index++)
			{
				string value = (string)EnumParser.TrimText<string>(values[index], 895, 885);
				if (!TextHelper2.Matches<string, string>(value, "", 188, 139))
				{
					keyword.wiring.Logger.SetValue(IndexName, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", index + 1, 344, 341));

					keyword.wiring.Logger.SetValue(ValueName, value);

					ExecuteIteration(keyword, context);
				}
			}
		}

		/// <summary>
		/// Accepts "start..end" or a bare end. A bare integer starts at 1 and a bare non-integer
		/// starts at "a", so "5" means 1..5 and "e" means a..e. An integer end needs an integer
		/// start; otherwise both ends must be single characters, and anything else throws.
		/// </summary>
		private static void EnumerateRange(EnumKeyword keyword, ScriptContext context)
		{
			string range = keyword.rangeParser.EvaluateRequired(context);
			int separatorIndex = -1;
			string start = null;
			string end = null;
			int step, from, to, current;
			char fromChar, toChar;

			if ((separatorIndex = ConnectionHandlerBase2.FindTextIndex<string, string>(range, "..", 951, 991)) != -1)
			{
				start = TextCodec.Substring(range, 0, separatorIndex);
				end = TextCodec.TailOfString(range, separatorIndex + 2);
			}
			else
			{
				end = range;
				if (RsbUtilities.IsParsableInt(end))
				{
					start = "1";
				}
				else
				{
					start = "a";
				}
			}

			if (RsbUtilities.IsParsableInt(end))
			{
				step = 1;
				from = 0;
				to = RsbUtilities.ParseIntOrZero(end);
				if (RsbUtilities.IsParsableInt(start))
				{
					from = RsbUtilities.ParseIntOrZero(start);
				}
				else
				{
					throw new RsbScriptException("rsb:enum", "Invalid range, e.g of valid ranges are 1..20, a..z, A..z, z..a etc :", keyword.wiring.Cache);
				}

				// Step is -1 when the range runs downward. The loop stops at to + step rather than
				// at to so that the end is included: for 3..1, current takes 3, 2 and 1, then
				// stops on reaching 0.
				if (!(to >= from))
				{
					step = -1;
				}

				for (current = from; current != to + step; current += step)
				{
					keyword.wiring.Logger.SetValue(ValueName, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", current, 518, 523));

					ExecuteIteration(keyword, context);
				}
			}
			else
			{
				// Character ranges walk the character codes one at a time, so "a..c" yields a, b,
				// c and "c..a" yields c, b, a. A range such as "A..z" also passes through every
				// code that lies between the two letters.
				if (EncodeStream.GetStringLength<string>(end, 271, 312) == 1 && EncodeStream.GetStringLength<string>(start, 220, 235) == 1)
				{
					fromChar = DotStuffedReader.CharAt<string>(start, 0, '\u01c6', 470);
					toChar = DotStuffedReader.CharAt<string>(end, 0, '\u01b2', 418);
					step = 1;
					if (!(toChar >= fromChar))
					{
						step = -1;
					}

					for (current = fromChar; current != toChar + step; current += step)
					{
						keyword.wiring.Logger.SetValue(ValueName, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (char)current, 461, 448));

						ExecuteIteration(keyword, context);
					}
				}
				else
				{
					throw new RsbScriptException("rsb:enum", "Invalid range, e.g of valid ranges are 1..20, a..z, A..z, z..a etc :", keyword.wiring.Cache);
				}
			}
		}

		/// <summary>
		/// Entry point when the node is interpreted: it calls Finish on the context and sets its
		/// level to the node's position before running the enumeration.
		/// </summary>
		public void WriteTo(ScriptContext context)
		{
			context.Finish();
			context.SetLevel(wiring.Cache.Position);

			ExecuteItem(this, context);
		}

		/// <summary>
		/// Resolves which item and attribute pattern to enumerate, then dispatches to range, list
		/// or attribute enumeration. The pattern defaults to "*". With attr "person.tel", the part
		/// before the first dot names the item to look up and the rest becomes the pattern.
		/// </summary>
		public static void ExecuteItem(EnumKeyword keyword, ScriptContext context)
		{
			keyword.hasStarted = false;
			string attrName = "*";
			string ns = null;
			object item = null;

			// The enum item is created once per keyword, under a name that is unique in the
			// context, and later executions reuse it; its values are cleared before and after each
			// run.
			if (keyword.wiring.Logger == null)
			{
				string enumName = context.GenerateUniqueName(EnumItemName);
				keyword.wiring.Logger = (ChannelInfo)context.GetOrCreateItem(enumName);
			}

			if (keyword.prefixParser != null)
			{
				attrName = keyword.prefixParser.EvaluateRequired(context);

				int dotIndex = SocketSupport.IndexOfChar<string>(attrName, '.', 215, 145);

				// An item name may come from item or from a dotted attr, but giving both is an
				// error.
				if (keyword.wiring.Quaternary != null && dotIndex != -1)
				{
					string[] parts = new string[5];
					parts[0] = "You can either specify an item name using the item parameter or as part of the attr parameter but not both. Item parameter specified is ";
					parts[1] = keyword.wiring.Quaternary.EvaluateRequired(context);
					parts[2] = " and attr parameter specified is ";
					parts[3] = attrName;
					parts[4] = ".";

					throw new RsbScriptException("rsb:enum", MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 30, 33), keyword.wiring.Cache);
				}

				if (dotIndex != -1)
				{
					if (dotIndex == EncodeStream.GetStringLength<string>(attrName, 6, 49))
					{
						throw new RsbScriptException("rsb:enum", "The attr parameter should not end in '.'", keyword.wiring.Cache);
					}

					item = context.FindItem(TextCodec.Substring(attrName, 0, dotIndex));

					attrName = TransferEventsBase.EncodeValue<string>(TextCodec.TailOfString(attrName, dotIndex + 1), '\u0263', 632);
				}
			}

			if (keyword.wiring.Quaternary != null)
			{
				string itemName = keyword.wiring.Quaternary.EvaluateRequired(context);

				// The name "_" refers to the item currently on top of the context's primary stack,
				// not to a named item.
				if (TextHelper2.Matches<string, string>(itemName, "_", 241, 198))
				{
					item = context.PeekPrimaryItem();
				}
				else
				{
					item = context.FindItem(itemName);
				}

				if (item as ChannelInfo == null)
				{
					throw new RsbScriptException("rsb:enum", TransferPump.ReplaceText<string, string, string>("The item ", keyword.wiring.Quaternary.EvaluateRequired(context), " does not exist.", '\u02ba', '\u02b1'), keyword.wiring.Cache);
				}
			}
			else
			{
				// Without item, an item found through a dotted attr is kept; otherwise the current
				// primary item is used.
				if ((ChannelInfo)item == null)
				{
					item = context.PeekPrimaryItem();
				}
			}

			if (keyword.namespaceParser != null)
			{
				ns = keyword.namespaceParser.EvaluateRequired(context);
			}

			keyword.wiring.Logger.ClearValues();
			keyword.wiring.Logger.SetParentItem(item as ChannelInfo);

			try
			{
				UntypedList names = null;
				bool recurse = true;

				// Pushing the enum item as both primary and extra item lets children resolve it.
				// The finally block pops both in reverse order and detaches the parent, so the
				// context is restored even if a pass throws.
				context.PushPrimaryItem(keyword.wiring.Logger);

				context.PushExtraItem(keyword.wiring.Logger);

				if (keyword.rangeParser != null)
				{
					EnumerateRange(keyword, context);
				}
				else if (keyword.wiring.Secondary != null)
				{
					EnumerateList(keyword, context);
				}
				else
				{
					// Recursion into the item's attributes is on by default and is turned off only
					// when recurse, after EncodeValue, matches "false".
					if (keyword.recurseParser != null && TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(keyword.recurseParser.EvaluateRequired(context), '\u03d2', 969), "false", 726, 737))
					{
						recurse = false;
					}

					// This branch handles a single named attribute and is taken when attrName
					// passes the "#" suffix check or fails the "*" suffix check. A pattern ending
					// in "*" alone, including the default "*", goes to the wildcard branch below.
					if (!(!MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(attrName, "#", 139, '\u0096') && MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(attrName, "*", 543, '\u0202')))
					{
						// A trailing "#" is removed, so "tel#" looks up "tel". Each of its values
						// then gets its own pass, with _attr built from the name, "#" and the
						// 1-based index.
						if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(attrName, "#", 794, '\u0307'))
						{
							attrName = TextCodec.Substring(attrName, 0, EncodeStream.GetStringLength<string>(attrName, 515, 564) - 1);
						}

						// Lookup honours the item's case setting. A pattern that does not parse to
						// a ColumnReader, or an attribute with no values, produces no passes.
						ColumnReader column = RsbUtilities.ParseUriWithOptions(attrName, ((ChannelInfo)item).IgnoreCase()) as ColumnReader;

						if (column != null)
						{
							UntypedList values = ((ChannelInfo)item).FindValues(column.Value, true);

							if (values != null)
							{
								for (int index = 0; index < values.CountItems(); index++)
								{
									keyword.wiring.Logger.SetValue(AttrName, Asn1BitString.JoinValues<object, object, object>(attrName, "#", index + 1, 543, 639));

									keyword.wiring.Logger.SetValue(ValueName, (string)values.GetAt(index));

									keyword.wiring.Logger.SetValue(IndexName, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", index + 1, 335, 322));

									ExecuteIteration(keyword, context);
								}
							}
						}
					}
					else
					{
						// With ns, attributes are searched with "@" joined to the namespace
						// instead of the attr pattern. The names are sorted before iterating, so
						// pass order does not depend on storage order.
						if (ns != null)
						{
							names = ((ChannelInfo)item).FindAttributes(PathAndCryptoSupport.JoinPaths<string, string>("@", ns, 433, 406), recurse);
						}
						else
						{
							names = ((ChannelInfo)item).FindAttributes(attrName, recurse);
						}

						BlockWriter.SortList<ArrayList>(names, 185, 141);

						// This separator joins several values of one attribute when not expanding.
						// It uses sep only, with newline as the default, while _separator in
						// ExecuteIteration also considers listseparator.
						string separator = "\n";

						if (keyword.wiring.Tertiary != null)
						{
							separator = keyword.wiring.Tertiary.EvaluateRequired(context);
						}

						for (int attrIndex = 0; attrIndex < names.CountItems(); attrIndex++)
						{
							string name = (string)names.GetAt(attrIndex);

							string joined = "";
							// Names matching "_" are skipped entirely.
							if (!TextHelper2.Matches<string, string>(name, "_", 864, 856))
							{
								ColumnReader column = RsbUtilities.ParseUriWithOptions(name, ((ChannelInfo)item).IgnoreCase()) as ColumnReader;

								if (column != null)
								{
									UntypedList values = ((ChannelInfo)item).FindValues(column.Value, true);

									if (values != null)
									{
										// With expand set and more than one value, each value gets
										// its own pass. _index stays the attribute's position in
										// the sorted list while _attr carries the value's
										// position: the second value of the third attribute gives
										// _attr built from the name, "#" and 2, with _index 3.
										if (keyword.expand && values.CountItems() > 1)
										{
											for (int index = 0; index < values.CountItems(); index++)
											{
												keyword.wiring.Logger.ReplaceAttribute(CountName, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", values.CountItems(), 52, 57));

												keyword.wiring.Logger.SetValue(AttrName, Asn1BitString.JoinValues<object, object, object>(name, "#", index + 1, 499, 403));

												keyword.wiring.Logger.SetValue(ValueName, (string)values.GetAt(index));

												keyword.wiring.Logger.SetValue(IndexName, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", attrIndex + 1, 601, 596));

												ExecuteIteration(keyword, context);
											}
										}
										else
										{
											// Otherwise the values are combined with the separator
											// between them and one pass runs per attribute: values
											// x and y with the default separator give _value "x",
											// newline, "y", and _count 2. A single value always
											// takes this path.
											for (int index = 0; index < values.CountItems(); index++)
											{
												if (index != 0)
												{
													joined = PathAndCryptoSupport.JoinPaths<string, string>(joined, separator, 830, 793);
												}

												joined = PathAndCryptoSupport.JoinPaths<string, string>(joined, (string)values.GetAt(index), 42, 13);
											}

											keyword.wiring.Logger.ReplaceAttribute(CountName, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", values.CountItems(), 710, 715));

											keyword.wiring.Logger.ReplaceAttribute(AttrName, name);

											keyword.wiring.Logger.ReplaceAttribute(ValueName, joined);

											keyword.wiring.Logger.ReplaceAttribute(IndexName, string.Concat("", attrIndex + 1));

											ExecuteIteration(keyword, context);
										}
									}
								}
							}
						}
					}
				}
			}
			catch (BreakOutsideLoopException)
			{
			}
			finally
			{
				keyword.wiring.Logger.SetParentItem(null);
				keyword.wiring.Logger.ClearValues();
				context.PopExtraItem();
				context.PopPrimaryItem();
			}

			// A BreakOutsideLoopException from any pass ends the whole enumeration, but cleanup
			// still happens first. The last handler therefore runs without the enum item pushed,
			// and it is skipped when no pass ran, for example with an empty list or a missing
			// attribute.
			if (keyword.hasStarted)
			{
				keyword.ExecuteLast(context);
			}
		}

		/// <summary>
		/// A children callback, set by the callback constructor, takes precedence. Otherwise each
		/// child node's attached visitor is interpreted in order, and children without one are
		/// skipped.
		/// </summary>
		protected internal void ExecuteChildren(ScriptContext context)
		{
			if (wiring.Options != null)
			{
				wiring.Options.Invoke(context);
			}
			else if (wiring.Cache != null)
			{
				ArrayList children = wiring.Cache.CollectNodes();
				ListCursor cursor = (ListCursor)((UntypedList)children).GetIterator();
				while (cursor.HasNext())
				{
					XPathNode child = (XPathNode)cursor.Next();
					ISyntaxVisitor visitor = (ISyntaxVisitor)child.pendingValue;

					if (visitor != null)
					{
						visitor.WriteTo(context);
					}
				}
			}
		}

		/// <summary>
		/// The callback wins over the node handler; with neither, nothing runs.
		/// </summary>
		protected internal void ExecuteFirst(ScriptContext context)
		{
			if (firstCallback != null)
			{
				firstCallback.Invoke(context);
			}
			else if (firstHandler != null)
			{
				firstHandler.WriteTo(context);
			}
		}

		/// <summary>
		/// The callback wins over the node keyword; with neither, nothing runs.
		/// </summary>
		protected internal void ExecuteLast(ScriptContext context)
		{
			if (wiring.Context != null)
			{
				wiring.Context.Invoke(context);
			}
			else if (lastKeyword != null)
			{
				lastKeyword.WriteTo(context);
			}
		}

		/// <summary>
		/// First and last children are detached from the node tree and kept aside, so
		/// ExecuteChildren and Compile do not treat them as ordinary children; ExecuteFirst and
		/// ExecuteLast run them instead. All other children are left in place.
		/// </summary>
		public void AttachChild(XPathNode node)
		{
			if (node.pendingValue is FirstHandler)
			{
				wiring.Cache.RemoveChild(node);
				firstHandler = (FirstHandler)node.pendingValue;
			}
			else if (node.pendingValue is LastKeyword)
			{
				wiring.Cache.RemoveChild(node);
				lastKeyword = (LastKeyword)node.pendingValue;
			}
		}

		/// <summary>
		/// Builds the keyword without a node, so the parsers get a null node and the first,
		/// children and last callbacks replace node handlers. Only non-null arguments create
		/// parsers, and no combination checks run here.
		/// </summary>
		public EnumKeyword(string item, string attr, string ns, string separator, string listSeparator, string range, string list, string recurse, bool expandValues, ItemCallback first, ItemCallback children, ItemCallback last)
		{
			wiring.Primary = null;
			recurseParser = null;
			wiring.Secondary = null;
			rangeParser = null;
			wiring.Tertiary = null;
			expand = false;
			firstHandler = null;
			lastKeyword = null;
			wiring.Logger = null;
			hasStarted = false;
			wiring.Options = null;
			firstCallback = null;
			wiring.Context = null;

			firstCallback = first;
			wiring.Options = children;
			wiring.Context = last;

			if (item != null)
			{
				wiring.Quaternary = new FormatParser(item, null);
			}

			if (attr != null)
			{
				prefixParser = new FormatParser(attr, null);
			}

			if (ns != null)
			{
				namespaceParser = new FormatParser(ns, null);
			}

			if (separator != null)
			{
				wiring.Tertiary = new FormatParser(separator, null);
			}

			if (listSeparator != null)
			{
				wiring.Primary = new FormatParser(listSeparator, null);
			}

			if (range != null)
			{
				rangeParser = new FormatParser(range, null);
			}

			if (list != null)
			{
				wiring.Secondary = new FormatParser(list, null);
			}

			if (recurse != null)
			{
				recurseParser = new FormatParser(recurse, null);
			}

			expand = expandValues;
		}

		/// <summary>
		/// Writes a call to RSBEnumKeyWord.Exec with nine settings in a fixed order: item, attr,
		/// ns, sep, listseparator, range, list, recurse and expand.
		/// </summary>
		public void Compile(CodeWriter writer)
		{
			if (wiring.Cache != null)
			{
				writer.WriteFieldReference(wiring.Cache).NewLine();
			}

			CodeWriter call = writer.Write("RSBEnumKeyWord.Exec(");
			string typeName = "RSBEnumKeyWord";
			object[] arguments = new object[9];
			arguments[0] = wiring.Quaternary;
			arguments[1] = prefixParser;
			arguments[2] = namespaceParser;
			arguments[3] = wiring.Tertiary;
			arguments[4] = wiring.Primary;
			arguments[5] = rangeParser;
			arguments[6] = wiring.Secondary;
			arguments[7] = recurseParser;
			arguments[8] = expand;
			call.WriteArguments(typeName, arguments);

			ArrayList children = wiring.Cache.CollectNodes();

			// When there is a first handler, any children or a last handler, the end of the
			// argument list is trimmed and a block follows. It holds execFirst, execChildren and
			// execLast bodies in that order, with a null placeholder for each one that is absent.
			// Otherwise three null placeholders close the call.
			if (!(firstHandler == null && ((UntypedList)children).CountItems() <= 0 && lastKeyword == null))
			{
				writer.RemoveLast(1).Write("/*@*/) {/*@*/").NewLine().Indent();

				if (firstHandler != null)
				{
					writer.Write("/*@*/protected void execFirst/*@*//*#, delegate#*/(RSBIntContext ").Write(writer.NextTempName()).Write(") throws RSBException {").NewLine().Indent();

					firstHandler.Compile(writer);

					writer.Outdent().Write("}").NewLine();
					writer.EndBlock();
				}
				else
				{
					writer.Write("/*#, null#*/");
				}

				if (((UntypedList)children).CountItems() > 0)
				{
					writer.Write("/*@*/protected void execChildren/*@*//*#, delegate#*/(RSBIntContext ").Write(writer.NextTempName()).Write(") throws RSBException {").NewLine().Indent();

					ListCursor cursor = (ListCursor)((UntypedList)children).GetIterator();
					while (cursor.HasNext())
					{
						XPathNode child = (XPathNode)cursor.Next();
						ISyntaxVisitor visitor = (ISyntaxVisitor)child.pendingValue;

						if (visitor != null)
						{
							visitor.Compile(writer);
						}
					}

					writer.Outdent().Write("}").NewLine();
					writer.EndBlock();
				}
				else
				{
					writer.Write("/*#, null#*/");
				}

				if (lastKeyword != null)
				{
					writer.Write("/*@*/protected void execLast/*@*//*#, delegate#*/(RSBIntContext ").Write(writer.NextTempName()).Write(") throws RSBException {").NewLine().Indent();

					lastKeyword.Compile(writer);

					writer.Outdent().Write("}").NewLine();
					writer.EndBlock();
				}
				else
				{
					writer.Write("/*#, null#*/");
				}

				writer.Outdent().Write("/*@*/}/*@*//*#)#*/");
			}
			else
			{
				writer.RemoveLast(1).Write("/*#, null, null, null#*/)");
			}

			// Source information is appended as the final argument before the statement ends.
			writer.Write(", ").WriteSourceInfo().Write(")").EndStatement();
		}
	}
}
