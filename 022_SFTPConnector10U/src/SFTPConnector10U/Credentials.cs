/*
 * Opens a write-only stream through RemoteFile.OpenStream and keeps it as the ChainedStream's
 * inner stream; every constructor overload funnels into the last, defaulting to overwrite mode and
 * FileShare.None.
 */
namespace SFTPConnector10U {

    internal sealed class Credentials : ChainedStream
    {
        /// <summary>
        /// Resolves the target with GetFullPath, unlike the overload below, which uses GetPath.
        /// </summary>
        internal Credentials(RemoteFile b) : this(b.GetFullPath(), false)
        {
        }

        internal Credentials(RemoteFile b, bool c) : this(b.GetPath(), c)
        {
        }

        internal Credentials(string b) : this(b, false)
        {
        }

        internal Credentials(string b, bool c) : this(b, c, System.IO.FileShare.None)
        {
        }

        internal Credentials(string b, bool c, System.IO.FileShare k)
        {
            try
            {
                // A true c appends to existing content; false creates or truncates the target.
                InnerStream = RemoteFile.OpenStream(b, c ? System.IO.FileMode.Append : System.IO.FileMode.Create, System.IO.FileAccess.Write, k);
            } catch(System.Exception ex) {
                System.Exception ex2 = ex;
                // Any opening failure surfaces as IOException, keeping the original exception as
                // inner.
                throw new System.IO.IOException(nsoftware.Sys.Internal.Public.RasNative.GetExceptionMessage<System.Exception>(ex2, 904, 899), ex2);
            }
        }
    }
}
