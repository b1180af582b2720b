/*
 * Decodes a BER-encoded DSA key into the fields of DsaKeyBase and then calls InitializeDsaKey to
 * build the key objects. The reader first takes a version integer. Next comes either a bare
 * integer or a constructed algorithm block; for the block, the OID is skipped and a nested
 * parameter block supplies the three parameter integers. The key value comes last and may be
 * wrapped in an octet string. Decoding failures are reported as a CodecException with code 280.
 */
namespace FenreNix
{
	internal sealed class DsaKey : DsaKeyBase
	{
		internal DsaKey(byte[] data, string provider)
		{
			try
			{
				BerCodec reader = new BerCodec(data);
				BerCodec parameters = reader;
				int version;
				try
				{
					reader.TrimToContent();
					version = reader.ReadInteger();
				}
				catch (System.Exception)
				{
					throw new CodecException(280, "Error decoding key: password was incorrect.");
				}
				byte[] contents = reader.ReadContentBytes();
				// A tag with bit 16 set marks a constructed algorithm block, and the parameter
				// integers are then read from its nested block. Otherwise parameters stays the
				// outer reader, and all three integers come straight from it.
				if ((reader.GetTag() & 16) == 16)
				{
					BerCodec algorithmReader = new BerCodec(contents);
					algorithmReader.ReadObjectIdentifierString();
					parameters = new BerCodec(algorithmReader.ReadContentBytes());
					contents = parameters.ReadContentBytes();
				}
				if ((parameters.GetTag() & 2) != 2)
				{
					throw new CodecException(280, "Unknown ASN.1 format for DSA key.");
				}
				Prime = new BigIntegerWrapper(1, contents);
				Generator = new BigIntegerWrapper(1, parameters.ReadContentBytes());
				Subprime = new BigIntegerWrapper(1, parameters.ReadContentBytes());
				contents = reader.ReadContentBytes();
				// Bit 4 marks an octet string wrapper; its content is parsed again so the inner
				// integer or integers can be read.
				if ((reader.GetTag() & 4) == 4)
				{
					reader = new BerCodec(contents);
					contents = reader.ReadContentBytes();
				}
				if ((reader.GetTag() & 2) != 2)
				{
					throw new CodecException(280, "Unknown ASN.1 format for DSA key.");
				}
				// If a second integer follows, the first goes to PublicValue and the second to
				// PrivateValue; with only one, it goes to PrivateValue.
				if (reader.HasMoreData())
				{
					PublicValue = new BigIntegerWrapper(1, contents);
					contents = reader.ReadContentBytes();
					if ((reader.GetTag() & 2) != 2)
					{
						throw new CodecException(280, "Unknown ASN.1 format for DSA key.");
					}
				}
				PrivateValue = new BigIntegerWrapper(1, contents);
			}
			catch (System.Exception)
			{
				// This catch also catches the "Unknown ASN.1 format" CodecExceptions thrown inside
				// the try. So every decode error, including a bad tag, leaves with this one
				// message.
				throw new CodecException(280, "Error decoding key: password was incorrect.");
			}
			InitializeDsaKey(provider);
		}

		internal sealed class DsaParams
		{
			internal BigIntegerWrapper Primary;
			internal BigIntegerWrapper Secondary;
			internal DsaParams()
			{
			}
		}

		internal sealed class MatchState
		{
			internal System.Text.RegularExpressions.Match Match;
			internal int Position;
			internal bool Found;
			internal MatchState()
			{
			}
		}
	}
}
