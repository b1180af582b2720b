/*
 * Holds an attribute name, its raw byte value, a modification-operation code and an optional
 * LdapConnection2. When a connection is attached and enables friendly GUID or SID output,
 * GetNormalized turns the raw bytes of a matching attribute into readable text bytes. SetEncoded
 * and SetSegment turn such text back into raw bytes before storing it. Both conversions pass the
 * input through when their conditions fail and swallow exceptions. GetCharSequence also asks the
 * connection whether to report UTF-8.
 */
using System;
using System.Timers;

namespace QuadeRix
{
	internal sealed class EncodedValue : EdiNodeBase
	{
		public const int ModOpNone = 0;

		public const int ModOpSid = 1;

		public const int ModOpGuid = 2;

		public EncodedValue()
			: this("", "", 0)
		{
		}



		public EncodedValue(string name)
			: this(name, EdiConstants2.EmptyBytes, 0)
		{
		}



		public EncodedValue(string name, string value)
			: this(name, value, 0)
		{
		}



		/// <summary>
		/// A string value is stored as the bytes from EncodingHelper.EncodeDefault.
		/// </summary>
		public EncodedValue(string name, string value, int modOp)
			: this(name, EncodingHelper.EncodeDefault(value), modOp)
		{
		}



		/// <summary>
		/// Chains with a null connection, so no friendly conversion happens until SetSource
		/// supplies one.
		/// </summary>
		public EncodedValue(string name, byte[] value, int modOp)
			: this(null, name, value, modOp)
		{
		}



		public EncodedValue(LdapConnection2 connection, string name, byte[] value, int modOp)
		{
			source = connection;
			this.attributeName = name;
			// The mod-op code is kept in valueBlock.Length and the bytes in valueBlock.Data; modOp
			// is stored exactly as given.
			this.valueBlock.Length = modOp;
			this.valueBlock.Data = value;
		}



		public int GetModOp()
		{
			return this.valueBlock.Length;
		}



		public string GetOsMajorVersion()
		{
			return this.attributeName;
		}



		public byte[] GetRawBytes()
		{
			return this.valueBlock.Data;
		}



		public byte[] GetNormalized()
		{
			return this.ToFriendlyBytes(this.GetRawBytes());
		}



		public void SetModOp(int value)
		{
			// Only 0, 1 and 2 (ModOpNone, ModOpSid, ModOpGuid) are accepted. Anything else raises
			// ConnectionException 202 and leaves the stored code unchanged.
			if (value < 0 || value > 2)
			{
				throw new ConnectionException(202, "Invalid ModOp value.");
			}
			this.valueBlock.Length = value;
		}



		public void SetText(string value)
		{
			this.attributeName = value;
		}



		public void SetRawBytes(byte[] value)
		{
			this.valueBlock.Data = value;
		}



		public void SetEncoded(byte[] value)
		{
			this.SetRawBytes(this.FromFriendlyBytes(value));
		}



		public void SetSegment(byte[] value, int offset, int length)
		{
			this.SetEncoded(EncodingHelper.SliceBytes(value, offset, length));
		}



		public void SetSource(LdapConnection2 connection)
		{
			source = connection;
		}



		/// <summary>
		/// Returns value unchanged unless a connection is set, the name is non-empty and value has
		/// bytes. The GUID check runs before the Sid check, and bytes is replaced only after a
		/// conversion completes, so an exception leaves the original bytes.
		/// </summary>
		private byte[] ToFriendlyBytes(byte[] value)
		{
			byte[] bytes = value;
			try
			{
				if (source != null && !EncodingHelper.IsNullOrEmpty(this.attributeName) && value != null && value.Length > 0)
				{
					if (source.GetIncludeFriendlyGuid() && MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix(this.attributeName, "GUID", 345, 'ń'))
					{
						bytes = EncodingHelper.EncodeDefault(EncodingHelper.FormatGuid(value));
					}
					else if (source.GetIncludeFriendlySid() && MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix(this.attributeName, "Sid", 631, 'ɪ') && value.Length >= 28)
					{
						// Output is S-b0-b1 followed by five 4-byte fields from offsets 8, 12, 16,
						// 20 and 24, each formatted by EncodingHelper.PlatformHelper. The num += 6
						// step skips bytes 2 to 7, and bytes past 28 are never read.
						int num = 0;
						string sid = "S";
						sid = String.Concat(sid, "-");
						sid = String.Concat(sid, value[num++]);
						sid = String.Concat(sid, "-");
						sid = String.Concat(sid, value[num++]);
						num += 6;
						sid = String.Concat(sid, "-");
						sid = String.Concat(sid, EncodingHelper.PlatformHelper(value, num, 4));
						num += 4;
						sid = String.Concat(sid, "-");
						sid = String.Concat(sid, EncodingHelper.PlatformHelper(value, num, 4));
						num += 4;
						sid = String.Concat(sid, "-");
						sid = String.Concat(sid, EncodingHelper.PlatformHelper(value, num, 4));
						num += 4;
						sid = String.Concat(sid, "-");
						sid = String.Concat(sid, EncodingHelper.PlatformHelper(value, num, 4));
						num += 4;
						sid = String.Concat(sid, "-");
						sid = String.Concat(sid, EncodingHelper.PlatformHelper(value, num, 4));
						bytes = EncodingHelper.EncodeDefault(sid);
					}
				}
			}
			catch (Exception)
			{
			}
			return bytes;
		}



		/// <summary>
		/// Reverse of ToFriendlyBytes under the same connection, name and non-empty checks;
		/// exceptions are caught and whatever result holds at that point is returned.
		/// </summary>
		private byte[] FromFriendlyBytes(byte[] value)
		{
			byte[] result = value;
			try
			{
				if (source != null && !EncodingHelper.IsNullOrEmpty(this.attributeName) && value != null && value.Length > 0)
				{
					if (source.GetIncludeFriendlyGuid() && MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix(this.attributeName, "GUID", 316, 'ġ'))
					{
						result = EncodingHelper.ParseGuidBytes(EncodingHelper.DecodeBytesToText(value));
					}
					else if (source.GetIncludeFriendlySid() && MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix(this.attributeName, "Sid", 67, '^'))
					{
						string[] parts = EncodingHelper.SplitText(EncodingHelper.DecodeBytesToText(value), "-", true, true) as string[];
						// The text must split into at least eight parts with "S" first, otherwise
						// the input bytes are returned as they are; parts after index 7 are
						// ignored.
						if (parts != null && parts.Length >= 8 && parts[0].CompareTo("S") == 0)
						{
							// Trace: part 1 goes to byte 0, part 2 to byte 1 and, after skipping
							// five bytes, also to byte 7, so bytes 2 to 6 stay zero. Parts 3 to 7
							// become 4-byte little-endian values at offsets 8, 12, 16, 20 and 24,
							// filling exactly 28 bytes.
							int num = 0;
							result = new byte[28];
							int num2 = 1;
							while (num2 < 8)
							{
								if (num2 == 1)
								{
									result[num++] = (byte)(int.Parse(parts[num2]) & 255);
								}
								else if (num2 == 2)
								{
									result[num++] = (byte)(int.Parse(parts[num2]) & 255);
									num += 5;
									result[num++] = (byte)(int.Parse(parts[num2]) & 255);
								}
								else
								{
									EncodingHelper.WriteLittleEndian(long.Parse(parts[num2]), result, num, 4);
									num += 4;
								}
								num2++;
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}
			return result;
		}



		public override object Clone()
		{
			return this.MemberwiseClone();
		}



		/// <summary>
		/// Connections whose GetOutputStream value is 3 or more force UTF-8; otherwise the base
		/// class decides.
		/// </summary>
		public override string GetCharSequence()
		{
			if (source != null && source.GetOutputStream() >= 3)
			{
				return "UTF-8";
			}
			return base.GetCharSequence();
		}



		internal static void ApplyTimerInterval<T0>(T0 timer, double interval, int key, short check) where T0 : Timer
		{
			timer.Interval = interval;
		}

		private string attributeName;

		private AdapterEntry.ByteBlock valueBlock = new AdapterEntry.ByteBlock();

		private LdapConnection2 source;
	}
}
