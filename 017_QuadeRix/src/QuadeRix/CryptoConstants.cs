/*
 * Reads per-user proxy settings from the Internet Settings registry key and splits each
 * ';'-separated server into scheme, host and port. It also holds a MutableMagnitude subclass with
 * an integer factor, and a table of numeric and object identifier constants. Alongside them are
 * helpers that unpack RSA key parts from a binary key blob or a BER structure, a wrapper that owns
 * a native CSP context and key handle, and a set of connection option defaults. Proxy lookups
 * re-read the registry on every call, so nothing is cached between GetProxyUrl and GetProxyPort. A
 * CryptoKeyContext must acquire a context before keys are fetched, generated or imported.
 */
using System;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using nsoftware.Sys.Internal.Public;

namespace QuadeRix
{
	internal sealed class ProxyHelper
	{
		/// <summary>
		/// Subkey path under HKEY_CURRENT_USER, used for both the ProxyEnable and the ProxyServer
		/// reads.
		/// </summary>
		const string InternetSettingsKey = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";

		/// <summary>
		/// Gives the Host of the entry FindProxyForHost picks for a, or "" when it returns null.
		/// </summary>
		internal static string GetProxyUrl(string a)
		{
			object obj = FindProxyForHost(a);
			
			IConvertible L = (obj is ProxyEntry ? (obj as ProxyEntry).Host : "");
			
			return L as string;
		}
		
		/// <summary>
		/// Gives 0 both when no entry matches and when the matching entry had no port or an
		/// unparsable one, so callers can't tell these cases apart.
		/// </summary>
		internal static int GetProxyPort(string a)
		{
			object obj = FindProxyForHost(a);
			
			int num = (obj != null ? ((ProxyEntry)obj).Port : 0);
			
			return num;
		}
		
		/// <summary>
		/// Any exception raised while reading value c under subkey b becomes "", so a failed read
		/// looks the same to callers as an empty value.
		/// </summary>
		private static string ReadRegistryString(Microsoft.Win32.RegistryKey a, string b, string c)
		{
			object na;
			
			try
			{
				na = EdiHelpers.FormatAsString<object>(RegistryValueGetter.N<string, Microsoft.Win32.RegistryKey>(RegistrySubKeyOpener.j<string, Microsoft.Win32.RegistryKey>(a, b, 'Ŷ', 326), c, '\u0017', '\u0007'), '#', 101);
			}
			catch
			{
				na = "";
			}
			
			return na as string;
		}
		
		private static string[] GetProxyServers()
		{
			object na;
			
			// When ProxyEnable matches "0", no server string is read and the list is empty.
			bool Z7 = !(TextHelper2.Matches<string, string>(ReadRegistryString(Microsoft.Win32.Registry.CurrentUser, InternetSettingsKey, "ProxyEnable"), "0", 11, 60));
			
			if (!Z7)
			{
				na = new string[0];
			}
			else
			{
				// A failed ProxyServer read returns "", and Split turns that into one empty
				// element, so the result then has one entry, not zero.
				na = ReadRegistryString(Microsoft.Win32.Registry.CurrentUser, InternetSettingsKey, "ProxyServer").Split(new char[] { ';' });
			}
			
			return na as string[];
		}
		
		/// <summary>
		/// Returns the first entry whose Scheme matches the transformed argument, in the order the
		/// entries appear in ProxyServer, or null when proxying is off or nothing matches.
		/// </summary>
		internal static ProxyEntry FindProxyForHost(string a)
		{
			string[] texts = GetProxyServers();
			
			// Only the argument is passed through EncodeValue here; an entry built without '='
			// keeps the literal "http" scheme, untransformed.
			a = TransferEventsBase.EncodeValue<string>(a, 'Ǟ', 453);
			
			foreach (string ia in (texts as string[]))
			{
				ProxyEntry hI = new ProxyEntry(ia);
				
				bool Z8 = TextHelper2.Matches<string, string>(a, hI.Scheme, 654, 697);
				
				if (Z8)
				{
					return hI;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Builds one entry for every segment with no filtering, so a trailing ';' or an empty
		/// ProxyServer still yields an entry with empty text.
		/// </summary>
		internal static ProxyEntry[] GetAllProxies()
		{
			string[] texts = GetProxyServers();
			
			ProxyEntry[] hIs = new ProxyEntry[texts.Length];
			
			for (int i = 0; i < texts.Length; i++)
			{
				hIs[i] = new ProxyEntry(texts[i]);
			}
			
			return hIs as ProxyEntry[];
		}
		
		/// <summary>
		/// With LayoutKind.Auto the runtime may reorder the three fields, so nothing should depend
		/// on their order in memory.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		internal struct Triple
		{
			internal uint First;
			internal uint Second;
			internal uint Third;
		}
	}
	
	/// <summary>
	/// One proxy server segment, in either "scheme=host:port" or "host:port" form; Port stays 0
	/// unless a port parses.
	/// </summary>
	internal sealed class ProxyEntry
	{
		internal string Scheme;
		
		internal string Host;
		
		internal int Port;
		
		internal ProxyEntry(string a)
		{
			// A result of -1 means the text has no '=' and the scheme defaults to "http".
			int num = SocketSupport.IndexOfChar<string>(a, '=', 567, 625);
			
			Scheme = (num == -1 ? "http" : TransferEventsBase.EncodeValue<string>(MonthNameProvider.SubstringOf<string>(a, 0, num, 194, 148), 'ʞ', 645));
			
			// Adding 1 makes the start 0 when there was no '=' and the character after '='
			// otherwise, so the ':' search always begins at the host. For "https=proxy:8080", '='
			// sits at 5, the search starts at 6, ':' is found at 11, Host is "proxy" and Port is
			// 8080.
			int num2 = SearchHelper.FindIndex<string>(a, ':', num += 1, 1008, 936);
			
			bool Z9 = !(num2 == -1);
			
			if (!Z9)
			{
				// With no ':' everything after the scheme is the host and Port keeps its default
				// of 0.
				Host = OpmlReader.SliceFrom<string>(a, num, 522, 516);
			}
			else
			{
				Host = MonthNameProvider.SubstringOf<string>(a, num, num2 - num, 609, 567);
				
				try
				{
					// A non-numeric or empty port is swallowed by the empty catch, so Port stays
					// 0; "proxy:" gives Host "proxy" and Port 0.
					Port = Int32.Parse(a.Substring(num2 += 1));
				}
				catch
				{
				}
			}
		}
	}
	
	/// <summary>
	/// Adds a signed integer factor to MutableMagnitude, and each method picks between Add and
	/// SubtractAndCompare by comparing factors.
	/// </summary>
	internal sealed class Multiplier : MutableMagnitude
	{
		/// <summary>
		/// Starts at 1 and changes only by being multiplied by a SubtractAndCompare result or by
		/// being reset in MultiplyAndReset.
		/// </summary>
		internal int factor = 1;
		
		internal Multiplier()
			: base()
		{
			
		}
		
		internal Multiplier(int f)
			: base(f)
		{
			
		}
		
		internal Multiplier(MutableMagnitude f)
			: base(f)
		{
			
		}
		
		/// <summary>
		/// Equal factors add f; unequal ones subtract and fold the returned value into factor.
		/// </summary>
		internal void MultiplyByMultiplier(Multiplier f)
		{
			bool Z10 = !(factor == f.factor);
			
			if (!Z10)
			{
				Add(f);
			}
			else
			{
				factor *= SubtractAndCompare(f);
			}
		}
		
		/// <summary>
		/// Tests only this object's factor against 1 and ignores any factor f might carry, since f
		/// is a plain MutableMagnitude.
		/// </summary>
		internal void MultiplyByKey(MutableMagnitude f)
		{
			bool Z11 = !(factor == 1);
			
			if (!Z11)
			{
				Add(f);
			}
			else
			{
				factor *= SubtractAndCompare(f);
			}
		}
		
		/// <summary>
		/// Same test as MultiplyByMultiplier with the branches swapped: equal factors subtract,
		/// unequal ones add.
		/// </summary>
		internal void MultiplyByMultiplierReverse(Multiplier f)
		{
			bool Z12 = !(factor == f.factor);
			
			if (!Z12)
			{
				factor *= SubtractAndCompare(f);
			}
			else
			{
				Add(f);
			}
		}
		
		/// <summary>
		/// After multiplying, factor goes back to 1 when Sign is 0.
		/// </summary>
		internal void MultiplyAndReset(MutableMagnitude f)
		{
			// Branches are the reverse of MultiplyByKey: a factor of 1 subtracts, any other factor
			// adds.
			bool Z13 = !(factor == 1);
			
			if (!Z13)
			{
				factor *= SubtractAndCompare(f);
			}
			else
			{
				Add(f);
			}
			
			Z13 = !(Sign == 0);
			
			if (!Z13)
			{
				factor = 1;
			}
		}
		
		/// <summary>
		/// Formats the magnitude paired with the current factor through BigIntegerValue.
		/// </summary>
		public override string ToString()
		{
			string fv = EdiHelpers.FormatAsString<object>(new BigIntegerValue(this, factor), 'Ϧ', 928) as string;
			
			return fv;
		}
	}
	
	/// <summary>
	/// Numeric flags, codes and dotted object identifier strings, plus helpers that decode RSA key
	/// material and open certificate stores.
	/// </summary>
	internal sealed class CryptoConstants
	{
		internal const string ProviderName = "Microsoft Unified Security Protocol Provider";
		
		internal const int Flag128 = 128;
		
		internal const int Flag64 = 64;
		
		internal const int Flag32 = 32;
		
		internal const int Flag16 = 16;
		
		internal const int Flag8 = 8;
		
		internal const int Flag4 = 4;
		
		internal const int Flag2 = 2;
		
		/// <summary>
		/// Several constants share a value with another name (2, 1, 16 and so on); callers pick one
		/// by name, so equal values here do not mean the names are interchangeable in meaning.
		/// </summary>
		internal const int Flag2Alt = 2;
		
		internal const int Flag1 = 1;
		
		internal const int Flag1Alt = 1;
		
		internal const int Flag2Second = 2;
		
		internal const int Flag16Second = 16;
		
		internal const int Flag65536 = 65536;
		
		internal const int Flag131072 = 131072;
		
		internal const int Flag1Third = 1;
		
		internal const int Flag2Third = 2;
		
		internal const int Flag4Second = 4;
		
		internal const int Flag8Second = 8;
		
		internal const int Flag32768 = 32768;
		
		internal const int Flag1Fourth = 1;
		
		internal const int Value6 = 6;
		
		internal const int Value7 = 7;
		
		internal const int Value8 = 8;
		
		internal const int Value9 = 9;
		
		internal const int Value10 = 10;
		
		internal const int Value11 = 11;
		
		/// <summary>
		/// Dotted identifiers nest by prefix: every OidPkcs1* value begins with OidPkcs1, which
		/// itself begins with OidPkcs.
		/// </summary>
		internal const string OidPkcs = "1.2.840.113549";
		
		internal const string OidPkcs1 = "1.2.840.113549.1";
		
		internal const string OidPkcs2 = "1.2.840.113549.2";
		
		internal const string OidPkcs3 = "1.2.840.113549.3";
		
		internal const string OidPkcs1Rsa = "1.2.840.113549.1.1";
		
		internal const string OidPkcs1Two = "1.2.840.113549.1.2";
		
		internal const string OidPkcs1Three = "1.2.840.113549.1.3";
		
		internal const string OidPkcs1Four = "1.2.840.113549.1.4";
		
		internal const string OidPkcs1Five = "1.2.840.113549.1.5";
		
		internal const string OidPkcs1Six = "1.2.840.113549.1.6";
		
		internal const string OidPkcs1Seven = "1.2.840.113549.1.7";
		
		internal const string OidPkcs1Eight = "1.2.840.113549.1.8";
		
		internal const string OidPkcs1Nine = "1.2.840.113549.1.9";
		
		internal const string OidPkcs1Ten = "1.2.840.113549.1.10";
		
		internal const string OidPkcs1Twelve = "1.2.840.113549.1.12";
		
		internal const string OidRsaEncryption = "1.2.840.113549.1.1.1";
		
		internal const string OidRsaEncryptionTwo = "1.2.840.113549.1.1.2";
		
		internal const string OidRsaEncryptionThree = "1.2.840.113549.1.1.3";
		
		internal const string OidRsaEncryptionFour = "1.2.840.113549.1.1.4";
		
		internal const string OidRsaEncryptionFive = "1.2.840.113549.1.1.5";
		
		internal const string OidRsaEncryptionSix = "1.2.840.113549.1.1.6";
		
		internal const string OidPkcs3One = "1.2.840.113549.1.3.1";
		
		internal const string OidPkcs7One = "1.2.840.113549.1.7.1";
		
		internal const string OidPkcs7Two = "1.2.840.113549.1.7.2";
		
		internal const string OidPkcs7Three = "1.2.840.113549.1.7.3";
		
		internal const string OidPkcs7Four = "1.2.840.113549.1.7.4";
		
		internal const string OidPkcs7Five = "1.2.840.113549.1.7.5";
		
		/// <summary>
		/// Same string as OidPkcs7Five, so comparisons against either name give the same result.
		/// </summary>
		internal const string OidPkcs7FiveAlt = "1.2.840.113549.1.7.5";
		
		internal const string OidPkcs7Six = "1.2.840.113549.1.7.6";
		
		internal const string OidPkcs9One = "1.2.840.113549.1.9.1";
		
		internal const string OidPkcs9Two = "1.2.840.113549.1.9.2";
		
		internal const string OidPkcs9Three = "1.2.840.113549.1.9.3";
		
		internal const string OidPkcs9Four = "1.2.840.113549.1.9.4";
		
		internal const string OidPkcs9Five = "1.2.840.113549.1.9.5";
		
		internal const string OidPkcs9Six = "1.2.840.113549.1.9.6";
		
		internal const string OidPkcs9Seven = "1.2.840.113549.1.9.7";
		
		internal const string OidPkcs9Eight = "1.2.840.113549.1.9.8";
		
		internal const string OidPkcs9Nine = "1.2.840.113549.1.9.9";
		
		internal const string OidPkcs9Fourteen = "1.2.840.113549.1.9.14";
		
		internal const string OidPkcs9Fifteen = "1.2.840.113549.1.9.15";
		
		internal const string OidPkcs9FifteenOne = "1.2.840.113549.1.9.15.1";
		
		internal const string OidPkcs9SixteenThree = "1.2.840.113549.1.9.16.3";
		
		internal const string OidPkcs9SixteenThreeFive = "1.2.840.113549.1.9.16.3.5";
		
		internal const string OidPkcs9SixteenThreeSix = "1.2.840.113549.1.9.16.3.6";
		
		internal const string OidPkcs9SixteenThreeSeven = "1.2.840.113549.1.9.16.3.7";
		
		internal const string OidPkcs2Two = "1.2.840.113549.2.2";
		
		internal const string OidPkcs2Four = "1.2.840.113549.2.4";
		
		internal const string OidPkcs2Five = "1.2.840.113549.2.5";
		
		internal const string OidPkcs3Two = "1.2.840.113549.3.2";
		
		internal const string OidPkcs3Four = "1.2.840.113549.3.4";
		
		internal const string OidPkcs3Seven = "1.2.840.113549.3.7";
		
		internal const string OidPkcs3Nine = "1.2.840.113549.3.9";
		
		internal const string OidAnsiX942 = "1.2.840.10046";
		
		internal const string OidAnsiX942One = "1.2.840.10046.2.1";
		
		internal const string OidAnsiX942Forty = "1.2.840.10040";
		
		internal const string OidAnsiX942FortyOne = "1.2.840.10040.4.1";
		
		internal const string OidAnsiX942FortyThree = "1.2.840.10040.4.3";
		
		internal const int Value5 = 5;
		
		internal const int Value6Alt = 6;
		
		internal const int Value7Alt = 7;
		
		internal const int Value8Alt = 8;
		
		internal const int Value8Second = 8;
		
		internal const int Value9Alt = 9;
		
		internal const int Value10Alt = 10;
		
		internal const int Value10Second = 10;
		
		internal const int Value11Alt = 11;
		
		internal const int Value12 = 12;
		
		internal const int Value13 = 13;
		
		internal const int Value13Second = 13;
		
		internal const int Value14 = 14;
		
		internal const int Value14Second = 14;
		
		internal const int Value15 = 15;
		
		internal const int Value15Second = 15;
		
		internal const int Value16 = 16;
		
		internal const int Value16Second = 16;
		
		internal const int Value3 = 3;
		
		internal const int Value4 = 4;
		
		internal const uint UFlag1 = 1;
		
		internal const uint UFlag2 = 2;
		
		internal const uint UFlag4 = 4;
		
		/// <summary>
		/// Selects the upper 16 bits of a 32-bit value.
		/// </summary>
		internal const uint UMaskHigh = (uint)0xffff0000;
		
		internal const int Level1 = 1;
		
		internal const int Level2 = 2;
		
		internal const int Mode1 = 1;
		
		internal const int Mode2 = 2;
		
		internal const int Mode3 = 3;
		
		internal const int Mode4 = 4;
		
		internal const int Option4 = 4;
		
		internal const int OptionNone = 0;
		
		internal const int Option67108864 = 0x04000000;
		
		internal const int Option1 = 1;
		
		internal const int Option2 = 2;
		
		internal const int Option4Alt = 4;
		
		internal const int Option16 = 16;
		
		internal const int Option64 = 64;
		
		internal const int Option128 = 128;
		
		internal const int Option256 = 256;
		
		internal const int Option512 = 512;
		
		internal const int Option1024 = 1024;
		
		internal const int Option2048 = 2048;
		
		internal const int Option32768 = 32768;
		
		internal const int Option16384 = 16384;
		
		internal const int Option8192 = 8192;
		
		internal const int Option4096 = 4096;
		
		internal const int Option256Alt = 256;
		
		internal const int Option512Alt = 512;
		
		internal const int Option1024Alt = 1024;
		
		internal const int Option2048Alt = 2048;
		
		internal const int Option4096Alt = 4096;
		
		internal const uint UsageFlag1 = 1;
		
		internal const uint UsageFlag2 = 2;
		
		internal const uint UsageFlag1Alt = 1;
		
		internal const uint UsageFlag2Alt = 2;
		
		internal const uint UsageFlag3 = 3;
		
		internal const uint UsageFlag4 = 4;
		
		internal const uint UsageFlag8 = 8;
		
		/// <summary>
		/// Combined masks are sums of single bits: 12 is 4|8, 48 is 16|32, 192 is 64|128, 160 is
		/// 32|128, 80 is 16|64 and 240 is 16|32|64|128.
		/// </summary>
		internal const uint UsageFlag12 = 12;
		
		internal const uint UsageFlag16 = 16;
		
		internal const uint UsageFlag32 = 32;
		
		internal const uint UsageFlag48 = 48;
		
		internal const uint UsageFlag64 = 64;
		
		internal const uint UsageFlag128 = 128;
		
		internal const uint UsageFlag192 = 192;
		
		internal const uint UsageFlag160 = 160;
		
		internal const uint UsageFlag80 = 80;
		
		internal const uint UsageFlag240 = 240;
		
		internal const uint UsageFlagHigh1 = 0x40000000;
		
		internal const uint UsageFlagHigh2 = 2147483648u;
		
		/// <summary>
		/// Equals UsageFlagHigh1 | UsageFlagHigh2: 0x40000000 + 0x80000000 = 0xC0000000.
		/// </summary>
		internal const uint UsageFlagHigh3 = 3221225472u;
		
		internal const ushort Code8192 = 0x2000;
		
		internal const ushort Code24576 = 0x6000;
		
		internal const ushort Code32768 = 32768;
		
		internal const ushort Code40960 = 40960;
		
		internal const ushort Code0 = 0;
		
		internal const ushort Code1024 = 1024;
		
		internal const ushort Code1536 = 1536;
		
		internal const ushort Code2048 = 2048;
		
		internal const ushort Code2560 = 2560;
		
		internal const ushort Code0Alt = 0;
		
		internal const ushort Code2 = 2;
		
		internal const ushort Code2Alt = 2;
		
		internal const ushort Code1 = 1;
		
		internal const ushort Code1Alt = 1;
		
		internal const ushort Code3 = 3;
		
		internal const ushort Code12 = 12;
		
		internal const ushort Code10 = 10;
		
		internal const ushort Code3Alt = 3;
		
		internal const ushort Code4 = 4;
		
		internal const ushort Code4Alt = 4;
		
		internal const ushort Code43524 = 0xaa04;
		
		internal const ushort Code41984 = 0xa400;
		
		internal const ushort Code9216 = 0x2400;
		
		internal const ushort Code43522 = 0xaa02;
		
		internal const ushort Code32771 = 0x8003;
		
		internal const ushort Code32772 = 0x8004;
		
		internal const ushort Code26113 = 0x6601;
		
		internal const ushort Code26115 = 0x6603;
		
		internal const ushort Code26114 = 0x6602;
		
		internal const ushort Code26625 = 0x6801;
		
		internal const ushort Code26124 = 0x660c;
		
		internal const ushort Code26122 = 0x660a;
		
		internal const uint Usage1 = 1;
		
		internal const uint Usage2 = 2;
		
		internal const uint Usage3 = 3;
		
		internal const uint Usage4 = 4;
		
		internal const uint Usage1Alt = 1;
		
		internal const uint Usage2Alt = 2;
		
		internal const uint Usage3Alt = 3;
		
		internal const uint Usage4Alt = 4;
		
		internal const uint Usage5 = 5;
		
		internal const uint Usage6 = 6;
		
		internal const uint Usage7 = 7;
		
		internal const uint Usage8 = 8;
		
		internal const uint Usage9 = 9;
		
		internal const uint Usage10 = 10;
		
		internal const uint Usage11 = 11;
		
		internal const uint Usage12 = 12;
		
		internal const uint Usage13 = 13;
		
		internal const uint Usage14 = 14;
		
		internal const uint Usage15 = 15;
		
		internal const uint Usage1Third = 1;
		
		internal const uint Usage2Third = 2;
		
		/// <summary>
		/// Parses a blob and keeps each component in the byte order it has in the blob.
		/// </summary>
		internal static KEYBLOB DecodeKeyBlob(byte[] aa, int ac)
		{
			object obj = ParseKeyBlob(aa, ac, false);
			
			return obj as KEYBLOB;
		}
		
		/// <summary>
		/// Copies the first ac bytes of aa to unmanaged memory and reads a BLOBHEADER, an RSAPUBKEY
		/// and seven components in sequence. ac must not exceed aa.Length and must cover both
		/// headers plus all components. When ad is true each component's bytes are reversed.
		/// </summary>
		internal static KEYBLOB ParseKeyBlob(byte[] aa, int ac, bool ad)
		{
			IntPtr ptr = Marshal.AllocHGlobal(ac);
			
			Marshal.Copy(aa, 0, ptr, ac);

			long num = ptr.ToInt64();
			
			object obj = new KEYBLOB();
			
			(obj as KEYBLOB).blobheader = (BLOBHEADER)Marshal.PtrToStructure(new IntPtr(num), typeof(BLOBHEADER));
			
			// Moving num past each struct by its marshaled size is what lines the next read up
			// with the following field.
			num += Marshal.SizeOf((obj as KEYBLOB).blobheader);
			
			(obj as KEYBLOB).rsapubkey = (RSAPUBKEY)Marshal.PtrToStructure(new IntPtr(num), typeof(RSAPUBKEY));
			
			num += Marshal.SizeOf((obj as KEYBLOB).rsapubkey);
			
			object obj2;
			
			// Any other magic value stops parsing with error 280 before any component is read.
			bool Z15 = !((obj as KEYBLOB).rsapubkey.magic == 843141970);
			
			if (Z15)
			{
				obj2 = "The certificate could not be decoded: corrupt RSA key blob.";
				
				throw new ProtocolException(280, (string)obj2);
			}
			
			// Sizes come from bitlen: for 2048 bits the modulus is 256 bytes, each of the next
			// five parts is 128 bytes and the private exponent is 256 bytes, 1152 bytes in all
			// after the headers.
			ReadKeyComponent(ref num, ref (obj as KEYBLOB).modulus, ((obj as KEYBLOB).rsapubkey.bitlen / 8), ad);
			
			ReadKeyComponent(ref num, ref (obj as KEYBLOB).prime1, ((obj as KEYBLOB).rsapubkey.bitlen / 16), ad);
			
			ReadKeyComponent(ref num, ref (obj as KEYBLOB).prime2, ((obj as KEYBLOB).rsapubkey.bitlen / 16), ad);
			
			ReadKeyComponent(ref num, ref (obj as KEYBLOB).exponent1, ((obj as KEYBLOB).rsapubkey.bitlen / 16), ad);
			
			ReadKeyComponent(ref num, ref (obj as KEYBLOB).exponent2, ((obj as KEYBLOB).rsapubkey.bitlen / 16), ad);
			
			ReadKeyComponent(ref num, ref (obj as KEYBLOB).coefficient, ((obj as KEYBLOB).rsapubkey.bitlen / 16), ad);
			
			// Must stay last; swapping any of these calls would read a different part's bytes into
			// a field.
			ReadKeyComponent(ref num, ref (obj as KEYBLOB).privateExponent, ((obj as KEYBLOB).rsapubkey.bitlen / 8), ad);
			
			// Freed only after every component has been copied into managed arrays, which the
			// returned KEYBLOB then owns.
			Marshal.FreeHGlobal(ptr);
			
			obj2 = (obj as KEYBLOB);
			
			return (KEYBLOB)obj2;
		}
		
		/// <summary>
		/// Allocates a fresh array of ad bytes, copies from address aa, then advances aa by ad so
		/// the next call continues right after this part.
		/// </summary>
		private static void ReadKeyComponent(ref long aa, ref byte[] ac, int ad, bool ae)
		{
			ac = new byte[ad];
			
			Marshal.Copy(new IntPtr(aa), ac, 0, ad);
			
			aa += ad;
			
			bool Z16 = !(ae);
			
			if (!Z16)
			{
				Array.Reverse(ac, 0, ad);
			}
		}
		
		/// <summary>
		/// Reads an RSA private key from BER-encoded bytes, and when ac is true reverses every byte
		/// array field; the public exponent is a uint and is left alone.
		/// </summary>
		internal static nsoftware.Sys.Internal.Public.RsaKey DecodeRsaKey(byte[] aa, bool ac)
		{
			object obj;
			
			nsoftware.Sys.Internal.Public.RsaKey key;
			
			try
			{
				obj = new BerCodec2(aa);
				
				(obj as BerCodec2).Trim();
				
				(obj as BerCodec2).SkipAndReadBytes(0);
				
				// Field 0 has already been read and its result dropped; fields 1 through 8 follow
				// in the order assigned below.
				key = default(nsoftware.Sys.Internal.Public.RsaKey);
				
				key.modulus = (obj as BerCodec2).SkipAndReadBytes(1);
				
				key.publicExponent = (uint)(obj as BerCodec2).SkipAndReadUInt32(2);
				
				key.privateExponent = (obj as BerCodec2).SkipAndReadBytes(3);
				
				key.prime1 = (obj as BerCodec2).SkipAndReadBytes(4);
				
				key.prime2 = (obj as BerCodec2).SkipAndReadBytes(5);
				
				key.exponent1 = (obj as BerCodec2).SkipAndReadBytes(6);
				
				key.exponent2 = (obj as BerCodec2).SkipAndReadBytes(7);
				
				key.coefficient = (obj as BerCodec2).SkipAndReadBytes(8);
				
				// Reversal happens only after all fields are read, so a failure partway through
				// never leaves a half-reversed key.
				bool Z17 = !(ac);
				
				if (!Z17)
				{
					Array.Reverse(key.modulus);
					
					Array.Reverse(key.privateExponent);
					
					Array.Reverse(key.prime1);
					
					Array.Reverse(key.prime2);
					
					Array.Reverse(key.exponent1);
					
					Array.Reverse(key.exponent2);
					
					Array.Reverse(key.coefficient);
				}
				
				return key;
			}
			catch (ProtocolException ex)
			{
				object obj2;
				
				// Only ProtocolException is rewrapped as error 280 with the inner message; any
				// other exception type propagates unchanged.
				obj2 = String.Format("The certificate could not be decoded: {0}.", ex.GetErrorMessage());

				throw new ProtocolException(280, (string)obj2);
			}
		}
		
		/// <summary>
		/// Opens a certificate store with flags aa and name ac; a zero handle raises error 271,
		/// otherwise the caller owns the returned handle.
		/// </summary>
		internal static IntPtr OpenCertificateStore(int aa, string ac)
		{
			IntPtr ptr = GatewayConnection.OpenCertStore<string>(10, 0, IntPtr.Zero, aa, ac, 'ͯ', 806);
			
			object obj;
			
			bool Z18 = !(ptr != IntPtr.Zero);
			
			if (Z18)
			{
				obj = "Cannot open certificate store: " + HmacSha256.GetErrorText(161, 163);

				throw new ProtocolException(271, (string)obj);
			}
			
			return ptr;
		}
	}
	
	/// <summary>
	/// Owns one native CSP context handle and one key handle; both start at zero and are set back
	/// to zero after release.
	/// </summary>
	internal sealed class CryptoKeyContext
	{
		internal const uint ProviderTypeRsaFull = 1;
		
		internal const uint ProviderTypeTwo = 2;
		
		internal const uint ProviderTypeThree = 3;
		
		internal const uint ProviderTypeFour = 4;
		
		internal const uint ProviderTypeFive = 5;
		
		internal const uint ProviderTypeSix = 6;
		
		internal const uint ProviderType12 = 12;
		
		internal const uint ProviderType13 = 13;
		
		internal const uint ProviderType14 = 14;
		
		internal const uint ProviderType15 = 15;
		
		internal const uint ProviderType16 = 16;
		
		internal const uint ProviderType17 = 17;
		
		internal const uint ProviderType18 = 18;
		
		internal const uint ProviderType20 = 20;
		
		internal const uint ProviderType21 = 21;
		
		internal const uint ProviderType22 = 22;
		
		/// <summary>
		/// Set by CryptAcquireContext; zero means no context is held.
		/// </summary>
		private IntPtr cspHandle;
		
		private ConcatenateFunction.ValueHolder keyHolder = new ConcatenateFunction.ValueHolder();
		
		internal CryptoKeyContext()
		{
			cspHandle = IntPtr.Zero;
			
			keyHolder.Handle = IntPtr.Zero;
		}
		
		/// <summary>
		/// Ensures native handles are released when the object is collected without an explicit
		/// Dispose.
		/// </summary>
		~CryptoKeyContext()
		{
			Dispose();
		}
		
		internal IntPtr GetCspHandle()
		{
			return cspHandle;
		}
		
		internal IntPtr GetKeyHandle()
		{
			return keyHolder.Handle;
		}
		
		/// <summary>
		/// Each helper zeroes its handle after releasing it, so calling Dispose more than once, or
		/// from both code and the finalizer, does nothing extra.
		/// </summary>
		internal void Dispose()
		{
			ReleaseContext();

			DestroyKey();
		}
		
		private void ReleaseContext()
		{
			bool Z19 = !(cspHandle != IntPtr.Zero);
			
			if (!Z19)
			{
				nsoftware.Sys.Internal.Public.WinSSL.CryptReleaseContext.Invoke(cspHandle, 0);
				
				cspHandle = IntPtr.Zero;
			}
		}
		
		private void DestroyKey()
		{
			bool Z20 = !(keyHolder.Handle != IntPtr.Zero);
			
			if (!Z20)
			{
				nsoftware.Sys.Internal.Public.WinSSL.CryptDestroyKey.Invoke(keyHolder.Handle);
				
				keyHolder.Handle = IntPtr.Zero;
			}
		}
		
		/// <summary>
		/// Uses the default container and no extra flags, so a failure always throws or retries.
		/// </summary>
		internal void AcquireContext(string f)
		{
			AcquireContextInternal(f, null, 0);
		}
		
		internal void AcquireContextWithContainer(string f, string j)
		{
			AcquireContextInternal(f, j, 0);
		}
		
		/// <summary>
		/// Releases any held handles first, then acquires a context for provider f and container j
		/// with flags m. If the first attempt fails and m lacks bit 16, one error code triggers a
		/// retry with bit 8 added; any other error throws 221.
		/// </summary>
		internal void AcquireContextInternal(string f, string j, uint m)
		{
			Dispose();
			
			// An empty provider name is turned into null so it is passed the same way as no name.
			bool Z21 = f == null || EncodeStream.GetStringLength<string>(f, 351, 360) != 0;
			
			if (!Z21)
			{
				f = null;
			}
			
			// The provider type passed on every attempt; no overload lets callers choose another.
			uint n = 1;
			
			Z21 = nsoftware.Sys.Internal.Public.WinSSL.CryptAcquireContext.Invoke(ref cspHandle, j, f, n, m);
			
			if (!Z21)
			{
				// With bit 16 set, a failed acquisition returns silently, so the caller must check
				// GetCspHandle for zero.
				Z21 = (m & 16) == 16;
				
				if (!Z21)
				{
					Z21 = (-2146893802 == StringLiteral.ReadErrorCode(240, 162));
					
					if (Z21)
					{
						Z21 = nsoftware.Sys.Internal.Public.WinSSL.CryptAcquireContext.Invoke(ref cspHandle, j, f, n, 8 | m);
						
						if (!Z21)
						{
							throw new ProtocolException(221, "Could not create new keyset: " + HmacSha256.GetErrorText(303, 301));
						}
					}
					else
					{
						throw new ProtocolException(221, "Could not acquire CSP: " + nsoftware.Sys.Internal.Public.NSSystem.FormatLastError());
					}
				}
			}
		}
		
		/// <summary>
		/// Throws error 221 when no key is found; otherwise returns the handle, which this object
		/// keeps owning.
		/// </summary>
		internal IntPtr GetUserKey(int f)
		{
			bool Z22 = !(TryGetUserKey(f));
			
			if (Z22)
			{
				throw new ProtocolException(221, "Cannot find user key.");
			}
			
			return keyHolder.Handle;
		}
		
		internal bool TryGetUserKey(int f)
		{
			// Releases the previous key first, so the old handle is never overwritten while still
			// open.
			DestroyKey();
			
			bool Z22 = nsoftware.Sys.Internal.Public.WinSSL.CryptGetUserKey.Invoke(cspHandle, f, ref keyHolder.Handle);
			
			return Z22;
		}
		
		internal void GenerateKey(int f, uint j)
		{
			GenerateKeyInternal(f, j, 1);
		}
		
		/// <summary>
		/// Packs the flags as j in the upper 16 bits and m in the lower: j = 2048 and m = 1 give
		/// 0x08000001.
		/// </summary>
		internal void GenerateKeyInternal(int f, uint j, int m)
		{
			bool Z23 = nsoftware.Sys.Internal.Public.WinSSL.CryptGenKey.Invoke(cspHandle, f, j << 16 | (uint)m, ref keyHolder.Handle);
			
			if (!Z23)
			{
				throw new ProtocolException(222, "Could not generate key.");
			}
		}
		
		/// <summary>
		/// Imports with flags set to 1; see ImportKeyInternal for the blob rule.
		/// </summary>
		internal void ImportKey(byte[] f)
		{
			ImportKeyInternal(f, 1);
		}
		
		/// <summary>
		/// The whole array f is passed as the blob, so f must hold exactly one complete key blob. A
		/// failure raises ProtocolException with the native error code.
		/// </summary>
		internal void ImportKeyInternal(byte[] f, uint j)
		{
			bool Z24 = nsoftware.Sys.Internal.Public.WinSSL.CryptImportKey.Invoke(cspHandle, f, f.Length, IntPtr.Zero, j, ref keyHolder.Handle);
			
			if (!Z24)
			{
				throw new ProtocolException(StringLiteral.ReadErrorCode(290, 368), "Could not import key.");
			}
		}
		
		/// <summary>
		/// Holds key data, a key blob, four secret buffers and open and closed flags; the
		/// constructor leaves every field null or false.
		/// </summary>
		internal sealed class KeyContextState
		{
			internal MimeMessageWriter keyData;
			
			internal ElementList keyBlob;
			
			internal TextBuffer2 firstSecret;
			
			internal TextBuffer2 secondSecret;
			
			internal TextBuffer2 thirdSecret;
			
			internal TextBuffer2 fourthSecret;
			
			internal bool isOpen;
			
			internal bool isClosed;
			
			internal KeyContextState()
			{
				
			}
		}
	}
	
	/// <summary>
	/// Public option fields with their defaults, set field by field by callers.
	/// </summary>
	internal sealed class ConnectionOptions
	{
		public bool useDefaultCredentials = false;
		
		public bool allowRedirects = false;
		
		/// <summary>
		/// The only string left null by default; every other text option starts as "".
		/// </summary>
		public string username = null;
		
		public string password = "";
		
		public string host = "";
		
		public string acceptPattern = "*";
		
		public string domain = "";
		
		public bool useSsl = false;
		
		public string certificateSubject = "";
		
		public string certificateStore = "";
		
		public string proxyHost = "";
		
		public string proxyUser = "";
		
		public string proxyPassword = "";
		
		public string authScheme = "";
		
		public string authRealm = "";
		
		public string authToken = "";
		
		public string authExtra = "";
		
		public UntypedList keyOptions = new UntypedList();
		
		public bool useKeepAlive = true;
		
		public bool useCompression = true;
		
		/// <summary>
		/// Starts at -1, while every other numeric and flag option has an explicit default above.
		/// </summary>
		public int timeoutSeconds = -1;
		
		public ObjectTable retryPolicy = new ObjectTable();
		
		public ConnectionOptions()
		{
			
		}
	}
}
