/*
 * Supplies the record-set, parameter-value, identifier-wrapping and INI-file support of the
 * QuadeRix namespace. CompositeRecordSet chains several DataResult objects behind one cursor and
 * forwards each call to whichever result is current, while DataReaderRecordSet adapts an
 * IDataReader to the same DataResult contract. TypedValue keeps a named parameter value and
 * converts it on request, mapping empty strings to null and failed conversions to BusException.
 * NameEscaper wraps identifiers in a delimiter pair. IniFile keeps ordered sections plus a
 * name-to-position table that Read, SetValue, SetItem and RemoveSection keep in step, and its
 * Escape and Unescape turn values into and out of a quoted, backslash-escaped form.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Text;

using MelmeTro;

namespace QuadeRix
{
	/// <summary>
	/// Integer codes grouped by prefix: value kinds 0 to 13, mode values, an error offset, option
	/// numbers 1 to 14 and three limit values.
	/// </summary>
	internal class TypeCodes
	{
		public const int ValueEmpty = 0;

		public const int ValueBoolean = 1;

		public const int ValueInteger = 2;

		public const int ValueDecimal = 3;

		public const int ValueText = 4;

		public const int ValueBinary = 5;

		public const int ValueDate = 6;

		public const int ValueTime = 7;

		public const int ValueLong = 8;

		public const int ValueFloat = 9;

		public const int ValueDouble = 10;

		public const int ValueGuid = 11;

		public const int ValueObject = 12;

		public const int ValueNull = 13;

		public const int ModeDefault = 0;

		public const int ModeSingle = 1;

		public const int ModeReadOnly = 1;

		public const int ModeFourth = 4;

		public const int ModeFifth = 5;

		public const int ErrorOffset = 101;

		public const int OptionOne = 1;

		public const int OptionTwo = 2;

		public const int OptionThree = 3;

		public const int OptionFour = 4;

		public const int OptionFive = 5;

		public const int OptionSix = 6;

		public const int OptionSeven = 7;

		public const int OptionEight = 8;

		public const int OptionNine = 9;

		public const int OptionTen = 10;

		public const int OptionEleven = 11;

		public const int OptionTwelve = 12;

		public const int OptionThirteen = 13;

		public const int OptionFourteen = 14;

		public const int NoValue = -1;

		public const int MinimumValue = 1;

		public const int MaximumValue = 2;

		public const int DefaultValue = 6;
	}

	/// <summary>
	/// Presents a list of DataResult objects as one result that steps from set to set. cursor.Count
	/// holds the position of the current set, starting at 0, and each data accessor forwards to
	/// that set or returns false, 0 or null when the position is outside the list.
	/// </summary>
	internal sealed class CompositeRecordSet : DataResult
	{
		/// <summary>
		/// Created lazily by Append and null until then; the accessors treat a null list as having
		/// no current set.
		/// </summary>
		private UntypedList results;
		private MacData.MacState cursor;

		/// <summary>
		/// Adds a result set at the end; null arguments are skipped, so list positions refer only
		/// to real results, although the list itself is still created.
		/// </summary>
		public void Append(DataResult a)
		{
			bool flag = !(this.results == null);
			if (!flag)
			{
				this.results = new UntypedList();
			}
			flag = a == null;
			if (!flag)
			{
				SessionHandler.CollectState<ArrayList, object>(this.results, a, 585, 556);
			}
		}

		public override bool Read()
		{
			object obj = this.Current();
			// Reads the next row of the current set only; running out of rows does not move on to
			// the next set, which is what HasRows does.
			bool flag = obj as DataResult != null && (obj as DataResult).Read();
			return flag;
		}

		public override int GetFieldCount()
		{
			object obj = this.Current();
			int result = (obj is DataResult) ? (obj as DataResult).GetFieldCount() : 0;
			return result;
		}

		public override string GetStringValue(int a)
		{
			object obj = this.Current();
			string result = (obj is DataResult) ? ((DataResult)obj).GetStringValue(a) : null;
			return result;
		}

		public override object GetValue(int a)
		{
			object obj = this.Current();
			object result = (obj is DataResult) ? (obj as DataResult).GetValue(a) : null;
			return result;
		}

		public override string GetFieldName(int a)
		{
			object obj = this.Current();
			string result = (obj != null) ? (obj as DataResult).GetFieldName(a) : null;
			return result;
		}

		public override string GetFieldTypeName(int a)
		{
			object obj = this.Current();
			string result = (obj != null) ? (obj as DataResult).GetFieldTypeName(a) : null;
			return result;
		}

		public override string GetCommandText()
		{
			object obj = this.Current();
			string result = (obj != null) ? (obj as DataResult).GetCommandText() : null;
			return result;
		}

		/// <summary>
		/// Returns true when there are no entries; otherwise it reports the state of the first
		/// non-null entry and returns at once, so later entries are not consulted.
		/// </summary>
		public override bool IsDisposed()
		{
			bool flag = this.results != null;
			if (flag)
			{
				int num = 0;
				while (num < this.results.CountItems())
				{
					object obj = (DataResult)this.results.PeekAt(num);
					flag = ((DataResult)obj != null);
					if (flag)
					{
						return ((DataResult)obj).IsDisposed();
					}
					num++;
				}
			}
			return true;
		}

		/// <summary>
		/// Closes every non-null entry but keeps the list and the cursor position, so accessors
		/// still forward to the closed sets afterwards.
		/// </summary>
		public override void Close()
		{
			bool flag = this.results != null;
			if (flag)
			{
				int num = 0;
				while (num < this.results.CountItems())
				{
					object obj = (DataResult)this.results.PeekAt(num);
					flag = ((DataResult)obj != null);
					if (flag)
					{
						((DataResult)obj).Close();
					}
					num++;
				}
			}
		}

		/// <summary>
		/// Moves the cursor to the next set when one exists and reports whether it moved. With
		/// three sets and the cursor at 1, 1 + 1 = 2 is below 3, so the cursor becomes 2 and true
		/// is returned; at cursor 2 the test 3 &gt;= 3 holds and false is returned.
		/// </summary>
		public override bool HasRows()
		{
			bool result;
			bool flag = this.cursor.Count + 1 >= this.results.CountItems();
			if (!flag)
			{
				this.cursor.Count = this.cursor.Count + 1;
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Reports only whether any Append call has created the list, not whether a non-null set
		/// was added.
		/// </summary>
		public bool HasParameters()
		{
			bool result = this.results != null;
			return result;
		}

		/// <summary>
		/// Checks the position on both sides, so a cursor outside 0 to count minus one yields null
		/// rather than an index error.
		/// </summary>
		private DataResult Current()
		{
			object obj;
			bool flag = this.results != null && this.cursor.Count > -1 && this.cursor.Count < this.results.CountItems();
			if (flag)
			{
				obj = (DataResult)this.results.PeekAt(this.cursor.Count);
			}
			else
			{
				obj = null;
			}
			return obj as DataResult;
		}

		/// <summary>
		/// Starts with no list and the cursor at position 0, so the first appended set is current
		/// without a call to HasRows.
		/// </summary>
		public CompositeRecordSet()
		{
			this.cursor = new MacData.MacState();
			this.results = null;
			int num = 0;
			this.cursor.Count = num;
		}
	}

	/// <summary>
	/// Adapts an IDataReader to DataResult. Once the reader is null, after Close or when
	/// constructed with null, every accessor returns false, true, 0 or null instead of touching it.
	/// </summary>
	internal sealed class DataReaderRecordSet : DataResult
	{
		public DataReaderRecordSet(IDataReader a)
		{
			this.reader = null;
			this.reader = a;
		}

		public override bool Read()
		{
			bool result;
			bool flag = this.reader == null;
			if (flag)
			{
				result = false;
			}
			else
			{
				result = this.reader.Read();
			}
			return result;
		}

		public override bool IsDisposed()
		{
			bool result;
			bool flag = this.reader == null;
			if (flag)
			{
				result = true;
			}
			else
			{
				result = this.reader.IsClosed;
			}
			return result;
		}

		/// <summary>
		/// Clears the reference after closing, so IsDisposed reports true afterwards and later
		/// calls take the null branches.
		/// </summary>
		public override void Close()
		{
			bool flag = this.reader != null;
			if (flag)
			{
				this.reader.Close();
			}
			this.reader = null;
		}

		public override int GetFieldCount()
		{
			int result;
			bool flag = this.reader == null;
			if (flag)
			{
				result = 0;
			}
			else
			{
				result = this.reader.FieldCount;
			}
			return result;
		}

		/// <summary>
		/// Returns the column name from reader.GetName for the given ordinal, not a cell value.
		/// </summary>
		public override string GetStringValue(int a)
		{
			string result;
			bool flag = this.reader == null;
			if (flag)
			{
				result = null;
			}
			else
			{
				result = this.reader.GetName(a);
			}
			return result;
		}

		/// <summary>
		/// Returns the raw cell value, except for columns whose type name matches CLOB: their
		/// string content becomes a byte array through the encoding returned by
		/// RsaKeyBase2.GetEncoding, and a non-string value in such a column yields null.
		/// </summary>
		public override object GetValue(int a)
		{
			bool flag = this.reader == null;
			object result;
			if (flag)
			{
				result = null;
			}
			else
			{
				string typeName = this.reader.GetDataTypeName(a);
				flag = TextHelper2.Matches<string, string>(typeName, "CLOB", 601, 622);
				if (flag)
				{
					string text = this.reader.GetValue(a) as string;
					flag = (text != null);
					if (flag)
					{
						result = PgpClearSignProcessor.GetEncodedBytes<string, Encoding>(RsaKeyBase2.GetEncoding(83, '!'), text, 272, 'ŕ');
					}
					else
					{
						result = null;
					}
				}
				else
				{
					result = this.reader.GetValue(a);
				}
			}
			return result;
		}

		/// <summary>
		/// Reads the cell as a string through reader.GetString; a database null becomes an empty
		/// string, so a null result means only that the reader is gone.
		/// </summary>
		public override string GetFieldName(int a)
		{
			object result;
			bool flag = this.reader == null;
			if (flag)
			{
				result = null;
			}
			else
			{
				flag = !this.reader.IsDBNull(a);
				if (flag)
				{
					result = this.reader.GetString(a);
				}
				else
				{
					result = string.Empty;
				}
			}
			return result as string;
		}

		public override string GetFieldTypeName(int a)
		{
			string result;
			bool flag = this.reader == null;
			if (flag)
			{
				result = null;
			}
			else
			{
				result = this.reader.GetDataTypeName(a);
			}
			return result;
		}
	}

	/// <summary>
	/// Carries one named parameter with its kind code, name, value, size and ordinal. The first
	/// four live in a CipherDecryptor.DecryptRequestInfo instance and the ordinal in its own field.
	/// The As methods convert the stored value on demand and turn conversion failures into a
	/// BusException that names the parameter.
	/// </summary>
	public class TypedValue
	{
		private int ordinal;
		private CipherDecryptor.DecryptRequestInfo info = new CipherDecryptor.DecryptRequestInfo();

		public TypedValue(int kind, string name, object value, int size, int ordinal)
		{
			this.info.requestId = kind;
			this.info.requestName = name;
			this.info.requestPayload = value;
			this.info.requestCount = size;
			this.ordinal = ordinal;
		}

		public int GetKind()
		{
			int result = this.info.requestId;
			return result;
		}

		public string GetName()
		{
			string result = this.info.requestName;
			return result;
		}

		public object GetValue()
		{
			object result = this.info.requestPayload;
			return result;
		}

		public int GetOrdinal()
		{
			int result = this.ordinal;
			return result;
		}

		public int GetSize()
		{
			int result = this.info.requestCount;
			return result;
		}

		/// <summary>
		/// Returns null for a null value; any non-string value makes the cast fail, which is
		/// reported as a BusException rather than an InvalidCastException.
		/// </summary>
		public string AsString()
		{
			bool flag = this.info.requestPayload == null;
			string result;
			if (flag)
			{
				result = null;
			}
			else
			{
				try
				{
					result = (string)this.info.requestPayload;
				}
				catch (Exception)
				{
					throw new BusException(TransferPump.ReplaceText<string, string, string>("The value of parameter '", this.info.requestName, "' is not a valid string value.", 'ő', 'Ś'));
				}
			}
			return result;
		}

		/// <summary>
		/// Conversion order: null gives null, a boxed int is returned as is, a value equal to the
		/// empty string gives null, and anything else is cast to string and parsed. A non-string
		/// value such as a long fails that cast inside the try, so it too ends in the BusException.
		/// The result is boxed so null can mean no value.
		/// </summary>
		public object AsInteger()
		{
			bool flag = this.info.requestPayload == null;
			object result;
			if (flag)
			{
				result = null;
			}
			else
			{
				flag = (this.info.requestPayload is int);
				if (flag)
				{
					result = (int)this.info.requestPayload;
				}
				else
				{
					flag = ConnectionFacade5.ValuesEqual<object, object>("", this.info.requestPayload, 576, 537);
					if (flag)
					{
						result = null;
					}
					else
					{
						try
						{
							result = NumberParser.ParseIntValue<string>((string)this.GetValue(), 757, 676);
						}
						catch (Exception)
						{
							throw new BusException("The value of parameter '" + this.info.requestName + "' is not a valid integer value.");
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Follows the same steps as AsInteger with long in place of int: null or an empty string
		/// gives null and a boxed long is returned directly.
		/// </summary>
		public object AsLong()
		{
			bool flag = this.info.requestPayload == null;
			object result;
			if (flag)
			{
				result = null;
			}
			else
			{
				flag = (this.info.requestPayload is long);
				if (flag)
				{
					result = (long)this.info.requestPayload;
				}
				else
				{
					flag = ConnectionFacade5.ValuesEqual<object, object>("", this.info.requestPayload, 474, 387);
					if (flag)
					{
						result = null;
					}
					else
					{
						try
						{
							result = MelmeTro.help.mft.pg_RSBcheck_rst.ParseLong<string>((string)this.GetValue(), 'ɺ', 529);
						}
						catch (Exception)
						{
							throw new BusException("The value of parameter '" + this.info.requestName + "' is not a valid long value.");
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Same steps as AsInteger for float; a stored double is not a float, so it reaches the
		/// string cast and raises a BusException.
		/// </summary>
		public object AsFloat()
		{
			bool flag = this.info.requestPayload == null;
			object result;
			if (flag)
			{
				result = null;
			}
			else
			{
				flag = (this.info.requestPayload is float);
				if (flag)
				{
					result = (float)this.info.requestPayload;
				}
				else
				{
					flag = ConnectionFacade5.ValuesEqual<object, object>("", this.info.requestPayload, 123, 34);
					if (flag)
					{
						result = null;
					}
					else
					{
						try
						{
							result = AtomFeedWriter.ParseSingle<string>((string)this.GetValue(), 980, 913);
						}
						catch (Exception)
						{
							throw new BusException("The value of parameter '" + this.info.requestName + "' is not a valid float value.");
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Same steps as AsInteger for double; a stored float or int is not a double, so it reaches
		/// the string cast and raises a BusException.
		/// </summary>
		public object AsDouble()
		{
			bool flag = this.info.requestPayload == null;
			object result;
			if (flag)
			{
				result = null;
			}
			else
			{
				flag = (this.info.requestPayload is double);
				if (flag)
				{
					result = (double)this.info.requestPayload;
				}
				else
				{
					flag = ConnectionFacade5.ValuesEqual<object, object>("", this.info.requestPayload, 726, 655);
					if (flag)
					{
						result = null;
					}
					else
					{
						try
						{
							result = EncodingStream.ComputeRatio<string>((string)this.GetValue(), 149, 'ñ');
						}
						catch (Exception)
						{
							throw new BusException("The value of parameter '" + this.info.requestName + "' is not a valid double value.");
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Accepts only an existing byte array and never converts; any other non-null value, a
		/// string included, raises a BusException.
		/// </summary>
		public byte[] AsBytes()
		{
			bool flag = this.info.requestPayload == null;
			object result;
			if (flag)
			{
				result = null;
			}
			else
			{
				flag = (this.info.requestPayload is byte[]);
				if (flag)
				{
					result = (byte[])this.info.requestPayload;
				}
				else
				{
					throw new BusException(TransferPump.ReplaceText<string, string, string>("The value of parameter '", this.info.requestName, "' is not a valid binaray data.", 'l', 'g'));
				}
			}
			return (byte[])result;
		}

		/// <summary>
		/// Formats a stored DateTime with the given format through FileUtils.DateToFormattedString;
		/// null or an empty string gives null, and any other type, including a date held as text,
		/// raises a BusException.
		/// </summary>
		public string AsDateTime(string format)
		{
			bool flag = this.info.requestPayload == null;
			object result;
			if (flag)
			{
				result = null;
			}
			else
			{
				flag = ConnectionFacade5.ValuesEqual<object, object>(this.info.requestPayload, "", 528, 585);
				if (flag)
				{
					result = null;
				}
				else
				{
					flag = (this.info.requestPayload is DateTime);
					if (flag)
					{
						DateTime value = (DateTime)this.info.requestPayload;
						result = FileUtils.DateToFormattedString(value, format);
					}
					else
					{
						throw new BusException(TransferPump.ReplaceText<string, string, string>("The value of parameter '", this.info.requestName, "' is not a valid datetime data.", '÷', 'ü'));
					}
				}
			}
			return result as string;
		}
	}

	/// <summary>
	/// Decides whether an identifier or value is wrapped in the delimiter pair. Defaults are strict
	/// mode on, quoting off, delimiters '[' and ']' and a single space as separator. With these
	/// defaults FormatIdentifier turns Name into [Name]; with strict mode off it leaves Name alone
	/// but turns First Name into [First Name].
	/// </summary>
	public class NameEscaper
	{
		/// <summary>
		/// When true, FormatIdentifier wraps every identifier whether or not it contains a
		/// separator character.
		/// </summary>
		protected internal bool strictMode;

		/// <summary>
		/// When true, ContainsSeparator answers true for every non-empty name, so both Format
		/// methods always wrap.
		/// </summary>
		protected internal bool quoting;

        // <summary>
        // Identifier dividers.
        // </summary>
        protected internal char[] delimiters;

		/// <summary>
		/// Each character of this string counts as a separator on its own, since ContainsSeparator
		/// splits it into characters.
		/// </summary>
		protected internal string separator;

		public void SetQuoting(bool a)
		{
			this.quoting = a;
		}

		public bool IsQuoting()
		{
			bool result = this.quoting;
			return result;
		}

		// <summary>
		// Get identifier dividers.
		// </summary>
		public char[] GetDelimiters()
		{
			char[] result = this.delimiters;
			return result;
		}

		// <summary>
		// Set identifier dividers.
		// </summary>
		public void SetDelimiters(char[] a)
		{
			// The array needs at least two characters, because the wrapping code reads elements 0
			// and 1 without checking the length.
			this.delimiters = a;
		}

		public string GetSeparator()
		{
			string result = this.separator;
			return result;
		}

		public void SetSeparator(string a)
		{
			this.separator = a;
		}

		public void SetStrict(bool a)
		{
			this.strictMode = a;
		}

		public bool IsStrict()
		{
			bool result = this.strictMode;
			return result;
		}

		// <summary>
		// Wrap the specified identifier with identifier dividers if needed.
		// </summary>
		public virtual string FormatIdentifier(string a)
		{
			string result = a;
			bool flag = !this.ContainsSeparator(result) && !this.strictMode;
			if (!flag)
			{
				result = this.WrapWithDelimiters(result, this.delimiters);
			}
			return result;
		}

		/// <summary>
		/// Unlike FormatIdentifier, ignores strict mode and wraps only when a separator character
		/// is present or quoting is on.
		/// </summary>
		public virtual string FormatValue(string a)
		{
			string result = a;
			bool flag = !this.ContainsSeparator(result);
			if (!flag)
			{
				object joined = Asn1BitString.JoinValues<object, object, object>(this.delimiters[0], result, this.delimiters[1], 21, 117);
				result = joined as string;
			}
			return result;
		}

		/// <summary>
		/// Throws a BusException for a null or empty name, so both Format methods reject empty
		/// input; otherwise returns on the first separator character found.
		/// </summary>
		protected internal virtual bool ContainsSeparator(string a)
		{
			bool flag = a == null || EncodeStream.GetStringLength<string>(a, 105, 94) == 0;
			bool result;
			if (flag)
			{
				throw new BusException("identifier: Identifier name not specified in query.");
			}
			flag = this.quoting;
			if (flag)
			{
				result = true;
			}
			else
			{
				object chars = ConfigKeys5.ConvertToChars<string>(this.separator, 892, 785);
				int i = 0;
				while (i < (chars as char[]).Length)
				{
					flag = (SocketSupport.IndexOfChar<string>(a, (chars as char[])[i], 756, 690) != -1);
					if (flag)
					{
						result = true;
						return result;
					}
					i++;
				}
				result = false;
			}
			return result;
		}

		// <summary>
		// Wrap an identifier.
		// </summary>
		protected virtual string WrapWithDelimiters(string a, char[] f)
		{
			object result = Asn1BitString.JoinValues<object, object, object>(f[0], a, f[1], 276, 372);
			return result as string;
		}

        /// <summary>
        /// Returns its argument unchanged; being virtual, it lets a subclass put its own text
        /// transformation in its place.
        /// </summary>
        public virtual string CopyText(string a)
        {
            string result = a;
            return result;
        }

        public NameEscaper()
        {
            this.strictMode = true;
            this.quoting = false;
            object chars = new char[2];
            ((char[])chars)[0] = '[';
            ((char[])chars)[1] = ']';
            this.delimiters = (char[])chars;
            this.separator = " ";
        }
	}

	/// <summary>
	/// Keeps an INI document in memory as an ordered list of ConfigFile sections plus a table from
	/// the EncodeValue form of each section name to its list position. Every lookup goes through
	/// that table, so table and list must change together. Position 0 starts with the unnamed
	/// section, keyed by the empty string, which receives lines read before the first header.
	/// </summary>
	internal class IniFile
	{
		/// <summary>
		/// Maps the encoded section name to the position of that section in sections.Items;
		/// RemoveSection keeps the positions contiguous.
		/// </summary>
		private TypedTable<string, int> sectionIndex;

		private ZipWriterAdapter2.EntryCache sections;

		/// <summary>
		/// Registers the empty key before adding, so the unnamed section gets position 0 from the
		/// count of the still-empty list.
		/// </summary>
		public IniFile()
		{
			this.sectionIndex = new TypedTable<string, int>();
			object obj = new TypedList<ConfigFile>();
			this.sections.Items = (obj as TypedList<ConfigFile>);
			this.sectionIndex.Put("", this.sections.Items.CountItems());
			SessionHandler.CollectState<ArrayList, object>(this.sections.Items, new ConfigFile(null), 669, 760);
		}

		/// <summary>
		/// Lists section names in stored order, starting with the name of the unnamed section at
		/// position 0.
		/// </summary>
		public TypedList<string> GetSectionNames()
		{
			object obj = new TypedList<string>();
			int i = 0;
			while (i < this.sections.Items.CountItems())
			{
				SessionHandler.CollectState<ArrayList, object>(obj as TypedList<string>, this.sections.Items.PeekAt(i).GetText(), 41, 76);
				i++;
			}
			return (TypedList<string>)obj;
		}

		public TypedList<string> GetValues(string a)
		{
			return this.GetValues(a, null) as TypedList<string>;
		}

		/// <summary>
		/// A null section name means the unnamed section. Returns null for an unknown section;
		/// otherwise the section's FindValues with the filter f decides, and the one-argument
		/// overload passes f as null.
		/// </summary>
		public TypedList<string> GetValues(string a, string f)
		{
			bool flag = a == null;
			if (flag)
			{
				a = "";
			}
			a = TransferEventsBase.EncodeValue<string>(a, 'ɛ', 576);
			flag = SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(this.sectionIndex, a, 467, 'ƈ');
			object result;
			if (!flag)
			{
				result = null;
			}
			else
			{
				result = this.sections.Items.PeekAt(this.sectionIndex.Get(a)).FindValues(f);
			}
			return (TypedList<string>)result;
		}

		public bool HasSection(string a)
		{
			bool flag = a == null;
			if (flag)
			{
				a = "";
			}
			bool result = SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(this.sectionIndex, TransferEventsBase.EncodeValue<string>(a, 'Ö', 205), 550, 'ɽ');
			return result;
		}

		/// <summary>
		/// Returns false for an unknown section without looking at the key; otherwise the section's
		/// own HasKey decides.
		/// </summary>
		public bool HasKey(string a, string f)
		{
			bool flag = a == null;
			if (flag)
			{
				a = "";
			}
			a = TransferEventsBase.EncodeValue<string>(a, '̀', 859);
			flag = SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(this.sectionIndex, a, 423, 'Ǽ');
			bool result;
			if (!flag)
			{
				result = false;
			}
			else
			{
				result = this.sections.Items.PeekAt(this.sectionIndex.Get(a)).HasKey(f);
			}
			return result;
		}

		public string GetValue(string a, string f)
		{
			bool flag = a == null;
			if (flag)
			{
				a = "";
			}
			a = TransferEventsBase.EncodeValue<string>(a, 'ƽ', 422);
			flag = SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(this.sectionIndex, a, 902, 'ϝ');
			object result;
			if (!flag)
			{
				result = null;
			}
			else
			{
				result = this.sections.Items.PeekAt(this.sectionIndex.Get(a)).GetValue(f);
			}
			return (string)result;
		}

		/// <summary>
		/// Looks the section up by its encoded name but creates it with the name as given. A
		/// missing section is created only when w is not null, recording the list count before the
		/// add as its position; with w null and no such section the call does nothing.
		/// </summary>
		public void SetValue(string a, string f, string w)
		{
			bool flag = a == null;
			if (flag)
			{
				a = "";
			}
			string key = TransferEventsBase.EncodeValue<string>(a, 'Ǟ', 453);
			object obj = null;
			flag = SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(this.sectionIndex, key, 531, 'Ɉ');
			if (!flag)
			{
				flag = (w != null);
				if (flag)
				{
					obj = new ConfigFile(a);
					this.sectionIndex.Put(key, this.sections.Items.CountItems());
					SessionHandler.CollectState<ArrayList, object>(this.sections.Items, obj as ConfigFile, 246, 147);
				}
			}
			else
			{
				obj = this.sections.Items.PeekAt(this.sectionIndex.Get(key));
			}
			flag = (obj as ConfigFile != null);
			if (flag)
			{
				((ConfigFile)obj).SetValue(f, w);
			}
		}

		/// <summary>
		/// Passes null as the value, so it never creates a section; what null means for an existing
		/// section is up to ConfigFile.SetValue.
		/// </summary>
		public void SetValue(string a, string f)
		{
			this.SetValue(a, f, null);
		}

		/// <summary>
		/// Removes the section, then shifts every position above the removed one down by one so the
		/// table stays in step with the list. With sections at 0, 1, 2 and 3 and position 1
		/// removed, the former 2 and 3 become 1 and 2 while 0 stays.
		/// </summary>
		public void RemoveSection(string a)
		{
			bool flag = a == null;
			if (flag)
			{
				a = "";
			}
			a = TransferEventsBase.EncodeValue<string>(a, 'ɬ', 631);
			flag = SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(this.sectionIndex, a, 25, 'B');
			if (flag)
			{
				int removed = this.sectionIndex.Get(a);
				this.sectionIndex.RemoveAndGet(a);
				this.sections.Items.RemoveIndex(removed);
				object obj = FileUtils.CopyMap<string, int>(this.sectionIndex);
				while ((obj as ListCursor).HasNext())
				{
					string key = (string)((ListCursor)obj).Next();
					int index = this.sectionIndex.Get(key);
					flag = (index <= removed);
					if (!flag)
					{
						this.sectionIndex.Put(key, index - 1);
					}
				}
			}
		}

		/// <summary>
		/// Adds f to the section through ConfigFile.AddComment, creating the section when missing;
		/// a null f is ignored before any section is created.
		/// </summary>
		public void SetItem(string a, string f)
		{
			bool flag = f == null;
			if (!flag)
			{
				flag = a == null;
				if (flag)
				{
					a = "";
				}
				string key = TransferEventsBase.EncodeValue<string>(a, 'h', 115);
				object obj = null;
				flag = SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(this.sectionIndex, key, 894, '̥');
				if (!flag)
				{
					obj = new ConfigFile(a);
					this.sectionIndex.Put(key, this.sections.Items.CountItems());
					SessionHandler.CollectState<ArrayList, object>(this.sections.Items, (ConfigFile)obj, 825, 860);
				}
				else
				{
					obj = this.sections.Items.PeekAt(this.sectionIndex.Get(key));
				}
				flag = (obj as ConfigFile != null);
				if (flag)
				{
					(obj as ConfigFile).AddComment(f);
				}
			}
		}

		public void Save(string a)
		{
			this.Save(null, a);
		}

		/// <summary>
		/// Without a context the file is opened with ArchiveWriter2, with one through
		/// FileUtils.OpenWriteStream with the flag true. A FileNotFoundException while opening
		/// becomes a BusException.
		/// </summary>
		public void Save(MelmeTro.RSBContext a, string f)
		{
			bool flag = FileUtils.IsNullOrEmpty(f);
			if (flag)
			{
				throw new BusException("Filename must be set.");
			}
			object obj = null;
			flag = (a == null);
			if (flag)
			{
				try
				{
					obj = new ArchiveWriter2(f);
				}
				catch (FileNotFoundException ex)
				{
					throw new BusException(PathAndCryptoSupport.JoinPaths<string, string>("Cannot open file: ", FileUtils.ExceptionMessage(ex), 345, 382));
				}
			}
			else
			{
				obj = (InputStream)FileUtils.OpenWriteStream(a, f, true);
			}
			try
			{
				this.Write((InputStream)obj);
			}
			finally
			{
				// The stream is closed even when Write throws; an IOException from Close is
				// swallowed so it does not take the place of the original error.
				flag = (obj as InputStream != null);
				if (flag)
				{
					try
					{
						((InputStream)obj).Close();
					}
					catch (IOException)
					{
					}
				}
			}
		}

		/// <summary>
		/// Writes each section's Serialize text as UTF-8 in list order, so the unnamed section
		/// comes first; an IOException while writing becomes a BusException carrying its message.
		/// </summary>
		internal void Write(InputStream a)
		{
			bool flag = a == null;
			if (flag)
			{
				throw new BusException("OutputStream is null.");
			}
			int i = 0;
			while (i < this.sections.Items.CountItems())
			{
				object obj = FileUtils.GetEncodedBytes(this.sections.Items.PeekAt(i).Serialize(), "utf-8");
				flag = (obj as byte[] != null);
				if (flag)
				{
					try
					{
						a.Write(obj as byte[]);
					}
					catch (IOException ex)
					{
						throw new BusException(PathAndCryptoSupport.JoinPaths<string, string>("Write error: ", FileUtils.ExceptionMessage(ex), 781, 810));
					}
				}
				i++;
			}
		}

		public static IniFile Load(string a)
		{
			return IniFile.Load(null, a) as IniFile;
		}

		/// <summary>
		/// Checks for an empty name and for the file's existence before opening, so those cases
		/// raise a BusException with their own messages. Without a context a FileReader is used,
		/// with one FileUtils.OpenRead.
		/// </summary>
		public static IniFile Load(MelmeTro.RSBContext a, string f)
		{
			bool flag = FileUtils.IsNullOrEmpty(f);
			if (flag)
			{
				throw new BusException("Filename must be set.");
			}
			flag = !FileUtils.FileExists(f);
			if (flag)
			{
				throw new BusException(TransferPump.ReplaceText<string, string, string>("\"", f, "\" is not exist.", 'ï', 'ä'));
			}
			object obj = null;
			flag = (a == null);
			if (flag)
			{
				try
				{
					obj = new FileReader(f);
				}
				catch (FileNotFoundException ex)
				{
					throw new BusException(PathAndCryptoSupport.JoinPaths<string, string>("Cannot open file: ", FileUtils.ExceptionMessage(ex), 668, 699));
				}
			}
			else
			{
				obj = (InputStream)FileUtils.OpenRead(a, f);
			}
			return IniFile.Read(obj as InputStream) as IniFile;
		}

		/// <summary>
		/// Decodes the whole stream as UTF-8, splits it on line feeds and trims each line. A line
		/// that starts with [ and ends with ] opens a new section named by the text between the
		/// brackets; every other line goes to the current section's ParseLine, beginning with the
		/// unnamed section at position 0.
		/// </summary>
		internal static IniFile Read(InputStream a)
		{
			bool flag = a == null;
			if (flag)
			{
				throw new BusException("InputStream is null.");
			}
			object obj = new IniFile();
			string text = FileUtils.DecodeBytes(FileUtils.ReadStreamBytes(a), "utf-8");
			string[] lines = FileUtils.SplitByString(text, false, "\n");
			object section = (obj as IniFile).sections.Items.PeekAt(0);
			int num = 0;
			while (num < lines.Length)
			{
				string line = FileUtils.TrimOrEmpty(lines[num]);
				flag = (TextHelper2.Matches<string, string>(line, "[", 555, 531) && MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(line, "]", 773, '̘'));
				if (flag)
				{
					// A repeated header adds a second section and the table entry then points to
					// the later one, so lookups reach only that copy while both stay in the list.
					string name = TextCodec.Substring(line, 1, EncodeStream.GetStringLength<string>(line, 195, 244) - 1);
					section = new ConfigFile(name);
					((IniFile)obj).sectionIndex.Put(TransferEventsBase.EncodeValue<string>(name, 'ē', 264), ((IniFile)obj).sections.Items.CountItems());
					SessionHandler.CollectState<ArrayList, object>((obj as IniFile).sections.Items, section as ConfigFile, 746, 655);
				}
				else
				{
					((ConfigFile)section).ParseLine(line);
				}
				num++;
			}
			return obj as IniFile;
		}

		/// <summary>
		/// Produces a value that can stand on an INI line; null or empty gives an empty string. The
		/// value is wrapped in double quotes when it has white space at either end or holds any of
		/// ; # = : " or ', so a=b becomes "a=b".
		/// </summary>
		public static string Escape(string a)
		{
			bool flag = FileUtils.IsNullOrEmpty(a);
			object result;
			if (flag)
			{
				result = "";
			}
			else
			{
				char c = '\0';
				object obj = new TextBuilder();
				// A difference between the trimmed and the full length means white space at one
				// end, which the quotes preserve.
				bool quote = EncodeStream.GetStringLength<string>(FileUtils.TrimOrEmpty(a), 510, 457) != EncodeStream.GetStringLength<string>(a, 653, 698);
				flag = quote || (!Extensions.MatchesValue<string, string>(a, ";", 711, 720) && !Extensions.MatchesValue<string, string>(a, "#", 891, 876) && !Extensions.MatchesValue<string, string>(a, "=", 418, 437) && !Extensions.MatchesValue<string, string>(a, ":", 258, 277) && !Extensions.MatchesValue<string, string>(a, "\"", 473, 462) && !Extensions.MatchesValue<string, string>(a, "'", 918, 897));
				if (!flag)
				{
					quote = true;
				}
				if (quote)
				{
					(obj as TextBuilder).Append('"');
				}
				int i = 0;
				while (i < a.Length)
				{
					c = DotStuffedReader.CharAt<string>(a, i, '˹', 745);
					switch (c)
					{
					// A double quote gets a backslash only inside quotes; since any double quote
					// in the value forces quoting, the unquoted branch is never taken here.
					case '"':
						if (quote)
						{
							(obj as TextBuilder).Append('\\');
						}
						(obj as TextBuilder).Append(c);
						break;
					case '\\':
						(obj as TextBuilder).Append("\\\\");
						break;
					case '\b':
						(obj as TextBuilder).Append("\\b");
						break;
					case '\t':
						(obj as TextBuilder).Append("\\t");
						break;
					case '\n':
						(obj as TextBuilder).Append("\\n");
						break;
					case '\f':
						(obj as TextBuilder).Append("\\f");
						break;
					case '\r':
						(obj as TextBuilder).Append("\\r");
						break;
					case '\0':
						(obj as TextBuilder).Append("\\0");
						break;
					default:
						// Characters below space, U+0080 to U+009F and U+2000 to U+20FF are
						// written as \x followed by exactly four hex digits.
						bool printable = c >= ' ' && (c < '\u0080' || c >= '\u00a0') && (c < '\u2000' || c >= '\u2100');
						if (!printable)
						{
							// Prefixing three zeros and keeping the last four characters pads
							// short hex forms: for U+0085, 85 becomes 00085 and then 0085, giving
							// \x0085.
							string hex = PathAndCryptoSupport.JoinPaths<string, string>("000", FileUtils.FormatHex(c, 4, false), 998, 961);
							(obj as TextBuilder).Append(PathAndCryptoSupport.JoinPaths<string, string>("\\x", TextCodec.TailOfString(hex, EncodeStream.GetStringLength<string>(hex, 25, 46) - 4), 491, 460));
						}
						else
						{
							(obj as TextBuilder).Append(c);
						}
						break;
					}
					i++;
				}
				if (quote)
				{
					(obj as TextBuilder).Append('"');
				}
				result = (obj as TextBuilder).ToString();
			}
			return (string)result;
		}

		/// <summary>
		/// Reverses Escape: matching outer double or single quotes are removed, the known backslash
		/// sequences are decoded, and a backslash before any other character is kept as typed.
		/// </summary>
		public static string Unescape(string a)
		{
			object obj = new TextBuilder();
			bool flag = !(a == null);
			object result;
			if (flag)
			{
				flag = ((TextHelper2.Matches<string, string>(a, "\"", 332, 372) && MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(a, "\"", 188, '¡')) || (TextHelper2.Matches<string, string>(a, "'", 793, 801) && MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(a, "'", 719, '˒')));
				if (flag)
				{
					a = TextCodec.Substring(a, 1, EncodeStream.GetStringLength<string>(a, 603, 620) - 1);
				}
				int i = 0;
				while (i < a.Length)
				{
					char c = DotStuffedReader.CharAt<string>(a, i, '˽', 749);
					bool handled = false;
					// A backslash in the last position has no following character, so it falls
					// through and is copied literally.
					flag = (c == '\\' && i < EncodeStream.GetStringLength<string>(a, 799, 808) - 1);
					if (flag)
					{
						char next = DotStuffedReader.CharAt<string>(a, i + 1, 'Ǳ', 481);
						handled = true;
						switch (next)
						{
						case '"':
						case '#':
						case '\'':
						case ':':
						case ';':
						case '=':
						case '\\':
							(obj as TextBuilder).Append(next);
							i++;
							break;
						case '0':
							(obj as TextBuilder).Append('\0');
							i++;
							break;
						case 'b':
							(obj as TextBuilder).Append('\b');
							i++;
							break;
						case 'f':
							(obj as TextBuilder).Append('\f');
							i++;
							break;
						case 'n':
							(obj as TextBuilder).Append('\n');
							i++;
							break;
						case 'r':
							(obj as TextBuilder).Append('\r');
							i++;
							break;
						case 't':
							(obj as TextBuilder).Append('\t');
							i++;
							break;
						default:
							handled = false;
							// \x needs four more characters after the x, so i must be below length
							// minus 5. For \x0041 (length 6) at i = 0 the test 0 < 1 passes and
							// the digits give 0x41, the letter A. If any digit is not hex, the
							// backslash is copied and the x is handled on the next pass.
							if (next == 'x' && i < EncodeStream.GetStringLength<string>(a, 866, 853) - 5)
							{
								char c1 = DotStuffedReader.CharAt<string>(a, i + 2, 'ʁ', 657);
								char c2 = DotStuffedReader.CharAt<string>(a, i + 3, 'ƕ', 389);
								char c3 = DotStuffedReader.CharAt<string>(a, i + 4, '˜', 716);
								char c4 = DotStuffedReader.CharAt<string>(a, i + 5, 'ϕ', 965);
								flag = (!IniFile.IsHexDigit(c1) || !IniFile.IsHexDigit(c2) || !IniFile.IsHexDigit(c3) || !IniFile.IsHexDigit(c4));
								if (!flag)
								{
									char value = (char)((IniFile.HexValue(c1) << 12) + (IniFile.HexValue(c2) << 8) + (IniFile.HexValue(c3) << 4) + IniFile.HexValue(c4));
									(obj as TextBuilder).Append(value);
									// Together with the i++ at the end of the loop this skips all
									// six characters of the sequence.
									i += 5;
									handled = true;
								}
							}
							break;
						}
					}
					if (!handled)
					{
						(obj as TextBuilder).Append(c);
					}
					i++;
				}
				result = (obj as TextBuilder).ToString();
			}
			else
			{
				// For null input the result is whatever EdiHelpers.FormatAsString gives for the
				// empty builder.
				result = EdiHelpers.FormatAsString<object>((TextBuilder)obj, 'ò', 180);
			}
			return result as string;
		}

		private static bool IsHexDigit(char a)
		{
			return (a >= '0' && a <= '9') || (a >= 'A' && a <= 'F') || (a >= 'a' && a <= 'f');
		}

		/// <summary>
		/// Maps a hex digit to 0 to 15: subtracting 48 fixes '0' to '9', lowercase letters drop a
		/// further 32 to line up with uppercase, and values above 9 drop 7 more. For 'b' (98): 50,
		/// then 18, then 11; for 'B' (66): 18, then 11. Call only after IsHexDigit has accepted the
		/// character.
		/// </summary>
		private static int HexValue(char a)
		{
			int num = a - 48;
			bool flag = a >= 'a' && a <= 'f';
			if (flag)
			{
				num = num - 32;
			}
			flag = (num > 9);
			if (flag)
			{
				num = num - 7;
			}
			return num;
		}
	}

	/// <summary>
	/// Tokens of INI syntax: the section brackets, the ; and # markers, and the = and : separators.
	/// </summary>
	internal sealed class SyntaxTokens
	{
		public const string OpenBracket = "[";

		public const string CloseBracket = "]";

		public const string Semicolon = ";";

		public const string Hash = "#";

		public const char Equals = '=';

		public const char Colon = ':';
	}
}
