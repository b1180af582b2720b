/*
 * Encodes and decodes nested BER structures whose bag types are told apart by the PKCS#12 object
 * identifiers under 1.2.840.113549.1.12.10.1. Each Encode writes its children into a fresh
 * BerReader, wraps that buffer with the element's own tag and appends the finished chunk to the
 * caller's writer, so a parent's bytes always enclose its children's. Each Decode passes the
 * running offset from child to child and stops early, returning the current offset, as soon as a
 * child's a flag is false. Optional trailing parts (a SET of attributes or a [0] element) are
 * detected by peeking the tag byte once per instance. The static helpers return the result of a
 * single platform or library call.
 */
using System;
using System.Net;
using System.Net.Cache;
using System.Net.Sockets;
using System.Runtime;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Resources;
using System.Runtime.CompilerServices;
using System.IO;
using nsoftware.Sys.Internal.Public;

namespace HttpOpsl {
  /// <summary>
  /// Collection of ContentInfoCodec items encoded under tag 48, the BER tag byte of a constructed
  /// SEQUENCE; CreateChild makes decoding produce ContentInfoCodec entries.
  /// </summary>
  internal sealed class ContentInfoSet : Asn1Collection {
      public ContentInfoSet() {
         this.th = 48;
      }
      /// <summary>
      /// Items are encoded into a local buffer first, so if a later item fails the type check, the
      /// caller's writer has received nothing from this collection.
      /// </summary>
      public override void Encode(BerReader writer) {
            BerReader content = new BerReader();
            for (int i = 0; i < this.x.G(); i++) {
                // Every entry must be a ContentInfoCodec; the first entry of any other type aborts
                // encoding with error code 222.
                if (!(this.x.N(i) is ContentInfoCodec)) {
                    throw new HttpOpsException(222, "Type validation error in ContentInfos.");
                }
                ((ContentInfoCodec)this.x.N(i)).Encode(content);
            }
            content.SetLength(this.th);
            writer.WriteEncodedChunk(content.EncodeChunk());
         }
      protected internal override AsnElement CreateChild() {
         return new ContentInfoCodec();
      }
      /// <summary>
      /// Returns Math.Round of value to the given digits and midpoint mode, e.g. 2.345 at 2 digits
      /// with AwayFromZero gives 2.35.
      /// </summary>
      internal static double RoundScaled(double value, int digits, System.MidpointRounding mode, short seed1, short seed2) {
         return System.Math.Round(value, digits, mode);
      }
      /// <summary>
      /// Returns a decryptor from the supplied algorithm for this key and IV.
      /// </summary>
      internal static System.Security.Cryptography.ICryptoTransform CreateDecryptorFor<T0>(T0 algorithm, byte[] key, byte[] iv, int seed1, short seed2) where T0 : System.Security.Cryptography.SymmetricAlgorithm {
         return algorithm.CreateDecryptor(key, iv);
      }
      internal static string FormatSystemError(int seed1, int seed2) {
         return nsoftware.Sys.Internal.Public.NSSystem.FormatLastError();
      }
      /// <summary>
      /// Returns the status code from SSLSockFilter.ApplyControlToken; buffer and context are
      /// passed by reference, so the caller sees any changes it makes.
      /// </summary>
      internal static int ApplyTokenControl(ref nsoftware.Sys.Internal.Public.SecBuffer buffer, ref nsoftware.Sys.Internal.Public.SecHandle context, char seed1, short seed2) {
         return nsoftware.Sys.Internal.Public.SSLSockFilter.ApplyControlToken(ref buffer, ref context);
      }
      /// <summary>
      /// Returns the certificate's public key bytes as given by X509Certificate.GetPublicKey.
      /// </summary>
      internal static byte[] GetPublicKeyBytes<T0>(T0 certificate, char seed1, short seed2) where T0 : System.Security.Cryptography.X509Certificates.X509Certificate {
         return certificate.GetPublicKey();
      }
      /// <summary>
      /// Assigns the key to the certificate's PrivateKey property, changing the caller's
      /// certificate object.
      /// </summary>
      internal static void AttachPrivateKey<T0, T1>(T1 certificate, T0 key, char seed1, int seed2) where T0 : System.Security.Cryptography.AsymmetricAlgorithm where T1 : System.Security.Cryptography.X509Certificates.X509Certificate2 {
         certificate.PrivateKey = key;
      }

   internal sealed class IntArrayHolder {
      internal int[] Values;
   }
  }
  /// <summary>
  /// One bag: an identifier header, a body wrapped in tag 160 (context-specific constructed [0])
  /// and an optional SET of attributes.
  /// </summary>
  internal sealed class SafeBag : AsnElement {
      internal ContentDataInfo Header;
      internal ChainedStage Body;
      internal Pkcs12AttributeSet Attributes;
      /// <summary>
      /// Set once the attribute tag has been peeked, so later Decode calls on the same instance
      /// reuse the first answer instead of checking again.
      /// </summary>
      private bool attributesChecked;
      public SafeBag() {
         this.Header = new ContentDataInfo();
         this.Body = new ChainedStage(160);
         this.Attributes = new Pkcs12AttributeSet();
         this.attributesChecked = false;
         this.th = 48;
      }
      /// <summary>
      /// The attribute SET is written only when its G() reports true, with tag 49 (SET) applied
      /// just before encoding.
      /// </summary>
      public override void Encode(BerReader writer) {
            BerReader content = new BerReader();
            this.Header.Encode(content);
            this.Body.WriteTo(content);
            if (this.Attributes.G()) {
                this.Attributes.G(49);
                this.Attributes.Encode(content);
            }
            content.SetLength(this.th);
            writer.WriteEncodedChunk(content.EncodeChunk());
         }
      protected internal override int Decode(byte[] data, int offset) {
            offset = this.Header.x(data, offset);
            // A failed header decode returns at once, leaving the body and attributes undecoded.
            if (!this.Header.a) {
                return offset;
            }
            HttpOpsException unrecognized = null;
            // The certBag type is identified by object identifier 1.2.840.113549.1.12.10.1.3 and
            // the keyBag types by 1.2.840.113549.1.12.10.1.x, so only these two bag types get a
            // typed body reader; any other type is rejected with an error.
            if (CharsetComparer.y<string, string>(this.Header.h, "1.2.840.113549.1.12.10.1.2", '͕', 790)) {
                offset = this.Body.ChainTo(data, offset, new CertificateKeyReader());
                if (!this.Body.a) {
                    return offset;
                }
            } else if (CharsetComparer.y<string, string>(this.Header.h, "1.2.840.113549.1.12.10.1.3", 'ş', 284)) {
                offset = this.Body.ChainTo(data, offset, new ContentTypeCodec());
                if (!this.Body.a) {
                    return offset;
                }
            } else {
                // The error is created here but only thrown after the branch chain, so the message
                // carries the unrecognized identifier text from the header.
                unrecognized = new HttpOpsException(224, FeedbackTransformBase.JoinParts<string, string>("Unrecognized Content-Type object identifier ", this.Header.h, 'Ȩ', 567));
            }
            if (unrecognized != null) {
                throw unrecognized;
            }
            // Attributes are optional: they are considered only when bytes remain after the body,
            // and only decoded if the peeked tag was 49.
            if (offset < data.Length) {
                if (!this.attributesChecked) {
                    this.CheckAttributes(data, offset);
                }
                if (this.Attributes.G()) {
                    offset = this.Attributes.x(data, offset);
                }
            }
            offset = this.j(data, offset);
            return offset;
         }
      /// <summary>
      /// Peeks the tag at offset without moving it: 49 (SET) switches the attribute set on,
      /// anything else switches it off.
      /// </summary>
      private void CheckAttributes(byte[] data, int offset) {
            if (this.k(data, offset) == 49) {
                this.Attributes.h(true);
            } else {
                this.Attributes.h(false);
            }
            this.attributesChecked = true;
         }
  }
  internal sealed class ContentDataInfo : CharBuffer {
      public ContentDataInfo() {
         }
  }
  /// <summary>
  /// Pair of child elements decoded in order; the second is read only if the first succeeded.
  /// </summary>
  internal class AuthSafe : AsnElement {
      internal CryptoInfoReader First;
      internal AttributeSetWriter Second;
      public AuthSafe() {
         this.First = new CryptoInfoReader();
         this.Second = new AttributeSetWriter();
         this.th = 48;
      }
      public override void Encode(BerReader writer) {
            BerReader content = new BerReader();
            this.First.Encode(content);
            this.Second.Encode(content);
            // Unlike the other Encode methods, the content is closed with WriteSequenceStart
            // rather than SetLength with this element's tag.
            content.WriteSequenceStart();
            writer.WriteEncodedChunk(content.EncodeChunk());
         }
      protected internal override int Decode(byte[] data, int offset) {
            offset = this.First.x(data, offset);
            if (!this.First.a) {
                return offset;
            }
            offset = this.Second.x(data, offset);
            if (!this.Second.a) {
                return offset;
            }
            offset = this.j(data, offset);
            return offset;
         }
  }
  /// <summary>
  /// AuthSafe subtype used as the item type of Pkcs12AttributeSet.
  /// </summary>
  internal sealed class PfxFileSource : AuthSafe {
      public PfxFileSource() {
         }
      /// <summary>
      /// Casts path to string and opens it with File.Open using the given mode, access and share; a
      /// path that is not a string makes the cast throw.
      /// </summary>
      internal static System.IO.FileStream OpenFile<T0>(T0 path, System.IO.FileMode mode, System.IO.FileAccess access, System.IO.FileShare share, short seed1, int seed2) where T0 : class {
         return System.IO.File.Open((string)(object)path, mode, access, share);
      }
  }
  /// <summary>
  /// Three required children followed by an optional [0] element (tag 160), which starts switched
  /// off and is written only when its G() reports true.
  /// </summary>
  internal sealed class PfxContent : AsnElement {
      internal CertificateUtils Certificates;
      internal CipherModeConfigurator Keys;
      internal ObjectIdentifierEncoder Bags;
      internal SetOfAttributeValuesEncoder Encryption;
      /// <summary>
      /// Records whether the optional [0] tag has already been peeked for this instance.
      /// </summary>
      private KeyDerivation.FlagHolder optionalState;
      public PfxContent() {
            optionalState = new KeyDerivation.FlagHolder();
            this.optionalState.Enabled = false;
            this.Certificates = new CertificateUtils();
            this.Keys = new CipherModeConfigurator();
            this.Bags = new ObjectIdentifierEncoder();
            this.Encryption = new SetOfAttributeValuesEncoder();
            this.th = 48;
            this.Encryption.h(false);
            this.Encryption.th = 160;
         }
      public override void Encode(BerReader writer) {
            BerReader content = new BerReader();
            this.Certificates.Encode(content);
            this.Keys.Encode(content);
            this.Bags.Encode(content);
            if (this.Encryption.G()) {
                this.Encryption.G(160);
                this.Encryption.Encode(content);
            }
            content.SetLength(this.th);
            writer.WriteEncodedChunk(content.EncodeChunk());
         }
      protected internal override int Decode(byte[] data, int offset) {
            // End of this element's content, used to tell whether the optional part is present;
            // e.g. offset 10 and D 110 give end 120, and if the three children finish at 120 the
            // optional check is skipped.
            int end = offset + this.D;
            offset = this.Certificates.x(data, offset);
            if (!this.Certificates.a) {
                return offset;
            }
            offset = this.Keys.x(data, offset);
            if (!this.Keys.a) {
                return offset;
            }
            offset = this.Bags.x(data, offset);
            if (!this.Bags.a) {
                return offset;
            }
            if (offset == end) {
                offset = this.j(data, offset);
                return offset;
            }
            // The tag is peeked at most once per instance and only when data remains; with no
            // bytes left Decode returns the offset without running j.
            if (!this.optionalState.Enabled) {
                if (offset >= data.Length) {
                    return offset;
                }
                this.CheckEncryption(data, offset);
            }
            if (this.Encryption.G()) {
                offset = this.Encryption.x(data, offset);
            }
            offset = this.j(data, offset);
            return offset;
         }
      /// <summary>
      /// Turns the optional element on only for tag 160; any other tag leaves its earlier setting
      /// as it was.
      /// </summary>
      private void CheckEncryption(byte[] data, int offset) {
            if (this.k(data, offset) == 160) {
                this.Encryption.h(true);
            }
            this.optionalState.Enabled = true;
         }
      /// <summary>
      /// Returns CredentialCache.DefaultCredentials, the current security context's credentials.
      /// </summary>
      internal static System.Net.ICredentials GetDefaultCredentials(char seed1, int seed2) {
         return System.Net.CredentialCache.DefaultCredentials;
      }
      internal static System.Net.IPAddress[] GetAddressList<T0>(T0 entry, int seed1, short seed2) where T0 : System.Net.IPHostEntry {
         return entry.AddressList;
      }
      /// <summary>
      /// Casts name to string and passes store, name, hash and flag to CertLib.FindCert, returning
      /// its handle.
      /// </summary>
      internal static IntPtr FindCertificate<T0>(IntPtr store, T0 name, byte[] hash, bool flag, char seed1, int seed2) where T0 : class {
         return nsoftware.Sys.Internal.Public.CertLib.FindCert(store, (string)(object)name, hash, flag);
      }

   internal sealed class MacState {
      internal System.Security.Cryptography.HashAlgorithm Hash;
      internal System.Security.Cryptography.HashAlgorithm AltHash;
      internal byte[] Salt;
      internal int Iterations;
   }
  }
  /// <summary>
  /// Collection of SafeBag items under tag 48; encoding rejects any non-SafeBag entry with error
  /// 222 before the caller's writer is touched.
  /// </summary>
  internal sealed class SafeContentsSet : Asn1Collection {
      public SafeContentsSet() {
         this.th = 48;
      }
      public override void Encode(BerReader writer) {
            BerReader content = new BerReader();
            for (int i = 0; i < this.x.G(); i++) {
                if (!(this.x.N(i) is SafeBag)) {
                    throw new HttpOpsException(222, "Type validation error in SafeContents.");
                }
                ((SafeBag)this.x.N(i)).Encode(content);
            }
            content.SetLength(this.th);
            writer.WriteEncodedChunk(content.EncodeChunk());
         }
      protected internal override AsnElement CreateChild() {
         return new SafeBag();
      }
      /// <summary>
      /// Casts text to string and returns Substring(start, length), which throws when the range
      /// leaves the string.
      /// </summary>
      internal static string ExtractSubstring<T0>(T0 text, int start, int length, short seed1, int seed2) where T0 : class {
         return ((string)(object)text).Substring(start, length);
      }
      internal static void CloseWriter<T0>(T0 writer, int seed1, short seed2) where T0 : System.IO.TextWriter {
         writer.Close();
      }
      /// <summary>
      /// Returns the result of SystemNTLM.QueryCredentialsAttrNames as a string, or null if that
      /// result is not a string.
      /// </summary>
      internal static string QueryCredentialAttributeNames<T0>(T0 handle, int seed1, int seed2) where T0 : nsoftware.Sys.Internal.Public.SecHandle {
         return nsoftware.Sys.Internal.Public.SystemNTLM.QueryCredentialsAttrNames(handle) as string;
      }
  }
  /// <summary>
  /// Attribute collection under tag 49 (SET) whose items are PfxFileSource elements, both when
  /// encoding and when CreateChild builds entries during decoding.
  /// </summary>
  internal sealed class Pkcs12AttributeSet : Asn1Collection {
      public Pkcs12AttributeSet() {
         this.th = 49;
      }
      public override void Encode(BerReader writer) {
            BerReader content = new BerReader();
            for (int i = 0; i < this.x.G(); i++) {
                if (!(this.x.N(i) is PfxFileSource)) {
                    throw new HttpOpsException(222, "Type validation error in PKCS12AttrSet.");
                }
                ((PfxFileSource)this.x.N(i)).Encode(content);
            }
            content.SetLength(this.th);
            writer.WriteEncodedChunk(content.EncodeChunk());
         }
      protected internal override AsnElement CreateChild() {
         return new PfxFileSource();
      }

   internal sealed class AttributeEntry {
      internal bool IsPresent;
      internal AttributeValue Value;
      internal CipherParameters2 Key;
   }
  }
}
