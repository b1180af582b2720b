using System.IO;

namespace SyleNia
{
    internal sealed class CharLookupB : InflateStream
    {
        internal static char[] Symbols;

        public CharLookupB(ByteStream stream, InflateStream2 inflater, int first, int second, bool flag) : base(stream, (Inflater)inflater, first, second, flag)
        {
            inflater.SetInput(this);
        }

        public void Execute()
        {
            try
            {
                // An IOException from the fill is swallowed, so callers get no error.
                FillBuffer();
            }
            catch (IOException)
            {
            }
        }
    }
}
