/*
 * Named integer status codes with no behaviour beyond the resolver registration in the static
 * constructor.
 */
namespace SyleNia
{
    internal sealed class StatusCodes2
    {
        public const int Status143 = 143;

        public const int Status144 = 144;

        public const int Status221 = 221;

        public const int Status222 = 222;

        public const int Status270 = 270;

        public const int Status271 = 271;

        public const int Status272 = 272;

        public const int Status273 = 273;

        public const int Status274 = 274;

        public const int Status275 = 275;

        public const int Status276 = 276;

        public const int Status279 = 279;

        /// <summary>
        /// Status280B and Status280S share 280, just as Status283O and Status283T share 283. A
        /// switch over these constants therefore cannot use both names of a pair as case labels.
        /// </summary>
        public const int Status280B = 280;

        public const int Status280S = 280;

        public const int Status281 = 281;

        public const int Status282 = 282;

        public const int Status283O = 283;

        public const int Status283T = 283;

        public const int Status284 = 284;

        public const int Status285 = 285;

        public const int Status286 = 286;

        public const int Status287 = 287;

        public const int Status288 = 288;

        public const int Status289 = 289;

        public const int Status290 = 290;

        public const int Status291 = 291;

        public StatusCodes2()
        {
        }

        static StatusCodes2()
        {
            AsnResolverElement.RegisterResolver();
        }
    }
}
