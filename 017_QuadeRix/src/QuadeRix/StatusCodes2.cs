/*
 * Holds a flat set of integer status codes as compile-time constants in one sealed internal class
 * with no state or behaviour, so callers only read these values.
 */
namespace QuadeRix
{
    internal sealed class StatusCodes2
    {
        public const int Code143 = 143;
        public const int Code191 = 191;
        public const int Code192 = 192;
        public const int Code193 = 193;
        public const int Code194 = 194;
        public const int Code195 = 195;
        public const int Code196 = 196;
        public const int Code197 = 197;
        public const int Code198 = 198;
        public const int Code199 = 199;
        public const int Code201 = 201;
        public const int Code202 = 202;
        /// <summary>
        /// Code202Alt repeats the value of Code202, so the two names compare equal and cannot both
        /// be case labels in one switch.
        /// </summary>
        public const int Code202Alt = 202;
        public const int Code203 = 203;
        public const int Code204 = 204;
        public const int Code220 = 220;
        public const int Code221 = 221;
        public const int Code222 = 222;
        public const int Code223 = 223;
        public const int Code228 = 228;
        public const int Code432 = 432;
        public const int Code501 = 501;
        public const int Code614 = 614;
        /// <summary>
        /// Values jump from 614 to 10000 and above, and nothing in the class ties the two ranges
        /// together.
        /// </summary>
        public const int Code10000 = 10000;
        public const int Code10273 = 10273;
        public const int Code10274 = 10274;
        public const int Code10275 = 10275;
        public const int Code10276 = 10276;
        /// <summary>
        /// Declared out of numeric order: 10283 and 10284 come before 10279, so the list is not
        /// sorted.
        /// </summary>
        public const int Code10283 = 10283;
        public const int Code10284 = 10284;
        public const int Code10279 = 10279;
        public const int Code10280 = 10280;
        public const int Code10281 = 10281;
        /// <summary>
        /// These Alt names repeat 10280, 10281 and, below, 10282; editing one copy alone makes them
        /// differ.
        /// </summary>
        public const int Code10280Alt = 10280;
        public const int Code10281Alt = 10281;
        public const int Code10282 = 10282;
        public const int Code10282Alt = 10282;
        public const int Code10285 = 10285;
        public const int Code10286 = 10286;
        public const int Code10287 = 10287;
        public const int Code10288 = 10288;
    }
}
