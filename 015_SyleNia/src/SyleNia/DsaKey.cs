/*
 * Parses an ASN.1-encoded DSA key into the prime, subprime, generator and key values kept by
 * DsaKeyBase, then calls LoadKey to build the provider key objects. Two layouts are accepted. The
 * domain parameters either follow directly in the outer sequence or sit inside an algorithm
 * identifier. The key value may also be wrapped in an extra element, which is unwrapped before it
 * is read.
 */
using System;
using System.Net;

namespace SyleNia
{
	internal sealed class DsaKey : DsaKeyBase
	{
		static DsaKey()
		{
			AsnResolverElement.RegisterResolver();
		}

		internal DsaKey(byte[] data, string provider)
		{
			try
			{
				BerStream reader = new BerStream(data);
				// parameters starts as the same stream as reader. In the flat layout, the prime,
				// subprime and generator are therefore read one after another from the outer
				// sequence. Only the algorithm-identifier branch swaps in a separate stream.
				BerStream parameters = reader;
				try
				{
					reader.ExtractContent();
					int version = reader.ReadSignedInt();
				}
				catch (Exception exception)
				{
					throw new SslChainException(280, "Error decoding key: password was incorrect." as string);
				}
				byte[] array = reader.ReadContent();
				if ((reader.GetTagByte() & 16) == 16)
				{
					BerStream algorithmReader = new BerStream(array);
					algorithmReader.ReadOidString();
					parameters = new BerStream(algorithmReader.ReadContent());
					array = parameters.ReadContent();
				}
				if ((parameters.GetTagByte() & 2) != 2)
				{
					throw new SslChainException(280, "Unknown ASN.1 format for DSA key." as string);
				}
				this.Prime = new BigNumber(1, array);
				this.SubPrime = new BigNumber(1, parameters.ReadContent());
				this.Generator = new BigNumber(1, parameters.ReadContent());
				array = reader.ReadContent();
				if ((reader.GetTagByte() & 4) == 4)
				{
					reader = new BerStream(array);
					array = reader.ReadContent();
				}
				if ((reader.GetTagByte() & 2) != 2)
				{
					throw new SslChainException(280, "Unknown ASN.1 format for DSA key." as string);
				}
				// If more data follows, the current value is the public key and the next one is
				// the private key. Otherwise the single value is taken as the private key, and
				// LoadKey derives the public one.
				if (reader.HasMoreData())
				{
					this.PublicKey = new BigNumber(1, array);
					array = reader.ReadContent();
					if ((reader.GetTagByte() & 2) != 2)
					{
						throw new SslChainException(280, "Unknown ASN.1 format for DSA key." as string);
					}
				}
				this.PrivateKey = new BigNumber(1, array);
			}
			catch (Exception exception2)
			{
				// Every failure inside the block is replaced here by the same code-280 exception,
				// including the format exceptions thrown above.
				throw new SslChainException(280, "Error decoding key: password was incorrect." as string);
			}
			this.LoadKey(provider);
		}

		internal static void SetProxy<T0, T1>(T1 request, T0 proxy, short key, int check) where T0 : IWebProxy where T1 : WebRequest
		{
			request.Proxy = proxy;
		}

		internal sealed class DsaKeyPart
		{

			internal DsaKeyPart()
			{
			}

			internal long Offset;

			internal DsaParameterBlob Source;
		}

		internal sealed class DsaSeedInfo
		{

			internal DsaSeedInfo()
			{
			}

			internal DsaSeedBlob Seed;
		}
	}
}
