/*
 * Models a SEQUENCE of a bag identifier, a [0]-tagged payload and an optional SET of attributes.
 * Decoding reads the identifier first, lets its OID choose how the payload is parsed, then peeks
 * once for an attributes SET. Encoding writes the same parts, adding attributes only when their
 * flag is set. Static forwarders expose Socket.Connected and CryptExportPublicKeyInfo.
 */
using System;
using System.Net.Sockets;
using nsoftware.Sys.Internal.Public;

namespace SmtpOpsu
{
	internal sealed class Pkcs12Bag : AsnElement
	{
		internal BagIdentifierEncoder Identifier;

		internal OptionalTaggedValue Payload;

		internal AttributeSet Attributes;

		public Pkcs12Bag()
		{
			Identifier = new BagIdentifierEncoder();
			// 160 is 0xA0, the context-specific constructed [0] tag around the payload.
			Payload = new OptionalTaggedValue(160);
			Attributes = new AttributeSet();
			IsNested = false;
			base.ExpectedTag = 48;
		}

		public override void Encode(Asn1Codec writer)
		{
			object codec = new Asn1Codec();
			Identifier.Encode((Asn1Codec)codec);
			Payload.Encode((Asn1Codec)codec);
			bool flag = !Attributes.IsAllowEmpty();
			if (!flag)
			{
				Attributes.SetTag(49);
				Attributes.Encode((Asn1Codec)codec);
			}
			((Asn1Codec)codec).SetIdentifier(base.ExpectedTag);
			writer.WriteEncoded((codec as Asn1Codec).BuildEncoding());
		}

		protected internal override int Decode(byte[] data, int offset)
		{
			offset = Identifier.ReadFrom(data, offset);
			int result;
			bool flag = Identifier.IsComplete;
			if (!flag)
			{
				result = offset;
			}
			else
			{
				// Only the two OIDs tested here get a payload parser, each with its own element;
				// any other OID leaves Payload unread and goes straight to the attributes check.
				flag = !NodeLocation.MatchesText<string, string>(Identifier.Oid, "1.2.840.113549.1.12.10.1.2", 0, '?');
				if (!flag)
				{
					offset = Payload.ParseWithField(data, offset, new HandleComparer());
					flag = Identifier.IsComplete;
					if (!flag)
					{
						return offset;
					}
				}
				else
				{
					flag = !NodeLocation.MatchesText<string, string>(Identifier.Oid, "1.2.840.113549.1.12.10.1.3", 699, 'ʄ');
					if (!flag)
					{
						offset = Payload.ParseWithField(data, offset, new ContentTypeEncoder());
						flag = Identifier.IsComplete;
						if (!flag)
						{
							return offset;
						}
					}
				}
				// Attributes are considered only while bytes remain; IsNested marks that the peek
				// in CheckAttributes already ran.
				flag = offset >= data.Length;
				if (!flag)
				{
					flag = IsNested;
					if (!flag)
					{
						CheckAttributes(data, offset);
					}
					flag = !Attributes.IsAllowEmpty();
					if (!flag)
					{
						offset = Attributes.ReadFrom(data, offset);
					}
				}
				offset = this.SkipEndOfContent(data, offset);
				result = offset;
			}
			return result;
		}

		private void CheckAttributes(byte[] data, int offset)
		{
			// A next byte of 0x31, the SET tag, turns attributes on; any other byte turns them
			// off.
			bool flag = !(ReadByte(data, offset) == 49);
			if (!flag)
			{
				Attributes.SetAllowEmpty(true);
			}
			else
			{
				Attributes.SetAllowEmpty(false);
			}
			IsNested = true;
		}

		internal static bool IsSocketConnected<T0>(T0 socket, int key, short salt)
		where T0 : Socket
		{
			return socket.Connected;
		}

		internal static void ExportPublicKeyInfo(int flags, IntPtr handle, int options, ref CERT_PUBLIC_KEY_INFO info, int key, short salt)
		{
			CertMgrLib.CryptExportPublicKeyInfo(flags, handle, options, ref info);
		}
	}
}
