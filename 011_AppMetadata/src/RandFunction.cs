/*
 * Returns a double from Random.NextDouble, at least 0 and below 1, using a generator kept by the
 * instance and reused on every call; it takes no arguments.
 */
using System;

namespace App.Metadata
{
    internal sealed class RandFunction : ArgFunction
    {

        private Random random = new Random();

        public override object Evaluate(object[] args, ScanOptions options) => this.random.NextDouble();

        public override int GetMinArgs() => 0;

        public override int GetMaxArgs() => 0;

        public override string GetName() => "RAND";

        public override bool IsArrayFormula() => true;
    }
}
