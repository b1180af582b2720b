/*
 * Opens a write-only stream through Ze.A, storing it in r. The overloads all chain down to the
 * path, mode and share constructor, defaulting to overwrite and no sharing. Two static helpers sit
 * beside it: one returns a ControlCollection's enumerator, the other parses a byte.
 */
namespace shared30h
{
    internal sealed class FileWriter : JR
    {
        internal FileWriter(Ze file) : this(file.G(), false)
        {
        }

        internal FileWriter(Ze file, bool append) : this(file.P(), append)
        {
        }

        internal FileWriter(string path) : this(path, false)
        {
        }

        internal FileWriter(string path, bool append) : this(path, append, System.IO.FileShare.None)
        {
        }

        internal FileWriter(string path, bool append, System.IO.FileShare share)
        {
            try
            {
                // Append writes after the existing contents, while Create truncates an existing
                // file or makes a new one.
                r = Ze.A(path, append ? System.IO.FileMode.Append : System.IO.FileMode.Create, System.IO.FileAccess.Write, share);
            }
            catch (System.Exception ex)
            {
                // Any failure while opening is rethrown as an IOException that keeps the original
                // exception as its inner exception.
                throw new System.IO.IOException(ExceptionText.x(ex, '\u0091', 163), ex);
            }
        }

        internal static System.Collections.IEnumerator EnumerateCollection<TCollection>(TCollection collection, char key1, char key2) where TCollection : System.Web.UI.ControlCollection
        {
            return collection.GetEnumerator();
        }

        internal static bool TryParseByte<TValue>(TValue text, ref byte result, char key1, short key2) where TValue : class
        {
            // The cast throws InvalidCastException when text is not a string. A null text makes
            // TryParse return false and set result to 0.
            return byte.TryParse((string)(object)text, out result);
        }
    }
}
