/*
 * Holds one virtual-file header, keeping the name, time, format letter and several counts in a
 * TransferRecord and the rest in its own fields. ParseHeader reads each field at a fixed offset
 * from a byte array, and WriteHeaderTo appends the same fields, padded to the same widths, to a
 * PacketBuffer. The version selects the layout: version 1 uses a 6-character date and time, later
 * versions use 8 and 10, and only version 3 carries the size, security, compression, enveloping,
 * signed and description fields. ExpandTokens fills %...% placeholders in a template from these
 * values, serialising %CurrentTime% through a static lock. CreateHasher, HashBytes and FinishHash
 * must run in that order to leave a "sha1" digest in recordBytes.
 */
using System;

namespace QuadeRix
{
	internal sealed class VirtualFileHeader
	{
		public VirtualFileHeader()
		{
			this.ResetFields();
		}

		/// <summary>
		/// Only the fields assigned here are cleared; the original size, security level,
		/// compression, enveloping format, description and the record's Weight, Index and Total
		/// keep their earlier values. Path is set to the one format whose cached result
		/// ResolveFileTime may reuse.
		/// </summary>
		public void ResetFields()
		{
			this.record.Key = "";
			this.fileDate = "";
			this.record.Value = "";
			this.record.Label = "";
			this.record.Path = "MM/dd/yyyy HH:mm:ss";
			this.userData = "";
			this.originator = "";
			this.destination = "";
			this.record.Tag = "U";
			this.recordBytes = new byte[0];
			this.hasher = null;
			this.record.Query = "";
			this.cipherSelection = 0;
		}
		
		public string GetVirtualFileName()
		{
			string value = this.record.Key;
			return value;
		}

		public string GetFileDate()
		{
			return this.fileDate;
		}

		public string GetFileTime()
		{
			return this.record.Value;
		}
		
		public string GetUserData()
		{
			string value = this.userData;
			return value;
		}
		
		public string GetOriginator()
		{
			string value = this.originator;
			return value;
		}
		
		public string GetDestination()
		{
			string value = this.destination;
			return value;
		}
		
		public string GetFileFormat()
		{
			string value = this.record.Tag;
			return value;
		}
		
		public string GetFileDescription()
		{
			return this.fileDescription;
		}
		
		public string GetSignedFlag()
		{
			string value = this.record.Query;
			return value;
		}
		
		public byte[] GetRecordBytes()
		{
			byte[] value = this.recordBytes;
			return value;
		}
		
		/// <summary>
		/// An empty digest, as before FinishHash or after a null result, gives "" without calling
		/// the converter.
		/// </summary>
		public string GetRecordText()
		{
			string value;
			bool flag = this.recordBytes.Length == 0;
			if (flag)
			{
				value = "";
			}
			else
			{
				value = EncodingHelper.BytesToText(this.recordBytes);
			}
			return value;
		}
		
		/// <summary>
		/// Maps the format letter to its index: U 0, T 1, F 2, V 3, the same mapping SetFormatIndex
		/// and the Format constants use; any other letter also gives 0.
		/// </summary>
		public int GetFormatIndex()
		{
			int result;
			bool flag = TextHelper2.Matches<string, string>(this.record.Tag, "U", 186, 141);
			if (flag)
			{
				result = 0;
			}
			else
			{
				flag = TextHelper2.Matches<string, string>(this.record.Tag, "T", 692, 643);
				if (flag)
				{
					result = 1;
				}
				else
				{
					flag = TextHelper2.Matches<string, string>(this.record.Tag, "V", 778, 829);
					if (flag)
					{
						result = 3;
					}
					else
					{
						flag = TextHelper2.Matches<string, string>(this.record.Tag, "F", 806, 785);
						if (flag)
						{
							result = 2;
						}
						else
						{
							result = 0;
						}
					}
				}
			}
			return result;
		}
		
		public int GetMaxRecordSize()
		{
			int value = this.record.Weight;
			return value;
		}
		
		public int GetFileSize()
		{
			int value = this.record.Index;
			return value;
		}
		
		public int GetOriginalSize()
		{
			return this.originalSize;
		}
		
		public int GetRestartPosition()
		{
			int value = this.record.Total;
			return value;
		}
		
		public int GetSecurityLevel()
		{
			return this.securityLevel;
		}
		
		public int GetCipherSelection()
		{
			int value = this.cipherSelection;
			return value;
		}
		
		public int GetCompression()
		{
			int result = this.compression;
			return result;
		}
		
		public int GetEnvelopingFormat()
		{
			int value = this.envelopingFormat;
			return value;
		}
		
		public void SetVirtualFileName(string value)
		{
			this.record.Key = value;
		}
		
		/// <summary>
		/// Changing the date here, or the time in SetFileTime, clears Label so the next
		/// ResolveFileTime recomputes it.
		/// </summary>
		public void SetFileDate(string value)
		{
			this.fileDate = value;
			this.record.Label = "";
		}

		public void SetFileTime(string value)
		{
			this.record.Value = value;
			this.record.Label = "";
		}
		
		public void SetUserData(string value)
		{
			this.userData = value;
		}
		
		public void SetOriginator(string value)
		{
			this.originator = value;
		}
		
		public void SetDestination(string value)
		{
			this.destination = value;
		}
		
		public void SetFileFormat(string value)
		{
			this.record.Tag = value;
		}
		
		public void SetFileDescription(string value)
		{
			this.fileDescription = value;
		}
		
		public void SetSignedFlag(string value)
		{
			this.record.Query = value;
		}
		
		/// <summary>
		/// Indexes outside 0..3 leave the letter unchanged.
		/// </summary>
		public void SetFormatIndex(int index)
		{
			switch (index)
			{
			case 0:
				this.record.Tag = "U";
				break;
			case 1:
				this.record.Tag = "T";
				break;
			case 2:
				this.record.Tag = "F";
				break;
			case 3:
				this.record.Tag = "V";
				break;
			}
		}
		
		public void SetMaxRecordSize(int value)
		{
			this.record.Weight = value;
		}
		
		public void SetFileSize(int value)
		{
			this.record.Index = value;
		}
		
		public void SetOriginalSize(int value)
		{
			this.originalSize = value;
		}
		
		public void SetRestartPosition(int value)
		{
			this.record.Total = value;
		}
		
		public void SetSecurityLevel(int value)
		{
			this.securityLevel = value;
		}
		
		public void SetCipherSelection(int value)
		{
			this.cipherSelection = value;
		}

		public void SetCompression(int value)
		{
			this.compression = value;
		}
		
		public void SetEnvelopingFormat(int value)
		{
			this.envelopingFormat = value;
		}
		
		/// <summary>
		/// Label caches the formatted date and time and is kept only when format matches
		/// record.Path; any other format clears it. An empty Label is rebuilt through
		/// FormatTimestamp, which throws ConnectionException 680 on a date or time it cannot parse.
		/// </summary>
		public string ResolveFileTime(string format)
		{
			bool flag = TextHelper2.Matches<string, string>(format, this.record.Path, 298, 285);
			if (!flag)
			{
				this.record.Label = "";
			}
			flag = EncodeStream.GetStringLength<string>(this.record.Label, 876, 859) == 0;
			if (flag)
			{
				this.record.Label = VirtualFileHeader.FormatTimestamp(this.fileDate, this.record.Value, format);
			}
			string value = this.record.Label;
			return value;
		}

		/// <summary>
		/// Builds a copy of the name for use in file names. Characters in the listed punctuation
		/// set are kept, others only if RecordEventSink.MatchesToken accepts them, and the rest are
		/// dropped, so the result may be shorter than the name or empty.
		/// </summary>
		public string SanitizeVirtualFileName()
		{
			string text = "";
			for (int i = 0; i < this.record.Key.Length; i++)
			{
				char c = DotStuffedReader.CharAt<string>(this.record.Key, i, 'ɝ', 589);
				bool isAllowedSymbol;
				switch (c)
				{
				case ' ':
				case '!':
				case '#':
				case '$':
				case '%':
				case '&':
				case '\'':
				case '(':
				case ')':
				case '+':
				case ',':
				case '-':
				case '.':
				case ';':
				case '=':
				case '@':
				case '[':
				case ']':
				case '^':
				case '_':
				case '`':
				case '{':
				case '}':
				case '~':
					isAllowedSymbol = true;
					break;
				default:
					isAllowedSymbol = false;
					break;
				}
				if (isAllowedSymbol)
				{
					text = (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(text, c, 549, 552);
				}
				else if (RecordEventSink.MatchesToken(c, 764, 'ʢ'))
				{
					text = (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(text, c, 924, 913);
				}
			}
			return text;
		}
		
		/// <summary>
		/// Replacements run in a fixed order: the sanitised name, %VirtualFileDate% as date
		/// followed by time, originator, destination and user data, then the generated tokens. Each
		/// step searches the output of the previous ones, so an inserted value that contains a
		/// later token gets expanded too.
		/// </summary>
		public string ExpandTokens(string template)
		{
			string result = VirtualFileHeader.ReplaceToken(template, "%VirtualFileName%", this.SanitizeVirtualFileName());
			result = VirtualFileHeader.ReplaceToken(result, "%VirtualFileDate%", PathAndCryptoSupport.JoinPaths<string, string>(this.fileDate, this.record.Value, 979, 1012));
			result = VirtualFileHeader.ReplaceToken(result, "%Originator%", this.originator);
			result = VirtualFileHeader.ReplaceToken(result, "%Destination%", this.destination);
			result = VirtualFileHeader.ReplaceToken(result, "%UserData%", this.userData);
			// Under the lock a new timestamp is generated until it differs from the last one
			// handed out by any instance, so two expansions in a row never receive the same
			// %CurrentTime% value.
			bool flag = VirtualFileHeader.ContainsToken(result, "%CurrentTime%");
			if (flag)
			{
				string timestamp = "";
				object lockObject;
				MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObject = VirtualFileHeader.timestampLock, 'Ϳ', 854);
				try
				{
					timestamp = VirtualFileHeader.NewTimestamp();
					while (TextHelper2.Matches<string, string>(timestamp, VirtualFileHeader.lastTimestamp, 717, 762))
					{
						timestamp = VirtualFileHeader.NewTimestamp();
					}
					VirtualFileHeader.lastTimestamp = timestamp;
				}
				finally
				{
					ResponseWrapper.ReleaseLock<object>(lockObject, 'ʂ', 645);
				}
				result = VirtualFileHeader.ReplaceToken(result, "%CurrentTime%", timestamp);
			}
			flag = VirtualFileHeader.ContainsToken(result, "%GUID%");
			if (flag)
			{
				// The replacement is the default text from EncodingHelper with every "-" removed,
				// then trimmed.
				result = VirtualFileHeader.ReplaceToken(result, "%GUID%", EnumParser.TrimText<string>(TransferPump.ReplaceText<string, string, string>(EncodingHelper.GetDefaultText(), "-", "", 'ȕ', 'ș'), 593, 600));
			}
			// Only the first %VirtualFileDate:format% is expanded. The format is the text between
			// the prefix and the next "%", and the whole placeholder including that "%" is
			// replaced. For "%VirtualFileDate:yyyyMMdd%.txt", start is 0, formatStart 17 and
			// formatEnd 25, so "yyyyMMdd" is the format and ".txt" follows the formatted date.
			// When formatEnd is not beyond formatStart, or start is negative, the text stays as
			// is.
			string datePrefix = "%VirtualFileDate:";
			flag = VirtualFileHeader.ContainsToken(result, datePrefix);
			if (flag)
			{
				// The search runs on EncodeValue conversions of both strings, while the cut uses
				// the unconverted result, so indexes found in the converted text are applied to
				// the original.
				int start = ConnectionHandlerBase2.FindTextIndex<string, string>(TransferEventsBase.EncodeValue<string>(result, '͌', 855), TransferEventsBase.EncodeValue<string>(datePrefix, '˟', 708), 251, 147);
				int formatStart = start + EncodeStream.GetStringLength<string>(datePrefix, 249, 206);
				int formatEnd = EventSinkBase6.FindIndexOf<string, string>(result, "%", formatStart, 605, 'ȥ');
				flag = (formatEnd <= formatStart || start < 0);
				if (!flag)
				{
					string format = EncodingHelper.Substring(result, formatStart, formatEnd);
					string formatted = VirtualFileHeader.FormatTimestamp(this.fileDate, this.record.Value, format);
					result = string.Concat(new object[]
					{
						EncodingHelper.Substring(result, 0, start),
						formatted,
						EncodingHelper.SubstringFrom(result, formatEnd + 1)
					});
				}
			}
			return result;
		}

		private static string NewTimestamp()
		{
			string value = new DateTimeHelper().Format("");
			return value;
		}
		
		/// <summary>
		/// A null text or token counts as not found; otherwise both go through the same EncodeValue
		/// conversion before the containment test.
		/// </summary>
		private static bool ContainsToken(string text, string token)
		{
			bool result;
			bool flag = text == null || token == null;
			if (flag)
			{
				result = false;
			}
			else
			{
				result = TransferEventsBase.EncodeValue<string>(text, 'ȭ', 566).Contains(TransferEventsBase.EncodeValue<string>(token, '8', 35));
			}
			return result;
		}
		
		/// <summary>
		/// Returns source unchanged when source or token is null or empty, replacement is null, or
		/// the token is absent. For each hit found in the converted text, the source before it is
		/// copied, replacement is appended and copying resumes after the token; "a%X%b" with "%X%"
		/// and "1" gives "a1b".
		/// </summary>
		private static string ReplaceToken(string source, string token, string replacement)
		{
			bool flag = source == null || EncodeStream.GetStringLength<string>(source, 965, 1010) == 0 || token == null || EncodeStream.GetStringLength<string>(token, 487, 464) == 0 || replacement == null;
			string result;
			if (flag)
			{
				result = source;
			}
			else
			{
				string searchText = TransferEventsBase.EncodeValue<string>(source, 'ŝ', 326);
				string searchToken = TransferEventsBase.EncodeValue<string>(token, 'O', 84);
				int index = ConnectionHandlerBase2.FindTextIndex<string, string>(searchText, searchToken, 462, 422);
				flag = (index < 0);
				if (flag)
				{
					result = source;
				}
				else
				{
					System.Text.StringBuilder builder = new System.Text.StringBuilder();
					int copied = 0;
					do
					{
						flag = (index > copied);
						if (flag)
						{
							ExcelSession.N<System.Text.StringBuilder, string>(builder, EncodingHelper.Substring(source, copied, index), 724, 684);
						}
						ExcelSession.N<System.Text.StringBuilder, string>(builder, replacement, 890, 770);
						copied = index + EncodeStream.GetStringLength<string>(token, 403, 420);
						index = EventSinkBase6.FindIndexOf<string, string>(searchText, searchToken, copied, 746, 'ʒ');
					}
					while (index >= 0);
					flag = (copied > 0 && copied < source.Length);
					if (flag)
					{
						builder.Append(EncodingHelper.SubstringFrom(source, copied));
					}
					result = builder.ToString();
				}
			}
			return result;
		}
		
		/// <summary>
		/// Version 2 and above take the first 8 characters of the formatted time as the date,
		/// version 1 the first 6; the remainder becomes the time.
		/// </summary>
		public void ApplyTimestamp(DateTimeHelper time, int version)
		{
			bool flag = version >= 2;
			if (flag)
			{
				string text = time.Format("");
				this.fileDate = EncodingHelper.Substring(text, 0, 8);
				this.record.Value = EncodingHelper.SubstringFrom(text, 8);
			}
			else
			{
				string text = time.Format("");
				this.fileDate = EncodingHelper.Substring(text, 0, 6);
				this.record.Value = EncodingHelper.SubstringFrom(text, 6);
			}
		}

		public void ApplyTimestampText(string text, int version)
		{
			bool flag = version >= 2;
			if (flag)
			{
				this.fileDate = EncodingHelper.Substring(text, 0, 8);
				this.record.Value = EncodingHelper.SubstringFrom(text, 8);
			}
			else
			{
				this.fileDate = EncodingHelper.Substring(text, 0, 6);
				this.record.Value = EncodingHelper.SubstringFrom(text, 6);
			}
		}
		
		/// <summary>
		/// Any failure creating or initialising the hasher is rethrown as ConnectionException 220
		/// carrying the original exception text.
		/// </summary>
		public void CreateHasher()
		{
			try
			{
				this.hasher = new Hasher("sha1");
				this.hasher.Initialize();
			}
			catch (Exception ex)
			{
				throw new ConnectionException(220, PathAndCryptoSupport.JoinPaths<string, string>("Unknown crypto error: ", ConnectionException.GetExceptionText(ex), 787, 820));
			}
		}

		/// <summary>
		/// Needs CreateHasher first, since ResetFields leaves the hasher null.
		/// </summary>
		public void HashBytes(byte[] data)
		{
			this.hasher.Update(data);
		}
		
		/// <summary>
		/// A null digest is stored as an empty array, so recordBytes is never null after this call.
		/// </summary>
		public void FinishHash()
		{
			this.recordBytes = this.hasher.Finish();
			bool flag = this.recordBytes == null;
			if (flag)
			{
				this.recordBytes = new byte[0];
			}
		}

		/// <summary>
		/// Both marker methods parse the name with OdetteFtpHelper.ParseCertificateOperation, where
		/// -1 means no marker.
		/// </summary>
		public bool HasMarker()
		{
			bool result = !OdetteFtpHelper.ParseCertificateOperation(this.record.Key).Equals(-1);
			return result;
		}

		public int GetMarkerIndex()
		{
			int result = OdetteFtpHelper.ParseCertificateOperation(this.record.Key);
			return result;
		}
		
		/// <summary>
		/// Date and time are joined and parsed. A 12-character stamp, the version 1 width of 6 plus
		/// 6, first goes through ReplaceText with "20" and "0000". Any exception from parsing or
		/// formatting becomes ConnectionException 680.
		/// </summary>
		public static string FormatTimestamp(string date, string time, string format)
		{
			string formatted;
			try
			{
				string stamp = PathAndCryptoSupport.JoinPaths<string, string>(date, time, 425, 398);
				bool flag = EncodeStream.GetStringLength<string>(stamp, 243, 196) == 12;
				if (flag)
				{
					stamp = TransferPump.ReplaceText<string, string, string>("20", stamp, "0000", 'œ', 'Ř');
				}
				DateTimeHelper parsed = new DateTimeHelper(DateTimeHelper.ParseDateAdjusted(stamp, false));
				formatted = parsed.Format(format);
			}
			catch (Exception)
			{
				throw new ConnectionException(680, "Invalid date timestamp.");
			}
			return formatted;
		}
		
		/// <summary>
		/// Null or empty input gives ""; otherwise the value is parsed and reformatted.
		/// </summary>
		public static string ParseTimestampPart(string value, int version)
		{
			bool flag = value == null || EncodeStream.GetStringLength<string>(value, 519, 560) == 0;
			string result;
			if (flag)
			{
				result = "";
			}
			else
			{
				DateTimeHelper parsed = new DateTimeHelper(DateTimeHelper.ParseDateAdjusted(value, false));
				flag = (version >= 2);
				if (flag)
				{
					result = parsed.Format("");
				}
				else
				{
					result = parsed.Format("");
				}
			}
			return result;
		}
		
		/// <summary>
		/// Offsets count from offset, whose own byte is skipped; WriteHeaderTo writes "H" there.
		/// The name is at 1 (26 characters). Versions 2 and above have the date at 30 (8) and time
		/// at 38 (10), version 1 the date at 36 (6) and time at 42 (6). Both layouts meet at user
		/// data 48 (8), destination 56 (25), originator 81 (25), format 106 (1) and maximum record
		/// size 107 (5). Name, user data, destination and originator are trimmed; date and time are
		/// not.
		/// </summary>
		public void ParseHeader(byte[] data, int offset, int version)
		{
			this.ResetFields();
			this.record.Key = EnumParser.TrimText<string>(EncodingHelper.DecodePlatformRange(data, offset + 1, 26), 716, 710);
			bool flag = version >= 2;
			if (flag)
			{
				this.fileDate = EncodingHelper.DecodePlatformRange(data, offset + 30, 8);
				this.record.Value = EncodingHelper.DecodePlatformRange(data, offset + 38, 10);
			}
			else
			{
				this.fileDate = EncodingHelper.DecodePlatformRange(data, offset + 36, 6);
				this.record.Value = EncodingHelper.DecodePlatformRange(data, offset + 42, 6);
			}
			this.userData = EnumParser.TrimText<string>(EncodingHelper.DecodePlatformRange(data, offset + 48, 8), 696, 690);
			this.destination = EnumParser.TrimText<string>(EncodingHelper.DecodePlatformRange(data, offset + 56, 25), 802, 808);
			this.originator = EnumParser.TrimText<string>(EncodingHelper.DecodePlatformRange(data, offset + 81, 25), 379, 369);
			this.record.Tag = EncodingHelper.DecodePlatformRange(data, offset + 106, 1);
			this.record.Weight = NumberParser.ParseIntValue<string>(EncodingHelper.DecodePlatformRange(data, offset + 107, 5), 410, 459);
			// Version 3 continues with file size 112 (13), original size 125 (13), restart
			// position 138 (17), security 155 (2), cipher 157 (2), compression 159, enveloping
			// 160, signed flag 161, a 3-digit description length at 162 and the ASCII description
			// from 165.
			flag = version == 3;
			if (flag)
			{
				this.record.Index = NumberParser.ParseIntValue<string>(EncodingHelper.DecodePlatformRange(data, offset + 112, 13), 903, 982);
				this.originalSize = NumberParser.ParseIntValue<string>(EncodingHelper.DecodePlatformRange(data, offset + 125, 13), 867, 818);
				this.record.Total = NumberParser.ParseIntValue<string>(EncodingHelper.DecodePlatformRange(data, offset + 138, 17), 231, 182);
				this.securityLevel = NumberParser.ParseIntValue<string>(EncodingHelper.DecodePlatformRange(data, offset + 155, 2), 821, 868);
				this.cipherSelection = NumberParser.ParseIntValue<string>(EncodingHelper.DecodePlatformRange(data, offset + 157, 2), 61, 108);
				this.compression = NumberParser.ParseIntValue<string>(EncodingHelper.DecodePlatformRange(data, offset + 159, 1), 160, 241);
				this.envelopingFormat = NumberParser.ParseIntValue<string>(EncodingHelper.DecodePlatformRange(data, offset + 160, 1), 788, 837);
				this.record.Query = EncodingHelper.DecodePlatformRange(data, offset + 161, 1);
				int descriptionLength = NumberParser.ParseIntValue<string>(EncodingHelper.DecodePlatformRange(data, offset + 162, 3), 276, 325);
				// A declared description longer than the bytes after offset + 165 throws "Packet
				// too short." before anything is decoded.
				if (descriptionLength > 0 && descriptionLength > data.Length - offset - 165)
				{
					throw new ConnectionException(0, "Packet too short.");
				}
				this.fileDescription = ((descriptionLength > 0) ? EncodingHelper.DecodeAsciiRange(data, offset + 165, descriptionLength) : "");
			}
			else
			{
				// Versions 1 and 2 carry only file size at 112 (7) and restart position at 119
				// (9), read with int.Parse, which throws on text that is not a whole number.
				this.record.Index = int.Parse(EncodingHelper.DecodePlatformRange(data, offset + 112, 7));
				this.record.Total = int.Parse(EncodingHelper.DecodePlatformRange(data, offset + 119, 9));
			}
		}
		
		/// <summary>
		/// Mirrors ParseHeader: text is padded with spaces and numbers with leading zeros to the
		/// widths ParseHeader reads. The fields fill 128 characters for versions 1 and 2 and 165
		/// for version 3 before the description. A value too wide for its field throws
		/// ConnectionException 202 with the given field name.
		/// </summary>
		public void WriteHeaderTo(PacketBuffer packet, int version)
		{
			packet.WriteText("H");
			packet.WriteBoundedString(this.record.Key, 26, "Virtual Filename");
			bool flag = version >= 2;
			if (flag)
			{
				// The reserved gap is 3 characters here and 9 in the version 1 layout, keeping
				// user data at offset 48 in both.
				packet.WriteBoundedString("", 3, "Reserved");
				packet.WriteBoundedString(this.fileDate, 8, "Viatual File Date");
				packet.WriteBoundedString(this.record.Value, 10, "Viatual File Time");
			}
			else
			{
				packet.WriteBoundedString("", 9, "Reserved");
				packet.WriteBoundedString(this.fileDate, 6, "Viatual File Date");
				packet.WriteBoundedString(this.record.Value, 6, "Viatual File Time");
			}
			packet.WriteBoundedString(this.userData, 8, "User Data");
			packet.WriteBoundedString(this.destination, 25, "Destination");
			packet.WriteBoundedString(this.originator, 25, "Originator");
			packet.WriteBoundedString(this.record.Tag, 1, "File Format");
			packet.WriteNumericText((long)this.record.Weight, 5, "Maximum Record Size");
			flag = version < 3;
			if (flag)
			{
				packet.WriteNumericText((long)this.record.Index, 7, "File Size, 1K blocks");
				packet.WriteNumericText((long)this.record.Total, 9, "Restart Position");
			}
			else
			{
				packet.WriteNumericText((long)this.record.Index, 13, "File Size, 1K blocks");
				packet.WriteNumericText((long)this.originalSize, 13, "Original File Size, 1K blocks");
				packet.WriteNumericText((long)this.record.Total, 17, "Restart Position");
				packet.WriteNumericText((long)this.securityLevel, 2, "Security Level");
				packet.WriteNumericText((long)this.cipherSelection, 2, "Cipher Tuite Selection");
				packet.WriteNumericText((long)this.compression, 1, "File compression algorithm");
				packet.WriteNumericText((long)this.envelopingFormat, 1, "File enveloping format.");
				packet.WriteBoundedString(this.record.Query, 1, "Signed EERP request.");
				// The length goes out as 3 digits, so an ASCII description over 999 bytes throws.
				byte[] description = (byte[])EncodingHelper.EncodeAsciiText(this.fileDescription);
				packet.WriteNumericText((long)description.Length, 3, "Virtual File Description Length");
				packet.WriteBytes(description);
			}
		}
		
		/// <summary>
		/// Letter indexes used by GetFormatIndex and SetFormatIndex; the FormatIndex constants
		/// repeat the same values.
		/// </summary>
		public const int FormatU = 0;
		
		public const int FormatT = 1;
		
		public const int FormatF = 2;
		
		public const int FormatV = 3;
		
		public const int FormatIndexU = 0;
		
		public const int FormatIndexT = 1;
		
		public const int FormatIndexF = 2;
		
		public const int FormatIndexV = 3;
		
		private string fileDate;
		
		private string userData;
		
		private string originator;
		
		private string destination;
		
		private string fileDescription;
		
		private byte[] recordBytes;
		
		private int originalSize;
		
		private int securityLevel;
		
		private int cipherSelection;
		
		private int compression;
		
		private int envelopingFormat;
		
		private Hasher hasher;

		/// <summary>
		/// Slots used here: Key is the name, Value the time, Label the cached formatted time, Path
		/// the format that cache serves, Tag the format letter, Query the signed flag, Weight the
		/// maximum record size, Index the file size and Total the restart position.
		/// </summary>
		private MelmeTro.help.mft.pg_scpsendreceive_rst.TransferRecord record = new MelmeTro.help.mft.pg_scpsendreceive_rst.TransferRecord();
		
		/// <summary>
		/// Static, so the %CurrentTime% uniqueness check spans all instances.
		/// </summary>
		private static object timestampLock = new object();

		private static string lastTimestamp = "";
	}
}
