/*
 * Converts keys and certificates between the forms the connector handles. It recognizes PEM, SSH
 * public-key and key-file text through the regex fields, decrypts password-protected private keys,
 * renders the RSA and DSA keys of a Certificate as XML, and builds or verifies X.509 certificates
 * and password-protected PKCS#12 files. All members are static and share the tables filled by the
 * static constructor; OidNames is read by both distinguished-name parsing and GetOidName.
 * Certificate creation fills the to-be-signed structure with ParseDistinguishedName, FormatAsnTime
 * and ToUnsignedInteger, then signs it with the issuer's key or, with no issuer, with the new key
 * itself. CreatePfx wraps that certificate with an encrypted key bag and a MAC.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SFTPConnector10U
{
   /// <summary>
   /// Sealed holder of static helpers. Every member is reached as KeyCodec.Member, and the static
   /// constructor fills all shared tables before the first such call.
   /// </summary>
   sealed class KeyCodec
   {
      /// <summary>
      /// Bit masks running from the high bit down, 128 to 1. The array is parallel to
      /// KeyUsageNames: index 0 pairs 128 with the first label and index 7 pairs 1 with the last,
      /// so the two must stay in the same order.
      /// </summary>
      public static int[] KeyUsageBits;
      public static string[] KeyUsageNames;
      /// <summary>
      /// Source text of the four matchers below. Each is assigned once in the static constructor
      /// and compiled into the AttributePattern field that shares its stem.
      /// </summary>
      public static string PemPattern;
      public static string HeaderPattern;
      public static string SshPublicKeyPattern;
      public static string PuttyKeyPattern;
      public static AttributePattern PemRegex;
      public static AttributePattern HeaderRegex;
      public static AttributePattern SshPublicKeyRegex;
      public static AttributePattern PuttyKeyRegex;
      /// <summary>
      /// Maps dotted attribute OIDs to the short names used in distinguished-name text. GetOidName
      /// reads it forward and FindOid searches it in reverse (name to OID), so one entry here lets
      /// an attribute be both parsed and named.
      /// </summary>
      protected internal static Hashtable OidNames;
      public static int Reserved;

      /// <summary>
      /// Runs once, before any KeyCodec member is first used, so the label arrays, the patterns and
      /// OidNames are in place for every method.
      /// </summary>
      static KeyCodec()
      {
         KeyUsageBits = new int[8] {128, 64, 32, 16, 8, 4, 2, 1};
         string[] names = new string[8];
         names[0] = "Digital Signatures";
         names[1] = "Key Authentication";
         names[2] = "Key Encryption";
         names[3] = "Data Encryption";
         names[4] = "Key Agreement";
         names[5] = "Certificate Signing";
         names[6] = "Key Signing";
         names[7] = "Encryption Only";
         KeyUsageNames = names;
         // The numbers 2 and 3 concatenated into the text become the backreferences \2 and \3. The
         // END line must therefore repeat the BEGIN line's dash run of four or five and its exact
         // label. Group 7 holds PRIVATE or PUBLIC, group 8 holds optional "Name: value" header
         // lines, and group 9 holds the base64 body lines that DecodePem extracts.
         PemPattern = string.Concat(new object[]{"((-{4,5})[ \\t]?BEGIN ((((?:(.+) )?(PRIVATE|PUBLIC)) KEY)|CERTIFICATE)[ \\t]?\\",
                2, ")(?:[\\r\\n|\\r|\\n]*)((?:.*:(?:[ \\t](?:[^\\\\\\r\\n]*(?:\\\\(?:\\r\\n|\\r|\\n)?)?)*)?(?:\\r\\n|\\r|\\n))*)(?:[\\r\\n|\\r|\\n]*)((?:[a-zA-Z0-9+/]+={0,2}(?:[\\r\\n|\\r|\\n]+))+)(\\",
                2, "[ \\t]?END \\", 3,
                "[ \\t]?\\", 2, ")(?:[\\r\\n|\\r|\\n]*)"});
         // Matches one header line. Group 1 is the name, which cannot contain a colon, a space or
         // a line break. Group 2 is the value, which may run on over further lines that end in a
         // backslash before the break.
         HeaderPattern = "([^: \\t\\r\\n]+)[ \\t]*:((?:[^\\\\\\r\\n]*(?:[ \\t]*\\\\(?:\\r\\n|\\r|\\n))*)+)(?:\\r\\n|\\r|\\n)";
         // Matches a one-line public key such as "ssh-rsa <base64> comment". Group 1 is the type
         // suffix (rsa, dsa or dss), group 2 the base64 blob, and group 3, when present, the text
         // after the next space.
         SshPublicKeyPattern = "ssh-(rsa|dsa|dss) ([a-zA-Z0-9+/]+={0,2})(?: (.*))?";
         // Groups in order: 1 file version (1 or 2), 2 key type, 3 encryption name (aes256-cbc or
         // none), 4 comment, 5 public line count, 6 public base64, 7 private line count, 8 private
         // base64, 9 the alphanumeric MAC text.
         PuttyKeyPattern = "PuTTY-User-Key-File-(1|2):[ \\t]*ssh-(rsa|dss)[ \\t]*(?:[\\r\\n|\\r|\\n]*)Encryption:[ \\t]*(aes256-cbc|none)[ \\t]*(?:[\\r\\n|\\r|\\n]*)Comment:[ \\t]*(.*)[ \\t]*(?:[\\r\\n|\\r|\\n]*)Public-Lines:[ \\t]*(\\d+)[ \\t]*(?:[\\r\\n|\\r|\\n]*)([a-zA-Z0-9+/\\s]+={0,2})[ \\t]*(?:[\\r\\n|\\r|\\n]*)Private-Lines:[ \\t]*(\\d+)[ \\t]*(?:[\\r\\n|\\r|\\n]*)([a-zA-Z0-9+/\\s]+={0,2})[ \\t]*(?:[\\r\\n|\\r|\\n]*)Private-MAC:[ \\t]*([a-zA-Z0-9]+)[ \\t]*(?:[\\r\\n|\\r|\\n]*)";
         // The four matchers are compiled with the same option value. DecodePem is the only member
         // here that runs one of them.
         PemRegex = new AttributePattern(PemPattern, 6);
         HeaderRegex = new AttributePattern(HeaderPattern, 6);
         SshPublicKeyRegex = new AttributePattern(SshPublicKeyPattern, 6);
         PuttyKeyRegex = new AttributePattern(PuttyKeyPattern, 6);
         OidNames = new Hashtable();
         Reserved = 0;
         // Only these ten attributes are known to FindOid; key text for any other attribute passes
         // through unchanged. S stands for state or province, T for title and E for e-mail
         // address.
         OidNames["1.2.840.113549.1.9.1"] = "E";
         OidNames["2.5.4.3"] = "CN";
         OidNames["2.5.4.6"] = "C";
         OidNames["2.5.4.7"] = "L";
         OidNames["2.5.4.8"] = "S";
         OidNames["2.5.4.9"] = "STREET";
         OidNames["2.5.4.10"] = "O";
         OidNames["2.5.4.11"] = "OU";
         OidNames["2.5.4.12"] = "T";
         OidNames["2.5.4.17"] = "PostalCode";
      }

      /// <summary>
      /// Returns the short name for a dotted OID, or null when OidNames has no entry, because the
      /// Hashtable indexer yields null for a missing key.
      /// </summary>
      public static string GetOidName(string oid)
      {
         return (string)OidNames[oid];
      }

      /// <summary>
      /// Splits text such as 'CN=Server 1, O="Dev, Test"' into one single-attribute RDN per
      /// component, in input order. Spaces are dropped from keys but kept in values, so " O"
      /// becomes "O" while "CN= x" keeps the value " x". Double quotes are removed and protect
      /// commas. Tracing the example: CN/"Server 1" is emitted at the comma, then O/"Dev, Test" is
      /// emitted at the last character. Empty text returns an empty sequence.
      /// </summary>
      public static RdnSequenceCollection ParseDistinguishedName(string name)
      {
         RdnSequenceCollection sequence = new RdnSequenceCollection();
         TextBuffer key = new TextBuffer();
         TextBuffer value = new TextBuffer();
         // readingKey turns false at '=' and back to true at an unquoted comma. quoted toggles at
         // each '"' inside a value. complete means the current pair must be emitted in this same
         // iteration.
         bool readingKey = true;
         bool quoted = false;
         bool complete = false;
         for (int index = 0; index < name.Length; index++)
         {
            char current = name[index];
            // While a key is being read, '=' ends it and every space is skipped. A comma here is
            // kept as part of the key, so "a,b=c" gives the key "a,b".
            if (readingKey)
            {
               if (current == '=')
               {
                  readingKey = false;
               }
               else
               {
                  if (current != ' ')
                  {
                     key.Append(current);
                  }
               }
            }
            else
            {
               if (quoted)
               {
                  // Inside quotes every character except the closing quote is kept, commas
                  // included.
                  if (current == '"')
                  {
                     quoted = false;
                  }
                  else
                  {
                     value.Append(current);
                  }
               }
               else
               {
                  if (current == '"')
                  {
                     quoted = true;
                  }
                  else
                  {
                     // An unquoted comma ends the value. readingKey is reset now, but the pair is
                     // still emitted below in this iteration.
                     if (current == ',')
                     {
                        readingKey = true;
                        complete = true;
                     }
                     else
                     {
                        value.Append(current);
                     }
                  }
               }
               // The end of the text closes the last value even without a trailing comma or a
               // closing quote. This check sits only in the value branch, so text that ends while
               // a key is being read, such as "CN=a,O" or "CN=", adds nothing for that last key.
               if (index == name.Length - 1)
               {
                  complete = true;
               }
               if (complete)
               {
                  // Each pair becomes a NameComponent: FindOid turns the key into an OID,
                  // GetStringTag picks the string tag, and PemCodec.EncodeWithFallback gives the
                  // value bytes. Each component gets its own RdnSequence2, so "CN=a,O=b" yields
                  // two RDNs rather than one multi-valued RDN.
                  NameComponent component = new NameComponent();
                  string oid = FindOid(key.ToText());
                  ((AsnObjectIdentifierElement)component.Encoder).ObjectIdentifier = oid;
                  component.InnerEncoder.Tag = GetStringTag(oid);
                  component.InnerEncoder.Content = PemCodec.EncodeWithFallback(value.ToText());
                  RdnSequence2 rdn = new RdnSequence2();
                  rdn.D(component);
                  sequence.D(rdn);
                  // Fresh buffers keep the next pair from inheriting text. Clearing complete means
                  // only another comma or the end of the text emits again.
                  complete = false;
                  key = new TextBuffer();
                  value = new TextBuffer();
               }
            }
         }
         return sequence;
      }

      static string FindOid(string name)
      {
         IEnumerator keys = OidNames.Keys.GetEnumerator();
         while (keys.MoveNext())
         {
            string oid = (string)keys.Current;
            string candidate = OidNames[oid] as string;
            if (string.Equals(name, candidate))
            {
               return oid;
            }
         }
         return name;
      }

      /// <summary>
      /// Chooses the ASN.1 string type for an attribute value. The e-mail, domain-component, mail
      /// and unstructured-name OIDs listed get 22 (IA5String); every other attribute, CN and O
      /// included, gets 19 (PrintableString).
      /// </summary>
      static int GetStringTag(string oid)
      {
         int result;
         bool flag = oid.Equals("1.2.840.113549.1.9.1") || oid.Equals("0.9.2342.19200300.100.1.25") || oid.Equals("0.9.2342.19200300.100.1.3") || oid.Equals("1.2.840.113549.1.9.2");
         if (flag)
            result = 22;
         else
            result = 19;
         return result;
      }

      /// <summary>
      /// Produces X.509 time text: years before 2050 use the two-digit-year UTCTime form and later
      /// years the four-digit GeneralizedTime form, both ending in Z. For example, 2030-01-02
      /// 03:04:05 gives "300102030405Z" and 2051-01-02 03:04:05 gives "20510102030405Z". The
      /// DateTime is formatted as given and no conversion to UTC happens here. Both strings are
      /// built before one is chosen.
      /// </summary>
      public static string FormatAsnTime(DateTime date)
      {
         string shortForm = date.ToString("yyMMddHHmmss", (IFormatProvider)CharDecoder.J('ʅ', 'ʘ')) + "Z";
         string longForm = date.ToString("yyyyMMddHHmmss", (IFormatProvider)CharDecoder.J('ƾ', 'ƣ')) + "Z";
         string result;
         bool flag = date.Year < 2050;
         if (flag)
            result = shortForm;
         else
            result = longForm;
         return result;
      }

      /// <summary>
      /// Collects a certificate's RSA key material. The public part is dropped when
      /// GetCertificateHash is empty, and the private part when HasPrivateKey is false. With both
      /// dropped the result is null; otherwise it is a boxed RSAParameters that callers unbox with
      /// a cast.
      /// </summary>
      public static object GetRsaParameters(Certificate certificate)
      {
         object privateKey = certificate.GetPrivateKeyInfo();
         object publicKey = certificate.GetPublicKeyInfo();
         bool flag = certificate.GetCertificateHash().Length > 0;
         if (!flag)
         {
            publicKey = null;
         }
         bool flag2 = certificate.HasPrivateKey();
         if (!flag2)
         {
            privateKey = null;
         }
         return KeyCodec.ToRsaParameters((IChannelBase)privateKey, (IChannelSource)publicKey);
      }

      /// <summary>
      /// Builds RSAParameters from whichever halves are present. The public key supplies Modulus
      /// and Exponent. A private key then overwrites Modulus and sets D, and only when it also
      /// implements IChannelExtended does it fill Exponent and the remaining fields. Null is
      /// returned only when both arguments are null, so callers can tell "no key" from a partly
      /// filled struct.
      /// </summary>
      public static object ToRsaParameters(IChannelBase privateKey, IChannelSource publicKey)
      {
         bool flag = privateKey == null && publicKey == null;
         object result;
         if (flag)
         {
            result = null;
         }
         else
         {
            RSAParameters parameters = default(RSAParameters);
            bool flag2 = publicKey != null;
            if (flag2)
            {
               parameters.Modulus = KeyCodec.ToByteArray(publicKey.N());
               parameters.Exponent = KeyCodec.ToByteArray(publicKey.GetSecond());
            }
            bool flag3 = privateKey != null;
            if (flag3)
            {
               parameters.Modulus = KeyCodec.ToByteArray(privateKey.N());
               parameters.D = KeyCodec.ToByteArray(privateKey.GetSecond());
               bool flag4 = privateKey is IChannelExtended;
               if (flag4)
               {
                  // These six assignments fix which getter feeds which RSAParameters field.
                  // RsaToXml and CreateRsaPrivateKeyInfo read the fields back by name, so changing
                  // any pairing changes the exported key.
                  IChannelExtended fullKey = (IChannelExtended)privateKey;
                  parameters.Exponent = KeyCodec.ToByteArray(fullKey.GetDp());
                  parameters.P = KeyCodec.ToByteArray(fullKey.GetDq());
                  parameters.Q = KeyCodec.ToByteArray(fullKey.GetQInverse());
                  parameters.DP = KeyCodec.ToByteArray(fullKey.GetD());
                  parameters.DQ = KeyCodec.ToByteArray(fullKey.GetP());
                  parameters.InverseQ = KeyCodec.ToByteArray(fullKey.GetQ());
               }
            }
            result = parameters;
         }
         return result;
      }

      /// <summary>
      /// Applies the same filtering as GetRsaParameters. The surviving key objects are cast to the
      /// DSA interfaces and passed to ToDsaParameters.
      /// </summary>
      public static object GetDsaParameters(Certificate certificate)
      {
         object privateKey = certificate.GetPrivateKeyInfo();
         object publicKey = certificate.GetPublicKeyInfo();
         bool flag = certificate.GetCertificateHash().Length > 0;
         if (!flag)
         {
            publicKey = null;
         }
         bool flag2 = certificate.HasPrivateKey();
         if (!flag2)
         {
            privateKey = null;
         }
         return KeyCodec.ToDsaParameters((IChannelFactory)privateKey, (IChannelReader)publicKey);
      }

      /// <summary>
      /// Fills Y from the public key and X from the private key. Domain parameters come from the
      /// private key when present, else from the public key, and P, G and Q are filled only if that
      /// object is an IStateActions. Any field without a source stays null, and null is returned
      /// only when both keys are null.
      /// </summary>
      public static object ToDsaParameters(IChannelFactory privateKey, IChannelReader publicKey)
      {
         bool flag = privateKey == null && publicKey == null;
         object result;
         if (flag)
         {
            result = null;
         }
         else
         {
            DSAParameters parameters = default(DSAParameters);
            object domain = null;
            bool flag2 = publicKey != null;
            if (flag2)
            {
               parameters.Y = KeyCodec.ToByteArray(publicKey.PublicValue());
               domain = publicKey.Parameters();
            }
            bool flag3 = privateKey != null;
            if (flag3)
            {
               parameters.X = KeyCodec.ToByteArray(privateKey.PrivateValue());
               domain = privateKey.Parameters();
            }
            bool flag4 = domain is IStateActions;
            if (flag4)
            {
               IStateActions domainParameters = (IStateActions)domain;
               parameters.P = KeyCodec.ToByteArray(domainParameters.Prime());
               parameters.G = KeyCodec.ToByteArray(domainParameters.Generator());
               parameters.Q = KeyCodec.ToByteArray(domainParameters.SubPrime());
            }
            result = parameters;
         }
         return result;
      }

      /// <summary>
      /// Pads or trims DSA values to fixed widths. The bit size comes from P as (P.Length*8 + 8) /
      /// 64 * 64: a 128-byte P gives 1032/64 = 16, so 1024, and a 129-byte P with a leading zero
      /// gives 1040/64 = 16, also 1024. Y, G and P are then sized to 128 bytes. Q and X get 160
      /// bits below 2048, 224 below 3072, and 256 otherwise. P must be non-null, and J is left
      /// untouched.
      /// </summary>
      public static void NormalizeDsaParameters(ref DSAParameters parameters)
      {
         int num = (parameters.P.Length * 8 + 8) / 64 * 64;
         parameters.Y = KeyCodec.ResizeBytes(num / 8, parameters.Y);
         parameters.G = KeyCodec.ResizeBytes(num / 8, parameters.G);
         parameters.P = KeyCodec.ResizeBytes(num / 8, parameters.P);
         int num2;
         bool flag = num < 2048;
         if (flag)
         {
            num2 = 160;
         }
         else
         {
            flag = (num < 3072);
            if (flag)
            {
               num2 = 224;
            }
            else
            {
               num2 = 256;
            }
         }
         parameters.Q = KeyCodec.ResizeBytes(num2 / 8, parameters.Q);
         parameters.X = KeyCodec.ResizeBytes(num2 / 8, parameters.X);
      }

      /// <summary>
      /// Rounds the modulus byte length to the nearest multiple of 8, with a remainder of 4 or more
      /// rounding up. Modulus and D are sized to that length, and P, Q, DP, DQ and InverseQ to half
      /// of it. A 129-byte modulus gives 129 % 8 = 1, so 128 bytes (1024 bits) with 64-byte halves;
      /// a 127-byte modulus rounds up to 128. Exponent is not resized, and a null Modulus leaves
      /// everything untouched.
      /// </summary>
      public static void NormalizeRsaParameters(ref RSAParameters parameters)
      {
         bool flag = parameters.Modulus == null;
         if (flag)
         {
            return;
         }
         int num = (parameters.Modulus.Length - parameters.Modulus.Length % 8 + (((parameters.Modulus.Length % 8 < 4) ? 0 : 8))) * 8;
         parameters.Modulus = KeyCodec.ResizeBytes(num / 8, parameters.Modulus);
         parameters.D = KeyCodec.ResizeBytes(num / 8, parameters.D);
         parameters.P = KeyCodec.ResizeBytes(num / 16, parameters.P);
         parameters.Q = KeyCodec.ResizeBytes(num / 16, parameters.Q);
         parameters.DQ = KeyCodec.ResizeBytes(num / 16, parameters.DQ);
         parameters.InverseQ = KeyCodec.ResizeBytes(num / 16, parameters.InverseQ);
         parameters.DP = KeyCodec.ResizeBytes(num / 16, parameters.DP);
      }

      /// <summary>
      /// Returns data fitted to length bytes, aligned to the right: a longer target is zero-padded
      /// in front, and a shorter one drops leading bytes. For length 4 and {1,2} the difference is
      /// 2, giving {0,0,1,2}. For length 2 and {0,1,2} it is -1, so copying starts at index 1 and
      /// gives {1,2}. The dropped bytes are not checked. The input array is never written; null
      /// stays null.
      /// </summary>
      public static byte[] ResizeBytes(int length, byte[] data)
      {
         bool flag = data == null;
         byte[] result;
         if (flag)
         {
            result = null;
         }
         else
         {
            int num = length - data.Length;
            bool flag2 = num != 0;
            if (flag2)
            {
               byte[] array = new byte[data.Length + num];
               bool flag3 = num > 0;
               if (flag3)
               {
                  Buffer.BlockCopy(data, 0, array, num, data.Length);
               }
               else
               {
                  Buffer.BlockCopy(data, -num, array, 0, array.Length);
               }
               result = array;
            }
            else
            {
               result = data;
            }
         }
         return result;
      }

      /// <summary>
      /// Renders the certificate's key as XML. Key algorithm code 1 goes through GetRsaParameters
      /// and RsaToXml, and code 2 through GetDsaParameters and DsaToXml. A null certificate, any
      /// other code, or a certificate whose key parts were both filtered out gives an empty string
      /// rather than an exception.
      /// </summary>
      public static string ToXmlString(Certificate certificate, bool includePrivate)
      {
         bool flag = certificate == null;
         string result;
         if (flag)
         {
            result = "";
         }
         else
         {
            bool flag2 = certificate.GetKeyAlgorithmCode() == 1;
            if (flag2)
            {
               object obj = KeyCodec.GetRsaParameters(certificate);
               bool flag3 = obj == null;
               if (flag3)
               {
                  result = "";
               }
               else
               {
                  RSAParameters rSAParameters = (RSAParameters)obj;
                  result = KeyCodec.RsaToXml(rSAParameters, includePrivate);
               }
            }
            else
            {
               bool flag4 = certificate.GetKeyAlgorithmCode() == 2;
               if (flag4)
               {
                  object obj2 = KeyCodec.GetDsaParameters(certificate);
                  bool flag5 = obj2 == null;
                  if (flag5)
                  {
                     result = "";
                  }
                  else
                  {
                     DSAParameters dSAParameters = (DSAParameters)obj2;
                     result = KeyCodec.DsaToXml(dSAParameters, includePrivate);
                  }
               }
               else
               {
                  result = "";
               }
            }
         }
         return result;
      }

      /// <summary>
      /// Normalizes a copy of the parameters. The struct is passed by value and ResizeBytes never
      /// writes into its input arrays, so the caller's values stay as they were. Elements are
      /// written as Modulus and Exponent, then, with includePrivate, P, Q, DP, DQ, InverseQ and D.
      /// AppendElement skips null or empty fields, so a public-only struct yields just the first
      /// two.
      /// </summary>
      public static string RsaToXml(RSAParameters parameters, bool includePrivate)
      {
         StringBuilder builder = new StringBuilder();
         KeyCodec.NormalizeRsaParameters(ref parameters);
         builder.Append("<RSAKeyValue>");
         KeyCodec.AppendElement(builder, "Modulus", parameters.Modulus);
         KeyCodec.AppendElement(builder, "Exponent", parameters.Exponent);
         if (includePrivate)
         {
            KeyCodec.AppendElement(builder, "P", parameters.P);
            KeyCodec.AppendElement(builder, "Q", parameters.Q);
            KeyCodec.AppendElement(builder, "DP", parameters.DP);
            KeyCodec.AppendElement(builder, "DQ", parameters.DQ);
            KeyCodec.AppendElement(builder, "InverseQ", parameters.InverseQ);
            KeyCodec.AppendElement(builder, "D", parameters.D);
         }
         builder.Append("</RSAKeyValue>");
         return builder.ToString();
      }

      /// <summary>
      /// Same scheme for DSA. P, Q, G, Y and J are always attempted and X only with includePrivate.
      /// Empty fields, such as J when nothing set it, are left out of the XML.
      /// </summary>
      public static string DsaToXml(DSAParameters parameters, bool includePrivate)
      {
         KeyCodec.NormalizeDsaParameters(ref parameters);
         StringBuilder builder = new StringBuilder();
         builder.Append("<DSAKeyValue>");
         KeyCodec.AppendElement(builder, "P", parameters.P);
         KeyCodec.AppendElement(builder, "Q", parameters.Q);
         KeyCodec.AppendElement(builder, "G", parameters.G);
         KeyCodec.AppendElement(builder, "Y", parameters.Y);
         KeyCodec.AppendElement(builder, "J", parameters.J);
         if (includePrivate)
         {
            KeyCodec.AppendElement(builder, "X", parameters.X);
         }
         builder.Append("</DSAKeyValue>");
         return builder.ToString();
      }

      /// <summary>
      /// Writes &lt;name&gt;text&lt;/name&gt;, where the text is PemCodec.BytesToAsciiText applied
      /// to PemCodec.Decompress(value, false). A null or zero-length value writes nothing at all,
      /// not even an empty element.
      /// </summary>
      static void AppendElement(StringBuilder builder, string name, byte[] value)
      {
         bool flag = value != null && value.Length > 0;
         if (flag)
         {
            builder.Append("<" + name + ">");
            builder.Append(PemCodec.BytesToAsciiText(PemCodec.Decompress(value, false)));
            builder.Append("</" + name + ">");
         }
      }

      /// <summary>
      /// Null-tolerant bridge from BigNumber to bytes through its f method. Absent key components
      /// therefore stay null and are later skipped by AppendElement or passed through by
      /// ResizeBytes.
      /// </summary>
      static byte[] ToByteArray(BigNumber value)
      {
         bool flag = value == null;
         byte[] result;
         if (flag)
         {
            result = null;
         }
         else
         {
            result = value.f();
         }
         return result;
      }

      /// <summary>
      /// Reads a whole file into one array sized by RemoteFile.Size for the same path. A failure to
      /// open maps to code 303, a read failure to 305, and fewer bytes than the reported size to
      /// 305 with an EOF message. The stream is closed in finally, and an IOException from Close is
      /// swallowed so it cannot replace the read result or the earlier error.
      /// </summary>
      public static byte[] ReadFile(string path)
      {
         ChainedStream stream = null;
         try
         {
            stream = new FileBackedStream(path);
         }
         catch (IOException)
         {
            throw new SftpException(303, "Could not open file (" + path + ").");
         }
         RemoteFile file = new RemoteFile(path);
         // The size is taken once, before reading, and cast to int. A file that grows afterwards
         // is cut at this length.
         byte[] data = new byte[(int)file.Size()];
         int read = 0;
         int total = 0;
         try
         {
            try
            {
               // Each call asks only for the space still left, so partial reads accumulate at
               // offset total. The loop stops when ReadBlock returns 0 or the array is full.
               while ((read = stream.ReadBlock(data, total, data.Length - total)) > 0 && total < data.Length)
               {
                  total += read;
               }
            }
            catch (IOException)
            {
               throw new SftpException(305, "Could not read file contents (" + path + ").");
            }
         }
         finally
         {
            try
            {
               stream.Close();
            }
            catch (IOException)
            {
            }
         }

         // A stream that ends early leaves total short of the reported size; that is treated as an
         // error rather than returning a partly filled array.
         bool flag2 = total < data.Length;
         if (flag2)
         {
            throw new SftpException(305, "Could not read file contents: reached unexpected EOF (" + path + ").");
         }
         return data;
      }

      /// <summary>
      /// Hashes data with the algorithm named by algorithm, looked up through
      /// EdiintMessageStream.GetHashAlgorithm, and formats the digest with
      /// PemCodec.IntRangeToBytes(8, ...) and BytesToUtf8Text. Null or empty data gives an empty
      /// string.
      /// </summary>
      public static string ComputeFingerprint(string algorithm, byte[] data)
      {
         bool flag = data == null || data.Length == 0;
         string result;
         if (flag)
         {
            result = "";
         }
         else
         {
            byte[] hash = SftpConnectionBase.EmptyBytes;
            try
            {
               HashAlgorithm hashAlgorithm = EdiintMessageStream.GetHashAlgorithm(algorithm, 'ʌ', '˓') as HashAlgorithm;
               hash = hashAlgorithm.ComputeHash(data);
            }
            catch (Exception)
            {
            }
            result = PemCodec.BytesToUtf8Text(PemCodec.IntRangeToBytes(8, hash, 0, hash.Length));
         }
         return result;
      }

      /// <summary>
      /// Runs PemRegex over the bytes read as ASCII text. Without a match the input is returned
      /// unchanged, so input that is already binary passes straight through. With a match, group 9
      /// (the base64 body lines between BEGIN and END) is turned back into bytes and handed to
      /// DecodeKeyData; the headers in group 8 are not used here.
      /// </summary>
      protected internal static byte[] DecodePem(byte[] data)
      {
         MatchCursor match = (MatchCursor)PemRegex.D(PemCodec.BytesToAsciiText(data));
         byte[] result;
         bool flag = match.HasCurrent();
         if (!flag)
         {
            result = data;
         }
         else
         {
            result = KeyCodec.DecodeKeyData(PemCodec.EncodeAsciiOrLatin1(match.GroupValue(9)));
         }
         return result;
      }

      /// <summary>
      /// Returns data untouched when PemCodec.IsAsciiText accepts it; otherwise the result is
      /// PemCodec.CompressSlice(1, data).
      /// </summary>
      public static byte[] DecodeKeyData(byte[] data)
      {
         bool flag = PemCodec.IsAsciiText(data);
         if (!flag)
         {
            data = PemCodec.CompressSlice(1, data);
         }
         return data;
      }

      /// <summary>
      /// Shorthand that passes no hash name, an iteration count of 0 and no explicit IV. The
      /// key-derivation object then keeps its own hash setting, and the IV comes from salt or the
      /// derived buffer.
      /// </summary>
      public static byte[] DecryptKey(byte[] data, string password, string algorithm, byte[] salt, bool derivedIv)
      {
         return KeyCodec.DecryptKey(data, password, algorithm, salt, derivedIv, null, 0, null);
      }

      /// <summary>
      /// Decrypts a password-protected private key blob. Null or "none" as algorithm returns data
      /// unchanged. Three 3DES spellings, matched case-sensitively, select a 24-byte key, and
      /// AES-128-CBC in any case selects a 16-byte key; anything else throws code 271. The IV is
      /// the derived buffer when derivedIv is set, otherwise the whole salt, and a non-empty iv
      /// argument overrides both.
      /// </summary>
      public static byte[] DecryptKey(byte[] data, string password, string algorithm, byte[] salt, bool derivedIv, string hashName, int iterations, byte[] iv)
      {
         bool flag = algorithm == null || PemCodec.EqualsIgnoreCase(algorithm, "none");
         byte[] result;
         if (flag)
         {
            result = data;
         }
         else
         {
            SymmetricAlgorithm cipher = null;
            byte[] key = null;
            byte[] generatedIv = null;
            string cipherName = "";
            int keyLength = 0;
            bool flag2 = algorithm.Equals("DES-EDE3-CBC") || algorithm.Equals("3des-cbc") || algorithm.Equals("DES-EDE3-CFB");
            if (flag2)
            {
               cipherName = "3des";
               keyLength = 24;
            }
            else
            {
               flag2 = PemCodec.EqualsIgnoreCase(algorithm, "AES-128-CBC");
               if (flag2)
               {
                  cipherName = "aes";
                  keyLength = 16;
               }
               else
               {
                  throw new SftpException(271, "Cannot open certificate store: unknown algorithm identifer \"" + algorithm + "\".");
               }
            }
            key = new byte[keyLength];
            if (derivedIv)
            {
               generatedIv = new byte[8];
            }
            try
            {
               cipher = CryptoUtil.r(cipherName) as SymmetricAlgorithm;
            }
            catch (Exception ex)
            {
               throw new SftpException(271, SftpException.i(ex));
            }
            // CFB is used when TcpConnection.EvaluateState accepts the algorithm together with
            // "CFB", CBC otherwise. Padding is disabled, so data must be a whole number of cipher
            // blocks, and any padding bytes stay in the returned array for the caller to strip.
            CryptoUtil.H(cipher, TcpConnection.EvaluateState(algorithm, "CFB", 239, 216) ? CipherMode.CFB : CipherMode.CBC);
            CryptoUtil.a(cipher, PaddingMode.None);
            try
            {
               HmacHelper2 deriver = new HmacHelper2();
               bool flag4 = hashName != null;
               if (flag4)
               {
                  deriver.SetHashName(hashName);
               }
               deriver.SetPassword(password);
               // Only the first 8 salt bytes go into key derivation. For AES with a 16-byte salt,
               // derivation sees 8 bytes while the cipher, when derivedIv is false, uses all 16 as
               // the IV.
               bool flag5 = salt != null && salt.Length > 8;
               if (flag5)
               {
                  deriver.SetData(PemCodec.Slice(salt, 0, 8));
               }
               else
               {
                  deriver.SetData(salt);
               }
               deriver.HashSegments(iterations, key, null, derivedIv);
               byte[] cipherIv = derivedIv ? generatedIv : salt;
               // An explicit non-empty iv replaces whichever IV was chosen from salt or derivedIv.
               bool flag6 = iv != null && iv.Length > 0;
               if (flag6)
               {
                  cipherIv = iv;
               }
               ICryptoTransform decryptor = cipher.CreateDecryptor(key, cipherIv);
               data = decryptor.TransformFinalBlock(data, 0, data.Length);
            }
            catch (Exception ex)
            {
               // Every failure inside derivation or decryption, including a wrong IV length or a
               // partial final block, is reported as code 271 carrying the inner message.
               throw new SftpException(271, "Cannot open certificate store: could not decrypt data (" + SftpException.i(ex) + ").");
            }
            result = data;
         }
         return result;
      }

      /// <summary>
      /// Decrypts the private section of the key-file format described by PuttyKeyPattern. Null or
      /// "none" passes data through. After SetOfAttributeEntries.ReadEnvironmentVariable is applied
      /// to the name, only "aes256-cbc" is accepted and other names throw 271. The cipher is AES in
      /// CBC mode with no padding and an all-zero 16-byte IV, so data must be a multiple of 16
      /// bytes.
      /// </summary>
      public static byte[] DecryptPuttyKey(byte[] data, string password, string algorithm)
      {
         bool flag = algorithm == null || PemCodec.EqualsIgnoreCase(algorithm, "none");
         if (flag)
         {
            return data;
         }
         algorithm = SetOfAttributeEntries.ReadEnvironmentVariable(algorithm, 92, 40);
         SymmetricAlgorithm cipher = null;
         bool flag2 = algorithm.Equals("aes256-cbc");
         if (!flag2)
         {
            throw new SftpException(271, "Cannot open certificate store: unknown algorithm identifer \"" + algorithm + "\".");
         }
         try
         {
            cipher = CryptoUtil.r("aes") as SymmetricAlgorithm;
         }
         catch (Exception ex)
         {
            throw new SftpException(271, SftpException.i(ex));
         }
         CryptoUtil.H(cipher, CipherMode.CBC);
         CryptoUtil.a(cipher, PaddingMode.None);
         try
         {
            // The 32-byte key is built from two SHA-1 digests of the UTF-8 password. SHA1(00 00 00
            // 00 || password) fills bytes 0 to 19, and the first 12 bytes of SHA1(00 00 00 01 ||
            // password) fill bytes 20 to 31.
            byte[] passwordBytes = PemCodec.EncodeUtf8(password);
            byte[] key = new byte[32];
            Sha1Hasher hasher = new Sha1Hasher();
            byte[] counter = new byte[4];
            // TransformBlock also copies the four counter bytes into key at the given offset. The
            // BlockCopy after each final block overwrites them, so key ends up holding only digest
            // bytes.
            hasher.TransformBlock(counter, 0, 4, key, 0);
            hasher.TransformFinalBlock(passwordBytes, 0, passwordBytes.Length);
            Buffer.BlockCopy(hasher.Hash, 0, key, 0, 20);
            // Initialize resets the hasher so the second digest does not include the first round's
            // input.
            hasher.Initialize();
            counter = new byte[4];
            counter[3] = 1;
            hasher.TransformBlock(counter, 0, 4, key, 20);
            hasher.TransformFinalBlock(passwordBytes, 0, passwordBytes.Length);
            Buffer.BlockCopy(hasher.Hash, 0, key, 20, 12);
            ICryptoTransform decryptor = cipher.CreateDecryptor(key, new byte[16]);
            data = decryptor.TransformFinalBlock(data, 0, data.Length);
         }
         catch (Exception ex)
         {
            throw new SftpException(271, "Cannot open certificate store: could not decrypt data (" + SftpException.i(ex) + ").");
         }
         return data;
      }

      /// <summary>
      /// Builds a PKCS#1 RSAPrivateKey with version 0, all eight integers and no other primes, and
      /// wraps its encoding as the key of a PKCS#8 PrivateKeyInfo under the rsaEncryption OID.
      /// Every field goes through ToUnsignedInteger, so each must be non-null and non-empty or this
      /// throws. Integers with the top bit set get a leading zero so DER reads them as positive.
      /// </summary>
      static ArrayListWrapper CreateRsaPrivateKeyInfo(RSAParameters parameters)
      {
         RsaPrivateKey privateKey = new RsaPrivateKey();
         privateKey.Version.IntegerValue = 0;
         privateKey.Modulus.Content = KeyCodec.ToUnsignedInteger(parameters.Modulus);
         privateKey.PublicExponent.Content = KeyCodec.ToUnsignedInteger(parameters.Exponent);
         privateKey.PrivateExponent.Content = KeyCodec.ToUnsignedInteger(parameters.D);
         privateKey.Prime1.Content = KeyCodec.ToUnsignedInteger(parameters.P);
         privateKey.Prime2.Content = KeyCodec.ToUnsignedInteger(parameters.Q);
         privateKey.Exponent1.Content = KeyCodec.ToUnsignedInteger(parameters.DP);
         privateKey.Exponent2.Content = KeyCodec.ToUnsignedInteger(parameters.DQ);
         privateKey.Coefficient.Content = KeyCodec.ToUnsignedInteger(parameters.InverseQ);
         privateKey.OtherPrimes.AcceptsInput = false;
         ArrayListWrapper keyInfo = new ArrayListWrapper();
         keyInfo.R.IntegerValue = 0;
         keyInfo.j.V.ObjectIdentifier = "1.2.840.113549.1.1.1";
         keyInfo.K.Content = privateKey.GetValueBytes();
         keyInfo.L.AcceptsInput = true;
         return keyInfo;
      }

      /// <summary>
      /// Builds a PKCS#8 PrivateKeyInfo for DSA. It carries the DSA OID, the domain parameters G, P
      /// and Q in the TaggedValue fields Content2, Tag2 and Length, and the private value X encoded
      /// on its own as the key. Y is not stored. G, P, Q and X must all be non-empty.
      /// </summary>
      static ArrayListWrapper CreateDsaPrivateKeyInfo(DSAParameters parameters)
      {
         TaggedValue domain = new TaggedValue();
         domain.Content2.Content = KeyCodec.ToUnsignedInteger(parameters.G);
         domain.Tag2.Content = KeyCodec.ToUnsignedInteger(parameters.P);
         domain.Length.Content = KeyCodec.ToUnsignedInteger(parameters.Q);
         StringUtilities privateValue = new StringUtilities();
         privateValue.Content = KeyCodec.ToUnsignedInteger(parameters.X);
         ArrayListWrapper keyInfo = new ArrayListWrapper();
         keyInfo.R.IntegerValue = 0;
         keyInfo.j.V.ObjectIdentifier = "1.2.840.10040.4.1";
         keyInfo.j.g = domain;
         keyInfo.K.Content = privateValue.GetValueBytes();
         keyInfo.L.AcceptsInput = true;
         return keyInfo;
      }

      /// <summary>
      /// Generates a new key pair and a certificate for it, and packs both into a
      /// password-protected PKCS#12 blob. RSA is the default; DSA is used when the issuer's key
      /// algorithm name or keyConfig's tag is "X957_DSA". The private key goes into a shrouded key
      /// bag under the 3DES PBE OID. The certificate, followed by the issuer's chain when an issuer
      /// is given, goes into encrypted data under the 40-bit RC2 PBE OID. A SHA-1 HMAC over the
      /// authenticated safe completes the PFX.
      /// </summary>
      public static byte[] CreatePfx(string subject, int serialNumber, string password, int validDays, Certificate issuer, HostConfig keyConfig, ObjectList extensions, int keySize, string signatureAlgorithm)
      {
         string keyAlgorithm = "1.2.840.113549.1.1.1";
         string signatureOid = KeyCodec.GetSignatureOid(signatureAlgorithm);
         bool flag = (issuer != null && issuer.GetKeyAlgorithmName() == "X957_DSA");
         if (flag)
         {
            keyAlgorithm = "1.2.840.10040.4.1";
            signatureOid = "1.2.840.10040.4.3";
         }
         else
         {
            bool flag2 = (keyConfig != null && keyConfig.GetTag() == "X957_DSA");
            if (flag2)
            {
               keyAlgorithm = "1.2.840.10040.4.1";
               signatureOid = "1.2.840.10040.4.3";
            }
         }
         object keyParameters = null;
         ArrayListWrapper privateKeyInfo = null;
         bool flag3 = keyAlgorithm.Equals("1.2.840.113549.1.1.1");
         // keySize is set on the generator before exporting with private parts, so the exported
         // parameters have the requested size. keyParameters keeps the boxed struct for
         // CreateCertificate.
         if (flag3)
         {
            PaddedRsa rsa = new PaddedRsa();
            rsa.KeySize = keySize;
            RSAParameters rsaParameters = rsa.ExportParameters(true);
            privateKeyInfo = KeyCodec.CreateRsaPrivateKeyInfo(rsaParameters);
            keyParameters = rsaParameters;
         }
         else
         {
            flag3 = keyAlgorithm.Equals("1.2.840.10040.4.1");
            if (flag3)
            {
               ManagedDsa dsa = new ManagedDsa();
               dsa.KeySize = keySize;
               DSAParameters dsaParameters = dsa.h(true);
               privateKeyInfo = KeyCodec.CreateDsaPrivateKeyInfo(dsaParameters);
               keyParameters = dsaParameters;
            }
         }
         // One salt and iteration object (2000 rounds) serves both encrypted parts. The salt
         // stored here is the one the key bag is encrypted with.
         MF pbeParameters = new MF();
         byte[] salt = CryptoUtil.F(8);
         CryptoUtil.G(salt);
         pbeParameters.L.Content = salt;
         pbeParameters.t.IntegerValue = 2000;
         MC shroudedKeyBag = new MC();
         shroudedKeyBag.M.V.ObjectIdentifier = "1.2.840.113549.1.12.1.3";
         shroudedKeyBag.M.g = pbeParameters;
         ((Guard)shroudedKeyBag).O.Content = KeyCodec.Pkcs12Encrypt(privateKeyInfo.GetValueBytes(), "1.2.840.113549.1.12.1.3", pbeParameters.L.Content, pbeParameters.t.IntegerValue, password);
         HashSizeHelper localKeyId = new HashSizeHelper();
         ((AsnObjectIdentifierElement)localKeyId.I).ObjectIdentifier = "1.2.840.113549.1.9.21";
         AsnOctetStringElement keyIdValue = new AsnOctetStringElement();
         keyIdValue.Content = PemCodec.Int32ToBytes(16777216);
         localKeyId.E.AddChild(keyIdValue);
         HashSizeHelper friendlyNameAttribute = new HashSizeHelper();
         ((AsnObjectIdentifierElement)friendlyNameAttribute.I).ObjectIdentifier = "1.2.840.113549.1.9.20";
         // The friendlyName attribute is 18 random decimal digits stored as a BMPString (tag 30,
         // UTF-16BE text). Random.Next(0, 9) excludes its upper bound, so each digit lies between
         // 0 and 8.
         string friendlyName = "";
         Random random = new Random();
         for (int num = 0; num < 18; num++)
         {
            friendlyName = friendlyName + random.Next(0, 9);
         }
         AsnElement friendlyNameValue = new AsnElement();
         friendlyNameValue.SetTag(30);
         friendlyNameValue.Content = PemCodec.EncodeText(friendlyName, "UTF-16BE");
         friendlyNameAttribute.E.AddChild(friendlyNameValue);
         // Key bag of type pkcs8ShroudedKeyBag, holding the encrypted key and both attributes. Its
         // bytes are captured in keyData right away, so later changes to pbeParameters do not
         // reach it.
         EncodingDecoder keyBag = new EncodingDecoder();
         keyBag.O.ObjectIdentifier = "1.2.840.113549.1.12.10.1.2";
         keyBag.H.j = shroudedKeyBag;
         keyBag.ahq.D(localKeyId);
         keyBag.ahq.D(friendlyNameAttribute);
         SafeContentsSerializer keyContents = new SafeContentsSerializer();
         keyContents.D(keyBag);
         ContentStream keyData = new ContentStream();
         keyData.Content = keyContents.GetValueBytes();
         ContentTypeSelector keyContentInfo = new ContentTypeSelector();
         keyContentInfo.Attributes.ObjectIdentifier = "1.2.840.113549.1.7.1";
         keyContentInfo.ContentType.j = keyData;
         // The certificate is built for the freshly generated key. Without an issuer it is
         // self-signed with that same key.
         CertificateList certificate = KeyCodec.CreateCertificate(keyParameters, subject, serialNumber, validDays, issuer, extensions, signatureAlgorithm);
         WebRequestHelpers certificateValue = new WebRequestHelpers();
         certificateValue.Content = certificate.GetValueBytes();
         SafeContentsSerializer certificateContents = new SafeContentsSerializer();
         KeyCodec.AddCertificateBag(certificateContents, localKeyId, certificateValue);
         bool flag4 = issuer != null;
         if (flag4)
         {
            // Each certificate in the issuer's chain is added after the leaf, as raw GetProductTag
            // bytes in its own certificate bag.
            Certificate[] chain = issuer.GetChain();
            for (int i = 0; i < chain.Length; i++)
            {
               WebRequestHelpers chainValue = new WebRequestHelpers();
               chainValue.Content = chain[i].GetProductTag();
               KeyCodec.AddCertificateBag(certificateContents, null, chainValue);
            }
         }
         // CryptoUtil.G is applied to salt again and the result is stored in the shared
         // pbeParameters. The key contents were already serialized, so this affects only the
         // parameters recorded and used for the certificate contents below.
         CryptoUtil.G(salt);
         pbeParameters.L.Content = salt;
         AlgorithmIdentifier2 encryptedData = new AlgorithmIdentifier2();
         encryptedData.Algorithm.IntegerValue = 0;
         encryptedData.Parameters.X.ObjectIdentifier = "1.2.840.113549.1.7.1";
         // Encrypted-data content whose inner type is data and whose algorithm is the 40-bit RC2
         // PBE OID. Pkcs12Encrypt derives a 5-byte key from the password for it.
         encryptedData.Parameters.e.V.ObjectIdentifier = "1.2.840.113549.1.12.1.6";
         encryptedData.Parameters.e.g = pbeParameters;
         encryptedData.Parameters.Q.Content = KeyCodec.Pkcs12Encrypt(certificateContents.GetValueBytes(), "1.2.840.113549.1.12.1.6", pbeParameters.L.Content, pbeParameters.t.IntegerValue, password);
         ContentTypeSelector certificateContentInfo = new ContentTypeSelector();
         certificateContentInfo.Attributes.ObjectIdentifier = "1.2.840.113549.1.7.6";
         certificateContentInfo.ContentType.j = encryptedData;
         ContentInfosSerializer authenticatedSafe = new ContentInfosSerializer();
         authenticatedSafe.D(keyContentInfo);
         authenticatedSafe.D(certificateContentInfo);
         // The integrity MAC uses SHA-1 (1.3.14.3.2.26) with a fresh 20-byte salt. It covers
         // exactly the authenticated-safe bytes that are placed in the PFX below.
         TrailerWriter macData = new TrailerWriter();
         macData.HeaderWriter.C.V.ObjectIdentifier = "1.3.14.3.2.26";
         macData.HeaderWriter.C.g.SetAcceptsInput(false);
         byte[] macSalt = new byte[20];
         CryptoUtil.G(macSalt);
         macData.BodyWriter.Content = macSalt;
         macData.HeaderWriter.L.Content = KeyCodec.ComputeMac(authenticatedSafe.GetValueBytes(), macSalt, password);
         macData.FooterWriter.SetAcceptsInput(false);
         ContentWriter pfx = new ContentWriter();
         // PFX version 3: the authenticated safe as an octet string of data type, followed by the
         // MAC data.
         pfx.HeaderWriter.IntegerValue = 3;
         pfx.BodyWriter.Attributes.ObjectIdentifier = "1.2.840.113549.1.7.1";
         pfx.BodyWriter.ContentType.j = new AsnOctetStringElement(authenticatedSafe.GetValueBytes());
         pfx.FooterWriter = macData;
         return pfx.GetValueBytes();
      }

      /// <summary>
      /// Builds and signs an X.509 certificate for the given key parameters. A boxed DSAParameters
      /// selects DSA with the DSA-with-SHA1 OID; anything else is cast to RSAParameters and uses
      /// the OID from GetSignatureOid. The issuer name is the issuer's subject when an issuer is
      /// given, otherwise the subject itself. The signing key is likewise the issuer's, or the
      /// certificate's own key.
      /// </summary>
      public static CertificateList CreateCertificate(object keyParameters, string subject, int serialNumber, int validDays, Certificate issuer, ObjectList extensions, string signatureAlgorithm)
      {
         string keyAlgorithm = "1.2.840.113549.1.1.1";
         string signatureOid = KeyCodec.GetSignatureOid(signatureAlgorithm);
         bool flag = keyParameters is DSAParameters;
         if (flag)
         {
            keyAlgorithm = "1.2.840.10040.4.1";
            signatureOid = "1.2.840.10040.4.3";
         }
         PreAuthenticationHelper version = new PreAuthenticationHelper();
         // The stored value 2 encodes X.509 version 3, because the field holds the version minus
         // one.
         version.IntegerValue = 2;
         CertificateList certificate = new CertificateList();
         certificate.Certificates.F.j = version;
         // The sign argument 1 makes BigNumber read the serial bytes as a positive number before f
         // turns it back into the stored bytes.
         certificate.Certificates.aht.Content = new BigNumber(1, PemCodec.Int32ToBytes(serialNumber)).f();
         bool flag2 = issuer == null;
         if (flag2)
         {
            certificate.Certificates.N.U = KeyCodec.ParseDistinguishedName(subject);
         }
         else
         {
            certificate.Certificates.N.U = KeyCodec.ParseDistinguishedName(issuer.GetSubjectName());
         }
         // notBefore and notAfter both come from HmacMd5Hash.ComputeTimestamp, and validDays is
         // added only to the second. FormatAsnTime picks UTCTime or GeneralizedTime for each date.
         certificate.Certificates.ahu.M.TimeText = KeyCodec.FormatAsnTime(HmacMd5Hash.ComputeTimestamp(407, 500));
         DateTime notAfter = HmacMd5Hash.ComputeTimestamp(114, 17);
         certificate.Certificates.ahu.w.TimeText = KeyCodec.FormatAsnTime(notAfter.AddDays((double)validDays));
         certificate.Certificates.ahv.U = KeyCodec.ParseDistinguishedName(subject);
         byte[] encoded = null;
         bool flag3 = keyAlgorithm.Equals("1.2.840.113549.1.1.1");
         if (flag3)
         {
            RSAParameters rSAParameters = (RSAParameters)keyParameters;
            AlgorithmPair publicKey = new AlgorithmPair();
            publicKey.Parameters.Content = KeyCodec.ToUnsignedInteger(rSAParameters.Exponent);
            publicKey.Algorithm.Content = KeyCodec.ToUnsignedInteger(rSAParameters.Modulus);
            encoded = publicKey.GetValueBytes();
            // The subject public key is a BIT STRING, so a zero byte (zero unused bits) goes in
            // front of the encoded key. The DSA public value and the final signature get the same
            // prefix.
            byte[] array = new byte[encoded.Length + 1];
            Buffer.BlockCopy(encoded, 0, array, 1, encoded.Length);
            certificate.Certificates.ahw.a.V.ObjectIdentifier = "1.2.840.113549.1.1.1";
            certificate.Certificates.ahw.w.Content = array;
            certificate.Certificates.ahw.g = publicKey;
            certificate.Certificates.R.V.ObjectIdentifier = signatureOid;
         }
         else
         {
            flag3 = keyAlgorithm.Equals("1.2.840.10040.4.1");
            if (flag3)
            {
               DSAParameters dSAParameters = (DSAParameters)keyParameters;
               TaggedValue domain = new TaggedValue();
               domain.Content2.Content = KeyCodec.ToUnsignedInteger(dSAParameters.G);
               domain.Tag2.Content = KeyCodec.ToUnsignedInteger(dSAParameters.P);
               domain.Length.Content = KeyCodec.ToUnsignedInteger(dSAParameters.Q);
               AsnRawElement publicValue = new AsnRawElement();
               publicValue.Content = KeyCodec.ToUnsignedInteger(dSAParameters.Y);
               encoded = publicValue.GetValueBytes();
               byte[] array2 = new byte[encoded.Length + 1];
               Buffer.BlockCopy(encoded, 0, array2, 1, encoded.Length);
               certificate.Certificates.ahw.a.V.ObjectIdentifier = "1.2.840.10040.4.1";
               certificate.Certificates.ahw.w.Content = array2;
               certificate.Certificates.ahw.g = publicValue;
               certificate.Certificates.ahw.a.g = domain;
               certificate.Certificates.R.V.ObjectIdentifier = signatureOid;
            }
         }
         // Extensions are written only when the list has entries. Each NamedBytes gives the OID
         // through GetName and the value through GetData. IsSecure2 marks the extension critical,
         // encoded as the DER TRUE byte 0xFF, while non-critical ones omit the field.
         bool flag4 = extensions != null && extensions.GetCount() > 0;
         if (flag4)
         {
            certificate.Certificates.j.AcceptsInput = true;
            ExtensionList extensionList = new ExtensionList();
            for (int i = 0; i < extensions.GetCount(); i++)
            {
               NamedBytes entry = (NamedBytes)extensions.GetElementAt(i);
               string oid = entry.GetName() as string;
               Extension extension = new Extension();
               extension.SubjectField.ObjectIdentifier = oid;
               extension.ValueField.Content = entry.GetData();
               bool flag5 = entry.IsSecure2();
               if (flag5)
               {
                  extension.CriticalField.AcceptsInput = true;
                  extension.CriticalField.Content = new byte[]
                  {
                     byte.MaxValue
                  };
               }
               else
               {
                  extension.CriticalField.AcceptsInput = false;
               }
               extensionList.D(extension);
            }
            certificate.Certificates.j.Content = extensionList.GetValueBytes();
         }
         // With an issuer, the to-be-signed bytes are signed with the issuer's RSA or DSA key,
         // chosen by GetKeyAlgorithmCode. The RSA hash is chosen from signatureOid by
         // CreateHashAlgorithm, which throws for OIDs it does not know.
         bool flag6 = issuer != null;
         if (flag6)
         {
            bool flag7 = issuer.GetKeyAlgorithmCode() == 1;
            if (flag7)
            {
               certificate.Crls.V.ObjectIdentifier = signatureOid;
               RSAParameters rSAParameters2 = (RSAParameters)KeyCodec.GetRsaParameters(issuer);
               PaddedRsa rsa = new PaddedRsa();
               rsa.ImportParameters(rSAParameters2);
               encoded = rsa.SignData(certificate.Certificates.GetValueBytes(), KeyCodec.CreateHashAlgorithm(signatureOid));
            }
            else
            {
               bool flag8 = issuer.GetKeyAlgorithmCode() == 2;
               if (flag8)
               {
                  certificate.Crls.V.ObjectIdentifier = signatureOid;
                  DSAParameters dSAParameters2 = (DSAParameters)KeyCodec.GetDsaParameters(issuer);
                  ManagedDsa dsa = new ManagedDsa();
                  dsa.X(dSAParameters2);
                  byte[] signature = dsa.D(certificate.Certificates.GetValueBytes());
                  KeyValueEncoder signatureValue = new KeyValueEncoder();
                  // The DSA signature is read as 40 bytes, with r in the first 20 and s in the
                  // last 20. Each half becomes a positive INTEGER, and the pair is encoded
                  // together.
                  signatureValue.Identifier.Content = KeyCodec.ToUnsignedInteger(PemCodec.Slice(signature, 0, 20));
                  signatureValue.Value.Content = KeyCodec.ToUnsignedInteger(PemCodec.Slice(signature, 20, 20));
                  encoded = signatureValue.GetValueBytes();
               }
            }
         }
         else
         {
            bool flag9 = keyAlgorithm.Equals("1.2.840.113549.1.1.1");
            if (flag9)
            {
               certificate.Crls.V.ObjectIdentifier = signatureOid;
               PaddedRsa rsa = new PaddedRsa();
               rsa.ImportParameters((RSAParameters)keyParameters);
               encoded = rsa.SignData(certificate.Certificates.GetValueBytes(), KeyCodec.CreateHashAlgorithm(signatureOid));
            }
            else
            {
               flag9 = keyAlgorithm.Equals("1.2.840.10040.4.1");
               if (flag9)
               {
                  certificate.Crls.V.ObjectIdentifier = signatureOid;
                  ManagedDsa dsa = new ManagedDsa();
                  dsa.X((DSAParameters)keyParameters);
                  byte[] signature = dsa.D(certificate.Certificates.GetValueBytes());
                  KeyValueEncoder signatureValue = new KeyValueEncoder();
                  signatureValue.Identifier.Content = KeyCodec.ToUnsignedInteger(PemCodec.Slice(signature, 0, 20));
                  signatureValue.Value.Content = KeyCodec.ToUnsignedInteger(PemCodec.Slice(signature, 20, 20));
                  encoded = signatureValue.GetValueBytes();
               }
            }
         }
         // The signature BIT STRING also starts with a zero unused-bits byte, as the public key
         // did.
         byte[] array3 = new byte[encoded.Length + 1];
         Buffer.BlockCopy(encoded, 0, array3, 1, encoded.Length);
         certificate.SignerInfos.Content = array3;
         return certificate;
      }

      /// <summary>
      /// Decodes the certificate bytes and checks the signature against the key of the issuer built
      /// from issuerData. DecodeOrThrow throws on malformed input instead of returning false.
      /// </summary>
      public static bool VerifyCertificate(byte[] data, byte[] issuerData)
      {
         ExtendedCertificateChoice choice = new ExtendedCertificateChoice();
         choice.DecodeOrThrow(data);
         return KeyCodec.VerifyCertificateSignature(choice.Certificate, new Certificate(issuerData));
      }

      /// <summary>
      /// Verifies the signature with the issuer's key. For RSA the hash follows the certificate's
      /// own signature-algorithm OID, and the stored signature bytes are passed as they are. For
      /// DSA the encoded pair is decoded and its two integers are joined into one buffer for the
      /// check. Issuers with any other key algorithm code give false.
      /// </summary>
      public static bool VerifyCertificateSignature(CertificateList certificate, Certificate issuer)
      {
         bool flag = issuer.GetKeyAlgorithmCode() == 1;
         bool result;
         if (flag)
         {
            RSAParameters rSAParameters = (RSAParameters)KeyCodec.GetRsaParameters(issuer);
            PaddedRsa rsa = new PaddedRsa();
            rsa.ImportParameters(rSAParameters);
            result = rsa.VerifySignature(certificate.Certificates.GetValueBytes(), KeyCodec.CreateHashAlgorithm(certificate.Crls.V.ObjectIdentifier), certificate.SignerInfos.Content);
         }
         else
         {
            flag = (issuer.GetKeyAlgorithmCode() == 2);
            if (flag)
            {
               DSAParameters dSAParameters = (DSAParameters)KeyCodec.GetDsaParameters(issuer);
               ManagedDsa dsa = new ManagedDsa();
               dsa.X(dSAParameters);
               KeyValueEncoder signatureValue = new KeyValueEncoder();
               signatureValue.Decode(certificate.SignerInfos.Content, 1);
               byte[] array = new byte[signatureValue.Identifier.Content.Length + signatureValue.Value.Content.Length];
               Buffer.BlockCopy(signatureValue.Identifier.Content, 0, array, 0, signatureValue.Identifier.Content.Length);
               Buffer.BlockCopy(signatureValue.Value.Content, 0, array, signatureValue.Identifier.Content.Length, signatureValue.Value.Content.Length);
               result = dsa.x(certificate.Certificates.GetValueBytes(), array);
            }
            else
            {
               result = false;
            }
         }
         return result;
      }

      /// <summary>
      /// Maps a signature OID to a new hash object: MD2, MD5, SHA-1 (either of two OIDs), SHA-256,
      /// SHA-384, SHA-512 or SHA-224. Unknown OIDs throw CryptographicException, which
      /// CreateCertificate and VerifyCertificateSignature do not catch. A new instance is made on
      /// each call, so no hash state is shared.
      /// </summary>
      static HashAlgorithm CreateHashAlgorithm(string oid)
      {
         bool flag = oid.Equals("1.2.840.113549.1.1.2");
         HashAlgorithm result;
         if (flag)
         {
            result = new Md2Algorithm();
         }
         else
         {
            flag = oid.Equals("1.2.840.113549.1.1.4");
            if (flag)
            {
               result = new Md5Hasher();
            }
            else
            {
               flag = oid.Equals("1.2.840.113549.1.1.5") || oid.Equals("1.3.14.3.2.29");
               if (flag)
               {
                  result = new Sha1Hasher();
               }
               else
               {
                  flag = oid.Equals("1.2.840.113549.1.1.11");
                  if (flag)
                  {
                     result = new Sha256Hasher();
                  }
                  else
                  {
                     flag = oid.Equals("1.2.840.113549.1.1.12");
                     if (flag)
                     {
                        result = new Sha384Algorithm();
                     }
                     else
                     {
                        flag = oid.Equals("1.2.840.113549.1.1.13");
                        if (flag)
                        {
                           result = new Sha512Hasher();
                        }
                        else
                        {
                           flag = oid.Equals("1.2.840.113549.1.1.14");
                           if (flag)
                           {
                              result = new Sha224Hasher();
                           }
                           else
                           {
                              throw new CryptographicException("Unsupported hash.");
                           }
                        }
                     }
                  }
               }
            }
         }
         return result;
      }

      /// <summary>
      /// Turns a signature algorithm name into its PKCS#1 OID. The result of
      /// AesTransform.GetUpperExtension is searched for tokens in a fixed order (MD2, MD5, SHA1,
      /// SHA256, SHA384, SHA512, SHA224), and the first hit wins; a name whose processed form
      /// contains "SHA-256" gives 1.2.840.113549.1.1.11. Null or empty selects SHA-1 with RSA. A
      /// name with no known token, such as a dotted OID, is returned unchanged.
      /// </summary>
      public static string GetSignatureOid(string algorithm)
      {
         string result;
         bool flag = algorithm == null || algorithm.Length <= 0;
         if (flag)
         {
            result = "1.2.840.113549.1.1.5";
         }
         else
         {
            string name = AesTransform.GetUpperExtension(algorithm, 740, 'ʢ') as string;
            flag = name.IndexOf("MD2") >= 0;
            if (flag)
            {
               result = "1.2.840.113549.1.1.2";
            }
            else
            {
               flag = name.IndexOf("MD5") >= 0;
               if (flag)
               {
                  result = "1.2.840.113549.1.1.4";
               }
               else
               {
                  flag = (name.IndexOf("SHA1") >= 0 || name.IndexOf("SHA-1") >= 0);
                  if (flag)
                  {
                     result = "1.2.840.113549.1.1.5";
                  }
                  else
                  {
                     flag = (name.IndexOf("SHA256") >= 0 || name.IndexOf("SHA-256") >= 0);
                     if (flag)
                     {
                        result = "1.2.840.113549.1.1.11";
                     }
                     else
                     {
                        flag = (name.IndexOf("SHA384") >= 0 || name.IndexOf("SHA-384") >= 0);
                        if (flag)
                        {
                           result = "1.2.840.113549.1.1.12";
                        }
                        else
                        {
                           flag = (name.IndexOf("SHA512") >= 0 || name.IndexOf("SHA-512") >= 0);
                           if (flag)
                           {
                              result = "1.2.840.113549.1.1.13";
                           }
                           else
                           {
                              flag = (name.IndexOf("SHA224") >= 0 || name.IndexOf("SHA-224") >= 0);
                              if (flag)
                              {
                                 result = "1.2.840.113549.1.1.14";
                              }
                              else
                              {
                                 result = algorithm;
                              }
                           }
                        }
                     }
                  }
               }
            }
         }
         return result;
      }

      /// <summary>
      /// Applies a PKCS#12 PBE scheme chosen by OID. The first chain sets the key size in bits: 128
      /// for .1, .4 and .5, 192 for .3, and 40 for .2, .6 and unknown OIDs; for example, .3 gives a
      /// 24-byte key. The key and an 8-byte IV come from password and salt with SHA-1. RC4 handles
      /// .1 and .2, TripleDesHelper handles .3 and .4, and RC2 handles .5 and .6 with the bit count
      /// passed on.
      /// </summary>
      static byte[] Pkcs12Encrypt(byte[] data, string algorithm, byte[] salt, int iterations, string password)
      {
         int num = 40;
         bool flag = algorithm.Equals("1.2.840.113549.1.12.1.1");
         byte[] result;
         if (flag)
         {
            num = 128;
         }
         else
         {
            flag = algorithm.Equals("1.2.840.113549.1.12.1.2");
            if (flag)
            {
               num = 40;
            }
            else
            {
               flag = algorithm.Equals("1.2.840.113549.1.12.1.3");
               if (flag)
               {
                  num = 192;
               }
               else
               {
                  flag = algorithm.Equals("1.2.840.113549.1.12.1.4");
                  if (flag)
                  {
                     num = 128;
                  }
                  else
                  {
                     flag = algorithm.Equals("1.2.840.113549.1.12.1.5");
                     if (flag)
                     {
                        num = 128;
                     }
                     else
                     {
                        flag = algorithm.Equals("1.2.840.113549.1.12.1.6");
                        if (flag)
                        {
                           num = 40;
                        }
                     }
                  }
               }
            }
         }
         PbkdfKeyDeriver deriver = new PbkdfKeyDeriver();
         deriver.SetSalt(salt);
         deriver.SetHashAlgorithmName("SHA1");
         deriver.SetPassword(password);
         try
         {
            byte[] key = deriver.DeriveFirstKey(iterations, num / 8);
            byte[] iv = deriver.DeriveSecondKey(iterations, 8);
            flag = (algorithm.Equals("1.2.840.113549.1.12.1.1") || algorithm.Equals("1.2.840.113549.1.12.1.2"));
            if (flag)
            {
               result = Rc4Stubs.Rc4Encrypt(data, key);
            }
            else
            {
               flag = (algorithm.Equals("1.2.840.113549.1.12.1.3") || algorithm.Equals("1.2.840.113549.1.12.1.4"));
               if (flag)
               {
                  result = TripleDesHelper.TripleDesDecrypt(data, key, iv);
               }
               else
               {
                  flag = (algorithm.Equals("1.2.840.113549.1.12.1.5") || algorithm.Equals("1.2.840.113549.1.12.1.6"));
                  if (flag)
                  {
                     result = TransportHelpers.Rc2Transform(data, key, iv, num);
                  }
                  else
                  {
                     // An OID outside the six listed still derives keys but yields an empty array.
                     result = SftpConnectionBase.EmptyBytes;
                  }
               }
            }
         }
         catch (Exception)
         {
            // Any exception from derivation or the cipher is reported as code 271 with an
            // incorrect-password message.
            throw new SftpException(271, "Cannot open certificate store: The specified password is not correct.");
         }
         return result;
      }

      /// <summary>
      /// Makes big-endian magnitude bytes valid as a positive DER INTEGER. When the first byte has
      /// its top bit set, a zero byte is prepended, so {0x80, 0x01} becomes {0x00, 0x80, 0x01},
      /// while {0x7F} is returned as is. value must be non-null and non-empty, because value[0] is
      /// read first.
      /// </summary>
      static byte[] ToUnsignedInteger(byte[] value)
      {
         bool flag = value[0] >= 128;
         byte[] result;
         if (flag)
         {
            byte[] array = new byte[value.Length + 1];
            Buffer.BlockCopy(value, 0, array, 1, value.Length);
            result = array;
         }
         else
         {
            result = value;
         }
         return result;
      }

      /// <summary>
      /// Wraps certificate bytes in a certificate bag of x509Certificate type inside a SafeBag and
      /// appends it to contents. localKeyId is attached only when given, which ties the leaf
      /// certificate to the key bag.
      /// </summary>
      static void AddCertificateBag(SafeContentsSerializer contents, HashSizeHelper localKeyId, WebRequestHelpers certificateValue)
      {
         HandleValidator certificateBag = new HandleValidator();
         certificateBag.U.ObjectIdentifier = "1.2.840.113549.1.9.22.1";
         certificateBag.H.j = certificateValue;
         EncodingDecoder safeBag = new EncodingDecoder();
         safeBag.O.ObjectIdentifier = "1.2.840.113549.1.12.10.1.3";
         safeBag.H.j = certificateBag;
         bool flag = localKeyId != null;
         if (flag)
         {
            safeBag.ahq.D(localKeyId);
         }
         contents.D(safeBag);
      }

      /// <summary>
      /// Derives a 20-byte HMAC key from password and salt with one SHA-1 iteration through the
      /// third derivation call, then returns the 20-byte HMAC-SHA1 of data. Failures are reported
      /// as code 222 with an incorrect-password message.
      /// </summary>
      static byte[] ComputeMac(byte[] data, byte[] salt, string password)
      {
         PbkdfKeyDeriver deriver = new PbkdfKeyDeriver();
         deriver.SetSalt(salt);
         deriver.SetHashAlgorithmName("SHA1");
         deriver.SetPassword(password);
         try
         {
            byte[] key = deriver.DeriveThirdKey(1, 20);
            HmacSha1 hmac = new HmacSha1(key);
            return hmac.ComputeHash(data);
         }
         catch (Exception)
         {
            throw new SftpException(222, "The specified password is not correct.");
         }
      }

      /// <summary>
      /// Tests whether the distinguished name name occurs in text. A plain substring match returns
      /// true at once. Otherwise name is rebuilt with its components in reverse order, joined by ",
      /// ", and searched for again, so "CN=a,O=b" matches text that holds "O=b, CN=a".
      /// </summary>
      public static bool MatchesName(string name, string text)
      {
         bool flag = text.IndexOf(name) >= 0;
         bool result;
         if (flag)
         {
            result = true;
         }
         else
         {
            // Kept characters are inserted at position inside the current component. An unquoted
            // comma inserts ", " at index 0 and resets position, so the next component lands in
            // front. Trace "CN=a,O=b": the buffer becomes "CN=a", the comma makes it ", CN=a", and
            // "O=b" goes to the front, giving "O=b, CN=a". Spaces at the start of a component are
            // skipped.
            TextBuffer normalized = new TextBuffer();
            int position = 0;
            bool quoted = false;
            for (int i = 0; i < name.Length; i++)
            {
               char c = name[i];
               bool flag3 = position == 0 && c == ' ';
               if (!flag3)
               {
                  bool flag4 = !quoted && c == ',';
                  if (flag4)
                  {
                     position = 0;
                     normalized.InsertOrNull(0, ", ");
                  }
                  else
                  {
                     bool flag5 = c == '"';
                     if (flag5)
                     {
                        // Quote characters are kept in the rebuilt text, and commas between them
                        // stay inside the component.
                        quoted = !quoted;
                     }
                     normalized.InsertChars(position++, new char[]
                     {
                        c
                     });
                  }
               }
            }
            result = text.IndexOf(normalized.ToText()) >= 0;
         }
         return result;
      }

      /// <summary>
      /// Returns a display label for a dotted OID by exact string comparison against a fixed list
      /// covering RSA and PKCS, X9.42, X9.57, directory-service, OIW and INFOSEC arcs. Any OID not
      /// listed, including one with stray spaces, comes back unchanged, so a non-null input never
      /// yields null.
      /// </summary>
      public static string GetOidFriendlyName(string oid)
      {
         string result;
         if (oid == "1.2.840.113549")
            result = "RSA";
         else if (oid == "1.2.840.113549.1")
            result = "PKCS";
         else if (oid == "1.2.840.113549.2")
            result = "RSA_HASH";
         else if (oid == "1.2.840.113549.3")
            result = "RSA_ENCRYPT";
         else if (oid == "1.2.840.113549.1.1")
            result = "PKCS_1";
         else if (oid == "1.2.840.113549.1.2")
            result = "PKCS_2";
         else if (oid == "1.2.840.113549.1.3")
            result = "PKCS_3";
         else if (oid == "1.2.840.113549.1.4")
            result = "PKCS_4";
         else if (oid == "1.2.840.113549.1.5")
            result = "PKCS_5";
         else if (oid == "1.2.840.113549.1.6")
            result = "PKCS_6";
         else if (oid == "1.2.840.113549.1.7")
            result = "PKCS_7";
         else if (oid == "1.2.840.113549.1.8")
            result = "PKCS_8";
         else if (oid == "1.2.840.113549.1.9")
            result = "PKCS_9";
         else if (oid == "1.2.840.113549.1.10")
            result = "PKCS_10";
         else if (oid == "1.2.840.113549.1.12")
            result = "PKCS_12";
         else if (oid == "1.2.840.113549.1.1.2")
            result = "RSA_MD2";
         else if (oid == "1.2.840.113549.1.1.3")
            result = "RSA_MD4";
         else if (oid == "1.2.840.113549.1.1.4")
            result = "RSA_MD5";
         else if (oid == "1.2.840.113549.1.1.1")
            result = "RSA_RSA";
         else if (oid == "1.2.840.113549.1.1.5")
            result = "RSA_SHA1RSA";
         else if (oid == "1.2.840.113549.1.1.6")
            result = "RSA_SETOAEP_RSA";
         else if (oid == "1.2.840.113549.1.1.11")
            result = "RSA_SHA256RSA";
         else if (oid == "1.2.840.113549.1.1.12")
            result = "RSA_SHA384RSA";
         else if (oid == "1.2.840.113549.1.1.13")
            result = "RSA_SHA512RSA";
         else if (oid == "1.2.840.113549.1.1.14")
            result = "RSA_SHA224RSA";
         else if (oid == "1.2.840.113549.1.3.1")
            result = "RSA_DH";
         else if (oid == "1.2.840.113549.1.7.1")
            result = "RSA_data";
         else if (oid == "1.2.840.113549.1.7.2")
            result = "RSA_signedData";
         else if (oid == "1.2.840.113549.1.7.3")
            result = "RSA_envelopedData";
         else if (oid == "1.2.840.113549.1.7.4")
            result = "RSA_signEnvData";
         else if (oid == "1.2.840.113549.1.7.5")
            result = "RSA_digestedData";
         else if (oid == "1.2.840.113549.1.7.6")
            result = "RSA_encryptedData";
         else if (oid == "1.2.840.113549.1.9.1")
            result = "RSA_emailAddr";
         else if (oid == "1.2.840.113549.1.9.2")
            result = "RSA_unstructName";
         else if (oid == "1.2.840.113549.1.9.3")
            result = "RSA_contentType";
         else if (oid == "1.2.840.113549.1.9.4")
            result = "RSA_messageDigest";
         else if (oid == "1.2.840.113549.1.9.5")
            result = "RSA_signingTime";
         else if (oid == "1.2.840.113549.1.9.6")
            result = "RSA_counterSign";
         else if (oid == "1.2.840.113549.1.9.7")
            result = "RSA_challengePwd";
         else if (oid == "1.2.840.113549.1.9.8")
            result = "RSA_unstructAddr";
         else if (oid == "1.2.840.113549.1.9.9")
            result = "RSA_extCertAttrs";
         else if (oid == "1.2.840.113549.1.9.15")
            result = "RSA_SMIMECapabilities";
         else if (oid == "1.2.840.113549.1.9.15.1")
            result = "RSA_preferSignedData";
         else if (oid == "1.2.840.113549.3.2")
            result = "RSA_RC2CBC";
         else if (oid == "1.2.840.113549.3.4")
            result = "RSA_RC4";
         else if (oid == "1.2.840.113549.3.7")
            result = "RSA_DES_EDE3_CBC";
         else if (oid == "1.2.840.113549.3.9")
            result = "RSA_RC5_CBCPad";
         else if (oid == "1.2.840.10046")
            result = "ANSI_x942";
         else if (oid == "1.2.840.10046.2.1")
            result = "ANSI_x942_DH";
         else if (oid == "1.2.840.10040")
            result = "X957";
         else if (oid == "1.2.840.10040.4.1")
            result = "X957_DSA";
         else if (oid == "1.2.840.10040.4.3")
            result = "DATA_STRUCTURE";
         else if (oid == "2.5")
            result = "DS";
         else if (oid == "2.5.8")
            result = "DSALG";
         else if (oid == "2.5.8.1")
            result = "DSALG_CRPT";
         else if (oid == "2.5.8.2")
            result = "DSALG_HASH";
         else if (oid == "2.5.8.3")
            result = "DSALG_SIGN";
         else if (oid == "2.5.8.1.1")
            result = "DSALG_RSA";
         else if (oid == "1.3.14")
            result = "OIW";
         else if (oid == "1.3.14.3.2")
            result = "OIWSEC";
         else if (oid == "1.3.14.3.2.2")
            result = "OIWSEC_md4RSA";
         else if (oid == "1.3.14.3.2.3")
            result = "OIWSEC_md5RSA";
         else if (oid == "1.3.14.3.2.4")
            result = "OIWSEC_md4RSA2";
         else if (oid == "1.3.14.3.2.6")
            result = "OIWSEC_desECB";
         else if (oid == "1.3.14.3.2.7")
            result = "OIWSEC_desCBC";
         else if (oid == "1.3.14.3.2.8")
            result = "OIWSEC_desOFB";
         else if (oid == "1.3.14.3.2.9")
            result = "OIWSEC_desCFB";
         else if (oid == "1.3.14.3.2.10")
            result = "OIWSEC_desMAC";
         else if (oid == "1.3.14.3.2.11")
            result = "OIWSEC_rsaSign";
         else if (oid == "1.3.14.3.2.12")
            result = "OIWSEC_dsa";
         else if (oid == "1.3.14.3.2.13")
            result = "OIWSEC_shaDSA";
         else if (oid == "1.3.14.3.2.14")
            result = "OIWSEC_mdc2RSA";
         else if (oid == "1.3.14.3.2.15")
            result = "OIWSEC_shaRSA";
         else if (oid == "1.3.14.3.2.16")
            result = "OIWSEC_dhCommMod";
         else if (oid == "1.3.14.3.2.17")
            result = "OIWSEC_desEDE";
         else if (oid == "1.3.14.3.2.18")
            result = "OIWSEC_sha";
         else if (oid == "1.3.14.3.2.19")
            result = "OIWSEC_mdc2";
         else if (oid == "1.3.14.3.2.20")
            result = "OIWSEC_dsaComm";
         else if (oid == "1.3.14.3.2.21")
            result = "OIWSEC_dsaCommSHA";
         else if (oid == "1.3.14.3.2.22")
            result = "OIWSEC_rsaXchg";
         else if (oid == "1.3.14.3.2.23")
            result = "OIWSEC_keyHashSeal";
         else if (oid == "1.3.14.3.2.24")
            result = "OIWSEC_md2RSASign";
         else if (oid == "1.3.14.3.2.25")
            result = "OIWSEC_md5RSASign";
         else if (oid == "1.3.14.3.2.26")
            result = "OIWSEC_sha1";
         else if (oid == "1.3.14.3.2.27")
            result = "OIWSEC_dsaSHA1";
         else if (oid == "1.3.14.3.2.28")
            result = "OIWSEC_dsaCommSHA1";
         else if (oid == "1.3.14.3.2.29")
            result = "OIWSEC_sha1RSASign";
         else if (oid == "1.3.14.7.2")
            result = "OIWDIR";
         else if (oid == "1.3.14.7.2.1")
            result = "OIWDIR_CRPT";
         else if (oid == "1.3.14.7.2.2")
            result = "OIWDIR_HASH";
         else if (oid == "1.3.14.7.2.3")
            result = "OIWDIR_SIGN";
         else if (oid == "1.3.14.7.2.2.1")
            result = "OIWDIR_md2";
         else if (oid == "1.3.14.7.2.3.1")
            result = "OIWDIR_md2RSA";
         else if (oid == "2.16.840.1.101.2.1")
            result = "INFOSEC";
         else if (oid == "2.16.840.1.101.2.1.1.1")
            result = "INFOSEC_sdnsSignature";
         else if (oid == "2.16.840.1.101.2.1.1.2")
            result = "INFOSEC_mosaicSignature";
         else if (oid == "2.16.840.1.101.2.1.1.3")
            result = "INFOSEC_sdnsConfidentiality";
         else if (oid == "2.16.840.1.101.2.1.1.4")
            result = "INFOSEC_mosaicConfidentiality";
         else if (oid == "2.16.840.1.101.2.1.1.5")
            result = "INFOSEC_sdnsIntegrity";
         else if (oid == "2.16.840.1.101.2.1.1.6")
            result = "INFOSEC_mosaicIntegrity";
         else if (oid == "2.16.840.1.101.2.1.1.7")
            result = "INFOSEC_sdnsTokenProtection";
         else if (oid == "2.16.840.1.101.2.1.1.8")
            result = "INFOSEC_mosaicTokenProtection";
         else if (oid == "2.16.840.1.101.2.1.1.9")
            result = "INFOSEC_sdnsKeyManagement";
         else if (oid == "2.16.840.1.101.2.1.1.10")
            result = "INFOSEC_mosaicKeyManagement";
         else if (oid == "2.16.840.1.101.2.1.1.11")
            result = "INFOSEC_sdnsKMandSig";
         else if (oid == "2.16.840.1.101.2.1.1.12")
            result = "INFOSEC_mosaicKMandSig";
         else if (oid == "2.16.840.1.101.2.1.1.13")
            result = "INFOSEC_SuiteASignature";
         else if (oid == "2.16.840.1.101.2.1.1.14")
            result = "INFOSEC_SuiteAConfidentiality";
         else if (oid == "2.16.840.1.101.2.1.1.15")
            result = "INFOSEC_SuiteAIntegrity";
         else if (oid == "2.16.840.1.101.2.1.1.16")
            result = "INFOSEC_SuiteATokenProtection";
         else if (oid == "2.16.840.1.101.2.1.1.17")
            result = "INFOSEC_SuiteAKeyManagement";
         else if (oid == "2.16.840.1.101.2.1.1.18")
            result = "INFOSEC_SuiteAKMandSig";
         else if (oid == "2.16.840.1.101.2.1.1.19")
            result = "INFOSEC_mosaicUpdatedSig";
         else if (oid == "2.16.840.1.101.2.1.1.20")
            result = "INFOSEC_mosaicKMandUpdSig";
         else if (oid == "2.16.840.1.101.2.1.1.21")
            result = "INFOSEC_mosaicUpdatedInteg";
         else
            result = oid;
         return result;
      }

      /// <summary>
      /// Parses a comma-separated list such as "dns:host1,email:user@host1" into SubjectAltName
      /// entries. The part before the first colon, after
      /// SetOfAttributeEntries.ReadEnvironmentVariable, picks the type through
      /// NameComponent.CheckPrefix: email 1, dns 2, uri 6, ip 7, rid 8. dirname, othername and any
      /// other kind throw. The value is everything after the first colon, further colons included.
      /// </summary>
      public static SubjectAltNameList ParseSubjectAltNames(string names)
      {
         SubjectAltNameList list = new SubjectAltNameList();
         string[] entries = PemCodec.SplitLines(names, ",");
         for (int num = 0; num < entries.Length; num++)
         {
            string entry = entries[num];
            int colon = entry.IndexOf(':');
            // colon < entry.Length always holds once IndexOf finds a colon. The real test is colon
            // > 0, which rejects entries with no colon or an empty kind such as ":x".
            if (!(colon > 0 && colon < entry.Length))
            {
               throw new SftpException("Bad format in SubjectAltNames");
            }
            string kind = SetOfAttributeEntries.ReadEnvironmentVariable(PemCodec.Substring(entry, 0, colon), 579, 567) as string;
            string value = PemCodec.SubstringFrom(entry, colon + 1);
            int nameType = 0;
            SubjectAltName name = new SubjectAltName();
            name.SubjectName = value;
            bool flag = NameComponent.CheckPrefix(kind, "email", '\u007F', '0');
            if (flag)
            {
               nameType = 1;
            }
            else
            {
               flag = NameComponent.CheckPrefix(kind, "uri", 'Ϟ', 'Α');
               if (flag)
               {
                  nameType = 6;
               }
               else
               {
                  flag = NameComponent.CheckPrefix(kind, "dns", 'Ϊ', 'ϥ');
                  if (flag)
                  {
                     nameType = 2;
                  }
                  else
                  {
                     flag = NameComponent.CheckPrefix(kind, "rid", 'Ȧ', 'ɩ');
                     if (flag)
                     {
                        nameType = 8;
                     }
                     else
                     {
                        flag = NameComponent.CheckPrefix(kind, "ip", '\u0007', 'H');
                        if (flag)
                        {
                           nameType = 7;
                        }
                        else
                        {
                           flag = NameComponent.CheckPrefix(kind, "dirname", 'ε', 'Ϻ');
                           if (flag)
                           {
                              throw new SftpException(kind + " not supported.");
                           }
                           flag = NameComponent.CheckPrefix(kind, "othername", 'm', '"');
                           if (flag)
                           {
                              throw new SftpException(kind + " not supported.");
                           }
                           throw new SftpException(kind + " not supported.");
                        }
                     }
                  }
               }
            }
            // ORing in 128 sets the context-specific class bit, giving the GeneralName tag for the
            // chosen type; dns, for example, gives 2 | 128 = 130.
            name.SetTag(nameType | 128);
            list.AddChild(name);
         }
         return list;
      }

      /// <summary>
      /// Reverse of ParseSubjectAltNames: decodes the list and writes "kind:value" pairs joined by
      /// commas. Entries whose SubjectName is null are skipped, with no separator. dirname (type 4)
      /// can be printed even though ParseSubjectAltNames refuses it. Any type outside 1, 2, 4, 6, 7
      /// and 8 throws.
      /// </summary>
      public static string FormatSubjectAltNames(byte[] data)
      {
         SubjectAltNameList list = new SubjectAltNameList();
         list.DecodeOrThrow(data);
         string text = "";
         for (int num = 0; num < list.ChildCount(); num++)
         {
            SubjectAltName name = (SubjectAltName)list.GetChild(num);
            bool flag = name.SubjectName != null;
            if (flag)
            {
               // A comma goes before every written entry except the first, so the output never
               // starts or ends with a separator.
               flag = text.Length > 0;
               if (flag)
               {
                  text = text + ",";
               }
               switch (name.NameType)
               {
                  case 1:
                     text = text + "email:";
                     break;
                  case 2:
                     text = text + "dns:";
                     break;
                  case 4:
                     text = text + "dirname:";
                     break;
                  case 6:
                     text = text + "uri:";
                     break;
                  case 7:
                     text = text + "ip:";
                     break;
                  case 8:
                     text = text + "rid:";
                     break;
                  default:
                     throw new SftpException("SubjectAltName type is not supported.");
               }
               text = text + name.SubjectName;
            }
         }
         return text;
      }
   }
}
