/*
 * Evaluates PI, a function with no arguments whose Evaluate ignores its arguments and flags and
 * returns Math.PI as a boxed double.
 */
using System;

namespace FormulaEngine
{
    internal sealed class PiFunction : SpreadsheetFunction
    {
        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            object result = Math.PI;
            return result;
        }

        /// <summary>
        /// A MinArgs and MaxArgs of 0 mark the function as taking no arguments.
        /// </summary>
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
            string name = "PI";
            return name;
        }
    }
}
