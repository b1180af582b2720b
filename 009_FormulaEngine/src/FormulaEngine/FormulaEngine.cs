/*
 * Turns bracketed format strings into literal text plus formatter segments and renders them
 * against a feed context. It also runs an enumeration element that repeats its children over
 * attribute values, list entries or ranges, wraps a single-valued basic item as an attribute item,
 * and switches numbered features on by server type. FormatParser is a character state machine that
 * splits its input into string parts and Formatter objects. Each Formatter holds parsed item and
 * attribute names plus a chain of TemplateFormatter evaluators, and Render feeds the first
 * evaluator's output into the next. Enumeration compiles its element's attributes into
 * FormatParsers once, then evaluates them on every Enumerate call. Each iteration is exposed
 * through reserved attributes on a reused item that is pushed as both input and output.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using MelmeTro;
namespace FormulaEngine {
    /// <summary>
    /// Splits text such as "Total [order.name | fmt]" into ordered parts: plain strings and
    /// Formatter objects. The state field records the parse position: 1 plain text, 2 after a
    /// backslash, 8 just after '[', 3 after the item-name dot, 7 in the evaluator chain, 5 inside
    /// an evaluator's parentheses, 6 and 9 inside single- and double-quoted arguments, 4 right
    /// after a closing quote, and 10 after a backslash inside quotes.
    /// </summary>
    internal sealed class FormatParser {
        /// <summary>
        /// Parses and finishes in one step, so malformed text throws right away.
        /// </summary>
        public FormatParser(string text, XmlNode node)
            : this(text, node, false) {
        }
        /// <summary>
        /// Every chunk handed to Parse, joined; used in error messages and returned by ToString.
        /// </summary>
        private string text = "";
        /// <summary>
        /// Set when an unescaped '[' opens a formatter in plain-text state; it decides whether
        /// Evaluate needs a context.
        /// </summary>
        private bool hasFormatters;
        /// <summary>
        /// Ordered mix of string and Formatter objects; Evaluate concatenates them in this order.
        /// </summary>
        private ObjectList3 parts;
        /// <summary>
        /// Holds the whole text when there are no formatters; only Finish fills it.
        /// </summary>
        private string literal;
        private XmlNode node;
        /// <summary>
        /// The formatter being built between '[' and its closing ']'.
        /// </summary>
        private Formatter currentFormatter = null;
        /// <summary>
        /// Evaluator name read before '(' and used when ')' closes the argument list.
        /// </summary>
        private string evaluatorName = "";
        /// <summary>
        /// Arguments for the evaluator in progress; replaced with a fresh list after each evaluator
        /// is stored, so evaluators never share one list.
        /// </summary>
        private ObjectList3 arguments = new ObjectList3();
        /// <summary>
        /// Nesting of '[' inside an item or attribute name; only at depth 0 do '.', '|' and ']' end
        /// the name. For "[x[y]]" the inner brackets stay in the buffer, and the name "x[y]" is
        /// parsed again as its own FormatParser.
        /// </summary>
        private int bracketDepth = 0;
        /// <summary>
        /// State to return to once an escape sequence is complete.
        /// </summary>
        private int previousState = 1;
        private int state = 1;
        /// <summary>
        /// Characters of whatever token the current state is reading.
        /// </summary>
        private string buffer = "";
        /// <summary>
        /// With deferFinish true, the caller may feed more chunks through Parse and must call
        /// Finish itself. Until then, literal stays empty and trailing text is not yet a part.
        /// </summary>
        public FormatParser(string text, XmlNode node, bool deferFinish) {
            parts = new ObjectList3();
            hasFormatters = false;
            this.node = node;
            this.literal = "";
            this.Parse(text);
            if (!deferFinish) {
                this.Finish();
            }
        }
        /// <summary>
        /// State, buffer and the open Formatter carry over between calls, so one formatter may span
        /// chunks. Names and arguments are each parsed by a nested FormatParser, so they may
        /// contain formatters themselves.
        /// </summary>
        public void Parse(string chunk) {
            this.text += chunk;
            for (int i = 0;i < chunk.Length;i++) {
                char c = chunk[i];
                switch (c) {
                // A backslash starts an escape in plain text or inside quotes. A second backslash
                // after a plain-text escape yields one literal backslash. In other states it is
                // ordinary text.
                case '\\':
                    if (state == 1) {
                        previousState = state;
                        state = 2;
                    } else if (state == 6 || state == 9) {
                        previousState = state;
                        state = 10;
                    } else if (state == 2) {
                        state = previousState;
                        buffer += '\\';
                    } else {
                        AppendPlain(c);
                    }
                    break;
                // At depth 0, '|' ends the attribute name (an empty name throws) and enters the
                // evaluator chain. Inside the chain it closes an argument-less evaluator; an empty
                // name is skipped, so after ')' the buffer is empty and nothing is added twice.
                case '|':
                    if (state == 3 || state == 8) {
                        if (bracketDepth == 0) {
                            if (buffer.Equals("")) {
                                throw new LocatedScriptException("rsb:format", "Invalid formatter, attribute name must be specified.", node);
                            }
                            string name = buffer.Trim();
                            // The name gets its own parser so it can hold nested formatters.
                            currentFormatter.formatterName = new FormatParser(name, node, false);
                            buffer = "";
                            state = 7;
                        } else {
                            AppendPlain(c);
                        }
                    } else if (state == 7) {
                        string name = buffer.Trim();
                        if (name.Length > 0) {
                            currentFormatter.evaluators.AppendItem(new TemplateFormatter(name, arguments, chunk, node));
                        }
                        arguments = new ObjectList3();
                        buffer = "";
                        state = 7;
                    } else {
                        AppendPlain(c);
                    }
                    break;
                // In plain text, '[' flushes pending text as a string part and opens a Formatter.
                // "\[" yields a literal bracket. Inside a name it nests and raises bracketDepth.
                case '[':
                    if (state == 1) {
                        hasFormatters = true;
                        if (buffer.Length > 0) {
                            parts.AppendItem(buffer);
                        }
                        currentFormatter = new Formatter();
                        buffer = "";
                        state = 8;
                    } else if (state == 2 && previousState == 1) {
                        buffer += c;
                        state = previousState;
                    } else if (state == 3 || state == 8) {
                        buffer += c;
                        bracketDepth++;
                    } else {
                        AppendPlain(c);
                    }
                    break;
                // From the chain, ']' stores the pending evaluator and closes the formatter. From
                // a bare name such as "[price]" it sets that as the attribute name, leaves the
                // item name null and adds a default TemplateFormatter. A nested ']' only lowers
                // the depth.
                case ']':
                    if (state == 7) {
                        string name = buffer.Trim();
                        if (name.Length > 0) {
                            currentFormatter.evaluators.AppendItem(new TemplateFormatter(name, arguments, chunk, node));
                        }
                        parts.AppendItem(currentFormatter);
                        currentFormatter = new Formatter();
                        arguments = new ObjectList3();
                        buffer = "";
                        state = 1;
                    } else if (state == 3 || state == 8) {
                        if (bracketDepth == 0) {
                            if (buffer.Equals("")) {
                                throw new LocatedScriptException("rsb:format", "Invalid formatter, attribute name must be specified.", node);
                            }
                            currentFormatter.formatterName = new FormatParser(buffer.Trim(), node, false);
                            currentFormatter.evaluators.AppendItem(new TemplateFormatter(node, chunk));
                            parts.AppendItem(currentFormatter);
                            currentFormatter = new Formatter();
                            buffer = "";
                            state = 1;
                        } else {
                            bracketDepth--;
                            buffer += c;
                        }
                    } else if (state == 2 && previousState == 1) {
                        buffer += c;
                        state = previousState;
                    } else {
                        AppendPlain(c);
                    }
                    break;
                // After a plain-text backslash, n, r and t become newline, carriage return and
                // tab. Inside quotes (state 10) they reach AppendPlain, so "\n" there stays as two
                // characters.
                case 'n':
                    if (state == 2) {
                        buffer += '\n';
                        state = previousState;
                    } else {
                        AppendPlain(c);
                    }
                    break;
                case 'r':
                    if (state == 2) {
                        buffer += '\r';
                        state = previousState;
                    } else {
                        AppendPlain(c);
                    }
                    break;
                case 't':
                    if (state == 2) {
                        buffer += '\t';
                        state = previousState;
                    } else {
                        AppendPlain(c);
                    }
                    break;
                // 's' has no escape meaning; "\s" keeps both characters through AppendPlain.
                case 's':
                    AppendPlain(c);
                    break;
                default:
                    AppendPlain(c);
                    break;
                // In the chain, the buffered text before '(' is the evaluator name.
                case '(':
                    if (state == 7) {
                        evaluatorName = buffer.Trim();
                        buffer = "";
                        state = 5;
                    } else {
                        AppendPlain(c);
                    }
                    break;
                // A trailing unquoted argument is added only if it is non-blank, so "fmt()" passes
                // an empty list. After a quoted argument (state 4) that argument is already
                // stored, and only whitespace may follow before ')'.
                case ')':
                    if (state == 5) {
                        if (buffer.Trim().Length > 0) {
                            arguments.AppendItem(new FormatParser(buffer.Trim(), node, false));
                        }
                        currentFormatter.evaluators.AppendItem(new TemplateFormatter(evaluatorName, arguments, chunk, node));
                        evaluatorName = "";
                        arguments = new ObjectList3();
                        buffer = "";
                        state = 7;
                    } else if (state == 4) {
                        currentFormatter.evaluators.AppendItem(new TemplateFormatter(evaluatorName, arguments, chunk, node));
                        evaluatorName = "";
                        arguments = new ObjectList3();
                        if (buffer.Trim().Length > 0) {
                            throw new LocatedScriptException("rsb:format", "Parameter to an evaluator if quoted, should not have any other characters following it. Evaluating " + this.text, node);
                        }
                        buffer = "";
                        state = 7;
                    } else {
                        AppendPlain(c);
                    }
                    break;
                // Only the first dot at depth 0 in state 8 splits the item name from the attribute
                // name. Later dots arrive in state 3 and are kept, so "[a.b.c]" reads item "a" and
                // attribute "b.c".
                case '.':
                    if (state == 8) {
                        if (bracketDepth == 0) {
                            if (buffer.Equals("")) {
                                throw new LocatedScriptException("rsb:format", "Invalid formatter, the item name is empty.", node);
                            }
                            if (currentFormatter.itemName != null) {
                                throw new LocatedScriptException("rsb:format", "Invalid formatter", node);
                            }
                            currentFormatter.itemName = new FormatParser(buffer.Trim(), node, false);
                            buffer = "";
                            state = 3;
                        } else {
                            AppendPlain(c);
                        }
                    } else {
                        AppendPlain(c);
                    }
                    break;
                // An unquoted argument is added even when blank, so "f(,x)" passes an empty first
                // argument and then "x". After a quoted argument, only whitespace may come before
                // the comma.
                case ',':
                    if (state == 5) {
                        arguments.AppendItem(new FormatParser(buffer.Trim(), node, false));
                        buffer = "";
                        state = 5;
                    } else if (state == 4) {
                        if (buffer.Trim().Length > 0) {
                            throw new LocatedScriptException("rsb:format", "Parameter to an evaluator if quoted, should not have any other characters following it. Evaluating " + this.text, node);
                        }
                        buffer = "";
                        state = 5;
                    } else {
                        AppendPlain(c);
                    }
                    break;
                // A quote opens only at argument level (state 5) and discards any text buffered
                // before it, so "f(ab'x')" passes just "x". The closing quote stores the contents
                // untrimmed, keeping inner spaces. "\'" inside a quote gives a literal quote, and
                // the other quote character is plain text.
                case '\'':
                    if (state == 5) {
                        buffer = "";
                        state = 6;
                    } else if (state == 10) {
                        buffer += '\'';
                        state = previousState;
                    } else if (state == 6) {
                        arguments.AppendItem(new FormatParser(buffer, node, false));
                        buffer = "";
                        state = 4;
                    } else {
                        AppendPlain(c);
                    }
                    break;
                case '"':
                    if (state == 5) {
                        buffer = "";
                        state = 9;
                    } else if (state == 10) {
                        buffer += '"';
                        state = previousState;
                    } else if (state == 9) {
                        arguments.AppendItem(new FormatParser(buffer, node, false));
                        buffer = "";
                        state = 4;
                    } else {
                        AppendPlain(c);
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// In an escape state an unrecognised character keeps its backslash ("\q" stays "\q"), and
        /// parsing returns to the state before the escape.
        /// </summary>
        private void AppendPlain(char c) {
            if (state == 2 || state == 10) {
                buffer += "\\" + c;
                state = previousState;
            } else {
                buffer += c;
            }
        }
        /// <summary>
        /// Without formatters, returns literal, which is empty until Finish runs. With formatters,
        /// returns only the string parts before the first formatter, e.g. "id-[x]" gives "id-".
        /// </summary>
        public string GetLiteralText() {
            if (!hasFormatters) {
                return this.literal;
            }
            else {
                string result = "";
                for (int i = 0;i < parts.CountItems();i++) {
                    object part = parts.GetObject(i);
                    if (part is string) {
                        result += part;
                    }
                    else {
                        break;
                    }
                }
                return result;
            }
        }
        /// <summary>
        /// A null context is accepted only for formatter-free text. Formatters are rendered anew on
        /// each call, so the output follows the context's current state.
        /// </summary>
        public string Evaluate(FeedContext context) {
            string result = "";
            if ((context == null) && hasFormatters) {
                throw new LocatedScriptException("rsb:format", "Strings with formatters can only be evaluated at runtime.", node);
            }
            if (!hasFormatters) {
                return this.literal;
            }
            else {
                for (int i = 0;i < parts.CountItems();i++) {
                    object part = parts.GetObject(i);
                    if (part is string) {
                        result += (string)part;
                    }
                    else {
                        result += ((Formatter)part).Render(context, node);
                    }
                }
                return result;
            }
        }
        /// <summary>
        /// Any state other than plain text means an unclosed '[' or quote, or a trailing backslash;
        /// e.g. "abc\" ends in the escape state and throws. The remaining buffer becomes the
        /// literal when there are no formatters, and the last string part when non-empty.
        /// </summary>
        public void Finish() {
            if (state != 1) {
                throw new LocatedScriptException("rsb:format", "Malformed formatter. Evaluating " + this.text, node);
            }
            else {
                if (!hasFormatters) {
                    this.literal += buffer;
                }
                if (buffer.Length > 0) {
                    parts.AppendItem(buffer);
                }
            }
        }
        public bool HasFormatters() {
            return hasFormatters;
        }
        /// <summary>
        /// Returns the raw accumulated text, not its evaluation.
        /// </summary>
        public override string ToString() {
            return this.text;
        }
    }
    /// <summary>
    /// Parsed pieces of one bracketed formatter. itemName stays null for the "[attr ...]" form,
    /// which renders against the context's input item.
    /// </summary>
    internal sealed class Formatter {
        /// <summary>
        /// Parsed attribute name; a leading '@' makes Render read from the feeds-prefix item
        /// instead.
        /// </summary>
        internal FormatParser formatterName;
        internal FormatParser itemName;
        /// <summary>
        /// TemplateFormatters applied in order: the first produces the value, each later one
        /// transforms the previous text.
        /// </summary>
        internal ObjectList3 evaluators = new ObjectList3();
        /// <summary>
        /// The first evaluator's Format yields the value, and each later evaluator's FormatValue
        /// receives the previous output. With no evaluators the result is "".
        /// </summary>
        public string Render(FeedContext context, XmlNode node) {
            string result = "";
            AttributeItem item = null;
            int mode = 2;
            bool isInternal = false;
            // With no item name, the input item is used and isInternal is set. An evaluated
            // attribute name starting with '@' switches to mode 4 and the feeds-prefix item, and
            // the name reaches Format without its '@', so "[@title]" asks for "title".
            if (this.itemName == null) {
                isInternal = true;
                item = context.GetInputItem();
                if (this.formatterName != null && this.formatterName.Evaluate(context).Length > 0 && this.formatterName.Evaluate(context)[0] == '@') {
                    mode = 4;
                    item = context.GetOrAddItem(FeedContext.FeedsPrefix);
                }
            }
            else {
                // A named item must exist or rendering throws; a name starting with "_" marks it
                // internal.
                string name = this.itemName.Evaluate(context);
                if (name.StartsWith("_")) {
                    isInternal = true;
                }
                item = context.FindItem(this.itemName.Evaluate(context));
                if (item == null) {
                    throw new LocatedScriptException("rsb:format", "Item " + this.itemName.Evaluate(context) + " specified in the formatter, does not exist.", node);
                }
            }
            for (int i = 0;i < evaluators.CountItems();i++) {
                TemplateFormatter evaluator = (TemplateFormatter)evaluators.GetObject(i);
                if (i == 0) {
                    if (mode == 4) {
                        result = evaluator.Format(context, item, isInternal, this.formatterName.Evaluate(context).Substring(1), mode);
                    }
                    else {
                        result = evaluator.Format(context, item, isInternal, this.formatterName.Evaluate(context), mode);
                    }
                }
                else {
                    // A null result from one evaluator reaches the next as "".
                    if (result == null) {
                        result = "";
                    }
                    result = evaluator.FormatValue(context, result);
                }
            }
            string output = result;
            return output;
        }
    }
    /// <summary>
    /// Runs its child elements once per attribute value, list entry or range value. It exposes the
    /// current iteration as _attr, _value, _index and _count on a reused item that children see as
    /// both input and output.
    /// </summary>
    internal sealed class Enumeration : ElementHandlerBase , IConditional {
        private FormatParser attrExpression;
        private FormatParser itemExpression;
        private XmlNode node;
        private FormatParser namespaceExpression;
        /// <summary>
        /// Item with a name generated from "_enum", created on the first Enumerate and reused
        /// afterwards; it carries the loop variables.
        /// </summary>
        private AttributeItem enumItem = null;
        private FormatParser recurseExpression = null;
        private FormatParser listExpression = null;
        private string enumItemName = null;
        private FormatParser rangeExpression = null;
        private FormatParser separatorExpression = null;
        /// <summary>
        /// Whether the first handler has run during the current Enumerate; also decides whether the
        /// last handler runs.
        /// </summary>
        private bool firstExecuted = false;
        private bool expand = false;
        private FirstElement firstHandler = null;
        /// <summary>
        /// Item being enumerated; set to null after each run, so an item chosen through a dotted
        /// attr does not carry over.
        /// </summary>
        private AttributeItem sourceItem = null;
        private LastTagHandler lastHandler = null;
        /// <summary>
        /// Used to split lists and to join multi-valued attributes, newline by default. Once a
        /// separator expression is evaluated, its value stays on this instance for later runs.
        /// </summary>
        internal string separator = "\n";
        /// <summary>
        /// Reserved loop attributes on enumItem: _attr is the current attribute name, _value the
        /// current value, _index a 1-based position and _count the number of values or entries.
        /// </summary>
        private static string AttrKey = "_attr";
        private static string ValueKey = "_value";
        private static string EnumKey = "_enum";
        private static string IndexKey = "_index";
        private static string CountKey = "_count";
        /// <summary>
        /// Attributes are compiled into FormatParsers once and evaluated on each run. Names match
        /// ignoring case, except the separator, which is any name starting with lower-case "sep".
        /// Any other attribute throws, and expand is on only for the value "true" in any case.
        /// </summary>
        public Enumeration(XmlNode element)
            : base() {
            node = element;
            for (ArrayListCursor cursor = node.attributes.CreateCursor();cursor.IsAtEnd();) {
                XmlAttribute2 attribute = (XmlAttribute2)cursor.NextItem();
                string name = attribute.GetLocalName();
                string value = attribute.GetValue();
                if (TextHelper.EqualsIgnoreCase(name, "item")) {
                    itemExpression = new FormatParser(value, node);
                }
                else if (TextHelper.EqualsIgnoreCase(name, "attr") || TextHelper.EqualsIgnoreCase(name, "prefix")) {
                    attrExpression = new FormatParser(value, node);
                }
                else if (TextHelper.EqualsIgnoreCase(name, "ns")) {
                    namespaceExpression = new FormatParser(value, node);
                }
                else if (name.StartsWith("sep")) {
                    separatorExpression = new FormatParser(value, node);
                }
                else if (TextHelper.EqualsIgnoreCase(name, "range")) {
                    rangeExpression = new FormatParser(value, node);
                }
                else if (TextHelper.EqualsIgnoreCase(name, "list")) {
                    listExpression = new FormatParser(value, node);
                }
                else if (TextHelper.EqualsIgnoreCase(name, "recurse")) {
                    recurseExpression = new FormatParser(value, node);
                }
                else if (TextHelper.EqualsIgnoreCase(name, "expand")) {
                    expand = TextHelper.EqualsIgnoreCase(value, "true");
                }
                else {
                    throw new LocatedScriptException("rsb:enum", "Unknown attribute " + name + ".", node);
                }
            }
            // Allowed combinations: list only with separator (recurse and expand are not checked);
            // range without item, attr or ns; and attr or ns but not both.
            if (namespaceExpression != null && attrExpression != null) {
                throw new LocatedScriptException("rsb:enum", "An item can be enumerated based on a prefix OR a namespace, not both.", node);
            }
            if (listExpression != null && (itemExpression != null || attrExpression != null || namespaceExpression != null || rangeExpression != null)) {
                throw new LocatedScriptException("rsb:enum", "Only list and separator may be specified when enumerating through a list.", node);
            }
            if (rangeExpression != null && (itemExpression != null || attrExpression != null || namespaceExpression != null)) {
                throw new LocatedScriptException("rsb:enum", "Item, prefix or separator should not be specified while enumerating through a range", node);
            }
        }
        /// <summary>
        /// Runs one iteration's body. The first handler runs only before the first iteration of a
        /// run. A BreakSignal from a child skips the remaining children of this iteration only; the
        /// caller's loop then moves to the next value.
        /// </summary>
        private void RunChildren(FeedContext context) {
            try {
                if (firstHandler != null && !firstExecuted) {
                    firstHandler.Execute(context);
                }
                firstExecuted = true;
                ObjectList3 children = node.GetChildren();
                for (ArrayListCursor cursor = children.CreateCursor();cursor.IsAtEnd();) {
                    XmlNode child = (XmlNode)cursor.NextItem();
                    // Handlers live in each child's userData; children without one are skipped.
                    // First and last handlers were detached by AddChild, so they never run here.
                    ElementHandlerBase handler = (ElementHandlerBase)child.userData;
                    if (handler != null) {
                        handler.L(context);
                    }
                }
            }
            catch (BreakSignal) {
            }
        }
        /// <summary>
        /// Split treats each character of the separator as a delimiter, so ", " splits on commas
        /// and on spaces. _count includes blank pieces and _index keeps the position in the split
        /// array: "a,,b" with "," gives count 3 and iterations "a" at index 1 and "b" at index 3.
        /// </summary>
        private void EnumerateList(FeedContext context) {
            string list = listExpression.Evaluate(context);
            if (separatorExpression != null) {
                this.separator = separatorExpression.Evaluate(context);
            }
            string[] entries = list.Split(this.separator.ToCharArray());
            enumItem.ReplaceAttr(CountKey, entries.Length + "");
            for (int i = 0;i < entries.Length;i++) {
                string entry = entries[i].Trim();
                if (entry.Equals("")) {
                    continue;
                }
                enumItem.ReplaceAttr(IndexKey, (i + 1) + "");
                enumItem.ReplaceAttr(ValueKey, entry);
                this.RunChildren(context);
            }
        }
        /// <summary>
        /// Accepts "start..end", or just "end" with start "1" for an integer end or "a" otherwise.
        /// Both ends are included and the step is +1 or -1: "5..3" gives 5, 4, 3 and "3" gives 1,
        /// 2, 3. Only _value is set.
        /// </summary>
        private void EnumerateRange(FeedContext context) {
            string range = rangeExpression.Evaluate(context);
            int dots = -1;
            string start = null;
            string end = null;
            int step, first, last, current;
            char firstChar, lastChar;
            if ((dots = range.IndexOf("..")) != -1) {
                start = TextHelper.Slice(range, 0, dots);
                end = TextHelper.Tail(range, dots + 2);
            }
            else {
                end = range;
                if (RequestHelpers.IsInteger(end)) {
                    start = "1";
                }
                else {
                    start = "a";
                }
            }
            // An integer end needs an integer start; "a..5" throws.
            if (RequestHelpers.IsInteger(end)) {
                step = 1;
                first = 0;
                last = RequestHelpers.ParseIntOrZero(end);
                if (RequestHelpers.IsInteger(start)) {
                    first = RequestHelpers.ParseIntOrZero(start);
                }
                else {
                    throw new LocatedScriptException("rsb:enum", "Invalid range, e.g of valid ranges are 1..20, a..z, A..z, z..a etc :", node);
                }
                if (last < first) {
                    step = -1;
                }
                current = first;
                // The loop stops at last + step, so last is included, and first equal to last
                // gives one pass.
                for (;current != last + step;current += step) {
                    enumItem.ReplaceAttr(ValueKey, current + "");
                    this.RunChildren(context);
                }
            }
            else {
                // Character ranges need single-character ends and walk character codes, so "A..z"
                // also yields the punctuation between 'Z' and 'a'.
                if (end.Length == 1 && start.Length == 1) {
                    firstChar = start[0];
                    lastChar = end[0];
                    step = 1;
                    if (lastChar < firstChar) {
                        step = -1;
                    }
                    current = firstChar;
                    for (;current != lastChar + step;current += step) {
                        enumItem.ReplaceAttr(ValueKey, ((char)current) + "");
                        this.RunChildren(context);
                    }
                }
                else {
                    throw new LocatedScriptException("rsb:enum", "Invalid range, e.g of valid ranges are 1..20, a..z, A..z, z..a etc :", node);
                }
            }
        }
        /// <summary>
        /// Deferred work runs and the position is set before anything is evaluated. The source item
        /// is resolved, enumItem is pushed, and then the range, list or attribute mode runs; the
        /// finally block always restores the context.
        /// </summary>
        public void Enumerate(FeedContext context) {
            context.ExecuteDeferred();
            context.SetPosition(node.ordinal);
            firstExecuted = false;
            string attrName = "*";
            string ns = null;
            if (this.enumItemName == null || enumItem == null) {
                this.enumItemName = context.GenerateUniqueName(EnumKey);
                enumItem = context.GetOrAddItem(this.enumItemName);
            }
            // attr may name the item too: "order.line*" selects item "order" and pattern "line*".
            // Only the part after the dot is lower-cased. Using this form together with item, or
            // ending attr with '.', throws.
            if (attrExpression != null) {
                attrName = attrExpression.Evaluate(context);
                int dot = attrName.IndexOf(".");
                if (itemExpression != null && dot != -1) {
                    throw new LocatedScriptException("rsb:enum", "You can either specify an item name using the item parameter or as part of the attr parameter but not both. Item parameter specified is " + itemExpression.Evaluate(context) + " and attr parameter specified is " + attrName + ".", node);
                }
                if (dot != -1) {
                    if (dot == attrName.Length - 1) {
                        throw new LocatedScriptException("rsb:enum", "The attr paramter should not end in '.'", node);
                    }
                    // If this lookup yields null, sourceItem stays null and the input item is
                    // chosen below.
                    sourceItem = context.FindItem(TextHelper.Slice(attrName, 0, dot));
                    attrName = TextHelper.Tail(attrName, dot + 1).ToLower();
                }
            }
            if (itemExpression != null) {
                string itemName = itemExpression.Evaluate(context);
                // "_" selects the context's input item.
                if (itemName.Equals("_")) {
                    sourceItem = context.GetInputItem();
                }
                else {
                    sourceItem = context.FindItem(itemName);
                }
                if (sourceItem == null) {
                    throw new LocatedScriptException("rsb:enum", "The item " + itemExpression.Evaluate(context) + " does not exist.", node);
                }
            }
            else if (sourceItem == null) {
                sourceItem = context.GetInputItem();
            }
            if (namespaceExpression != null) {
                ns = namespaceExpression.Evaluate(context);
            }
            // enumItem is reused, so it is cleared before the source item becomes its only child.
            enumItem.ClearChildren();
            enumItem.AddChild(sourceItem);
            try {
                ObjectList3 names = null;
                bool recurse = true;
                // enumItem is pushed as both input and output, so children read the loop variables
                // from it and write into it.
                context.PushInput(enumItem);
                context.PushOutput(enumItem);
                if (rangeExpression != null) {
                    this.EnumerateRange(context);
                }
                else if (listExpression != null) {
                    this.EnumerateList(context);
                }
                else {
                    // Recursion is turned off only when the expression evaluates to "false",
                    // ignoring case.
                    if (recurseExpression != null && recurseExpression.Evaluate(context).ToLower().Equals("false")) {
                        recurse = false;
                    }
                    // A name ending in '#', or not ending in '*', selects one attribute and
                    // iterates its values: "tag" and "tag#" both produce _attr "tag#1", "tag#2"
                    // and so on. A trailing '*', as in the default "*", lists matching names
                    // instead.
                    if (attrName.EndsWith("#") || !attrName.EndsWith("*")) {
                        if (attrName.EndsWith("#")) {
                            attrName = TextHelper.Slice(attrName, 0, attrName.Length - 1);
                        }
                        ObjectList3 values = sourceItem.FindValues(attrName, true);
                        // A null value list means no iterations.
                        if (values != null) {
                            for (int i = 0;i < values.CountItems();i++) {
                                enumItem.ReplaceAttr(AttrKey, attrName + "#" + (i + 1));
                                enumItem.ReplaceAttr(ValueKey, (string)values.GetObject(i));
                                enumItem.ReplaceAttr(IndexKey, (i + 1) + "");
                                this.RunChildren(context);
                            }
                        }
                    }
                    else {
                        // A namespace is matched with the pattern "@" followed by the namespace.
                        if (ns != null) {
                            names = sourceItem.ListAttributeNames("@" + ns, recurse);
                        }
                        else {
                            names = sourceItem.ListAttributeNames(attrName, recurse);
                        }
                        // Names are sorted before iterating. Names starting with "_" are skipped
                        // but still use up an index, so _index is the position in the sorted list.
                        names.Sort();
                        if (separatorExpression != null) {
                            this.separator = separatorExpression.Evaluate(context);
                        }
                        for (int i = 0;i < names.CountItems();i++) {
                            string name = (string)names.GetObject(i);
                            string joined = "";
                            if (name.StartsWith("_")) {
                                continue;
                            }
                            ObjectList3 values = sourceItem.FindValues(name, true);
                            // With expand and several values, there is one iteration per value:
                            // _attr is "name#j", _index stays the name's position and _count is
                            // the value count. Otherwise the values are joined, e.g. x and y with
                            // the default separator become "x\ny", in a single iteration.
                            if (expand && values.CountItems() > 1) {
                                for (int j = 0;j < values.CountItems();j++) {
                                    enumItem.SetAttr(CountKey, values.CountItems() + "");
                                    enumItem.ReplaceAttr(AttrKey, name + "#" + (j + 1));
                                    enumItem.ReplaceAttr(ValueKey, (string)values.GetObject(j));
                                    enumItem.ReplaceAttr(IndexKey, (i + 1) + "");
                                    this.RunChildren(context);
                                }
                            }
                            else {
                                for (int j = 0;j < values.CountItems();j++) {
                                    if (j != 0) {
                                        joined += this.separator;
                                    }
                                    joined += (string)values.GetObject(j);
                                }
                                enumItem.SetAttr(CountKey, values.CountItems() + "");
                                enumItem.SetAttr(AttrKey, name);
                                enumItem.SetAttr(ValueKey, joined);
                                enumItem.SetAttr(IndexKey, (i + 1) + "");
                                this.RunChildren(context);
                            }
                        }
                    }
                }
            }
            catch (BreakOutsideLoopException) {
            }
            finally {
                // Resets the reused item (an attribute clear with a null name, children removed)
                // and pops output and input in the reverse order they were pushed.
                enumItem.ClearAttr((string)null);
                enumItem.ClearChildren();
                context.TryPopOutput();
                context.TryPopInput();
                // Without this reset, the fallback to the input item would be skipped on the next
                // run and the old item reused.
                sourceItem = null;
            }
            // The last handler runs only when at least one iteration ran.
            if (lastHandler != null && firstExecuted) {
                lastHandler.Execute(context);
            }
        }
        /// <summary>
        /// Concatenates the child handlers' descriptions, then appends "first(...)" and "last(...)"
        /// when those handlers have non-empty text.
        /// </summary>
        public string Describe() {
            string description = "";
            for (ArrayListCursor cursor = node.GetChildren().CreateCursor();cursor.IsAtEnd();) {
                XmlNode child = (XmlNode)cursor.NextItem();
                ElementHandlerBase handler = (ElementHandlerBase)child.userData;
                if (handler != null) {
                    description += handler.MD();
                }
            }
            if (firstHandler != null && firstHandler.GetDescription().Length > 0) {
                description = description + "first(" + firstHandler.GetDescription() + ")";
            }
            if (lastHandler != null && lastHandler.GetContent().Length > 0) {
                description = description + "last(" + lastHandler.GetContent() + ")";
            }
            return description;
        }
        /// <summary>
        /// First and last elements are detached from the node and kept apart, so RunChildren never
        /// runs them as part of an iteration; other children stay in place.
        /// </summary>
        public void AddChild(XmlNode child) {
            if (child.userData is FirstElement) {
                node.RemoveChild(child);
                firstHandler = (FirstElement)child.userData;
            }
            else if (child.userData is LastTagHandler) {
                node.RemoveChild(child);
                lastHandler = (LastTagHandler)child.userData;
            }
        }
    }
    /// <summary>
    /// Presents a single-valued basic item as an AttributeItem: each attribute has at most one
    /// value. Namespace and multi-value operations do nothing, return empty results or throw.
    /// </summary>
    internal sealed class BasicItemAdapter : AttributeItem {
        internal MelmeTro.RSBBasicItem item = null;
        /// <summary>
        /// Overwritten with the wrapped item's name in the constructor; used in error messages.
        /// </summary>
        public string itemName = "_dyntemp";
        public BasicItemAdapter(MelmeTro.RSBBasicItem item) {
            this.item = item;
            itemName = item.GetName();
        }
        public override void RemovePendingValue(string name) {
        }
        public override void TrimPendingValues(int count) {
        }
        public override void CopyFrom(AttributeItem source, bool overwrite) {
            throw new MelmeTro.RSBException("rsb:item", "CopyFrom operation is not supported by " + itemName);
        }
        /// <summary>
        /// Only index 1 exists; asking for any other index, such as a second value, throws.
        /// </summary>
        public override string GetIndexedValue(string name, bool caseSensitive, int index) {
            string value;
            if (index == 1) {
                value = this.item.GetAttr(name);
            }
            else {
                throw new MelmeTro.RSBException("rsb:item", "Invalid index, there is only a single value for the attribute " + name + " in item " + itemName);
            }
            return value;
        }
        /// <summary>
        /// Returns 1 when the attribute has a non-null value and 0 otherwise; caseSensitive is not
        /// used here or in the other lookups.
        /// </summary>
        public override int CountAttrValues(string name, bool caseSensitive) {
            int count = 0;
            if (this.item.GetAttr(name) != null) {
                count = 1;
            }
            return count;
        }
        public override string GetAttr(string name, bool caseSensitive) {
            string value = null;
            value = this.item.GetAttr(name);
            return value;
        }
        /// <summary>
        /// Errors from the wrapped item are swallowed, giving an empty list; otherwise the list
        /// holds the single value.
        /// </summary>
        public override ObjectList3 FindValues(string name, bool caseSensitive) {
            ObjectList3 values = new ObjectList3();
            string value = null;
            try {
                value = this.item.GetAttr(name);
            }
            catch(MelmeTro.RSBException) {
            }
            if (value != null) {
                values.Add(value);
            }
            return values;
        }
        /// <summary>
        /// Only the first value is stored; a null or empty list leaves the attribute alone, and
        /// failures are swallowed.
        /// </summary>
        public override void ReplaceAttrValues(string name, ObjectList3 values) {
            if (values != null && values.CountItems() > 0) {
                try {
                    this.item.SetAttr(name, (string)values.GetObject(0));
                }
                catch(MelmeTro.RSBException) {
                }
            }
        }
        /// <summary>
        /// Failures are swallowed here, while SetAttr lets them propagate and TrySetAttr reports
        /// them as false.
        /// </summary>
        public override void ReplaceAttr(string name, string value) {
            try {
                this.item.SetAttr(name, value);
            }
            catch(MelmeTro.RSBException) {
            }
        }
        /// <summary>
        /// A null pattern becomes "*". Each attribute name is compared with the whole pattern
        /// through RequestHelpers.EqualsIgnoreCase, and recurse is not used.
        /// </summary>
        public override ObjectList3 ListAttributeNames(string pattern, bool recurse) {
            if (pattern == null) {
                pattern = "*";
            }
            string[] names = this.item.ListAttrs();
            ObjectList3 matches = new ObjectList3();
            for (int i = 0;i < names.Length;i++) {
                string name = names[i];
                if (RequestHelpers.EqualsIgnoreCase(name, pattern)) {
                    matches.Add(name);
                }
            }
            return matches;
        }
        public override void AddNamespace(string prefix, string uri) {
            throw new MelmeTro.RSBException("rsb:item", "addNamespace operation is not supported by " + itemName);
        }
        public override void RemoveNamespaceMapping(string prefix, string uri) {
        }
        public override bool TrySetAttr(string name, string value) {
            try {
                this.item.SetAttr(name, value);
                return true;
            }
            catch(MelmeTro.RSBException) {
                return false;
            }
        }
        public override void SetAttr(string name, string value) {
            this.item.SetAttr(name, value);
        }
        public override void AppendAttr(string name, string value) {
            throw new MelmeTro.RSBException("rsb:item", "appendAttr operation is not supported by " + itemName);
        }
        /// <summary>
        /// No namespace support: the URI is always null and the map is a new empty table.
        /// </summary>
        public override string GetNamespaceUri(string prefix) {
            string uri = null;
            return uri;
        }
        /// <summary>
        /// Clearing sets the wrapped attribute to null.
        /// </summary>
        public override void ClearAttr(string name) {
            this.item.SetAttr(name, null);
        }
        public override ObjectTable GetNamespaceMap() {
            ObjectTable map = new ObjectTable();
            return map;
        }
    }
    internal sealed class FeatureGate {
        /// <summary>
        /// Returns true only when AppInfo supplies request info and the value read for
        /// SERVER_SOFTWARE starts with the desktop server prefix shown. Without request info it
        /// returns false.
        /// </summary>
        internal static bool IsDesktopServer() {
            HttpContextInfo info = AppInfo.fU();
            if(info != null && info.M().w("SERVER_SOFTWARE").StartsWith("MelmeTro Desktop Server")) {
                return true;
            } else {
                return false;
            }
        }
        /// <summary>
        /// Features 2, 3, 4, 5, 7, 8, 10 and 12 are always enabled. Feature 1 is enabled everywhere
        /// except on the desktop server, and 9 only on it. Every other number, e.g. 6 or 11, is
        /// disabled.
        /// </summary>
        internal static bool IsFeatureEnabled(int feature) {
            bool enabled = false;
            switch(feature) {
                case 1:if(IsDesktopServer()) {
                        enabled = false;
                    } else {
                        enabled = true;
                    } break;
                case 2:
                enabled = true;
                break;
                case 8:enabled = true;
                break;
                case 3:enabled = true;
                break;
                case 4:enabled = true;
                break;
                case 5:enabled = true;
                break;
                case 7:enabled = true;
                break;
                case 10:enabled = true;
                break;
                case 12:enabled = true;
                break;
                case 9:if(IsDesktopServer()) {
                        enabled = true;
                    } else {
                        enabled = false;
                    } break;
                default:
                        enabled = false;
                    break;
            }
            return enabled;
        }
    }
}
