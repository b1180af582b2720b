/*
 * Computes a logical OR over any number of arguments, flattening each grid argument so that every
 * one of its values counts. The first ErrorValue met is returned as is, and a value that won't
 * convert to a boolean gives ErrorValue.Value. With no arguments the result is false.
 */
namespace App.Metadata
{
    internal sealed class OrFunction : ArgFunction
    {
        public override object Evaluate(object[] args, ScanOptions options)
        {
            bool[] flag = new bool[1];
            bool result = false;
            // As in AND, the loop never stops early on true, so a later error still replaces a
            // true result.
            for (int i = 0; i < args.Length; i++)
            {
                ValueGrid grid = args[i] as ValueGrid;
                if (grid != null)
                {
                    object[] values = grid.Flatten(true);
                    for (int j = 0; j < values.Length; j++)
                    {
                        object value = values[j];
                        if (value is ErrorValue)
                        {
                            return value;
                        }
                        if (!StringUtil.TryToBool(value, flag, options.GetSkipHeader()))
                        {
                            return ErrorValue.Value;
                        }
                        result |= flag[0];
                    }
                }
                else
                {
                    if (args[i] is ErrorValue)
                    {
                        return args[i];
                    }
                    if (!StringUtil.TryToBool(args[i], flag, options.GetSkipHeader()))
                    {
                        return ErrorValue.Value;
                    }
                    result |= flag[0];
                }
            }
            return result;
        }
        public override int GetMinArgs()
        {
            int result = 255;
            return result;
        }
        public override int GetMaxArgs()
        {
            int result = 1;
            return result;
        }
        public override string GetName()
        {
            string result = "OR";
            return result;
        }
    }
}
