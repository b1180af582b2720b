/*
 * A byte stream whose ToString decodes all of its bytes with EncodingHelper's default encoding,
 * plus a helper that returns an IPHostEntry's alias list.
 */
namespace QuadeRix {

    internal sealed class TextStream : StreamWrapper {
        internal TextStream() {
        }

        public override string ToString() {
            byte[] data = ToArray();
            return EncodingHelper.CreateDefaultEncoding().GetString(data, 0, data.Length);
        }

        internal static string[] GetAliases<T0>(T0 m, short r, int v) where T0 : System.Net.IPHostEntry {
            string[] aliases = null;
            
            aliases = m.Aliases;
            
            return aliases;
        }
    }
}
