/*
 * Wraps one CryptoAPI provider context and one key handle, both freed by Release, which the
 * finalizer also calls. The acquire methods first release any held handles, map the provider name
 * to a provider type, and call CryptAcquireContext. The key methods then get, generate or import a
 * key into the single key slot by passing providerHandle as it stands, so a context has to be
 * acquired before them. Handles returned by ProviderHandle and KeyHandle stay owned here.
 */
using System;
using nsoftware.Sys.Internal.Public;

namespace QuadeRix
{
	internal sealed class CryptoProviderHandle
	{
		internal const uint ProviderTypeRsaFull = 1u;

		internal const uint ProviderTypeDss = 2u;

		private IntPtr providerHandle;

		private ConcatenateFunction.ValueHolder keyHolder = new ConcatenateFunction.ValueHolder();

		internal CryptoProviderHandle()
		{
			providerHandle = IntPtr.Zero;
			keyHolder.Handle = IntPtr.Zero;
		}

		~CryptoProviderHandle()
		{
			Release();
		}

		internal IntPtr ProviderHandle()
		{
			return providerHandle;
		}

		internal IntPtr KeyHandle()
		{
			return keyHolder.Handle;
		}

		/// <summary>
		/// Each step zeroes its handle after freeing it, so calling Release again does nothing
		/// further.
		/// </summary>
		internal void Release()
		{
			ReleaseContext();
			DestroyKey();
		}

		private void ReleaseContext()
		{
			if (!(providerHandle == IntPtr.Zero))
			{
				WinSSL.CryptReleaseContext(providerHandle, 0u);
				providerHandle = IntPtr.Zero;
			}
		}

		private void DestroyKey()
		{
			if (!(keyHolder.Handle == IntPtr.Zero))
			{
				WinSSL.CryptDestroyKey(keyHolder.Handle);
				keyHolder.Handle = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Null or empty names give type 1. A name with a colon after its first character, such as
		/// "Name:24", takes its type from the text after the colon. If that step throws, the whole
		/// name falls through to the list of known provider names, and a name matching none gives
		/// 1.
		/// </summary>
		public static uint ProviderTypeFromName(ref string providerName)
		{
			if (EncodingHelper.IsNullOrEmpty(providerName))
			{
				return 1u;
			}
			int num = SocketSupport.IndexOfChar(providerName, ':', 46, 104);
			if (num > 0)
			{
				try
				{
					uint result = SqlDatabase.d<string>(OpmlReader.SliceFrom<string>(providerName, num + 1, 611, 621), 966, 990);
					// The name is cut only after the type is obtained, so a throw leaves the
					// caller's string as it was.
					providerName = providerName.Substring(0, num);
					return result;
				}
				catch (Exception)
				{
				}
			}
			if (SchemaDefinition.CompareStrings(providerName, "Microsoft Base DSS and Diffie-Hellman Cryptographic Provider", true, 653, 658) == 0)
			{
				return 13u;
			}
			if (SchemaDefinition.CompareStrings(providerName, "Microsoft Base DSS Cryptographic Provider", true, 11, 20) == 0)
			{
				return 3u;
			}
			if (SchemaDefinition.CompareStrings(providerName, "Microsoft DH SChannel Cryptographic Provider", true, 595, 588) == 0)
			{
				return 18u;
			}
			if (SchemaDefinition.CompareStrings(providerName, "Microsoft Enhanced DSS and Diffie-Hellman Cryptographic Provider", true, 388, 411) == 0)
			{
				return 13u;
			}
			if (SchemaDefinition.CompareStrings(providerName, "Microsoft Enhanced RSA and AES Cryptographic Provider", true, 199, 216) == 0)
			{
				return 24u;
			}
			if (string.Compare(providerName, "Microsoft RSA SChannel Cryptographic Provider", true) == 0)
			{
				return 12u;
			}
			return 1u;
		}

		internal void AcquireContext(string providerName)
		{
			AcquireContextCore(providerName, null, 0u);
		}

		internal void AcquireContextWithContainer(string providerName, string container)
		{
			AcquireContextCore(providerName, container, 0u);
		}

		internal void AcquireContextCore(string providerName, string container, uint flags)
		{
			// Handles from an earlier acquire are freed here so they are not replaced while still
			// open.
			Release();
			// An empty name becomes null, which ProviderTypeFromName also maps to type 1.
			if (providerName != null && providerName.Length == 0)
			{
				providerName = null;
			}
			uint providerType = ProviderTypeFromName(ref providerName);
			if (!WinSSL.CryptAcquireContext(ref providerHandle, container, providerName, providerType, flags))
			{
				// When flag 0x10 is set, a failed acquire throws nothing. Otherwise one specific
				// error code triggers a single retry with 8 added to the flags, and any other
				// error throws code 221.
				if ((flags & 0x10) != 16)
				{
					if (-2146893802 == StringLiteral.ReadErrorCode(893, 815))
					{
						if (!WinSSL.CryptAcquireContext(ref providerHandle, container, providerName, providerType, 8u | flags))
						{
							object message = DictionaryLookup.i<object, string>("Could not create new keyset: {0}", HmacSha256.GetErrorText(249, 251), 'Ğ', 309);
							throw new ConnectionException(221, (string)message);
						}
					}
					else
					{
						string message = string.Format("Could not acquire CSP: {0}", NSSystem.FormatLastError());
						throw new ConnectionException(221, message);
					}
				}
			}
		}

		/// <summary>
		/// Throws code 221 when no key is found; otherwise returns the handle now held, which
		/// Release will destroy.
		/// </summary>
		internal IntPtr GetUserKey(int keySpec)
		{
			if (!TryGetUserKey(keySpec))
			{
				throw new ConnectionException(221, "Cannot find user key.");
			}
			return keyHolder.Handle;
		}

		internal bool TryGetUserKey(int keySpec)
		{
			// The old key is destroyed even if the lookup then fails.
			DestroyKey();
			return WinSSL.CryptGetUserKey(providerHandle, keySpec, ref keyHolder.Handle);
		}

		internal void GenerateKey(int algorithmId, uint keyBits)
		{
			GenerateKeyCore(algorithmId, keyBits, 1);
		}

		internal void GenerateKeyCore(int algorithmId, uint keyBits, int flags)
		{
			// The key size goes in the upper 16 bits and the flags in the lower; 2048 bits with
			// flag 1 gives 0x08000001.
			if (!WinSSL.CryptGenKey(providerHandle, algorithmId, keyBits << 16 | (uint)flags, ref keyHolder.Handle))
			{
				throw new ConnectionException(222, "Could not generate key.");
			}
		}

		internal void ImportKey(byte[] keyBlob)
		{
			ImportKeyCore(keyBlob, 1u);
		}

		internal void ImportKeyCore(byte[] keyBlob, uint flags)
		{
			if (!WinSSL.CryptImportKey(providerHandle, keyBlob, keyBlob.Length, IntPtr.Zero, flags, ref keyHolder.Handle))
			{
				// Unlike the other failures here, this throws CryptoApiException with the error
				// code read right after the call.
				throw new CryptoApiException(StringLiteral.ReadErrorCode(836, 790), "Could not import key.");
			}
		}
	}
}
