/*
 * Holds a static table of SSH channel request parameter formats, keyed by request type and
 * parameter name joined with a colon, along with two static helpers that convert between byte
 * arrays and text through PemCodec. The static constructor fills the table once, before any member
 * of the class is first used.
 */
using System.Collections;
namespace SFTPConnector10U
{
    internal sealed class ChannelRequest : ProtocolConstants
    {
        /// <summary>
        /// Each format lists, in wire order, every field up to and including the named one, using s
        /// for string, i for integer and f for boolean flag. For example, terminalheightrows is the
        /// third pty-req field, so its format is %s,i,i.
        /// </summary>
        private static Hashtable parameterFormats; static ChannelRequest()
        {
            parameterFormats = new Hashtable();
            MimeTypeTable.j(parameterFormats, "pty-req:terminaltype", "%s");
            MimeTypeTable.j(parameterFormats, "pty-req:terminalwidthcharacters", "%s,i");
            MimeTypeTable.j(parameterFormats, "pty-req:terminalheightrows", "%s,i,i");
            MimeTypeTable.j(parameterFormats, "pty-req:terminalwidthpixels", "%s,i,i,i");
            MimeTypeTable.j(parameterFormats, "pty-req:terminalheightpixels", "%s,i,i,i,i");
            MimeTypeTable.j(parameterFormats, "pty-req:terminalmodes", "%s,i,i,i,i,s");
            MimeTypeTable.j(parameterFormats, "x11-req:singleconnection", "%f");
            MimeTypeTable.j(parameterFormats, "x11-req:x11authprotocol", "%f,s");
            MimeTypeTable.j(parameterFormats, "x11-req:x11authcookie", "%f,s,s");
            MimeTypeTable.j(parameterFormats, "x11-req:x11screennumber", "%f,s,s,i");
            MimeTypeTable.j(parameterFormats, "env:variablename", "%s");
            MimeTypeTable.j(parameterFormats, "env:variablevalue", "%s,s");
            MimeTypeTable.j(parameterFormats, "exec:command", "%s");
            MimeTypeTable.j(parameterFormats, "exit-status:status", "%i");
            MimeTypeTable.j(parameterFormats, "exit-signal:signalName", "%s");
            MimeTypeTable.j(parameterFormats, "exit-signal:coreDumped", "%s,f");
            MimeTypeTable.j(parameterFormats, "exit-signal:errorMessage", "%s,f,s");
            MimeTypeTable.j(parameterFormats, "exit-signal:language", "%s,f,s,s");
            MimeTypeTable.j(parameterFormats, "subsystem:subsystem", "%s");
            MimeTypeTable.j(parameterFormats, "xon-xoff:clientcando", "%f");
            MimeTypeTable.j(parameterFormats, "signal:signalname", "%s");
        }
        public static string DecodeString(byte[] data)
        {
            return PemCodec.BytesToAsciiText(PemCodec.IntToBytes(8, data));
        }
        public static byte[] EncodeString(string text)
        {
            // The as cast yields null instead of throwing if CompressSlice returns anything other
            // than a byte array.
            return PemCodec.CompressSlice(8, PemCodec.EncodeAsciiOrLatin1(text)) as byte[];
        }
    }
}
