/*
 * Declares integer result codes from 143 to 291 as constants whose names repeat their values.
 */
namespace QuadeRix
{
	/// <summary> Numeric result codes.
	/// </summary>
	internal sealed class ResultCodes
	{
		public const int Code143 = 143;

		public const int Code144 = 144;

		public const int Code221 = 221;

		public const int Code222 = 222;


		public const int Code270 = 270;

		public const int Code271 = 271;

		public const int Code272 = 272;

		public const int Code273 = 273;

		public const int Code274 = 274;

		public const int Code275 = 275;

		public const int Code276 = 276;

		public const int Code279 = 279;

		public const int Code280 = 280;

		/// <summary>
		/// Code280Alt has the same value as Code280, and Code283Alt the same as Code283. Because of
		/// this, neither pair can appear as two case labels in one switch.
		/// </summary>
		public const int Code280Alt = 280;

		public const int Code281 = 281;

		public const int Code282 = 282;

		public const int Code283 = 283;

		public const int Code283Alt = 283; //  0x011b;

		public const int Code284 = 284;

		public const int Code285 = 285;

		public const int Code286 = 286;

		public const int Code287 = 287;

		public const int Code288 = 288;


		public const int Code289 = 289;

		public const int Code290 = 290;

		public const int Code291 = 291;
	}
}
