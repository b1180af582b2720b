using System;
using System.Collections;
using System.IO;

namespace QuadeRix
{
	/// <summary>
	/// A PDF object.
	/// </summary>
	internal sealed class PdfObject
	{
		/// <summary>
		/// Unknown object type. An object has this type while it is being parsed.
		/// </summary>
		public const int TypeUnknown = 0;

		/// <summary>
		/// A boolean object that has a true or false value.
		/// </summary>
		public const int TypeBoolean = 1;

		/// <summary>
		/// A number object with an integer or real value.
		/// </summary>
		public const int TypeNumeric = 2;

		/// <summary>
		/// A string object, either literal or hexadecimal.
		/// </summary>
		public const int TypeString = 3;

		/// <summary>
		/// A name object.
		/// </summary>
		public const int TypeName = 4;

		/// <summary>
		/// An array object holding other PDF objects.
		/// </summary>
		public const int TypeArray = 5;

		/// <summary>
		/// A dictionary object whose keys are name objects.
		/// </summary>
		public const int TypeDictionary = 6;

		/// <summary>
		/// A stream object. This object holds a dictionary that describes the stream, and the stream data
		/// located after the keyword 'stream'.
		/// </summary>
		public const int TypeStream = 7;

		/// <summary>
		/// A null object. This object does not have a value.
		/// </summary>
		public const int TypeNull = 8;

		/// <summary>
		/// An indirect object reference made of an object number and a generation number.
		/// </summary>
		public const int TypeIdentifier = 9;

		/// <summary>
		/// Default object type.
		/// </summary>
		private const int DefaultType = 0;

		private const int ParseComplete = 65535;

		private int objectNumber;

		private int generation;

		private double numericValue;

		private int refObjectNumber;

		private int refGeneration;

		private PdfObject streamDictionary;

		private LineReader3 reader;

		private long streamStart;

		private bool isHex;

		private MelmeTro.includes.footer_rst.RequestState state;

		/// <summary>
		/// Internal constructor. Do not allow external call.
		/// </summary>
		private PdfObject()
		{
			state = new MelmeTro.includes.footer_rst.RequestState();
			state.Index = DefaultType;
			objectNumber = 0;
			generation = 0;
			state.IsReady = false;
			numericValue = 0.0;
			refObjectNumber = 0;
			refGeneration = 0;
			state.Headers = null;
			streamDictionary = null;
			reader = null;
			streamStart = -1L;
			state.Offset = -1L;
			state.Buffer = null;
			state.Label = null;
			state.Source = null;
			state.Target = null;
			isHex = false;
		}

		/// <summary>
		/// Constructor with object type. The object value is undefined.
		/// </summary>
		/// <param name="type">The type of this object.</param>
		public PdfObject(int type)
		{
			state = new MelmeTro.includes.footer_rst.RequestState();
			state.Index = DefaultType;
			objectNumber = 0;
			generation = 0;
			state.IsReady = false;
			numericValue = 0.0;
			refObjectNumber = 0;
			refGeneration = 0;
			state.Headers = null;
			streamDictionary = null;
			reader = null;
			streamStart = -1L;
			state.Offset = -1L;
			state.Buffer = null;
			state.Label = null;
			state.Source = null;
			state.Target = null;
			isHex = false;
			state.Index = type;
		}

		/// <summary>
		/// Get the object type.
		/// </summary>
		/// <returns>The object type.</returns>
		public int GetObjectType()
		{
			return state.Index;
		}

		/// <summary>
		/// Get the object number.
		/// </summary>
		/// <returns>The object number.</returns>
		public int GetObjectNumber()
		{
			return objectNumber;
		}

		/// <summary>
		/// Get the object generation number.
		/// </summary>
		/// <returns>The object generation number.</returns>
		public int GetGeneration()
		{
			return generation;
		}

		/// <summary>
		/// Check whether this object is indirect object.
		/// </summary>
		/// <returns>true if this object is an indirect object; false otherwise.</returns>
		public bool IsIndirect()
		{
			return objectNumber > 0;
		}

		/// <summary>
		/// Get the string value of this name object.
		/// </summary>
		/// <returns>The object string value.</returns>
		public string GetStringValue()
		{
			CheckType(TypeName);
			return state.Label;
		}

		/// <summary>
		/// Set the string value of this name object.
		/// </summary>
		/// <param name="value">The object value. Should be non-empty string.</param>
		public void SetStringValue(string value)
		{
			CheckType(TypeName);
			state.Label = value;
		}

		/// <summary>
		/// Check whether a name object is defined in the dictionary.
		/// </summary>
		/// <param name="name">The name object string value.</param>
		/// <returns>true if the name object is defined; false otherwise.</returns>
		public bool ContainsKey(string name)
		{
			CheckType(TypeDictionary);
			if (EncodingHelper.IsNullOrEmpty(name) || state.Headers == null || NetworkHelper.GetDictionaryCount(state.Headers) <= 0)
			{
				return false;
			}
			IEnumerator keys = (IEnumerator)NetworkHelper.GetDictionaryKeysEnumerator(state.Headers);
			while (keys.MoveNext())
			{
				if (TextHelper2.Matches<string, string>(name, ((PdfObject)keys.Current).GetStringValue(), 523, 572))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Find the PDF object by a name (identification) in the dictionary.
		/// </summary>
		/// <param name="name">The name object string value.</param>
		/// <returns>The PDF object if found; null otherwise.</returns>
		public PdfObject GetEntry(string name)
		{
			CheckType(TypeDictionary);
			if (EncodingHelper.IsNullOrEmpty(name) || state.Headers == null || NetworkHelper.GetDictionaryCount(state.Headers) <= 0)
			{
				return null;
			}
			IEnumerator keys = (IEnumerator)NetworkHelper.GetDictionaryKeysEnumerator(state.Headers);
			while (keys.MoveNext())
			{
				if (TextHelper2.Matches<string, string>(name, ((PdfObject)keys.Current).GetStringValue(), 446, 393))
				{
					return (PdfObject)NetworkHelper.GetDictionaryValue(state.Headers, keys.Current);
				}
			}
			return null;
		}

		/// <summary>
		/// Get the name obejct.
		/// </summary>
		/// <param name="name">The name object string value.</param>
		/// <returns>The object dictionary key if the name object is found, otherwise null will return.</returns>
		public PdfObject FindEntry(string name)
		{
			CheckType(TypeDictionary);
			if (EncodingHelper.IsNullOrEmpty(name) || state.Headers == null || NetworkHelper.GetDictionaryCount(state.Headers) <= 0)
			{
				return null;
			}
			IEnumerator keys = (IEnumerator)NetworkHelper.GetDictionaryKeysEnumerator(state.Headers);
			while (keys.MoveNext())
			{
				if (TextHelper2.Matches<string, string>(name, ((PdfObject)keys.Current).GetStringValue(), 959, 904))
				{
					return (PdfObject)keys.Current;
				}
			}
			return null;
		}

		/// <summary>
		/// Set the PDF entity to the specified name. If the name exists, the corresponding
		/// PDF entity will be overwritten. If not, a new entity will be added as a member
		/// with the name.
		/// </summary>
		/// <param name="name">The name of the PDF entity. Non-empty string is expected.</param>
		/// <param name="value">The PDF entity.</param>
		public void SetEntry(string name, PdfObject value)
		{
			CheckType(TypeDictionary);
			if (EncodingHelper.IsNullOrEmpty(name) || value == null)
			{
				throw new ConnectionException(3001, "Name or value of dictionary entity must not be empty.");
			}
			if (state.Headers == null)
			{
				state.Headers = new Hashtable();
			}
			PdfObject key = FindEntry(name);
			if (key == null)
			{
				key = CreateName(name);
			}
			NetworkHelper.SetDictionaryValue(state.Headers, key, value);
		}

		/// <summary>
		/// Remove the entity with the specified name from the dictionary.
		/// </summary>
		/// <param name="name">The name of the object.</param>
		public void RemoveEntry(string name)
		{
			CheckType(TypeDictionary);
			if (EncodingHelper.IsNullOrEmpty(name))
			{
				throw new ConnectionException(3001, "Name or value of dictionary entity must not be empty.");
			}
			if (state.Headers != null)
			{
				PdfObject key = FindEntry(name);
				if (key != null)
				{
					HashtableHelper.u<Hashtable, object>(state.Headers, key, 'ϫ', 'Ϧ');
				}
			}
		}

		/// <summary>
		/// Set the stream length.
		/// </summary>
		/// <param name="length">The length of the stream. The data following this length is discarded.</param>
		public void TrimStream(long length)
		{
			CheckType(TypeStream);
			if (state.Buffer != null)
			{
				if (length < state.Buffer.Length)
				{
					state.Buffer = EncodingHelper.SliceBytes(state.Buffer, 0, (int)length);
				}
			}
			else if (streamStart >= 0L && state.Offset >= 0L)
			{
				if (length < state.Offset - streamStart)
				{
					state.Offset = streamStart + length;
				}
			}
		}

		/// <summary>
		/// Check whether a name object is defined in the stream dictionary.
		/// </summary>
		/// <param name="name">The name object string value.</param>
		/// <returns>true if the name object is defined; false otherwise.</returns>
		public bool HasStreamEntry(string name)
		{
			CheckType(TypeStream);
			return streamDictionary != null && streamDictionary.ContainsKey(name);
		}

		/// <summary>
		/// Find the PDF object by a name (identification) in the stream dictionary.
		/// </summary>
		/// <param name="name">The name object string value.</param>
		/// <returns>The PDF object if found; null otherwise.</returns>
		public PdfObject GetStreamEntry(string name)
		{
			CheckType(TypeStream);
			return streamDictionary != null ? streamDictionary.GetEntry(name) : null;
		}

		/// <summary>
		/// Remove the entity with the specified name from the stream dictionary.
		/// </summary>
		/// <param name="name">The name of the object.</param>
		public void RemoveStreamEntry(string name)
		{
			CheckType(TypeStream);
			if (streamDictionary != null)
			{
				streamDictionary.RemoveEntry(name);
			}
		}

		/// <summary>
		/// Set the PDF entity to the specified name in the stream dictionary. If the name exists, the corresponding
		/// PDF entity will be overwritten. If not, a new entity will be added as a member
		/// with the name.
		/// </summary>
		/// <param name="name">The name of the PDF entity. Non-empty string is expected.</param>
		/// <param name="value">The PDF entity.</param>
		public void SetStreamEntry(string name, PdfObject value)
		{
			CheckType(TypeStream);
			if (streamDictionary == null)
			{
				streamDictionary = new PdfObject(TypeDictionary);
			}
			streamDictionary.SetEntry(name, value);
		}

		/// <summary>
		/// Get the stream data as it is stored, without decompression.
		/// </summary>
		/// <returns>The stream data.</returns>
		public byte[] GetRawData()
		{
			CheckType(TypeStream);
			if (state.Buffer != null)
			{
				return state.Buffer;
			}
			MemoryBufferStream output = new MemoryBufferStream();
			if (streamStart >= 0L && state.Offset >= 0L && reader != null)
			{
				try
				{
					reader.SeekTo(streamStart);
					long remaining = state.Offset - streamStart - 1L;
					long length = GetStreamEntry("Length").GetLong();
					if (length < remaining)
					{
						remaining = length;
					}
					byte[] chunk = new byte[1024 * 1024];
					int read;
					while (remaining > 0L && (read = reader.ReadInto(chunk, 0, (int)(chunk.Length < remaining ? chunk.Length : remaining))) > 0)
					{
						output.WriteBlock(chunk, 0, read);
						remaining -= read;
					}
				}
				catch (IOException ex)
				{
					throw new ConnectionException(ex, 3001, "Get stream data error.");
				}
			}
			return output.ToArray2();
		}

		/// <summary>
		/// Get the stream data after decompression.
		/// </summary>
		/// <returns>The decompressed stream data.</returns>
		public byte[] GetDecodedData()
		{
			CheckType(TypeStream);
			MemoryBufferStream output = new MemoryBufferStream();
			StreamWrapper input = new ByteArrayStream(GetRawData());
			try
			{
				if (input.GetAvailable() > 0)
				{
					PdfObject filter = GetStreamEntry("Filter");
					if (filter != null)
					{
						if (!(filter.GetObjectType() == TypeName && TextHelper2.Matches<string, string>("FlateDecode", filter.state.Label, 560, 519)))
						{
							throw new ConnectionException(3001, "Do not support array filter for stream object.");
						}
						input = new ZlibInflateStream(input);
					}
					byte[] chunk = new byte[1024 * 1024];
					int read;
					while ((read = input.ReadBlock(chunk, 0, chunk.Length)) > 0)
					{
						output.WriteBlock(chunk, 0, read);
					}
					PdfObject parameters = GetStreamEntry("DecodeParms");
					if (parameters != null)
					{
						PdfObject predictor = parameters.GetEntry("Predictor");
						if (predictor != null && predictor.GetObjectType() == TypeNumeric)
						{
							return ApplyPredictor(predictor.GetInt(), parameters.GetEntry("Columns").GetInt(), output.ToArray2());
						}
					}
				}
			}
			catch (IOException ex)
			{
				throw new ConnectionException(ex, 3001, "Get stream data error.");
			}
			return output.ToArray2();
		}

		/// <summary>
		/// Set the stream content compressed with FlateDecode. The Filter and Length members of the stream dictionary
		/// are set accordingly. Empty content is stored without compression.
		/// </summary>
		/// <param name="data">The stream content.</param>
		public void SetCompressedData(byte[] data)
		{
			CheckType(TypeStream);
			if (data == null || data.Length <= 0)
			{
				SetRawData(data);
			}
			else
			{
				MemoryBufferStream output = new MemoryBufferStream();
				StreamWrapper compressor = new ZlibOutputStream(output);
				try
				{
					compressor.Write(data);
					compressor.Flush();
					SetStreamEntry("Filter", CreateName("FlateDecode"));
					SetRawData(output.ToArray2());
				}
				catch (IOException ex)
				{
					throw new ConnectionException(ex, 3001, "Get stream data error.");
				}
			}
		}

		/// <summary>
		/// Set the stream object without any compression. The Length member of the stream dictionary is set to the data size.
		/// </summary>
		/// <param name="data">The stream data.</param>
		public void SetRawData(byte[] data)
		{
			CheckType(TypeStream);
			if (data == null)
			{
				data = new byte[0];
			}
			state.Buffer = EncodingHelper.CopyBytes(data);
			state.Offset = -1L;
			streamStart = -1L;
			reader = null;
			SetStreamEntry("Length", CreateNumeric(data.Length));
		}

		/// <summary>
		/// Get the numeric value of this object.
		/// </summary>
		/// <returns>The numeric value.</returns>
		public double GetDouble()
		{
			CheckType(TypeNumeric);
			return numericValue;
		}

		/// <summary>
		/// Get the long value of this object.
		/// </summary>
		/// <returns>The numeric value.</returns>
		public long GetLong()
		{
			return (long)GetDouble();
		}

		/// <summary>
		/// Get the integer value of this object.
		/// </summary>
		/// <returns>The numeric value.</returns>
		public int GetInt()
		{
			return (int)GetDouble();
		}

		/// <summary>
		/// Set the integer value of this object.
		/// </summary>
		/// <param name="value">The number to set.</param>
		public void SetInt(int value)
		{
			CheckType(TypeNumeric);
			numericValue = value;
		}

		/// <summary>
		/// Set the floating point value of this object.
		/// </summary>
		/// <param name="value">The number to set.</param>
		public void SetDouble(double value)
		{
			CheckType(TypeNumeric);
			numericValue = value;
		}

		/// <summary>
		/// Get the indirect object number of this object.
		/// </summary>
		/// <returns>The indirect object number.</returns>
		public int GetRefObjectNumber()
		{
			CheckType(TypeIdentifier);
			return refObjectNumber;
		}

		/// <summary>
		/// Get the indirect object generation number of this object.
		/// </summary>
		/// <returns>The indirect object generation number.</returns>
		public int GetRefGeneration()
		{
			CheckType(TypeIdentifier);
			return refGeneration;
		}

		/// <summary>
		/// Set the indirect object number of this object.
		/// </summary>
		/// <param name="value">The indirect object number.</param>
		public void SetRefObjectNumber(int value)
		{
			CheckType(TypeIdentifier);
			refObjectNumber = value;
		}

		/// <summary>
		/// Set the indirect object generation number of this object.
		/// </summary>
		/// <param name="value">The indirect object generation number.</param>
		public void SetRefGeneration(int value)
		{
			CheckType(TypeIdentifier);
			refGeneration = value;
		}

		/// <summary>
		/// Get the number of members in the array.
		/// </summary>
		/// <returns>The number of members in the array. 0 if the array has no members.</returns>
		public int GetArrayLength()
		{
			CheckType(TypeArray);
			return state.Source != null ? state.Source.GetCount() : 0;
		}

		/// <summary>
		/// Get the PDF object in the specified index in the array.
		/// </summary>
		/// <param name="index">The index. Should not out of range according to the number of members in the array.</param>
		/// <returns>The PDF object in specified index.</returns>
		public PdfObject GetArrayItem(int index)
		{
			CheckType(TypeArray);
			if (index >= GetArrayLength())
			{
				throw new ConnectionException(3001, "Out of index.");
			}
			return (PdfObject)state.Source.GetItem(index);
		}

		/// <summary>
		/// Add PDF object into the array.
		/// </summary>
		/// <param name="item">The PDF object to add. Should not be null.</param>
		public void AddArrayItem(PdfObject item)
		{
			CheckType(TypeArray);
			if (state.Source == null)
			{
				state.Source = new ElementList();
			}
			SessionHandler.CollectState<ArrayList, object>(state.Source, item, 777, 876);
		}

		/// <summary>
		/// Check whether the string object is a hexadecimal string.
		/// </summary>
		/// <returns>true if the string object is hexadecimal; false otherwise.</returns>
		public bool IsHexFlag()
		{
			CheckType(TypeString);
			return isHex;
		}

		/// <summary>
		/// Get the text of this string object. A unicode text is returned without its byte order mark.
		/// </summary>
		/// <returns>The object string value.</returns>
		public string DecodeStringText()
		{
			CheckType(TypeString);
			if (IsUnicodeText())
			{
				byte[] bytes = state.Target.ToArray();
				return bytes.Length > 2 ? EncodingHelper.DecodeAsciiRange(bytes, 2, bytes.Length - 2) : "";
			}
			return state.Target != null ? EncodingHelper.DecodeAsciiText(state.Target.ToArray()) : null;
		}

		/// <summary>
		/// Set the string value of this object as a literal (not hexadecimal) string.
		/// </summary>
		/// <param name="value">The object value. Should be non-empty string.</param>
		public void SetByteString(string value)
		{
			CheckType(TypeString);
			if (state.Target == null)
			{
				state.Target = new ByteBuffer5(EncodingHelper.EncodeAsciiText(value));
			}
			else
			{
				isHex = false;
				state.Target.SetBytes(EncodingHelper.EncodeAsciiText(value));
			}
		}

		/// <summary>
		/// Get the raw unescaped string value of this object.
		/// </summary>
		/// <returns>The object string value in byte array.</returns>
		public byte[] GetByteString()
		{
			CheckType(TypeString);
			return state.Target != null ? state.Target.ToArray() : null;
		}

		/// <summary>
		/// Set the value of this boolean object.
		/// </summary>
		/// <param name="value">The boolean value.</param>
		public void SetBoolean(bool value)
		{
			CheckType(TypeBoolean);
			state.IsReady = value;
		}

		/// <summary>
		/// Set the object number and the generation number. This is used to set the object
		/// id in the returned tree-like structure after parsing.
		/// </summary>
		/// <param name="number">The object number.</param>
		/// <param name="generationNumber">The object generation number.</param>
		public void SetIndirectIds(int number, int generationNumber)
		{
			objectNumber = number;
			generation = generationNumber;
		}

		/// <summary>
		/// Return the string representation of this object in JSON format.
		/// </summary>
		/// <returns>The string represetative of this object.</returns>
		public override string ToString()
		{
			TextBuffer3 text = new TextBuffer3();
			text.AppendString("{");
			if (IsIndirect())
			{
				text.AppendString("\"id\": \"").AppendObject(objectNumber).AppendString(" ")
					.AppendObject(generation)
					.AppendString(" obj\", ");
			}
			text.AppendString("\"type\": \"").AppendString(GetTypeName(state.Index)).AppendString("\"");
			switch (state.Index)
			{
			case TypeBoolean:
				text.AppendString(", \"value\": ").AppendObject(state.IsReady);
				break;
			case TypeNumeric:
				text.AppendString(", \"value\": ").AppendObject(numericValue);
				break;
			case TypeString:
				text.AppendString(", \"value\": ");
				if (state.Target == null)
				{
					text.AppendString("null");
				}
				else
				{
					text.AppendString("\"");
					if (isHex)
					{
						byte[] bytes = state.Target.ToArray();
						if (IsUnicodeText())
						{
							text.AppendString("[BOM]");
							text.AppendString(EncodingHelper.DecodeAsciiRange(bytes, 2, bytes.Length - 2));
						}
						else
						{
							for (int i = 0; i < bytes.Length; i++)
							{
								text.AppendString("\\u00");
								text.AppendString(EncodingHelper.DecodeBytesToText(MultiFormatCodec.EncodeBytesToHexWithCase(bytes, i, 1, true)));
							}
						}
					}
					else
					{
						text.AppendString(EncodingHelper.DecodeAsciiText(state.Target.ToArray()));
					}
					text.AppendString("\"");
				}
				break;
			case TypeName:
				text.AppendString(", \"value\": \"").AppendString(state.Label).AppendString("\"");
				break;
			case TypeArray:
				text.AppendString(", \"value\": ");
				if (state.Source == null)
				{
					text.AppendString("null");
				}
				else
				{
					text.AppendString("[");
					for (int i = 0; i < state.Source.GetCount(); i++)
					{
						text.AppendObject(state.Source.GetItem(i));
						if (i < state.Source.GetCount() - 1)
						{
							text.AppendString(", ");
						}
					}
					text.AppendString("]");
				}
				break;
			case TypeDictionary:
				text.AppendString(", \"value\": ");
				if (state.Headers == null)
				{
					text.AppendString("null");
				}
				else
				{
					text.AppendString("{");
					IEnumerator keys = (IEnumerator)NetworkHelper.GetDictionaryKeysEnumerator(state.Headers);
					bool separator = false;
					while (keys.MoveNext())
					{
						if (separator)
						{
							text.AppendString(", ");
						}
						else
						{
							separator = true;
						}
						text.AppendString("\"");
						text.AppendString(((PdfObject)keys.Current).state.Label);
						text.AppendString("\"");
						text.AppendString(": ");
						text.AppendObject(NetworkHelper.GetDictionaryValue(state.Headers, keys.Current));
					}
					text.AppendString("}");
				}
				break;
			case TypeStream:
				text.AppendString(", \"dic\": ");
				if (streamDictionary == null)
				{
					text.AppendString("null");
				}
				else
				{
					text.AppendObject(streamDictionary);
				}
				if (state.Buffer != null)
				{
					text.AppendString(", \"stream\": \"").AppendString(EncodingHelper.DecodeBytesToText(EncodingHelper.ProcessWithModeFlag(8, state.Buffer, true))).AppendString("\"");
				}
				else
				{
					if (streamStart >= 0L)
					{
						text.AppendString(", \"start\": ").AppendObject(streamStart);
					}
					if (state.Offset >= 0L)
					{
						text.AppendString(", \"end\": ").AppendObject(state.Offset);
					}
				}
				break;
			case TypeNull:
				text.AppendString(", \"value\": null");
				break;
			case TypeIdentifier:
				text.AppendString(", \"value\": \"");
				text.AppendObject(refObjectNumber).AppendString(" ")
					.AppendObject(refGeneration)
					.AppendString(" R\"");
				break;
			}
			text.AppendString("}");
			return text.ToText();
		}

		/// <summary>
		/// Check whether this object is the required PDF object type. Exception is thrown if the operation does not correspond to the object type.
		/// </summary>
		/// <param name="type">The required PDF object type to check.</param>
		private void CheckType(int type)
		{
			if (state.Index != type)
			{
				string[] parts = new string[5];
				parts[0] = "Object type is ";
				parts[1] = GetTypeName(state.Index);
				parts[2] = " not ";
				parts[3] = GetTypeName(type);
				parts[4] = ".";
				throw new ConnectionException(3001, MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 445, 386));
			}
		}

		/// <summary>
		/// Check whether the string object is unicode text string. The text string must starts with byte order mark: 0xfeff.
		/// </summary>
		/// <returns>true if the string object is a unicode string; false otherwise.</returns>
		private bool IsUnicodeText()
		{
			CheckType(TypeString);
			return isHex && state.Target != null && state.Target.Length() >= 2 && (state.Target.ByteAt(0) & 0xFF) == 254 && (state.Target.ByteAt(1) & 0xFF) == 255;
		}

		/// <summary>
		/// Create a name object with name string.
		/// </summary>
		/// <param name="name">The name string without escape.</param>
		/// <returns>The name object created.</returns>
		public static PdfObject CreateName(string name)
		{
			PdfObject result = new PdfObject(TypeName);
			result.SetStringValue(name);
			return result;
		}

		/// <summary>
		/// Create a number object with integer number.
		/// </summary>
		/// <param name="value">The integer number.</param>
		/// <returns>The number object created.</returns>
		public static PdfObject CreateNumeric(int value)
		{
			PdfObject result = new PdfObject(TypeNumeric);
			result.SetInt(value);
			return result;
		}

		/// <summary>
		/// Create a number object with floating point number.
		/// </summary>
		/// <param name="value">The floating point number.</param>
		/// <returns>The number object created.</returns>
		public static PdfObject CreateReal(double value)
		{
			PdfObject result = new PdfObject(TypeNumeric);
			result.SetDouble(value);
			return result;
		}

		/// <summary>
		/// Create a array object with array list object.
		/// </summary>
		/// <param name="items">The array list object which contains PDF objects.</param>
		/// <returns>The array object created.</returns>
		public static PdfObject CreateArray(ElementList items)
		{
			PdfObject result = new PdfObject(TypeArray);
			for (int i = 0; i < items.GetCount(); i++)
			{
				result.AddArrayItem((PdfObject)items.GetItem(i));
			}
			return result;
		}

		/// <summary>
		/// Create a identification object.
		/// </summary>
		/// <param name="number">The number part of the identifier.</param>
		/// <param name="generationNumber">The generation part of the identifier.</param>
		/// <returns>The indentifier object created.</returns>
		public static PdfObject CreateReference(int number, int generationNumber)
		{
			PdfObject result = new PdfObject(TypeIdentifier);
			result.SetRefObjectNumber(number);
			result.SetRefGeneration(generationNumber);
			return result;
		}

		/// <summary>
		/// Create a boolean object.
		/// </summary>
		/// <param name="value">The boolean value to set in boolean object.</param>
		/// <returns>The boolean object created.</returns>
		public static PdfObject CreateBoolean(bool value)
		{
			PdfObject result = new PdfObject(TypeBoolean);
			result.SetBoolean(value);
			return result;
		}

		/// <summary>
		/// Write out a PDF object.
		/// </summary>
		/// <param name="obj">The PDF objec to write.</param>
		/// <param name="writer">The output stream.</param>
		/// <param name="names">The helper for object write out.</param>
		public static void WriteObject(PdfObject obj, OutputWriter2 writer, INameWriter names)
		{
			if (obj == null)
			{
				throw new ConnectionException(3001, "Object is null. Should not happen.");
			}
			if (obj.IsIndirect())
			{
				writer.WriteInt(obj.objectNumber).WriteSpace()
					.WriteInt(obj.generation)
					.WriteSpace()
					.WriteString("obj")
					.WriteNewLine();
			}
			switch (obj.state.Index)
			{
			case TypeBoolean:
				writer.WriteString(obj.state.IsReady ? "true" : "false");
				break;
			case TypeNumeric:
				writer.WriteDouble(obj.numericValue);
				break;
			case TypeString:
				if (obj.state.Target == null)
				{
					writer.WriteString("()");
				}
				else if (obj.isHex)
				{
					writer.WriteString("<").WriteString(ValueConverter.FromBytes(obj.state.Target.ToArray())).WriteString(">");
				}
				else
				{
					writer.WriteString("(").WriteString(ValueConverter.EscapeString(EncodingHelper.DecodeAsciiText(obj.state.Target.ToArray()))).WriteString(")");
				}
				break;
			case TypeName:
				if (EncodingHelper.IsNullOrEmpty(obj.state.Label))
				{
					throw new ConnectionException(3001, "Name object should not be empty.");
				}
				writer.WriteString("/").WriteString(obj.state.Label);
				break;
			case TypeArray:
				writer.WriteString("[");
				if (obj.state.Source != null)
				{
					for (int i = 0; i < obj.state.Source.GetCount(); i++)
					{
						WriteObject((PdfObject)obj.state.Source.GetItem(i), writer, names);
						if (i < obj.state.Source.GetCount() - 1)
						{
							writer.WriteSpace();
						}
					}
				}
				writer.WriteString("]");
				break;
			case TypeDictionary:
				writer.WriteString("<<");
				if (obj.state.Headers != null)
				{
					IEnumerator keys = (IEnumerator)NetworkHelper.GetDictionaryKeysEnumerator(obj.state.Headers);
					while (keys.MoveNext())
					{
						WriteObject((PdfObject)keys.Current, writer, names);
						writer.WriteSpace();
						WriteObject((PdfObject)NetworkHelper.GetDictionaryValue(obj.state.Headers, keys.Current), writer, names);
					}
				}
				writer.WriteString(">>");
				break;
			case TypeStream:
				if (!obj.IsIndirect())
				{
					throw new ConnectionException(3001, "Stream object must be indirect object.");
				}
				if (obj.streamDictionary == null)
				{
					writer.WriteString("<<>>");
				}
				else
				{
					WriteObject(obj.streamDictionary, writer, names);
				}
				writer.WriteNewLine();
				writer.WriteString("stream").WriteNewLine();
				if (obj.state.Buffer != null)
				{
					writer.WriteRange(obj.state.Buffer, 0, obj.state.Buffer.Length);
				}
				else if (obj.streamStart >= 0L && obj.state.Offset >= 0L)
				{
					if (obj.reader == null)
					{
						throw new ConnectionException(3001, "Stream data is missing. Should not happen.");
					}
					obj.reader.SeekTo(obj.streamStart);
					long remaining = obj.state.Offset - obj.streamStart - 1L;
					byte[] chunk = new byte[1024 * 1024];
					int read;
					while (remaining > 0L && (read = obj.reader.ReadInto(chunk, 0, (int)(chunk.Length < remaining ? chunk.Length : remaining))) > 0)
					{
						writer.WriteRange(chunk, 0, read);
						remaining -= read;
					}
				}
				writer.WriteNewLine().WriteString("");
				break;
			case TypeNull:
				writer.WriteString("null");
				break;
			case TypeIdentifier:
				writer.WriteInt(obj.refObjectNumber).WriteSpace()
					.WriteInt(obj.refGeneration)
					.WriteSpace()
					.WriteString("R");
				break;
			default:
				throw new ConnectionException(3001, TransferPump.ReplaceText<string, string, string>("Unsupported object type ", GetTypeName(obj.state.Index), ".", '̡', '̪'));
			}
			if (obj.IsIndirect())
			{
				writer.WriteNewLine().WriteString("endobj").WriteNewLine();
			}
		}

		/// <summary>
		/// Parse a PDF object from the provided file stream.
		/// </summary>
		/// <param name="reader">The file stream to parse.</param>
		/// <param name="names">The helper that receives a trace of the parsed object.</param>
		/// <returns>The PDF object parsed.</returns>
		public static PdfObject ParseObject(LineReader3 reader, INameWriter names)
		{
			PdfObject parsed = new PdfObject();
			DataInputReader input = reader;
			int status = 0;
			int depth = 0;
			int ch;
			try
			{
				ch = input.ReadByte();
				while (ch != -1 && status != ParseComplete)
				{
					if (parsed.state.Index == TypeUnknown)
					{
						if (!ValueConverter.IsControlChar(ch))
						{
							if (ch == 't' || ch == 'f')
							{
								parsed.state.Index = TypeBoolean;
								parsed.state.IsReady = ch == 't';
								ExpectKeyword(reader, parsed.state.IsReady ? "rue" : "alse");
								status = ParseComplete;
							}
							else if (ch == 'n')
							{
								parsed.state.Index = TypeNull;
								ExpectKeyword(reader, "ull");
								status = ParseComplete;
							}
							else if (ch == '+' || ch == '-')
							{
								reader.SeekTo(reader.GetPosition() - 1L);
								parsed.state.Index = TypeNumeric;
								parsed.numericValue = ValueConverter.ParseDouble(reader.ReadByte(), 0.0);
								status = ParseComplete;
							}
							else if (ch >= '0' && ch <= '9')
							{
								reader.SeekTo(reader.GetPosition() - 1L);
								string first = reader.ReadByte();
								long mark = reader.GetPosition();
								ch = input.ReadByte();
								if (ch == ' ')
								{
									string second = reader.ReadByte();
									ch = input.ReadByte();
									if (ch == ' ')
									{
										ch = input.ReadByte();
										if (ch == 'R')
										{
											parsed.state.Index = TypeIdentifier;
											parsed.refObjectNumber = ValueConverter.ParseInt(first, 0);
											parsed.refGeneration = ValueConverter.ParseInt(second, 0);
											status = ParseComplete;
										}
										else if (ch == 'o')
										{
											string keyword = PathAndCryptoSupport.JoinPaths<string, string>("o", reader.ReadFixedString(2), 898, 933);
											if (TextHelper2.Matches<string, string>("obj", keyword, 788, 803))
											{
												parsed.objectNumber = ValueConverter.ParseInt(first, 0);
												parsed.generation = ValueConverter.ParseInt(second, 0);
												ch = input.ReadByte();
												continue;
											}
										}
									}
								}
								if (status != ParseComplete)
								{
									if (reader.GetPosition() != mark)
									{
										reader.SeekTo(mark);
									}
									parsed.state.Index = TypeNumeric;
									parsed.numericValue = ValueConverter.ParseDouble(first, 0.0);
									status = ParseComplete;
								}
							}
							else if (ch == '<')
							{
								long mark = reader.GetPosition();
								ch = input.ReadByte();
								if (ch == '<')
								{
									parsed.state.Index = TypeDictionary;
									parsed.state.Headers = new Hashtable();
								}
								else
								{
									parsed.state.Index = TypeString;
									parsed.isHex = true;
									parsed.state.Target = new ByteBuffer5();
									reader.SeekTo(mark);
								}
							}
							else if (ch == '[')
							{
								parsed.state.Index = TypeArray;
								parsed.state.Source = new ElementList();
							}
							else if (ch == '(')
							{
								parsed.state.Index = TypeString;
								parsed.isHex = false;
								parsed.state.Target = new ByteBuffer5();
								depth = 1;
							}
							else if (ch == '/')
							{
								parsed.state.Index = TypeName;
								parsed.state.Label = "";
							}
						}
					}
					else if (parsed.state.Index == TypeDictionary)
					{
						if (ch == '>' && input.ReadByte() == '>')
						{
							if (parsed.IsIndirect())
							{
								long mark = reader.GetPosition();
								string line = ValueConverter.NormalizeString(reader.ReadString());
								if (!TextHelper2.Matches<string, string>("stream", line, 405, 418))
								{
									line = ValueConverter.NormalizeString(reader.ReadString());
								}
								if (TextHelper2.Matches<string, string>("stream", line, 438, 385))
								{
									PdfObject stream = new PdfObject();
									stream.state.Index = TypeStream;
									stream.objectNumber = parsed.objectNumber;
									stream.generation = parsed.generation;
									parsed.objectNumber = 0;
									parsed.generation = 0;
									stream.streamDictionary = parsed;
									stream.reader = reader;
									stream.streamStart = reader.GetPosition();
									while (!TextHelper2.Matches<string, string>("endstream", line, 617, 606))
									{
										line = reader.ReadString();
										if (line == null)
										{
											throw new ConnectionException(3004, "Incomplete stream object.");
										}
									}
									stream.state.Offset = reader.GetPosition() - EncodeStream.GetStringLength<string>(line, 949, 898);
									parsed = stream;
								}
								else
								{
									reader.SeekTo(mark);
								}
							}
							status = ParseComplete;
						}
						if (status != ParseComplete && !ValueConverter.IsControlChar(ch))
						{
							reader.SeekTo(reader.GetPosition() - 1L);
							PdfObject key = ParseObject(reader, names);
							if (key.state.Index != TypeName)
							{
								throw new ConnectionException(3004, "Dictionary key must be Name object.");
							}
							NetworkHelper.SetDictionaryValue(parsed.state.Headers, key, ParseObject(reader, names));
						}
					}
					else if (parsed.state.Index == TypeName)
					{
						if (ValueConverter.IsControlChar(ch) || ch == '<' || ch == '/' || ch == '[' || ch == ']' || ch == '(' || ch == '>')
						{
							reader.SeekTo(reader.GetPosition() - 1L);
							status = ParseComplete;
						}
						else if (ch == '#')
						{
							parsed.state.Label = PathAndCryptoSupport.JoinPaths<string, string>(parsed.state.Label, EncodingHelper.DecodeBytesToText(ValueConverter.ToBytes(reader.ReadFixedString(2))), 414, 441);
						}
						else
						{
							byte[] single = new byte[1];
							single[0] = (byte)(ch & 0xFF);
							parsed.state.Label = PathAndCryptoSupport.JoinPaths<string, string>(parsed.state.Label, EncodingHelper.DecodeBytesToText(single), 403, 436);
						}
					}
					else if (parsed.state.Index == TypeArray)
					{
						if (ch == ']')
						{
							status = ParseComplete;
						}
						else if (!ValueConverter.IsControlChar(ch))
						{
							reader.SeekTo(reader.GetPosition() - 1L);
							SessionHandler.CollectState<ArrayList, object>(parsed.state.Source, ParseObject(reader, names), 119, 18);
						}
					}
					else if (parsed.state.Index == TypeString)
					{
						if (parsed.isHex)
						{
							if (!ValueConverter.IsControlChar(ch))
							{
								if (ch == '>')
								{
									status = ParseComplete;
								}
								else
								{
									byte[] pair = new byte[2];
									pair[0] = (byte)(ch & 0xFF);
									pair[1] = reader.ReadValueByte();
									ValueConverter.WriteByteTo(parsed.state.Target, (int)EncodingHelper.ParseLongWithBase(EncodingHelper.DecodeBytesToText(pair), 16));
								}
							}
						}
						else if (ch == '(')
						{
							depth++;
							ValueConverter.WriteByteTo(parsed.state.Target, ch);
						}
						else if (ch == ')')
						{
							depth--;
							if (depth > 0)
							{
								ValueConverter.WriteByteTo(parsed.state.Target, ch);
							}
							else
							{
								status = ParseComplete;
							}
						}
						else if (ch == '\\')
						{
							ch = input.ReadByte();
							if (ch == 'n')
							{
								ValueConverter.WriteByteTo(parsed.state.Target, 10);
							}
							else if (ch == 'r')
							{
								ValueConverter.WriteByteTo(parsed.state.Target, 13);
							}
							else if (ch == 't')
							{
								ValueConverter.WriteByteTo(parsed.state.Target, 9);
							}
							else if (ch == 'b')
							{
								ValueConverter.WriteByteTo(parsed.state.Target, 8);
							}
							else if (ch == 'f')
							{
								ValueConverter.WriteByteTo(parsed.state.Target, 12);
							}
							else if (ch == '(')
							{
								ValueConverter.WriteByteTo(parsed.state.Target, 40);
							}
							else if (ch == ')')
							{
								ValueConverter.WriteByteTo(parsed.state.Target, 41);
							}
							else if (ch == '\\')
							{
								ValueConverter.WriteByteTo(parsed.state.Target, 92);
							}
							else if (ch == '\r')
							{
								ch = input.ReadByte();
								if (ch != '\n')
								{
									ValueConverter.WriteByteTo(parsed.state.Target, ch);
								}
							}
							else if (ch >= '0' && ch <= '7')
							{
								byte[] octal = new byte[3];
								octal[0] = (byte)(ch & 0xFF);
								octal[1] = reader.ReadValueByte();
								octal[2] = reader.ReadValueByte();
								ValueConverter.WriteByteTo(parsed.state.Target, (int)EncodingHelper.ParseLongWithBase(EncodingHelper.DecodeBytesToText(octal), 8));
							}
							else if (ch != '\n')
							{
								ValueConverter.WriteByteTo(parsed.state.Target, ch);
							}
						}
						else
						{
							ValueConverter.WriteByteTo(parsed.state.Target, ch);
						}
					}
					if (status != ParseComplete)
					{
						ch = input.ReadByte();
					}
				}
			}
			catch (Exception ex)
			{
				throw new ConnectionException(ex, 3004, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("Cannot read object. File pointer is ", reader.GetPosition(), 713, 708));
			}
			if (status != ParseComplete)
			{
				throw new ConnectionException(3004, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("Incomplete object. File pointer is ", reader.GetPosition(), 3, 14));
			}
			if (parsed.IsIndirect())
			{
				string line;
				do
				{
					line = ValueConverter.NormalizeString(reader.ReadString());
					if (line == null)
					{
						throw new ConnectionException(3004, "Cannot find endobj keyword.");
					}
				}
				while (!line.Equals("endobj"));
			}
			names.LogTrace(parsed.ToString());
			return parsed;
		}

		/// <summary>
		/// Check and advance the file pointer to the position after the specified string.
		/// </summary>
		/// <param name="reader">The file stream.</param>
		/// <param name="keyword">The string to be checked.</param>
		private static void ExpectKeyword(LineReader3 reader, string keyword)
		{
			if (EncodingHelper.IsNullOrEmpty(keyword))
			{
				return;
			}
			string text = reader.ReadFixedString(EncodeStream.GetStringLength<string>(keyword, 562, 517));
			if (EncodingHelper.IsNullOrEmpty(text) || !TextHelper2.Matches<string, string>(text, keyword, 430, 409))
			{
				object[] parts = new object[5];
				parts[0] = "Unknown object. Expect string is ";
				parts[1] = keyword;
				parts[2] = ". File pointer is ";
				parts[3] = reader.GetPosition();
				parts[4] = ".";
				throw new ConnectionException(3004, string.Concat(parts));
			}
		}

		/// <summary>
		/// Get the object type string of the specified object type number.
		/// </summary>
		/// <param name="type">The object type number.</param>
		/// <returns>The object type text.</returns>
		private static string GetTypeName(int type)
		{
			switch (type)
			{
			case TypeBoolean:
				return "BOOLEAN";
			case TypeNumeric:
				return "NUMERIC";
			case TypeString:
				return "STRING";
			case TypeName:
				return "NAME";
			case TypeArray:
				return "ARRAY";
			case TypeDictionary:
				return "DICTIONARY";
			case TypeStream:
				return "STREAM";
			case TypeNull:
				return "NULL";
			case TypeIdentifier:
				return "IDENTIFIER";
			default:
				return "UNKNOWN";
			}
		}

		/// <summary>
		/// Perform PNG predictor to stream after decompression.
		/// </summary>
		/// <param name="predictor">The PNG prediction type.</param>
		/// <param name="columns">The number of bytes in a row.</param>
		/// <param name="data">The data to be processed.</param>
		/// <returns>The data with the prediction reversed.</returns>
		private static byte[] ApplyPredictor(int predictor, int columns, byte[] data)
		{
			if (predictor != 12)
			{
				throw new ConnectionException(3005, Asn1BitString.JoinValues<object, object, object>("Unsupported predictor ", predictor, ".", 693, 725));
			}
			if (columns <= 0 || (data.Length > 0 && columns >= data.Length))
			{
				throw new ConnectionException(3005, Asn1BitString.JoinValues<object, object, object>("Invalid predictor columns ", columns, ".", 693, 725));
			}
			MemoryBufferStream output = new MemoryBufferStream();
			byte[] row = new byte[columns];
			for (int offset = 0; offset < data.Length; offset += columns + 1)
			{
				if ((long)offset + columns + 1L > data.Length)
				{
					throw new ConnectionException(3005, "Incomplete predictor row.");
				}
				if (offset > 0)
				{
					for (int i = 0; i < columns; i++)
					{
						row[i] = (byte)(row[i] + data[offset + i + 1] & 0xFF);
					}
				}
				else
				{
					NetworkHelper.CopyBuffer(data, 1, row, 0, columns);
				}
				output.Write(row);
			}
			return output.ToArray2();
		}
	}
}
