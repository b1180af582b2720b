using System;

namespace QuadeRix
{
	//----------------------------------------------------------------------------
	//
	// class NasCharacter - Utilities for basic character and value conversion.
	//
	//----------------------------------------------------------------------------
	internal sealed class ValueConverter
	{
		/// <summary>
		/// Checks whether the value is a line feed or carriage return.
		/// </summary>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool IsNewLineChar(int b)
		{
			// Only the low 8 bits are checked, so 266 (0x10A) is treated as 10, a line feed.
			bool retVal = IsNewLine((byte)(b & 0xFF));

			return retVal;
		}

		/// <summary>
		/// Checks whether the byte is a line feed or carriage return.
		/// </summary>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool IsNewLine(byte b)
		{
			bool retVal = (b == 10) || (b == 13);

			return retVal;
		}

		// checks for a special character input

		public static bool IsControlChar(int b)
		{
			bool retVal = ContainsByte((byte)(b & 0xFF));

			return retVal;
		}

		/// <summary>
		/// Linear search over WhitespaceBytes; a byte counts as special only when it is in that
		/// table.
		/// </summary>
		public static bool ContainsByte(byte b)
		{
			for (int i = 0; i < PdfConstants.WhitespaceBytes.Length; i++)
			{
				if (b == PdfConstants.WhitespaceBytes[i])
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// This method trims special characters from the ends of a string.
		/// </summary>
		/// <param name="value">String to trim special characters from.</param>
		/// <returns>Original string absent leading and trailing special characters.</returns>
		public static string NormalizeString(string value)
		{
			// Null and empty input come back unchanged, so null stays null.
			if (EncodingHelper.IsNullOrEmpty(value))
			{
				return value;
			}

			return EncodingHelper.TrimCharsFromEnds(value, PdfConstants.WhitespaceBytes);
		}

		/// <summary>
		/// Empty or null text gives the fallback value; text that does not parse throws
		/// ConnectionException 3001 instead of using the fallback.
		/// </summary>
		public static long ParseLong(string value, int alt)
		{
			if (EncodingHelper.IsNullOrEmpty(value))
			{
				return alt;
			}

			long retVal = 0;

			bool b = LongParser.TryParse<string>(value, ref retVal, 186, 254);
			if (!b)
			{
				throw new ConnectionException(3001, $"Error parsing long value [{value}].");
			}

			return retVal;
		}

		public static double ParseDouble(string value, double alt)
		{
			if (EncodingHelper.IsNullOrEmpty(value))
			{
				return alt;
			}

			double retVal = 0;

			bool b = HostUnknownException.TryParseDouble<string, System.IFormatProvider>(value, System.Globalization.NumberStyles.Any, MelmeTro.ExcelOps.Open.GetInvariantCulture('\u0085', '½'), ref retVal, 439, 393);
			if (!b)
			{
				throw new ConnectionException(3001, $"Error parsing double value [{value}].");
			}

			return retVal;
		}
		
		/// <summary>
		/// Same rule as ParseLong: the fallback covers only missing text, never text that fails to
		/// parse.
		/// </summary>
		public static int ParseInt(string value, int alt)
		{
			if (EncodingHelper.IsNullOrEmpty(value))
			{
				return alt;
			}

			int retVal = 0;

			bool b = X12Processor.TryParseInt<string>(value, ref retVal, 'ο', 928);
			if (!b)
			{
				throw new ConnectionException(3001, $"Error parsing int value [{value}].");
			}

			return retVal;
		}

		public static void WriteByteTo(ByteBuffer5 outArray, int intVal)
		{
			outArray.AppendByte((byte)(intVal & 0xFF));
		}

		public static byte[] ToBytes(string value)
		{
			return (byte[])EncodingHelper.TransformWithKey(8, EncodingHelper.EncodeDefault(value));
		}

		public static string FromBytes(byte[] value)
		{
			return (string)EncodingHelper.DecodeBytesToText(EncodingHelper.ProcessWithModeFlag(8, value, true));
		}

		/// <summary>
		/// Pads with leading zeros to numChars, then keeps only the last numChars characters, so 42
		/// with 5 gives "00042" and 123456 with 3 gives "456".
		/// </summary>
		public static string ToPaddedString(long longVal, int numChars)
		{
			string retVal = $"{MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", longVal, 589, 576)}";

			while (retVal.Length < numChars)
				retVal = "0" + retVal;
				
			return (string)EncodingHelper.SubstringFrom(retVal, retVal.Length - numChars);
		}

		/// <summary>
		/// This method converts an integer to a string.
		/// </summary>
		/// <param name="value">Integer to convert.</param>
		/// <returns>String representation.</returns>
		public static string IntToString(int value)
		{
			return value.ToString();
		}

		/// <summary>
		/// This method converts long to a string.
		/// </summary>
		/// <param name="value">Long to convert.</param>
		/// <returns>String representation.</returns>
		public static string LongToString(long value)
		{
			return $"{value}";
		}

		/// <summary>
		/// This method converts double to a string.
		/// </summary>
		/// <param name="value">Double to convert.</param>
		/// <returns>String representation.</returns>
		public static string DoubleToString(double value)
		{
			return $"{value}";
		}

		/// <summary>
		/// This method handles data conversion of some special characters.
		/// </summary>
		/// <param name="value">The string to convert</param>
		/// <returns>The converted string</returns>
		public static string EscapeString(string value)
		{
			if (EncodingHelper.IsNullOrEmpty(value))
			{
				return "";
			}

			TextBuffer3 outBuffer = new TextBuffer3();

			// go through string and convert special characters to printable equivalent
			for (int i = 0; i < value.Length; i++)
			{
				char c = value[i];
				switch (c)
				{
					case '\n':
						outBuffer.AppendString(@"\n");
						break;

					case '\r':
						outBuffer.AppendString(@"\r");
						break;

					case '\t':
						outBuffer.AppendString(@"\t");
						break;

					case '\u0008':
						outBuffer.AppendString(@"\b");
						break;

					case '\u000C':
						outBuffer.AppendString(@"\f");
						break;

					// The backslash is escaped too, so an escaped sequence can be told apart from
					// a literal backslash in the input.
					case '\\':
						outBuffer.AppendString(@"\\");
						break;

					case '(':
						outBuffer.AppendString(@"\(");
						break;
					
					case ')':
						outBuffer.AppendString(@"\)");
						break;

					default:
						outBuffer.AppendChar(c);
						break;
				}
			}

			return outBuffer.ToText();
		}

		public static string GetModeName(int nType)
		{
			switch (nType)
			{
				case 1:
					return "Default";
				case 2:
					return "Steam";
				case 3:
					return "Compatibility";
				default:
					return "Unknown";
			}
		}
	}

	//----------------------------------------------------------------------------
	//
	// class NasCommand
	//
	// Holds an integer value with a flag that makes a stamp value be added to it.
	//
	//----------------------------------------------------------------------------
	internal sealed class NumericOperand : System.ICloneable
	{
		/// <summary>
		/// NumericOperand constructor.
		/// </summary>
		/// <param name="value">Integer value to set.</param>
		/// <param name="testCompatibility">Test for Compatibility?</param>
		public NumericOperand(int value, bool testCompatibility)
		{
			this.val = value;

			this.compatMode = testCompatibility;
		}

		/// <summary>
		/// Gets the integer value of the operand.
		/// </summary>
		public int GetValue()
		{
			int intValue = this.val;

			return intValue;
		}

		public void SetValue(int value)
		{
			this.val = value;
		}

		/// <summary>
		/// With the flag set the stamp is added, e.g. 5 with a stamp of 3 gives 8; without it the
		/// stored value is returned as is.
		/// </summary>
		public int GetAdjusted(int stampAdd)
		{
			int intValue;

			if (!compatMode)
			{
				intValue = this.val;
			}
			else
			{
				intValue = stampAdd + this.val;
			}

			return intValue;
		}

		/// <summary>
		/// Gets whether the stamp value is added to the operand.
		/// </summary>
		public bool IsFlagged()
		{
			bool compatValue = compatMode;

			return compatValue;
		}

		public void SetFlagged(bool compatValue)
		{
			compatMode = compatValue;
		}

		/// <summary>
		/// From two given operands the <b>Pick</b> method
		/// determines the one to use.
		/// </summary>
		/// <param name="command">The first operand.</param>
		/// <param name="entryCode">The operand to check against.</param>		
		/// <returns></returns>
		public static NumericOperand Pick
			(NumericOperand command, NumericOperand entryCode, int typeStamp, bool testOnlyTypeStamp)
		{
			bool checkOld;
			bool checkNew;
			
			// if any of the ops are not initialized...
			if (command == NumericOperand.Unset || entryCode == NumericOperand.Unset || entryCode == null) // we can't verify the command
			{
				return command;
			}

			checkOld = command.IsFlagged();

			checkNew = entryCode.IsFlagged();
			
			// Example: command 10 flagged, entryCode 12 unflagged, stamp 5: 15 is greater than 12,
			// so entryCode is returned.
			int opOld = command.GetValue(), opNew = entryCode.GetValue();

			if (checkOld)
			{
				opOld += typeStamp;	
			}

			if (checkNew)
			{
				opNew += typeStamp;
			}
			
			if (opOld > opNew)
			{
				return entryCode;
			}

			if (opOld == opNew)
			{
				if (!testOnlyTypeStamp)
				{
					return command.IsFlagged() ? entryCode : command;
				}
				else
				{
					return command.IsFlagged() ? command : entryCode;
				}
			}

			// normal
			return command;
		}

		/// <summary>
		/// Two operands that are both set count as the same; otherwise they must be the same instance.
		/// </summary>
		public static bool AreSame(NumericOperand operation1, NumericOperand operation2)
		{
			// Any two operands that are both not Unset count as the same, whatever their values or
			// flags.
			if (operation1 != Unset && operation2 != Unset)
			{
				return true;
			}

			// Comparison is by reference, so only the shared Unset instance matches Unset.
			return operation1 == operation2;
		}

		public object Clone()
		{
			return new NumericOperand(this.val, this.compatMode);
		}

		#region private data
		private int val = 0;
		private bool compatMode = false;
		#endregion

		/// <summary>
		/// Operand used whenever no valid test is wanted.
		/// </summary>
		public static NumericOperand Unset = new NumericOperand(-1, false); // dummy command
	}

	//----------------------------------------------------------------------------
	//
	// class NasTime
	//
	// Collects cell values either from a sheet range or from an array of rows.
	//
	//----------------------------------------------------------------------------
	internal sealed class DataGrid
	{
		/// <summary>
		/// Sheet engine that holds the cells.
		/// </summary>
		private SheetEngine date = null;

		#region private data
		private FormatterLoader.LoaderState params_Renamed = new FormatterLoader.LoaderState();
		#endregion

		/// <summary>
		/// DataGrid constructor.
		/// </summary>
		/// <param name="encodedStringarray">Range of cells to read.</param>
		/// <param name="objTimeDate">Sheet engine that holds the cells.</param>
		public DataGrid(CellRange2 encodedStringarray, SheetEngine objTimeDate)
		{
			DataGrid tmpThis = this;

			object tmpObject = encodedStringarray;

			tmpThis.params_Renamed.Context = (CellRange2)tmpObject;

			date = objTimeDate;
		}

		/// <returns>The sheet engine associated with this instance.
		/// </returns>
		public SheetEngine GetSource()
		{
			SheetEngine retVal = date;

			return retVal;
		}

		public DataGrid(object[][] a_allFiles)
		{
			DataGrid tmpThis = this;

			object[][] tmpObject = a_allFiles;

			tmpThis.params_Renamed.Slots = tmpObject;
		}

		/// <summary>
		/// Row arrays, when present (even empty), take precedence; otherwise cells are read row by
		/// row across the range. With getbodyEntries set, empty non-formula cells are left out.
		/// </summary>
		public object[] ToArray(bool getbodyEntries)
		{
			object[] Renamed_out_array = null;

			int row;
			
			ElementList entries = new ElementList();

			if (params_Renamed.Slots != null)
			{
				object[] iterator_Renamed;

				for (int i_Renamed = 0; i_Renamed < params_Renamed.Slots.Length; i_Renamed++)
				{
					iterator_Renamed = params_Renamed.Slots[i_Renamed];

					entries.AddRange(iterator_Renamed);
				}
			}
			else
			{
				int startRow = params_Renamed.Context.GetFirstRow();
				int endRow = params_Renamed.Context.GetLastRow();

				int startCol;
				int endCol;

				object rawParsedData;
				object tempParsedItem;
				object parsedItem;

				// fill in the entries
				for (row = startRow; row <= endRow; row++)
				{
					startCol = params_Renamed.Context.GetFirstColumn();
					endCol = params_Renamed.Context.GetLastColumn();

					for (int c = startCol; c <= endCol; c++)
					{
						rawParsedData = date.FindCell(params_Renamed.Context.GetSheetIndex(), row, c, false);

						if (rawParsedData is SheetEngine.Cell2 && ((SheetEngine.Cell2)rawParsedData).HasFormula())
						{
							tempParsedItem = ((SheetEngine.Cell2)rawParsedData).Evaluate();

							// Formula results equal to ResultLock are dropped, so the output can
							// hold fewer items than rows times columns.
							if (tempParsedItem == Expression2.ResultLock)
							{
								continue;
							}

							SessionHandler.CollectState<System.Collections.ArrayList, object>(entries, tempParsedItem, 980, 945);
						}
						else
						{
							parsedItem = date.CellTypes.I(params_Renamed.Context.GetSheetIndex(), row, c);

							if (parsedItem == null && getbodyEntries)
							{
								continue;
							}

							SessionHandler.CollectState<System.Collections.ArrayList, object>(entries, parsedItem, 253, 152);
						}
					}
				}
			}

			// convert to array
			Renamed_out_array = new object[entries.GetCount()];
			
			for (int i = 0; i < entries.GetCount(); i++)
			{
				Renamed_out_array[i] = entries.GetAt(i);
			}

			return Renamed_out_array;
		}

		public int GetRowCount()
		{
			int numRows;

			if (params_Renamed.Context != null)
			{
				// Inclusive range, so rows 2 to 4 give 3.
				numRows = params_Renamed.Context.GetLastRow() - params_Renamed.Context.GetFirstRow() + 1;
			}
			else if (params_Renamed.Slots != null)
				numRows = params_Renamed.Slots.Length;
			else
				numRows = 0;

			return numRows;
		}

		public int GetColumnCount()
		{
			int numColumns;

			if (params_Renamed.Context != null)
			{
				numColumns = params_Renamed.Context.GetLastColumn() - params_Renamed.Context.GetFirstColumn() + 1;
			}
			else if (params_Renamed.Slots != null && params_Renamed.Slots.Length > 0)
				numColumns = params_Renamed.Slots[0].Length;
			else
				numColumns = 0;

			return numColumns;
		}

		/// <summary>
		/// True only for the row-array form, even if that array is empty.
		/// </summary>
		public bool HasData()
		{
			bool fromArray = params_Renamed.Slots != null;
			
			return fromArray;
		}

		internal CellRange2 GetCursor()
		{
			CellRange2 retVal = params_Renamed.Context;

			return retVal;
		}

		internal static System.Net.WebResponse FetchResponse<T0>(T0 request, char d, int x) where T0 : System.Net.WebRequest
		{
			return request.GetResponse();
		}
	}
}
