/*
 * Pairs a Header and a Value as one SEQUENCE, encoding them in that order and decoding them in the
 * same order, stopping at the first field that is not complete. Also holds static forwarders to
 * string, culture, socket and file calls, and a SignerInfo holder of a serial and an issuer.
 */
using System.Globalization;
using System.IO;
using System.Net.Sockets;

namespace SmtpOpsu
{
	internal class ContentTypeInfo : AsnElement
	{
		internal GroupLookup Header = new GroupLookup();

		internal SetOfEncoder Value = new SetOfEncoder();

		public ContentTypeInfo()
		{
			base.ExpectedTag = 48;
		}

		public override void Encode(Asn1Codec writer)
		{
			object codec = new Asn1Codec();
			Header.Encode(codec as Asn1Codec);
			Value.Encode((Asn1Codec)codec);
			((Asn1Codec)codec).SetSequenceTag();
			writer.WriteEncoded((codec as Asn1Codec).BuildEncoding());
		}

		protected internal override int Decode(byte[] data, int offset)
		{
			offset = Header.ReadFrom(data, offset);
			int result;
			bool flag = Header.IsComplete;
			if (!flag)
			{
				// An incomplete Header returns the offset reached so far without reading Value or
				// skipping end-of-content.
				result = offset;
			}
			else
			{
				offset = Value.ReadFrom(data, offset);
				flag = Value.IsComplete;
				if (!flag)
				{
					result = offset;
				}
				else
				{
					offset = this.SkipEndOfContent(data, offset);
					result = offset;
				}
			}
			return result;
		}

		internal static string ConcatStrings<T0, T1>(T0 first, T1 second, int key, short salt)
		where T0 : class
		where T1 : class
		{
			// Both arguments must be strings or null, and a null contributes nothing to the
			// result.
			return string.Concat((string)(object)first, (string)(object)second);
		}

		internal static CultureInfo GetInvariantCulture(short key, short salt)
		{
			return CultureInfo.InvariantCulture;
		}

		internal static int SendBytes<T0>(T0 socket, byte[] buffer, int offset, int size, SocketFlags flags, int key, char salt)
		where T0 : Socket
		{
			return socket.Send(buffer, offset, size, flags);
		}

		internal static FileStream OpenWriteFile<T0>(T0 path, int key, short salt) where T0 : class
		{
			// File.OpenWrite creates the file if absent and does not truncate an existing one.
			return File.OpenWrite((string)(object)path);
		}

		internal sealed class SignerInfo
		{
			internal BigNum Serial;

			internal CertificateInfo Issuer;

			internal SignerInfo()
			{
			}
		}
	}
}
