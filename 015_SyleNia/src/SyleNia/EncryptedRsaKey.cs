/*
 * Decodes an RSA private key from ASN.1 data into the RsaKeyBase fields, then imports it with
 * ImportKey. The data may be a bare sequence of integers, or that sequence wrapped in an algorithm
 * identifier and a nested element.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SyleNia
{
	internal sealed class EncryptedRsaKey : RsaKeyBase
	{
		static EncryptedRsaKey()
		{
			AsnResolverElement.RegisterResolver();
		}

		public EncryptedRsaKey(byte[] data, string provider)
		{
			BerStream reader = new BerStream(data);
			try
			{
				// Enters the outer sequence and skips its leading integer. A failure here is
				// reported as the code-280 decoding error.
				reader.ExtractContent();
				reader.ReadSignedInt();
			}
			catch (Exception exception)
			{
				throw new SslChainException(280, "Error decoding key: password was incorrect." as string);
			}
			// This read and the algorithm-identifier reads below sit outside any try, so their
			// failures propagate without being wrapped.
			byte[] array = reader.ReadContent();
			// If the tag has bit 16 set, the element is an algorithm identifier. Its OID and null
			// parameter are consumed and the next outer element is read. If that element's tag has
			// bit 4 set, its content is re-parsed as a nested sequence, and the first integer
			// after the version becomes the modulus.
			if ((reader.GetTagByte() & 16) == 16)
			{
				BerStream algorithmReader = new BerStream(array);
				algorithmReader.ReadOidString();
				algorithmReader.ReadNull();
				array = reader.ReadContent();
				if ((reader.GetTagByte() & 4) == 4)
				{
					reader = new BerStream(array);
					reader.ExtractContent();
					reader.ReadSignedInt();
					array = reader.ReadContent();
				}
			}
			// The element reached last must have tag bit 2 set before its bytes are used as the
			// modulus.
			if ((reader.GetTagByte() & 2) != 2)
			{
				throw new SslChainException(280, "Unknown ASN.1 format for RSA key." as string);
			}
			try
			{
				this.Modulus = new BigNumber(1, array);
				this.Exponent = new BigNumber(1, reader.ReadContent());
				this.PrivateExponent = new BigNumber(1, reader.ReadContent());
				this.Prime1 = new BigNumber(1, reader.ReadContent());
				this.Prime2 = new BigNumber(1, reader.ReadContent());
				this.Exponent1 = new BigNumber(1, reader.ReadContent());
				this.Exponent2 = new BigNumber(1, reader.ReadContent());
				this.Coefficient = new BigNumber(1, reader.ReadContent());
			}
			catch (Exception exception2)
			{
				throw new SslChainException(280, "Error decoding key: password was incorrect." as string);
			}
			this.ImportKey(provider);
		}

		internal static TabPage GetSelectedTab<T0>(T0 tabControl, char key, char check) where T0 : TabControl
		{
			return tabControl.SelectedTab as TabPage;
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct KeyBlocks
		{
			internal byte[] Encrypted;

			internal byte[] Plain;
		}

		internal sealed class EncryptionContext
		{

			internal EncryptionContext()
			{
			}

			internal long Length;

			internal long Offset;

			internal RecordEntry Header;

			internal int Flags;

			internal int Version;

			internal int Count;

			internal int Size;

			internal short Tag;

			internal short Reserved;

			internal short Checksum;

			internal short Mode;

			internal TimeRecord Cipher;

			internal KeyOptions.KeyOption[,] Table;

			internal int Index;

			internal long Position;
		}
	}
}
