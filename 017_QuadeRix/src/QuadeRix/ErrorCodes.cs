/*
 * Holds only int constants that name numeric error codes, grouped in ranges 501–533, 600–665,
 * 701–778, 801, 901–904, 1001–1101, 1201–1244 with 432 among them, 3000–3010 and 4000–4002.
 * Several names share a value, here or with EdiConstants, so a code number alone can map back to
 * more than one name.
 */
using System.Security;
using System.Security.Cryptography;
using MelmeTro;

namespace QuadeRix {
	internal sealed class ErrorCodes {

		//*********************
		//CONSTANTS SECTION
		//*********************
		public const int ErrorCode501 = 501;
		public const int ErrorCode502 = 502;
		public const int ErrorCode511 = 511;
		public const int ErrorCode521 = 521;
		public const int ErrorCode522 = 522;
		public const int ErrorCode523 = 523;
		public const int ErrorCode524 = 524;
		public const int ErrorCode525 = 525;
		public const int ErrorCode531 = 531;
		public const int ErrorCode532 = 532;
		public const int ErrorCode533 = 533;
		public const int ErrorCode600 = 600;
		public const int ErrorCode601 = 601;
		public const int ErrorCode602 = 602;
		public const int ErrorCode611 = 611;
		public const int ErrorCode612 = 612;
		public const int ErrorCode613 = 613;
		public const int ErrorCode614 = 614;
		public const int ErrorCode615 = 615;
		public const int ErrorCode621 = 621;
		public const int ErrorCode622 = 622;
		/// <summary>
		/// AltErrorCode611 to AltErrorCode615 have the same values as ErrorCode611 to ErrorCode615,
		/// so either name yields the same number and the two cannot both be case labels in one
		/// switch.
		/// </summary>
		public const int AltErrorCode611 = 611;
		public const int AltErrorCode612 = 612;
		public const int AltErrorCode613 = 613;
		public const int AltErrorCode614 = 614;
		public const int AltErrorCode615 = 615;
		/// <summary>
		/// 616 to 619 are declared out of numeric order; declaration order has no effect on const
		/// values.
		/// </summary>
		public const int ErrorCode616 = 616;
		public const int ErrorCode617 = 617;
		public const int ErrorCode619 = 619;
		public const int ErrorCode618 = 618;
		public const int ErrorCode701 = 701;
		public const int ErrorCode702 = 702;
		public const int ErrorCode703 = 703;
		public const int ErrorCode704 = 704;
		public const int ErrorCode705 = 705;
		public const int ErrorCode711 = 711;
		public const int ErrorCode712 = 712;
		/// <summary>
		/// AltErrorCode712 equals ErrorCode712.
		/// </summary>
		public const int AltErrorCode712 = 712;
		public const int ErrorCode721 = 721;
		public const int ErrorCode731 = 731;
		public const int ErrorCode732 = 732;
		public const int ErrorCode733 = 733;
		public const int ErrorCode734 = 734;
		public const int ErrorCode741 = 741;
		public const int ErrorCode751 = 751;
		public const int ErrorCode761 = 761;
		public const int ErrorCode762 = 762;
		public const int ErrorCode771 = 771;
		public const int ErrorCode772 = 772;
		public const int ErrorCode773 = 773;
		public const int ErrorCode774 = 774;
		public const int ErrorCode775 = 775;
		public const int ErrorCode776 = 776;
		public const int ErrorCode777 = 777;
		public const int ErrorCode778 = 778;
		public const int ErrorCode801 = 801;
		public const int ErrorCode901 = 901;
		public const int ErrorCode902 = 902;
		public const int ErrorCode903 = 903;
		public const int ErrorCode904 = 904;
		/// <summary>
		/// 1001 and 1002 also exist as SyntaxError and SegmentOrderError in EdiConstants, and 1101
		/// as UnknownSegmentError, so one number can carry either name.
		/// </summary>
		public const int ErrorCode1001 = 1001;
		public const int ErrorCode1002 = 1002;
		public const int ErrorCode1101 = 1101;
		/// <summary>
		/// 651 and 661–665 follow the 1000 codes in the listing but belong numerically to the 600
		/// range.
		/// </summary>
		public const int ErrorCode651 = 651;
		public const int ErrorCode661 = 661;
		public const int ErrorCode662 = 662;
		public const int ErrorCode663 = 663;
		public const int ErrorCode664 = 664;
		public const int ErrorCode665 = 665;
		/// <summary>
		/// 3000–3010 is an unbroken run of eleven codes.
		/// </summary>
		public const int ErrorCode3000 = 3000;
		public const int ErrorCode3001 = 3001;
		public const int ErrorCode3002 = 3002;
		public const int ErrorCode3003 = 3003;
		public const int ErrorCode3004 = 3004;
		public const int ErrorCode3005 = 3005;
		public const int ErrorCode3006 = 3006;
		public const int ErrorCode3007 = 3007;
		public const int ErrorCode3008 = 3008;
		public const int ErrorCode3009 = 3009;
		public const int ErrorCode3010 = 3010;
		/// <summary>
		/// 4001 and 4002 are the values HttpRequestReader throws as literals when the input stream
		/// or the request context cannot be obtained.
		/// </summary>
		public const int ErrorCode4000 = 4000;
		public const int ErrorCode4001 = 4001;
		public const int ErrorCode4002 = 4002;
		/// <summary>
		/// 1201 to 1244 form an unbroken run of 44 codes.
		/// </summary>
		public const int ErrorCode1201 = 1201;
		/// <summary>
		/// 432 sits among the 1200 codes but is the only value below 500 in this class.
		/// </summary>
		public const int ErrorCode432 = 432;
		public const int ErrorCode1202 = 1202;
		public const int ErrorCode1203 = 1203;
		public const int ErrorCode1204 = 1204;
		public const int ErrorCode1205 = 1205;
		public const int ErrorCode1206 = 1206;
		public const int ErrorCode1207 = 1207;
		public const int ErrorCode1208 = 1208;
		public const int ErrorCode1209 = 1209;
		public const int ErrorCode1210 = 1210;
		public const int ErrorCode1211 = 1211;
		public const int ErrorCode1212 = 1212;
		public const int ErrorCode1213 = 1213;
		public const int ErrorCode1214 = 1214;
		public const int ErrorCode1215 = 1215;
		public const int ErrorCode1216 = 1216;
		public const int ErrorCode1217 = 1217;
		public const int ErrorCode1218 = 1218;
		public const int ErrorCode1219 = 1219;
		public const int ErrorCode1220 = 1220;
		public const int ErrorCode1221 = 1221;
		public const int ErrorCode1222 = 1222;
		public const int ErrorCode1223 = 1223;
		public const int ErrorCode1224 = 1224;
		public const int ErrorCode1225 = 1225;
		public const int ErrorCode1226 = 1226;
		public const int ErrorCode1227 = 1227;
		public const int ErrorCode1228 = 1228;
		public const int ErrorCode1229 = 1229;
		public const int ErrorCode1230 = 1230;
		public const int ErrorCode1231 = 1231;
		public const int ErrorCode1232 = 1232;
		public const int ErrorCode1233 = 1233;
		public const int ErrorCode1234 = 1234;
		public const int ErrorCode1235 = 1235;
		public const int ErrorCode1236 = 1236;
		public const int ErrorCode1237 = 1237;
		public const int ErrorCode1238 = 1238;
		public const int ErrorCode1239 = 1239;
		public const int ErrorCode1240 = 1240;
		public const int ErrorCode1241 = 1241;
		public const int ErrorCode1242 = 1242;
		public const int ErrorCode1243 = 1243;
		public const int ErrorCode1244 = 1244;
	} // class.ErrorCodes

} // namespace.QuadeRix
