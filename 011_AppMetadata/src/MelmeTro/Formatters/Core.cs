/*
 * Holds shared public static strings: namespace fragments that formatter Info methods splice into
 * their descriptive markup, plus the text values true, false and empty. The fields are not
 * readonly, so an assignment anywhere changes what every later reader sees.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Timers;
using System.Security.Permissions;
using Microsoft.Win32;
using System.Security.Cryptography;

namespace MelmeTro.Formatters
{
    public class Core
    {
        public Core() { }
        /// <summary>
        /// Each fragment declares a prefix and a name; DefaultFormatter.Info appends FSTRINGNS
        /// right after its opening info tag.
        /// </summary>
        public static string FPATHNS = "<ns prefix='Path'           name=http://www.melmetro.com/formatters/path />";
        public static string FDATENS = "<ns prefix='Date'           name=http://www.melmetro.com/formatters/date />";
        public static string HtmlNamespace = "<ns prefix=HTML             name=http://www.melmetro.com/formatters/html />";
        public static string FMISCNS = "<ns prefix=Miscellaneous    name=http://www.melmetro.com/formatters/misc />";
        public static string FMATHNS = "<ns prefix=Math             name=http://www.melmetro.com/formatters/math />";
        public static string FSTRINGNS = "<ns prefix=String         name=http://www.melmetro.com/formatters/string />";
        /// <summary>
        /// Same text as FSTRINGNS, so both produce an identical String prefix fragment.
        /// </summary>
        public static string FFORMATNS = "<ns prefix=String         name=http://www.melmetro.com/formatters/string />";
        public static string FGRAPHICSNS = "<ns prefix='Graphic'    name='http://www.melmetro.com/formatters/graphics' />";
        public static string FJSON = "<ns prefix='JSON'             name='http://www.melmetro.com/formatters/json' />";
        public static string CHARTNS = "<ns prefix='Chart'          name='http://www.melmetro.com/ns?GChartFormatter/v1'/>";
        public static string FEEDFORMATTERS = "<ns prefix='Feed' name='http://www.melmetro.com/ns?FeedFormatter/v1'/>";

        /// <summary>
        /// EMPTY is what DefaultFormatter.Format returns for an absent attribute when no parameters
        /// are passed.
        /// </summary>
        public static string TRUE = "true";
        public static string FALSE = "false";
        public static string EMPTY = "";

    }
}
