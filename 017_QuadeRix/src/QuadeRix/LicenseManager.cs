/*
 * Generates and checks product keys and license blocks, using a base32 text alphabet, 8-byte TEA
 * encryption and a CBC-MAC-style hash built on them. ComputeKeyHash turns a key, optional machine
 * text and 16-byte key material into 12 base32 characters. FormatProductKey, GetEncryptedHostName
 * and BuildLicenseBlock build on that hash, and ValidateKeyHash compares against it.
 * ValidateLicenseKey unhexes a 128-character license, rechecks its stored hash, then branches on
 * the type letter at index 5. Trial letters go on to the date arithmetic in CheckTrialExpiry,
 * which GetRemainingDays repeats. Most byte routines work in place on zero-terminated buffers, so
 * callers must size arrays to hold the terminator and any padding.
 */
using System;
using System.Text; 
using Microsoft.Win32; 

namespace QuadeRix
{
  internal class LicenseManager
	{ 

		public const int ZeroValue		= 0; 
		public const int OneValue	= 1; 
		public const int TwoValue		= 2; 
		public const int ThreeValue		= 3; 
		public const int FourValue		= 4; 

		public const int FiveValue		= 5; 
		public const int SixValue		= 6; 
		public const int SevenValue	= 7; 
		public const int EightValue			= 8; 
		public const int NineValue		= 9; 
		public const int TenValue		= 10; 
		public const int ElevenValue		= 11; 
		public const int TwelveValue		= 12; 
		public const int SeventeenValue		= 17; 
		public const int EighteenValue		= 18; 
		public const int NineteenValue		= 19; 
		public const int TwentyValue	= 20; 
		public const int TwentyTwoValue			= 22; 
		public const int TwentyThreeValue			= 23; 
		public const int TwentyFourValue		= 24; 
		public const int TwentyFiveValue		= 25; 

		/// <summary>
		/// Format templates; every placeholder index needs a matching argument, so
		/// NotActivatedMessage, TrialExpiredMessage and NoLicenseMessage need five arguments and
		/// NoLicenseFoundPathsMessage needs seven.
		/// </summary>
		public const string NotActivatedMessage	= "This system contains a license for {0} that has been installed but not activated.  You must run setup in order to activate the license on this system [code: {3} nodeid: {4}]."; 
		public const string TrialExpiredMessage	= "This system contains a trial license for {0} that has expired.  Please visit {1} or email {2} for information on purchasing a license or extending your trial [code: {3} nodeid: {4}]."; 
		public const string NoLicenseMessage	= "Could not find a valid license for using {0} on this system.  To obtain a trial license, please visit {1} or email {2} [code: {3} nodeid: {4}]."; 
		public const string BetaExpiredMessage	= "The beta version of {0} used by this application has expired.\nPlease visit {1} for an updated version.";

		public const string RegistryErrorMessage		= "Error reading registry: {0}"; 

		public const string NoLicenseFoundPathsMessage		= "Could not find a valid license for using {0} on this system.  To obtain a trial license, please visit {1} or email {2} [code: {3} nodeid: {4}]." +
			"If you believe you already have a license, please check the following path(s):{5}, {6}."; 

		public const string ProductKeyRequiredMessage 	= "You must enter a valid Product Key in order to continue."; 
		public const string InvalidProductKeyMessage	= "Invalid product key [code: {0} nodeid: {1}]."; 
		public const string UserInputErrorMessage	= "Error validating user input: {0}"; 
		public const string ContactSupportMessage 		= "Contact {0} for further help."; 
		public const string DownloadErrorMessage	= "Error downloading license: {0}"; 
		public const string ManualActivationMessage	= "\r\nPlease try to activate manually by going to:"; 	

		public const string VerificationFailedMessage		= "License verification failed [code: {0}]. Please try again."; 
		public const string JdbcJarNotFoundMessage	= "Could not find {0}.jdbc.{1}.jar."; 
		public const string LicenseCheckFailedMessage	= "The license check failed for the following reason: {0}, code: {1}"; 
		public const string SystemVersionErrorMessage		= "Failed to get system version information. [code: {0} nodeid: {1}]"; 
		/// <summary>
		/// Uses {0} and {2} but not {1}, so String.Format still needs at least three arguments.
		/// </summary>
		public const string EvaluationMessage = 
			"This application uses an evaluation version of the {0}. " +
			"You may test it for a period of 30 days as specified " + 
			"in the Licensing Agreement. Further use requires a license. " +
			"For more information, please visit {2}."; 

		/// <summary>
		/// References {1} and {2} without {0}, so three arguments are still required.
		/// </summary>
		public const string ServerOsLicenseMessage = "This license can not be used in a Server Operating System [code: {1} nodeid: {2}]"; 
		public const string InstallSucceededMessage	= "License installation succeeded."; 

  public static string BytesToString(byte [] data, int start, int length)
  {
    return Encoding.UTF8.GetString(data, start, length);
  }

  public static byte [] StringToBytes(string data)
  {
    return Encoding.UTF8.GetBytes(data);
  } 

  public static void CopyBytes(byte[] src, 
                               int srcOffset,
                               byte[] dst,
                               int dstOffset,
                               int length)
  {
    Array.Copy(src, srcOffset, dst, dstOffset, length);
  }

  /// <summary>
  /// Appends '\0' because CleanBase32Input scans until a zero byte; without it the scan would run
  /// off the array. For example, "ab-c1" becomes "ABC1".
  /// </summary>
  public static string DecodeLicenseString(string @string)
  {
    byte [] data = StringToBytes(@string + '\0');
    int i = CleanBase32Input(data, 0);
    return BytesToString(data, 0, i);
  } 

		/// <summary>
		/// Compares the raw byte, so lowercase type letters are rejected.
		/// </summary>
		public static bool IsValidLicenseCode(byte c)
		{
			switch ((char) c)
			{
				case 'A': 
				case 'B': 
				case 'C': 
				case 'M': 
				case 'X': 
				case 'Y': 
				case 'S': 
				case 'T': 
				case 'P': 
					return true; 
				default: 
					return false; 
			}
		}

		public static bool IsSpecialCode(byte c)
		{
			return c == (byte) 'X' || c == (byte) 'Y'; 
		}

		public static bool IsCodeP(byte c)
		{
			return c == (byte) 'P'; 
		}

		public static bool IsCodeABC(byte c)
		{
			switch ((char) c)
			{
				case 'A': 
				case 'B': 
				case 'C': 
					return true; 
				default: 
					return false; 
			}
		}

		public static bool IsCodeCT(byte c)
		{
			return c == (byte) 'C' || c == (byte) 'T'; 
		}

		public static bool IsCodeB(byte c)
		{
			return c == (byte) 'B'; 
		}

		internal static void TeaEncrypt(uint [] v, uint [] k)
		{
			uint y = v [0];
			uint z = v [1];
			uint sum = 0;
			// Each round adds delta to sum, and the 32 rounds interleave updates of the two halves
			// using all four key words.
			uint delta = 0x9e3779b9;
			uint n = 32;

			while (((n--) != 0)) {
				sum += delta;
				y += ((z << 4) + k [0]) ^ (z + sum) ^ ((z >> 5) + k [1]);
				z += ((y << 4) + k [2]) ^ (y + sum) ^ ((y >> 5) + k [3]);
			}

			v [0] = y;
			v [1] = z;
		}


		internal static void TeaDecrypt(uint [] v, uint [] k)
		{
			uint y = v [0];
			uint z = v [1];
			uint sum = 0;
			uint delta = 0x9e3779b9;
			uint n = 32;

			// delta << 5 equals 32 * delta modulo 2^32, the sum reached after the 32 encryption
			// rounds, so the rounds are undone in reverse order.
			sum = delta << 5;
			while (((n--) != 0)) {
				z -= ((y << 4) + k [2]) ^ (y + sum) ^ ((y >> 5) + k [3]);
				y -= ((z << 4) + k [0]) ^ (z + sum) ^ ((z >> 5) + k [1]);
				sum -= delta;
			}

			v [0] = y;
			v [1] = z;
		}



		//little endian.
		internal static uint ReadUInt32(byte [] data, int start)
		{
			// Assembles the four bytes from the highest address down, so bytes 01 02 03 04 yield
			// 0x04030201.
			uint ret = ((uint) data [start + 3]) & (uint) 0xff;
			ret = (ret * 256) + (((uint) data [start + 2]) & (uint) 0xff);
			ret = (ret * 256) + (((uint) data [start + 1]) & (uint) 0xff);
			ret = (ret * 256) + (((uint) data [start]) & (uint) 0xff);
			return ret;
		}

		internal static void WriteUInt32(uint i, byte[] buff, int begin)
		{
			buff[begin++] = (byte) i;
			buff[begin++] = (byte) ((i >> 8) & (uint) 0xff);
			buff[begin++] = (byte) ((i >> 16) & (uint) 0xff);
			buff[begin++] = (byte) ((i >> 24) & (uint) 0xff);
		}

		internal static void TeaDecryptBlock(byte [] data_buf, int buf_ofs, byte[] key_buf)
		{
			// Loads two little-endian data words and four key words, so key_buf must hold at least
			// 16 bytes and data_buf 8 bytes from buf_ofs.
			uint [] buf = new uint [2];
			uint [] _key_buf = new uint [4];

		    int i;
		    for (i = 0; i < 2; i++) {
				buf[i] = ReadUInt32(data_buf, buf_ofs + (i * 4));
		    }
		    for (i = 0; i < 4; i++) {
				_key_buf[i] = ReadUInt32(key_buf, i * 4);
		    }

		    TeaDecrypt(buf, _key_buf);

		    for (i = 0; i < 2; i++) {
				WriteUInt32(buf[i], data_buf, buf_ofs + (i * 4));
		    }
		}

		internal static void TeaEncryptBlock(byte [] data_buf, int buf_ofs, byte[] key_buf)
		{
				uint [] buf = new uint [2];
				uint [] _key_buf = new uint [4];

				int i;

			for (i = 0; i < 2; i++) {
		    	buf[i] = ReadUInt32(data_buf, buf_ofs + (i * 4));
			}

			for (i = 0; i < 4; i++) {
		    	_key_buf[i] = ReadUInt32(key_buf, buf_ofs + (i * 4));
			}
			TeaEncrypt(buf, _key_buf);

			for (i = 0; i < 2; i++) {
		    	WriteUInt32(buf[i], data_buf, i * 4);
			}
		}

                // base32 conversion routines
		internal static void PackBits(byte[] p, int x)
		{
			// Moves x bits from 8-bit bytes into 5-bit digits in the same buffer, walking from the
			// top bit down. When i%5 is 0 the digit's last bit has been set, so masking with 0x1f
			// clears leftover high bits.
			int i = x-1;
			while (i >= 0) {
				if ((p[i / 8] & (1 << (i%8))) != 0) {
					p[i/5] |= (byte)(1 << (i%5));
				} else {
					p[i/5] &= (byte) ~(1 << (i%5));
				}
				if (i%5 == 0) {
					p[i / 5] &= 0x1f;
				}
				i--;
			}
		}

		internal static void UnpackBits(byte[] p, int x)
		{
			// Reverses PackBits, walking upward because destination byte i/8 never lies past
			// source digit i/5.
			int i = 0;
			while (i < x) {
				if ((p[i/5] & (1 << (i%5))) != 0) {
					p[i/8] |= (byte)(1 << (i%8));
				} else {
					p[i/8] &= (byte) ~(1 << (i%8));
				}
				i++;
			}
		}

		/// <summary>
		/// The 32 symbols omit I, L, O and Q; FromBase32Char folds those letters onto 1 and 0.
		/// </summary>
		internal static byte [] Base32Alphabet = { 
			(byte) '0', (byte) '1', (byte) '2', (byte) '3', (byte) '4', 
			(byte) '5', (byte) '6', (byte) '7', (byte) '8', (byte) '9', 
			(byte) 'A', (byte) 'B', (byte) 'C', (byte) 'D', (byte) 'E', 
			(byte) 'F', (byte) 'G', (byte) 'H', (byte) 'J', (byte) 'K', 
			(byte) 'M', (byte) 'N', (byte) 'P', (byte) 'R', (byte) 'S', 
			(byte) 'T', (byte) 'U', (byte) 'V', (byte) 'W', (byte) 'X', 
			(byte) 'Y', (byte) 'Z' 
		}; 

		internal static byte ToBase32Char(byte c)
		{
			byte t = c; 
			// The index is a byte and so never negative; 10 maps to 'A' and 33 wraps to '1'.
			byte v = Base32Alphabet[t%32]; // t has to be positive.. 
			return v; 
		} 

		internal static sbyte FromBase32Char(byte c)
		{
			sbyte idx; 

			// Folds lowercase to uppercase first so 'l' and 'o' also reach the look-alike mapping
			// below.
			if ((c >= 'a') && (c <= 'z'))
				c -= 32; 

			if (c == 'I')
				c = (byte) '1'; 
			if (c == 'L')
				c = (byte) '1'; 
			if (c == 'O')
				c = (byte) '0'; 
			if (c == 'Q')
				c = (byte) '0'; 

			for (idx = 0; idx < 32; idx ++)
			{
				if (c == Base32Alphabet[(int) idx])
					return idx; 
			}

			return -1; 
		} 

		internal static byte ToUpperAscii(byte c)
		{
			if ((c >= 'a') && (c <= 'z')) c -= 32; 
			return c; 
		} 

                // remove any string inferiotiy to the license, 
		protected internal static int CleanBase32Input(byte[] data, int start)
		{
			// Compacts the zero-terminated text in place from start, dropping bytes outside the
			// alphabet and rewriting the rest in canonical form. The tail is then zero-filled, and
			// the kept count is returned. A terminating zero must exist in the array.
			int next = start, nextToWrite = start; 
			while (data[next] != 0)
			{
				sbyte ret = FromBase32Char((byte) data[next]); 
				if (ret != -1)
				{
					data[nextToWrite++] = ToBase32Char((byte) ret); 
				} 
				else
				{
					data[next] = 0; 
				} 
				next++; // move current pointer; 
			} 

			// Clears the gap left by dropped characters so the result stays zero-terminated.
			for (int i = nextToWrite; i < next; i++)
			{
				data[i] = 0; // zeroing the string 
			} 
			return nextToWrite - start; 
		} 


		internal static byte[] PackBase32(byte[] p, int s)
		{
			while (s % 5 != 0) p[s++] = 0;
			p[s] = 0; 
			int end = s / 5 * 8;
			byte[] buf = new byte[end+1];
			for (int i = 0; i < s; i++) buf[i] = p[i];
			PackBits(buf, s * 8);
			for (int i = 0; i < end; i++) buf[i] = ToBase32Char(buf[i]);
			buf[end] = 0;
			return buf;
		}

		/// <summary>
		/// Pads the cleaned text with '0' to a multiple of eight characters, converts them to digit
		/// values and unpacks them to bytes. Eight characters yield five bytes, the returned
		/// length.
		/// </summary>
		internal static int ConvertBase32Text(byte[] p)
		{
			int i = CleanBase32Input(p, 0);
			while (i % 8 != 0) p[i++] = (byte) '0';

			for (int j = 0; j < i; j++) p [j] = (byte) FromBase32Char(p [j]);
			int s = i / 8 * 5;
			UnpackBits(p, i * 5);
			return s;
		}



		protected internal static void AddDigits(byte[] data, byte num1, byte num2)
		{
			for (int i = 0; i < 16; i++)
			{
				// Adds the digit values of both characters to each of the first 16 bytes, wrapping
				// modulo 256; '3' and '4' add 7.
				data [i] = (byte)(data [i] + (num1 - 48) + (num2 - 48)); 
			} 
		} 


		internal static byte[] ComputeCbcMac(byte[] vendor, byte[] machine, byte[] md)
		{
			// The 301-byte work buffer starts zeroed, so a vendor shorter than 301 bytes stays
			// terminated for CleanBase32Input.
			byte[] fake_buf = new byte[301];
			// Only the first 8 bytes carry the MAC; the spare zero bytes give PackBase32 room to
			// pad to 10 bytes plus a terminator.
			byte[] response = new byte[12 + 2];

			CopyBytes(vendor, 0, fake_buf, 0, vendor.Length); 
			int len2 = CleanBase32Input(fake_buf, 0); 
			// An empty cleaned vendor returns the all-zero response without encryption.
			if (len2 == 0) 
			{
				return response; 
			} 
			else if ((machine != null) && (machine.Length > 0)) 
			{
				// Keeps '*' as a separator; the later clean starts after it. Machine bytes are
				// copied until a zero, their length, or the buffer's last byte.
				fake_buf[len2++] = (byte)'*'; 
				int iii; 
				for (iii = len2; (fake_buf.Length - 1 > iii) && ((iii - len2 < machine.Length)) && (machine[iii-len2] != 0); iii++) 
				{ 
					fake_buf[iii] = machine[iii-len2]; 
				} 
				fake_buf[iii] = (byte) '\0'; 
				len2 += CleanBase32Input(fake_buf, len2);
			} 

			// Zero-pads to whole 8-byte blocks.
			while ((len2 % 8) != 0) 
			{
				fake_buf[len2++] = (byte) '\0';
			}

			for (int ii = 0; ii < len2 / 8; ii++)
			{
				for (int i = 0; i < 8; i++)
				{
					// Each block is XORed into the running 8-byte state, which is then encrypted
					// with md as the key. The final state therefore depends on every block in
					// order.
					response[i] ^= fake_buf[8 * ii + i]; 
				} 

				// this is in the for loop on purpose..
				TeaEncryptBlock(response, 0, md); 
			} 
			return response; 
		} 

		internal static byte[] ComputeKeyHash(byte[] vendor, byte[] machine, byte[] md)
		{
			byte[] response = ComputeCbcMac(vendor, machine, md); 
			response = PackBase32(response, 8);
			// Cuts the 16 packed characters to 12.
			response[12] = (byte) 0; 
			return response; 
		}


		internal static String FormatProductKey(byte[] vendor, byte[] machine, byte[] md)
		{
			byte[] response = ComputeKeyHash(vendor, machine, md);
			// Shifts from the highest index down so no character is overwritten before it is
			// moved. The 12 characters become groups of four split by dashes, 14 characters in
			// all.
			response[13] = response[11];
			response[12]  = response[10];
			response[11]  = response[9];
			response[10]  = response[8];
			response[9]  = (byte) '-';
			response[8]  = response[7];
			response[7]  = response[6];
			response[6]  = response[5];
			response[5]  = response[4];
			response[4]  = (byte) '-';

			return BytesToString(response, 0, 14);
		} 

                // ValidateKeyHash returns an 'error code' - 0 means the key is VALID!! 
		public static int ValidateKeyHash(byte[] vendor, byte[] machine, byte[] checkString, byte[] md)
		{
			// The check text is copied until its first zero and cleaned, so it may carry dashes or
			// lowercase; it must fit in 30 bytes plus terminator.
			byte[] hackVendor = new byte[31]; 

			int i = 0; 
			for (i = 0; (i < checkString.Length) && (checkString [i] != 0); i++)
			{ 
				hackVendor [i] = checkString[i]; 
			} 
			hackVendor [i] = 0; 
			CleanBase32Input(hackVendor, 0); 

			byte[] goodCheck = ComputeKeyHash(vendor, machine, md);
			int matches = 1; 

			// A check of up to six characters is compared against the first six hash characters; a
			// longer one is compared against all twelve.
			for (i = 0; i < ((hackVendor[6] == 0) ? 6 : 12); i++) 
			{
				if (hackVendor[i] != 0) 
				{
					matches = 0; 
				} 

				if (hackVendor[i] == 0) 
				{
					return 1; // no vendor
				} 

				if (hackVendor[i] != goodCheck[i]) 
				{
					return 2; // checksum Mismatch 
				}
			} 

			// Text beyond twelve characters is refused with code 3.
			if (hackVendor[12] != 0) 
			{
				return 3; // chopped string
			} 

			if (matches != 0) 
			{
				return 4; 
			} 
	
			return 0; // works 
       	} 

		public static String GetHostName()
		{
			// The cluster lookup has its own catch, so a registry failure keeps the plain machine
			// name. Only a failure reading the machine name returns the fixed fallback.
			String returnString = ""; 
			try
			{
				returnString = Environment.MachineName; 

				try
				{
					String clusterName = Environment.GetEnvironmentVariable("_CLUSTER_NETWORK_NAME_"); 
					if ((clusterName != null) && (clusterName.Length > 0)) {
						returnString = (String) Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters").GetValue("NV Hostname"); 
					} 
				}
				catch
				{
				}
			}
			catch
			{
				return "00000000"; 
			}
			return GetEncryptedHostName(returnString); 
		} 

		public static String GetEncryptedHostName(String @string)
		{
			// Places 'A' before the name bytes in a zeroed 100-byte buffer and hashes it with a
			// fixed 16-byte key and no machine part. It returns the first 8 of the 12 hash
			// characters.
			byte[] md = new byte[100];
			byte[] data = StringToBytes(@string); 
			CopyBytes(data, 0, md, 1, data.Length); 
			md[0] = (byte) 'A'; 

			byte[] encmd5 = {(byte)'K', (byte)'E', (byte)'Y', (byte)'_', (byte)'P', 
				(byte)'L', (byte)'A', (byte)'C', (byte)'E', (byte)'H', (byte)'O', 
				(byte)'L', (byte)'D', (byte)'E', (byte)'R', (byte)'_'}; 

			byte[] hash = ComputeKeyHash(md, new byte[0], encmd5); //8 bytes

			return BytesToString(hash, 0, 8); 
		} 

		public static byte[] ToHexBytes(byte[] hexString, int hexCount)
		{
			byte[] hexChar = {(byte)'0', (byte)'1', (byte)'2', (byte)'3', 
				(byte)'4', (byte)'5', (byte)'6', (byte)'7', (byte)'8', (byte)'9', 
				(byte)'A', (byte)'B', (byte)'C', (byte)'D', (byte)'E', (byte)'F'};

			// Expands in place right to left so byte i is read before positions 2i and 2i+1
			// overwrite it; 0x3F becomes "3F". The array needs 2*hexCount bytes.
			for (int i = hexCount-1; i >= 0; i--) { 
				byte b = hexString [i]; 
				hexString[2 * i + 1] = hexChar [b & 0x0f]; 
				b >>= 4; 
				hexString[2 * i] = hexChar [b]; 
			}
			return hexString;
		} 

		public static byte[] FromHexBytes(byte[] hexStr, int hexCount) 
		{
      int i;
			// Decodes pairs left to right, since target i never passes the pair at 2i. Only
			// uppercase hex is accepted; any other character zeroes the first hexCount bytes,
			// which callers detect through a zero first byte.
			for (i = 0; i < hexCount/2; i++) {
				byte b = hexStr [2 * i]; 
				if (b >= (byte) '0' && b <= (byte) '9')
				{ 
					  hexStr [i] = (byte) ((b - (byte) '0') << 4); 
				} 
				else if (b >= (byte) 'A' && b <= (byte) 'F')
				{ 
					hexStr [i] = (byte) ((b - (byte) 'A' + 0xa) << 4); 
				}
        else
				{ 
        	for (i = 0; i < hexCount; i++) 
					{
						hexStr[i] = 0;
					}
	        return(hexStr);
    	  }
				
				b = hexStr [2 * i + 1]; 
				if (b >= (byte) '0' && b <= (byte) '9') 
				{ 
					hexStr [i] += (byte) (b - (byte) '0'); 
				} 
				else if (b >= (byte) 'A' && b <= (byte) 'F') 
				{ 
					hexStr [i] += (byte) (b - (byte) 'A' + 0xa); 
				} 
        else
				{ 
        	for (i = 0; i < hexCount; i++) 
					{
						hexStr[i] = 0;
					}
	        return(hexStr);
    	  }
			}
			return hexStr;
		} 

		public static byte[] BuildLicenseBlock(byte[] preLic, byte[] key, byte[] machineName, byte[] md) 
		{
			byte[] tObj; 
			int i;
			if (preLic != null) 
			{ 
				// Clearing the first byte makes an empty key return an empty block.
				preLic[0] = 0; 
			} 

			CleanBase32Input(key, 0); 

			if (key[0] == 0) 
			{ 
				return preLic; 
			} 

			tObj = ComputeKeyHash(key, machineName, md); 
			// Layout before hex encoding: key characters 0-39, machine text 40-47, hash 50-61. The
			// resulting 128 hex characters need preLic of at least 129 bytes, key at least 40, and
			// machineName at least 8.
			for (i = 0; i < 40; i++) preLic[i] = key[i];				
			for (i = 40; i < 48; i++) preLic[i] = machineName[i - 40];
			for (i = 50; i < 62; i++) preLic[i] = tObj[i - 50];

			preLic = ToHexBytes(preLic, 64); 
			preLic[128] = 0; 
			return preLic; 
		} 

		public static byte[] BuildLicense(byte[] prelic, byte[] key, byte[] md) 
		{
			byte[] mname = StringToBytes(GetHostName()); 
			return BuildLicenseBlock(prelic, key, mname, md); 
		} 

		public static int ValidateLicenseKey(byte[] lic, byte[] key, int prod) 
		{
			int i;
			if (lic == null) 
			{ 
				return 17; // can't lookup key
			} 

			// Needs 128 hex characters plus one more byte; shorter input returns 17.
			int keyLen = lic.Length - 1; 
			if (keyLen < 128)
			{ 
				return 17; // can't lookup key
			} 

			// After unhexing, byte 64 is zeroed so later cleaning stops at the 64 decoded bytes.
			lic = FromHexBytes(lic, 128);
			lic[64] = 0; 

			// FromHexBytes zeroes the buffer on a bad digit, so a zero first byte also catches
			// unhex failure.
			if (lic[0] == 0) 
			{ 
				return 18; // can't unhex
			} 

			byte[] tKey = new byte[40]; 
			byte[] tReal = new byte[9]; 
			byte[] tNode = new byte[16]; 

			for (i = 0; i < 40; i++) tKey[i] = lic[i];
			for (i = 40; i < 49; i++) tReal[i - 40] = lic[i];
			for (i = 50; i < 62; i++) tNode[i - 50] = lic[i];

			// Recomputes the hash of the stored key and machine text with key as the key material,
			// and compares it to the stored hash; any nonzero code is returned as is.
			int machine_name_check = ValidateKeyHash(tKey, tReal, tNode, key); 

			if (machine_name_check != 0) 
			{ 
				return machine_name_check; // couldn't validate key
			} 

			// lic[5] is upper-cased here but read raw in CheckTrialExpiry.
			char type = (char) ToUpperAscii(lic[5]); 
			switch (type)
			{
				case 'A': 
				case 'B': 
					byte[] theKey = new byte[41]; 
					CopyBytes(lic,0,theKey, 0, 40); 
					theKey[40] = 0; 
					CleanBase32Input(theKey, 0); 
					// A and B keys whose cleaned text equals this value return 24; others pass
					// with 0.
					if (BytesToString(theKey, 0, theKey.Length - 1).Equals("N1RN1R"))
					{ 
						return 24; // invalid key
					} 
					return machine_name_check; 
				case 'X': 
				case 'Y': 
					// Trial types are bound to the host; the stored machine text at 40-47 must
					// equal this host's 8-character hash, else 20.
					byte[] tmp = StringToBytes(GetHostName()); 
					for (i = 0; i < 8; i++) 
					{
						if (tmp[i] != lic[40 + i])
						{
							return 20;  // can't find real key.
						}
					}
					return CheckTrialExpiry(lic); 
				case 'Z': 
					return 19; 
				case 'C': 
					if (prod == 0) 
					{
						return machine_name_check; 
					} 
					// The product number comes from digits 6-7; "07" gives 7. A prod of 0 skips
					// the check.
					if (prod != ((10 * (lic[6] - '0')) + (lic[7] - '0'))) 
					{
						return 11; // not correct product
					}
					return 0; 
			} 
			return 10; // Unknown type. Invalid License
		} 


		public static int CheckTrialExpiry(byte[] lic)
		{
			// Forces a terminator at the last byte so cleaning cannot run past the array.
			lic [lic.Length - 1] = (byte) '\0'; 
			CleanBase32Input(lic, 0); 
			if (IsSpecialCode(lic[5]) || lic[5] == (byte) 'Z' || lic[5] == (byte) 'Y')
			{
				// định dạng yymmdd
				int lp;
				// The digits read here are month at 6-7, day at 8-9, two-digit year at 10-11 and
				// period in days at 12-13. 'Y' multiplies the period by ten.
				lp = (10 * (lic[12] - '0')) + (lic [13] - '0');
				if (lic[5] == (byte) 'Y')
				{
					lp = 10 * lp;
				}

				DateTime tm = DateTime.Now; 

				// number of days since 2000.
				int tf = (365 * (tm.Year - 2000)) + (30 * tm.Month) + tm.Day; 
				int td = (365 * ((10 * (lic[10] - '0')) + (lic[11] - '0'))) + (30 * ((10 * (lic[6] - '0')) + (lic[7] - '0'))) + ((10 * (lic[8] - '0')) + (lic[9] - '0')); 
				if (tf > (td + lp))
				{
					return 9; // expired key
				} 
				else if (tf < (td - lp))
				{
					// Returns 12 when today is more than one period before the start.
					return 12; // illegal setup time
				}
			}

			return 0; // normal key
		} 
		


		/// <summary>
		/// Decodes the same fields as CheckTrialExpiry and returns the days left. Non-trial types,
		/// expired licenses and dates before the start return 0.
		/// </summary>
		public static int GetRemainingDays(byte[] lic_s)
		{
			lic_s [lic_s.Length - 1] = (byte) '\0'; 
			CleanBase32Input(lic_s, 0); 
			if ( IsSpecialCode(lic_s[5]) || lic_s[5] == (byte) 'Z' || lic_s[5] == (byte) 'Y')
			{
				// formart yymmdd
				int la;
				la = (10 * (lic_s[12] - '0')) + (lic_s [13] - '0');
				if (lic_s[5] == (byte) 'Y')
				{
					la = 10 * la;
				} 

				DateTime tm = DateTime.Now; 

				// number of days since 2000.
				int tf = (365 * (tm.Year - 2000)) + (30 * tm.Month) + tm.Day; 
				int td = (365 * ((10 * (lic_s[10] - '0')) + (lic_s[11] - '0'))) + (30 * ((10 * (lic_s[6] - '0')) + (lic_s[7] - '0'))) + ((10 * (lic_s[8] - '0')) + (lic_s[9] - '0')); 

				if (tf <= (td + la))
				{
					if (tf >= td)
					{
    					// With td 8865, period 30 and tf 8880, returns 15.
    					return (td + la - tf); 
					}
					else
					{
						return 0;
					}
				}
			}
			return 0;
		}


		public static bool IsServerOperatingSystem(String result)
		{
			// True only for the edition codes "SRRF" and "1SRV".
			String productOp = GetEditionCode(result);
			bool isNTError = productOp.Equals("SRRF") || productOp.Equals("1SRV");
			return isNTError;
		}

		public static String GetEditionCode(String result)
		{
			// Reads four characters from index 6, or from 12 when the text has 'S' or 'Z' at 6
			// followed by 'U'. Text too short for four characters yields "".
			int start = 6;
			int resultLen = result.Length; 
			if (resultLen > 6)
			{
				if (result[6]==(byte)'S' || result[6]==(byte)'Z')
				{ 	
   					if (result[7]==(byte)'U')
					start = 12;
				} 
			} 
			String productOp = "";
			if (resultLen >= start + 4)
			{
				productOp = TextCodec.Substring(result, start, start+4); 
			}

			if (productOp.Equals("ENT"))
			{
				productOp = "ENT"; 
			} 
			else if (productOp.Equals("STD"))
			{
				productOp = "STD"; 
			} 
			else if ((productOp.Equals("PRO")) || (productOp.Equals("PR0")))
			{
				productOp = "PRO"; 
			} 
			else if (productOp.Equals("S1TE"))
			{
				productOp = "SITE"; 
			} 
			return productOp; 
		} 

		}

}
