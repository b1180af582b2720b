/*
 * Implements CONCATENATE: joins the text of every argument in order and expands grid arguments
 * into their flattened values. It stops at the first error value it meets and returns that error
 * instead of the partial text.
 */
namespace App.Metadata
{
    internal sealed class ConcatenateFunction : ArgFunction
    {
        public override object Evaluate(object[] args, ScanOptions options)
        {
            TextBuilder builder = new TextBuilder();
            for (int i = 0; i < args.Length; i++)
            {
                // A grid contributes all the values returned by Flatten, each converted to text in
                // the order Flatten gives them.
                if (args[i] is ValueGrid)
                {
                    object[] values = ((ValueGrid)args[i]).Flatten(true);
                    for (int j = 0; j < values.Length; j++)
                    {
                        object value = values[j];
                        if (value is ErrorValue)
                        {
                            // Returning here discards the text built so far, so the error wins
                            // even when later arguments are valid.
                            return value;
                        }
                        builder.Append(StringUtil.ToText(value));
                    }
                }
                else
                {
                    if (args[i] is ErrorValue)
                    {
                        return args[i];
                    }
                    builder.Append(StringUtil.ToText(args[i]));
                }
            }
            object result = builder.GetText();
            return result;
        }
        public override int GetMinArgs()
        {
            int count = 255;
            return count;
        }
        public override int GetMaxArgs()
        {
            int count = 1;
            return count;
        }
        public override string GetName()
        {
            string name = "CONCATENATE";
            return name;
        }
    }
}
