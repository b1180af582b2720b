namespace QuadeRix
{
	/// <summary>
	/// Reads and writes OpenPGP packet sequences (keyrings and messages).
	/// <br/><br/>
	/// Reference: [RFC 4880] - 4.2.  Packet Headers <br/>
	/// A packet starts with a tag octet with bit 7 set. In the old format bits 5-2 hold the tag and
	/// bits 1-0 the length type (1, 2 or 4 length octets, or 3 for a length running to the end); in
	/// the new format bit 6 is set, bits 5-0 hold the tag and a one, two or five octet length or a
	/// partial length follows.
	/// </summary>
	internal partial class KeyRingIo
	{
		internal sealed class ProxyState {
			internal IdocSchemaGenerator Component;
			internal IPublicMetricsEvents Events;
		}
		/// <summary>True when the signature is missing or has not been made or read yet.</summary>
		internal static bool H(PgpVerifierKey signature)
		{
			return signature == null || signature.IsEmpty();
		}

		/// <summary>Reads every packet in data, whole, into packets.</summary>
		internal static void c(ElementList packets, byte[] data, int length)
		{
			ByteSource source = new ByteSource(data, length);
			while (ReadPacket(source, packets, false))
			{
			}
		}

		/// <summary>
		/// Reads the next packet from source into packets. The data packets (compressed, encrypted
		/// and literal) keep reading their data from source as it is consumed.
		/// </summary>
		internal static void I(IByteCounter source, ElementList packets)
		{
			ReadPacket(source, packets, true);
		}

		/// <summary>Writes each packet with its header to output.</summary>
		internal static void m(ElementList packets, TextBuffer2 output)
		{
			for (int index = 0; index < packets.GetCount(); index++)
			{
				PgpPacket packet = (PgpPacket)packets.GetItem(index);
				byte[] body = packet.ToByteArray();
				int length = packet.GetLength();
				if (packet.IsNewFormat())
				{
					output.@do((byte)(0xC0 | (packet.GetTag() & 63)));
					PgpPacket.WriteLengthHeader(output, length, false);
				}
				else
				{
					int size = length < 256 ? 1 : (length < 65536 ? 2 : 4);
					output.@do((byte)(0x80 | ((packet.GetTag() & 15) << 2) | (size == 4 ? 2 : size - 1)));
					PgpUtil.AppendTimeBytes(output, length, size);
				}
				output.Append(body, length);
			}
		}

		private static PgpPacket CreatePacket(int tag)
		{
			switch (tag)
			{
				case 1:
					return new CipherWriter();
				case 2:
					return new PgpVerifierKey();
				case 3:
					return new SymmetricKeyEncSessionPacket();
				case 4:
					return new DataWriter();
				case 5:
					return new SecretKeyPacket();
				case 6:
					return new KeyPacketBase();
				case 7:
					return new SecretSubkeyPacket();
				case 8:
					return new CompressedDataPacket();
				case 9:
					return new SymmetricEncDataPacket();
				case 11:
					return new LiteralDataPacket();
				case 13:
					return new KeyMaterial();
				case 18:
					return new SymmetricEncIntegrityPacket();
				default:
					// Public subkeys (14), user attributes (17) and the packets kept only as they
					// are (markers, trust) carry their own tag.
					PgpPacket packet = tag == 14 ? new PgpSignatureV4() : (tag == 17 ? (PgpPacket)new AttributeData() : new PgpPacket());
					packet.BeginTag(tag);
					return packet;
			}
		}

		private static int ReadByte(IByteCounter source)
		{
			int value = source.ReadByte();
			if (value < 0)
			{
				throw new ConnectionException(105, PgpUtil.GetPacketErrorMessage(105));
			}
			return value;
		}

		/// <summary>Reads a length header; the first octet is given. Returns the length, or -1 to the end.</summary>
		private static int ReadLength(IByteCounter source, int first, bool newFormat, out bool partial)
		{
			byte[] header = new byte[5];
			header[0] = (byte)first;
			int extra = PgpPacket.ReadLengthFrom(header, newFormat, true);
			for (int index = 0; index < extra; index++)
			{
				header[index + 1] = (byte)ReadByte(source);
			}
			partial = newFormat && PgpPacket.IsPartialLength(header[0]);
			return PgpPacket.ReadLengthFrom(header, newFormat, false);
		}

		/// <summary>Reads count bytes, following partial-length chunks; count -1 reads to the end of the packet.</summary>
		private static void ReadBody(IByteCounter source, TextBuffer2 output, int count, ref int remaining, ref bool partial)
		{
			byte[] buffer = new byte[8192];
			while (count != 0)
			{
				if (remaining == 0)
				{
					if (!partial)
					{
						if (count > 0)
						{
							throw new ConnectionException(105, PgpUtil.GetPacketErrorMessage(105));
						}
						return;
					}
					remaining = ReadLength(source, ReadByte(source), true, out partial);
				}
				int want = buffer.Length;
				if (remaining >= 0 && remaining < want)
				{
					want = remaining;
				}
				if (count > 0 && count < want)
				{
					want = count;
				}
				int read = source.ReadDecoded(buffer, want);
				if (read <= 0)
				{
					if (remaining < 0 && count < 0)
					{
						return;
					}
					throw new ConnectionException(105, PgpUtil.GetPacketErrorMessage(105));
				}
				output.Append(buffer, read);
				if (remaining > 0)
				{
					remaining -= read;
				}
				if (count > 0)
				{
					count -= read;
				}
			}
		}

		/// <summary>Reads one packet into packets; false when the source is at its end.</summary>
		private static bool ReadPacket(IByteCounter source, ElementList packets, bool stream)
		{
			int first = source.ReadByte();
			if (first < 0)
			{
				return false;
			}
			if ((first & 0x80) == 0)
			{
				throw new ConnectionException(105, PgpUtil.GetPacketErrorMessage(105));
			}
			bool newFormat = (first & 0x40) != 0;
			int tag = newFormat ? first & 63 : (first >> 2) & 15;
			bool partial;
			int remaining = ReadLength(source, newFormat ? ReadByte(source) : first, newFormat, out partial);
			PgpPacket packet = CreatePacket(tag);
			packet.SetNewFormat(newFormat);
			TextBuffer2 body = new TextBuffer2();
			if (stream && packet is CompressedPacketBase)
			{
				// Only the fixed fields before the data are read here: the compression algorithm,
				// the integrity-protected version, or the literal format, name and date.
				if (tag == 8 || tag == 18)
				{
					ReadBody(source, body, 1, ref remaining, ref partial);
				}
				else if (tag == 11)
				{
					ReadBody(source, body, 2, ref remaining, ref partial);
					ReadBody(source, body, LiteralDataPacket.HeaderLength(body.ToArray()[1] & 255) - 2, ref remaining, ref partial);
				}
				packet.Feed(body.ToArray(), body.GetLength());
				CompressedPacketBase data = (CompressedPacketBase)packet;
				data.SetSource(source);
				data.SetRemaining(remaining);
				data.SetPartial(partial);
			}
			else
			{
				ReadBody(source, body, -1, ref remaining, ref partial);
				packet.Feed(body.ToArray(), body.GetLength());
			}
			packets.Add(packet);
			return true;
		}

		/// <summary>A byte array read as a packet source.</summary>
		private sealed class ByteSource : IByteCounter
		{
			private readonly byte[] data;
			private readonly int length;
			private int position;

			internal ByteSource(byte[] data, int length)
			{
				this.data = data;
				this.length = length;
				position = 0;
			}

			public int GetZero()
			{
				return 0;
			}

			public int ReadByte()
			{
				return position < length ? data[position++] & 255 : -1;
			}

			public int ReadDecoded(byte[] buffer, int count)
			{
				if (position >= length)
				{
					return -1;
				}
				int read = PgpUtil.MinOf(count, length - position);
				PgpUtil.CopyBytes(data, position, buffer, 0, read);
				position += read;
				return read;
			}
		}
	}
}
