/*
 * Accumulates text in a private StringBuilder and exposes append, insert, remove and length
 * operations that hand the builder to helper methods in other classes. Each mutating method
 * returns the same instance, so calls can be chained. Byte input is converted to characters before
 * it is appended, and ToBytes converts the whole content back into bytes. The static members that
 * follow are generic wrappers over framework string, culture, file locking, hashtable, encoding
 * and provider-factory calls.
 */
using System;
using System.Text;
using Community.CsharpSqlite.SQLiteClient;
using DbOperations;
using MelmeTro.DbOps;

namespace DbOperations
{
    [System.Reflection.DefaultMember("Item")]
    public class TextBuffer
    {
        private StringBuilder text;

        [System.Runtime.CompilerServices.SpecialName]
        public int Length() => CreateTableStatement.q(text, 20, 59);

        [System.Runtime.CompilerServices.SpecialName]
        public void SetLength(int a1) => InsertStatement.C(text, a1, 775, 802);

        /// <summary>
        /// Chains to the parameterless constructor first, so the builder exists before the initial
        /// string is appended.
        /// </summary>
        internal TextBuffer(string s) : this() => Append(s);

        internal TextBuffer() => text = new StringBuilder();

        /// <summary>
        /// Delegates to SetLength, so both change the length of the same builder.
        /// </summary>
        internal void ResetLength(int a1) => SetLength(a1);

        public virtual TextBuffer Append(byte value)
        {
            SqliteCommand.l(text, value, '˭', 640);
            return this;
        }

        /// <summary>
        /// The argument is first turned into a value by the helper, and the Append overload
        /// matching that value's type does the appending.
        /// </summary>
        public virtual TextBuffer Append(object value) => Append(SqliteSyntaxException.P(value, 636, 'Ȥ')) as TextBuffer;

        public virtual TextBuffer Append(TextBuffer sb) => Append(SqliteSyntaxException.P(sb, 822, 'ͮ'));

        public virtual TextBuffer Append(byte[] value) => Append(value, 0, value.Length) as TextBuffer;

        /// <summary>
        /// The count bytes starting at startIndex are converted to characters through the helpers
        /// before they reach the builder.
        /// </summary>
        public virtual TextBuffer Append(byte[] value, int startIndex, int count)
        {
            RowEnumerator.d(text, MelmeTro.DbOps.Const.ReadChars(NameMatcher.C(), value, startIndex, count, 355, 'ś'), 10, 52);
            return this as TextBuffer;
        }

        public virtual TextBuffer Append(string value)
        {
            ExpressionList.q(text, value, '|', 'Y');
            return this;
        }

        public virtual TextBuffer Append(char value)
        {
            QueryParameter.Q(text, value, 939, 'Ϙ');
            return this as TextBuffer;
        }

        public virtual TextBuffer Insert(int index, string value)
        {
            CreateTableStatement.I(text, index, value, 389, 'Ǎ');
            return this as TextBuffer;
        }

        public virtual TextBuffer Remove(int startIndex, int length)
        {
            // The helper receives length minus startIndex as its count, so Remove(2, 5) passes the
            // values 2 and 3.
            NoMoreElementsException.P(text, startIndex, length - startIndex, 17, 62);
            return this as TextBuffer;
        }

        public virtual TextBuffer Append(char[] value, int startIndex, int charCount)
        {
            RecordCursor.d(text, value, startIndex, charCount, 315, 300);
            return this;
        }

        /// <summary>
        /// Converts this buffer through the same helper used by Append(object), then through
        /// NameMatcher.H; the result is cast with as, so anything other than a byte array becomes
        /// null.
        /// </summary>
        public virtual byte[] ToBytes() => NameMatcher.H(SqliteSyntaxException.P(this, 887, '̯')) as byte[];

        public override string ToString() => SqliteSyntaxException.P(text, 424, 'ǰ') as string;

        internal static string[] Split2<T0>(T0 text, char[] separators, int key1, int key2) where T0 : class
        {
            // string.Split with a null or empty separator array splits on white space.
            return ((string)(object)text).Split(separators);
        }

        internal static System.Globalization.CultureInfo GetCulture(int key1, int key2)
        {
            return System.Globalization.CultureInfo.InvariantCulture;
        }

        internal static bool Matches<T0, T1>(T0 text, T1 value, short key1, int key2) where T0 : class where T1 : class
        {
            // The mode is (key2 ^ key1) - 63: with key1 0, key2 63 gives 0 and tests equality,
            // key2 64 gives 1 and tests containment, and any other result returns true without
            // comparing.
            switch ((key2 ^ key1) - 63)
            {
                case 0:
                    return (string)(object)text == (string)(object)value;

                case 1:
                    return ((string)(object)text).Contains((string)(object)value);

                default:
                    return true;
            }
        }

        internal static bool HasPrefix<T0, T1>(T1 text, T0 prefix, int key1, char key2) where T0 : class where T1 : class
        {
            // string.StartsWith(string) compares using the current culture.
            return ((string)(object)text).StartsWith((string)(object)prefix);
        }

        internal static void LockFile<T0>(T0 stream, long position, long length, int key1, short key2) where T0 : System.IO.FileStream
        {
            // FileStream.Lock keeps other processes from the given byte range until that range is
            // unlocked.
            stream.Lock(position, length);
        }

        internal static int CompareText<T0, T1>(T1 first, T0 second, bool ignoreCase, int key1, short key2) where T0 : class where T1 : class
        {
            // This string.Compare overload uses the current culture; ignoreCase only decides
            // whether case differences count.
            return string.Compare((string)(object)first, (string)(object)second, ignoreCase);
        }

        internal static object LookupValue<T0, T1>(T1 table, T0 key, int key1, short key2) where T1 : System.Collections.Hashtable
        {
            // A Hashtable indexer returns null for a missing key rather than throwing.
            return ((System.Collections.Hashtable)table)[(object)key];
        }

        internal static string GetErrorMessage<T0>(T0 error, char key1, int key2) where T0 : System.Exception
        {
            return error.Message;
        }

        internal static byte[] EncodeText<T0, T1>(T1 encoding, T0 text, short key1, short key2) where T0 : class where T1 : System.Text.Encoding
        {
            // Encoding.GetBytes throws ArgumentNullException when the string is null.
            return encoding.GetBytes((string)(object)text);
        }

        internal static System.Data.Common.DbConnection CreateConnection<T0>(T0 factory, short key1, char key2) where T0 : System.Data.Common.DbProviderFactory
        {
            return factory.CreateConnection() as System.Data.Common.DbConnection;
        }
    }
}
