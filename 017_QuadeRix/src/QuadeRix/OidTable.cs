/*
 * Maps short algorithm names to dotted OID strings and back, using a fixed table of 30 name/OID
 * pairs that the static constructor builds once. Lookups are linear scans in table order. Where
 * several names share an OID, the reverse lookup returns the earliest one. Input that is null, has
 * a non-positive GetStringLength, or matches no entry is returned unchanged.
 */
namespace QuadeRix
{
	internal sealed class OidTable
	{
		public const string RsaEncryptionOid = "1.2.840.113549.1.1.1";

		public const string Md2RsaOid = "1.2.840.113549.1.1.2";

		public const string Md4RsaOid = "1.2.840.113549.1.1.3";

		public const string Md5RsaOid = "1.2.840.113549.1.1.4";

		public const string Sha1RsaOid = "1.2.840.113549.1.1.5";

		public const string RsaOaepOid = "1.2.840.113549.1.1.6";

		public const string Md2Oid = "1.2.840.113549.2.2";

		public const string Md4Oid = "1.2.840.113549.2.4";

		public const string Md5Oid = "1.2.840.113549.2.5";

		public const string Rc2CbcOid = "1.2.840.113549.3.2";

		public const string Rc4Oid = "1.2.840.113549.3.4";

		public const string TripleDesCbcOid = "1.2.840.113549.3.7";

		public const string EmailAddressOid = "1.2.840.113549.3.9";

		public const string Sha1Oid = "1.3.14.3.2.26";

		public const string DesCbcOid = "1.3.14.3.2.7";

		public const string AesOid = "2.16.840.1.101.3.4.1";

		public const string Aes128CbcOid = "2.16.840.1.101.3.4.1.2";

		public const string Aes192CbcOid = "2.16.840.1.101.3.4.1.22";

		public const string Aes256CbcOid = "2.16.840.1.101.3.4.1.42";

		public const string Sha256Oid = "2.16.840.1.101.3.4.2.1";

		public const string Sha384Oid = "2.16.840.1.101.3.4.2.2";

		public const string Sha512Oid = "2.16.840.1.101.3.4.2.3";

		public const string Sha224Oid = "2.16.840.1.101.3.4.2.4";

		/// <summary>
		/// Only the static constructor assigns this, and the runtime runs it before either lookup
		/// method first executes, so the lookups never see it null.
		/// </summary>
		private static OidTable[] entries;

		public string Name = "";

		public string Oid = "";

		public OidTable(string name, string oid)
		{
			Name = name;
			Oid = oid;
		}

		/// <summary>
		/// Returns the Oid of the first entry whose Name satisfies TextHelper2.Matches; for example
		/// "SHA-256" and "SHA256" both give Sha256Oid.
		/// </summary>
		internal static string NameToOid(string name)
		{
			if (name != null && EncodeStream.GetStringLength<string>(name, 959, 904) > 0)
			{
				for (int index = 0; index < entries.Length; index++)
				{
					if (TextHelper2.Matches<string, string>(name, entries[index].Name, 760, 719))
					{
						return entries[index].Oid;
					}
				}
			}
			// Unmatched input, including null, comes back as given, so an OID passed here returns
			// as the same OID unless it equals some entry's Name.
			return name;
		}

		/// <summary>
		/// Takes the first entry whose Oid matches, so Rc2CbcOid yields "RC2" rather than "RC2CBC",
		/// and Sha256Oid yields "SHA256" rather than "SHA-256".
		/// </summary>
		internal static string OidToName(string oid)
		{
			if (oid != null && EncodeStream.GetStringLength<string>(oid, 846, 889) > 0)
			{
				for (int index = 0; index < entries.Length; index++)
				{
					if (TextHelper2.Matches<string, string>(oid, entries[index].Oid, 651, 700))
					{
						return entries[index].Name;
					}
				}
			}
			return oid;
		}

		static OidTable()
		{
			// Index order is the lookup priority: moving an alias ahead of its primary name would
			// make OidToName return the alias instead.
			OidTable[] array = new OidTable[30];
			array[0] = new OidTable("RC2", Rc2CbcOid);
			array[1] = new OidTable("RC2CBC40", Rc2CbcOid);
			array[2] = new OidTable("RC2CBC64", Rc2CbcOid);
			array[3] = new OidTable("RC2CBC128", Rc2CbcOid);
			array[4] = new OidTable("SHA1", Sha1Oid);
			array[5] = new OidTable("MD2", Md2Oid);
			array[6] = new OidTable("MD5", Md5Oid);
			array[7] = new OidTable("MD2RSA", Md2RsaOid);
			array[8] = new OidTable("MD4RSA", Md4RsaOid);
			array[9] = new OidTable("MD5RSA", Md5RsaOid);
			array[10] = new OidTable("SHA1RSA", Sha1RsaOid);
			array[11] = new OidTable("RC2CBC", Rc2CbcOid);
			array[12] = new OidTable("RC4", Rc4Oid);
			array[13] = new OidTable("DES", DesCbcOid);
			array[14] = new OidTable("3DES", TripleDesCbcOid);
			array[15] = new OidTable("DESCBC", DesCbcOid);
			array[16] = new OidTable("3DESCBC", TripleDesCbcOid);
			array[17] = new OidTable("DES_EDE3_CBC", TripleDesCbcOid);
			array[18] = new OidTable("AES", Aes128CbcOid);
			array[19] = new OidTable("AESCBC128", Aes128CbcOid);
			array[20] = new OidTable("AESCBC192", Aes192CbcOid);
			array[21] = new OidTable("AESCBC256", Aes256CbcOid);
			array[22] = new OidTable("SHA256", Sha256Oid);
			array[23] = new OidTable("SHA-256", Sha256Oid);
			array[24] = new OidTable("SHA384", Sha384Oid);
			array[25] = new OidTable("SHA-384", Sha384Oid);
			array[26] = new OidTable("SHA512", Sha512Oid);
			array[27] = new OidTable("SHA-512", Sha512Oid);
			array[28] = new OidTable("SHA224", Sha224Oid);
			array[29] = new OidTable("SHA-224", Sha224Oid);
			// The table is published only after every slot has been filled.
			entries = array;
		}
	}
}
