/*
 * Returns a random whole number between two int bounds, both included, drawn from a Random kept by
 * the instance.
 */
using System;
using System.Windows.Forms;

namespace App.Metadata
{
    internal sealed class RandBetweenFunction : ArgFunction
    {

        /// <summary>
        /// One generator per instance, reused on every call, so repeated evaluations draw
        /// successive values instead of reseeding.
        /// </summary>
        private Random random = new Random();

        public override object Evaluate(object[] args, ScanOptions options)
        {
            int[] low = new int[1];
            int[] high = new int[1];
            if (!StringUtil.v(args[0], low, options.GetSkipHeader()))
            {
                return ErrorValue.k;
            }
            else if (!StringUtil.v(args[1], high, options.GetSkipHeader()))
            {
                return ErrorValue.k;
            }
            else if (high[0] < low[0])
            {
                return ErrorValue.o;
            }
            else
            {
                // NextDouble is below 1, so the scaled value truncates to 0 through span - 1, and
                // the span is formed in long so high - low + 1 cannot overflow int; e.g. bounds 1
                // and 6 with 0.99 give 1 + 5 = 6.
                return (int)(low[0] + (long)(this.random.NextDouble() * ((long)high[0] - low[0] + 1)));
            }
        }

        public override int GetMinArgs() => 2;

        public override int GetMaxArgs() => 2;

        public override string GetName() => "RANDBETWEEN";

        public override bool IsArrayFormula() => true;
    }
}
