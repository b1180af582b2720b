/*
 * Defines a settings object, derived from TransformBase, that carries many fields and a set of
 * virtual hooks whose base versions do nothing or return fixed defaults. XmlDecryptionHandler in
 * this document calls SetAlgorithmUri, SetDigestMethod and SetKeyParameters on it while
 * decrypting, so an overriding class receives the algorithm and key details through these hooks.
 */
namespace QuadeRix
{
    internal class CryptoSettings : TransformBase, IBaseWriter2
    {
        internal CryptoSettings Inner;
        internal ElementList KeyInfo;
        internal StringList Header;
        internal StringList Body;
        internal int Offset;
        internal bool IsFinal;
        internal int Length;
        internal TextBuffer2 Buffer;
        internal EncryptedDataWriter Info;
        internal TextBuffer2 Output;
        internal StringList Input;
        internal StringList Tail;
        internal StringList Temp;
        internal TextBuffer2 Pending;
        internal TextBuffer2 Data;
        internal bool Flag;
        internal bool Done;
        internal CertificateRecord Context2;
        internal ElementList Certificate;

        public CryptoSettings(object owner, object source)
            : base(owner, source)
        {
        }

        /// <summary>
        /// Empty by default. XmlDecryptionHandler passes the EncryptedData Id, the index
        /// GetElementKindIndex gives for its Type, and its MimeType here.
        /// </summary>
        public virtual void SetKeyParameters(string id, int kind, string mimeType)
        {
        }

        public virtual void SetAlgorithmUri(string algorithm)
        {
        }

        /// <summary>
        /// Returns the inherited TripleDesName constant, unlike the other string getters here,
        /// which return an empty string.
        /// </summary>
        public virtual string GetKeyName()
        {
            return TripleDesName;
        }

        public virtual void SetPadding(bool padding)
        {
        }

        public virtual bool IsEnabled()
        {
            return false;
        }

        public virtual void SetDigestMethod(string digestMethod)
        {
        }

        public virtual string GetDefaultName()
        {
            return "";
        }

        public virtual void SetOutputName(string name)
        {
        }

        public virtual string GetDescription()
        {
            return "";
        }

        /// <summary>
        /// Holds a State number, a Length and a char array; its constructor sets none of them.
        /// </summary>
        internal sealed class ScanState
        {
            internal int State;
            internal int Length;
            internal char[] Chars;
            internal ScanState()
            {
            }
        }
        /// <summary>The smaller of the two numbers; the last two arguments are not used.</summary>
        internal static double ComputeWeight(double a, double b, char key1, int key2) { return System.Math.Min(a, b); }
    }
}
