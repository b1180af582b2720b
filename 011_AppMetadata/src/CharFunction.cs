/*
 * Implements CHAR: turns an integer code from 0 to 255 into a one-character string. An incoming
 * error value passes through unchanged, and non-integer input or a code out of range gives
 * ErrorValue.Value.
 */
namespace App.Metadata
{
    internal sealed class CharFunction : ArgFunction
    {
        public override object Evaluate(object[] args, ScanOptions options)
        {
            object result;
            if (args[0] is ErrorValue)
            {
                result = args[0];
            }
            else
            {
                // One-element array used as the output slot that TryGetInt fills.
                int[] number = new int[1];
                if (!StringUtil.TryGetInt(args[0], number, options.GetSkipHeader()))
                {
                    result = ErrorValue.Value;
                }
                else
                {
                    int code = number[0];
                    // Example: 65 passes and becomes the string "A"; 256 or -1 fall to
                    // ErrorValue.Value.
                    if (code >= 0 && code < 256)
                    {
                        char[] chars = new char[1];
                        chars[0] = (char)code;
                        result = new string(chars);
                    }
                    else
                    {
                        result = ErrorValue.Value;
                    }
                }
            }
            return result;
        }
        public override int GetMinArgs()
        {
            int count = 1;
            return count;
        }
        public override int GetMaxArgs()
        {
            int count = 1;
            return count;
        }
        public override string GetName()
        {
            string name = "CHAR";
            return name;
        }
    }
}
