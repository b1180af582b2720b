/*
 * Declares an abstract asymmetric-algorithm base with BigInteger prime, public and private fields,
 * and abstract block key-exchange and ElGamalParameters import and export methods. Its XML
 * round-trip does nothing. Each static helper performs one string, version or symmetric-key
 * operation only when the XOR of two of its arguments, minus a fixed constant, is zero. In every
 * other case the helper returns null or false.
 */
using BigInteger = FenreNix.BigIntegerWrapper;
namespace ZipOpsc
{
    internal abstract class EncodingGuard : System.Security.Cryptography.AsymmetricAlgorithm
    {
        internal BigInteger prime;
        internal BigInteger publicValue;
        internal BigInteger privateValue;
        public abstract byte[] DecryptKeyExchange(byte[][] blocks);
        public abstract byte[][] EncryptKeyExchange(byte[] data);
        public abstract ElGamalParameters ExportParameters(bool includePrivateParameters);
        public abstract void ImportParameters(ElGamalParameters parameters);
        /// <summary>
        /// FromXmlString ignores its input and ToXmlString returns an empty string, so XML cannot
        /// carry keys for this type.
        /// </summary>
        public override void FromXmlString(string xmlString) {}
        public override string ToXmlString(bool includePrivateParameters)
        {
            return "";
        }
        protected EncodingGuard() {}
        /// <summary>
        /// The value selector XOR key, minus 9, picks the comparison: 0 is Equals, 1 is EndsWith, 2
        /// is StartsWith, and anything else returns false. For example, selector 12 and key 5 give
        /// 9, so Equals is used. Both arguments are cast to string, so values that are not strings
        /// throw InvalidCastException.
        /// </summary>
        internal static bool CompareStrings<T0, T1>(T1 text, T0 value, int key, char selector) where T0 : class where T1 : class
        {
            switch ((selector ^ key) - 9)
            {
            case 0:
                return ((string)(object)text).Equals((string)(object)value);
            case 1:
                return ((string)(object)text).EndsWith((string)(object)value);
            case 2:
                return ((string)(object)text).StartsWith((string)(object)value);
            default:
                return false;
            }
        }
        internal static System.Version GetRuntimeVersion(int key, char salt)
        {
            if ((key ^ salt) - 9 == 0)
            {
                return System.Environment.Version;
            }
            return null;
        }
        internal static byte[] GetSymmetricKey<T0>(T0 algorithm, char key, short salt) where T0 : System.Security.Cryptography.SymmetricAlgorithm
        {
            if ((key ^ salt) - 54 == 0)
            {
                return algorithm.Key;
            }
            return null;
        }
        internal static string ConcatStrings<T0, T1, T2>(T2 first, T1 second, T0 third, short key, short salt) where T0 : class where T1 : class where T2 : class
        {
            if ((key ^ salt) - 83 == 0)
            {
                return string.Concat((string)(object)first, (string)(object)second, (string)(object)third);
            }
            return null;
        }
        internal static string ReplaceText<T0>(T0 text, char oldChar, char newChar, char key, int salt) where T0 : class
        {
            if ((key ^ salt) - 16 == 0)
            {
                return ((string)(object)text).Replace(oldChar, newChar);
            }
            return null;
        }
    }
}
