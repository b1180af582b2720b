/*
 * Parses a template string into literal text segments and bracketed FormatItems, then renders it
 * against a BusContext. The constructor feeds the text to Parse, a character-driven state machine
 * that fills parts, and unless isval is set it calls finalize to flush the trailing literal and
 * reject unterminated items. Item names, attributes and evaluator arguments inside brackets are
 * themselves parsed as nested Formatter instances, so they may contain items too. A template with
 * no unescaped '[' keeps its whole text in staticText.
 */
using System;
using System.Text;
using EltaFen;

namespace EltaFen
{
    internal sealed  class Formatter
    {
       
        /// <summary>
        /// Concatenation of every chunk passed to Parse; quoted in error messages and returned by
        /// ToString.
        /// </summary>
        private String source = "";
		/// <summary>
		/// Item being built between '[' and ']'; it receives Argument, Formatter and Evaluators as
		/// their delimiters are reached.
		/// </summary>
		private FormatItem current = null;
		/// <summary>
		/// Name of the evaluator whose argument list is open; set to "FUNC" when the bracket holds
		/// a direct function call.
		/// </summary>
		private String functionName = "";
		/// <summary>
		/// Ordered mix of String literals and FormatItem objects that the evaluation methods
		/// concatenate.
		/// </summary>
		private ObjectList parts = new ObjectList();
		/// <summary>
		/// Argument Formatters collected for the evaluator in progress; replaced with a new list
		/// each time an evaluator is created.
		/// </summary>
		private ObjectList arguments = new ObjectList();
		private String staticText = "";
		private int state = StateText;
		/// <summary>
		/// State to return to once a backslash escape has been consumed.
		/// </summary>
		private int previousState = StateText;
		private StringBuilder buffer = null;

		private const int StateAttribute = 3;
		private const int StateAfterQuoted = 4;
		private const int StateTextEscape = 2;
		private const int StateFormatterName = 7;
		private const int StateItem = 8;
		private const int StateArguments = 5;
		private const int StateDoubleQuoted = 9;
		private const int StateSingleQuoted = 6;
		private const int StateText = 1;
		private const int StateQuotedEscape = 10;
		/// <summary>
		/// Count of unmatched '[' inside an item name, so a nested "[...]" is copied into the name
		/// instead of closing the item; '(', '.', '|' and ']' act as delimiters only at depth 0.
		/// </summary>
		private int depth = 0;
		/// <summary>
		/// Set by the first '[' met in literal text; it selects between staticText and part-by-part
		/// evaluation.
		/// </summary>
		private bool hasFormatters = false;
		private ConfigNode context = null;

		public Formatter(String s, ConfigNode context) : this(s, context, false) {}

		/// <summary>
		/// With isval true finalize is skipped, so the trailing buffer is not added to parts,
		/// staticText stays empty and more text can still be passed to Parse.
		/// </summary>
		public Formatter(String s, ConfigNode context, bool isval)
        {
            this.context = context;
            staticText = "";
            buffer = new StringBuilder();
            Parse(s);

            if (!isval)
            {
                finalize();
            }
        }

		/// <summary>
		/// Trace for "[a | f(x, 'y')]": '[' opens an item, '|' makes "a" its Formatter, '(' names
		/// evaluator f, ',' adds argument x, the quoted y is added at its closing quote, ')' adds
		/// evaluator f with both arguments, and ']' pushes the item to parts.
		/// </summary>
		public void Parse(String s)
		{
			source += s;
			if (s.Length == 0)
				return;
			// Each character either changes state and is consumed by continue, or leaves the
			// switch and is appended to buffer at the bottom.
			for (int i = 0; i < s.Length; i++)
			{
				char ch = s[i];
                switch (ch)
                {
                    case '"':
                        if (state == StateArguments)
                        {
                            // An opening quote discards whitespace buffered before it.
                            buffer = new StringBuilder();
                            state = StateDoubleQuoted;
                            continue;
                        }
                        else
                        if (state == StateQuotedEscape)
                        {
                            // Inside quotes a backslash makes either quote character literal.
                            buffer.Append('"');
                            state = previousState;
                            continue;
                        }
                        else
                        if (state == StateDoubleQuoted)
                        {
                            // A closing quote ends the argument without trimming its contents.
                            arguments.Add(new Formatter(buffer.ToString(), context, false));
                            buffer = new StringBuilder();
                            state = StateAfterQuoted;
                            continue;
                        }
                        else
                            break;
                    case '\'':
                        if (state == StateArguments)
                        {
                            buffer = new StringBuilder();
                            state = StateSingleQuoted;
                            continue;
                        }
                        else
                        if (state == StateQuotedEscape)
                        {
                            buffer.Append('\'');
                            state = previousState;
                            continue;
                        }
                        else
                        if (state == StateSingleQuoted)
                        {
                            arguments.Add(new Formatter(buffer.ToString(), context, false));
                            buffer = new StringBuilder();
                            state = StateAfterQuoted;
                            continue;
                        }
                        else
                            break;
                    case '(':
                        if (state == StateFormatterName)
                        {
                            functionName = buffer.ToString().Trim();
                            buffer = new StringBuilder();
                            state = StateArguments;
                            continue;
                        }
                        else
                        if ((state == StateAttribute || state == StateItem) && depth == 0)
                        {
                            if (buffer.Length == 0)
                                throw new LocatedRsbException("rsb:format", "Invalid formatter, class and function name must be specified.",
                                  context);
                            // A '(' directly after the item name makes this a function item: the
                            // buffered text becomes Formatter, and its arguments are gathered
                            // under the evaluator name FUNC.
                            current.Kind = FormatItem.KindFunction;
                            current.Formatter = new Formatter(buffer.ToString().Trim(), context, false);
                            buffer = new StringBuilder();
                            functionName = "FUNC";
                            state = StateArguments;
                            continue;
                        }
                        else
                            break;
                    case '.':

                        // The first '.' at depth 0 splits item name from attribute; later dots are
                        // handled in the attribute state and stay in the attribute text.
                        if (state == StateItem && depth == 0)
                        {
                            if (buffer.Length == 0)
                                throw new LocatedRsbException("rsb:format", "Invalid formatter, the item name is empty.", context);
                            if (current.Argument != null)
                                throw new LocatedRsbException("rsb:format", "Invalid formatter", context);
                            current.Argument = new Formatter(buffer.ToString().Trim(), context, false);
                            buffer = new StringBuilder();
                            state = StateAttribute;
                            continue;
                        }
                        else
                            break;
                    case ',':
                        if (state == StateArguments)
                        {
                            // Unlike ')' below, a comma adds an argument even when the trimmed
                            // text is empty, so f(,a) has two arguments.
                            arguments.Add(new Formatter(buffer.ToString().Trim(), context, false));
                            buffer = new StringBuilder();

                            state = StateArguments;
                            continue;
                        }
                        else
                        if (state == StateAfterQuoted)
                        {
                            // After a closing quote only whitespace may appear before the comma.
                            if (buffer.ToString().Trim().Length > 0)
                                throw new LocatedRsbException("rsb:format",
                                  "Parameter to an evaluator if quoted, should not have any other characters following" +
                                  " it. Evaluating " + source, context);

                            buffer = new StringBuilder();
                            state = StateArguments;
                            continue;
                        }
                        else
                            break;
                    case ')':
                        if (state == StateArguments)
                        {
                            // A trailing empty argument is dropped, so f() yields an evaluator
                            // with no arguments.
                            string theparam = buffer.ToString().Trim();
                            if (theparam.Trim().Length > 0)
                                arguments.Add(new Formatter(theparam, context, false));


                            // Evaluators receive the chunk passed to this Parse call, not the
                            // accumulated source.
                            current.Evaluators.Add(new FormatEvaluator(functionName, arguments, s, context));
                            functionName = "";
                            arguments = new ObjectList();
                            buffer = new StringBuilder();

                            state = StateFormatterName;
                            continue;
                        }
                        else
                        if (state == StateAfterQuoted)
                        {

                            current.Evaluators.Add(new FormatEvaluator(functionName, arguments, s, context));
                            functionName = "";
                            arguments = new ObjectList();

                            if (buffer.ToString().Trim().Length > 0)
                                throw new LocatedRsbException("rsb:format",
                                  "Parameter to an evaluator if quoted, should not have any other characters following" +
                                  " it. Evaluating " + source, context);
                            buffer = new StringBuilder();
                            state = StateFormatterName;
                            continue;
                        }
                        else
                            break;
                    case '[':
                        if (state == StateText)
                        {
                            // Literal text before the item becomes its own part so order is
                            // preserved.
                            hasFormatters = true;
                            if (buffer.Length > 0)
                                parts.Add(buffer.ToString());
                            current = new FormatItem();
                            buffer = new StringBuilder();
                            state = StateItem;
                            continue;
                        }
                        else
                        if (state == StateTextEscape && previousState == StateText)
                        {
                            // An escaped bracket in literal text is kept as a plain bracket.
                            buffer.Append('[');
                            state = previousState;
                            continue;
                        }
                        else
                        if (state == StateAttribute || state == StateItem)
                        {
                            // A nested bracket inside a name is kept verbatim and raises depth.
                            buffer.Append('[');
                            depth++;
                            continue;
                        }
                        else
                        if (state == StateFormatterName)
                        {
                            // '[' is rejected where an evaluator name is expected.
                            throw new LocatedRsbException("rsb:format", "Malformed formatter, formatter name must be specified. " +
                               "Evaluating " + source, context);
                        }
                        else
                            break;
                    case ']':
                        if (state == StateFormatterName)
                        {
                            // A pending name without parentheses becomes a no-argument evaluator
                            // before the item is closed.
                            string name = buffer.ToString().Trim();
                            if (name.Length > 0)
                                current.Evaluators.Add(new FormatEvaluator(name, arguments, s, context));
                            parts.Add(current);
                            current = new FormatItem();
                            arguments = new ObjectList();
                            buffer = new StringBuilder();
                            state = StateText;
                            continue;
                        }
                        else
                        if (state == StateAttribute || state == StateItem)
                        {
                            if (depth == 0)
                            {
                                if (buffer.Length == 0)
                                    throw new LocatedRsbException("rsb:format", "Invalid formatter, attribute name must be specified.",
                                      context);
                                current.Formatter = new Formatter(buffer.ToString().Trim(), context, false);
                                // A plain [name] or [item.attr] gets one default evaluator;
                                // without any evaluator Render would return empty text.
                                current.Evaluators.Add(new FormatEvaluator(context, s));
                                parts.Add(current);
                                current = new FormatItem();
                                buffer = new StringBuilder();
                                state = StateText;
                            }
                            else
                            {
                                // This closes a nested bracket and keeps it in the name.
                                depth--;
                                buffer.Append(']');
                            }
                            continue;
                        }
                        else
                        if (state == StateTextEscape && previousState == StateText)
                        {
                            buffer.Append(']');
                            state = previousState;
                            continue;
                        }
                        else
                            break;
                    case '\\':
                        if (state == StateText)
                        {
                            // A backslash in literal text escapes the next character: brackets,
                            // backslash, n, r and t have their own cases.
                            previousState = state;
                            state = StateTextEscape;
                            continue;
                        }
                        else
                        if (state == StateSingleQuoted || state == StateDoubleQuoted)
                        {
                            previousState = state;
                            state = StateQuotedEscape;
                            continue;
                        }
                        else
                        if (state == StateTextEscape)
                        {
                            // A doubled backslash in literal text yields one backslash.
                            state = previousState;
                            buffer.Append('\\');
                            continue;
                        }
                        else
                            break;
                    case '|':
                        if (state == StateAttribute || state == StateItem)
                        {
                            // At depth 0 '|' ends the name and starts the evaluator chain; for
                            // [a|] no evaluator follows, so the item renders as empty text.
                            if (depth == 0)
                            {
                                if (buffer.Length == 0)
                                    throw new LocatedRsbException("rsb:format", "Invalid formatter, attribute name must be specified.",
                                      context);
                                current.Formatter = new Formatter(buffer.ToString().Trim(), context, false);
                                buffer = new StringBuilder();
                                state = StateFormatterName;
                                continue;
                            }
                        }
                        else
                        if (state == StateFormatterName)
                        {
                            // Another '|' closes an evaluator written without parentheses: [a |
                            // trim | upper] adds trim here and upper at ']'. After ')' the buffer
                            // is empty and nothing is added.
                            string name = buffer.ToString().Trim();
                            if (name.Length > 0)
                                current.Evaluators.Add(new FormatEvaluator(name, arguments, s, context));
                            arguments = new ObjectList();
                            buffer = new StringBuilder();
                            state = StateFormatterName;
                            continue;
                        }
                        break;
                    case 'n':
                        // \n, \r and \t in literal text become newline, carriage return and tab.
                        if (state == StateTextEscape)
                        {
                            buffer.Append('\n');
                            state = previousState;
                            continue;
                        }
                        break;
                    case 'r':
                        if (state == StateTextEscape)
                        {
                            buffer.Append('\r');
                            state = previousState;
                            continue;
                        }
                        break;
                    case 't':
                        if (state == StateTextEscape)
                        {
                            buffer.Append('\t');
                            state = previousState;
                            continue;
                        }
                        break;

                }
                // Any other escaped character keeps its backslash, so \x becomes the two
                // characters \x, and inside quotes a doubled backslash stays doubled.
                if (state == StateTextEscape || state == StateQuotedEscape)
                {
                    buffer.Append("\\" + ch);
                    state = previousState;
                }
                else
                    buffer.Append(ch);
            }
        }

		/// <summary>
		/// Unlike EvaluateRuntime, returns empty for a template without items and skips literal
		/// text before the first item; "Hi [x]!" renders as x's output followed by "!".
		/// </summary>
		public String Evaluate(BusContext tr)
		{
			if (hasFormatters == false)
			{
				return "";
			}

			string sb = "";
			bool wroteone = false;
			for (int i = 0; i < parts.Count; i++)
			{
				Object o = parts[i];
				if (o is String)
				{
					if (wroteone)
						sb += (String)o;
					continue;
				}
				FormatItem b = (FormatItem)o;
				sb += b.Render(tr, context);
				wroteone = true;
			}

			return (String)sb;
		}

		/// <summary>
		/// Returns the literal prefix before the first item, e.g. "Hi " for "Hi [x]!", or the full
		/// text of a template without items.
		/// </summary>
		public String GetStaticText()
		{
			if (hasFormatters == true) { String sb = ""; for (int i = 0; i < parts.Count; i++) { Object o = parts[i]; if (o is String) { sb += (String)o; } else { break; } } return (String)sb; } else { return staticText; }
		}

		/// <summary>
		/// A null context is accepted only for templates without items, which return staticText;
		/// otherwise literal parts and rendered items are joined in order.
		/// </summary>
		public String EvaluateRuntime(BusContext tr)
		{
			if (tr == null && hasFormatters)
				throw new LocatedRsbException("rsb:format",
				  "Strings with formatters can only be evaluated at runtime.", context);

			String sb = "";
			if (hasFormatters == false)
				return staticText;

			for (int i = 0; i < parts.Count; i++)
			{
				Object o = parts[i];
				if (o is String)
				{
					sb += (String)o;
					continue;
				}
				FormatItem b = (FormatItem)o;
				sb += b.Render(tr, context);
			}
			return (String)sb;
		}

		/// <summary>
		/// Ending in any state but literal text, such as inside an open '[' or quote, is an error.
		/// A final lone backslash is kept as a literal, and the remaining buffer becomes the last
		/// part and, without items, staticText.
		/// </summary>
		private void finalize()
		{
			if (state != StateText && state != StateTextEscape)
			{
				throw new LocatedRsbException("rsb:format", "Malformed formatter. Evaluating " + source,
                    context);
			}
			if (state == StateTextEscape)
				buffer.Append('\\');
			if (hasFormatters == false)
			{
				staticText = buffer.ToString();
			}

			if (buffer.Length > 0)
				parts.Add(buffer.ToString());

			buffer = null;
		}

		public bool HasFormatters()
		{
			return hasFormatters;
		}

		public override String ToString()
		{
			return (String)(source);
		}

		/// <summary>
		/// Pairs a StreamAdapter2 target with a 64-bit offset.
		/// </summary>
		internal sealed class ParseFrame
		{
			internal StreamAdapter2 Target;
			internal long Offset;

			internal ParseFrame()
			{
			}
		}
	
    }
}
