/*
 * Parses formatter text, one character at a time through a state machine, into a list of literal
 * strings and FormatSegment objects, then renders that list against a RequestContext. Text without
 * any unescaped '[' stays static, and Render returns it directly. Nested templates are built for
 * item names, attribute names and evaluator parameters, so each of these can itself contain
 * formatters. A template built as partial can take more text through further Parse calls and must
 * then be closed with Finish, which rejects input that ends inside a bracket, quote or escape.
 */
using System;
namespace App.Metadata
{
	using String = System.String;
	
	
	/// <summary> Parses a formatter. The formatter syntax is based on XSLT, it is very similar to xpath also
	/// 
	/// Example of valid formatters are 
	/// 
	/// [item.attr]|trim|uppercase
	/// [item.[attr]]|upppercase
	/// [item.[prefix]attrein]
	/// 
	/// </summary>
	
	
	internal sealed class FormatTemplate
	{
		
	    /// <summary>
	    /// Set as soon as the parser sees an unescaped '[' in plain text, and never cleared.
	    /// </summary>
	    private bool isDynamic;
        /// <summary>
        /// Holds literal strings and FormatSegment objects in source order; Render concatenates
        /// them.
        /// </summary>
        private ObjectList segments;
        /// <summary>
        /// Filled only when the whole text is static; Finish appends the final buffer to it.
        /// </summary>
        private string staticText;
        private XmlNode node;

        public FormatTemplate(string text, XmlNode node)
            : this(text, node, false)
        {
        }
        /// <summary> Returns the formatter as a string.
        /// 
        /// </summary>
        /// <returns>the formatter as a string.
        /// </returns>
        public string RenderStatic()
        {
            // For a dynamic template, returns only the literal text before the first segment, for
            // example "Hi " for "Hi [user.name]!".
            string ret = "";
            if (isDynamic == false)
                return staticText;
            for (int i = 0; i < segments.GetCount(); i++)
            {
                Object obj = segments.GetAt(i);
                if (obj is String)
                    ret += (System.String) obj;
                else
                {
                    break;
                }
            }
            
            return ret;
        }
        /// <summary> Evaluates a formatter string returning the final string. The finals string
        /// is the formatter string with parameters substituted and any formatters
        /// defined applied to it.
        /// </summary>
        /// <param name="context">
        /// </param>
        /// <returns>the evaluated formatter string.
        /// </returns>
        public System.String Render(RequestContext context)
        {
            System.String r = "";
            // A dynamic template needs a context to look up items, so a null context works only
            // for static text.
            if ((context == null) && (isDynamic == true))
                throw new ScriptException("rsb:format", "Strings with formatters can only be evaluated at runtime.", node);
            if (isDynamic == false)
                return staticText;
            for (int i = 0; i < segments.GetCount(); i++)
            {
                Object obj = segments.GetAt(i);
                if (obj is String)
                    r += (System.String) obj;
                else
                    r += ((FormatSegment) obj).Format(context, node);
            }
            return r;
        }
        /// <summary> Completes the parsing of the formatter.</summary>
        public void Finish()
        {
            // Any state other than Normal means the text ended inside a bracket, evaluator, quote
            // or escape.
            if (state != Normal)
                throw new ScriptException("rsb:format", "Malformed formatter. Evaluating " + source, node);
            
            if (isDynamic == false)
                staticText += buffer;
            
            // Literal text after the last segment is kept as its own trailing segment.
            if (buffer.Length > 0)
                segments.AddItem(buffer);
        }
        /// <summary> Returns whether the formatter has formatter is a dynamic one or not.
        /// 
        /// </summary>
        /// <returns>true if there are parameters or evaluators in the formatter, false otherwise.
        /// </returns>
        public bool IsDynamic()
        {
            return isDynamic;
        }
        
        /// <summary> Returns the string that was used to create the formatter.
        /// 
        /// </summary>
        /// <returns>the string that was used to create the formatter.
        /// </returns>
        public override System.String ToString()
        {
            return source;
        }
        
        /// <summary>
        /// Accumulates every chunk passed to Parse, so error messages and ToString show the
        /// complete text.
        /// </summary>
        private System.String source = "";
        

        /// <summary>
        /// The segment currently being built; a new empty one replaces it each time a segment is
        /// stored.
        /// </summary>
        private FormatSegment segment = null;
        private System.String evaluatorName = "";
        private ObjectList parameters = new ObjectList();
        /// <summary>
        /// Counts unclosed inner '[' inside an item or attribute name, so only the matching ']'
        /// ends the segment.
        /// </summary>
        private int depth = 0;
        /// <summary>
        /// The state to return to once an escape sequence ends.
        /// </summary>
        private int previousState = Normal;
        private int state = Normal;

        /// <summary>
        /// Characters collected since the last structural character; each transition either stores
        /// this text or clears it.
        /// </summary>
        private System.String buffer = "";

        /// <summary>
        /// Parser states. Normal is plain text, and ItemStart and ItemEnd are before and after the
        /// '.' inside brackets. Evaluator follows a '|', while EvalParamStart, ParamQuote,
        /// ParamSQuote and ParamEnd track evaluator arguments. Escape and QuoteEscape follow a
        /// backslash.
        /// </summary>
        private const int Normal = 1;
        private const int Escape = 2;
        private const int ItemEnd = 3;
        private const int ParamEnd = 4;
        private const int EvalParamStart = 5;
        private const int ParamSQuote = 6;
        private const int Evaluator = 7;
        private const int ItemStart = 8;
        private const int ParamQuote = 9;
        private const int QuoteEscape = 10;

        public FormatTemplate(System.String text, XmlNode node, bool partial)
        {
            segments = new ObjectList();
            isDynamic = false;
            this.node = node;
            this.staticText = "";

            // All the work is done here.
            Parse(text);
            // Skipping Finish leaves the trailing buffer unstored, so partial templates depend on
            // a later Finish call.
            if (partial == false)
                Finish();
        }

        /// <summary>
        /// Example "Hi [user.name|trim]!": "Hi " is stored when '[' arrives, '.' makes "user" the
        /// item name, and '|' makes "name" the attribute. Then ']' adds the trim evaluator and
        /// stores the segment, and Finish stores "!".
        /// </summary>
        public void Parse(System.String text)
        {
            source += text;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                
                switch (ch)
                {
                    
                    // An unescaped '[' in plain text starts a segment. Inside a name it is kept as
                    // text and deepens nesting, so "[item.[attr]]" gets the dynamic attribute name
                    // "[attr]".
                    case '[':  {
                        if (state == Normal)
                        {
                            isDynamic = true;
                            if (buffer.Length > 0)
                                segments.AddItem(buffer);
                            segment = new FormatSegment();
                            buffer = "";
                            state = ItemStart;
                        }
                        else if (state == Escape && previousState == Normal)
                        {
                            buffer += '[';
                            state = previousState;
                        }
                        else if (state == ItemEnd || state == ItemStart)
                        {
                            buffer += '[';
                            depth++;
                        }
                        else
                            goto default;
                        break; }
                    
                    
                    case ']':  {
                        // Closing after an evaluator stores the last evaluator name, if any,
                        // together with the segment. A bare "[name]" instead gets a default
                        // evaluator below, which supplies the first-evaluator read that
                        // FormatSegment performs.
                        if (state == Evaluator)
                        {
                            System.String tmp = buffer.Trim();
                            if (tmp.Length > 0)
                                segment.modifiers.AddItem(new FormatterEvaluator(tmp, parameters, text, node));
                            segments.AddItem(segment);
                            segment = new FormatSegment();
                            parameters = new ObjectList();
                            buffer = "";
                            state = Normal;
                        }
                        else if (state == ItemEnd || state == ItemStart)
                        {
                            // At depth 0 the buffer is the attribute name, and an empty one
                            // throws; at deeper levels the ']' only closes a nested bracket and is
                            // kept as text.
                            if (depth == 0)
                            {
                                if (buffer.Equals(""))
                                    throw new ScriptException("rsb:format", "Invalid formatter, attribute name must be specified.", node);
                                segment.Formatter = new FormatTemplate(buffer.Trim(), node, false);
                                segment.modifiers.AddItem(new FormatterEvaluator(node, text));
                                segments.AddItem(segment);
                                segment = new FormatSegment();
                                buffer = "";
                                state = Normal;
                            }
                            else
                            {
                                depth--;
                                buffer += ']';
                            }
                        }
                        else if (state == Escape && previousState == Normal)
                        {
                            buffer += ']';
                            state = previousState;
                        }
                        else
                            goto default;
                        break; }
                    
                    
                    case '.':  {
                        // Only the first top-level '.' inside a bracket separates item from
                        // attribute; later dots arrive in ItemEnd state and become part of the
                        // attribute name.
                        if (state == ItemStart && depth == 0)
                        {
                            if (buffer.Equals(""))
                                throw new ScriptException("rsb:format", "Invalid formatter, the item name is empty.", node);
                            if (segment.ItemName != null)
                                throw new ScriptException("rsb:format", "Invalid formatter", node);
                            
                            segment.ItemName = new FormatTemplate(buffer.Trim(), node, false);
                            buffer = "";
                            state = ItemEnd;
                        }
                        else
                            goto default;
                        break; }
                    
                    
                    // For "left(3)", evaluatorName becomes "left", and the comma-separated
                    // arguments that follow are each parsed as their own template.
                    case '(':  {
                        if (state == Evaluator)
                        {
                            evaluatorName = buffer.Trim();
                            buffer = "";
                            state = EvalParamStart;
                        }
                        else
                            goto default;
                        break; }
                    
                    
                    
                    case ',':  {
                        if (state == EvalParamStart)
                        {
                            parameters.AddItem(new FormatTemplate(buffer.Trim(), node, false));
                            buffer = "";
                            state = EvalParamStart;
                        }
                        else if (state == ParamEnd)
                        {
                            // After a closing quote, only whitespace may come before the next
                            // comma or ')'.
                            if (buffer.Trim().Length > 0)
                                throw new ScriptException("rsb:format", "Parameter to an evaluator if quoted, should not have any other characters following it. Evaluating " + source, node);
                            buffer = "";
                            state = EvalParamStart;
                        }
                        else
                            goto default;
                        break; }
                    
                    
                    case ')':  {
                        // An unquoted final argument is added only when it is non-blank, so
                        // "name()" gives an evaluator with no parameters.
                        if (state == EvalParamStart)
                        {
                            if (buffer.Trim().Length > 0)
                                parameters.AddItem(new FormatTemplate(buffer.Trim(), node, false));
                            segment.modifiers.AddItem(new FormatterEvaluator(evaluatorName, parameters, text, node));
                            evaluatorName = "";
                            parameters = new ObjectList();
                            buffer = "";
                            state = Evaluator;
                        }
                        else if (state == ParamEnd)
                        {
                            segment.modifiers.AddItem(new FormatterEvaluator(evaluatorName, parameters, text, node));
                            evaluatorName = "";
                            parameters = new ObjectList();
                            if (buffer.Trim().Length > 0)
                                throw new ScriptException("rsb:format", "Parameter to an evaluator if quoted, should not have any other characters following it. Evaluating " + source, node);
                            buffer = "";
                            state = Evaluator;
                        }
                        else
                            goto default;
                        break; }
                    
                    
                    // A quote opens an argument only right after '(' or ','. The quoted text is
                    // stored untrimmed, and \' or \" inside it inserts the quote character.
                    case '\'':  {
                        if (state == EvalParamStart)
                        {
                            buffer = "";
                            state = ParamSQuote;
                        }
                        else if (state == QuoteEscape)
                        {
                            buffer += '\'';
                            state = previousState;
                        }
                        else if (state == ParamSQuote)
                        {
                            parameters.AddItem(new FormatTemplate(buffer, node, false));
                            buffer = "";
                            state = ParamEnd;
                        }
                        else
                            goto default;
                        break; }
                    
                    
                    
                    case '\"':  {
                        if (state == EvalParamStart)
                        {
                            buffer = "";
                            state = ParamQuote;
                        }
                        else if (state == QuoteEscape)
                        {
                            buffer += '\"';
                            state = previousState;
                        }
                        else if (state == ParamQuote)
                        {
                            parameters.AddItem(new FormatTemplate(buffer, node, false));
                            buffer = "";
                            state = ParamEnd;
                        }
                        else
                            goto default;
                        break; }
                    
                    
                    
                    case '\\':  {
                        // A backslash starts an escape only in plain text or inside quoted
                        // arguments, and "\\" in plain text gives one backslash.
                        if (state == Normal)
                        {
                            previousState = state;
                            state = Escape;
                        }
                        else if (state == ParamSQuote || state == ParamQuote)
                        {
                            previousState = state;
                            state = QuoteEscape;
                        }
                        else if (state == Escape)
                        {
                            state = previousState;
                            buffer += '\\';
                        }
                        else
                            goto default;
                        break; }
                    
                    
                    // In plain text, "\n", "\t" and "\r" become newline, tab and carriage return.
                    case 'n':  {
                        if (state == Escape)
                        {
                            buffer += '\n';
                            state = previousState;
                        }
                        else
                            goto default;
                        break; }
                    
                    
                    case 't':  {
                        if (state == Escape)
                        {
                            buffer += "\u0009";
                            state = previousState;
                        }
                        else
                            goto default;
                        break; }
                    
                    
                    case 'r':  {
                        if (state == Escape)
                        {
                            buffer += '\r';
                            state = previousState;
                        }
                        else
                            goto default;
                        break; }
                    
                    
                    case '|':  {
                        // At depth 0, the first '|' ends the attribute name and starts the
                        // evaluator chain, while a '|' inside a nested bracket is kept as text.
                        // Each later '|' stores the preceding evaluator name and skips empty ones,
                        // so "[a.b|trim|upper]" gets two evaluators.
                        if (state == ItemEnd || state == ItemStart)
                        {
                            if (depth == 0)
                            {
                                if (buffer.Equals(""))
                                    throw new ScriptException("rsb:format", "Invalid formatter, attribute name must be specified.", node);
                                System.String tmp = buffer.Trim();
                                segment.Formatter = new FormatTemplate(tmp, node, false);
                                buffer = "";
                                state = Evaluator;
                                
                            }
                            else
                                goto default;
                        }
                        else if (state == Evaluator)
                        {
                            System.String tmp = buffer.Trim();
                            if (tmp.Length > 0)
                                segment.modifiers.AddItem(new FormatterEvaluator(tmp, parameters, text, node));
                            parameters = new ObjectList();
                            buffer = "";
                            state = Evaluator;
                        }
                        else
                            goto default;
                        break; }
                    
                    
                    case 's':  {
                        goto default; }
                    
                    
                    default:  {
                        // Any other escaped character keeps its backslash, so "\x" stays as those
                        // two characters.
                        if (state == Escape || state == QuoteEscape)
                        {
                            buffer += "\\" + ch;
                            state = previousState;
                        }
                        else
                            buffer += ch;
                        break; }
                    
                    }
            }
        }
    }
}
