/*
 * Implements REPT: repeats the argument's text a given number of times. A non-integer or negative
 * count gives ErrorValue.Value, as does a result longer than 32767 characters.
 */
namespace App.Metadata
{
    internal sealed class RepeatFunction : ArgFunction
    {
        public override object Evaluate(object[] args, ScanOptions options)
        {
            string text = StringUtil.ToText(args[0]);
            int[] number = new int[1];
            object result;
            if (!StringUtil.TryGetInt(args[1], number, options.GetSkipHeader()))
            {
                result = ErrorValue.Value;
            }
            else
            {
                int times = number[0];
                if (times < 0)
                {
                    result = ErrorValue.Value;
                }
                else if ((long)times * text.Length > 32767)
                {
                    result = ErrorValue.Value;
                }
                else
                {
                    TextBuilder builder = new TextBuilder();
                    for (int i = 0; i < times; i++)
                    {
                        builder.Append(text);
                    }
                    result = builder.GetText();
                }
            }
            return result;
        }
        public override int GetMinArgs()
        {
            int count = 2;
            return count;
        }
        public override int GetMaxArgs()
        {
            int count = 2;
            return count;
        }
        public override string GetName()
        {
            string name = "REPT";
            return name;
        }
    }
}
