/*
 * Compiles an LDAP string filter held as bytes, such as (&(cn=a*)(!(sn=b))), into a BerCodec tree
 * using the LDAP filter choice tags. Build parses lazily and caches the result in
 * carrier.Descriptor. Parse reads the opening parenthesis, then either an &, | or ! operator,
 * whose parenthesised children NextSubfilter cuts out for recursive FilterParsers, or a single
 * comparison that ParseItem encodes. A shared position index walks the payload, and syntax errors
 * surface as ConnectionException 335.
 */
#region

using System;

#endregion

namespace QuadeRix
{
	internal sealed class FilterParser
	{
		/// <summary>
		/// start is the index of this filter's opening parenthesis, and Descriptor stays null until
		/// Build runs Parse.
		/// </summary>
		internal FilterParser(byte[] filter, int start)
		{
			this.carrier = new RemoteQueryClient.BufferCarrier();
			this.carrier.Descriptor = null;
			this.carrier.Payload = filter;
			this.position = start;
		}

		/// <summary>
		/// Skips whitespace (space and bytes 9 to 13), then, if a '(' follows, scans to its
		/// matching ')' by counting depth, jumping over the byte after each backslash. It returns a
		/// parser positioned at that '('. In (&amp;(a=1)(b=2)) successive calls return parsers at 2
		/// and 7, then null at index 12, the outer ')', which ends the child loop in Parse.
		/// </summary>
		private FilterParser NextSubfilter()
		{
			while (this.carrier.Payload[this.position] == ' ' || this.carrier.Payload[this.position] >= 9 && this.carrier.Payload[this.position] <= 13)
			{
				this.position++;
			}
			int num = 0;
			int num2 = this.position;
			if (this.carrier.Payload[this.position] == 40)
			{
				while (this.position < this.carrier.Payload.Length)
				{
					byte current = this.carrier.Payload[this.position++];
					switch (current)
					{
						case 92:
						{
							this.position++;
						}
						break;
						case 40:
						{
							num++;
						}
						break;
						case 41:
						{
							num--;
						}
						break;
					}
					if (num == 0)
					{
						return new FilterParser(this.carrier.Payload, num2);
					}
				}
				// Reached when the payload ends before the parentheses balance.
				throw new ConnectionException(335, "Error in filter.");
			}
			return null;
		}

		private void WriteExtensibleMatch(BerCodec codec, string description, string value)
		{
			int num = description.IndexOf(":dn");
			bool dnAttributes = num >= 0;
			string matchingRule = "";
			string type = "";
			if (num >= 0)
			{
				type = description.Substring(0, num);
				matchingRule = description.Substring(Math.Min(num + 4, description.Length));
			}
			else
			{
				num = description.IndexOf(":");
				if (num > -1)
				{
					type = description.Substring(0, num);
					matchingRule = description.Substring(num + 1);
				}
				else
				{
					type = description;
				}
			}
			// Empty rule or type is omitted, while the match value and dnAttributes flag are
			// always written, under context tags 129 to 132, before the item is tagged 169.
			if (matchingRule.Length > 0)
			{
				codec.WriteBytesTagged(EncodingHelper.EncodePlatformText(matchingRule), 129);
			}
			if (type.Length > 0)
			{
				codec.WriteBytesTagged(EncodingHelper.EncodePlatformText(type), 130);
			}
			codec.WriteBytesTagged(EncodingHelper.EncodePlatformText(value), 131);
			codec.WriteBooleanTagged(dnAttributes, 132);
			codec.SetDepth(169);
		}

		/// <summary>
		/// Scans to the first '=' and uses the byte before it to pick the comparison: '~' approx
		/// (168), '&gt;' greater-or-equal (165), '&lt;' less-or-equal (166) or ':' extensible.
		/// Otherwise the choice waits for the value bytes.
		/// </summary>
		private BerCodec ParseItem()
		{
			int start = this.position;
			int num = 0;
			BerCodec item = new BerCodec();
			BerCodec substrings = null;
			try
			{
				while (this.carrier.Payload[this.position] != 61)
				{
					this.position++;
				}
				byte b_ = this.carrier.Payload[this.position - 1];
				switch (b_)
				{
					case 126:
					{
						num = 168;
					}
					break;
					case 62:
					{
						num = 165;
					}
					break;
					case 60:
					{
						num = 166;
					}
					break;
					case 58:
					{
						string description = EncodingHelper.DecodePlatformRange(this.carrier.Payload, start, this.position - 1 - start);
						// The extensible value runs from after '=' up to the first ')' and is
						// decoded as text with no escape handling.
						string value = EncodingHelper.DecodePlatformRange(this.carrier.Payload, this.position + 1, this.carrier.Payload.Length - (this.position + 1));
						if (value.IndexOf(")") > 0)
						{
							value = value.Substring(0, value.IndexOf(")"));
						}
						this.WriteExtensibleMatch(item, description, value);
						BerCodec result = new BerCodec();
						result.WriteNestedReader(item);
						return result;
					}
				}
				// For two-character operators the attribute ends one byte before '=', so (a>=5)
				// yields attribute a, not a>.
				int num2 = (num != 0) ? (this.position - 1) : this.position;
				byte[] v2 = new byte[num2 - start];
				UtilityHelpers.CopyArray(this.carrier.Payload, start, v2, 0, num2 - start);
				item.WriteOctetString(v2);
				// Steps over '=' so the loop starts on the first value byte.
				this.position++;
				MemoryBufferStream buffer = new MemoryBufferStream();
				// State machine on num: 0 = nothing yet, 135 = only '*' seen, 163 = plain value,
				// 164 = substrings. For (cn=ab*c*d), a sets 163, the first '*' emits initial ab
				// (128), the next '*' emits any c (129), and ')' emits final d (130).
				while (true)
				{
					byte current = this.carrier.Payload[this.position++];
					if (current == 42)
					{
						// A '*' after >=, <= or ~= falls to the default case and is rejected.
						switch (num)
						{
							case 0:
							{
								num = 135;
							}
							break;
							case 135:
							{
								num = 164;
							}
							break;
							case 163:
							{
								num = 164;
								substrings = new BerCodec();
								substrings.WriteBytesTagged(buffer.ToArray2(), 128);
							}
							break;
							case 164:
							{
								byte[] any = buffer.ToArray2();
								if (any.Length > 0)
								{
									substrings.WriteBytesTagged(any, 129);
								}
							}
							break;
							default:
								throw new ConnectionException(335, "Error in filter.");
						}
						buffer = new MemoryBufferStream();
					}
					else if (current == 41)
					{
						switch (num)
						{
							// A lone '*' as in (cn=*) becomes a present filter holding only the
							// attribute bytes under tag 135.
							case 135:
							{
								item = new BerCodec();
								item.WriteBytesTagged(v2, num);
								return item;
							}
							case 164:
							{
								byte[] finalBytes = buffer.ToArray2();
								if (finalBytes.Length > 0)
								{
									substrings.WriteBytesTagged(finalBytes, 130);
								}
								// Closes the substrings sequence and nests it after the attribute
								// description.
								substrings.BeginSequence();
								item.WriteNestedReader(substrings);
							}
							break;
							case 163:
							case 165:
							case 166:
							case 168:
							{
								item.WriteOctetString(buffer.ToArray2());
							}
							break;
						}
						item.SetDepth(num);
						return item;
					}
					else
					{
						switch (num)
						{
							case 0:
							{
								num = 163;
							}
							break;
							// Text after a leading '*', as in (cn=*x), starts substrings with no
							// initial part.
							case 135:
							{
								num = 164;
								substrings = new BerCodec();
							}
							break;
						}
						// A backslash followed by a hex digit is read as a two-digit hex escape,
						// so \2a becomes a literal 0x2A byte written into the value and never
						// treated as a wildcard. Any other escaped byte is taken as is.
						if (current == 92)
						{
							byte next = this.carrier.Payload[this.position];
							if (next >= 48 && next <= 57 || next >= 65 && next <= 70 || next >= 97 && next <= 102)
							{
								current = MultiFormatCodec.DecodeHexByte(this.carrier.Payload, this.position);
								this.position += 2;
							}
							else
							{
								current = this.carrier.Payload[this.position++];
							}
						}
						buffer.Write((int)current);
					}
				}
			}
			catch (Exception ex)
			{
				// Index overruns and other failures during the scan are rewrapped as error 335
				// carrying the original message.
				throw new ConnectionException(335, "Error in filter: " + ConnectionException.GetExceptionText(ex));
			}
		}

		private void Parse()
		{
			try
			{
				// Every filter must open with '(', and the position moves past it.
				if (this.carrier.Payload[this.position++] != 40)
				{
					throw new ConnectionException(335, "Error in filter.");
				}
				this.carrier.Descriptor = new BerCodec();
				int operation;
				if (this.carrier.Payload[this.position] == 38)
				{
					operation = 160;
				}
				else if (this.carrier.Payload[this.position] == 124)
				{
					operation = 161;
				}
				else if (this.carrier.Payload[this.position] == 33)
				{
					operation = 162;
				}
				else
				{
					// A simple comparison is nested directly, with no composite tag.
					this.carrier.Descriptor.WriteNestedReader(this.ParseItem());
					return;
				}
				this.position++;
				FilterParser child;
				// Each child parser parses its own slice, and NextSubfilter has already moved this
				// parser's position past that child.
				while ((child = this.NextSubfilter()) != null)
				{
					this.carrier.Descriptor.WriteNestedReader(child.Build());
				}
				this.carrier.Descriptor.SetDepth(operation);
			}
			catch (Exception ex)
			{
				throw new ConnectionException(335, "Error in filter: " + ConnectionException.GetExceptionText(ex));
			}
		}

		/// <summary>
		/// Parses on the first call only; later calls return the same cached BerCodec.
		/// </summary>
		internal BerCodec Build()
		{
			if (this.carrier.Descriptor == null)
			{
				this.Parse();
			}
			return this.carrier.Descriptor;
		}

		private int position;

		private const byte AndChar = 38;

		private const byte OrChar = 124;

		private const byte NotChar = 33;

		private const byte WildcardChar = 42;

		private const byte ApproxChar = 126;

		private const byte EqualsChar = 61;

		private const byte GreaterChar = 62;

		private const byte LessChar = 60;

		private const byte OpenParen = 40;

		private const byte CloseParen = 41;

		private const byte EscapeChar = 92;

		private const byte ColonChar = 58;

		private const int AndTag = 160;

		private const int OrTag = 161;

		private const int NotTag = 162;

		private const int EqualityTag = 163;

		private const int SubstringsTag = 164;

		private const int GreaterOrEqualTag = 165;

		private const int LessOrEqualTag = 166;

		private const int PresentTag = 135;

		private const int ApproxMatchTag = 168;

		private const int ExtensibleMatchTag = 169;

		private const int InitialTag = 128;

		private const int AnyTag = 129;

		private const int FinalTag = 130;

		private RemoteQueryClient.BufferCarrier carrier;
	}
}
