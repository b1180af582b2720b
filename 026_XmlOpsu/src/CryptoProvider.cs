namespace XmlOpsu {
	internal sealed class CryptoProvider {
		// handles to the addresses of the HCRYPTPROV and HCRYPTKEY handles
		private System.IntPtr providerHandle;
		/// <summary>
		/// Both handles start and end at zero; the release methods test for zero, so calling
		/// ReleaseHandles twice or on an unopened instance does nothing.
		/// </summary>
		private System.IntPtr keyHandle;
		// constructor
		internal CryptoProvider() {
			providerHandle = System.IntPtr.Zero;
			keyHandle = System.IntPtr.Zero;
		}

		// finalizer
		~CryptoProvider() {
			
			// release mscsp object resources
			ReleaseHandles();
		}

		// built-in HCRYPTPROV accessor
		internal System.IntPtr GetProviderHandle() {
			
			return providerHandle;
		}
		// frees all win32 resources currently allocated
		internal void ReleaseHandles() {
			// The context is released before the key is destroyed; the key handle is still zeroed
			// afterwards either way.
			ReleaseContext();
			DestroyKey();
		}
		// free context provider
		private void ReleaseContext() {
			// Zero means no context is held; the handle is reset after release so a later call or
			// the finalizer does not free it twice.
			bool test = (providerHandle != System.IntPtr.Zero);
			if (test) {
				nsoftware.Sys.Internal.Public.WinSSL.CryptReleaseContext(providerHandle, 0);
				providerHandle = System.IntPtr.Zero;
			}
		}

		// free key handle
		private void DestroyKey() {
			// The key handle is cleared after destroying so a repeated release is a no-op.
			bool test = (keyHandle != System.IntPtr.Zero);
			if (test) {
				nsoftware.Sys.Internal.Public.WinSSL.CryptDestroyKey(keyHandle);
				keyHandle = System.IntPtr.Zero;
			}
		}

		// determines the native provider type requested from the initialization string;
		// a numeric type may follow the name after a colon
		public static uint ParseProviderType(ref string provider) {
			// position of the colon
			int separator;
			// native provider type found
			uint providerType;
			// When this check succeeds the provider carries no usable name and type 1 is used.
			bool test = CertificateEncoder.Mh(provider);
			if (test) {
				// no provider information
				providerType = 1u;
			} else {
				// Only a colon after at least one character counts; a leading colon falls through
				// to the name lookup with the whole string.
				separator = JsonDomBuilder.IndexOfChar(provider, ':', 391, 421);
				test = (separator > 0);
				if (test) {
					try {
						// On success the suffix becomes the type and the provider is cut back to
						// the name before the colon, for example "Name:24" gives type 24 and
						// provider "Name". If the suffix does not parse, the exception is
						// swallowed and the full string, colon included, goes through the name
						// comparisons.
						providerType = DigestedData.ParseUInt(SubstringFrom.h(provider, separator + 1, 965, 923), 978, 958);
						provider = SubstringRange.h(provider, 0, separator, 889, 813);
						return providerType;
					} catch (System.Exception) {
					}
				}
				
				// Names compare case-insensitively; the Base and Enhanced DSS/Diffie-Hellman
				// providers both map to type 13.
				test = (AssemblyMetadataAttribute.CompareStrings(provider, "Microsoft Base DSS and Diffie-Hellman Cryptographic Provider", true, 953, 1018) == 0);
				if (test) {
					providerType = 13u;
				} else {
					test = (AssemblyMetadataAttribute.CompareStrings(provider, "Microsoft Base DSS Cryptographic Provider", true, 963, 896) == 0);
					if (test) {
						providerType = 3u;
					} else {
						test = (AssemblyMetadataAttribute.CompareStrings(provider, "Microsoft DH SChannel Cryptographic Provider", true, 914, 977) == 0);
						if (test) {
							providerType = 18u;
						} else {
							test = (AssemblyMetadataAttribute.CompareStrings(provider, "Microsoft Enhanced DSS and Diffie-Hellman Cryptographic Provider", true, 34, 97) == 0);
							if (test) {
								providerType = 13u;
							} else {
								test = (AssemblyMetadataAttribute.CompareStrings(provider, "Microsoft Enhanced RSA and AES Cryptographic Provider", true, 491, 424) == 0);
								if (test) {
									providerType = 24u;
								} else {
									test = System.String.Compare(provider, "Microsoft RSA SChannel Cryptographic Provider", true) == 0;
									if (test) {
										providerType = 12u;
									} else {
										// Any unrecognised name falls back to type 1.
										providerType = 1u;
									}
								}
							}
						}
					}
				}
			}
			
			return providerType;
		}

		// acquires the given provider with the given key container
		internal void AcquireContext(string provider, string container) {

			
			AcquireContextWithFlags(provider, container, 0);
		}

		// acquires the provider, creating the key set if it does not exist
		// flags are passed directly to CryptAcquireContext
		internal void AcquireContextWithFlags(string provider, string container, uint flags) {
			
			// free any memory currently being used
			ReleaseHandles();
			uint providerType;
			// An empty provider string is turned into null so the call below passes no name; a
			// null provider stays null.
			bool test = provider == null || GetStringLength(provider, 347, 312) != 0;
			if (!test) {
				provider = null;
			}

			// Parsing may shorten the provider string, so the name passed to CryptAcquireContext
			// has any ":type" suffix removed.
			providerType = ParseProviderType(ref provider);
			
			test = nsoftware.Sys.Internal.Public.WinSSL.CryptAcquireContext(ref providerHandle, container, provider, providerType, flags);
			bool ok = test;
			if (!ok) {
				// CRYPT_DELETEKEYSET
				ok = (flags & 16u) == 16u;
				if (!ok) {
					// check for NTE_BAD_KEYSET
					test = (CertificateListSequence.GetNativeError(381, 282) == -2146893802);
					ok = test;
					if (ok) {
						// attempt to create a new key set
						test = nsoftware.Sys.Internal.Public.WinSSL.CryptAcquireContext(ref providerHandle, container, provider, providerType, 8u | flags);
						if (!test) {
							string str;
							
							str = TransportHelpers.FormatString("Could not create new keyset: {0}", WideDecryptor.FormatLastErrorText(799, 835), 702, 642);
							throw new Command(221, str);
						}
					} else {
						string str = string.Format("Could not acquire CSP: {0}", nsoftware.Sys.Internal.Public.NSSystem.FormatLastError());
						throw new Command(221, str);
					}
				}
			}
			
		}
		// generates an exportable key
		internal void GenerateKey(int algorithmId, uint keySize) {
			
			GenerateKeyWithFlags(algorithmId, keySize, 1);
		}
		// generates a key; algorithmId is the ALG_ID value, keySize goes into the upper 16 bits of the flags.
		// 1 for flags is standard (exportable key)
		internal void GenerateKeyWithFlags(int algorithmId, uint keySize, int flags) {
			
			// The key size occupies the upper 16 bits and the flags the lower ones, so 2048 with
			// flags 1 gives 0x08000001. Sizes above 65535 lose their high bits.
			bool test = nsoftware.Sys.Internal.Public.WinSSL.CryptGenKey(providerHandle, algorithmId, keySize << 16 | (uint)flags, ref keyHandle);
			bool ok = test;
			if (!ok) {
				throw new Command(222, "Could not generate key.");
			}
			
		}
		// imports a blob based on the current CSP
		internal void ImportKey(byte[] keyBlob, uint flags) {

			// The blob is imported without a wrapping key; a null blob fails on its Length before
			// the native call.
			bool test = nsoftware.Sys.Internal.Public.WinSSL.CryptImportKey(providerHandle, keyBlob, keyBlob.Length, System.IntPtr.Zero, flags, ref keyHandle);
			bool ok = test;
			if (!ok) {
				int error;
				error = CertificateListSequence.GetNativeError(304, 343);
				throw new EnumerationHelper(error, "Could not import key.");
			}
		}

		// URL-encodes the text, or returns its directory part when the checks select it
		internal static string FormatPath(string value, int check1, int check2) {
			// The directory part is returned only when the two checks differ by exactly 100 in
			// their bits; otherwise the text is URL-encoded.
			bool directory = (check2 ^ check1) == 100;
			if (directory) {
				return System.IO.Path.GetDirectoryName(value);
			}
			return System.Web.HttpUtility.UrlEncode(value);
		}

		internal static string GetNewLine(int check1, int check2) {
			return System.Environment.NewLine;
		}

		internal static void CopyArray(System.Array source, int sourceIndex, System.Array destination, int destinationIndex, int length, int check1, int check2) {
			System.Array.Copy(source, sourceIndex, destination, destinationIndex, length);
		}

		internal static int GetListCount(System.Collections.ArrayList list, int check1, int check2) {
			return list.Count;
		}

		internal static object CloneArray(System.Array array, int check1, int check2) {
			return array.Clone();
		}

		internal static int GetStringLength(string value, int check1, int check2) {
			return value.Length;
		}

		internal static int GetBuilderLength(System.Text.StringBuilder builder, int check1, int check2) {
			return builder.Length;
		}

		internal static int GetKeySize(System.Security.Cryptography.SymmetricAlgorithm algorithm, int check1, int check2) {
			return algorithm.KeySize;
		}

		internal static bool CanSeekStream(System.IO.Stream stream, int check1, int check2) {
			return stream.CanSeek;
		}

		internal static System.Collections.IDictionaryEnumerator GetHashtableEnumerator(System.Collections.Hashtable table, int check1, int check2) {
			return table.GetEnumerator();
		}

		internal static byte[] GetSecBufferBytes(nsoftware.Sys.Internal.Public.SecBuffer buffer, int check1, int check2) {
			return nsoftware.Sys.Internal.Public.SSLSockFilter.GetBuffer(buffer);
		}
	}
}
