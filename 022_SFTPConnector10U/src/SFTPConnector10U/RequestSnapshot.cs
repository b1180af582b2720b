/*
 * Copies the current HTTP request into memory as soon as it is constructed, because the
 * constructor calls Capture, which reads every header and the whole body from HttpContext.Current.
 * The headers are flattened into one "Name: value" text block for GetHeaderText, and the body
 * bytes are kept for GetBody. The header collection itself is dropped once that text is built.
 * Failures surface as SftpException2: code 704 when there is no context, and 703 for anything else
 * raised while reading.
 */
using System;
using System.IO;
using System.Collections.Specialized;
using System.Web;

namespace SFTPConnector10U
{
    /// <summary>
    /// Captures the headers and the body of the current HTTP request.
    /// </summary>
    internal sealed class RequestSnapshot
    {
        /// <summary>
        /// Holds the request's header collection only while Capture runs. FormatMessage reads it,
        /// and Capture sets it back to null when it finishes.
        /// </summary>
        private System.Collections.Specialized.NameValueCollection _coll;
        private byte[] _data;
        private string _msg;
        
        
        // Private - return the requestor's http context
        private HttpContext GetContext()
        {
            return (HttpContext) HttpContext.Current;
        }
        
        public RequestSnapshot()
        {
            _msg = "";
            _data = new byte[0];
            _coll = null;
            Capture();
        }
        
        public string GetHeaderText()
        {
            return _msg;
        }
        
        
        public byte[] GetBody()
        {
            return _data;
        }
        
        /// <summary>
        /// Writes one line per key, in AllKeys order, as key, colon, space, value and CRLF. For
        /// example, headers Host=h and Accept=a give "Host: h\r\nAccept: a\r\n". It must run while
        /// _coll is still set.
        /// </summary>
        private void FormatMessage()
        {
            _msg = "";
            string[] names = _coll.AllKeys;
            for (int x = 0; x < names.Length; x++)
            {
                _msg += names[x] + ": " + _coll[names[x]] + "\r\n";
            }
        }
        
        public void Capture()
        {
            HttpContext ctx = GetContext();
            
            if (ctx == null)
            {
                throw new SftpException2(704, "There is not a current HTTP Context.");
            }
            
            try
            {
                HttpRequest request = (HttpRequest) ctx.Request;
                _coll = request.Headers;
                
                System.IO.Stream input = request.InputStream;
                byte[] buffer = new byte[4096];
                ByteBuffer ms = new ByteBuffer();
                int size;
                // Reads in 4096-byte chunks until Read returns 0, so a body of any length ends up
                // whole in the ByteBuffer.
                while ((size = input.Read(buffer, 0, buffer.Length)) > 0) 
                {
                    ms.AppendRange(buffer, 0, size);
                }
                
                _data = (byte[]) ms.ToArray();
                FormatMessage();
            }
            catch (System.Exception ex)
            {
                // An SftpException2 raised inside the block passes through unchanged, while any
                // other exception is wrapped with code 703.
                if (ex is SftpException2)
                {
                    throw (SftpException2) ex;
                }
                
                throw new SftpException2(703, SftpException2.GetExceptionString(ex));
            }
            
            _coll = null;
        }
    }
}
