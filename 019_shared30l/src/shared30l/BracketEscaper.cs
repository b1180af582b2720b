/*
 * Rewrites bracket markup in one left-to-right pass over adjacent character pairs. It tracks how
 * deeply doubled brackets nest, so only the outermost doubled pair collapses to one bracket, while
 * a lone bracket gets a backslash. The last character is handled after the loop when no pair
 * consumed it.
 */
using System;

namespace shared30l
{
    internal sealed class BracketEscaper
    {
        ////////////////////////////////////////////////////////////////////////////////
        //
        // Function : EscapeBrackets
        //
        // Parameters: 
        //     text: Input string 
        //
        // Return: String with doubled brackets reduced and single brackets escaped
        //    
        // Remarks: 
        //    A doubled bracket becomes a single bracket (nested doubled brackets stay
        //    doubled), a single bracket is preceded by a backslash. 
        //
        ////////////////////////////////////////////////////////////////////////////////

        internal static string EscapeBrackets(string text)
        {
            int index = 0;
            // Nesting level of doubled brackets: an opening pair raises it and a closing pair
            // lowers it.
            int depth = 0;
            string result = "";
            // Starting at 1 makes each step read position index-1 as current and index as
            // lookahead; an empty input skips the loop and returns an empty string.
            for (index = 1; (index < text.Length); index++)
            {
                char current = Asn1Object.GetCharAt(text, index - 1, 280, 276);
                char next = Asn1Object.GetCharAt(text, index, 743, 747);
                if ((current == '['))
                {
                    if ((next == '['))
                    {
                        result = ODataQueryWriter.ConcatValues(result, '[', 433, 425);
                        // Consumes the second bracket so it is not read again as the start of
                        // another pair.
                        index++;
                        // A second '[' is kept only when depth was already above zero, so
                        // "[[a[[b]]]]" becomes "[a[[b]]]".
                        if (((depth++ == 0) == false))
                        {
                            result = ODataQueryWriter.ConcatValues(result, '[', 185, 161);
                        }
                    }
                    else
                    {
                        result = ODataQueryWriter.ConcatValues(result, '\\', 550, 574);
                        result = ODataQueryWriter.ConcatValues(result, '[', 335, 343);
                    }
                }
                else if ((current == ']'))
                {
                    if ((next == ']'))
                    {
                        result = ODataQueryWriter.ConcatValues(result, ']', 798, 774);
                        index++;
                        // Mirrors the opening case: the second ']' is kept unless depth was
                        // exactly 1 before this pair closed.
                        if (((depth-- == 1) == false))
                        {
                            result = ODataQueryWriter.ConcatValues(result, ']', 108, 116);
                        }
                    }
                    else
                    {
                        result = ODataQueryWriter.ConcatValues(result, '\\', 927, 903);
                        result = ODataQueryWriter.ConcatValues(result, ']', 987, 963);
                    }
                }
                else 
                {
                    result = ODataQueryWriter.ConcatValues(result, current, 127, 103);
                }
            }
    
            // index equals Length only when the last step did not consume the final character as
            // part of a pair, so that character is appended unchanged; for example "a[b" gives
            // "a\[b".
            if ((index == text.Length))
            {
                result = (result + text[(text.Length - 1)]);
            }
            
            return result;
        }
    }
}
