/*
 * Translates between algorithm names and dotted object identifiers using one fixed table built by
 * the static constructor. ToOid searches by name and ToAlgorithmName searches by identifier. Both
 * scan in table order and return the first exact match. Null, empty or unknown input comes back
 * unchanged, so callers may pass either form.
 */
namespace SFTPConnector10U
{
	using Microsoft.VisualBasic.CompilerServices;

	// Maps algorithm names to their object identifiers.

	internal sealed class AlgorithmOidMap
	{
		/// <summary>
		/// Filled once by the static constructor with 30 entries, so the lookups can index
		/// entries[0] without an emptiness check.
		/// </summary>
		private static AlgorithmOidMap[] entries;
		public string name;
		public string oid;

		public AlgorithmOidMap(string a, string b)
		{
			name = "";
			oid = "";
			name = a;
			oid = b;
		}

		/// <summary>
		/// The comparison is binary and therefore case-sensitive. "SHA1" yields 1.3.14.3.2.26,
		/// while "sha1" matches nothing and is returned as given.
		/// </summary>
		internal static string ToOid(string a)
		{
			int num;
			string result;
			// Any non-empty string sorts after "", so this test only screens out null and empty
			// input.
			if (a != null && Operators.CompareString(a, "", false) > 0)
			{
				num = 0;
				while (true)
				{
					if (Operators.CompareString(a, entries[num].name, false) == 0)
					{
						result = entries[num].oid;
						break;
					}

					checked
					{
						num++;
						if (num >= entries.Length)
						{
							result = a;
							break;
						}
					}
				}
			}
			else
			{
				result = a;
			}

			return result;
		}

		/// <summary>
		/// Several names share one identifier, so the earliest entry wins. 1.2.840.113549.3.2 maps
		/// back to RC2, not RC2CBC40, and 1.2.840.113549.3.7 maps to 3DES. A round trip from name
		/// to identifier and back can therefore change the name.
		/// </summary>
		internal static string ToAlgorithmName(string a)
		{
			int num;
			string result;
			if (a != null && Operators.CompareString(a, "", false) > 0)
			{
				num = 0;
				while (true)
				{
					if (Operators.CompareString(a, entries[num].oid, false) == 0)
					{
						result = entries[num].name;
						break;
					}

					checked
					{
						num++;
						if (num >= entries.Length)
						{
							result = a;
							break;
						}
					}
				}
			}
			else
			{
				result = a;
			}

			return result;
		}

		static AlgorithmOidMap()
		{
			// Order decides what ToAlgorithmName returns for a shared identifier. Each slot is set
			// by index, so adding an entry means raising the array length as well.
			AlgorithmOidMap[] array = new AlgorithmOidMap[30];
			array[0] = new AlgorithmOidMap("RC2", "1.2.840.113549.3.2");
			array[1] = new AlgorithmOidMap("RC2CBC40", "1.2.840.113549.3.2");
			array[2] = new AlgorithmOidMap("RC2CBC64", "1.2.840.113549.3.2");
			array[3] = new AlgorithmOidMap("RC2CBC128", "1.2.840.113549.3.2");
			array[4] = new AlgorithmOidMap("SHA1", "1.3.14.3.2.26");
			array[5] = new AlgorithmOidMap("MD2", "1.2.840.113549.2.2");
			array[6] = new AlgorithmOidMap("MD5", "1.2.840.113549.2.5");
			array[7] = new AlgorithmOidMap("MD2RSA", "1.2.840.113549.1.1.2");
			array[8] = new AlgorithmOidMap("MD4RSA", "1.2.840.113549.1.1.3");
			array[9] = new AlgorithmOidMap("MD5RSA", "1.2.840.113549.1.1.4");
			array[10] = new AlgorithmOidMap("SHA1RSA", "1.2.840.113549.1.1.5");
			array[11] = new AlgorithmOidMap("RC2CBC", "1.2.840.113549.3.2");
			array[12] = new AlgorithmOidMap("RC4", "1.2.840.113549.3.4");
			array[13] = new AlgorithmOidMap("DES", "1.3.14.3.2.7");
			array[14] = new AlgorithmOidMap("3DES", "1.2.840.113549.3.7");
			array[15] = new AlgorithmOidMap("DESCBC", "1.3.14.3.2.7");
			array[16] = new AlgorithmOidMap("3DESCBC", "1.2.840.113549.3.7");
			array[17] = new AlgorithmOidMap("DES_EDE3_CBC", "1.2.840.113549.3.7");
			array[18] = new AlgorithmOidMap("AES", "2.16.840.1.101.3.4.1.2");
			array[19] = new AlgorithmOidMap("AESCBC128", "2.16.840.1.101.3.4.1.2");
			array[20] = new AlgorithmOidMap("AESCBC192", "2.16.840.1.101.3.4.1.22");
			array[21] = new AlgorithmOidMap("AESCBC256", "2.16.840.1.101.3.4.1.42");
			array[22] = new AlgorithmOidMap("SHA256", "2.16.840.1.101.3.4.2.1");
			array[23] = new AlgorithmOidMap("SHA-256", "2.16.840.1.101.3.4.2.1");
			array[24] = new AlgorithmOidMap("SHA384", "2.16.840.1.101.3.4.2.2");
			array[25] = new AlgorithmOidMap("SHA-384", "2.16.840.1.101.3.4.2.2");
			array[26] = new AlgorithmOidMap("SHA512", "2.16.840.1.101.3.4.2.3");
			array[27] = new AlgorithmOidMap("SHA-512", "2.16.840.1.101.3.4.2.3");
			array[28] = new AlgorithmOidMap("SHA224", "2.16.840.1.101.3.4.2.4");
			array[29] = new AlgorithmOidMap("SHA-224", "2.16.840.1.101.3.4.2.4");
			entries = array;
		}
	}
}
