/*
 * Produces the text of one bracketed formatter segment: it chooses the item, reads the attribute
 * through the first evaluator, then passes the result through each remaining evaluator in order.
 */
using System;

namespace App.Metadata
{
    internal sealed class FormatSegment
    {
        // Attribute name.
        internal FormatTemplate Formatter;
        // Item name.
        // If the value is null, then it means that
        // we're formatting the item itself.
        internal FormatTemplate ItemName;
        internal ObjectList modifiers = new ObjectList();

        /// <summary> Calculates the value of an item/attribute calculating evaluator filters.
        /// </summary>
        /// <param name="context">
        /// </param>
        /// <param name="node">
        /// </param>
        /// <returns> the final string.
        /// </returns>
        public string Format(RequestContext context, XmlNode node)
        {
            System.String val = "";
            RsbItem item = null;
            // concatMode starts at 2 and becomes 4 only for '@'-prefixed attribute names read from
            // the feeds item; FormatNode receives whichever applies.
            int concatMode = 2;
            bool dynamicValue = false;

            // Without an item name, the current input item is used. An attribute written as
            // "@title" instead reads "title" from the feeds item, since the '@' is stripped before
            // the first evaluator.
            if (this.ItemName == null)
            {
                dynamicValue = true;
                item = context.PeekInput();
                if (this.Formatter != null && this.Formatter.Render(context).Length > 0 && this.Formatter.Render(context)[0] == '@')
                {
                    concatMode = 4;
                    item = context.GetOrAddItem(RequestContext.FeedsKey);
                }
            }
            else
            {
                // An item name starting with "_" marks the value as dynamic, as does any segment
                // that has no item name.
                if (this.ItemName.Render(context).StartsWith("_"))
                    dynamicValue = true;

                item = context.TryFindItem(this.ItemName.Render(context));
                if (item == null)
                    throw new ScriptException("rsb:format", "Item " + this.ItemName.Render(context) + @" specified in the formatter, does not exist.", node);
            }

            // The first evaluator fetches the value from the item, and each later one rewrites the
            // previous result, with null replaced by "". An empty modifier list returns "".
            for (int evaluator = 0; evaluator < modifiers.GetCount(); evaluator++)
            {
                FormatterEvaluator val_eval = (FormatterEvaluator)modifiers.GetAt(evaluator);

                if (evaluator == 0)
                {
                    if (concatMode == 4)
                        val = val_eval.FormatNode(context, item, dynamicValue, this.Formatter.Render(context).Substring(1), concatMode);
                    else
                        val = val_eval.FormatNode(context, item, dynamicValue, this.Formatter.Render(context), concatMode);
                }
                else
                {
                    
                    if (val == null)
                        val = "";
                    
                    val = val_eval.FormatValueOf(context, val);
                }
            }
            return val;
        }
    }
}
