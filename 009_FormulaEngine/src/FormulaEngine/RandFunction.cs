/*
 * Evaluates RAND, a volatile function with no arguments, returning the next value of
 * Random.NextDouble, which lies in [0, 1).
 */
using System;

namespace FormulaEngine
{
    internal sealed class RandFunction : SpreadsheetFunction
    {
        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            object result = this.random.NextDouble();
            return result;
        }

        public override int MaxArgs()
        {
            int count = 0;
            return count;
        }

        public override int MinArgs()
        {
            int count = 0;
            return count;
        }

        public override string FunctionName()
        {
            string name = "RAND";
            return name;
        }

        public override bool IsVolatile()
        {
            bool isVolatile = true;
            return isVolatile;
        }

        /// <summary>
        /// The generator belongs to the instance, so each RandFunction object draws from its own
        /// sequence.
        /// </summary>
        private Random random = new Random();
    }
}
