/*
 * Static helpers for OpenPGP-style code. They turn algorithm ids into names and back, build hash,
 * symmetric and public-key objects through CryptoHelper behind one FIPS switch, and lay out DSA r
 * and s values for signing and verifying. They also resolve key file paths, split and normalise
 * text lines, and give display names for packets, subpackets and signature types. The class holds
 * shared static state: the version text, three preference buffers that fill with defaults on first
 * read, the FIPS flag and the size factor. The members at the end only forward to these helpers
 * under other names.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;


namespace QuadeRix
{
	internal sealed class PgpUtil
	{
		/// <summary>
		/// Separator that AppendDefaultSeparator adds between a directory and a file name when the
		/// directory text does not already end in a slash or backslash.
		/// </summary>
		private static char separatorChar = FileWrapper.SeparatorChar;

		/// <summary>
		/// Pattern checked by IsValidUserId. It accepts a non-empty run of characters other than
		/// parentheses and angle brackets. That run may be followed by whitespace and a
		/// parenthesised comment, then by whitespace and an angle-bracketed value holding exactly
		/// one '@' with text on both sides.
		/// </summary>
		private static ListingPatternParser userIdPattern = new ListingPatternParser("^([^\\(\\)<>]{1,})(\\s+\\([^\\(\\)]+\\))?(\\s+<[^<>@]+@[^<>@]+>)?$");

		/// <summary>
		/// The version text and the three preference buffers below are static. A Set from any
		/// caller therefore changes what every later Get returns across the whole process.
		/// </summary>
		private static TextBuffer2 versionText = new TextBuffer2();

		/// <summary>
		/// Filled with PgpConstants2.PreferredSymmetricAlgorithms on first read by GetKeyBytes, or
		/// replaced through SetKeyBytes.
		/// </summary>
		private static TextBuffer2 symmetricPreferences = new TextBuffer2();

		/// <summary>
		/// Filled with PgpConstants2.PreferredHashAlgorithms on first read by GetIvBytes, or
		/// replaced through SetIvBytes.
		/// </summary>
		private static TextBuffer2 hashPreferences = new TextBuffer2();

		/// <summary>
		/// Filled with PgpConstants2.PreferredCompressionAlgorithms on first read by GetDataBytes,
		/// or replaced through SetDataBytes.
		/// </summary>
		private static TextBuffer2 compressionPreferences = new TextBuffer2();

		/// <summary>
		/// When true, CreateHashAlgorithm, CreateSymmetricAlgorithm and the ElGamal branch of
		/// CreatePublicKeyAlgorithm reject every id outside their allowed sets.
		/// </summary>
		private static bool fipsMode = false;

		/// <summary>
		/// TrimBuffer keeps at most twice this value, so the default of 4 gives a limit of 8. The
		/// field is public and writable, directly or through SizeFactor.
		/// </summary>
		public static int SizeLimitFactor = 4;

		/// <summary>
		/// Public, mutable array. CrcValues returns this same instance, so a write made through
		/// either name is seen through both.
		/// </summary>
		public static int[] CrcTable = new int[]
		{
			0,
			8801531,
			9098509,
			825846,
			9692897,
			1419802,
			1651692,
			10452759,
			10584377,
			2608578,
			2839604,
			11344079,
			3303384,
			11807523,
			12104405,
			4128302,
			12930697,
			4391538,
			5217156,
			13227903,
			5679208,
			13690003,
			14450021,
			5910942,
			6606768,
			14844747,
			15604413,
			6837830,
			16197969,
			7431594,
			8256604,
			16494759,
			840169,
			9084178,
			8783076,
			18463,
			10434312,
			1670131,
			1434117,
			9678590,
			11358416,
			2825259,
			2590173,
			10602790,
			4109873,
			12122826,
			11821884,
			3289031,
			13213536,
			5231515,
			4409965,
			12912278,
			5929345,
			14431610,
			13675660,
			5693559,
			6823513,
			15618722,
			14863188,
			6588335,
			16513208,
			8238147,
			7417269,
			16212302,
			1680338,
			10481449,
			9664223,
			1391140,
			9061683,
			788936,
			36926,
			8838341,
			12067563,
			4091408,
			3340262,
			11844381,
			2868234,
			11372785,
			10555655,
			2579964,
			14478683,
			5939616,
			5650518,
			13661357,
			5180346,
			13190977,
			12967607,
			4428364,
			8219746,
			16457881,
			16234863,
			7468436,
			15633027,
			6866552,
			6578062,
			14816117,
			1405499,
			9649856,
			10463030,
			1698765,
			8819930,
			55329,
			803287,
			9047340,
			11858690,
			3325945,
			4072975,
			12086004,
			2561507,
			10574104,
			11387118,
			2853909,
			13647026,
			5664841,
			5958079,
			14460228,
			4446803,
			12949160,
			13176670,
			5194661,
			7454091,
			16249200,
			16476294,
			8201341,
			14834538,
			6559633,
			6852199,
			15647388,
			3360676,
			11864927,
			12161705,
			4185682,
			10527045,
			2551230,
			2782280,
			11286707,
			9619101,
			1346150,
			1577872,
			10379115,
			73852,
			8875143,
			9172337,
			899466,
			16124205,
			7357910,
			8182816,
			16421083,
			6680524,
			14918455,
			15678145,
			6911546,
			5736468,
			13747439,
			14507289,
			5968354,
			12873461,
			4334094,
			5159928,
			13170435,
			4167245,
			12180150,
			11879232,
			3346363,
			11301036,
			2767959,
			2532769,
			10545498,
			10360692,
			1596303,
			1360505,
			9604738,
			913813,
			9157998,
			8856728,
			92259,
			16439492,
			8164415,
			7343561,
			16138546,
			6897189,
			15692510,
			14936872,
			6662099,
			5986813,
			14488838,
			13733104,
			5750795,
			13156124,
			5174247,
			4352529,
			12855018,
			2810998,
			11315341,
			10498427,
			2522496,
			12124823,
			4148844,
			3397530,
			11901793,
			9135439,
			862644,
			110658,
			8912057,
			1606574,
			10407765,
			9590435,
			1317464,
			15706879,
			6940164,
			6651890,
			14889737,
			8145950,
			16384229,
			16161043,
			7394792,
			5123014,
			13133629,
			12910283,
			4370992,
			14535975,
			5997020,
			5707818,
			13718737,
			2504095,
			10516836,
			11329682,
			2796649,
			11916158,
			3383173,
			4130419,
			12143240,
			8893606,
			129117,
			876971,
			9121104,
			1331783,
			9576124,
			10389322,
			1625009,
			14908182,
			6633453,
			6925851,
			15721184,
			7380471,
			16175372,
			16402682,
			8127489,
			4389423,
			12891860,
			13119266,
			5137369,
			13704398,
			5722165,
			6015427,
			14517560
		};

		/// <summary>
		/// Returns the shared version text, storing the built-in default first if the buffer is
		/// still empty.
		/// </summary>
		public static string GetVersion()
		{
			// The length test means an empty text set through Log is replaced by the default on
			// the next call.
			bool flag = versionText.GetLength() > 0;
			if (!flag)
			{
				versionText.Set("BribeNex! OpenPGP v9.0");
			}
			return versionText.GetText() as string;
		}

		/// <summary>
		/// Replaces the text that GetVersion returns, because it writes the same static buffer.
		/// </summary>
		public static void Log(string text)
		{
			versionText.Set(text);
		}

		/// <summary>
		/// Returns the symmetric preference list. On the first call, or after it was set to zero
		/// length, the list is filled with the first 8 entries of
		/// PgpConstants2.PreferredSymmetricAlgorithms.
		/// </summary>
		public static byte[] GetKeyBytes()
		{
			bool flag = symmetricPreferences.GetLength() > 0;
			if (!flag)
			{
				symmetricPreferences.S(PgpConstants2.PreferredSymmetricAlgorithms, 8);
			}
			return symmetricPreferences.ToArray() as byte[];
		}

		public static int GetKeyBytesLength()
		{
			// Called for its side effect: it makes sure the defaults are in place, so the length
			// reported is never 0 just because nothing was set yet.
			PgpUtil.GetKeyBytes();
			return symmetricPreferences.GetLength();
		}

		/// <summary>
		/// Sets the buffer to the caller's list. A later read only falls back to the defaults if
		/// this leaves the length at 0.
		/// </summary>
		public static void SetKeyBytes(byte[] data, int length)
		{
			symmetricPreferences.S(data, length);
		}

		/// <summary>
		/// Same lazy-default scheme as GetKeyBytes, but over the hash preference buffer, using 7
		/// entries of PgpConstants2.PreferredHashAlgorithms.
		/// </summary>
		public static byte[] GetIvBytes()
		{
			bool flag = PgpUtil.hashPreferences.GetLength() > 0;
			if (!flag)
			{
				PgpUtil.hashPreferences.S(PgpConstants2.PreferredHashAlgorithms, 7);
			}
			return PgpUtil.hashPreferences.ToArray() as byte[];
		}

		/// <summary>
		/// Calls GetIvBytes first so the defaults are counted.
		/// </summary>
		public static int GetIvBytesLength()
		{
			PgpUtil.GetIvBytes();
			return PgpUtil.hashPreferences.GetLength();
		}

		public static void SetIvBytes(byte[] data, int length)
		{
			PgpUtil.hashPreferences.S(data, length);
		}

		/// <summary>
		/// Same lazy-default scheme over the compression preference buffer, using 4 entries of
		/// PgpConstants2.PreferredCompressionAlgorithms.
		/// </summary>
		public static byte[] GetDataBytes()
		{
			bool flag = PgpUtil.compressionPreferences.GetLength() > 0;
			if (!flag)
			{
				PgpUtil.compressionPreferences.S(PgpConstants2.PreferredCompressionAlgorithms, 4);
			}
			return (byte[])PgpUtil.compressionPreferences.ToArray();
		}

		/// <summary>
		/// Calls GetDataBytes first so the defaults are counted.
		/// </summary>
		public static int GetDataBytesLength()
		{
			PgpUtil.GetDataBytes();
			return PgpUtil.compressionPreferences.GetLength();
		}

		public static void SetDataBytes(byte[] data, int length)
		{
			PgpUtil.compressionPreferences.S(data, length);
		}

		public static bool GetFipsMode()
		{
			return PgpUtil.fipsMode;
		}

		public static void SetFipsMode(bool value)
		{
			PgpUtil.fipsMode = value;
		}

		/// <summary>
		/// Puts value into a temporary buffer, applies TrimBuffer and returns the result. Text of 8
		/// characters or fewer (with the default factor) comes back untouched.
		/// </summary>
		public static string ProcessText(string value)
		{
			TextBuffer2 text = new TextBuffer2();
			text.Set(value);
			PgpUtil.TrimBuffer(text);
			return text.GetText() as string;
		}

		/// <summary>
		/// Leaves buffers at or under the limit alone.
		/// </summary>
		public static void TrimBuffer(TextBuffer2 buffer)
		{
			// Limit is SizeLimitFactor × 2, which is 8 by default.
			int num = PgpUtil.SizeLimitFactor * 2;
			bool flag = buffer.GetLength() <= num;
			if (!flag)
			{
				// The count given to bg is the excess over the limit. For example, a 12-long
				// buffer with the default limit gives 12 − 8 = 4.
				buffer.bg(buffer.GetLength() - num);
			}
		}

		/// <summary>
		/// Multiplies by 86400 in int arithmetic. Any input above 24855 days gives a product
		/// outside the int range.
		/// </summary>
		public static int DaysToSeconds(int days)
		{
			return days * 86400;
		}

		/// <summary>
		/// Converts seconds to days, rounding any partial day up. For example, 90000 gives 1 full
		/// day plus 1 for the 3600-second remainder, so 2. An exact 172800 gives 2, and 0 gives 0.
		/// </summary>
		public static int SecondsToDays(int seconds)
		{
			int num = seconds / 86400;
			int num2;
			if (seconds % 86400 == 0)
			{
				num2 = 0;
			}
			else
			{
				num2 = 1;
			}
			return num + num2;
		}

		/// <summary>
		/// Hashes bytes 0 to length of data by passing length as the end index to HashRange.
		/// </summary>
		public static void HashBlock(HashAlgorithm hash, byte[] data, int length)
		{
			PgpUtil.HashRange(hash, data, 0, length);
		}

		/// <summary>
		/// Feeds data[start..end) into hash through ProviderCommand.TransformChunk. For example,
		/// start 4 and end 10 hashes 6 bytes. A null hash, null data, or an end not past start does
		/// nothing.
		/// </summary>
		public static void HashRange(HashAlgorithm hash, byte[] data, int start, int end)
		{
			bool flag = hash == null || data == null || end <= start;
			if (!flag)
			{
				// Scratch buffer the size of the range, given to TransformChunk as its output
				// array.
				byte[] array = new byte[end - start];
				ProviderCommand.TransformChunk<HashAlgorithm>(hash, data, start, end - start, array, 0, 88, 32);
			}
		}

		/// <summary>
		/// Like HashBlock, but a null hash is skipped and null data is replaced by an empty array.
		/// </summary>
		public static void HashWithDefaults(HashAlgorithm hash, byte[] data, int length)
		{
			bool flag = hash != null;
			if (flag)
			{
				flag = (data != null);
				if (!flag)
				{
					// With length forced to 0, HashRange's end <= start test makes the call that
					// follows hash nothing.
					data = SessionBase.emptyBytes;
					length = 0;
				}
				PgpUtil.HashRange(hash, data, 0, length);
			}
		}

		/// <summary>Ends the hash of what HashBlock, HashRange and HashWithDefaults gave it and appends the digest.</summary>
		public static void AppendHashResult(HashAlgorithm hash, TextBuffer2 output)
		{
			MelmeTro.OpenpgpportOps.AutomationService.TransformData<HashAlgorithm>(hash, SessionBase.emptyBytes, 0, 0, 999, 932);
			output.b(CryptoHelper.GetHashValue(hash));
		}

		/// <summary>
		/// Builds the hash object for a numeric id through CryptoHelper.CreateHashTransform,
		/// looking the name up with GetHashAlgorithmName.
		/// </summary>
		public static HashAlgorithm CreateHashAlgorithm(int algorithm)
		{
			// In FIPS mode only ids 2, 8, 9, 10 and 11 (SHA1, SHA256, SHA384, SHA512, SHA224 in
			// GetHashAlgorithmName) get through. MD5 (1), RIPEMD160 (3) and any unknown id fail
			// with error 126, and the id's name goes into the message.
			bool flag = !PgpUtil.fipsMode || algorithm == 2 || algorithm == 8 || algorithm == 9 || algorithm == 10 || algorithm == 11;
			if (!flag)
			{
				TextBuffer2 text = new TextBuffer2();
				text.Set(PgpUtil.GetHashAlgorithmName(algorithm));
				text.Append(" is not a FIPS compliant algorithm.");
				throw new ConnectionException(126, text.GetText());
			}
			HashAlgorithm result;
			try
			{
				// An id that GetHashAlgorithmName does not know reaches CryptoHelper as the text
				// "Unsupported Hash Algorithm!!!".
				result = (HashAlgorithm)CryptoHelper.CreateHashTransform(PgpUtil.GetHashAlgorithmName(algorithm));
			}
			catch (CryptographicException ex)
			{
				// Platform crypto failures are rethrown wrapped in ConnectionException, so callers
				// only need to catch that type.
				throw new ConnectionException(ex);
			}
			return result;
		}

		/// <summary>
		/// Returns a separate hash object for the given one. It checks the known concrete types in
		/// order, calls H for BlockDigest128, and calls Clone for each of the others.
		/// </summary>
		public static HashAlgorithm UnwrapHashAlgorithm(HashAlgorithm hash)
		{
			HashAlgorithm result;
			try
			{
				bool flag = hash is BlockDigest128;
				if (flag)
				{
					result = (HashAlgorithm)(hash as BlockDigest128).H();
				}
				else
				{
					flag = (hash is Hash160Algorithm);
					if (flag)
					{
						result = (HashAlgorithm)(hash as Hash160Algorithm).Clone();
					}
					else
					{
						flag = (hash is Hash256Algorithm);
						if (flag)
						{
							result = (HashAlgorithm)(hash as Hash256Algorithm).Clone();
						}
						else
						{
							flag = (hash is Hash512Algorithm);
							if (flag)
							{
								result = (HashAlgorithm)(hash as Hash512Algorithm).Clone();
							}
							else
							{
								flag = (hash is App.Feeds.Ripemd160Hasher);
								if (flag)
								{
									result = (HashAlgorithm)(hash as App.Feeds.Ripemd160Hasher).Clone();
								}
								else
								{
									throw new ConnectionException(126, "Cannot create hash algorithm.");
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// The catch takes every exception, including the ConnectionException thrown for an
				// unknown type a few lines above. That exception is therefore wrapped a second
				// time before it leaves.
				throw new ConnectionException(ex);
			}
			return result;
		}

		/// <summary>
		/// Packs r and s into one byte string and passes it with the digest to
		/// CryptoHelper.VerifyHash. For DSA keys, the digest is first cut to the length of Q and
		/// each value is placed in a field of that length.
		/// </summary>
		public static bool VerifyDsaSignature(object key, byte[] r, int rLength, byte[] s, int sLength, byte[] hash, int hashLength, string hashName)
		{
			// This first r-then-s buffer is what gets verified for keys that are neither ElGamal
			// nor DSA. The DSA branch resets and rebuilds it.
			TextBuffer2 text = new TextBuffer2();
			text.F(r, rLength);
			text.F(s, sLength);
			// ElGamal keys always fail with error 134, before any verification is attempted.
			bool flag = key is ElGamalParameters;
			if (flag)
			{
				throw new ConnectionException(134, "Could not create asymmetric algorithm: \"ElGamal\" signature not supported.");
			}
			flag = (key is DSAParameters);
			if (flag)
			{
				DSAParameters dsaparameters = (DSAParameters)key;
				// A digest shorter than Q is refused with error 120. The message gives Q's size in
				// bits; for example, a 32-byte Q reports 256.
				flag = (dsaparameters.Q.Length > hashLength);
				if (flag)
				{
					throw new ConnectionException(120, "Incorrect hash size for DSA.  Requires a " + (dsaparameters.Q.Length * 8).ToString() + " bit or larger hash.");
				}
				// A longer digest keeps only its leading Q.Length bytes. For example, a 32-byte
				// digest with a 20-byte Q becomes 20 bytes, and hashLength becomes 20.
				flag = (dsaparameters.Q.Length < hashLength);
				if (flag)
				{
					hashLength = dsaparameters.Q.Length;
					hash = EncodingHelper.SliceBytes(hash, 0, hashLength);
				}
				text.Reset();
				// Zero characters are appended until rLength plus the buffer length reaches
				// hashLength, and only then is r given to F. With hashLength 20 and a 19-byte r,
				// one zero is added.
				while (rLength + text.GetLength() < hashLength)
				{
					text.Append('\0');
				}
				text.F(r, rLength);
				// The same padding applies to s, counted against 2 × hashLength. With a 20-byte s
				// after a 20-byte r field, no zero is added and the total is 40.
				while (sLength + text.GetLength() < hashLength * 2)
				{
					text.Append('\0');
				}
				text.F(s, sLength);
			}
			return CryptoHelper.VerifyHash(key, text.ToArray(), hash, hashName);
		}

		/// <summary>
		/// Signs the digest with CryptoHelper.SignHash and passes the signature to output.b.
		/// ElGamal is refused, and DSA digests are checked and cut against Q by the same rules as
		/// VerifyDsaSignature.
		/// </summary>
		public static void CreateDsaSignature(object key, byte[] hash, int hashLength, string hashName, TextBuffer2 output)
		{
			bool flag = key is ElGamalParameters;
			if (flag)
			{
				throw new ConnectionException(134, "Could not create asymmetric algorithm: \"ElGamal\" signature not supported.");
			}
			flag = (key is DSAParameters);
			if (flag)
			{
				DSAParameters dsaparameters = (DSAParameters)key;
				// Same size rule as in verification: a digest shorter than Q fails with error 120,
				// and the bit count Q.Length × 8 goes into the message.
				flag = (dsaparameters.Q.Length > hashLength);
				if (flag)
				{
					TextBuffer2 text = new TextBuffer2();
					text.Set("Incorrect hash size for DSA.  Requires a ");
					text.v(dsaparameters.Q.Length * 8);
					text.Append(" bit or larger hash.");
					throw new ConnectionException(120, text.GetText());
				}
				flag = (dsaparameters.Q.Length < hashLength);
				if (flag)
				{
					// Only the digest handed to SignHash is shortened to Q.Length bytes here.
					hash = EncodingHelper.SliceBytes(hash, 0, dsaparameters.Q.Length);
					hashLength = dsaparameters.Q.Length;
				}
			}
			output.b(CryptoHelper.SignHash(key, hash, hashName));
		}

		/// <summary>
		/// Chooses the hash id to use with a public-key algorithm name. Only DSA keys can have a
		/// hash replaced, and minimumSize is compared with GetHashSize, so it is in bits.
		/// </summary>
		public static byte SelectHashAlgorithm(string publicKeyAlgorithm, int minimumSize, byte hashAlgorithm)
		{
			// Default of 1 is used when the name cannot be parsed. The parse error is swallowed,
			// and the caller's hashAlgorithm comes back unchanged.
			byte b = 1;
			try
			{
				b = PgpUtil.ParsePublicKeyAlgorithm(publicKeyAlgorithm);
			}
			catch (ConnectionException)
			{
			}
			byte result;
			if (b == 17)
			{
				// If the current hash is too short, the first id meeting the minimum is taken,
				// trying SHA1, SHA224, SHA256, SHA384 and SHA512 in that order. For example,
				// minimum 224 with hash 2 (160 bits) gives 11. If nothing reaches the minimum
				// (above 512), the original id is kept. GetHashSize throws on an unknown
				// hashAlgorithm id.
				result = (byte)((PgpUtil.GetHashSize((int)hashAlgorithm) < minimumSize) ? (PgpUtil.GetHashSize(2) >= minimumSize ? 2 : ((PgpUtil.GetHashSize(11) >= minimumSize) ? 11 : ((PgpUtil.GetHashSize(8) >= minimumSize) ? 8 : ((PgpUtil.GetHashSize(9) >= minimumSize) ? 9 : ((PgpUtil.GetHashSize(10) >= minimumSize) ? 10 : hashAlgorithm))))) : hashAlgorithm);
			}
			else
			{
				// Every algorithm other than DSA, including RSA and a name that failed to parse,
				// keeps the hash id it was given.
				result = hashAlgorithm;
			}
			return result;
		}

		/// <summary>
		/// Builds the cipher for a numeric id by its GetSymmetricAlgorithmName name, then sets the
		/// key size from GetSymmetricKeySize. For example, id 8 is built as AES192 with 192 bits.
		/// </summary>
		public static SymmetricAlgorithm CreateSymmetricAlgorithm(int algorithm)
		{
			// In FIPS mode only TripleDES (2) and AES 128/192/256 (7, 8, 9) are allowed. Anything
			// else fails with error 125.
			bool flag = !PgpUtil.fipsMode || algorithm == 7 || algorithm == 8 || algorithm == 9 || algorithm == 2;
			if (!flag)
			{
				TextBuffer2 text = new TextBuffer2();
				text.Set(PgpUtil.GetSymmetricAlgorithmName(algorithm));
				text.Append(" is not a FIPS compliant algorithm.");
				throw new ConnectionException(125, text.GetText());
			}
			SymmetricAlgorithm result;
			try
			{
				object obj = CryptoHelper.CreateSymmetricAlgorithm(PgpUtil.GetSymmetricAlgorithmName(algorithm));
				CryptoHelper.SetKeySize(obj as SymmetricAlgorithm, PgpUtil.GetSymmetricKeySize(algorithm));
				result = (SymmetricAlgorithm)obj;
			}
			catch (CryptographicException ex)
			{
				throw new ConnectionException(ex);
			}
			return result;
		}

		public static void SetCipherMode(SymmetricAlgorithm algorithm, CipherMode mode)
		{
			CryptoHelper.SetMode(algorithm, mode);
		}

		public static void SetPaddingMode(SymmetricAlgorithm algorithm, PaddingMode mode)
		{
			CryptoHelper.SetPadding(algorithm, mode);
		}

		public static void SetSymmetricKey(SymmetricAlgorithm algorithm, byte[] data, int length)
		{
			CryptoHelper.SetIV(algorithm, data);
		}

		public static void SetSymmetricIv(SymmetricAlgorithm algorithm, byte[] data, int length)
		{
			CryptoHelper.SetKey(algorithm, data);
		}

		public static int GetBlockSize(SymmetricAlgorithm algorithm)
		{
			return CryptoHelper.GetFeedbackSize(algorithm);
		}

		/// <summary>
		/// Generates a key pair of keySize bits and returns its exported parameters, private parts
		/// included, as a plain object. VerifyDsaSignature and CreateDsaSignature later pick their
		/// branch by testing this object's type.
		/// </summary>
		public static object CreatePublicKeyAlgorithm(int algorithm, int keySize)
		{
			object obj = null;
			// All three RSA ids (plain, encrypt-only and sign-only) build the same RSA key.
			bool flag = algorithm == 1 || algorithm == 2 || algorithm == 3;
			if (flag)
			{
				AsymmetricAlgorithm asymmetricAlgorithm = (RSA)CryptoHelper.CreateAsymmetricAlgorithm("RSA");
				MelmeTro.src.databaseListMetadata_rsb.ApplyKeySize<AsymmetricAlgorithm>((RSA)asymmetricAlgorithm, keySize, 439, 396);
				obj = RsaKeyExporter.ExportRsaParameters<RSA>((RSA)asymmetricAlgorithm, true, '˖', 748);
			}
			else
			{
				// Id 17 builds a DSA key through DsaAlgorithm.ExportKey.
				flag = (algorithm == 17);
				if (flag)
				{
					AsymmetricAlgorithm asymmetricAlgorithm = (DsaAlgorithm)CryptoHelper.CreateAsymmetricAlgorithm("DSA");
					MelmeTro.src.databaseListMetadata_rsb.ApplyKeySize<AsymmetricAlgorithm>((DsaAlgorithm)asymmetricAlgorithm, keySize, 71, 124);
					obj = (asymmetricAlgorithm as DsaAlgorithm).ExportKey(true);
				}
				else
				{
					// Ids other than 1, 2, 3, 16 and 17 fail with error 109, and the number goes
					// into the message.
					flag = (algorithm == 16);
					if (!flag)
					{
						TextBuffer2 text = new TextBuffer2();
						text.Set("Unsupported public key algorithm: ");
						text.v(algorithm);
						text.Append(".");
						throw new ConnectionException(109, text.GetText());
					}
					// ElGamal is checked against FIPS mode only here; the RSA and DSA branches are
					// never blocked by the flag.
					flag = PgpUtil.fipsMode;
					if (flag)
					{
						throw new ConnectionException(109, "ElGamal is not a FIPS compliant algorithm.");
					}
					AsymmetricAlgorithm asymmetricAlgorithm = (ElGamalAlgorithm)CryptoHelper.CreateAsymmetricAlgorithm("ElGamal");
					MelmeTro.src.databaseListMetadata_rsb.ApplyKeySize<AsymmetricAlgorithm>((ElGamalAlgorithm)asymmetricAlgorithm, keySize, 12, 55);
					obj = (asymmetricAlgorithm as ElGamalAlgorithm).ExportParameters(true) as ElGamalParameters;
				}
			}
			return obj;
		}

		public static byte[] GetPublicKeyBytes(BigNumber value)
		{
			return CryptoHelper.ToUnsignedBytes(value) as byte[];
		}

		/// <summary>
		/// Fills count bytes from CryptoHelper.GenerateRandomBytes and passes them to output.b.
		/// </summary>
		public static void AppendRandomBytes(TextBuffer2 output, int count)
		{
			output.b(CryptoHelper.GenerateRandomBytes(count));
		}

		/// <summary>
		/// Runs DateTimeHelper.Create() through ToUnixTime, so the value comes from
		/// UnixTime.ToUnixMillis, the same scale that AppendExpiration and FromUnixTime use.
		/// </summary>
		public static long GetUnixTimeSeconds()
		{
			return PgpUtil.ToUnixTime(DateTimeHelper.Create());
		}

		/// <summary>
		/// Adds all data bytes as unsigned values, keeps the sum modulo 65536, and emits it as two
		/// bytes, high byte first. For example, 0xFF and 0x02 sum to 257 and give 0x01 0x01. Null
		/// data gives two zero bytes.
		/// </summary>
		public static void AppendChecksum(byte[] data, int length, TextBuffer2 output)
		{
			int num = 0;
			for (int i = 0; data != null && i < length; i++)
			{
				num += (int)data[i] & 255;
				// Reducing on each step keeps the running sum inside 16 bits, whatever the length.
				num %= 65536;
			}
			output.@do((byte)((num & 65280) >> 8));
			output.@do((byte)(num & 255));
		}

		/// <summary>
		/// Checks the whole string against userIdPattern; see the field for the accepted shape.
		/// </summary>
		public static bool IsValidUserId(string userId)
		{
			return PgpUtil.userIdPattern.IsMatch(userId);
		}

		/// <summary>
		/// Reads time as a millisecond count through UnixTime.FromUnixMillis and wraps the
		/// resulting DateTime.
		/// </summary>
		private static DateTimeHelper FromUnixTime(long time)
		{
			DateTime value = new DateTime(UnixTime.FromUnixMillis(time));
			return new DateTimeHelper(value);
		}

		/// <summary>
		/// Inverse of FromUnixTime: takes the ticks of the wrapped DateTime and converts them to
		/// milliseconds.
		/// </summary>
		private static long ToUnixTime(DateTimeHelper date)
		{
			DateTime value = date.GetDateTime();
			return UnixTime.ToUnixMillis(MimeEnvelope.GetTicks(ref value, 438, 431));
		}

		/// <summary>
		/// Null-tolerant length: a null array counts as 0.
		/// </summary>
		public static int GetArrayLength(byte[] data)
		{
			int length;
			if (data != null)
			{
				length = data.Length;
			}
			else
			{
				length = 0;
			}
			return length;
		}

		/// <summary>
		/// True for bytes 0 to 127, for which bit 7 is clear.
		/// </summary>
		public static bool IsHighBitClear(byte value)
		{
			return (value & 128) == 0;
		}

		/// <summary>
		/// Reads a field from a header byte, and the layout depends on bit 6. With bit 6 set, the
		/// low 6 bits are returned; for example, 0xC2 gives 2. Otherwise bits 2 to 5 are shifted
		/// down; for example, 0x99 gives (0x99 &amp; 0x3C) &gt;&gt; 2 = 6.
		/// </summary>
		public static int GetPacketLength(byte header)
		{
			bool flag = PgpUtil.IsBitSet(header, 6);
			int result;
			if (flag)
			{
				result = (int)(header & 63);
			}
			else
			{
				result = ((int)(header & 60) >> 2);
			}
			return result;
		}

		/// <summary>
		/// True when path is null, empty, or names an existing directory according to FileWrapper.
		/// </summary>
		public static bool IsEmptyOrDirectory(string path, string fileName, string extension)
		{
			bool result;
			if (PgpUtil.IsNullOrEmpty(path))
			{
				result = true;
			}
			else
			{
				result = PgpUtil.IsDirectoryPath(path);
			}
			return result;
		}

		/// <summary>
		/// Decides the file to use from a path and a file name and writes it to output through Set
		/// or BuildPath.
		/// </summary>
		public static void ResolveFilePath(string path, string fileName, TextBuffer2 output)
		{
			// With no path, the file name is used as given.
			bool flag = PgpUtil.IsNullOrEmpty(path);
			if (flag)
			{
				output.Set(fileName);
			}
			else
			{
				flag = PgpUtil.IsDirectoryPath(path);
				if (flag)
				{
					// An absolute file name wins over a directory path; a relative one is joined
					// under it.
					flag = PgpUtil.IsAbsolutePath(fileName);
					if (flag)
					{
						output.Set(fileName);
					}
					else
					{
						PgpUtil.BuildPath(path, fileName, output);
					}
				}
				else
				{
					// A path that is not a directory is taken as the file itself, and fileName is
					// then ignored.
					output.Set(path);
				}
			}
		}

		/// <summary>
		/// Tells whether a path is absolute, using the buffer's dE and dj checks. An empty or
		/// null-length path is never absolute.
		/// </summary>
		public static bool IsAbsolutePath(string path)
		{
			TextBuffer2 text = new TextBuffer2();
			text.Set(path);
			bool result;
			if (text.GetLength() == 0)
			{
				result = false;
			}
			else
			{
				// A path that dE reports for a backslash or a forward slash is treated as
				// absolute.
				bool flag = text.dE("\\") || text.dE("/");
				if (flag)
				{
					result = true;
				}
				else
				{
					// Otherwise the result depends on dj(':') returning 1, which the drive-letter
					// form such as "C:" would meet.
					flag = (text.dj(':') == 1);
					if (flag)
					{
						result = true;
					}
					else
					{
						result = false;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Asks FileWrapper whether the path is an existing directory.
		/// </summary>
		public static bool IsDirectoryPath(string path)
		{
			return new FileWrapper(path).IsDirectory();
		}

		/// <summary>
		/// Only existence is tested, so a directory path also returns true here.
		/// </summary>
		public static bool IsFilePath(string path)
		{
			return new FileWrapper(path).Exists();
		}

		/// <summary>
		/// Copies path into output and adds separatorChar unless the text already ends in a slash
		/// or backslash, as reported by dy. An empty path stays empty, so no separator is ever
		/// added in front of a bare file name.
		/// </summary>
		public static void AppendDefaultSeparator(string path, TextBuffer2 output)
		{
			output.Set(path);
			bool flag = output.GetLength() == 0;
			if (!flag)
			{
				flag = (output.dy("\\") || output.dy("/"));
				if (!flag)
				{
					output.Append(PgpUtil.separatorChar);
				}
			}
		}

		/// <summary>
		/// Joins a directory and a file name into output. The Reset first means any earlier content
		/// of output is dropped.
		/// </summary>
		public static void BuildPath(string directory, string fileName, TextBuffer2 output)
		{
			output.Reset();
			PgpUtil.AppendDefaultSeparator(directory, output);
			output.Append(fileName);
		}

		/// <summary>
		/// Reads the whole file in 4096-byte chunks and passes each chunk's filled count to
		/// output.F, so partial last reads add only the bytes read.
		/// </summary>
		public static void ReadKeyFile(string fileName, TextBuffer2 output)
		{
			int num = 0;
			byte[] array = new byte[4096];
			StreamWrapper stream = null;
			try
			{
				stream = new FileReadStream(fileName);
				// The loop ends when Read returns 0 or less.
				while ((num = (stream as FileReadStream).Read(array)) > 0)
				{
					output.F(array, num);
				}
			}
			catch (IOException ex)
			{
				// I/O failures become ConnectionException code 115, with the original exception
				// text in the message.
				throw new ConnectionException(115, "Read key file error: " + ConnectionException.GetExceptionText(ex));
			}
			finally
			{
				bool flag = stream != null;
				if (flag)
				{
					// IOException from the final Flush is swallowed, so it never replaces the
					// exception from the read.
					try
					{
						(stream as FileReadStream).Flush();
					}
					catch (IOException)
					{
					}
				}
			}
		}

		/// <summary>
		/// Null or empty text gives 0 without calling EncodeStream. Other text is measured by
		/// EncodeStream.GetStringLength.
		/// </summary>
		public static int GetStringLength(string text)
		{
			int result;
			if (PgpUtil.IsNullOrEmpty(text))
			{
				result = 0;
			}
			else
			{
				result = EncodeStream.GetStringLength<string>(text, 840, 895);
			}
			return result;
		}

		/// <summary>
		/// Removes line-break characters from both ends of the buffer. Each loop repeats until no
		/// CR or LF is reported at its end, so mixed runs such as "\r\n\r\n" are handled.
		/// </summary>
		public static void TrimLineEndings(TextBuffer2 buffer)
		{
			while (buffer.dE("\r") || buffer.dE("\n"))
			{
				buffer.bg(1);
			}
			while (buffer.dy("\r") || buffer.dy("\n"))
			{
				buffer.H(0, buffer.GetLength() - 1);
			}
		}

		/// <summary>
		/// Copies bytes to output one per char and puts a CR before every LF that does not already
		/// follow byte 13. For example, "a\nb\r\nc" becomes "a\r\nb\r\nc".
		/// </summary>
		public static void ConvertLineEndings(byte[] data, int length, TextBuffer2 output)
		{
			for (int i = 0; i < length; i++)
			{
				char c = (char)data[i];
				bool flag = c == '\n';
				if (flag)
				{
					// An LF at index 0 has no byte before it, so it always gets a CR; this also
					// keeps data[i - 1] from being read at −1.
					flag = (i == 0);
					if (flag)
					{
						output.Append('\r');
					}
					else
					{
						flag = (data[i - 1] == 13);
						if (!flag)
						{
							output.Append('\r');
						}
					}
				}
				output.Append(c);
			}
		}

		/// <summary>
		/// Treats the whole input as a single final chunk. No remainder buffer is used, so nothing
		/// is held back.
		/// </summary>
		public static void SplitLines(TextBuffer2 input, TextBuffer2 output)
		{
			PgpUtil.SplitLinesInto(input.ToArray(), input.GetLength(), true, output, null);
		}

		/// <summary>
		/// Copies lines to output with trailing spaces and tabs removed from each line, and keeps
		/// each CR or LF as it was. Between calls, an unfinished last line is carried in remainder
		/// until a later chunk or the final call completes it.
		/// </summary>
		public static void SplitLinesInto(byte[] data, int length, bool isFinal, TextBuffer2 output, TextBuffer2 remainder)
		{
			// num is where the current line starts; num2 is one past its last character that is
			// neither a space nor a tab.
			int num = 0;
			int num2 = 0;
			byte[] array = null;
			// Earlier leftover text is put in front of the new chunk. For example, a remainder of
			// "cd " and a chunk of "e\n" are scanned as "cd e\n".
			bool flag = remainder != null && remainder.GetLength() > 0;
			if (flag)
			{
				array = new byte[length];
				UtilityHelpers.CopyArray(data, 0, array, 0, length);
				// length grows to cover the remainder plus the chunk, so the scan below runs over
				// the joined bytes.
				length += remainder.GetLength();
				data = new byte[length];
				UtilityHelpers.CopyArray(remainder.ToArray(), 0, data, 0, remainder.GetLength());
				UtilityHelpers.CopyArray(array, 0, data, remainder.GetLength(), array.Length);
			}
			for (int j = 0; j < length; j++)
			{
				char c = (char)data[j];
				flag = (c == '\r' || c == '\n');
				if (flag)
				{
					// If num2 is not past num, the line held only spaces and tabs, or nothing at
					// all. Then only the break itself is emitted.
					flag = (num2 > num);
					if (flag)
					{
						// Copies the line from its start to the last non-blank character. Leading
						// blanks are kept and trailing blanks are dropped.
						array = new byte[num2 - num];
						UtilityHelpers.CopyArray(data, num, array, 0, array.Length);
						output.b(array);
					}
					// Each break character is emitted on its own. A CR LF pair therefore goes out
					// as two separate appends, with an empty line between them that produces
					// nothing.
					output.Append(c);
					// The next line starts after the break. num2 is not reset, but it now sits at
					// or before num until a new non-blank character moves it.
					num = j + 1;
				}
				else
				{
					flag = (c != ' ' && c != '\t');
					if (flag)
					{
						num2 = j + 1;
					}
				}
			}
			// If every byte ended in a break, no partial line is left and the remainder is
			// cleared.
			flag = (num >= length);
			if (flag)
			{
				flag = (remainder != null);
				if (flag)
				{
					remainder.Reset();
				}
			}
			else
			{
				// Bytes after the last break form an unfinished line.
				array = new byte[length - num];
				UtilityHelpers.CopyArray(data, num, array, 0, array.Length);
				// On the final call the tail is emitted with trailing spaces and tabs cut. For
				// example, "cd  " goes out as "cd".
				flag = isFinal;
				if (flag)
				{
					int i2;
					for (i2 = array.Length - 1; i2 >= 0 && (array[i2] == 32 || array[i2] == 9); i2--)
					{
					}
					output.F(array, i2 + 1);
				}
				else
				{
					// On a non-final call the tail goes to remainder.P for the next call. Without
					// a remainder buffer the tail is not kept anywhere.
					flag = (remainder != null);
					if (flag)
					{
						remainder.P(array);
					}
				}
			}
		}

		/// <summary>
		/// True for null or for text whose EncodeStream length is 0 or less. Most parsers below use
		/// it to fall back to a default.
		/// </summary>
		public static bool IsNullOrEmpty(string text)
		{
			return text == null || EncodeStream.GetStringLength<string>(text, 857, 878) <= 0;
		}

		/// <summary>
		/// Maps error codes to fixed messages. Any code not listed, including 108 to 110 and 124 to
		/// 127, gives an empty string.
		/// </summary>
		public static string GetPacketErrorMessage(int code)
		{
			switch (code)
			{
			case 101:
				return "Cannot decode ASCII Armor data.";
			case 102:
				return "Unknown ASCII Armor data type.";
			case 103:
				return "Checksum failed.";
			case 104:
				return "Unknown ASCII Armor header.";
			case 105:
				return "Cannot decode PGP Packet.";
			case 106:
				return "Cannot encode PGP Packet.";
			case 107:
				return "Unknown PGP Packet tag.";
			case 111:
				return "Internal error.";
			case 112:
				return "Feature not supported.";
			case 113:
				return "Secret data was not encrypted.";
			case 114:
				return "Cannot find the key.";
			case 120:
				return "Cannot create signature.";
			case 121:
				return "Invalid UserId.";
			case 122:
				return "Invalid passphrase.";
			case 123:
				return "Data encryption failed.";
			case 128:
				return "Invalid key usage.";
			case 129:
				return "Component is busy.";
			case 130:
				return "Cannot decrypt data.";
			case 131:
				return "Data is not compressed.";
			case 141:
				return "No input data.";
			default:
				return "";
			}
		}

		/// <summary>
		/// Writes value big-endian into exactly length bytes and hands them to output.b. For
		/// example, value 0x5F with length 4 gives 00 00 00 5F.
		/// </summary>
		public static void AppendTimeBytes(TextBuffer2 output, long value, int length)
		{
			byte[] array = new byte[length];
			EncodingHelper.WriteBigEndian(value, array, 0, length);
			output.b(array);
		}

		/// <summary>
		/// Returns EncodingHelper.ReadBigEndianRange over data[offset..offset + length).
		/// </summary>
		public static int ComputeCrc(byte[] data, int offset, int length)
		{
			return EncodingHelper.ReadBigEndianRange(data, offset, length);
		}

		/// <summary>
		/// Turns the byte range into text with EncodingHelper.DecodeAsciiRange and appends that
		/// text.
		/// </summary>
		public static void AppendSubArray(TextBuffer2 output, byte[] data, int offset, int length)
		{
			output.Append(EncodingHelper.DecodeAsciiRange(data, offset, length));
		}

		/// <summary>
		/// Turns the text into bytes with EncodingHelper.EncodeAsciiText and passes them to
		/// output.b.
		/// </summary>
		public static void AppendDecodedString(TextBuffer2 output, string text)
		{
			output.b(EncodingHelper.EncodeAsciiText(text));
		}

		/// <summary>
		/// Goes through Set rather than Append, with the label that ValidateElement.GetFileLabel
		/// gives for text.
		/// </summary>
		public static void AppendLiteralText(string text, TextBuffer2 output)
		{
			output.Set(ValidateElement.GetFileLabel<string>(text, 455, 497));
		}

		/// <summary>
		/// Tests one bit by shifting 1 left by bit. For example, bit 6 of 0xC2 is set.
		/// </summary>
		public static bool IsBitSet(byte value, int bit)
		{
			return (value & 1 << bit) != 0;
		}

		public static void CopyBytes(byte[] source, int sourceIndex, byte[] destination, int destinationIndex, int length)
		{
			NetworkHelper.CopyBuffer(source, sourceIndex, destination, destinationIndex, length);
		}

		/// <summary>
		/// Returns the smaller value; for equal inputs the second is returned, which is the same
		/// number.
		/// </summary>
		public static int MinOf(int first, int second)
		{
			return (first < second) ? first : second;
		}

		/// <summary>
		/// Re-encodes the buffer's bytes from one charset to another.
		/// </summary>
		public static void ReplaceCharset(TextBuffer2 buffer, string fromCharset, string toCharset)
		{
			// An empty buffer is left as it is.
			bool flag = buffer.GetLength() <= 0;
			if (!flag)
			{
				// A missing source or target charset is replaced by the name of EncodingHelper's
				// default encoding.
				flag = EncodingHelper.IsNullOrEmpty(fromCharset);
				if (flag)
				{
					fromCharset = EncodingHelper2.GetEncodingName<Encoding>(EncodingHelper.CreateDefaultEncoding(), 208, 171);
				}
				flag = EncodingHelper.IsNullOrEmpty(toCharset);
				if (flag)
				{
					toCharset = EncodingHelper2.GetEncodingName<Encoding>(EncodingHelper.CreateDefaultEncoding(), 658, 745);
				}
				// If both names match ignoring case, no work is done.
				bool flag2 = EncodingHelper.EqualsIgnoreCaseText(fromCharset, toCharset);
				if (!flag2)
				{
					// Decodes the bytes with fromCharset, encodes them again with toCharset, and
					// hands the new bytes to buffer.P.
					string charsEncode = EncodingHelper.DecodeWithCharset(buffer.ToArray(), fromCharset);
					buffer.P(EncodingHelper.EncodeWithCharset(charsEncode, toCharset));
				}
			}
		}

		/// <summary>
		/// Key size in bits for a symmetric id. For example, TripleDES (2) gives 192 and AES256 (9)
		/// gives 256.
		/// </summary>
		public static int GetSymmetricKeySize(int algorithm)
		{
			int result;
			switch (algorithm)
			{
			case 0:
				result = 0;
				break;
			case 1:
				result = 128;
				break;
			case 2:
				result = 192;
				break;
			case 3:
				result = 128;
				break;
			case 4:
				result = 128;
				break;
			case 7:
				result = 128;
				break;
			case 8:
				result = 192;
				break;
			case 9:
				result = 256;
				break;
			case 10:
				result = 256;
				break;
			// Plaintext and any id not listed, such as 5 or 6, give 0.
			default:
				result = 0;
				break;
			}
			return result;
		}

		/// <summary>
		/// Looks only at the first length bytes. Null data, or a length of zero or less, gives
		/// false.
		/// </summary>
		public static bool ContainsByte(byte[] data, int length, byte value)
		{
			bool result;
			if (data == null || length <= 0)
			{
				result = false;
			}
			else
			{
				for (int i = 0; i < length; i++)
				{
					bool flag = data[i] == value;
					if (flag)
					{
						return true;
					}
				}
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Only ASCII letters and digits count; accented letters and other Unicode digits give
		/// false.
		/// </summary>
		public static bool IsAlphanumeric(char c)
		{
			bool result;
			if (c >= 'a' && c <= 'z')
			{
				result = true;
			}
			else
			{
				bool flag = c >= 'A' && c <= 'Z';
				if (flag)
				{
					result = true;
				}
				else
				{
					flag = (c >= '0' && c <= '9');
					if (flag)
					{
						result = true;
					}
					else
					{
						result = false;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Display text for a signature type number. Any unlisted number gives the "Unsupported"
		/// text rather than an error.
		/// </summary>
		public static string GetSignatureTypeName(int type)
		{
			string result;
			switch (type)
			{
			case 0:
				result = "Signature of a binary document";
				break;
			case 1:
				result = "Signature of a canonical text document";
				break;
			case 2:
				result = "Standalone signature";
				break;
			case 16:
				result = "Generic certification of a User ID and Public-Key packet";
				break;
			case 17:
				result = "Persona certification of a User ID and Public-Key packet";
				break;
			case 18:
				result = "Casual certification of a User ID and Public-Key packet";
				break;
			case 19:
				result = "Positive certification of a User ID and Public-Key packet";
				break;
			case 24:
				result = "Subkey Binding Signature";
				break;
			case 25:
				result = "Primary Key Binding Signature";
				break;
			case 31:
				result = "Signature directly on a key";
				break;
			case 32:
				result = "Key revocation signature";
				break;
			case 40:
				result = "Subkey revocation signature";
				break;
			case 48:
				result = "Certification revocation signature";
				break;
			case 64:
				result = "Timestamp signature";
				break;
			case 80:
				result = "Third-Party Confirmation signature";
				break;
			default:
				result = "Unsupported Signature Type!!!";
				break;
			}
			return result;
		}

		/// <summary>
		/// Display text for a packet tag number. Tags 15 and 16, and any unlisted tag, give the
		/// "UNKNOWN" text.
		/// </summary>
		public static string GetPacketTypeName(int tag)
		{
			switch (tag)
			{
			case 1:
				return "Public-Key Encrypted Session Key Packet";
			case 2:
				return "Signature Packet";
			case 3:
				return "Symmetric-Key Encrypted Session Key Packet";
			case 4:
				return "One-Pass Signature Packet";
			case 5:
				return "Secret-Key Packet";
			case 6:
				return "Public-Key Packet";
			case 7:
				return "Secret-Subkey Packet";
			case 8:
				return "Compressed Data Packet";
			case 9:
				return "Symmetrically Encrypted Data Packet";
			case 10:
				return "Marker Packet (Obsolete Literal Packet)";
			case 11:
				return "Literal Data Packet";
			case 12:
				return "Trust Packet";
			case 13:
				return "User ID Packet";
			case 14:
				return "Public-Subkey Packet";
			case 17:
				return "User Attribute Packet";
			case 18:
				return "Symmetrically Encrypted Integrity Protected Data Packet";
			case 19:
				return "Modification Detection Code Packet";
			default:
				return "UNKNOWN Packet!!!";
			}
		}

		/// <summary>
		/// Display text for a signature subpacket type. Unlisted types such as 8 or 13 give the
		/// "UNKNOWN" text.
		/// </summary>
		public static string GetSubpacketName(int type)
		{
			switch (type)
			{
			case 2:
				return "Signature Creation Time";
			case 3:
				return "Signature Expiration Time";
			case 4:
				return "Exportable Certification";
			case 5:
				return "Trust Signature";
			case 6:
				return "Regular Expression";
			case 7:
				return "Revocable";
			case 9:
				return "Key Expiration Time";
			case 10:
				return "Placeholder for backward compatibility";
			case 11:
				return "Preferred Symmetric Algorithms";
			case 12:
				return "Revocation Key";
			case 16:
				return "Issuer";
			case 20:
				return "Notation Data";
			case 21:
				return "Preferred Hash Algorithms";
			case 22:
				return "Preferred Compression Algorithms";
			case 23:
				return "Key Server Preferences";
			case 24:
				return "Preferred Key Server";
			case 25:
				return "Primary User ID";
			case 26:
				return "Policy URI";
			case 27:
				return "Key Flags";
			case 28:
				return "Signer's User ID";
			case 29:
				return "Reason for Revocation";
			case 30:
				return "Features";
			case 31:
				return "Signature Target";
			case 32:
				return "Embedded Signature";
			default:
				return "UNKNOWN Subpacket!!!";
			}
		}

		/// <summary>
		/// Turns a hash name into its id; this is the inverse of GetHashAlgorithmName.
		/// </summary>
		public static byte ParseHashAlgorithm(string name)
		{
			bool flag = PgpUtil.IsNullOrEmpty(name);
			byte result;
			if (flag)
			{
				// A null or empty name takes the first entry of
				// PgpConstants2.PreferredHashAlgorithms.
				result = PgpConstants2.PreferredHashAlgorithms[0];
			}
			else
			{
				// The name is put through the buffer's D and then compared with dn against each
				// upper-case spelling in turn. The first match wins, and a name matching none
				// fails with error 126.
				TextBuffer2 text = new TextBuffer2();
				text.Set(name);
				text.D();
				flag = text.dn("MD5");
				if (flag)
				{
					result = 1;
				}
				else
				{
					flag = text.dn("SHA1");
					if (flag)
					{
						result = 2;
					}
					else
					{
						flag = text.dn("RIPEMD160");
						if (flag)
						{
							result = 3;
						}
						else
						{
							flag = text.dn("SHA256");
							if (flag)
							{
								result = 8;
							}
							else
							{
								flag = text.dn("SHA384");
								if (flag)
								{
									result = 9;
								}
								else
								{
									flag = text.dn("SHA512");
									if (flag)
									{
										result = 10;
									}
									else
									{
										flag = text.dn("SHA224");
										if (flag)
										{
											result = 11;
										}
										else
										{
											throw new ConnectionException(126, "Unknown hash: " + name + ".");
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
		/// Turns a public-key algorithm name into its id. Unknown names fail with error 109, and
		/// SelectHashAlgorithm swallows that error.
		/// </summary>
		public static byte ParsePublicKeyAlgorithm(string name)
		{
			bool flag = PgpUtil.IsNullOrEmpty(name);
			byte result;
			if (flag)
			{
				// Null or empty defaults to RSA (1).
				result = 1;
			}
			else
			{
				TextBuffer2 text = new TextBuffer2();
				text.Set(name);
				text.D();
				flag = text.dn("RSA");
				if (flag)
				{
					result = 1;
				}
				else
				{
					flag = text.dn("RSA ENCRYPT-ONLY");
					if (flag)
					{
						result = 2;
					}
					else
					{
						flag = text.dn("RSA SIGN-ONLY");
						if (flag)
						{
							result = 3;
						}
						else
						{
							flag = text.dn("ELGAMAL");
							if (flag)
							{
								result = 16;
							}
							else
							{
								flag = text.dn("DSA");
								if (flag)
								{
									result = 17;
								}
								else
								{
									throw new ConnectionException(109, "Unknown public-key algorithm: " + name + ".");
								}
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Turns a symmetric algorithm name into its id. Null or empty takes the first preferred
		/// symmetric entry, and unknown names fail with error 109.
		/// </summary>
		public static byte ParseSymmetricAlgorithm(string name)
		{
			bool flag = PgpUtil.IsNullOrEmpty(name);
			byte result;
			if (flag)
			{
				result = PgpConstants2.PreferredSymmetricAlgorithms[0];
			}
			else
			{
				TextBuffer2 text = new TextBuffer2();
				text.Set(name);
				text.D();
				flag = text.dn("PLAINTEXT");
				if (flag)
				{
					result = 0;
				}
				else
				{
					flag = text.dn("IDEA");
					if (flag)
					{
						result = 1;
					}
					else
					{
						// Two spellings lead to each of TripleDES and CAST5.
						flag = (text.dn("TRIPLEDES") || text.dn("3DES"));
						if (flag)
						{
							result = 2;
						}
						else
						{
							flag = (text.dn("CAST5") || text.dn("CAST"));
							if (flag)
							{
								result = 3;
							}
							else
							{
								flag = text.dn("BLOWFISH");
								if (flag)
								{
									result = 4;
								}
								else
								{
									flag = text.dn("AES128");
									if (flag)
									{
										result = 7;
									}
									else
									{
										flag = text.dn("AES192");
										if (flag)
										{
											result = 8;
										}
										else
										{
											flag = text.dn("AES256");
											if (flag)
											{
												result = 9;
											}
											else
											{
												flag = text.dn("TWOFISH");
												if (flag)
												{
													result = 10;
												}
												else
												{
													throw new ConnectionException(109, "Unknown symmetric algorithm: " + name + ".");
												}
											}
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
		/// Appends the expiry date only for a positive period. Seconds are scaled by 1000 because
		/// creationTime is in milliseconds. For example, 86400 seconds adds 86,400,000.
		/// </summary>
		public static void AppendExpiration(int seconds, long creationTime, TextBuffer2 output)
		{
			bool flag = seconds > 0;
			if (flag)
			{
				// The long cast comes before the multiply, so large second counts do not overflow
				// int.
				PgpUtil.AppendFormattedDate(creationTime + (long)seconds * 1000L, "dd-MMM-yyyy HH:mm:ss", output);
			}
		}

		/// <summary>
		/// Reads time as milliseconds through FromUnixTime and appends it formatted with
		/// DateTimeHelper.FormatNumericOffset.
		/// </summary>
		public static void AppendFormattedDate(long time, string format, TextBuffer2 output)
		{
			output.Append(DateTimeHelper.FormatNumericOffset(PgpUtil.FromUnixTime(time).GetDateTime(), format));
		}

		/// <summary>
		/// Converts all of data through EncodingHelper.ProcessWithModeFlag and appends the bytes
		/// decoded as text.
		/// </summary>
		public static void AppendBase64(byte[] data, int length, TextBuffer2 output)
		{
			output.Append(EncodingHelper.DecodeBytesToText(EncodingHelper.ProcessWithModeFlag(8, data, true)));
		}

		/// <summary>
		/// Encodes the text with EncodingHelper.EncodeDefault, transforms it with
		/// EncodingHelper.TransformWithKey, and passes the bytes to output.b.
		/// </summary>
		public static void AppendBase64Decoded(string text, TextBuffer2 output)
		{
			output.b(EncodingHelper.TransformWithKey(8, EncodingHelper.EncodeDefault(text)));
		}

		/// <summary>
		/// Display name for a literal data format byte, matched on the character codes 'b', 'l',
		/// 't' and 'u'.
		/// </summary>
		public static string GetLiteralFormatName(int format)
		{
			switch (format)
			{
			case 98:
				return "Binary";
			case 108:
				return "Local";
			case 116:
				return "Text";
			case 117:
				return "UTF8";
			default:
				return "Unsupported Literal Format!!!";
			}
		}

		/// <summary>
		/// Appends a label for each flag bit that is set, separated by commas. For example, flags 3
		/// adds the certifying and signing labels. Bit 64 has no label, so it adds nothing.
		/// </summary>
		public static void AppendKeyFlags(int flags, TextBuffer2 output)
		{
			// The starting length is kept so that only text added by this call counts toward the
			// final step.
			int num = output.GetLength();
			bool flag = (flags & 1) != 0;
			if (flag)
			{
				output.Append("Certifying other Certificates, ");
			}
			flag = ((flags & 2) != 0);
			if (flag)
			{
				output.Append("Signing Emails and Files, ");
			}
			// Bits 4 and 8 share one encryption label, so it is written once even if both are set.
			flag = ((flags & 4) != 0 || (flags & 8) != 0);
			if (flag)
			{
				output.Append("Encrypting Emails and Files, ");
			}
			flag = ((flags & 16) != 0);
			if (flag)
			{
				output.Append("Split Key, ");
			}
			flag = ((flags & 32) != 0);
			if (flag)
			{
				output.Append("Authenticate against Servers, ");
			}
			flag = ((flags & 128) != 0);
			if (flag)
			{
				output.Append("Group Key, ");
			}
			// If anything was added, H is given the length minus 2, the size of the ", " after the
			// last label. Text that was already in output is not affected by the count.
			flag = (output.GetLength() > num);
			if (flag)
			{
				output.H(0, output.GetLength() - 2);
			}
		}

		/// <summary>
		/// Digest size in bits for a hash id. For example, SHA224 (11) gives 224.
		/// SelectHashAlgorithm compares these values with its minimum.
		/// </summary>
		public static int GetHashSize(int algorithm)
		{
			int result;
			switch (algorithm)
			{
			case 1:
				result = 128;
				break;
			case 2:
				result = 160;
				break;
			case 3:
				result = 160;
				break;
			case 8:
				result = 256;
				break;
			case 9:
				result = 384;
				break;
			case 10:
				result = 512;
				break;
			case 11:
				result = 224;
				break;
			default:
				// Unknown ids throw error 126. Because GetHashAlgorithmName has no name for them,
				// the message carries its "Unsupported" text.
				throw new ConnectionException(126, "Unknown hash: " + PgpUtil.GetHashAlgorithmName(algorithm) + ".");
			}
			return result;
		}

		/// <summary>
		/// Name for a hash id, used both for display and as the name passed to
		/// CryptoHelper.CreateHashTransform. Unknown ids give the "Unsupported" text.
		/// </summary>
		public static string GetHashAlgorithmName(int algorithm)
		{
			switch (algorithm)
			{
			case 1:
				return "MD5";
			case 2:
				return "SHA1";
			case 3:
				return "RIPEMD160";
			case 8:
				return "SHA256";
			case 9:
				return "SHA384";
			case 10:
				return "SHA512";
			case 11:
				return "SHA224";
			default:
				break;
			}
			return "Unsupported Hash Algorithm!!!";
		}

		/// <summary>
		/// Name for a public-key id. Besides the ids ParsePublicKeyAlgorithm produces, it also
		/// names 255.
		/// </summary>
		public static string GetPublicKeyAlgorithmName(int algorithm)
		{
			switch (algorithm)
			{
			case 1:
				return "RSA";
			case 2:
				return "RSA Encrypt-Only";
			case 3:
				return "RSA Sign-Only";
			case 17:
				return "DSA";
			case 255:
				return "RSA-Legacy";
			default:
				// ElGamal (16) is matched inside the default branch, and any other id falls
				// through to the "Unsupported" text.
				if (algorithm != 16)
				{
					break;
				}
				return "ElGamal";
			}
			return "Unsupported public-key Algorithm!!!";
		}

		/// <summary>
		/// Turns a compression name into its id. Null or empty takes the first preferred
		/// compression entry, and unknown names fail with error 109.
		/// </summary>
		public static byte ParseCompressionAlgorithm(string name)
		{
			bool flag = PgpUtil.IsNullOrEmpty(name);
			byte result;
			if (flag)
			{
				result = PgpConstants2.PreferredCompressionAlgorithms[0];
			}
			else
			{
				TextBuffer2 text = new TextBuffer2();
				text.Set(name);
				text.D();
				// Both "NONE" and "UNCOMPRESSED" give 0.
				flag = (text.dn("NONE") || text.dn("UNCOMPRESSED"));
				if (flag)
				{
					result = 0;
				}
				else
				{
					flag = text.dn("ZIP");
					if (flag)
					{
						result = 1;
					}
					else
					{
						flag = text.dn("ZLIB");
						if (flag)
						{
							result = 2;
						}
						else
						{
							flag = text.dn("BZIP2");
							if (flag)
							{
								result = 3;
							}
							else
							{
								throw new ConnectionException(109, "Unknown compression algorithm: " + name + ".");
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Display name for a compression id; unknown ids give the "UNKNOWN" text.
		/// </summary>
		public static string GetCompressionName(int algorithm)
		{
			switch (algorithm)
			{
			case 0:
				return "Uncompressed";
			case 1:
				return "ZIP";
			case 2:
				return "ZLIB";
			case 3:
				return "BZip2";
			default:
				return "UNKNOWN Compression Algorithm!!!";
			}
		}

		/// <summary>
		/// Name for a symmetric id, used both for display and as the name CreateSymmetricAlgorithm
		/// passes to CryptoHelper.
		/// </summary>
		public static string GetSymmetricAlgorithmName(int algorithm)
		{
			switch (algorithm)
			{
			case 0:
				return "Plaintext";
			case 1:
				return "IDEA";
			case 2:
				return "TripleDES";
			case 3:
				return "CAST5";
			case 4:
				return "Blowfish";
			case 7:
				return "AES128";
			case 8:
				return "AES192";
			case 9:
				return "AES256";
			case 10:
				return "Twofish";
			default:
				break;
			}
			return "UNKNOWN Symmetric-Key Algorithm!!!";
		}

		/// <summary>
		/// Builds a comma-separated list of names for a preference subpacket: 11 uses symmetric
		/// names, 21 hash names and 22 compression names. For example, bytes {9, 7} under 11 give
		/// "AES256, AES128".
		/// </summary>
		public static string FormatAlgorithmList(int subpacketType, byte[] algorithms)
		{
			TextBuffer2 text = new TextBuffer2();
			// algorithms must not be null, because its Length is read before the subpacket type is
			// checked. An empty array gives "".
			int num = algorithms.Length;
			switch (subpacketType)
			{
			case 11:
				for (int i = 0; i < num; i++)
				{
					text.Append(PgpUtil.GetSymmetricAlgorithmName((int)algorithms[i]));
					text.Append((i == num - 1) ? "" : ", ");
				}
				break;
			default:
				if (subpacketType != 21)
				{
					if (subpacketType != 22)
					{
						// Any other subpacket type returns an empty string without reading the
						// array.
						return "";
					}
					for (int i = 0; i < num; i++)
					{
						text.Append(PgpUtil.GetCompressionName((int)algorithms[i]));
						text.Append((i == num - 1) ? "" : ", ");
					}
				}
				else
				{
					for (int i = 0; i < num; i++)
					{
						text.Append(PgpUtil.GetHashAlgorithmName((int)algorithms[i]));
						text.Append((i == num - 1) ? "" : ", ");
					}
				}
				break;
			}
			return text.GetText() as string;
		}
	

		// The names the packet, key and processor classes call these helpers by.
		public static int SizeFactor { get { return SizeLimitFactor; } set { SizeLimitFactor = value; } }
		/// <summary>
		/// Returns the same array instance as CrcTable, not a copy.
		/// </summary>
		public static int[] CrcValues { get { return CrcTable; } }
		public static string GetVersionText() { return GetVersion(); }
		public static void WriteLog(string text) { Log(text); }
		public static byte[] ReadKeyBytes() { return GetKeyBytes(); }
		public static void WriteKeyBytes(byte[] data, int length) { SetKeyBytes(data, length); }
		public static byte[] ReadIvBytes() { return GetIvBytes(); }
		public static void WriteIvBytes(byte[] data, int length) { SetIvBytes(data, length); }
		public static byte[] ReadDataBytes() { return GetDataBytes(); }
		public static void WriteDataBytes(byte[] data, int length) { SetDataBytes(data, length); }
		public static bool IsFipsMode() { return GetFipsMode(); }
		public static void UseFipsMode(bool value) { SetFipsMode(value); }
		public static void Trim(TextBuffer2 buffer) { TrimBuffer(buffer); }
		public static int ToSeconds(int days) { return DaysToSeconds(days); }
		public static int ToDays(int seconds) { return SecondsToDays(seconds); }
		/// <summary>
		/// UpdateHash and HashUpdate are two names for the same call to HashBlock.
		/// </summary>
		public static void UpdateHash(HashAlgorithm hash, byte[] data, int length) { HashBlock(hash, data, length); }
		public static void HashUpdate(HashAlgorithm hash, byte[] data, int length) { HashBlock(hash, data, length); }
		public static void UpdateHashRange(HashAlgorithm hash, byte[] data, int start, int end) { HashRange(hash, data, start, end); }
		public static void UpdateHashWithDefaults(HashAlgorithm hash, byte[] data, int length) { HashWithDefaults(hash, data, length); }
		public static void FinishHash(HashAlgorithm hash, TextBuffer2 output) { AppendHashResult(hash, output); }
		public static void HashFinal(HashAlgorithm hash, TextBuffer2 output) { AppendHashResult(hash, output); }
		public static HashAlgorithm NewHashAlgorithm(int algorithm) { return CreateHashAlgorithm(algorithm); }
		public static HashAlgorithm Unwrap(HashAlgorithm hash) { return UnwrapHashAlgorithm(hash); }
		public static byte ChooseHashAlgorithm(string publicKeyAlgorithm, int minimumSize, byte hashAlgorithm) { return SelectHashAlgorithm(publicKeyAlgorithm, minimumSize, hashAlgorithm); }
		public static SymmetricAlgorithm NewSymmetricAlgorithm(int algorithm) { return CreateSymmetricAlgorithm(algorithm); }
		public static void ApplyCipherMode(SymmetricAlgorithm algorithm, CipherMode mode) { SetCipherMode(algorithm, mode); }
		public static void SetMode(SymmetricAlgorithm algorithm, CipherMode mode) { SetCipherMode(algorithm, mode); }
		public static void ApplyPaddingMode(SymmetricAlgorithm algorithm, PaddingMode mode) { SetPaddingMode(algorithm, mode); }
		public static void SetPadding(SymmetricAlgorithm algorithm, PaddingMode mode) { SetPaddingMode(algorithm, mode); }
		/// <summary>
		/// SetKey and SetIV forward to SetSymmetricKey and SetSymmetricIv, which pass the whole
		/// data array to CryptoHelper.
		/// </summary>
		public static void SetKey(SymmetricAlgorithm algorithm, byte[] data, int length) { SetSymmetricKey(algorithm, data, length); }
		public static void SetIV(SymmetricAlgorithm algorithm, byte[] data, int length) { SetSymmetricIv(algorithm, data, length); }
		public static int BlockSizeOf(SymmetricAlgorithm algorithm) { return GetBlockSize(algorithm); }
		public static object NewPublicKeyAlgorithm(int algorithm, int keySize) { return CreatePublicKeyAlgorithm(algorithm, keySize); }
		public static byte[] ToUnsignedBytes(BigNumber value) { return GetPublicKeyBytes(value); }
		public static void AddRandomBytes(TextBuffer2 output, int count) { AppendRandomBytes(output, count); }
		public static void FillRandom(TextBuffer2 output, int count) { AppendRandomBytes(output, count); }
		/// <summary>
		/// Returns the GetUnixTimeSeconds value, which comes from UnixTime.ToUnixMillis.
		/// </summary>
		public static long UnixTimeNow() { return GetUnixTimeSeconds(); }
		public static void ComputeChecksum(byte[] data, int length, TextBuffer2 output) { AppendChecksum(data, length, output); }
		public static bool IsUserId(string userId) { return IsValidUserId(userId); }
		public static bool HighBitClear(byte value) { return IsHighBitClear(value); }
		public static int PacketLengthOf(byte header) { return GetPacketLength(header); }
		public static bool LooksLikeFilePath(string path) { return IsFilePath(path); }
		public static void LoadKeyFile(string fileName, TextBuffer2 output) { ReadKeyFile(fileName, output); }
		public static int LengthOf(string text) { return GetStringLength(text); }
		public static void StripLineEndings(TextBuffer2 buffer) { TrimLineEndings(buffer); }
		public static void NormalizeLineEndings(byte[] data, int length, TextBuffer2 output) { ConvertLineEndings(data, length, output); }
		public static void SplitIntoLines(TextBuffer2 input, TextBuffer2 output) { SplitLines(input, output); }
		public static void SplitChunkIntoLines(byte[] data, int length, bool isFinal, TextBuffer2 output, TextBuffer2 remainder) { SplitLinesInto(data, length, isFinal, output, remainder); }
		public static bool IsEmpty(string text) { return IsNullOrEmpty(text); }
		public static string PacketErrorText(int code) { return GetPacketErrorMessage(code); }
		public static string GetErrorMessage(int code) { return GetPacketErrorMessage(code); }
		public static void AddTimeBytes(TextBuffer2 output, long value, int length) { AppendTimeBytes(output, value, length); }
		public static int Crc24(byte[] data, int offset, int length) { return ComputeCrc(data, offset, length); }
		public static void AddBytes(TextBuffer2 output, byte[] data, int offset, int length) { AppendSubArray(output, data, offset, length); }
		public static void AddDecodedText(TextBuffer2 output, string text) { AppendDecodedString(output, text); }
		public static void EncodePassphrase(TextBuffer2 output, string text) { AppendDecodedString(output, text); }
		public static void AddLiteralText(string text, TextBuffer2 output) { AppendLiteralText(text, output); }
		public static bool BitSet(byte value, int bit) { return IsBitSet(value, bit); }
		public static void Copy(byte[] source, int sourceIndex, byte[] destination, int destinationIndex, int length) { CopyBytes(source, sourceIndex, destination, destinationIndex, length); }
		public static int Smaller(int first, int second) { return MinOf(first, second); }
		public static int SymmetricKeySizeOf(int algorithm) { return GetSymmetricKeySize(algorithm); }
		public static int GetKeySize(int algorithm) { return GetSymmetricKeySize(algorithm); }
		public static bool HasByte(byte[] data, int length, byte value) { return ContainsByte(data, length, value); }
		public static bool IsLetterOrDigit(char c) { return IsAlphanumeric(c); }
		public static string PacketTypeName(int tag) { return GetPacketTypeName(tag); }
		public static string SubpacketName(int type) { return GetSubpacketName(type); }
		public static byte HashAlgorithmId(string name) { return ParseHashAlgorithm(name); }
		public static byte SymmetricAlgorithmId(string name) { return ParseSymmetricAlgorithm(name); }
		public static void AddExpiration(int seconds, long creationTime, TextBuffer2 output) { AppendExpiration(seconds, creationTime, output); }
		public static void AddFormattedDate(long time, string format, TextBuffer2 output) { AppendFormattedDate(time, format, output); }
		public static void AddBase64(byte[] data, int length, TextBuffer2 output) { AppendBase64(data, length, output); }
		public static void AppendMpi(byte[] data, int length, TextBuffer2 output) { AppendBase64(data, length, output); }
		public static void AddBase64Decoded(string text, TextBuffer2 output) { AppendBase64Decoded(text, output); }
		public static void AddKeyFlags(int flags, TextBuffer2 output) { AppendKeyFlags(flags, output); }
		public static string HashAlgorithmName(int algorithm) { return GetHashAlgorithmName(algorithm); }
		public static string PublicKeyAlgorithmName(int algorithm) { return GetPublicKeyAlgorithmName(algorithm); }
		public static string GetAlgorithmName(int algorithm) { return GetPublicKeyAlgorithmName(algorithm); }
		public static byte CompressionAlgorithmId(string name) { return ParseCompressionAlgorithm(name); }
		public static string CompressionName(int algorithm) { return GetCompressionName(algorithm); }
		public static string SymmetricAlgorithmName(int algorithm) { return GetSymmetricAlgorithmName(algorithm); }
		/// <summary>
		/// Forwards to FormatAlgorithmList, so the same null-array rule and empty-string result for
		/// other types apply.
		/// </summary>
		public static string AlgorithmListText(int subpacketType, byte[] algorithms) { return FormatAlgorithmList(subpacketType, algorithms); }
	}
}
