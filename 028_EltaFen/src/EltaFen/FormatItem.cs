/*
 * Renders one bracketed item of a parsed template. The first entry in Evaluators produces the base
 * text, either from a feed item in the BusContext or from a static function call. Each later entry
 * receives the previous result as a string and transforms it.
 */
using System;
using EltaFen;

namespace EltaFen
{
    internal sealed class FormatItem
    {
        internal Formatter Formatter;
        internal int Kind = 0;
        internal Formatter Argument;
        internal ObjectList Evaluators = new ObjectList();
        internal const int KindItem = 0;
        internal const int KindFunction = 1;

        /// <summary>
        /// With no evaluators the loop never runs and the result is the empty string.
        /// </summary>
        public String Render(BusContext tt, ConfigNode an)
        {
            String sb = "";

            for (int i = 0; i < Evaluators.Count; i++)
            {
                FormatEvaluator e = (FormatEvaluator)Evaluators[i];
                if (i == 0)
                {
                    if (Kind == FormatItem.KindItem)
                    {
                        Object o = null;
                        int mode = 2;
                        Boolean isloop = false;
                        // Without an item name the value is popped from the context in loop mode.
                        // A formatter text starting with '@' instead selects mode 4 with the
                        // "_feeds" item and passes the text without the '@'.
                        if (Argument == null)
                        {
                            isloop = true;
                            o = tt.PopItem();
                            if ((Formatter != null) && (Formatter.EvaluateRuntime(tt).Length > 0) &&
                              (Formatter.EvaluateRuntime(tt)[0] == '@'))
                            {
                                mode = 4;
                                o = tt.GetOrAddItem("_feeds");
                            }
                        }
                        else
                        {
                            // Item names starting with an underscore also render in loop mode.
                            if (Argument.EvaluateRuntime(tt).StartsWith("_", StringComparison.Ordinal))
                                isloop = true;

                            o = tt.TryFindItem(Argument.EvaluateRuntime(tt));
                            if (o == null)
                                throw new LocatedRsbException("rsb:format", "Item " + (Argument.EvaluateRuntime(tt)) +
                                  " specified in the formatter, does not exist.", an);
                        }
                        // In mode 2 a found value that is not FeedData reaches Format2 as null.
                        if (mode == 4)
                            sb = e.Format2(tt, (FeedData)o, isloop,
                              Formatter.EvaluateRuntime(tt).Substring(1),
                              mode);
                        else
                            sb = e.Format2(tt, o as FeedData, isloop,
                              Formatter.EvaluateRuntime(tt),
                              mode);
                        continue;
                    }
                    else
                    if (Kind == FormatItem.KindFunction)
                    {
                        Object o = null;
                        if (Argument != null)
                            o = Argument.EvaluateRuntime(tt);
                        // Formatter supplies the function's name text, and the optional evaluated
                        // Argument supplies its input.
                        sb = e.CallStaticFunction(tt, o as String, Formatter.EvaluateRuntime(tt));
                        continue;
                    }
                }
                else
                {
                    // A null result is treated as empty before the next evaluator runs.
                    if (sb == null)
                        sb = "";
                    sb = e.FormatValue(tt, (String)(sb));
                }
            }
            return (string)(sb);
        }
    }
}
