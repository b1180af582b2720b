/*
 * Carries key material as public fields: a version, byte arrays and a curve context, with every
 * reference field starting as null so a reader can tell which parts were supplied.
 */
namespace SmtpOpsu
{
    internal sealed class KeyData
    {
        public int version;

        public byte[] seed = null;

        public byte[] generator = null;

        public byte[] modulus = null;

        public EcCurveInfo context = null;

        public byte[] exponent = null;

        public byte[] checksum = null;

        public KeyData()
        {
        }

        /// <summary>
        /// Groups parsing settings, counts and flags; its constructor is internal, so only code in
        /// this assembly can create one.
        /// </summary>
        internal sealed class ParseOptions
        {
            internal int length;

            internal string label;

            internal int count;

            internal bool isEnabled;

            internal long timestamp;

            internal bool isLocked;

            internal bool isStrictMode;

            internal bool isVerbose;

            internal StreamWrapper2 handler;

            internal bool isReady;

            internal bool isHidden;

            internal string description;

            internal ParseOptions()
            {
            }
        }
    }

}
