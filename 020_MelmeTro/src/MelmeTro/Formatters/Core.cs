/*
 * Holds the shared string constants that formatters splice into their Info output: namespace
 * fragments that put each formatter in a group with a prefix, plus the literal results true, false
 * and the empty string. The values are compile-time constants, so changing one requires rebuilding
 * every assembly that references it.
 */
using System;
namespace MelmeTro.Formatters
{
    public class Core
    {
        public const string FPATHNS = "<ns prefix='Path'           name='http://www.feedlib.example/formatters/path' />";
        public const string FDATENS = "<ns prefix='Date'           name=http://www.feedlib.example/formatters/date />";
        public const string FHTMLNS = "<ns prefix=HTML             name=http://www.feedlib.example/formatters/html />";
        public const string FMISCNS = "<ns prefix=Miscellaneous    name=http://www.feedlib.example/formatters/misc />";
        public const string FMATHNS = "<ns prefix=Math             name=http://www.feedlib.example/formatters/math />";
        public const string FSTRINGNS = "<ns prefix=String         name=http://www.feedlib.example/formatters/string />";
        /// <summary>
        /// FFORMATNS carries the same prefix and name as FSTRINGNS, so both place a formatter in
        /// the String group.
        /// </summary>
        public const string FFORMATNS = "<ns prefix=String         name=http://www.feedlib.example/formatters/string />";
        public const string FGRAPHICSNS = "<ns prefix='Graphic'    name='http://www.feedlib.example/formatters/graphics' />";
        public const string FJSON = "<ns prefix='JSON'             name='http://www.feedlib.example/formatters/json' />";
        public const string CHARTNS = "<ns prefix='Chart'          name='http://www.feedlib.example/ns?GChartFormatter/v1'/>";
        public const string FEEDFORMATTERS = "<ns prefix='Feed' name='http://www.feedlib.example/ns?FeedFormatter/v1'/>";
        /// <summary>
        /// contains returns TRUE and FALSE verbatim, so its output is the lowercase text true or
        /// false.
        /// </summary>
        public const string TRUE = "true";
        public const string FALSE = "false";
        public const string EMPTY = "";

        /// <summary>The query state a DNS client keeps between a query and its reply.</summary>
        internal sealed class CoreState { internal int Index; internal string Text; internal bool IsEnabled; internal bool IsCached; }
    }
}
