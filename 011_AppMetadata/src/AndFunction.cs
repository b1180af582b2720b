/*
 * Computes a logical AND over any number of arguments, flattening each grid argument so that every
 * one of its values takes part. Each value must convert to a boolean: the first ErrorValue met is
 * returned as is, and a value that won't convert gives ErrorValue.Value. With no arguments the
 * result stays true.
 */
namespace App.Metadata
{
    internal sealed class AndFunction : ArgFunction
    {
        public override object Evaluate(object[] args, ScanOptions options)
        {
            bool[] flag = new bool[1];
            bool result = true;
            // The loop does not stop at the first false, so an error in a later argument still
            // replaces a false result.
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
                        result &= flag[0];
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
                    result &= flag[0];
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
            string result = "AND";
            return result;
        }
    }
}
