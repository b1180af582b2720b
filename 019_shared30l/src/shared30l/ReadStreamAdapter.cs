/*
 * Wraps a ByteStream as a forward-only, read-only System.IO.Stream, so code that reads from a
 * Stream can pull bytes from it. Read, ReadByte, Close and Flush go straight to the wrapped
 * ByteStream, while writing, seeking, Length and Position throw NotSupportedException. The class
 * also holds static helpers that each pass a single call to a framework or CertLib method and
 * return its result.
 */
namespace shared30l {
    internal partial class ReadStreamAdapter : System.IO.Stream
    {
        /// <summary>
        /// Keeps the given ByteStream; every later Read, ReadByte, Close and Flush call acts on it.
        /// </summary>
        internal ReadStreamAdapter(ByteStream stream)
        {
            this.fia = stream;
        }
        public override bool CanRead 
        { 
            get { bool v = true; return v;} 
        }
        public override bool CanWrite 
        { 
            get { bool v = false; return v;} 
        }
        /// <summary>
        /// Reporting false tells Stream consumers in advance that Length, Position and Seek will
        /// throw.
        /// </summary>
        public override bool CanSeek 
        { 
            get { bool v = false; return v;} 
        }
        public override long Length 
        {
            get { throw new System.NotSupportedException("Length property not supported."); }
        }
        public override long Position
        {
            get { throw new System.NotSupportedException("Position property not supported.");}
            set { throw new System.NotSupportedException("Length property not supported."); }
        }
        public override void Close()
        {
            this.fia.Close();
        }
        public override void Flush()
        {
            this.fia.Flush();
        }
        public override int Read(byte[] buffer, int offset, int count)
        {
            // Stream.Read must return 0, not a negative value, at end of stream, so a -1 from
            // ReadRange becomes 0; any other count passes through as is.
            int v = this.fia.ReadRange(buffer, offset, count);
            return ((v == -1) ? 0 : v);
        }
        public override int ReadByte()
        {
            // No mapping is needed here, because Stream.ReadByte itself uses -1 for end of stream.
            int v = this.fia.ReadByte();
            return v;
        }
        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            throw new System.NotSupportedException("Seeking not supported.");
        }
        public override void SetLength(long value)
        {
            throw new System.NotSupportedException("SetLength not supported.");
        }
        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new System.NotSupportedException("Write not supported.");
        }
        public override void WriteByte(byte value)
        {
            throw new System.NotSupportedException("Write not supported.");
        }
        internal static void ImportDsaKey(System.Security.Cryptography.DSA dsa, System.Security.Cryptography.DSAParameters parameters, int keyA, int keyB)
        {
            dsa.ImportParameters(parameters);
        }
        internal static void SetRequestMethod(System.Net.WebRequest request, string method, int keyA, int keyB)
        {
            request.Method = method;
        }
        /// <summary>
        /// Hands the store handle, search string and data straight to CertLib.FindCert and returns
        /// its handle unchanged.
        /// </summary>
        internal static System.IntPtr FindCertificate(System.IntPtr store, string find, byte[] data, int keyA, int keyB)
        {
            return nsoftware.Sys.Internal.Public.CertLib.FindCert(store, find, data);
        }
        internal static System.Text.RegularExpressions.Match MatchPattern(System.Text.RegularExpressions.Regex regex, string input, int keyA, int keyB)
        {
            return regex.Match(input);
        }
        internal static System.Collections.Specialized.NameValueCollection GetRequestForm(System.Web.HttpRequest request, int keyA, int keyB)
        {
            return request.Form;
        }
    }
}
