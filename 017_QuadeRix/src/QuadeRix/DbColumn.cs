/*
 * Describes one column of a table row and holds its value as bytes, with an optional decoded text
 * copy. Init records the layout (name, type code, maximum length, format, offset, size, Unicode
 * flag) and sets Index2 to -1. SetValue calls Init and then, when asked to convert, turns native
 * bytes into an encoded text form chosen by the type code; it uses the SapRfcNative object for BCD
 * values and to decide whether to keep the text. SetRawBytes checks caller-supplied values, and
 * the string and slice setters all pass through it.
 */
using MelmeTro;
using MelmeTro.BeldeVio;
namespace QuadeRix
{
	internal sealed class DbColumn : EdiNodeBase
	{
		private const int TypeInt = 8;

		private const int TypeInt2 = 9;

		private const int TypeInt1 = 10;

		private const int TypeFloat = 7;

		private const int TypeChar = 0;

		private const int TypeXml = 28;

		private const int TypeString = 29;

		private const int TypeXString = 30;

		private const int TypeBcd = 2;

		private const int TypeDate = 1;

		private const int TypeTime = 3;

		private const int TypeNum = 6;

		/// <summary>
		/// A MaxLength below 0, such as this -1, turns off every truncation and length check in
		/// SetValue and SetRawBytes.
		/// </summary>
		private const int NoLimit = -1;

		public int ColumnType;

		public int MaxLength;

		public int Format;

		public int Offset2;

		public int Size2;

		public int Index2;

		public bool IsUnicode;

		/// <summary>
		/// Makes a shallow copy, so Data3 is the same array in both objects.
		/// </summary>
		public object GetFrameworkLabel()
		{
			object result = MemberwiseClone();
			return result;
		}

		public string Name5 = "";

		/// <summary>
		/// Starts empty; SetValue leaves it unchanged when the incoming data is empty or has the
		/// wrong width for a numeric type.
		/// </summary>
		public byte[] Data3 = new byte[0];

		public string Text2 = "";

		public DbColumn()
		{
			Name5 = "";
			ColumnType = 0;
			MaxLength = 0;
			Format = 0;
			IsUnicode = false;
			Offset2 = 0;
			Size2 = 0;
		}

		public DbColumn(string name, int maxLength, int columnType, int format, int offset, int size, bool isUnicode)
		{
			Init(name, maxLength, columnType, format, offset, size, isUnicode);
		}

		public DbColumn(string name, int maxLength, int columnType, int format, int offset, int size, bool isUnicode, byte[] data, SapRfcNative native, bool convert)
		{
			// Runs the full SetValue path, and its return code is lost.
			SetValue(name, maxLength, columnType, format, offset, size, isUnicode, data, native, convert);
		}

		public int Init(string name, int maxLength, int columnType, int format, int offset, int size, bool isUnicode)
		{
			Name5 = name;
			ColumnType = columnType;
			MaxLength = maxLength;
			Format = format;
			Offset2 = offset;
			IsUnicode = isUnicode;
			Index2 = -1;
			Size2 = size;
			int result = 0;
			return result;
		}

		public int SetValue(string name, int maxLength, int columnType, int format, int offset, int size, bool isUnicode, byte[] data, SapRfcNative native, bool convert)
		{
			Init(name, maxLength, columnType, format, offset, size, isUnicode);
			// Reading data.Length on a null array throws NullReferenceException before any
			// conversion takes place.
			int num = data.Length;
			object connection;
			bool keepText;
			string text;
			byte[] buffer;
			int result;
			if (num == 0)
			{
				result = 0;
			}
			else
			{
				if (!convert)
				{
					// Keeps the caller's array itself, so later changes to that array show through
					// GetData.
					Data3 = data;
					result = 0;
				}
				else
				{
					// Fixed-width numbers convert only when the byte count matches: 4 bytes for
					// type 8, 2 for type 9, 1 for type 10 and 8 for type 7. Any other length
					// returns 0 and leaves Data3 unchanged.
					if (columnType != 8)
					{
						if (columnType != 9)
						{
							if (columnType != 10)
							{
								if (columnType != 7)
								{
									if (columnType == 0 || columnType == 29 || columnType == 28 || columnType == 1 || columnType == 3)
									{
										connection = native;
										// The cast goes through object, so a SapRfcNative that is
										// not an RfcConnection throws InvalidCastException here.
										// The returned bool decides whether Text2 also receives
										// the decoded text.
										keepText = ((RfcConnection)connection).GetSyncObject();
										if (!isUnicode)
										{
											// For example, 10 bytes with a maxLength of 6 keep the
											// first 6, and Text2 is decoded from those 6 bytes
											// before the trimming step below.
											if (maxLength >= 0)
											{
												data = EncodingHelper.SliceBytes(data, 0, num > maxLength ? maxLength : num);
											}
											if (keepText)
											{
												Text2 = EncodingHelper.DecodeBytesToText(data);
											}
											Data3 = EndianConverter.TrimTrailingSpaces(data);
										}
										else
										{
											// The Unicode path decodes all the bytes and ignores
											// maxLength. Text2 gets the untrimmed text, and Data3
											// gets the trimmed text re-encoded with EncodeDefault.
											text = EndianConverter.DecodeString(data, 0, num, isUnicode);
											if (keepText)
											{
												Text2 = text;
											}
											Data3 = EncodingHelper.EncodeDefault(EndianConverter.TrimString(text));
										}
										result = 0;
									}
									else if (columnType == 6)
									{
										text = EndianConverter.DecodeString(data, 0, num, isUnicode);
										// Each pass drops one leading character while the Matches
										// test on "0" holds; the loop stops once GetStringLength
										// reports 1 or less.
										while (TextHelper2.Matches(text, "0", 974, 1014) && EncodeStream.GetStringLength(text, 54, 1) > 1)
										{
											text = EncodingHelper.SubstringFrom(text, 1);
										}
										Data3 = EncodingHelper.EncodeDefault(text);
										result = 0;
									}
									else if (columnType == 2)
									{
										// The native layer expands the BCD value into a fixed
										// 128-byte buffer, and all of it is decoded before
										// EnumParser.TrimText runs.
										buffer = new byte[128];
										native.ConvertBcdToChar(data, data.Length, offset, buffer, 128);
										text = EndianConverter.DecodeString(buffer, 0, 128, isUnicode);
										text = EnumParser.TrimText(text, 444, 438);
										Data3 = EncodingHelper.EncodeDefault(text);
										result = 0;
									}
									else
									{
										// Type codes not listed above, such as 30, keep the raw
										// bytes, cut to maxLength when maxLength is 0 or more.
										Data3 = EncodingHelper.SliceBytes(data, 0, maxLength >= 0 && num > maxLength ? maxLength : num);
										result = 0;
									}
								}
								else
								{
									if (num != 8)
									{
										result = 0;
									}
									else
									{
										// The double is read, formatted with NowFunction.ToText
										// and stored as encoded text rather than as 8 raw bytes.
										Data3 = EncodingHelper.EncodeDefault(NowFunction.ToText(EndianConverter.ReadDouble(data), 639, 566));
										result = 0;
									}
								}
							}
							else
							{
								if (num != 1)
								{
									result = 0;
								}
								else
								{
									Data3 = EncodingHelper.EncodePlatformText(MelmeTro.BeldeVio.Profile.ToStringOf("", EndianConverter.ReadByte(data), 859, 854));
									result = 0;
								}
							}
						}
						else
						{
							if (num != 2)
							{
								result = 0;
							}
							else
							{
								Data3 = EncodingHelper.EncodePlatformText(MelmeTro.BeldeVio.Profile.ToStringOf("", EndianConverter.ReadInt16(data, Format, isUnicode), 268, 257));
								result = 0;
							}
						}
					}
					else
					{
						if (num != 4)
						{
							result = 0;
						}
						else
						{
							Data3 = EncodingHelper.EncodePlatformText(MelmeTro.BeldeVio.Profile.ToStringOf("", EndianConverter.ReadInt32(data, Format, isUnicode), 114, 127));
							result = 0;
						}
					}
				}
			}
			return result;
		}

		public string GetName()
		{
			string result = Name5;
			return result;
		}

		public int GetNameLength()
		{
			int result = EncodeStream.GetStringLength(Name5, 183, 128);
			return result;
		}

		public int GetColumnType()
		{
			int result = ColumnType;
			return result;
		}

		public int GetMaxLength()
		{
			int result = MaxLength;
			return result;
		}

		/// <summary>
		/// Returns Format, the value SetValue passes to the Int16 and Int32 readers.
		/// </summary>
		public int GetOsMajorVersion()
		{
			int result = Format;
			return result;
		}

		public int SetFormat(int value)
		{
			Format = value;
			int result = 0;
			return result;
		}

		public int GetSize()
		{
			int result = Size2;
			return result;
		}

		public int SetSize(int value)
		{
			Size2 = value;
			int result = 0;
			return result;
		}

		public bool GetIsUnicode()
		{
			bool result = IsUnicode;
			return result;
		}

		public int SetIsUnicode(bool value)
		{
			IsUnicode = value;
			int result = 0;
			return result;
		}

		public int GetOffset()
		{
			int result = Offset2;
			return result;
		}

		public int SetOffset(int value)
		{
			Offset2 = value;
			int result = 0;
			return result;
		}

		public int GetIndex()
		{
			int result = Index2;
			return result;
		}

		public int SetIndex(int value)
		{
			Index2 = value;
			int result = 0;
			return result;
		}

		/// <summary>
		/// Returns the stored array itself, not a copy.
		/// </summary>
		public byte[] GetData()
		{
			byte[] result = Data3;
			return result;
		}

		public string GetDataString()
		{
			string result = EncodingHelper.DecodeBytesToText(Data3);
			return result;
		}

		public string GetTextValue()
		{
			string result = Text2;
			return result;
		}

		public void SetText(string value)
		{
			Text2 = value;
		}

		public int SetName(string value)
		{
			Name5 = value;
			int result = 0;
			return result;
		}

		/// <summary>
		/// Empty input is stored as an empty slice and accepted for every type code.
		/// </summary>
		public int SetRawBytes(byte[] value)
		{
			int num = value.Length;
			if (num == 0)
			{
				Data3 = EncodingHelper.SliceBytes(value, 0, num);
				return 0;
			}
			int num2 = 0;
			int type = GetColumnType();
			switch (type)
			{
			case 8:
			case 9:
			case 10:
			{
				// Integer types accept one optional leading '+' or '-' followed by ASCII digits:
				// "-42" passes, while "4.2" or " 42" throws with code -1.
				num2 = 0;
				if (value[num2] == 43 || value[num2] == 45)
				{
					num2++;
				}
				while (num2 < num)
				{
					if (value[num2] < 48 || value[num2] > 57)
					{
						throw new ConnectionException(-1, "This column may only contain integer data.");
					}
					num2++;
				}
				break;
			}
			case 7:
			case 2:
			case 5:
				// Type codes 7, 2 and 5 are stored without any check.
				break;
			default:
				// Text types 0, 28, 29 and 30 are never checked against MaxLength. Any other type
				// throws when MaxLength is 0 or more and the value is longer, for example 9 bytes
				// with a MaxLength of 8.
				if (type != 0 && type != 28 && type != 29 && type != 30)
				{
					if (MaxLength >= 0 && num > MaxLength)
					{
						throw new ConnectionException(-1, "Value exceeds maximum length for this column.");
					}
				}
				break;
			}
			// Stores the SliceBytes result over the whole value rather than assigning the caller's
			// array, as SetValue does without convert.
			Data3 = EncodingHelper.SliceBytes(value, 0, num);
			return 0;
		}

		/// <summary>
		/// The text is encoded with EncodeDefault, so the checks apply to the encoded bytes; for
		/// example, a type 8 column accepts "123" but not "12a".
		/// </summary>
		public int SetDataFromString(string value)
		{
			int result = SetRawBytes(EncodingHelper.EncodeDefault(value));
			return result;
		}

		public int SetTextData(string value, int length)
		{
			int result = SetRawBytes(EncodingHelper.EncodeDefault(value));
			return result;
		}

		/// <summary>
		/// Only the count bytes starting at offset are checked and stored.
		/// </summary>
		public int SetRawData(byte[] data, int offset, int count)
		{
			int result = SetRawBytes(EncodingHelper.SliceBytes(data, offset, count));
			return result;
		}

		public int SetColumnType(int value)
		{
			ColumnType = value;
			int result = 0;
			return result;
		}

		public int SetMaxLength(int value)
		{
			MaxLength = value;
			int result = 0;
			return result;
		}

		/// <summary>
		/// A plain holder that pairs a DbProviderFactory with a provider name.
		/// </summary>
		internal sealed class ProviderHolder
		{
			internal System.Data.Common.DbProviderFactory ProviderFactory;

			internal string ProviderName;

			internal ProviderHolder()
			{
			}
		}
	}
}
