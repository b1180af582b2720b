/*
 * Holds DSA domain parameters and key values filled in by a subclass. LoadKey checks them and
 * builds the provider key objects stored in the KeyDataBase fields. The static helpers each
 * forward a single call to a library member.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace SyleNia
{
	internal abstract class DsaKeyBase : KeyDataBase
	{
		protected internal DsaKeyBase()
		{
			// Marks instances as DSA keys. GetKeyType returns this value, and the RSA classes use
			// 1 instead.
			this.KeyKind = 2;
		}

		/// <summary>
		/// Requires Prime, SubPrime and Generator, plus at least one of PublicKey and PrivateKey. A
		/// missing PublicKey is computed through IE from Generator, PrivateKey and Prime before the
		/// factory runs. SecondaryKey is set whenever PublicKey is non-null. PrimaryKey is set only
		/// when a private value exists.
		/// </summary>
		protected internal void LoadKey(string provider)
		{
			if (this.Prime == null || this.SubPrime == null || this.Generator == null)
			{
				throw new SslChainException(280, "DSA key data is missing one or more parameters." as string);
			}
			if (this.PublicKey == null && this.PrivateKey == null)
			{
				throw new SslChainException(280, "DSA key data contained no public or private values." as string);
			}
			if (this.PublicKey == null)
			{
				this.PublicKey = this.Generator.IE(this.PrivateKey, this.Prime);
			}
			try
			{
				KeyAlgorithmFactory factory = KeyDataBase.CreateAlgorithm("DSA", provider);
				if (this.PublicKey != null)
				{
					this.SecondaryKey = factory.CreatePublicKey(new DsaParameterKeySpec(this.PublicKey, this.Prime, this.SubPrime, this.Generator));
				}
				if (this.PrivateKey != null)
				{
					this.PrimaryKey = factory.CreatePrivateKey(new DsaPublicKeySpec(this.PrivateKey, this.Prime, this.SubPrime, this.Generator));
				}
			}
			catch (Exception exception)
			{
				// Any failure in factory lookup or key creation is reported as this code-280
				// exception.
				throw new SslChainException(280, "Could not validate DSA key data." as string);
			}
		}

		internal static string JoinStrings<T0, T1>(T1 first, T0 second, int key, char check) where T0 : class where T1 : class
		{
			return string.Concat((string)(object)first, (string)(object)second);
		}

		internal static void SetInitVector<T0>(T0 algorithm, byte[] iv, char key, char check) where T0 : SymmetricAlgorithm
		{
			algorithm.IV = iv;
		}

		internal static byte[] ComputeDigest<T0>(T0 hash, byte[] data, int offset, int count, char key, char check) where T0 : HashAlgorithm
		{
			return hash.ComputeHash(data, offset, count);
		}

		internal static long SeekStream<T0>(T0 stream, long offset, SeekOrigin origin, char key, char check) where T0 : Stream
		{
			return stream.Seek(offset, origin);
		}

		internal static void StopTimer<T0>(T0 timer, short key, char check) where T0 : System.Timers.Timer
		{
			timer.Stop();
		}

		protected internal BigNumber PrivateKey = null;
		protected internal BigNumber Prime = null;
		protected internal BigNumber SubPrime = null;
		protected internal BigNumber Generator = null;
		protected internal BigNumber PublicKey = null;
	}
}
