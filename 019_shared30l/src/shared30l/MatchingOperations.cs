/*
 * Turns bracketed format expressions into literal text plus formatting segments, and renders those
 * segments against a query session. It also runs child processors once per entry of an attribute,
 * list or range, adapts a basic item to the item interface, and decides which numbered modes are
 * enabled. FormatString parses text into a mixed list of strings and FormatSegment objects, and
 * each segment holds an optional item expression, a formatter expression and a chain of
 * ValueFormatter objects. ItemEnumerator writes each entry into a scratch item pushed on the
 * session, then runs its children. The session's item and output stacks are pushed and popped in
 * matching order around every enumeration.
 */
using System;
using MelmeTro;

namespace shared30l
{
	/// <summary>
	/// Parse runs a character state machine. State 1 is literal text and state 2 follows a
	/// backslash in literal text. Inside a segment, state 8 is after '[' and before any '.' or '|',
	/// state 3 is after the item '.', and state 7 is after the formatter '|'. State 5 is inside an
	/// evaluator's '(' argument list, states 6 and 9 are inside single and double quotes, state 4
	/// follows a closing quote, and state 10 follows a backslash inside quotes.
	/// </summary>
	internal sealed class FormatString
	{
		private const int QuotedEscapeState = 10;
		private bool hasFormatter;
		/// <summary>
		/// Holds literal strings and FormatSegment objects in source order; the readers tell them
		/// apart with a type test on each entry.
		/// </summary>
		private StringList parts;
		private string plainText;
		private XPathNode node;
		/// <summary>
		/// Every text passed to Parse is appended here, so error messages and ToString show the
		/// whole accumulated input.
		/// </summary>
		private string expression = "";
		private FormatSegment segment = null;
		private string evaluatorName = "";
		private StringList evaluatorArgs = new StringList ();
		/// <summary>
		/// Counts '[' characters nested inside a segment's item or formatter text, so that the
		/// matching inner ']' is kept as text instead of closing the segment.
		/// </summary>
		private int bracketDepth = 0;
		/// <summary>
		/// The state to return to once an escaped character has been consumed, either literal text
		/// or one of the two quote states.
		/// </summary>
		private int previousState = 1;
		private int state = 1;
		/// <summary>
		/// Collects the characters of the current token and is not reset between Parse calls, so
		/// Finish has to deal with whatever is left at the end.
		/// </summary>
		private string buffer = "";

		public FormatString (string text, XPathNode node) : this(text, node, false)
		{
		}

		/// <summary>
		/// With deferFinish set, the caller can feed more text through Parse and then call Finish
		/// itself; Finish throws unless the machine is back in state 1.
		/// </summary>
		public FormatString (string text, XPathNode node, bool deferFinish)
		{
			parts = new StringList ();
			hasFormatter = false;
			this.node = node;
			plainText = "";

			Parse (text);

			bool skip = deferFinish;
			if (!skip) {
				Finish ();
			}
		}

		public void Parse (string text)
		{
			// The text is appended before the early-return check below, so it is recorded even
			// when nothing is scanned.
			expression = CryptoParameters.ConcatStrings (expression, text, 848, 847);

			// When StringChecks.e on the text yields zero, the loop is skipped entirely.
			bool skip = !(StringChecks.e (text, 529, 626) == 0);
			if (!skip) {
				return;
			}

			int index;
			char ch;
			string name;

			// parse input string
			for (index = 0; index < text.Length; index++) {
				ch = Asn1Object.GetCharAt (text, index, 282, 278);

				switch (ch) {
				case '"':
					// double quote
					skip = !(state == 5);
					// In state 5 an opening quote starts a quoted argument and drops anything
					// already buffered, so in upper(ab"x") only x survives.
					if (!skip) {
						buffer = "";
						state = 9;
						continue;
					}
					// encountered a '"' within quotes and preceeded by a '\'
					skip = !(state == QuotedEscapeState);
					// An escaped quote inside quotes is kept as the bare quote character, and the
					// saved quote state resumes.
					if (!skip) {
						buffer = ODataQueryWriter.ConcatValues (buffer, '"', 449, 473);
						state = previousState;
						continue;
					}

					skip = !(state == 9);
					// The closing quote turns the argument into its own fully parsed FormatString,
					// so brackets inside quotes become nested segments. State 4 then expects ','
					// or ')', and both throw if characters were buffered after the quote.
					if (!skip) {
						evaluatorArgs.r (new FormatString (buffer, node, false));
						buffer = "";
						state = 4;
						continue;
					}
					break;
				case '\'':
					// single quote
					skip = !(state == 5);
					if (!skip) {
						buffer = "";
						state = 6;
						continue;
					}

					skip = !(state == QuotedEscapeState);
					if (!skip) {
						buffer = ODataQueryWriter.ConcatValues (buffer, '\'', 945, 937);
						state = previousState;
						continue;
					}

					skip = !(state == 6);
					if (!skip) {
						evaluatorArgs.r (new FormatString (buffer, node, false));
						buffer = "";
						state = 4;
						continue;
					}
					break;
				case '(':
					// encountered a '(' enclosed within brackets (a '(' preceded by a '\' is kept as a normal character)
					skip = !(state == 7);
					if (!skip) {
						// A '(' is only special in state 7; the buffered text before it becomes
						// the evaluator name, and '(' anywhere else is kept as a character.
						evaluatorName = HttpFileService.NormalizePath (buffer, 601, 635);
						buffer = "";
						state = 5;
						continue;
					}
					break;
				case ')':
					// encountered a closing ')' enclosed within brackets
					skip = !(state == 5);
					if (!skip) {
						// found prefix args closing seperator, now process the remaining prefix data
						skip = StringChecks.e (HttpFileService.NormalizePath (buffer, 54, 20), 707, 672) <= 0;
						if (!skip) {
							evaluatorArgs.r (new FormatString (HttpFileService.NormalizePath (buffer, 843, 873), node, false));
						}
						// Each closed call becomes one ValueFormatter on the segment, and a new
						// argument list is started for the next call.
						segment.Arguments.r (new ValueFormatter (evaluatorName, evaluatorArgs, text, node));
						evaluatorName = "";
						evaluatorArgs = new StringList ();
						buffer = "";
						state = 7;
						continue;
					}
					// encountered a closing ')' enclosed within parenthesis
					skip = !(state == 4);
					if (!skip) {
						// A quoted last argument was already added at its closing quote, so only
						// the call itself is recorded here.
						segment.Arguments.r (new ValueFormatter (evaluatorName, evaluatorArgs, text, node));
						evaluatorName = "";
						evaluatorArgs = new StringList ();
						skip = StringChecks.e (HttpFileService.NormalizePath (buffer, 2, 32), 18, 113) <= 0;
						if (!skip) {
							throw new RssScriptException ("rsb:format", CryptoParameters.ConcatStrings ("Parameter to an evaluator if quoted, should not have any other characters following it. Evaluating ", expression, 923, 900), node);
						}
						buffer = "";
						state = 7;
						continue;
					}
					break;
				case '.':
					// Only the first '.' at depth zero splits the item from the attribute. After
					// it the state is 3, so later dots stay in the attribute text: [a.b.c] gives
					// item a and attribute text b.c.
					skip = !(state == 8);
					if (!skip) {
						// encountered a '.'  enclosed within brackets
						skip = !(bracketDepth == 0);
						if (!skip) {
							skip = !StringChecks.p (buffer, "", 525, 622);
							// the item name is empty
							if (!skip) {
								throw new RssScriptException ("rsb:format", "Invalid formatter, the item name is empty.", node);
							}
							skip = segment.Item == null;
							if (!skip) {
								throw new RssScriptException ("rsb:format", "Invalid formatter", node);
							}
							// The item name is parsed as its own FormatString, so it may itself
							// contain segments that are evaluated at render time.
							segment.Item = new FormatString (HttpFileService.NormalizePath (buffer, 54, 20), node, false);
							buffer = "";
							state = 3;
							continue;
						}
					}
					break;
				case ',':
					skip = !(state == 5);
					if (!skip) {
						// found prefix args seperator, now process the remaining prefix data
						evaluatorArgs.r (new FormatString (HttpFileService.NormalizePath (buffer, 85, 119), node, false));
						buffer = "";
						state = 5;
						continue;
					}

					// encountered a comma separator with args enclosed within parenthesis
					skip = !(state == 4);
					if (!skip) {
						skip = StringChecks.e (HttpFileService.NormalizePath (buffer, 670, 700), 14, 109) <= 0;
						if (!skip) {
							throw new RssScriptException ("rsb:format", CryptoParameters.ConcatStrings ("Parameter to an evaluator if quoted, should not have any other characters following it. Evaluating ", expression, 216, 199), node);
						}
						buffer = "";
						state = 5;
						continue;
					}
					break;
				case '[':
					// an opening bracket, is treated as a special character only if there is one is not preceded by a backslash
					skip = !(state == 1);
					if (!skip) {
						// The first unescaped '[' marks the string as formatted. Any literal text
						// gathered so far is stored as a string part before the new segment
						// begins.
						hasFormatter = true;
						skip = StringChecks.e (buffer, 217, 186) <= 0;
						if (!skip) {
							parts.r (buffer);
						}
						segment = new FormatSegment ();
						buffer = "";
						state = 8;
						continue;
					}

					// In literal text, \[ yields a literal '[' rather than opening a segment.
					skip = state != 2 || !(previousState == 1);
					if (!skip) { // the backslash is to be ignored only if will be retained if preceding a special character
						buffer = ODataQueryWriter.ConcatValues (buffer, '[', 776, 784);
						state = previousState;
						continue;
					}

					skip = state != 3 && !(state == 8);
					// A '[' inside the segment head is kept as text and raises bracketDepth, so
					// its matching ']' will not end the segment.
					if (!skip) {
						buffer = ODataQueryWriter.ConcatValues (buffer, '[', 410, 386);
						this.bracketDepth++;
						continue;
					}
					break;
				case ']':
					// a closing bracket
					skip = !(state == 7);
					// A ']' after an evaluator chain closes the segment. A trailing name without
					// parentheses still becomes a ValueFormatter with an empty argument list: for
					// [a|upper], '|' sets the formatter to a, and ']' adds upper.
					if (!skip) {
						name = HttpFileService.NormalizePath (buffer, 858, 888);
						skip = StringChecks.e (name, 701, 734) <= 0;
						if (!skip) {
							// This ValueFormatter receives the current argument list, which is
							// still empty when no '(' was seen since the last call.
							segment.Arguments.r (new ValueFormatter (name, evaluatorArgs, text, node));
						}
						parts.r (segment);
						segment = new FormatSegment ();
						evaluatorArgs = new StringList ();
						buffer = "";
						state = 1;
						continue;
					}

					skip = state != 3 && !(state == 8);
					// A ']' with no '|' makes the whole buffered head the formatter. A
					// ValueFormatter built from the node and text alone becomes its only argument,
					// so [title] still renders through one formatter.
					if (!skip) {
						// the endiing part of a formatter enclosed within brackets
						skip = !(this.bracketDepth == 0);
						if (!skip) {
							skip = !StringChecks.p (buffer, "", 737, 642);
							// the name of the formatter attribute is empty
							if (!skip) {
								throw new RssScriptException ("rsb:format", "Invalid formatter, attribute name must be specified.", node);
							}
							segment.Formatter = new FormatString (HttpFileService.NormalizePath (buffer, 302, 268), node, false);
							segment.Arguments.r (new ValueFormatter (node, text));
							parts.r (segment);
							segment = new FormatSegment ();
							buffer = "";
							state = 1;
						} else {
							// A nested ']' closes one depth level and is kept as text.
							this.bracketDepth--;
							buffer = ODataQueryWriter.ConcatValues (buffer, ']', 768, 792);
						}
						continue;
					}

					skip = state != 2 || !(previousState == 1);
					if (!skip) { // the backslash is to be ignored only if will be retained if preceding a special character
						// In literal text, \] yields a literal ']'.
						buffer += ']';
						state = previousState;
						continue;
					}
					break;
				case '\\':
					// encountered a backslash with no special casing
					skip = !(state == 1);
					if (!skip) {
						previousState = state;
						state = 2;
						continue;
					}

					// encountered a backslash within quotes
					skip = state != 6 && !(state == 9);
					if (!skip) {
						previousState = state;
						state = QuotedEscapeState;
						continue;
					}

					skip = !(state == 2);
					// A doubled backslash yields one backslash.
					if (!skip) { // escape a backslash using another back slash
						state = previousState;
						buffer = ODataQueryWriter.ConcatValues (buffer, '\\', 278, 270);
						continue;
					}
					break;
				case '|':

					skip = state != 3 && !(state == 8);
					// A '|' at depth zero in the head ends the formatter name and moves to the
					// evaluator chain in state 7.
					if (!skip) {
						// this is when a formatter is specifed
						skip = !(this.bracketDepth == 0);
						if (!skip) {
							skip = !StringChecks.p (buffer, "", 367, 268);
							// the name of the formatter attribute is empty
							if (!skip) {
								throw new RssScriptException ("rsb:format", "Invalid formatter, attribute name must be specified.", node);
							}
							name = HttpFileService.NormalizePath (buffer, 835, 865);
							segment.Formatter = new FormatString (name, node, false);
							buffer = "";
							state = 7;
							continue;
						}
					} else {
						skip = !(state == 7);
						// In state 7 a '|' separates evaluators that take no arguments:
						// [a|trim|upper] adds trim here and upper at ']'. After a ')', the buffer
						// is empty and nothing is added.
						if (!skip) {
							// this is when prefixes are specified
							name = HttpFileService.NormalizePath (buffer, 486, 452);
							skip = StringChecks.e (name, 955, 984) <= 0;
							if (!skip) {
								segment.Arguments.r (new ValueFormatter (name, evaluatorArgs, text, node));
							}
							evaluatorArgs = new StringList ();
							buffer = "";
							state = 7;
							continue;
						}
					}
					break;
				case 'n':
					// After a backslash, n, r and t become newline, carriage return and tab.
					skip = !(state == 2);
					if (!skip) {
						buffer = ODataQueryWriter.ConcatValues (buffer, '\n', 847, 855);
						state = previousState;
						continue;
					}
					break;
				case 'r':
					skip = !(state == 2);
					if (!skip) {
						buffer += '\r';
						state = previousState;
						continue;
					}
					break;
				case 't':
					skip = !(state == 2);
					if (!skip) {
						buffer += '\t';
						state = previousState;
						continue;
					}
					break;
				case 's':
					break;
				default:
					break;
				}

				// An escape that no case consumed keeps both characters, so \q stays \q, both in
				// literal text and inside quotes. All other unconsumed characters are appended to
				// the buffer as they are.
				skip = state != 2 && !(state == QuotedEscapeState);
				if (!skip) {
					buffer = buffer + "\\" + ch;
					state = previousState;
				} else {
					buffer += ch;
				}
			}
		}

		/// <summary>
		/// Returns "" when there is no formatter at all. Literal parts before the first segment are
		/// skipped, and later ones are kept: for parts "a ", [x], " b" the result is the rendering
		/// of x followed by " b".
		/// </summary>
		public string Evaluate (QuerySession session)
		{
			bool skip = hasFormatter;
			if (!skip) {
				return "";
			}

			string result = "";
			bool started = false;
			int index = 0;

			while (index < parts.nU ()) {
				object part = parts.y (index);
				if (part is string) {
					if (started) {
						result = ODataQueryWriter.ConcatValues (result, part, 835, 859);
					}
				} else {
					result = CryptoParameters.ConcatStrings (result, ((FormatSegment)part).Render (session, node), 1010, 1005);
					started = true;
				}
				index++;
			}
			return result;
		}

		/// <summary>
		/// Without a formatter this returns plainText. Otherwise it returns only the literal parts
		/// before the first segment: "a [x] b" gives "a ".
		/// </summary>
		public string ToPlainText ()
		{
			bool skip = hasFormatter;
			if (!skip) {
				return plainText;
			}
			string result = "";
			int index = 0;

			while (index < parts.nU ()) {
				object part = parts.y (index);

				if (part is string) {
					result = ODataQueryWriter.ConcatValues (result, part, 125, 101);
				} else {
					break;
				}
				index++;
			}
			return result;
		}

		/// <summary>
		/// A null session is accepted only when there is no formatter. Otherwise every part is
		/// joined in order: "a [x] b" gives "a " plus the rendering of x plus " b".
		/// </summary>
		public string EvaluateAtRuntime (QuerySession session)
		{
			bool skip = session != null || !hasFormatter;
			if (!skip) {
				throw new RssScriptException ("rsb:format", "Strings with formatters can only be evaluated at runtime.", node);
			}
			skip = hasFormatter;
			if (!skip) {
				return plainText;
			}
			string result = "";
			int index = 0;

			while (index < parts.nU ()) {
				object part = parts.y (index);

				skip = part is string;
				if (!skip) {
					result = CryptoParameters.ConcatStrings (result, ((FormatSegment)part).Render (session, node), 911, 912);
				} else {
					result = ODataQueryWriter.ConcatValues (result, part, 84, 76);
				}
				index++;
			}
			return result;
		}

		/// <summary>
		/// validate the expression and process some strings that need not be evaluated at runtime
		/// </summary>
		public void Finish ()
		{
			// Input that ends in the middle of a construct, such as an unclosed '[' that leaves
			// state 8, is rejected here.
			bool isValid = state == 1;
			if (!isValid) {
				throw new RssScriptException ("rsb:format", CryptoParameters.ConcatStrings ("Malformed formatter. Evaluating ", expression, 395, 404), node);
			}

			isValid = hasFormatter;
			if (!isValid) {
				// Only strings without a formatter collect their trailing buffer into plainText.
				plainText = CryptoParameters.ConcatStrings (plainText, buffer, 967, 984);
			}
			// The trailing buffer is also stored as a final part whenever it passes this check,
			// with or without a formatter.
			isValid = StringChecks.e (buffer, 750, 653) <= 0;
			if (!isValid) {
				parts.r (buffer);
			}
		}

		public bool HasFormatter ()
		{
			bool result = hasFormatter;
			return result;
		}

		public override string ToString ()
		{
			string result = expression;
			return result;
		}
	}

	/// <summary>
	/// Item names an explicit source item and may be null; Formatter is the formatter text;
	/// Arguments holds the ValueFormatter chain applied in order.
	/// </summary>
	internal sealed class FormatSegment
	{
		internal StringList Arguments = new StringList ();
		internal FormatString Formatter;
		internal FormatString Item;

		public string Render (QuerySession session, XPathNode node)
		{
			string result = "";
			ItemAttributes item = null;
			int mode = 2;
			bool allowHidden = false;
			string itemName;
			int index;
			ValueFormatter formatter;
			string output;
			bool skip = !(Item == null);
			// Without an explicit item, the session's current item is used with allowHidden set. A
			// formatter whose runtime value starts with '@' switches to mode 4 against the item
			// stored under FeedsKey.
			if (!skip) {
				allowHidden = true;
				item = session.PeekItem ();
				skip = Formatter == null || StringChecks.e (Formatter.EvaluateAtRuntime (session), 848, 819) <= 0 || !(Asn1Object.GetCharAt (Formatter.EvaluateAtRuntime (session), 0, 529, 541) == '@');
				if (!skip) {
					mode = 4;
					item = session.EnsureItem (QuerySession.FeedsKey);
				}
			} else {
				itemName = Item.EvaluateAtRuntime (session);
				// An explicit item name beginning with "_" also sets allowHidden.
				skip = !HmacHelper.StartsWithPrefix (itemName, "_", 282, 279);
				if (!skip) {
					allowHidden = true;
				}
				item = session.FindItem (Item.EvaluateAtRuntime (session));
				skip = !(item == null);
				if (!skip) {
					// An explicit item that the session cannot find stops rendering with an error
					// naming the evaluated item.
					throw new RssScriptException ("rsb:format", RandomSource.JoinParts ("Item ", Item.EvaluateAtRuntime (session), " specified in the formatter, does not exist.", 217, 172), node);
				}
			}

			index = 0;
			// The first ValueFormatter reads the value from the item, and each later one receives
			// the previous result through FormatValue, with null turned into "" first. For
			// [a|trim|upper], a is read, then trimmed, then upper-cased.
			while (index >= 0 && index < Arguments.nU ()) {
				formatter = (ValueFormatter)Arguments.y (index);
				skip = !(index == 0);
				if (!skip) {
					skip = !(mode == 4);
					if (!skip) {
						// Mode 4 passes the formatter text without its leading '@', so "@title"
						// becomes "title".
						result = formatter.Format (session, item, allowHidden, CryptoPlatformHelpers.GetSubstring (Formatter.EvaluateAtRuntime (session), 1, 776, 822), mode);
					} else {
						result = formatter.Format (session, item, allowHidden, Formatter.EvaluateAtRuntime (session), mode);
					}
				} else {
					skip = !(result == null);
					if (!skip) {
						result = "";
					}
					result = formatter.FormatValue (session, result);
				}
				index++;
			}
			output = result;
			return output;
		}
	}

	/// <summary>
	/// Enumerates attribute values, list entries or range values. For each entry it writes _attr,
	/// _value, _index or _count on a scratch item and runs the child processors with that item
	/// current.
	/// </summary>
	internal sealed class ItemEnumerator : IProcessor, IDispatcher
	{
		private static string AttrKey = "_attr";
		private static string ValueKey = "_value";
		private static string EnumKey = "_enum";
		private static string IndexKey = "_index";
		private static string CountKey = "_count";
		private FormatString attrExpr;
		private FormatString itemExpr;
		private XPathNode node;
		private FormatString namespaceExpr;
		/// <summary>
		/// The scratch item and its unique name are created on the first Process call and reused on
		/// later calls.
		/// </summary>
		private ItemAttributes enumItem = null;
		private FormatString recurseExpr = null;
		private FormatString listExpr = null;
		private string enumItemName = null;
		private FormatString rangeExpr = null;
		private FormatString separatorExpr = null;
		/// <summary>
		/// Starts as newline and is overwritten each time a separator expression is evaluated, so
		/// the last evaluated value persists across calls.
		/// </summary>
		internal string Separator = "\n";
		/// <summary>
		/// Becomes true once the children have run during the current Process call; it gates the
		/// one-time first node and the last tag.
		/// </summary>
		private bool firstProcessed = false;
		private bool expand = false;
		private FirstNode firstNode = null;
		/// <summary>
		/// Set while Process runs and cleared in its finally block, so each call resolves its
		/// source again.
		/// </summary>
		private ItemAttributes sourceItem = null;
		private LastTag lastTag = null;

		/// <summary>
		/// Every attribute of the element is compiled into a FormatString up front. Any name with
		/// the "sep" prefix is the separator, and any unknown attribute throws.
		/// </summary>
		public ItemEnumerator (XPathNode element)
		{
			node = element;
			bool skip;
			AttributeEnumerator attributes = node.Attributes.nt ();
			while (attributes.nl ()) {
				PrefixedEntry entry = (PrefixedEntry)attributes.nU ();
				string name = entry.GetName ();
				string value = entry.GetValue ();
				skip = !AttributeNameMatcher.rr (name, "item");
				if (!skip) {
					itemExpr = new FormatString (value, node);
				} else {
					skip = !AttributeNameMatcher.rr (name, "attr") && !AttributeNameMatcher.rr (name, "prefix");
					if (!skip) {
						attrExpr = new FormatString (value, node);
					} else {
						skip = !AttributeNameMatcher.rr (name, "ns");
						if (!skip) {
							namespaceExpr = new FormatString (value, node);
						} else {
							skip = !HmacHelper.StartsWithPrefix (name, "sep", 191, 178);
							if (!skip) {
								separatorExpr = new FormatString (value, node);
							} else {
								skip = !AttributeNameMatcher.rr (name, "range");
								if (!skip) {
									rangeExpr = new FormatString (value, node);
								} else {
									skip = !AttributeNameMatcher.rr (name, "list");
									if (!skip) {
										listExpr = new FormatString (value, node);
									} else {
										skip = !AttributeNameMatcher.rr (name, "recurse");
										if (!skip) {
											recurseExpr = new FormatString (value, node);
										} else {
											skip = !AttributeNameMatcher.rr (name, "expand");
											if (!skip) {
												// expand is true only when the value matches "true".
												expand = AttributeNameMatcher.rr (value, "true");
											} else {
												throw new RssScriptException ("rsb:enum", RandomSource.JoinParts ("Unknown attribute ", name, ".", 216, 173), node);
											}
										}
									}
								}
							}
						}
					}
				}
			}

			// ns cannot be combined with attr or prefix.
			skip = namespaceExpr == null || attrExpr == null;
			if (!skip) {
				throw new RssScriptException ("rsb:enum", "An item can be enumerated based on a prefix OR a namespace, not both.", node);
			}

			// list cannot be combined with item, attr, ns or range.
			skip = listExpr == null || itemExpr == null && attrExpr == null && namespaceExpr == null && rangeExpr == null;
			if (!skip) {
				throw new RssScriptException ("rsb:enum", "Only list and separator may be specified when enumerating through a list.", node);
			}

			// range cannot be combined with item, attr or ns.
			skip = rangeExpr == null || itemExpr == null && attrExpr == null && namespaceExpr == null;
			if (!skip) {
				throw new RssScriptException ("rsb:enum", "Item, prefix or separator should not be specified while enumerating through a range", node);
			}
		}

		private void ProcessChildren (QuerySession session)
		{
			try {
				// The first node runs once per Process call, before the children of the first
				// iteration.
				bool skip = firstNode == null || firstProcessed;
				if (!skip) {
					firstNode.Process (session);
				}
				firstProcessed = true;

				StringList children = node.ToList ();
				AttributeEnumerator iterator = children.nt ();
				while (iterator.nl ()) {
					XPathNode child = (XPathNode)iterator.nU ();
					IProcessor processor = (IProcessor)child.Tag;
					skip = processor == null;
					if (!skip) {
						processor.Process (session);
					}
				}
			} catch (BreakSignal) {
			}
		}

		private void EnumerateList (QuerySession session)
		{
			string list = listExpr.EvaluateAtRuntime (session);
			string[] entries;
			int index;
			string entry;
			bool skip = separatorExpr == null;
			if (!skip) {
				this.Separator = separatorExpr.EvaluateAtRuntime (session);
			}

			// The separator expression is evaluated again on each call before splitting the list.
			entries = MelmeTro.BeldeVio.ListOperations.SplitText (list, FeedOptions.ToChars (this.Separator, 470, 437), 642, 647);
			// _count is the number of split entries, including entries skipped below.
			enumItem.SetValue (CountKey, ODataQueryWriter.ConcatValues ("", entries.Length, 1005, 1013));

			for (index = 0; index < entries.Length; index++) {
				entry = HttpFileService.NormalizePath (entries [index], 392, 426);

				// Entries for which this check holds are skipped. Their positions still count
				// toward _index, so _index can have gaps.
				skip = !StringChecks.p (entry, "", 7, 100);
				if (!skip) {
					continue;
				}

				enumItem.SetValue (IndexKey, ODataQueryWriter.ConcatValues ("", index + 1, 728, 704));
				enumItem.SetValue (ValueKey, entry);
				this.ProcessChildren (session);
			}
		}

		private void EnumerateRange (QuerySession session)
		{
			string range = rangeExpr.EvaluateAtRuntime (session);
			int separatorIndex = -1;
			string from = null;
			string to = null;
			int step, start, end, current;
			char startChar, endChar;

			// "a..z" splits around the first "..". A single value counts from "1" if it is numeric
			// and from "a" otherwise: "5" gives 1..5 and "e" gives a..e.
			bool skip = (separatorIndex = IndexFinder.M (range, "..", 716, 669)) == -1;
			if (!skip) {
				from = AttributeNameMatcher.o (range, 0, separatorIndex);
				to = AttributeNameMatcher.rm (range, separatorIndex + 2);
			} else {
				to = range;

				skip = !WebUtils.IsParseable (to);
				if (!skip) {
					from = "1";
				} else {
					from = "a";
				}
			}
			skip = !WebUtils.IsParseable (to);
			if (!skip) {
				// integer
				step = 1;
				start = 0;
				end = WebUtils.TryParseInt (to);

				// A numeric end with a non-numeric start, as in "a..5", is rejected.
				skip = !WebUtils.IsParseable (from);
				if (!skip) {
					start = WebUtils.TryParseInt (from);
				} else {
					throw new RssScriptException ("rsb:enum", "Invalid range, e.g of valid ranges are 1..20, a..z, A..z, z..a etc :", node);
				}

				// The range is inclusive in both directions; the loop stops at end plus step. For
				// 3..1 the step is -1, so the values are 3, 2, 1.
				skip = end >= start;
				if (!skip) {
					step = -1;
				}

				for (current = start; current != end + step; current += step) {
					// Ranges set only _value; _index and _count are not written.
					enumItem.SetValue (ValueKey, ODataQueryWriter.ConcatValues ("", current, 200, 208));
					this.ProcessChildren (session);
				}
			} else {
				// Character ranges need both sides to give 1 from StringChecks.e; otherwise the
				// range is invalid.
				skip = StringChecks.e (to, 551, 580) != 1 || !(StringChecks.e (from, 580, 551) == 1);
				if (!skip) {
					// character
					startChar = Asn1Object.GetCharAt (from, 0, 277, 281);
					endChar = Asn1Object.GetCharAt (to, 0, 699, 695);

					step = 1;
					skip = endChar >= startChar;
					if (!skip) {
						step = -1;
					}

					// Characters are stepped by their code values, so z..a runs backwards from z
					// through a.
					for (current = (int)startChar; current != endChar + step; current += step) {
						enumItem.SetValue (ValueKey, ODataQueryWriter.ConcatValues ("", (char)current, 15, 23));
						this.ProcessChildren (session);
					}
				} else {
					throw new RssScriptException ("rsb:enum", "Invalid range, e.g of valid ranges are 1..20, a..z, A..z, z..a etc :", node);
				}
			}
		}

		public void Process (QuerySession session)
		{
			session.InvokeErrorHandler ();
			session.SetDepth (node.Depth);
			firstProcessed = false;
			string attrName = "*";
			string nsPrefix = null;
			int dotIndex;
			string itemName;
			StringList names;
			bool recurse;
			StringList values;
			int valueIndex, nameIndex;
			string name, joined;

			bool skip = enumItemName != null && enumItem != null;
			// The scratch item is obtained from the session only when the cached name or item is
			// missing.
			if (!skip) {
				enumItemName = session.CreateUniqueName (ItemEnumerator.EnumKey);
				enumItem = session.EnsureItem (enumItemName);
			}

			skip = attrExpr == null;
			if (!skip) {
				attrName = attrExpr.EvaluateAtRuntime (session);	// runtime evaluation
				dotIndex = IndexFinder.M (attrName, ".", 478, 399);

				// An item given both through the item attribute and as a dotted attr is rejected.
				skip = itemExpr == null || dotIndex == -1;
				if (!skip) {
					string code = "rsb:enum";
					string[] message = new string[5];
					message [0] = "You can either specify an item name using the item parameter or as part of the attr parameter but not both. Item parameter specified is ";
					message [1] = itemExpr.EvaluateAtRuntime (session);
					message [2] = " and attr parameter specified is ";
					message [3] = attrName;
					message [4] = ".";
					throw new RssScriptException (code, MetadataSection.ConcatStrings (message, 674, 719), node);
				}

				skip = dotIndex == -1;
				if (!skip) {
					// A dot as the last character, such as "rss.", is rejected.
					skip = !(dotIndex == StringChecks.e (attrName, 519, 612) - 1);
					if (!skip) {
						throw new RssScriptException ("rsb:enum", "The attr paramter should not end in '.'", node);
					}
					// For "rss.title", the source item is looked up as rss and the attribute text
					// becomes title after TransformText. If this lookup yields null, the branch
					// below falls back to the current item.
					sourceItem = session.FindItem (AttributeNameMatcher.o (attrName, 0, dotIndex));
					attrName = EncodedSettingsSequence.TransformText (AttributeNameMatcher.rm (attrName, dotIndex + 1), 968, 956);
				}
			}
			skip = itemExpr == null;
			if (!skip) {
				// runtime evaluation
				itemName = itemExpr.EvaluateAtRuntime (session);
				// An item name for which this check against "_" holds means the current item.
				skip = !StringChecks.p (itemName, "_", 254, 157);
				if (!skip) {
					sourceItem = session.PeekItem ();
				} else {
					sourceItem = session.FindItem (itemName);
				}

				skip = !(sourceItem == null);
				if (!skip) {
					throw new RssScriptException ("rsb:enum", RandomSource.JoinParts ("The item ", itemExpr.EvaluateAtRuntime (session), " does not exist.", 214, 163), node);
				}
			} else {
				skip = !(sourceItem == null);
				if (!skip) {
					sourceItem = session.PeekItem ();
				}
			}
			skip = namespaceExpr == null;
			if (!skip) {
				nsPrefix = namespaceExpr.EvaluateAtRuntime (session);	//runtime evaluation
			}

			// The scratch item is emptied and the source item detached from it before the scratch
			// item is pushed.
			enumItem.ClearChildren ();
			enumItem.RemoveChild (sourceItem);

			try {
				names = null;
				recurse = true;

				// The scratch item is pushed as both the current item and the output; the finally
				// block pops them in reverse order.
				session.PushItem (enumItem);
				session.PushOutput (enumItem);

				// enumeration
				// first check if it is a range
				skip = rangeExpr == null;
				if (!skip) {
					this.EnumerateRange (session);
				} else {
					skip = listExpr == null;
					if (!skip) {
						this.EnumerateList (session);
					} else {
						// if it is not a range, then check if there are multiple values for this attribute
						skip = recurseExpr == null || !StringChecks.p (EncodedSettingsSequence.TransformText (recurseExpr.EvaluateAtRuntime (session), 593, 549), "false", 735, 700);
						if (!skip) {
							recurse = false;
						}
						// The StringChecks.p tests against "#" and "*" choose between walking the
						// values of one attribute and walking attribute names.
						skip = !StringChecks.p (attrName, "#", 820, 848) && StringChecks.p (attrName, "*", 636, 536);
						if (!skip) {
							skip = !StringChecks.p (attrName, "#", 1005, 905);
							if (!skip) {
								// The '#' case drops the last character of attrName before the
								// values are looked up.
								attrName = AttributeNameMatcher.o (attrName, 0, StringChecks.e (attrName, 594, 561) - 1);
							}

							values = sourceItem.GetValues (attrName, true);
							skip = values == null;
							if (!skip) {
								for (valueIndex = 0; valueIndex < values.nU (); valueIndex++) {
									// Each value gets _attr as the name plus '#' plus its
									// position, for example tag#2, and _index as the same
									// position.
									enumItem.SetValue (AttrKey, AsyncResult.ConcatValues (attrName, "#", valueIndex + 1, 938, 897));
									enumItem.SetValue (ValueKey, (string)values.y (valueIndex));
									enumItem.SetValue (IndexKey, ODataQueryWriter.ConcatValues ("", valueIndex + 1, 447, 423));
									this.ProcessChildren (session);
								}
							}
						} else {
							skip = nsPrefix == null;
							if (!skip) {
								names = sourceItem.ListAttrNames (CryptoParameters.ConcatStrings ("@", nsPrefix, 806, 825), recurse);
							} else {
								names = sourceItem.ListAttrNames (attrName, recurse);
							}

							// Names are sorted before iteration, and the separator is evaluated
							// once for the whole walk.
							MelmeTro.FeedOps.Random.SortList (names, 850, 891);
							skip = separatorExpr == null;
							if (!skip) {
								this.Separator = separatorExpr.EvaluateAtRuntime (session);
							}
							for (nameIndex = 0; nameIndex < names.nU (); nameIndex++) {
								name = (string)names.y (nameIndex);
								joined = "";

								// don't enumerate attributes whose name starts with an underscore
								skip = !HmacHelper.StartsWithPrefix (name, "_", 668, 657);
								if (!skip) {
									continue;
								}

								values = sourceItem.GetValues (name, true);
								// With expand set and more than one value, each value gets its own
								// iteration. _index is the attribute's position, so every value of
								// one attribute shares it.
								skip = !expand || !(values.nU () > 1);
								if (!skip) {
									for (valueIndex = 0; valueIndex < values.nU (); valueIndex++) {
										enumItem.SetAttr (CountKey, ODataQueryWriter.ConcatValues ("", values.nU (), 267, 275));
										enumItem.SetValue (AttrKey, AsyncResult.ConcatValues (name, "#", valueIndex + 1, 222, 245));
										enumItem.SetValue (ValueKey, (string)values.y (valueIndex));
										enumItem.SetValue (IndexKey, ODataQueryWriter.ConcatValues ("", nameIndex + 1, 587, 595));
										this.ProcessChildren (session);
									}
								} else {
									// Otherwise one iteration carries all values joined by
									// Separator: values a and b give "a\nb" by default, and _count
									// gives the number of values.
									for (valueIndex = 0; valueIndex < values.nU (); valueIndex++) {
										skip = valueIndex == 0;
										if (!skip) {
											joined = CryptoParameters.ConcatStrings (joined, this.Separator, 835, 860);
										}
										joined = CryptoParameters.ConcatStrings (joined, (string)values.y (valueIndex), 344, 327);
									}
									enumItem.SetAttr (CountKey, ODataQueryWriter.ConcatValues ("", values.nU (), 813, 821));
									enumItem.SetAttr (AttrKey, name);
									enumItem.SetAttr (ValueKey, joined);
									enumItem.SetAttr (IndexKey, ODataQueryWriter.ConcatValues ("", nameIndex + 1, 129, 153));
									this.ProcessChildren (session);
								}
							}
						}
					}
				}
			} catch (BreakStatementException) {
			}
			finally {
				// Clearing every attribute and child leaves the reused scratch item empty for the
				// next call.
				enumItem.ClearAttr (null);
				enumItem.ClearChildren ();
				session.PopOutput ();
				session.PopItem ();
				sourceItem = null;
			}

			// The last tag runs only if an iteration ran during this call.
			skip = lastTag == null || !firstProcessed;
			if (!skip) {
				lastTag.Process (session);
			}
		}

		/// <summary>
		/// Joins the process names of the remaining children, then adds the first node's name
		/// through FileOps.Read.K and appends last(...) for the last tag, each only when that name
		/// passes the check.
		/// </summary>
		public string GetProcessName ()
		{
			string result = "";
			StringList children = node.ToList ();
			AttributeEnumerator iterator = children.nt ();
			bool skip;
			while (iterator.nl ()) {
				XPathNode child = (XPathNode)iterator.nU ();
				IProcessor processor = (IProcessor)child.Tag;
				skip = processor == null;
				if (!skip) {
					result = CryptoParameters.ConcatStrings (result, processor.GetProcessName (), 101, 122);
				}
			}
			string output;
			skip = firstNode == null || !(StringChecks.e (firstNode.GetProcessName (), 233, 138) > 0);
			if (!skip) {
				result = MelmeTro.FileOps.Read.K (result, "first(", firstNode.GetProcessName (), ")", 182, 179);
			}

			skip = lastTag == null || !(StringChecks.e (lastTag.GetProcessName (), 506, 409) > 0);
			if (!skip) {
				result = result + "last(" + lastTag.GetProcessName () + ")";
			}
			output = result;
			return output;
		}

		/// <summary>
		/// First and last children are detached from the node and kept aside, so ProcessChildren
		/// does not run them on every iteration.
		/// </summary>
		public void Dispatch (XPathNode child)
		{
			bool skip = !(child.Tag is FirstNode);
			if (!skip) {
				node.RemoveChild (child);
				firstNode = (FirstNode)child.Tag;
			} else {
				skip = !(child.Tag is LastTag);
				if (!skip) {
					node.RemoveChild (child);
					lastTag = (LastTag)child.Tag;
				}
			}
		}
	}

	/// <summary>
	/// Presents an RSBBasicItem as an item with at most one value per attribute. Prefix and
	/// namespace removal calls do nothing, while copy, add-namespace and append calls throw.
	/// </summary>
	internal sealed class BasicItemWrapper : ItemAttributes
	{
		internal RSBBasicItem item = null;

		/// <summary>
		/// The default is replaced by the wrapped item's name in the constructor.
		/// </summary>
		public string itemName = "_dyntemp";

		public BasicItemWrapper (RSBBasicItem basicItem)
		{
			item = basicItem;

			itemName = basicItem.GetName ();
		}

		public override void PushPrefix (string prefix)
		{
		}

		public override void PopPrefixes (int count)
		{
		}

		public override void CopyFrom (ItemAttributes source, bool overwrite)
		{
			throw new RSBException ("rsb:item", CryptoParameters.ConcatStrings ("CopyFrom operation is not supported by ", itemName, 559, 560));
		}

		public override string ReadAttrAt (string name, bool qualified, int position)
		{
			string result;
			// Only position 1 is valid; any other position throws, because each attribute holds a
			// single value.
			bool skip = !(position == 1);
			if (!skip) {
				result = item.GetAttr (name);
			} else {
				throw new RSBException ("rsb:item", MelmeTro.FileOps.Read.K ("Invalid index, there is only a single value for the attribute ", name, " in item ", itemName, 927, 922));
			}
			return result;
		}

		public override int CountAttrValues (string name, bool qualified)
		{
			int count = 1;
			int result;
			// The count is 0 when the attribute is null and 1 otherwise.
			bool skip = !(item.GetAttr (name) == null);
			if (!skip) {
				count = 0;
			}
			result = count;

			return result;
		}

		public override string ReadAttr (string name, bool qualified)
		{
			string result = item.GetAttr (name);
			return result;
		}

		public override StringList GetValues (string name, bool qualified)
		{
			StringList values = new StringList ();
			string value = item.GetAttr (name);
			StringList result;
			// Returns an empty list for a null attribute and a one-entry list otherwise, never
			// null.
			bool skip = value == null;
			if (!skip) {
				Asn1Object.AddOrIndexOf (values, value, 658, 670);
			}
			result = values;
			return result;
		}

		public override void SetValues (string name, StringList values)
		{
			// Only the first value is stored; a null or empty list leaves the item unchanged.
			bool skip = values == null || !(values.nU () > 0);
			if (!skip) {
				item.SetAttr (name, (string)values.y (0));
			}
		}

		public override void SetValue (string name, string value)
		{
			item.SetAttr (name, value);
		}

		public override StringList ListAttrNames (string pattern, bool recurse)
		{
			string[] attrNames;
			StringList matches;
			int index;
			string attrName;
			StringList result;
			// recurse is ignored, and a null pattern means "*".
			bool skip = !(pattern == null);
			if (!skip) {
				pattern = "*";
			}

			attrNames = item.ListAttrs ();
			matches = new StringList ();
			for (index = 0; index < attrNames.Length; index++) {
				attrName = attrNames [index];
				skip = !ErrorMatcher.MY (attrName, pattern);
				if (!skip) {
					Asn1Object.AddOrIndexOf (matches, attrName, 43, 39);
				}
			}
			result = matches;
			return result;
		}

		public override void AddNamespace (string prefix, string uri)
		{
			throw new MelmeTro.RSBException ("rsb:item", CryptoParameters.ConcatStrings ("addNamespace operation is not supported by ", itemName, 210, 205));
		}

		public override void RemoveNamespace (string prefix, string uri)
		{
		}

		public override void SetAttr (string name, string value)
		{
			item.SetAttr (name, value);
		}

		public override void AppendAttr (string name, string value)
		{
			throw new MelmeTro.RSBException ("rsb:item", CryptoParameters.ConcatStrings ("appendAttr operation is not supported by ", itemName, 374, 361));
		}

		public override string GetNamespaceUri (string prefix)
		{
			string result = null;
			return result;
		}

		public override void ClearAttr (string name)
		{
			// Clearing stores null, which later reads treat as a missing attribute.
			this.item.SetAttr (name, null);
		}

		public override AttributeMap GetNamespaces ()
		{
			AttributeMap result = new AttributeMap ();
			return result;
		}

		/// <summary>
		/// seed and key are not used by this method or by GetRequest.
		/// </summary>
		internal static byte[] ExtractRawData (System.Security.Cryptography.AsnEncodedData data, int seed, int key)
		{
			return data.RawData;
		}

		internal static System.Web.HttpRequest GetRequest (System.Web.UI.Page page, int seed, int key)
		{
			return page.Request;
		}
	}

	internal sealed class ServerFeatures
	{
		internal const int ModeExcludeDesktop = 9;
		internal const int ModeTen = 10;
		internal const int ModeFour = 4;
		public const int ModeTwelve = 12;
		internal const int ModeTwo = 2;
		internal const int ModeThree = 3;
		internal const int ModeEight = 8;
		internal const int ModeDesktopOnly = 1;
		internal const int ModeFive = 5;
		internal const int ModeSeven = 7;
		internal const int ModeEleven = 11;

		/// <summary>
		/// Returns false when there is no request context, and true only when the SERVER_SOFTWARE
		/// value starts with the desktop server prefix.
		/// </summary>
		internal static bool IsDesktopServer ()
		{
			IFeedNode context = RequestContextFactory.CreateRequestContext ();
			bool result;
			bool skip = context == null || !HmacHelper.StartsWithPrefix (context.GetChannel ().nA ("SERVER_SOFTWARE"), "MelmeTro Desktop Server", 559, 546);
			if (!skip) {
				result = true;
			} else {
				result = false;
			}
			return result;
		}

		internal static bool IsModeEnabled (int mode)
		{
			bool enabled = false;
			bool result;
			int selected = mode;
			switch (selected) {
			// Mode 1 is enabled only when the server is not the desktop server.
			case 1:
				bool skip = !ServerFeatures.IsDesktopServer ();
				if (!skip) {
					enabled = false;
				} else {
					enabled = true;
				}
				break;
			case 2:
				enabled = true;
				break;
			case 8:
				enabled = true;
				break;
			case 3:
				enabled = true;
				break;
			case 4:
				enabled = true;
				break;
			case 5:
				enabled = true;
				break;
			case 7:
				enabled = true;
				break;
			case 10:
				enabled = true;
				break;
			case 12:
				enabled = true;
				break;
			// Mode 9 is enabled only on the desktop server.
			case 9:
				skip = !ServerFeatures.IsDesktopServer ();
				if (!skip) {
					enabled = true;
				} else {
					enabled = false;
				}
				break;
			// Mode 11, six, and every unlisted value return false; 2, 3, 4, 5, 7, 8, 10 and 12 are
			// always enabled.
			default:
				enabled = false;
				break;
			}
			result = enabled;
			return result;
		}
	}
}
