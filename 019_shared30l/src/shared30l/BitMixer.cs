/*
 * Computes a table-driven checksum over bytes. Each byte picks a table entry by the low byte of
 * the running value XOR the input, and that entry is XORed with the running value shifted right
 * eight bits. The instance methods keep the stored value in finalized form by XORing with XorMask
 * before and after each update, so UpdateByte, Update and Write can be mixed and chained,
 * GetLength reads the current value and TakeBytes serializes it. Reset starts a new run. The table
 * and mask are static, set up by the static constructor and shared by every instance.
 */
using System.Windows.Forms;
using System.Security.Principal;
using System.Security.Cryptography;

namespace shared30l
{
	/// <summary>
	/// Implements IStreamSink. One instance holds one running value, so separate checksums need
	/// separate instances or a Reset between them.
	/// </summary>
	internal sealed class BitMixer: IStreamSink
	{
		/// <summary>
		/// Running value, stored in finalized form. Its initial value 0 is the result for empty
		/// input, because the mask XORs before and after a zero-length update cancel.
		/// </summary>
		private uint crc = 0;
		/// <summary>
		/// Applied on entry to and exit from each instance update, and set to all ones by the
		/// static constructor. It is shared and writable, so changing it mid-run means the
		/// un-finalize step no longer inverts the earlier finalize step.
		/// </summary>
		internal static uint XorMask;
		/// <summary>
		/// Holds 256 entries, one per possible byte index, and is shared by every instance.
		/// </summary>
		private static uint[] table;
		/// <summary>
		/// Refills the shared table on each construction. The contents come out the same each time
		/// because FillTable writes fixed values to indexes 0 through 255.
		/// </summary>
		public BitMixer ()
		{
			FillTable();
		}
		/// <summary>
		/// Returns the running value widened to long, so it is never negative and at most
		/// 4294967295. It is the checksum, not a byte count.
		/// </summary>
		public long GetLength ()
		{
			long value = crc;
			return value;
		}
		/// <summary>
		/// The next update begins again from the masked starting state.
		/// </summary>
		public void Reset ()
		{
			crc=0;
		}
		/// <summary>
		/// Folds one byte into the running value. Only the low eight bits of value reach the index
		/// because of the AND with 0xFF, so 0x1FF and 0xFF give the same result.
		/// </summary>
		public void UpdateByte (int value)
		{
			crc ^= XorMask;
			// A right shift of a uint fills with zeros, so this matches the explicitly masked form
			// used in Write and UpdateCrc.
			crc = table[ (crc ^ value) & 0xFF ] ^ (crc >> 0x08);
			crc ^= XorMask;
		}

         
		/// <summary>
		/// Performs a single raw step with no XorMask handling. To add byte b to a finalized value
		/// v from GetLength, compute UpdateCrc(v ^ XorMask, b) ^ XorMask, which matches UpdateByte.
		/// </summary>
		public static uint UpdateCrc (uint crc, byte value)
		{
			crc = table[ (crc ^ value) & 0xFF ] ^ ( ( crc >> 0x08 ) & 0x00ffffff );
			return crc;
		}
		/// <summary>
		/// Feeds the whole array. A null buffer fails when its Length is read.
		/// </summary>
		public void Update (byte [] buffer)
		{
			Write( buffer, 0, buffer.Length );
		}
		/// <summary>
		/// Un-finalizes once before the loop and finalizes once after, which gives the same result
		/// as calling UpdateByte for each byte. A count of zero or less leaves the value unchanged
		/// because the two mask XORs cancel. A range past the array end throws inside the loop,
		/// after earlier bytes were mixed in and before the closing mask XOR.
		/// </summary>
		public void Write (byte [] buffer, int offset, int count)
		{
			crc ^= XorMask;
			// The pre-decrement test runs the body exactly count times, advancing offset on each
			// pass. Example: after Reset, one byte 0x00 meets state 0xFFFFFFFF, so the index is
			// 0xFF and the step uses the last table entry XOR 0x00FFFFFF.
			while (--count >= 0)
				crc = table[ (crc ^ buffer[ offset++ ]) & 0xFF ] ^ ( ( crc >> 0x08 ) & 0x00ffffff );
			crc ^= XorMask;
		}
		/// <summary>
		/// Serializes the running value most significant byte first. Example: 0x12345678 gives
		/// 0x12, 0x34, 0x56, 0x78, with i = 0 shifting by 24 and i = 3 by 0.
		/// </summary>
		public byte [] TakeBytes ()
		{
			long length = GetLength();
			var bytes = new byte[ 4 ];
			for ( int i = 0 ; i < 4 ; i++ )
				bytes[ i ] = (byte) ( ( length >> ( 24 - 8 * i ) ) & 0xFF );
			return bytes;
		}
        /// <summary>
        /// Runs before any member is used, so the mask is set and the table is filled before any
        /// instance update or UpdateCrc call.
        /// </summary>
        static BitMixer()
        {
            XorMask = uint.MaxValue;
            // Allocation must come before FillTable, which writes into the existing array without
            // allocating one.
            table = new uint[256];
            FillTable();
        }
        /// <summary>
        /// Writes the entries in sequence with a post-incremented index. The 256 assignments leave
        /// index at 256, the array length, so an extra line would throw and a missing one would
        /// leave the last entry at zero.
        /// </summary>
        private static void FillTable()
        {
            int index = 0;
            table[index++] = 0u;
            table[index++] = 1996959894u;
            table[index++] = 3993919788u;
            table[index++] = 2567524794u;
            table[index++] = 124634137u;
            table[index++] = 1886057615u;
            table[index++] = 3915621685u;
            table[index++] = 2657392035u;
            table[index++] = 249268274u;
            table[index++] = 2044508324u;
            table[index++] = 3772115230u;
            table[index++] = 2547177864u;
            table[index++] = 162941995u;
            table[index++] = 2125561021u;
            table[index++] = 3887607047u;
            table[index++] = 2428444049u;
            table[index++] = 498536548u;
            table[index++] = 1789927666u;
            table[index++] = 4089016648u;
            table[index++] = 2227061214u;
            table[index++] = 450548861u;
            table[index++] = 1843258603u;
            table[index++] = 4107580753u;
            table[index++] = 2211677639u;
            table[index++] = 325883990u;
            table[index++] = 1684777152u;
            table[index++] = 4251122042u;
            table[index++] = 2321926636u;
            table[index++] = 335633487u;
            table[index++] = 1661365465u;
            table[index++] = 4195302755u;
            table[index++] = 2366115317u;
            table[index++] = 997073096u;
            table[index++] = 1281953886u;
            table[index++] = 3579855332u;
            table[index++] = 2724688242u;
            table[index++] = 1006888145u;
            table[index++] = 1258607687u;
            table[index++] = 3524101629u;
            table[index++] = 2768942443u;
            table[index++] = 901097722u;
            table[index++] = 1119000684u;
            table[index++] = 3686517206u;
            table[index++] = 2898065728u;
            table[index++] = 853044451u;
            table[index++] = 1172266101u;
            table[index++] = 3705015759u;
            table[index++] = 2882616665u;
            table[index++] = 651767980u;
            table[index++] = 1373503546u;
            table[index++] = 3369554304u;
            table[index++] = 3218104598u;
            table[index++] = 565507253u;
            table[index++] = 1454621731u;
            table[index++] = 3485111705u;
            table[index++] = 3099436303u;
            table[index++] = 671266974u;
            table[index++] = 1594198024u;
            table[index++] = 3322730930u;
            table[index++] = 2970347812u;
            table[index++] = 795835527u;
            table[index++] = 1483230225u;
            table[index++] = 3244367275u;
            table[index++] = 3060149565u;
            table[index++] = 1994146192u;
            table[index++] = 31158534u;
            table[index++] = 2563907772u;
            table[index++] = 4023717930u;
            table[index++] = 1907459465u;
            table[index++] = 112637215u;
            table[index++] = 2680153253u;
            table[index++] = 3904427059u;
            table[index++] = 2013776290u;
            table[index++] = 251722036u;
            table[index++] = 2517215374u;
            table[index++] = 3775830040u;
            table[index++] = 2137656763u;
            table[index++] = 141376813u;
            table[index++] = 2439277719u;
            table[index++] = 3865271297u;
            table[index++] = 1802195444u;
            table[index++] = 476864866u;
            table[index++] = 2238001368u;
            table[index++] = 4066508878u;
            table[index++] = 1812370925u;
            table[index++] = 453092731u;
            table[index++] = 2181625025u;
            table[index++] = 4111451223u;
            table[index++] = 1706088902u;
            table[index++] = 314042704u;
            table[index++] = 2344532202u;
            table[index++] = 4240017532u;
            table[index++] = 1658658271u;
            table[index++] = 366619977u;
            table[index++] = 2362670323u;
            table[index++] = 4224994405u;
            table[index++] = 1303535960u;
            table[index++] = 984961486u;
            table[index++] = 2747007092u;
            table[index++] = 3569037538u;
            table[index++] = 1256170817u;
            table[index++] = 1037604311u;
            table[index++] = 2765210733u;
            table[index++] = 3554079995u;
            table[index++] = 1131014506u;
            table[index++] = 879679996u;
            table[index++] = 2909243462u;
            table[index++] = 3663771856u;
            table[index++] = 1141124467u;
            table[index++] = 855842277u;
            table[index++] = 2852801631u;
            table[index++] = 3708648649u;
            table[index++] = 1342533948u;
            table[index++] = 654459306u;
            table[index++] = 3188396048u;
            table[index++] = 3373015174u;
            table[index++] = 1466479909u;
            table[index++] = 544179635u;
            table[index++] = 3110523913u;
            table[index++] = 3462522015u;
            table[index++] = 1591671054u;
            table[index++] = 702138776u;
            table[index++] = 2966460450u;
            table[index++] = 3352799412u;
            table[index++] = 1504918807u;
            table[index++] = 783551873u;
            table[index++] = 3082640443u;
            table[index++] = 3233442989u;
            table[index++] = 3988292384u;
            table[index++] = 2596254646u;
            table[index++] = 62317068u;
            table[index++] = 1957810842u;
            table[index++] = 3939845945u;
            table[index++] = 2647816111u;
            table[index++] = 81470997u;
            table[index++] = 1943803523u;
            table[index++] = 3814918930u;
            table[index++] = 2489596804u;
            table[index++] = 225274430u;
            table[index++] = 2053790376u;
            table[index++] = 3826175755u;
            table[index++] = 2466906013u;
            table[index++] = 167816743u;
            table[index++] = 2097651377u;
            table[index++] = 4027552580u;
            table[index++] = 2265490386u;
            table[index++] = 503444072u;
            table[index++] = 1762050814u;
            table[index++] = 4150417245u;
            table[index++] = 2154129355u;
            table[index++] = 426522225u;
            table[index++] = 1852507879u;
            table[index++] = 4275313526u;
            table[index++] = 2312317920u;
            table[index++] = 282753626u;
            table[index++] = 1742555852u;
            table[index++] = 4189708143u;
            table[index++] = 2394877945u;
            table[index++] = 397917763u;
            table[index++] = 1622183637u;
            table[index++] = 3604390888u;
            table[index++] = 2714866558u;
            table[index++] = 953729732u;
            table[index++] = 1340076626u;
            table[index++] = 3518719985u;
            table[index++] = 2797360999u;
            table[index++] = 1068828381u;
            table[index++] = 1219638859u;
            table[index++] = 3624741850u;
            table[index++] = 2936675148u;
            table[index++] = 906185462u;
            table[index++] = 1090812512u;
            table[index++] = 3747672003u;
            table[index++] = 2825379669u;
            table[index++] = 829329135u;
            table[index++] = 1181335161u;
            table[index++] = 3412177804u;
            table[index++] = 3160834842u;
            table[index++] = 628085408u;
            table[index++] = 1382605366u;
            table[index++] = 3423369109u;
            table[index++] = 3138078467u;
            table[index++] = 570562233u;
            table[index++] = 1426400815u;
            table[index++] = 3317316542u;
            table[index++] = 2998733608u;
            table[index++] = 733239954u;
            table[index++] = 1555261956u;
            table[index++] = 3268935591u;
            table[index++] = 3050360625u;
            table[index++] = 752459403u;
            table[index++] = 1541320221u;
            table[index++] = 2607071920u;
            table[index++] = 3965973030u;
            table[index++] = 1969922972u;
            table[index++] = 40735498u;
            table[index++] = 2617837225u;
            table[index++] = 3943577151u;
            table[index++] = 1913087877u;
            table[index++] = 83908371u;
            table[index++] = 2512341634u;
            table[index++] = 3803740692u;
            table[index++] = 2075208622u;
            table[index++] = 213261112u;
            table[index++] = 2463272603u;
            table[index++] = 3855990285u;
            table[index++] = 2094854071u;
            table[index++] = 198958881u;
            table[index++] = 2262029012u;
            table[index++] = 4057260610u;
            table[index++] = 1759359992u;
            table[index++] = 534414190u;
            table[index++] = 2176718541u;
            table[index++] = 4139329115u;
            table[index++] = 1873836001u;
            table[index++] = 414664567u;
            table[index++] = 2282248934u;
            table[index++] = 4279200368u;
            table[index++] = 1711684554u;
            table[index++] = 285281116u;
            table[index++] = 2405801727u;
            table[index++] = 4167216745u;
            table[index++] = 1634467795u;
            table[index++] = 376229701u;
            table[index++] = 2685067896u;
            table[index++] = 3608007406u;
            table[index++] = 1308918612u;
            table[index++] = 956543938u;
            table[index++] = 2808555105u;
            table[index++] = 3495958263u;
            table[index++] = 1231636301u;
            table[index++] = 1047427035u;
            table[index++] = 2932959818u;
            table[index++] = 3654703836u;
            table[index++] = 1088359270u;
            table[index++] = 936918000u;
            table[index++] = 2847714899u;
            table[index++] = 3736837829u;
            table[index++] = 1202900863u;
            table[index++] = 817233897u;
            table[index++] = 3183342108u;
            table[index++] = 3401237130u;
            table[index++] = 1404277552u;
            table[index++] = 615818150u;
            table[index++] = 3134207493u;
            table[index++] = 3453421203u;
            table[index++] = 1423857449u;
            table[index++] = 601450431u;
            table[index++] = 3009837614u;
            table[index++] = 3294710456u;
            table[index++] = 1567103746u;
            table[index++] = 711928724u;
            table[index++] = 3020668471u;
            table[index++] = 3272380065u;
            table[index++] = 1510334235u;
            table[index++] = 755167117u;
        }
	}
}
