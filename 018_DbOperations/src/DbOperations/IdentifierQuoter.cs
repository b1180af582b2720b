/*
 * Wraps SQL identifiers in a pair of delimiter characters, brackets by default, depending on three
 * settings. QuoteIdentifier and DelimitIdentifier both first call IsValidIdentifier, which rejects
 * empty names and decides whether a name needs wrapping. WrapWithDelimiters, or the same call
 * inline, produces the wrapped text. The static helpers each run one library call (trim,
 * lower-case, format, parse, file create, connection string assignment) only when their key and
 * check arguments match, and otherwise return a default.
 */
using System;
using System.Xml.Schema;
using System.Globalization;
using System.Data.Common;
using System.IO;
using System.Data.SqlClient;

namespace DbOperations
{
	public class IdentifierQuoter
    {
        /// <summary>
        /// When true, QuoteIdentifier wraps every non-empty name whatever IsValidIdentifier
        /// returns; DelimitIdentifier ignores it.
        /// </summary>
        protected internal bool EscapeEnabled;

        /// <summary>
        /// When true, IsValidIdentifier returns true for any non-empty name without scanning for
        /// separators.
        /// </summary>
        protected internal bool CheckReserved;

        /// <summary>
        /// Index 0 is the opening and index 1 the closing delimiter, so the array needs at least
        /// two elements.
        /// </summary>
        protected internal char[] Delimiters;

        /// <summary>
        /// Each character of this string counts as a separator; a name containing any of them needs
        /// wrapping.
        /// </summary>
        protected internal string Separator;

        public void SetCheckReserved(bool value)
        {
            this.CheckReserved = value;
            return;
        }

        /// <summary>
        /// IsValidIdentifier runs first in the condition, so a null or empty name throws even when
        /// EscapeEnabled is true. With the defaults every other name is wrapped.
        /// </summary>
        public virtual string QuoteIdentifier(string name)
        {
            object obj = name;
            if (this.IsValidIdentifier(obj as string) || this.EscapeEnabled)
            {
                obj = this.WrapWithDelimiters((string)obj, this.Delimiters);
            }
            return obj as string;
        }

        /// <summary>
        /// Unlike QuoteIdentifier, a name is wrapped only when IsValidIdentifier says so; with the
        /// defaults, "a b" is wrapped and "ab" comes back unchanged.
        /// </summary>
        public virtual string DelimitIdentifier(string name)
        {
            object obj = name;
            if (this.IsValidIdentifier(obj as string))
            {
				obj = Community.CsharpSqlite.SQLiteClient.SqliteSyntaxException.e<object, object, object>(this.Delimiters[0], (string)obj, this.Delimiters[1], '\u030E', 844);
            }
            return obj as string;
        }

        protected internal virtual bool IsValidIdentifier(string name)
        {
            // Throws rather than returning false, so callers never get an empty name back.
            if (name == null || CreateTableStatement.GetTextLength(name, 552, '\u0209') == 0)
            {
                throw new DateFormatException("identifier: Identifier name not specified in query.");
            }
            if (this.CheckReserved)
            {
                return true;
            }
            // With the default Separator " " this scan checks only for a space.
            char[] obj = UpdateStatement.ToCharArrayOf(this.Separator, 764, '\u02D6');
            for (int i = 0; i < obj.Length; i++)
            {
                char c = obj[i];
                if (ExecStatement.FindIndexOf(name, c, '\u0277', '\u0243') != -1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The result is cast with as, so a non-string result comes back as null.
        /// </summary>
        protected virtual string WrapWithDelimiters(string name, char[] delimiters)
        {
            object obj2 = Community.CsharpSqlite.SQLiteClient.SqliteSyntaxException.e<object, object, object>(delimiters[0], name, delimiters[1], '\u03FB', 953);
            return obj2 as string;
        }

        /// <summary>
        /// Returns the same string reference unchanged.
        /// </summary>
        public virtual string AsComparable(string value)
        {
            IComparable obj = value;
            return obj as string;
        }

        public IdentifierQuoter()
        {
            this.EscapeEnabled = true;
            this.CheckReserved = false;
            this.Delimiters = new char[2];
            char[] array = this.Delimiters;
            int i = 0;
            char c = '[';
            array[i] = c;
            char[] array2 = this.Delimiters;
            int j = 1;
            char c2 = ']';
            array2[j] = c2;
            this.Separator = " ";
            return;
        }

        /// <summary>
        /// Each helper below acts only when the XOR of its two numbers, minus a fixed constant, is
        /// zero; here key 0 with check 55 assigns the connection string.
        /// </summary>
        internal static void SetConnectionString<T0, T1>(T0 connection, T1 connectionString, int key, short check) where T0 : DbConnection where T1 : class
        {
            if (((check ^ key) - 55) == 0)
            {
                connection.ConnectionString = connectionString as string;
            }
        }

        /// <summary>
        /// Returns null, not the untrimmed value, when the numbers do not match.
        /// </summary>
        internal static string TrimValue<T0>(T0 value, int key, char check) where T0 : class
        {
            if (((check ^ key) - 20) == 0)
            {
                return (value as string).Trim();
            }
            return null;
        }

        internal static string ToLowerCulture<T0, T1>(T0 value, T1 culture, int key, char check) where T0 : class where T1 : CultureInfo
        {
            if (((check ^ key) - 20) == 0)
            {
                return (value as string).ToLower(culture);
            }
            return null;
        }

        internal static string FormatString<T0, T1, T2, T3>(T1 format, T2 arg0, T0 arg1, T3 arg2, char key, short check) where T1 : class
        {
            if (((key ^ check) - 77) == 0)
            {
                return string.Format(format as string, arg0, arg1, arg2);
            }
            return null;
        }

        /// <summary>
        /// On a mismatch result is left as passed in and false is returned.
        /// </summary>
        internal static bool TryParseLong<T0>(T0 text, ref long result, int key, char check) where T0 : class
        {
            if (((check ^ key) - 40) == 0)
            {
                return long.TryParse(text as string, out result);
            }
            return false;
        }

        internal static FileStream CreateFile<T0>(T0 path, int key, short check) where T0 : class
        {
            if (((key ^ check) - 125) == 0)
            {
                return System.IO.File.Create(path as string);
            }
            return null;
        }

        internal static double ToDoubleValue(long value, short key, int check)
        {
            if (((key ^ check) - 52) == 0)
            {
                return System.Convert.ToDouble(value);
            }
            // A mismatch yields this fixed constant rather than zero.
            return 0.22938646400583548;
        }
    }

}
