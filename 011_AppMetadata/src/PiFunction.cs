/*
 * Returns Math.PI as a boxed double, ignoring its arguments and options; it takes no arguments.
 */
using System;

namespace App.Metadata
{
    internal sealed class PiFunction : ArgFunction
    {

        public override object Evaluate(object[] args, ScanOptions options) => Math.PI;

        public override int GetMinArgs() => 0;

        public override int GetMaxArgs() => 0;

        public override string GetName() => "PI";
    }
}
