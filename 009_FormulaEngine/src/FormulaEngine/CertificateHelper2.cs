/*
 * Wraps Windows CryptoAPI and Schannel calls behind static helpers. Certificates travel as raw
 * IntPtr values cast to CERT_CONTEXT*, and names, encoded bytes, keys and extension fields are
 * copied from native memory into managed strings and arrays through pinned buffers. The lookup
 * methods walk a store by passing the previous context back into CertFindCertificateInStore, and
 * throw NSSystemException when nothing matches. OpenStore imports a PFX blob into a store.
 * AcquireCredentials builds an Schannel credential block on the stack and returns a fresh
 * credential handle. The class keeps no state between calls.
 */
namespace FormulaEngine
{
	using System;
	using System.Collections;
	using System.Text;

	using nsoftware.Sys.Internal.Public;
	
	
	
	// helper methods for certificates, certificate stores and Schannel credentials.
	
	internal sealed class CertificateHelper2 {

		// X509_ASN_ENCODING | PKCS_7_ASN_ENCODING
		private const int ENCODING_TYPE = 0x00010001;
		// CERT_X500_NAME_STR | CERT_NAME_STR_NO_PLUS_FLAG
		private const uint NAME_STR_FLAGS = 0x20000003;
		/// <summary>
		/// Name-string type that CertStrToName uses in FindCertificate to parse the host text into
		/// an encoded X.500 name.
		/// </summary>
		private const int CERT_OID_NAME_STR = 2;
		/// <summary>
		/// The first find type matches an encoded subject name blob, and the second matches a
		/// substring of the subject text.
		/// </summary>
		private const int CERT_FIND_SUBJECT_NAME = 0x00020007;
		private const int CERT_FIND_SUBJECT_STR = 0x00080007;
		/// <summary>
		/// Property ids read by AcquireKeyContexts (key provider info) and by FindCertificate's
		/// memCheck test (key spec).
		/// </summary>
		private const int CERT_KEY_PROV_INFO_PROP_ID = 2;
		private const int CERT_KEY_SPEC_PROP_ID = 6;
		/// <summary>
		/// ORed into the provider flags in AcquireKeyContexts so that CryptAcquireContext deletes
		/// the key container instead of opening it.
		/// </summary>
		private const uint CRYPT_DELETEKEYSET = 0x00000010;
		
		/// <summary>
		/// Renders the subject as an X.500 string using NAME_STR_FLAGS. It returns "" if
		/// CertNameToStr fails. The buffer holds 1001 chars, and the string is read up to the first
		/// null char the call writes.
		/// </summary>
		internal static unsafe string GetSubjectName(IntPtr cert) {
			CERT_CONTEXT* certContext = (CERT_CONTEXT*) cert;
			string subject = "";
			char[] retVal = new char[1001];
			bool x;
			fixed (char* retalloccvt = retVal) {
				// The buffer is pinned, so the native call writes into retVal itself. Passing
				// retVal.Length as the capacity keeps the write inside the array.
				x = (0 != NativeSecurityMethods.CertNameToStr(certContext->dwCertEncodingType,
					ref certContext->pCertInfo->Subject, NAME_STR_FLAGS, retalloccvt, retVal.Length));
				if (x == true) {
					subject = new string(retalloccvt);
				}
			}
			return subject;
		}
		/// <summary>
		/// Works the same way as GetSubjectName but reads the Issuer field of the certificate info.
		/// It returns "" on failure.
		/// </summary>
		internal static unsafe string GetIssuerName(IntPtr cert) {
			CERT_CONTEXT* certContext = (CERT_CONTEXT*) cert;
			string issuer = "";
			char[] retVal = new char[1001];
			bool x;
			fixed (char* retalloccvt = retVal) {
				x = (0 != NativeSecurityMethods.CertNameToStr((*certContext).dwCertEncodingType,
					ref (*(*certContext).pCertInfo).Issuer, NAME_STR_FLAGS, retalloccvt, retVal.Length));
				if (x == true) {
					issuer = new string(retalloccvt);
				}
			}
			return issuer;
		}
		/// <summary>
		/// Copies cbCertEncoded bytes of the encoded certificate into a new array. A null context
		/// yields an empty array, not an exception.
		/// </summary>
		internal static unsafe byte[] GetEncodedBytes(IntPtr cert) {
			CERT_CONTEXT* certContext = (CERT_CONTEXT*) cert;
			byte[] retVal = new byte[0];
			if (certContext != null)
			{
				retVal = new byte[certContext->cbCertEncoded];
				fixed (byte* RetByteArray = retVal) {
					// copy certificate bytes
					PlatformInterop.MoveMemory(RetByteArray, certContext->pbCertEncoded, retVal.Length);
				}
			}
			return retVal;
		}

		/// <summary>
		/// The disposition value is passed straight to CertAddCertificateContextToStore. A false
		/// result becomes an NSSystemException that carries the formatted last Win32 error.
		/// </summary>
		internal static unsafe void AddToStore(IntPtr certStore, IntPtr cert,
			int disposition) {
			bool bSuccess;
			CERT_CONTEXT* certContext = (CERT_CONTEXT*) cert;
			bSuccess = NativeSecurityMethods.CertAddCertificateContextToStore(certStore, certContext, disposition, null);
			if (bSuccess == false) {
				throw new NSSystemException("Can't add certificate to store: " + QosNativeInterop.FormatWin32Error(QosNativeInterop.GetLastErrorCode()));
			}
		}
		
		/// <summary>
		/// Adds a certificate given as encoded bytes. The incoming value of cert is handed to the
		/// native call by ref, and on success it is replaced with the context the store returns. On
		/// failure the method throws before cert is touched, and the message has no error code.
		/// </summary>
		internal static unsafe void AddEncodedToStore(IntPtr certStore,
			byte[] encodedCert,
			int addDisposition,
			ref IntPtr cert) {
			bool bResult;
			CERT_CONTEXT* _cert = (CERT_CONTEXT*) cert;
			fixed (byte* encodedCert__verev_ = encodedCert) {
				bResult = NativeSecurityMethods.CertAddEncodedCertificateToStore(certStore, ENCODING_TYPE, encodedCert__verev_, encodedCert.Length, addDisposition, ref _cert);
				if (bResult == false) {
					throw new NSSystemException("Can't add certificate to store.");
				}
			}
			cert = (IntPtr) _cert;
		}
		
		/// <summary>
		/// Returns a store context in one of two ways. A non-empty host selects name matching.
		/// Otherwise certhash, if non-empty, selects an exact byte comparison. It throws if neither
		/// yields a context, which includes the case where both are null or empty. With a host,
		/// three strategies run in order, and each runs only if the ones before found nothing.
		/// </summary>
		internal static unsafe IntPtr FindCertificate(IntPtr hStore, string host, byte[] certhash, bool memCheck) {
			CERT_CONTEXT* pc = null;
			if (host != null && host.Length > 0) {
				// Buffer for the encoded name. It is 2001 chars, but the blob advertises only 2000
				// bytes of capacity, which stays well inside it.
				char[] pwszHash = new char[2001];
				pwszHash[0] = '\0';
			
				fixed (char* pwszHash__verev_ = pwszHash) {
					CRYPT_BLOB clobHash;
					clobHash.cbData = (int) (2000);
					clobHash.pbData = (IntPtr) pwszHash__verev_;
					// The host text is parsed into an encoded name blob in place. cbData is
					// updated by ref to the encoded length. The return value is not checked, so a
					// parse failure simply leads to no exact match.
					NativeSecurityMethods.CertStrToName(ENCODING_TYPE, host,
						CERT_OID_NAME_STR,
						IntPtr.Zero, clobHash.pbData,
						ref clobHash.cbData, IntPtr.Zero);
				
					// First strategy: exact match of the encoded subject name.
					pc = NativeSecurityMethods.CertFindCertificateInStore(hStore, ENCODING_TYPE, 0,
						CERT_FIND_SUBJECT_NAME, (IntPtr) (&clobHash), null);
				}
			
				// Second strategy: walk every certificate and compare lowercased subject strings
				// through ContainsAllTerms. Because both sides are lowercased, the match ignores
				// case. For example, host "CN=Foo, O=Bar" also matches a subject rendered as
				// "o=bar, cn=foo".
				if (pc == null) {
					string valLow = host.ToLower();
					CERT_CONTEXT* temp = pc;
					// temp holds the previous context so that each call continues the enumeration
					// from there. When the loop runs off the end, pc is null.
					while ((pc = NativeSecurityMethods.CertFindCertificateInStore(hStore, ENCODING_TYPE, 0, 0, IntPtr.Zero, temp)) != null) {
						char[] szBuffer = new char[1001];
						szBuffer[0] = '\0';
					
						fixed (char* szBuffer__verev_ = szBuffer) {
							String subject;
							
							if (NativeSecurityMethods.CertNameToStr(pc->dwCertEncodingType,
								ref pc->pCertInfo->Subject,
								NAME_STR_FLAGS,
								szBuffer__verev_, szBuffer.Length) != 0)
								subject = new string(szBuffer__verev_);
							else
								subject = "";
							subject = subject.ToLower();

							// On a match the loop breaks while pc still points at the matching
							// certificate, so the third strategy is skipped.
							if (ContainsAllTerms(valLow, subject))
								break;
						}
						temp = pc;
					}
				}

				// Third strategy. Any host other than "*" becomes a null-terminated substring
				// search on the subject text. "*" selects the first certificate in the store.
				if (pc == null) {
					IntPtr pvFindPara = IntPtr.Zero;
					if (host.Length > 0 && !host.Equals("*")) {
						// Pass in the candidate certificate name and get the desired certificate
						fixed (char* pwszStr = (host + "\0").ToCharArray()) {
							pvFindPara = (IntPtr) pwszStr;
							
							if (pc == null) {
								pc = NativeSecurityMethods.CertFindCertificateInStore(hStore, ENCODING_TYPE,
									0, CERT_FIND_SUBJECT_STR,
									pvFindPara, null);
							}
						}
					} else if (host.Equals("*")) {
						// find any certificate, with a key if memCheck is set
						if (pc == null) {
							CERT_CONTEXT* temp = pc;
							while ((pc = NativeSecurityMethods.CertFindCertificateInStore(hStore, ENCODING_TYPE, 0, 0, pvFindPara, temp)) != null) {
								// With memCheck set, a certificate qualifies only if it has a key
								// spec property. The call with a null buffer only reports the
								// property size in cbData, and 0 means it is absent.
								if (memCheck) {
									int cbData = 0;
									WinSSL.CertGetCertificateContextProperty(new IntPtr(pc), CERT_KEY_SPEC_PROP_ID, IntPtr.Zero, ref cbData);
									if (cbData > 0)
										break;
								} else {
									break;
								}
								temp = pc;
							}
						}
					}
				}
			} else if (certhash != null && certhash.Length > 0) {
				// The certhash bytes are parsed as an encoded certificate, and the store is
				// searched for one whose encoded form is byte-for-byte identical.
				CERT_CONTEXT* pCertHash = (CERT_CONTEXT*) (void*)WinSSL.CertCreateCertificateContext(ENCODING_TYPE, certhash, certhash.Length);
				CERT_CONTEXT* pCertSearchTracker = pc;
				while ((pc = NativeSecurityMethods.CertFindCertificateInStore(hStore, ENCODING_TYPE, 0, 0,
					IntPtr.Zero, pCertSearchTracker)) != null) {
					
					// compare the certificate bytes
					if ((*pCertHash).cbCertEncoded == (*pc).cbCertEncoded) {
						bool bIdentical = true;
						for (int i = 0; bIdentical && (i < (long) (*pCertHash).cbCertEncoded); i++) {
							bIdentical = (*pCertHash).pbCertEncoded[i] ==
								(*pc).pbCertEncoded[i];
						}
					
						// if we get here with bIdentical still true, we've found the match
						if (bIdentical) {
							break;
						}
					}
					
					pCertSearchTracker = pc;
				}
			}
			
			if (pc == null) {
				throw new NSSystemException("Cannot find specified certificate.");
			}
			
			IntPtr retVal = (IntPtr) pc;
			
			return retVal;
		}

		/// <summary>
		/// Finds the first certificate whose issuer string and serial number equal the two search
		/// strings exactly. The comparison is ordinal and case-sensitive, so the issuer text must
		/// match the NAME_STR_FLAGS rendering. It throws if the enumeration ends without a match.
		/// </summary>
		internal static unsafe IntPtr FindCertificateByIssuerSerial(IntPtr hStore, string subjectSearchString, string serialSearchString)
		{
			CERT_CONTEXT* pc = null;
			char[] retVal = new char[2001];
			retVal[0] = '\0';
			
			while ((pc = NativeSecurityMethods.CertFindCertificateInStore(hStore, ENCODING_TYPE, 0, 0, IntPtr.Zero, pc)) != null) {
				string subjectName = "";
				char[] remInf = new char[1001];
			
				fixed (char* retalloccvt = remInf) {
					// Despite the variable name, this renders the Issuer field, not the subject.
					if (0 != NativeSecurityMethods.CertNameToStr(pc->dwCertEncodingType, ref pc->pCertInfo->Issuer, NAME_STR_FLAGS, retalloccvt, remInf.Length)) {
						subjectName = new string(retalloccvt);
					}
				}

				string serialNumber = "";
				// The serial number is read from its last stored byte to its first, and each byte
				// is formatted as two uppercase hex digits. For example, stored bytes {0x01, 0xA2}
				// give "A201". serialSearchString must use the same uppercase form with no
				// separators.
				byte* CRYPTOAPI_BLOBData = (byte*) (void*)((*pc->pCertInfo).SerialNumber.pbData);
				int CRYPTOAPI_BLOBSize = (*pc->pCertInfo).SerialNumber.cbData;
				while (CRYPTOAPI_BLOBSize-- > 0) {
					serialNumber += ((int) CRYPTOAPI_BLOBData[CRYPTOAPI_BLOBSize]).ToString("X2");
				}

				if ((subjectName.Equals(subjectSearchString)) &&
				    (serialNumber.Equals(serialSearchString))) {
					break;
				}
			}
			
			if (pc == null) {
				throw new NSSystemException("Cannot find specified certificate.");
			}
			
			IntPtr retValTemp = (IntPtr) pc;
			
			return retValTemp;
		}
		
		/// <summary>
		/// Copies the public key bit blob into a managed array sized from cbData. A zero length
		/// gives an empty array.
		/// </summary>
		internal static unsafe byte[] GetPublicKeyBytes(CERT_PUBLIC_KEY_INFO _key) {
			byte[] key = new byte[_key.PublicKey.cbData];
			fixed (byte* keyv = key) {
				PlatformInterop.MoveMemory(keyv, _key.PublicKey.pbData, key.Length);
			}
			return key;
		}

		/// <summary>
		/// Copies the algorithm's encoded parameters blob, which can be empty, into a new managed
		/// array.
		/// </summary>
		internal static unsafe byte[] GetAlgorithmParameters(CERT_PUBLIC_KEY_INFO _key) {
			byte[] key = new byte[_key.Algorithm.Parameters.cbData];
			fixed (byte* keyv = key) {
				PlatformInterop.MoveMemory(keyv, (byte*)(void*)(_key.Algorithm.Parameters.pbData), key.Length);
			}
			return key;
		}

		/// <summary>
		/// Reads the extension's object identifier as a null-terminated 8-bit string through the
		/// sbyte* string constructor.
		/// </summary>
		internal static unsafe string GetExtensionOid(IntPtr x_ext)
		{
			CERT_EXTENSION* ext = (CERT_EXTENSION*) x_ext;
			string str = new string((sbyte*) ((*ext).pszObjId));
			return str;
		}
		
		/// <summary>
		/// Copies the raw encoded extension value. Its length comes from the blob's cbData.
		/// </summary>
		internal static unsafe byte[] GetExtensionValue(IntPtr x_ext)
		{
			CERT_EXTENSION* ext = (CERT_EXTENSION*) x_ext;
			CRYPT_BLOB cb = (*ext).Value;
			byte[] value = new byte[cb.cbData];
			fixed (byte* valuev = value) {
				PlatformInterop.MoveMemory(valuev, (byte*)(void*)(cb.pbData), cb.cbData);
			}
			return value;
		}
		
		internal static unsafe bool IsExtensionCritical(IntPtr x_ext)
		{
			CERT_EXTENSION* ext = (CERT_EXTENSION*) x_ext;
			bool isCritical = (*ext).fCritical;
			return isCritical;
		}
		
		/// <summary>
		/// Empties the store. Each pass asks for the first certificate, passing null as the
		/// previous context. If the certificate has key provider info, it deletes that key
		/// container, then deletes the certificate from the store. The next pass then finds what is
		/// now the first certificate. The loop ends when the store has none left.
		/// </summary>
		internal static unsafe void AcquireKeyContexts(IntPtr hStore)
		{
			CertPropertyBuffer pm;
			CERT_CONTEXT* pc = null;
			int encodingType = ENCODING_TYPE;
			while ((pc = NativeSecurityMethods.CertFindCertificateInStore(hStore, encodingType, 0, 0, IntPtr.Zero, null)) != null) {
				// In-out size for the property read, set again on every pass because the call
				// overwrites it with the actual size.
				int aa = 512;
				IntPtr hProv = IntPtr.Zero;
				if (NativeSecurityMethods.CertGetCertificateContextPropertyBuffer(pc, CERT_KEY_PROV_INFO_PROP_ID, &pm,
					ref aa)) {
					// hProv is only an output slot here. With the delete flag set, the call
					// removes the named container and yields no usable handle.
					WinSSL.CryptAcquireContext(ref hProv,
						new string(pm.ContainerName),
						new string(pm.ProviderName),
						pm.ProviderType,
						pm.Flags | CRYPT_DELETEKEYSET);
				}
				
				NativeSecurityMethods.CertDeleteCertificateFromStoreByContext(pc);
			}
		}
		
		/// <summary>
		/// Pins the PFX bytes and wraps them in a blob. The blob points into the pinned array, so
		/// it is used only inside the fixed block.
		/// </summary>
		internal static unsafe IntPtr LoadStoreFromBytes(byte[] pcert, string storeName) {
			IntPtr certstore = IntPtr.Zero;
			
			fixed (byte* pcert__verev_ = pcert) {
				CRYPT_BLOB _pcert;
				_pcert.cbData = (int) pcert.Length;
				_pcert.pbData = (IntPtr) pcert__verev_;
				certstore = OpenStore(_pcert, storeName);
			}
			return certstore;
		}
		
		/// <summary>
		/// Imports a PFX blob. The string is passed as the import's second argument, which
		/// PFXImportCertStore uses as the PFX password. If the first try fails and the string is
		/// empty, it retries with null. Otherwise it retries with CRYPT_MACHINE_KEYSET added. If
		/// both tries fail, it throws with the last error message.
		/// </summary>
		internal static unsafe IntPtr OpenStore(CRYPT_BLOB pcert, string storename) {
			uint CRYPT_EXPORTABLE = 0x00000001;
			uint CRYPT_MACHINE_KEYSET = 0x00000020;
			IntPtr hStore = NativeSecurityMethods.PFXImportCertStore(&pcert, storename, CRYPT_EXPORTABLE);
			if (hStore == IntPtr.Zero) {
				if (((null != storename) && (storename.Length == 0))) {
					hStore = NativeSecurityMethods.PFXImportCertStore(&pcert, null, CRYPT_EXPORTABLE);
				} else {
					hStore = NativeSecurityMethods.PFXImportCertStore(&pcert, storename, CRYPT_MACHINE_KEYSET | CRYPT_EXPORTABLE);
				}
			}
			if (hStore == IntPtr.Zero) {
				string eMsg = "Cannot open certificate store: " + QosNativeInterop.GetLastErrorMessage();
				throw new NSSystemException(eMsg);
			}
			return hStore;
		}
		
		/// <summary>
		/// Builds an Schannel credential block and returns a new credential handle. Any handle
		/// passed in is freed first and never returned. type fills EnabledProtocols and timeout
		/// fills SessionLifespan.
		/// </summary>
		internal static unsafe SecHandle AcquireCredentials(int type, bool isServer,
			bool doClientAuth, bool validateServer, int timeout,
			string cipherList, string package, IntPtr cert, SecHandle phCredential)
		{
			// Every pointer and count field is set to zero or null so that only what is filled in
			// below reaches Schannel.
			SchannelCredentialData SCH_CRED = default(SchannelCredentialData);
			SCH_CRED.RootStore = null;
			SCH_CRED.CredentialCount = 0;
			SCH_CRED.MinimumCipherStrength = 0;
			SCH_CRED.SupportedAlgorithmCount = 0;
			SCH_CRED.MapperCount = 0;
			SCH_CRED.MaximumCipherStrength = 0;
			SCH_CRED.Mappers = null;
			SCH_CRED.Credentials = null;
			SCH_CRED.SupportedAlgorithms = null;
			SCH_CRED.CredentialFormat = 0;
			SCH_CRED.Version = 4;
			SCH_CRED.EnabledProtocols = type;

			// Credential use values: 1 is inbound, 2 is outbound, and 3 is both. Callers pass the
			// client flag as isServer (SecureChannel passes bIsClient), so the client gets outbound
			// and a server that asks for client auth gets both.
			int credentialUse = 2;
			if (!isServer) {
				if (doClientAuth)
					credentialUse = 3;
				else
					credentialUse = 1;
			}
			// When server validation is on, flag 64 is set. Otherwise flag 16 is set. Outbound
			// (client) credentials also get flag 8.
			if (validateServer)
				SCH_CRED.Flags = 64u;
			else
				SCH_CRED.Flags = 16u;
			if (credentialUse == 2)
				SCH_CRED.Flags = SCH_CRED.Flags | 8u;
			// The session lifespan is copied as given, with no range check.
			SCH_CRED.SessionLifespan = timeout;

			// clear credential
			if (phCredential != null) {
				// Frees the handle passed in. Assigning null only affects the local parameter, and
				// the caller's reference still points to the freed handle.
				SecurityBase.FreeCredentialsHandle(phCredential);
				phCredential = null;
			}

			// certList is the address of a local variable. Like the stack-allocated cipher list,
			// it stays valid only until this method returns, which covers the
			// AcquireCredentialsHandle call below.
			if (cert != IntPtr.Zero) {
				CERT_CONTEXT* certContext = (CERT_CONTEXT*) (void*) cert;
				CERT_CONTEXT** certList = &certContext;
				if (*(IntPtr*) (void*) certList != IntPtr.Zero) {

					// specify it as the only credential to use
					SCH_CRED.CredentialCount = 1;
					SCH_CRED.Credentials = certList;
				}
			}

			// determine the cipher suites that should be used
			if (cipherList != null && cipherList.Length > 0 && !cipherList.Equals("*")) {
				string[] cipherComps = cipherList.Split(';');
				ArrayList CipherArray = new ArrayList();
				// If "CALG_" appears anywhere in the list, ignoring case, every entry is treated
				// as a name. Otherwise every entry is parsed as a hex number.
				bool UseCalgPrefix = cipherList.ToUpper().IndexOf("CALG_") >= 0;
				string[] array = cipherComps;
				for (int i = 0; i < array.Length; i++) {
					string comp = array[i];
					if (!UseCalgPrefix)
						// Algorithm Identifiers are unsigned integers, we need
						// to convert them from strings to uints
						CipherArray.Add(UInt32.Parse(comp.StartsWith("0x") ? comp.Substring(2) : comp, System.Globalization.NumberStyles.HexNumber));
					else {
						// Names are trimmed and uppercased first. A name not listed below adds
						// nothing, and in this mode a bare numeric entry is dropped the same way.
						switch (comp.Trim().ToUpper()) {
							case "CALG_3DES":
								CipherArray.Add(0x00006603U); break;
							case "CALG_3DES_112":
								CipherArray.Add(0x00006609U); break;
							case "CALG_AES":
								CipherArray.Add(0x00006611U); break;
							case "CALG_AES_128":
								CipherArray.Add(0x0000660eU); break;
							case "CALG_AES_192":
								CipherArray.Add(0x0000660fU); break;
							case "CALG_AES_256":
								CipherArray.Add(0x00006610U); break;
							case "CALG_AGREEDKEY_ANY":
								CipherArray.Add(0x0000aa03U); break;
							case "CALG_CYLINK_MEK":
								CipherArray.Add(0x0000660cU); break;
							case "CALG_DES":
								CipherArray.Add(0x00006601U); break;
							case "CALG_DESX":
								CipherArray.Add(0x00006604U); break;
							case "CALG_DH_EPHEM":
								CipherArray.Add(0x0000aa02U); break;
							case "CALG_DH_SF":
								CipherArray.Add(0x0000aa01U); break;
							case "CALG_DSS_SIGN":
								CipherArray.Add(0x00002200U); break;
							case "CALG_ECDH":
								CipherArray.Add(0x0000aa05U); break;
							case "CALG_ECDSA":
								CipherArray.Add(0x00002203U); break;
							case "CALG_ECMQV":
								CipherArray.Add(0x0000a001U); break;
							case "CALG_HASH_REPLACE_OWF":
								CipherArray.Add(0x0000800bU); break;
							case "CALG_HUGHES_MD5":
								CipherArray.Add(0x0000a003U); break;
							case "CALG_HMAC":
								CipherArray.Add(0x00008009U); break;
							case "CALG_KEA_KEYX":
								CipherArray.Add(0x0000aa04U); break;
							case "CALG_MAC":
								CipherArray.Add(0x00008005U); break;
							case "CALG_MD2":
								CipherArray.Add(0x00008001U); break;
							case "CALG_MD4":
								CipherArray.Add(0x00008002U); break;
							case "CALG_MD5":
								CipherArray.Add(0x00008003U); break;
							case "CALG_NO_SIGN":
								CipherArray.Add(0x00002000U); break;
							case "CALG_OID_INFO_CNG_ONLY":
								CipherArray.Add(0xffffffffU); break;
							case "CALG_OID_INFO_PARAMETERS":
								CipherArray.Add(0xfffffffeU); break;
							case "CALG_PCT1_MASTER":
								CipherArray.Add(0x00004c04U); break;
							case "CALG_RC2":
								CipherArray.Add(0x00006602U); break;
							case "CALG_RC4":
								CipherArray.Add(0x00006801U); break;
							case "CALG_RC5":
								CipherArray.Add(0x0000660dU); break;
							case "CALG_RSA_KEYX":
								CipherArray.Add(0x0000a400U); break;
							case "CALG_RSA_SIGN":
								CipherArray.Add(0x00002400U); break;
							case "CALG_SCHANNEL_ENC_KEY":
								CipherArray.Add(0x00004c07U); break;
							case "CALG_SCHANNEL_MAC_KEY":
								CipherArray.Add(0x00004c03U); break;
							case "CALG_SCHANNEL_MASTER_HASH":
								CipherArray.Add(0x00004c02U); break;
							case "CALG_SEAL":
								CipherArray.Add(0x00006802U); break;
							case "CALG_SHA":
								CipherArray.Add(0x00008004U); break;
							case "CALG_SHA1":
								CipherArray.Add(0x00008004U); break;
							case "CALG_SHA_256":
								CipherArray.Add(0x0000800cU); break;
							case "CALG_SHA_384":
								CipherArray.Add(0x0000800dU); break;
							case "CALG_SHA_512":
								CipherArray.Add(0x0000800eU); break;
							case "CALG_SKIPJACK":
								CipherArray.Add(0x0000660aU); break;
							case "CALG_SSL2_MASTER":
								CipherArray.Add(0x00004c05U); break;
							case "CALG_SSL3_MASTER":
								CipherArray.Add(0x00004c01U); break;
							case "CALG_SSL3_SHAMD5":
								CipherArray.Add(0x00008008U); break;
							case "CALG_TEK":
								CipherArray.Add(0x0000660bU); break;
							case "CALG_TLS1_MASTER":
								CipherArray.Add(0x00004c06U); break;
							case "CALG_TLS1PRF":
								CipherArray.Add(0x0000800aU); break;
						}
					}
				}
				// CipherArray holds boxed uint values, so ToArray with typeof(uint) produces a
				// uint[] of the same length.
				uint[] CipherList = (uint[]) CipherArray.ToArray(typeof(uint));
				SCH_CRED.SupportedAlgorithmCount = (uint)CipherList.Length;
				uint* pCipherList = stackalloc uint[CipherList.Length];
				for (int j = 0; j < CipherList.Length; j++)
					pCipherList[j] = CipherList[j];
				// The list is copied to stack memory that stays valid until this method returns,
				// so the native call further down can still read it.
				SCH_CRED.SupportedAlgorithms = pCipherList;
			}
			
			// acquire the specified credential
			phCredential = new SecHandle();
			ulong timeStamp;
			// No principal or logon id is passed. credentialUse chooses the direction, and
			// SCH_CRED supplies the Schannel options.
			int rc = SecurityBase.AcquireCredentialsHandle(null, package, credentialUse, null, (void*)&SCH_CRED, 0U, 0U, phCredential, (void*)&timeStamp);
			
			// On failure the freshly created handle is freed and the native status code is
			// formatted into the exception.
			if (rc != 0)
			{
				if (phCredential != null)
				{
					SecurityBase.FreeCredentialsHandle(phCredential);
					phCredential = null;
				}
					
				throw new NSSystemException("Could not acquire security credentials: " + QosNativeInterop.FormatWin32Error(rc));
			}

			return phCredential;
		}
		
		/// <summary>
		/// Maps a fixed set of dotted OIDs to short names by exact string comparison. Any other OID
		/// is returned unchanged. A null oid throws NullReferenceException at the first Equals
		/// call.
		/// </summary>
		internal static string GetOidName(string oid) {
			string friendlyName;
			if (oid.Equals("1.2.840.113549")) {
				friendlyName = "RSA";
			} else if (oid.Equals("1.2.840.113549.1")) {
				friendlyName = "PKCS";
			} else if (oid.Equals("1.2.840.113549.2")) {
				friendlyName = "RSA_HASH";
			} else if (oid.Equals("1.2.840.113549.3")) {
				friendlyName = "RSA_ENCRYPT";
			} else if (oid.Equals("1.2.840.113549.1.1")) {
				friendlyName = "PKCS_1";
			} else if (oid.Equals("1.2.840.113549.1.2")) {
				friendlyName = "PKCS_2";
			} else if (oid.Equals("1.2.840.113549.1.3")) {
				friendlyName = "PKCS_3";
			} else if (oid.Equals("1.2.840.113549.1.4")) {
				friendlyName = "PKCS_4";
			} else if (oid.Equals("1.2.840.113549.1.5")) {
				friendlyName = "PKCS_5";
			} else if (oid.Equals("1.2.840.113549.1.6")) {
				friendlyName = "PKCS_6";
			} else if (oid.Equals("1.2.840.113549.1.7")) {
				friendlyName = "PKCS_7";
			} else if (oid.Equals("1.2.840.113549.1.8")) {
				friendlyName = "PKCS_8";
			} else if (oid.Equals("1.2.840.113549.1.9")) {
				friendlyName = "PKCS_9";
			} else if (oid.Equals("1.2.840.113549.1.10")) {
				friendlyName = "PKCS_10";
			} else if (oid.Equals("1.2.840.113549.1.12")) {
				friendlyName = "PKCS_12";
			} else if (oid.Equals("1.2.840.113549.1.1.2")) {
				friendlyName = "RSA_MD2";
			} else if (oid.Equals("1.2.840.113549.1.1.3")) {
				friendlyName = "RSA_MD4";
			} else if (oid.Equals("1.2.840.113549.1.1.4")) {
				friendlyName = "RSA_MD5";
			} else if (oid.Equals("1.2.840.113549.1.1.1")) {
				friendlyName = "RSA_RSA";
			} else if (oid.Equals("1.2.840.113549.1.1.5")) {
				friendlyName = "RSA_SHA1RSA";
			} else if (oid.Equals("1.2.840.113549.1.1.6")) {
				friendlyName = "RSA_SETOAEP_RSA";
			} else if (oid.Equals("1.2.840.113549.1.1.11")) {
				friendlyName = "RSA_SHA256RSA";
			} else if (oid.Equals("1.2.840.113549.1.1.12")) {
				friendlyName = "RSA_SHA384RSA";
			} else if (oid.Equals("1.2.840.113549.1.1.13")) {
				friendlyName = "RSA_SHA512RSA";
			} else if (oid.Equals("1.2.840.113549.1.1.14")) {
				friendlyName = "RSA_SHA224RSA";
			} else if (oid.Equals("1.2.840.113549.1.3.1")) {
				friendlyName = "RSA_DH";
			} else if (oid.Equals("1.2.840.113549.1.7.1")) {
				friendlyName = "RSA_data";
			} else if (oid.Equals("1.2.840.113549.1.7.2")) {
				friendlyName = "RSA_signedData";
			} else if (oid.Equals("1.2.840.113549.1.7.3")) {
				friendlyName = "RSA_envelopedData";
			} else if (oid.Equals("1.2.840.113549.1.7.4")) {
				friendlyName = "RSA_signEnvData";
			} else if (oid.Equals("1.2.840.113549.1.7.5")) {
				friendlyName = "RSA_digestedData";
			} else if (oid.Equals("1.2.840.113549.1.7.6")) {
				friendlyName = "RSA_encryptedData";
			} else if (oid.Equals("1.2.840.113549.1.9.1")) {
				friendlyName = "RSA_emailAddr";
			} else if (oid.Equals("1.2.840.113549.1.9.2")) {
				friendlyName = "RSA_unstructName";
			} else if (oid.Equals("1.2.840.113549.1.9.3")) {
				friendlyName = "RSA_contentType";
			} else if (oid.Equals("1.2.840.113549.1.9.4")) {
				friendlyName = "RSA_messageDigest";
			} else if (oid.Equals("1.2.840.113549.1.9.5")) {
				friendlyName = "RSA_signingTime";
			} else if (oid.Equals("1.2.840.113549.1.9.6")) {
				friendlyName = "RSA_counterSign";
			} else if (oid.Equals("1.2.840.113549.1.9.7")) {
				friendlyName = "RSA_challengePwd";
			} else if (oid.Equals("1.2.840.113549.1.9.8")) {
				friendlyName = "RSA_unstructAddr";
			} else if (oid.Equals("1.2.840.113549.1.9.9")) {
				friendlyName = "RSA_extCertAttrs";
			} else if (oid.Equals("1.2.840.113549.1.9.15")) {
				friendlyName = "RSA_SMIMECapabilities";
			} else if (oid.Equals("1.2.840.113549.1.9.15.1")) {
				friendlyName = "RSA_preferSignedData";
			} else if (oid.Equals("1.2.840.113549.3.2")) {
				friendlyName = "RSA_RC2CBC";
			} else if (oid.Equals("1.2.840.113549.3.4")) {
				friendlyName = "RSA_RC4";
			} else if (oid.Equals("1.2.840.113549.3.7")) {
				friendlyName = "RSA_DES_EDE3_CBC";
			} else if (oid.Equals("1.2.840.113549.3.9")) {
				friendlyName = "RSA_RC5_CBCPad";
			} else if (oid.Equals("1.2.840.10046")) {
				friendlyName = "ANSI_x942";
			} else if (oid.Equals("1.2.840.10046.2.1")) {
				friendlyName = "ANSI_x942_DH";
			} else if (oid.Equals("1.2.840.10040")) {
				friendlyName = "X957";
			} else if (oid.Equals("1.2.840.10040.4.1")) {
				friendlyName = "X957_DSA";
			} else if (oid.Equals("1.2.840.10040.4.3")) {
				friendlyName = "DATA_STRUCTURE";
			} else if (oid.Equals("2.5")) {
				friendlyName = "DS";
			} else if (oid.Equals("2.5.8")) {
				friendlyName = "DSALG";
			} else if (oid.Equals("2.5.8.1")) {
				friendlyName = "DSALG_CRPT";
			} else if (oid.Equals("2.5.8.2")) {
				friendlyName = "DSALG_HASH";
			} else if (oid.Equals("2.5.8.3")) {
				friendlyName = "DSALG_SIGN";
			} else if (oid.Equals("2.5.8.1.1")) {
				friendlyName = "DSALG_RSA";
			} else if (oid.Equals("1.3.14")) {
				friendlyName = "OIW";
			} else if (oid.Equals("1.3.14.3.2")) {
				friendlyName = "OIWSEC";
			} else if (oid.Equals("1.3.14.3.2.2")) {
				friendlyName = "OIWSEC_md4RSA";
			} else if (oid.Equals("1.3.14.3.2.3")) {
				friendlyName = "OIWSEC_md5RSA";
			} else if (oid.Equals("1.3.14.3.2.4")) {
				friendlyName = "OIWSEC_md4RSA2";
			} else if (oid.Equals("1.3.14.3.2.6")) {
				friendlyName = "OIWSEC_desECB";
			} else if (oid.Equals("1.3.14.3.2.7")) {
				friendlyName = "OIWSEC_desCBC";
			} else if (oid.Equals("1.3.14.3.2.8")) {
				friendlyName = "OIWSEC_desOFB";
			} else if (oid.Equals("1.3.14.3.2.9")) {
				friendlyName = "OIWSEC_desCFB";
			} else if (oid.Equals("1.3.14.3.2.10")) {
				friendlyName = "OIWSEC_desMAC";
			} else if (oid.Equals("1.3.14.3.2.11")) {
				friendlyName = "OIWSEC_rsaSign";
			} else if (oid.Equals("1.3.14.3.2.12")) {
				friendlyName = "OIWSEC_dsa";
			} else if (oid.Equals("1.3.14.3.2.13")) {
				friendlyName = "OIWSEC_shaDSA";
			} else if (oid.Equals("1.3.14.3.2.14")) {
				friendlyName = "OIWSEC_mdc2RSA";
			} else if (oid.Equals("1.3.14.3.2.15")) {
				friendlyName = "OIWSEC_shaRSA";
			} else if (oid.Equals("1.3.14.3.2.16")) {
				friendlyName = "OIWSEC_dhCommMod";
			} else if (oid.Equals("1.3.14.3.2.17")) {
				friendlyName = "OIWSEC_desEDE";
			} else if (oid.Equals("1.3.14.3.2.18")) {
				friendlyName = "OIWSEC_sha";
			} else if (oid.Equals("1.3.14.3.2.19")) {
				friendlyName = "OIWSEC_mdc2";
			} else if (oid.Equals("1.3.14.3.2.20")) {
				friendlyName = "OIWSEC_dsaComm";
			} else if (oid.Equals("1.3.14.3.2.21")) {
				friendlyName = "OIWSEC_dsaCommSHA";
			} else if (oid.Equals("1.3.14.3.2.22")) {
				friendlyName = "OIWSEC_rsaXchg";
			} else if (oid.Equals("1.3.14.3.2.23")) {
				friendlyName = "OIWSEC_keyHashSeal";
			} else if (oid.Equals("1.3.14.3.2.24")) {
				friendlyName = "OIWSEC_md2RSASign";
			} else if (oid.Equals("1.3.14.3.2.25")) {
				friendlyName = "OIWSEC_md5RSASign";
			} else if (oid.Equals("1.3.14.3.2.26")) {
				friendlyName = "OIWSEC_sha1";
			} else if (oid.Equals("1.3.14.3.2.27")) {
				friendlyName = "OIWSEC_dsaSHA1";
			} else if (oid.Equals("1.3.14.3.2.28")) {
				friendlyName = "OIWSEC_dsaCommSHA1";
			} else if (oid.Equals("1.3.14.3.2.29")) {
				friendlyName = "OIWSEC_sha1RSASign";
			} else if (oid.Equals("1.3.14.7.2")) {
				friendlyName = "OIWDIR";
			} else if (oid.Equals("1.3.14.7.2.1")) {
				friendlyName = "OIWDIR_CRPT";
			} else if (oid.Equals("1.3.14.7.2.2")) {
				friendlyName = "OIWDIR_HASH";
			} else if (oid.Equals("1.3.14.7.2.3")) {
				friendlyName = "OIWDIR_SIGN";
			} else if (oid.Equals("1.3.14.7.2.2.1")) {
				friendlyName = "OIWDIR_md2";
			} else if (oid.Equals("1.3.14.7.2.3.1")) {
				friendlyName = "OIWDIR_md2RSA";
			} else if (oid.Equals("2.16.840.1.101.2.1")) {
				friendlyName = "INFOSEC";
			} else if (oid.Equals("2.16.840.1.101.2.1.1.1")) {
				friendlyName = "INFOSEC_sdnsSignature";
			} else if (oid.Equals("2.16.840.1.101.2.1.1.2")) {
				friendlyName = "INFOSEC_mosaicSignature";
			} else if (oid.Equals("2.16.840.1.101.2.1.1.3")) {
				friendlyName = "INFOSEC_sdnsConfidentiality";
			} else if (oid.Equals("2.16.840.1.101.2.1.1.4")) {
				friendlyName = "INFOSEC_mosaicConfidentiality";
			} else if (oid.Equals("2.16.840.1.101.2.1.1.5")) {
				friendlyName = "INFOSEC_sdnsIntegrity";
			} else if (oid.Equals("2.16.840.1.101.2.1.1.6")) {
				friendlyName = "INFOSEC_mosaicIntegrity";
			} else if (oid.Equals("2.16.840.1.101.2.1.1.7")) {
				friendlyName = "INFOSEC_sdnsTokenProtection";
			} else if (oid.Equals("2.16.840.1.101.2.1.1.8")) {
				friendlyName = "INFOSEC_mosaicTokenProtection";
			} else if (oid.Equals("2.16.840.1.101.2.1.1.9")) {
				friendlyName = "INFOSEC_sdnsKeyManagement";
			} else if (oid.Equals("2.16.840.1.101.2.1.1.10")) {
				friendlyName = "INFOSEC_mosaicKeyManagement";
			} else if (oid.Equals("2.16.840.1.101.2.1.1.11")) {
				friendlyName = "INFOSEC_sdnsKMandSig";
			} else if (oid.Equals("2.16.840.1.101.2.1.1.12")) {
				friendlyName = "INFOSEC_mosaicKMandSig";
			} else if (oid.Equals("2.16.840.1.101.2.1.1.13")) {
				friendlyName = "INFOSEC_SuiteASignature";
			} else if (oid.Equals("2.16.840.1.101.2.1.1.14")) {
				friendlyName = "INFOSEC_SuiteAConfidentiality";
			} else if (oid.Equals("2.16.840.1.101.2.1.1.15")) {
				friendlyName = "INFOSEC_SuiteAIntegrity";
			} else if (oid.Equals("2.16.840.1.101.2.1.1.16")) {
				friendlyName = "INFOSEC_SuiteATokenProtection";
			} else if (oid.Equals("2.16.840.1.101.2.1.1.17")) {
				friendlyName = "INFOSEC_SuiteAKeyManagement";
			} else if (oid.Equals("2.16.840.1.101.2.1.1.18")) {
				friendlyName = "INFOSEC_SuiteAKMandSig";
			} else if (oid.Equals("2.16.840.1.101.2.1.1.19")) {
				friendlyName = "INFOSEC_mosaicUpdatedSig";
			} else if (oid.Equals("2.16.840.1.101.2.1.1.20")) {
				friendlyName = "INFOSEC_mosaicKMandUpdSig";
			} else if (oid.Equals("2.16.840.1.101.2.1.1.21")) {
				friendlyName = "INFOSEC_mosaicUpdatedInteg";
			} else {
				friendlyName = oid;
			}
			return friendlyName;
		}
		
		// checks whether the subject contains the search string, either as given or
		// with its comma separated terms (<first, last, last2, ...>) in reverse order.
		internal static bool ContainsAllTerms(string searchString, string subject) {
			// The fast path is a plain substring test. Only when it fails is the reordered string
			// built and tried.
			if (subject.IndexOf(searchString) >= 0) {
				return true;
			} else {
				// build the search string with its terms in reverse order
				StringBuilder sortedSearchString = new StringBuilder();
				int iNumCharsWithoutSpace = 0;
				
				// commas inside quotes do not separate terms
				bool inString = false;
				// Each character of the current term is inserted at position
				// iNumCharsWithoutSpace, so the term builds up left to right at the front. An
				// unquoted comma inserts ", " at the front and starts a new term there. For
				// example, "cn=foo, o=bar" becomes "o=bar, cn=foo".
				for (int iOrig = 0; iOrig < searchString.Length; iOrig++) {
					char c = searchString[iOrig];
					// A space seen right after a comma (or at the start) is skipped. Spaces inside
					// a term are kept.
					if (iNumCharsWithoutSpace == 0 && c == ' ') {
						// skip leading spaces of a term
					} else if (!inString && c == ',') {
						iNumCharsWithoutSpace = 0;
						sortedSearchString.Insert(0, ", ");
					} else {
						// The quote character itself is copied. It only toggles whether later
						// commas split terms.
						if (c == '\"') {
							inString = !inString;
						}
						sortedSearchString.Insert(iNumCharsWithoutSpace++, c);
					}
				}
				return subject.IndexOf(sortedSearchString.ToString()) >= 0;
			}
		}
	}
}
