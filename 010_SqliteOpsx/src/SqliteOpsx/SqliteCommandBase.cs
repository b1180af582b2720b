/*
 * Reads query results row by row and carries the parameters and identifiers those queries use.
 * SqliteCommandBase defines the reader contract and keeps the command text, the closed flag and
 * paired lists of parameter names and values. ReaderSequence chains several readers: every row and
 * column call goes to the child at its current index, and AdvanceChild moves that index forward.
 * DataReaderWrapper adapts an IDataReader to the contract, and QueryParameter converts one bound
 * value into a string, int, double or byte array. IdentifierQuoter decides whether a name gets
 * wrapped in its quote characters, and the static helpers forward to framework calls without using
 * their two trailing integer arguments.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using MelmeTro;

namespace SqliteOpsx
{
    /// <summary>
    /// Subclasses supply the row cursor and column access. The base stores the command text, a
    /// closed flag and the parameter lists, which its non-virtual accessors read directly.
    /// </summary>
    public abstract class SqliteCommandBase
    {
        public abstract bool Read();
        public abstract int GetFieldCount();
        public abstract string GetColumnName(int fieldIndex);
        public abstract object GetColumnValue(int fieldIndex);
        public abstract string GetColumnString(int fieldIndex);
        public abstract string GetColumnTypeName(int fieldIndex);
        /// <summary>
        /// A single result has no further result set to move to, so the default reports false.
        /// ReaderSequence overrides this to step to its next child.
        /// </summary>
        public virtual bool AdvanceChild()
        {
            bool returnValue = false;
            return returnValue;
        }
        public virtual bool IsClosed()
        {
            bool result = closed;
            return result;
        }
        public virtual void Close()
        {
            closed = true;
        }
        /// <summary>
        /// Becomes true on the first AddParameter call, and nothing in this class sets it back to
        /// false.
        /// </summary>
        public bool IsBound()
        {
            bool result = isBound;
            return result;
        }
        public virtual void SetCommandText(string text)
        {
            mQueryText = text;
        }
        public virtual string GetCommandText()
        {
            string result = mQueryText;
            return result;
        }
        /// <summary>
        /// The count comes from the names list only. GetParameterName and GetParameterValue read
        /// the two lists at the same index, relying on AddParameter having updated both lists in
        /// the same call.
        /// </summary>
        public int GetParameterCount()
        {
            int result = parameterNames.Size();
            return result;
        }
        public string GetParameterName(int index)
        {
            // The cast assumes the entry was stored as a string name by AddParameter, which only
            // accepts a string there.
            string result = (string)parameterNames.Get(index);
            return result;
        }
        public object GetParameterValue(int index)
        {
            object result = parameterValues.Get(index);
            return result;
        }
        /// <summary>
        /// The name and the value go through the same helper into their own lists, which keeps an
        /// index in one list pointing at the matching entry in the other.
        /// </summary>
        public void AddParameter(string name, object value)
        {
            MelmeTro.SqliteOps.SqliteNativeIxsaRenConnection.AddOrIndexOf(parameterNames, name, 782, 809);
            MelmeTro.SqliteOps.SqliteNativeIxsaRenConnection.AddOrIndexOf(parameterValues, value, 963, 996);
            isBound = true;
        }
        private string mQueryText = null;
        protected bool isBound = false;
        protected ArgumentList parameterNames = new ArgumentList();
        protected ArgumentList parameterValues = new ArgumentList();
        /// <summary>
        /// Only the base IsClosed and Close use this flag. The subclasses in this file override
        /// both methods with their own state, so for them the flag stays untouched.
        /// </summary>
        protected internal bool closed = false;
        protected SqliteCommandBase()
        {
        }
        /// <summary>
        /// Forwards to ArrayList.AddRange, and key1 and key2 play no part in the result.
        /// </summary>
        internal static void AddAll(ArrayList list, ICollection items, int key1, int key2)
        {
            list.AddRange(items);
        }
        /// <summary>
        /// Returns the exception's ErrorCode, which is its HRESULT value.
        /// </summary>
        internal static int GetErrorCode(ExternalException exception, int key1, int key2)
        {
            return exception.ErrorCode;
        }
    }
    /// <summary>
    /// Combines several results into one. mResultIndex selects the current child, and every reader
    /// call forwards to that child. When the index falls outside the list, the calls return false,
    /// 0 or null instead.
    /// </summary>
    internal sealed class ReaderSequence : SqliteCommandBase
    {
        /// <summary>
        /// Creates the child list on first use. A null child still causes the list to be created,
        /// but it is never handed to the list.
        /// </summary>
        public void AddChild(SqliteCommandBase child)
        {
            if (mResultStack == null)
            {
                mResultStack = new ArgumentList();
            }
            if (child != null)
            {
                MelmeTro.SqliteOps.SqliteNativeIxsaRenConnection.AddOrIndexOf(mResultStack, child, 782, 809);
            }
        }
        /// <summary>
        /// Returns false when there is no current child and when the current child has no more
        /// rows. It never moves on to the next child by itself, so callers must call AdvanceChild
        /// to reach the next result.
        /// </summary>
        public override bool Read()
        {
            SqliteCommandBase current = GetCurrentResult();
            bool returnValue;
            if (current != null && current.Read())
            {
                returnValue = true;
            }
            else
            {
                returnValue = false;
            }
            return returnValue;
        }
        public override int GetFieldCount()
        {
            SqliteCommandBase current = GetCurrentResult();
            // Gives 0 when mResultIndex points past the last child.
            int returnValue = current != null ? current.GetFieldCount() : 0;
            return returnValue;
        }
        public override string GetColumnName(int fieldIndex)
        {
            SqliteCommandBase current = GetCurrentResult();
            string returnValue = current != null ? current.GetColumnName(fieldIndex) : null;
            return returnValue;
        }
        public override object GetColumnValue(int fieldIndex)
        {
            SqliteCommandBase current = GetCurrentResult();
            object returnValue = current != null ? current.GetColumnValue(fieldIndex) : null;
            return returnValue;
        }
        public override string GetColumnString(int fieldIndex)
        {
            SqliteCommandBase current = GetCurrentResult();
            string returnValue = current != null ? current.GetColumnString(fieldIndex) : null;
            return returnValue;
        }
        public override string GetColumnTypeName(int fieldIndex)
        {
            SqliteCommandBase current = GetCurrentResult();
            string returnValue = current != null ? current.GetColumnTypeName(fieldIndex) : null;
            return returnValue;
        }
        /// <summary>
        /// Reports the current child's text rather than this object's own mQueryText, so
        /// SetCommandText on the sequence does not change what this returns.
        /// </summary>
        public override string GetCommandText()
        {
            SqliteCommandBase current = GetCurrentResult();
            string returnValue = current != null ? current.GetCommandText() : null;
            return returnValue;
        }
        /// <summary>
        /// Returns the state of the first non-null child only, stopping at the first one it finds.
        /// It reports true when no children exist. For example, with a closed first child and an
        /// open second child, the result is true.
        /// </summary>
        public override bool IsClosed()
        {
            if (mResultStack != null)
            {
                int index = 0;
                SqliteCommandBase child;
                while (index < mResultStack.Size())
                {
                    child = (SqliteCommandBase)mResultStack.Get(index);
                    if (child != null)
                    {
                        return child.IsClosed();
                    }
                    index++;
                }
            }
            return true;
        }
        /// <summary>
        /// Closes every non-null child in order. The sequence's own closed field is left as it was.
        /// </summary>
        public override void Close()
        {
            if (mResultStack != null)
            {
                int index = 0;
                SqliteCommandBase child;
                while (index < mResultStack.Size())
                {
                    child = (SqliteCommandBase)mResultStack.Get(index);
                    if (child != null)
                    {
                        child.Close();
                    }
                    index++;
                }
            }
        }
        /// <summary>
        /// Advances only while a later child exists. With three children the index goes 0, 1, 2,
        /// and then the next call returns false with the index left at 2. It reads mResultStack
        /// directly, so at least one AddChild call must come first.
        /// </summary>
        public override bool AdvanceChild()
        {
            bool returnValue;
            if (mResultIndex + 1 < mResultStack.Size())
            {
                mResultIndex++;
                returnValue = true;
            }
            else
            {
                returnValue = false;
            }
            return returnValue;
        }
        /// <summary>
        /// Declared with new, so it hides the base IsBound rather than overriding it. Calls made
        /// through a SqliteCommandBase reference still reach the base version. Here the result is
        /// true exactly while no child list has been created.
        /// </summary>
        public new bool IsBound()
        {
            bool result = mResultStack == null;
            return result;
        }
        /// <summary>
        /// Returns the child at mResultIndex when the index is between 0 and the last position, and
        /// null otherwise.
        /// </summary>
        private SqliteCommandBase GetCurrentResult()
        {
            SqliteCommandBase returnValue;
            if (mResultIndex > -1)
            {
                if (mResultIndex < mResultStack.Size())
                {
                    returnValue = (SqliteCommandBase)mResultStack.Get(mResultIndex);
                }
                else
                {
                    returnValue = null;
                }
            }
            else
            {
                returnValue = null;
            }
            return returnValue;
        }
        private ArgumentList mResultStack = null;
        /// <summary>
        /// Starts at 0, so the first child added is current without any AdvanceChild call.
        /// </summary>
        private int mResultIndex = 0;
        public ReaderSequence()
        {
        }
        /// <summary>
        /// Each static helper below forwards to one framework call and leaves key1 and key2 unused.
        /// </summary>
        internal static char[] GetChars(Encoding encoding, byte[] bytes, int index, int count, int key1, int key2)
        {
            return encoding.GetChars(bytes, index, count);
        }
        internal static string GetSubstring(string text, int startIndex, int length, int key1, int key2)
        {
            return text.Substring(startIndex, length);
        }
        internal static int ReadBytes(Stream stream, byte[] buffer, int offset, int count, int key1, int key2)
        {
            return stream.Read(buffer, offset, count);
        }
        internal static DbCommand GetSelectCommand(DbDataAdapter adapter, int key1, int key2)
        {
            return adapter.SelectCommand;
        }
        internal static void SetConnectionString(DbConnection connection, string connectionString, int key1, int key2)
        {
            connection.ConnectionString = connectionString;
        }
        internal static void SetBuilderConnectionString(DbConnectionStringBuilder builder, string connectionString, int key1, int key2)
        {
            builder.ConnectionString = connectionString;
        }
        /// <summary>
        /// DateTime.ToString(format) applies the current culture, and the date is only read even
        /// though it is passed by ref.
        /// </summary>
        internal static string FormatDate(ref DateTime date, string format, int key1, int key2)
        {
            return date.ToString(format);
        }
        internal static bool IsLetterOrDigitChar(char value, int key1, int key2)
        {
            return char.IsLetterOrDigit(value);
        }
        internal static string DoubleToString(double value, int key1, int key2)
        {
            // Convert.ToString(double) formats with the current culture, so the decimal separator
            // depends on the thread's culture.
            return Convert.ToString(value);
        }
    }
    /// <summary>
    /// Adapts an IDataReader to the reader contract. A null reader counts as closed and empty, and
    /// every accessor then returns false, 0 or null.
    /// </summary>
    internal sealed class DataReaderWrapper : SqliteCommandBase
    {
        private IDataReader mProviderResult = null;
        public DataReaderWrapper(IDataReader reader)
        {
            mProviderResult = reader;
        }
        public override bool Read()
        {
            bool returnValue;
            if (mProviderResult == null)
            {
                returnValue = false;
            }
            else
            {
                returnValue = mProviderResult.Read();
            }
            return returnValue;
        }
        public override bool IsClosed()
        {
            bool result;
            if (mProviderResult == null)
            {
                result = true;
            }
            else
            {
                result = mProviderResult.IsClosed;
            }
            return result;
        }
        public override void Close()
        {
            if (mProviderResult != null)
            {
                mProviderResult.Close();
            }
            // Clearing the reference after closing it makes later calls take the null branches,
            // and IsClosed then reports true.
            mProviderResult = null;
        }
        public override int GetFieldCount()
        {
            int result;
            if (mProviderResult == null)
            {
                result = 0;
            }
            else
            {
                result = mProviderResult.FieldCount;
            }
            return result;
        }
        public override string GetColumnName(int fieldIndex)
        {
            string result;
            if (mProviderResult == null)
            {
                result = null;
            }
            else
            {
                result = mProviderResult.GetName(fieldIndex);
            }
            return result;
        }
        /// <summary>
        /// Chooses its conversion by the column's declared type name. A type name that
        /// ListColumns.MatchesEnding matches against "CLOB" has its string value passed through
        /// SqliteUtilityException.EncodeToBytes with the encoding from GetUtf8Encoding. A CLOB
        /// value that is not a string gives null.
        /// </summary>
        public override object GetColumnValue(int fieldIndex)
        {
            string fieldType, cData;
            object returnValue;
            if (mProviderResult == null)
            {
                returnValue = null;
            }
            else
            {
                fieldType = mProviderResult.GetDataTypeName(fieldIndex);
                if (MelmeTro.SqliteOps.ListColumns.MatchesEnding(fieldType, "CLOB", 782, 868))
                {
                    cData = mProviderResult.GetValue(fieldIndex) as string;
                    if (cData != null)
                    {
                        returnValue = SqliteUtilityException.EncodeToBytes(SqliteUtilityException.GetUtf8Encoding(517, 516), cData, 288, 316);
                    }
                    else
                    {
                        returnValue = null;
                    }
                }
                else
                {
                    // Other columns return the provider's value unchanged, so an SQL NULL comes
                    // back as DBNull.Value rather than null.
                    returnValue = mProviderResult.GetValue(fieldIndex);
                }
            }
            return returnValue;
        }
        /// <summary>
        /// An SQL NULL becomes the empty string, so callers cannot tell NULL from ''. Null is
        /// returned only when the reader is gone.
        /// </summary>
        public override string GetColumnString(int fieldIndex)
        {
            string returnValue;
            if (mProviderResult == null)
            {
                returnValue = null;
            }
            else
            {
                if (mProviderResult.IsDBNull(fieldIndex))
                {
                    returnValue = string.Empty;
                }
                else
                {
                    returnValue = mProviderResult.GetString(fieldIndex);
                }
            }
            return returnValue;
        }
        public override string GetColumnTypeName(int fieldIndex)
        {
            string result;
            if (mProviderResult == null)
            {
                result = null;
            }
            else
            {
                result = mProviderResult.GetDataTypeName(fieldIndex);
            }
            return result;
        }
        /// <summary>
        /// These static helpers forward to framework members, and their key arguments are unused.
        /// </summary>
        internal static IntPtr ToIntPtr(int value, int key1, int key2)
        {
            return (IntPtr)value;
        }
        internal static void AddColumn(DataColumnCollection columns, DataColumn column, int key1, int key2)
        {
            columns.Add(column);
        }
        internal static int GetProcessId(Process process, int key1, int key2)
        {
            return process.Id;
        }
        internal static bool TryParseDouble(string text, ref double value, int key1, int key2)
        {
            return double.TryParse(text, out value);
        }
    }
    /// <summary>
    /// Holds one parameter's ordinal, name, value, size and scale, all set once by the constructor.
    /// The As methods return null for a null value and report a failed conversion as a
    /// SqliteUtilityException that names the parameter.
    /// </summary>
    public class QueryParameter
    {
        private int index;
        private string paramName;
        private object paramValue;
        private int size;
        private int scale;
        public QueryParameter(int ordinal, string name, object value, int size, int scale)
        {
            index = ordinal;
            paramName = name;
            paramValue = value;
            this.size = size;
            this.scale = scale;
        }
        public int GetOrdinal()
        {
            int result = index;
            return result;
        }
        public string GetName()
        {
            string result = paramName;
            return result;
        }
        public object GetValue()
        {
            object result = paramValue;
            return result;
        }
        public int GetScale()
        {
            int result = scale;
            return result;
        }
        public int GetSize()
        {
            int result = size;
            return result;
        }
        /// <summary>
        /// Converts by casting only, never by calling ToString. Any non-string value, such as an
        /// int 5, makes the cast throw, and that exception is rethrown as SqliteUtilityException.
        /// </summary>
        public string AsString()
        {
            string returnValue;
            if (paramValue == null)
            {
                returnValue = null;
            }
            else
            {
                try
                {
                    returnValue = (string)paramValue;
                }
                catch (Exception)
                {
                    throw new SqliteUtilityException(SqliteUtilityException.Concatenate("The value of parameter '", paramName, "' is not a valid string value.", 782, 824));
                }
            }
            return returnValue;
        }
        /// <summary>
        /// Returns object so that null can stand for a missing value. A boxed int comes back as is.
        /// A value matched by DriverDescriptor.EqualsWithMask against "" gives null.
        /// </summary>
        public object AsInt32()
        {
            object returnValue;
            if (paramValue == null)
            {
                returnValue = null;
            }
            else
            {
                if (paramValue is int)
                {
                    returnValue = (int)paramValue;
                }
                else
                {
                    if (DriverDescriptor.EqualsWithMask("", paramValue, 963, 965))
                    {
                        returnValue = null;
                    }
                    else
                    {
                        try
                        {
                            // GetValue returns the same paramValue, and the string cast throws for
                            // a value that is neither an int nor a string. Any exception from the
                            // cast or from NumberParser.f becomes the integer error below.
                            returnValue = NumberParser.f((string)GetValue(), 288, 352);
                        }
                        catch (Exception)
                        {
                            throw new SqliteUtilityException("The value of parameter '" + paramName + "' is not a valid integer value.");
                        }
                    }
                }
            }
            return returnValue;
        }
        /// <summary>
        /// Follows the same steps as AsInt32 for double. Because only an exact boxed double takes
        /// the direct branch, a boxed int that reaches the string cast fails and is reported as not
        /// a valid double.
        /// </summary>
        public object AsDouble()
        {
            object returnValue;
            if (paramValue == null)
            {
                returnValue = null;
            }
            else
            {
                if (paramValue is double)
                {
                    returnValue = (double)paramValue;
                }
                else
                {
                    if (DriverDescriptor.EqualsWithMask("", paramValue, 601, 607))
                    {
                        returnValue = null;
                    }
                    else
                    {
                        try
                        {
                            // The string form of the value is parsed by
                            // DropTableStatement.ParseDouble, and any exception from the cast or
                            // the parse becomes the double error below.
                            returnValue = DropTableStatement.ParseDouble((string)GetValue(), 52, 51);
                        }
                        catch (Exception)
                        {
                            throw new SqliteUtilityException("The value of parameter '" + paramName + "' is not a valid double value.");
                        }
                    }
                }
            }
            return returnValue;
        }
        /// <summary>
        /// Accepts only an actual byte[] and returns that same array reference. A string value is
        /// not converted here and raises the binary-data error.
        /// </summary>
        public byte[] AsBytes()
        {
            byte[] returnValue;
            if (paramValue == null)
            {
                returnValue = null;
            }
            else
            {
                if (paramValue is byte[])
                {
                    returnValue = (byte[])paramValue;
                }
                else
                {
                    throw new SqliteUtilityException(SqliteUtilityException.Concatenate("The value of parameter '", paramName, "' is not a valid binaray data.", 633, 591));
                }
            }
            return returnValue;
        }
        /// <summary>
        /// Path.Combine joins the two parts, and if path2 is rooted the result is path2 alone.
        /// </summary>
        internal static string CombinePath(string path1, string path2, int key1, int key2)
        {
            return Path.Combine(path1, path2);
        }
        internal static void SetCommandText(DbCommand command, string text, int key1, int key2)
        {
            command.CommandText = text;
        }
        internal static void SetDetails(RSBException exception, string details, int key1, int key2)
        {
            exception.SetDetails(details);
        }
    }
    /// <summary>
    /// Wraps identifiers in quoteChars, which default to square brackets. The autoQuote, strictMode
    /// and separator fields decide which names count as valid and whether a name is wrapped.
    /// </summary>
    public class IdentifierQuoter
    {
        public void SetStrictMode(bool value)
        {
            strictMode = value;
        }
        /// <summary>
        /// IsValidIdentifier always runs first, so a null or empty-looking name throws even when
        /// autoQuote is on. With autoQuote on, every name is wrapped. With autoQuote off, a name is
        /// left unchanged only when it fails validation, which can happen only in strict mode.
        /// </summary>
        public virtual string QuoteIfNeeded(string name)
        {
            string identifier = name;
            string returnValue;
            bool leaveAsIs = !IsValidIdentifier(identifier) && !autoQuote;
            if (!leaveAsIs)
            {
                identifier = WrapWithQuotes(identifier, quoteChars);
            }
            returnValue = identifier;
            return returnValue;
        }
        /// <summary>
        /// Wraps the name only when it passes IsValidIdentifier, and otherwise returns it
        /// unchanged. It calls SqliteCommand.N directly, so a subclass override of WrapWithQuotes
        /// does not affect this path.
        /// </summary>
        public virtual string QuoteIdentifier(string name)
        {
            string identifier = name;
            string returnValue;
            if (IsValidIdentifier(identifier))
            {
                identifier = Community.CsharpSqlite.SQLiteClient.SqliteCommand.N((object)quoteChars[0], identifier, (object)quoteChars[1], 782, 808);
            }
            returnValue = identifier;
            return returnValue;
        }
        /// <summary>
        /// Throws for null, or when SqliteSyntaxException.a on the name yields 0. In non-strict
        /// mode every other name is valid. In strict mode a name is valid only if it contains a
        /// character from separator. With the default " ", "first name" gives true and "name" gives
        /// false.
        /// </summary>
        protected internal virtual bool IsValidIdentifier(string name)
        {
            char[] separatorChars;
            bool returnValue;
            if (name == null || Community.CsharpSqlite.SQLiteClient.SqliteSyntaxException.a(name, 963, 1020) == 0)
            {
                throw new SqliteUtilityException("identifier: Identifier name not specified in query.");
            }
            if (!strictMode)
            {
                returnValue = true;
            }
            else
            {
                // The loop stops at the first separator character found in the name. An empty
                // separator leaves the result false.
                separatorChars = UpdateStatement.ToCharArray(separator, 547, 635);
                returnValue = false;
                for (int i = 0; i < separatorChars.Length; i++)
                {
                    if (IndexOfChar(name, separatorChars[i], 10, 30) != -1)
                    {
                        returnValue = true;
                        break;
                    }
                }
            }
            return returnValue;
        }
        protected virtual string WrapWithQuotes(string name, char[] quotes)
        {
            string returnValue = Community.CsharpSqlite.SQLiteClient.SqliteCommand.N((object)quotes[0], name, (object)quotes[1], 517, 547);
            return returnValue;
        }
        /// <summary>
        /// Returns the name unchanged and serves as a virtual point for subclasses to alter it.
        /// </summary>
        public virtual string Normalize(string name)
        {
            string result = name;
            return result;
        }
        protected internal bool autoQuote = true;
        protected internal bool strictMode = false;
        /// <summary>
        /// Index 0 is the opening quote and index 1 the closing quote. Both quoting paths read
        /// exactly these two positions, so any replacement array needs at least two elements.
        /// </summary>
        protected internal char[] quoteChars = new char[]
        {
            '[',
            ']'
        };
        /// <summary>
        /// Only strict mode reads this field, and every character in it counts as a separator.
        /// </summary>
        protected internal string separator = " ";
        public IdentifierQuoter()
        {
        }
        /// <summary>
        /// Returns -1 when the character is absent, which is the value IsValidIdentifier tests
        /// against.
        /// </summary>
        internal static int IndexOfChar(string text, char value, int key1, int key2)
        {
            return text.IndexOf(value);
        }
        internal static bool IsLetterChar(char value, int key1, int key2)
        {
            return char.IsLetter(value);
        }
        internal static bool AreEqualPointers(IntPtr first, IntPtr second, int key1, int key2)
        {
            return first == second;
        }
    }
}
