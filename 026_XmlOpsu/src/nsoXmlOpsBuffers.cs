/*
 * ProviderInfo holds shared static defaults, such as empty arrays and strings and byte markers for
 * an XML declaration and a closing Document tag. SecurityHelperBase adds shallow cloning and small
 * wrappers that call a library method when the XOR of two integers matches a fixed value.
 * KeyMaterial stores a label, a byte array and a flag. CertificateStore chooses a store provider
 * from the store type in OpenStore, asks it for a SecurityRecord for the subject, and then answers
 * each query from that record or provider. A missing record or provider mostly gives empty, zero
 * or null results.
 */
using MelmeTro;
using nsoftware.BribeNexSSL;
using System.Globalization;
using System;
using System.IO;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Collections;

namespace XmlOpsu
{
		internal class ProviderInfo
		{


			/// <summary>
			/// Shared empty defaults that CertificateStore uses as starting field values and as
			/// fallback results.
			/// </summary>
			public static byte[] EmptyBytes = { };

			public static char[] CharBuffer = { };

			public static string EmptyString = "";

			public static string PrimaryStoreName = HmacSha384.wj();

			public static string ProviderName = "";

			public static string DefaultSubject = "";
			public static string DefaultPlaceholder = "";
			/// <summary>
			/// Bytes built from an XML declaration; HashBytes below is built from the matching
			/// closing Document tag.
			/// </summary>
			public static byte[] SaltBytes = CertificateEncoder.hO("<?xml version=\"1.0\"?>");
			public static byte[] IvBytes = null;
			public static byte[] PaddingBytes = null;
			public static byte[] HashBytes = CertificateEncoder.hO("</Document>");
			public static byte[] SeedBytes = null;
			public static byte[] ChunkBytes = null;
			public static string PrefixText = "\\\"@";
			public static string SuffixText = null;
			public static byte[] BufferBytes = { };

			public static string DisplayName = null;

			public static string GetProviderLabel()
			{
				return CryptoProvider.GetNewLine(173, 206);
			}

			public static string GetDistinguishedName()
			{
				return "DN" + HmacSha384.GetMajorVersion(nsoftware.BribeNexSSL.BribeNexSSLException.P(825, 820), 304, 382);
			}

			public static int GetMajorVersion()
			{
				// Returns only the major component of the operating system version.
				return HmacSha1.GetOsVersion(MixedSequence.GetOperatingSystem(357, 373), 439, 432).Major;
			}

		}

		internal abstract class SecurityHelperBase : ProviderInfo, System.ICloneable
		{

			public virtual object Clone()
			{
				// Shallow copy, so arrays, the record and the provider are shared between the
				// clone and the original.
				return this.MemberwiseClone();
			}

			public override bool Equals(object x)
			{
				// Equality and hashing both come from object, so two instances are equal only when
				// they are the same reference.
				return base.Equals(x);
			}
			public override int GetHashCode()
			{
				return base.GetHashCode();
			}

			public virtual string GetDescription()
			{
				string retVal = null;
				return retVal;
			}

			internal static void FillRandomBytes(System.Random random, byte[] buffer, int first, int second)
			{
				// When the XOR equals 58, fills the whole buffer with random bytes from the given
				// generator.
				if ((second ^ first) == 58)
				{
					random.NextBytes(buffer);
					return;
				}
				while (true)
				{
				}
			}

			internal static long ParseLong(string text, System.Globalization.NumberStyles styles, int first, int second)
			{
				// When the XOR equals 93, parses text as a long using the given number styles.
				if ((second ^ first) == 93)
				{
					return long.Parse(text, styles);
				}
				while (true)
				{
				}
			}

			internal static System.DateTime GetNotBefore(X509Certificate2 certificate, int first, int second)
			{
				// When the XOR equals 116, returns the certificate's NotBefore time.
				if ((second ^ first) == 116)
				{
					return certificate.NotBefore;
				}
				while (true)
				{
				}
			}

			internal static void ClearTable(System.Collections.Hashtable table, int first, int second)
			{
				// When the XOR equals 70, removes every entry from the table.
				if ((second ^ first) == 70)
				{
					table.Clear();
					return;
				}
				while (true)
				{
				}
			}
		}

		internal sealed class KeyMaterial : SecurityHelperBase
		{
			private string label = "";
			private byte[] content = { };
			private bool valid = false;

			public KeyMaterial(string label, byte[] content, bool valid)
			{
				this.label = label;
				this.content = content;
				this.valid = valid;
			}

			/// <summary>
			/// These three methods hide the static members of the same names inherited from
			/// ProviderInfo. They return the label, the stored array itself and the flag.
			/// </summary>
			public string GetProviderLabel() { return this.label; }
			public byte[] GetDistinguishedName() { return content; }
			public bool GetMajorVersion() { return valid; }

			public override object Clone()
			{
				return this.MemberwiseClone();
			}

			internal static int ReadInt32(byte[] data, int offset, int first, int second)
			{
				if ((second ^ first) == 48)
				{
					// When the XOR equals 48, reads four bytes starting at offset in the machine's
					// byte order.
					return BitConverter.ToInt32(data, offset);
				}
				while (true)
				{
				}
			}
		}


		internal sealed class CertificateStore : SecurityHelperBase, IValueSet, System.IDisposable
		{

			protected internal static int[] StoreFlags = { 116, 127, 104, 123, 122, 44, 50, 56, 51, 40, 83, 126, 124 };

			protected internal static string[] ReservedNames = new string[] { "Key Identifier(2.5.29.14)", "Key Usage(2.5.29.15)", "Digital Signature ", "Non-Repudiation", "Key Encipherment", "Data Encipherment", "Key Agreement", "Certificate Signing", "Off-line CRL Signing", "CRL Signing", "Enhanced Key Usage (2.5.29.37)", "Server Authentication(1.3.6.1.5.5.7.3.1)", "Client Authentication(1.3.6.1.5.5.7.3.2)", "Encrypting File System(1.3.6.1.4.1.311.10.3.4)", "Secure Email(1.3.6.1.5.5.7.3.4)", "Code Signing(1.3.6.1.5.5.7.3.3)", "OCSPSigning(1.3.6.1.5.5.7.3.9)", "SGC(&HFF350084)", "IPsec End System(1.3.6.1.5.5.7.3.5)", "IPsec Tunnel(1.3.6.1.5.5.7.3.6)", "IPsec User(1.3.6.1.5.5.7.3.7)", "Timestamp(1.3.6.1.5.5.7.3.8)", "EFS Recovery(1.3.6.1.4.1.311.10.3.4.1)", "LIST(1.3.6.1.5.5.7.48.3)", "Private Key Usage Period(2.5.29.16)" };

			public static string PersonalStoreName = "Microsoft";


			public static string RootStoreName = "BribeNex";

			string[] IValueSet.x()
			{
				// Lists the four property names in this fixed order.
				string[] propNames = {
										 "StoreType",
										 "Store",
										 "StorePassword",
										 "Subject"
									 };
				
				return propNames;
			}

			bool IValueSet.w() { return true; }

			public void Dispose() 
			{
				// Only stores opened through OpenStore have a provider; the other constructors
				// leave it null, so disposal then does nothing.
				if (provider != null)
				{
					provider.hg();					
				}		
			}			


			private byte[] encoded = ProviderInfo.EmptyBytes;

			private byte[] storeName = CertificateEncoder.hO("MY");

			private string password = ProviderInfo.EmptyString;

			private string subjectName = ProviderInfo.EmptyString;

			string storePassword = "";

			private string subject = ProviderInfo.EmptyString;

			/// <summary>
			/// -1 means not yet computed; GetStoreKind fills in and caches the value on its first
			/// call that has a provider.
			/// </summary>
			private int storeKind = -1;

			private int storeType = 0;

			private SecurityRecord record = null;

			private ObjectList parameters = null;

			private IConnectionHandler provider = null;

			/// <summary>
			/// Set by the parameterless constructor; the other constructors clear it, and loaded is
			/// set only when OpenStore finishes.
			/// </summary>
			private bool created = false;

			private bool loaded = false;

			public CertificateStore()
			{
				this.created = true;
				this.record = new SecurityRecord();
			}

			public CertificateStore(SecurityRecord certInfo)
			{
				this.record = certInfo;
				this.created = false;
			}

			public CertificateStore(int type, byte[] store, string storePassword, string subject, byte[] data) : this()
			{
				this.created = false;
				// Runs after this() has made a fresh SecurityRecord, which OpenStore then replaces
				// with the provider's result.
				this.OpenStore(type, store, storePassword, subject, data);
			}

			public CertificateStore(int type, string store, string storePassword, string subject) : this(type, CertificateEncoder.hO(store), storePassword, subject, ProviderInfo.EmptyBytes)
			{
			}

			/// <summary>
			/// Raw bytes open as type 9 and a file path as type 8, both with subject "*" and no
			/// password.
			/// </summary>
			public CertificateStore(byte[] data) : this(9, data, ProviderInfo.EmptyString, "*", ProviderInfo.EmptyBytes)
			{
			}

			public CertificateStore(string path) : this(8, CertificateEncoder.hO(path), ProviderInfo.EmptyString, "*", ProviderInfo.EmptyBytes)
			{
			}






			private void OpenStore(int type, byte[] store, string storePassword, string subject, byte[] data)
			{
				this.storeType = type;
				this.storeName = CertificateEncoder.hk(store);
				this.storePassword = storePassword;
				this.subject = subject;
				this.encoded = CertificateEncoder.hk(data);
				// The store password is also kept as the password for later private key requests.
				this.password = storePassword;
				// Types 11 and 12 always get CapiStoreProvider. Otherwise, if ILogSink.kp is set,
				// every type gets ManagedStoreProvider. Otherwise 0 and 1 get PfxStoreProvider, 6
				// and above get KeyStoreProvider, 2 and 3 get MemoryStoreProvider, and any other
				// type raises Command 271.
				if (type == 11 || type == 12)
				{
					this.provider = new CapiStoreProvider();
				}
				else if (ILogSink.kp)
				{
					this.provider = new ManagedStoreProvider();
				}
				else if (type == 0 || type == 1)
				{
					this.provider = new PfxStoreProvider();
				}
				else if (type >= 6)
				{
					this.provider = new KeyStoreProvider();
					// For example, type 9 with non-empty store bytes replaces encoded with those
					// bytes, while types 6 and 8 keep the data argument.
					if (store.Length > 0 && type != 6 && type != 8)
					{
						this.encoded = CertificateEncoder.hk(store);
					}
				}
				else
				{
					if (type != 3 && type != 2)
					{
						throw new Command(271, "Store type not supported.");
					}
					this.provider = new MemoryStoreProvider();
				}


				// The provider gets the type, store and password first, and the record is then
				// replaced by what the provider returns for the subject and data.
				this.provider.b(type, store, storePassword);
				this.record = this.provider.V(subject, data);
				this.subjectName = subject;
				this.loaded = true;
			}

			public IConnectionHandler GetMajorVersion()
			{
				return this.provider;
			}

			public CertificateStore[] GetChain()
			{
				if (this.provider == null)
				{
					return null;
				}
                try
                {
                    return this.provider.hk(this.record.GetSerial());
                }
                catch (System.Exception ex)
                {
                    // Any failure while building the chain is rethrown as Command 274, with the
                    // message from the original exception added to the text.
                    throw new Command(274, MessageFormatter.w("Unable to retrieve certificate chain: ", Command.hM(ex), 541, 564));
                }
			}

			public byte[] GetPemData()
			{
				// Fills encoded on first use and caches it. Types 13 and 10 take the raw bytes
				// unchanged, other types pass them to T with the label CERTIFICATE, and empty raw
				// bytes leave encoded empty.
				if (this.encoded == null || this.encoded.Length == 0)
				{
					byte[] thisRawBytes = this.GetRawData();
					if (this.storeType == 13 || this.storeType == 10)
					{
						this.encoded = thisRawBytes;
					}
					else if (thisRawBytes.Length > 0)
					{
						this.encoded = CertificateEncoder.T(thisRawBytes, "CERTIFICATE");
					}

				}
				byte[] retVal = this.encoded;
				return retVal;
			}

			public byte[] GetRawData()
			{
				byte[] retVal;
				if (this.record == null)
				{
					retVal = ProviderInfo.EmptyBytes;
				}
				else
				{
					retVal = this.record.GetContent();
				}
				return retVal;
			}

			public ObjectList GetStoreChain()
			{
				if (this.parameters == null && this.record != null)
				{
					this.parameters = this.record.GetParameters();
				}
				ObjectList retVal = this.parameters;
				return retVal;
			}

			public string GetIssuer()
			{
				if (this.record == null)
				{
					return ProviderInfo.EmptyString;
				}
				// These getters do not match record members by name: GetIssuer reads
				// record.GetDescription, GetValidFrom reads GetName and GetValidTo reads
				// GetIssuer.
				string retVal = this.record.GetDescription();
				return retVal;
			}

			public string GetValidFrom()
			{
				if (this.record == null)
				{
					return ProviderInfo.EmptyString;
				}
				string retVal = this.record.GetName();
				return retVal;
			}

			public string GetValidTo()
			{

				if (this.record == null)
				{
					return ProviderInfo.EmptyString;
				}
				string retVal = this.record.GetIssuer();
				return retVal;
			}

			public int GetValidityState()
			{
				System.DateTime dateNow = DateParser.g(DateParser.A("dd-MMM-yyyy HH:mm:ss"));
				System.DateTime notBefore = DateParser.g(this.GetValidFrom());
				System.DateTime notAfter = DateParser.g(this.GetValidTo());
				int retVal;
				// Returns -1 before the start date and 1 after the end date. It returns 0 within
				// the range, including both end dates.
				if (dateNow.CompareTo(notBefore) < 0)
				{
					retVal = -1;
				}
				else if (dateNow.CompareTo(notAfter) > 0)
				{
					retVal = 1;
				}
				else
				{
					retVal = 0;
				}
				return retVal;
			}

			public string GetSubjectName()
			{
				if (this.record == null)
				{
					// Without a record, falls back to the subject string that was given when the
					// store was opened.
					return this.subject;
				}
				string retVal = this.record.GetAlias();
				return retVal;
			}

			public string GetFriendlyName()
			{
				if (this.record == null)
				{
					return "";
				}
				string retVal = this.record.GetSignature();
				return retVal;
			}

			public bool VerifyChain()
			{
				if (this.provider == null)
				{
					return false;
				}
				// Returns false when there is no provider; otherwise the provider checks the chain
				// using the record's serial.
				bool retVal = this.provider.hd(this.record.GetSerial());
				return retVal;
			}

			public string ComputeHash()
			{
				if (this.provider == null)
				{
					return "";
				}
				string retVal = this.provider.f(this.subject, this.encoded);
				return retVal;
			}

			public int GetStoreKind()
			{
				if (this.provider == null)
				{
					return 0;
				}
				if (this.storeKind == -1)
				{
					// The provider's value is used unless it is -1. In that case an empty serial
					// gives 0, a match with either of the two store names gives 1 or 2, and
					// anything else gives 255.
					this.storeKind = this.provider.hA();
					if (this.storeKind == -1)
					{
						string serialNumber = this.GetSerialNumber();
						if (serialNumber == null || serialNumber.Length == 0)
						{
							this.storeKind = 0;
						}
						else if (HmacSha1.StringsEqual(serialNumber, CertificateStore.PersonalStoreName, 493, 423))
						{
							this.storeKind = 1;
						}
						else if (HmacSha1.StringsEqual(serialNumber, CertificateStore.RootStoreName, 782, 836))
						{
							this.storeKind = 2;
						}
						else
						{
							this.storeKind = 255;
						}
					}
				}
				return this.storeKind;
			}
			public string GetSerialNumber()
			{
				if (this.record == null)
				{
					return ProviderInfo.EmptyString;
				}
				// The serial number comes from record.GetThumbprint, and GetThumbprint below reads
				// GetKeyId.
				string retVal = this.record.GetThumbprint();
				return retVal;
			}

			public string GetThumbprint()
			{
				if (this.record == null)
				{
					return ProviderInfo.EmptyString;
				}
				string retVal = this.record.GetKeyId();
				return retVal;
			}

			public string GetAlgorithm()
			{
				// Unlike the other getters, these two read the record with no null check, so they
				// need a record to be present.
				string retVal = this.record.GetTag();
				return retVal;
			}

			public string GetPublicKeyText()
			{
				string retVal = this.record.GetFormat();
				return retVal;
			}

			public KeyParameters GetPrivateKey()
			{
				if (this.provider == null)
				{
					return null;
				}
				// The private key is looked up by the record's serial, using the password kept by
				// OpenStore.
				KeyParameters retVal = this.provider.g(this.record.GetSerial(), this.password);
				return retVal;
			}

			public AsymmetricKey GetKeyHandle()
			{
				if (this.provider == null)
				{
					return null;
				}
				AsymmetricKey retVal = this.provider.I(this.subject, this.encoded);
				return retVal;
			}

			public nint GetNativeHandle()
			{
				if (this.provider == null)
				{
					// With no provider, there is no native handle to return, so the result is
					// zero.
					return System.IntPtr.Zero;
				}
				nint retVal = this.provider.hc();
				return retVal;
			}


			public override object Clone()
			{

				// Shallow copy, so the clone shares the provider with the original; disposing
				// either one reaches the same provider.
				return this.MemberwiseClone();
			}

		}
	
}
