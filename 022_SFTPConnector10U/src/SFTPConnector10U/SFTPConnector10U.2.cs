/*
 * Holds EDI attachment data, writes log files under generated paths, and parses a received MDN
 * (message disposition notification) into its parts. EdiAttachment keeps a body, a display name
 * and a content type, and copies the content type's charset parameter and a quote-trimmed file
 * name into inherited fields. LogFileWriter does nothing when writing until OpenLogFile has set a
 * non-empty base path, which it builds by expanding %token% patterns and then picking an unused
 * ".log" name. MdnMessage decodes raw MIME text with MimeEncoder2, unwraps a multipart/signed
 * wrapper, and then pulls out the human-readable text, the disposition part, the received MIC and
 * the original message ID.
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace SFTPConnector10U
{
    /// <summary>
    /// Attachment model whose inherited fields hold parsed values: Port carries the charset
    /// (returned by GetNullString), HostName the file name, and Buffer the label.
    /// </summary>
    internal sealed class EdiAttachment : SessionBase
    {
        // Fields
        private byte[] body;
        private string displayName;
        private string reference;
        private string notes;
        private SetOfAttributeEntries.cr content;

        // Constructors
        public EdiAttachment()
        {
            // Defaults give a new attachment the media type "application/edi-x12" and the file
            // name "rfc1767.edi" until ParseContentType or SetDisplayName replace them.
            this.content = new SetOfAttributeEntries.cr();
            this.body = ProtocolConstants.EmptyBytes;
            this.content.M = "application/edi-x12";
            this.displayName = "";
            this.HostName = "rfc1767.edi";
            this.Buffer = "";
            this.Port = null;
            this.reference = null;
            this.notes = "";
            this.content.a = null;
            this.Encoding = null;
        }

        // Methods
        public byte[] GetBody() =>
            this.body;

        public void SetBody(byte[] value)
        {
            this.body = value;
        }

        public string GetMediaType() =>
            this.content.M;

        public void ParseContentType(string contentType)
        {
            // The whole header value, parameters included, is kept as the media type. The
            // parameters are parsed separately only to find the charset.
            this.content.M = contentType;
            // The header is split into name/value pairs by the cookie parser. Every pair named
            // charset overwrites Port, so when a header repeats it the last one wins, and without
            // one Port keeps its earlier value.
            ObjectList parameters = (ObjectList) CookiePair.ParseCookieHeader(contentType);
            for (int num2 = 0; num2 < parameters.GetCount(); num2++)
            {
                CookiePair parameter = (CookiePair) parameters.GetItemAt(num2);
                if (parameter.MatchesName("charset"))
                {
                    this.Port = parameter.GetValue();
                }
            }
        }

        public string GetDisplayName() =>
            this.displayName;

        public void SetDisplayName(string name)
        {
            this.displayName = name;
            // Unlike SetName, this also derives the file name from the name RemoteFile reports for
            // the display name, passed through ParseCharset.
            this.ParseCharset(new RemoteFile(name).GetName());
        }

        public void SetName(string value)
        {
            this.displayName = value;
        }

        public void SetLabel(string value)
        {
            this.Buffer = value;
        }

        public ChainedStream GetHeader()
        {
            return (ChainedStream) this.content.a;
        }

        public ChainedStream GetAttachmentInfo()
        {
            return (this.Encoding as ChainedStream);
        }

        public string GetFileName() =>
            this.HostName;

        public void ParseCharset(string val)
        {
            // A null or empty value leaves the current file name untouched.
            if ((val != null) && !CodeLengthEncoder.AreStringsEqual<string, string>(val, "", '\u018B', 447))
            {
                int start = 0;
                // length acts as an exclusive end index. start moves right past leading double
                // quotes, and the end moves left past trailing ones, but never below start.
                int length = HttpFileReceiver.GetStringLength<string>(val, 113, '$');
                while ((start < HttpFileReceiver.GetStringLength<string>(val, 823, '\u0362')) && (SocketChannelBase.ReadCharAt<string>(val, start, '\u026C', 570) == '"'))
                {
                    start++;
                }
                while ((length > start) && (SocketChannelBase.ReadCharAt<string>(val, length - 1, '\u02CF', 665) == '"'))
                {
                    length--;
                }
                // For the input "\"a.edi\"" (seven characters), start ends at 1 and the end at 6.
                // A value made only of quotes, such as "\"\"", drives start to 2, so the range is
                // empty.
                this.HostName = PemCodec.Substring(val, start, length);
            }
        }

        public void SetTextValue(string FieldValue)
        {
            this.Port = FieldValue;
        }

        public override string GetNullString()
        {
            return this.Port;
        }

        internal static void ApplyUserAgent<T0, T1>(T0 request, T1 userAgent, int x, short z) where T0 : HttpWebRequest where T1 : class
        {
            // The cast needs userAgent to be a string at run time. Any other reference type throws
            // InvalidCastException.
            request.UserAgent = (string) (object) userAgent;
        }

        internal static byte[] ComputeStreamHash<T0, T1>(T0 algorithm, T1 stream, int x, short z) where T0 : HashAlgorithm where T1 : Stream
        {
            return algorithm.ComputeHash(stream);
        }
    }

    /// <summary>
    /// Writes are silently skipped while logPath is empty, so OpenLogFile must run first. The
    /// enabled flag is only stored and returned here and does not decide whether bytes are written.
    /// </summary>
    internal sealed class LogFileWriter : IBlockReader
    {
        // Fields
        private string logPath = "";
        private bool enabled = false;
        /// <summary>
        /// Static, so every LogFileWriter instance in the process shares one lock while checking
        /// for and creating log file names.
        /// </summary>
        private static object fileLock = new object();

        // Methods
        public static string CurrentTimestamp() =>
            HttpDateTime.FormatDefault("");

        public void ClearPath()
        {
            this.logPath = "";
        }

        public bool HasPath() =>
            !CodeLengthEncoder.AreStringsEqual<string, string>(this.logPath, "", '\u00E7', 211);

        public string GetPath() =>
            this.logPath;

        public void WriteLog(string fileName, string text)
        {
            if (CodeLengthEncoder.AreStringsEqual<string, string>(this.logPath, "", '\u027A', 590))
            {
                return;
            }
            this.WriteBytes(fileName, PemCodec.EncodeUtf8(text));
        }

        protected internal void WriteBytes(string fileName, byte[] buf)
        {
            // Null or zero-length buffers are ignored rather than producing an empty write.
            if ((CodeLengthEncoder.AreStringsEqual<string, string>(this.logPath, "", '\u02A7', 659) || (buf == null)) || (buf.Length == 0))
            {
                return;
            }
            this.WriteBytesRange(fileName, buf, 0, buf.Length);
        }

        protected internal void WriteBytesRange(string fileName, byte[] buf, int offset, int length)
        {
            // Requests with an offset past the end or a non-positive length are dropped without
            // error.
            if (((CodeLengthEncoder.AreStringsEqual<string, string>(this.logPath, "", '\u03A0', 916) || (buf == null)) || (offset >= buf.Length)) || (length <= 0))
            {
                return;
            }
            // The length is clipped to the bytes left after offset. For example, a 10-byte buffer
            // with offset 8 and length 5 writes 2 bytes.
            length = MelmeTro.SftpconnectorOps.Util.GetMinimum(buf.Length - offset, length, 824, '\u0378');
            ChainedStream logger = null;
            try
            {
                try
                {
                    // logPath is a base path without an extension, and the caller's fileName is
                    // appended to it. A new stream is opened on every call.
                    logger = new Credentials(StringJoiner.JoinStrings<string, string>(this.logPath, fileName, 397, '\u01FF'), true);
                    logger.WriteBlock(buf, offset, length);
                }
                catch (Exception exception)
                {
                    // Any write failure is rethrown as SftpException2 with code 701 and a message
                    // naming the log path.
                    string msg = ConcatHelper.D<string, string, string, string>("Unable to write log file ", this.logPath, ": ", SftpException2.i(exception), '-', '\u001E');
                    throw new SftpException2(701, msg);
                }
            }
            finally
            {
                if (logger != null)
                {
                    try
                    {
                        // A flush failure is swallowed so that it cannot hide the result of the
                        // write, or the exception already in flight.
                        logger.Flush();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public void OpenLogFile(Wy logSettings)
        {
            // The directory pattern from the settings is expanded first, and ExpandLogDirectory
            // stores the expanded value back into the settings.
            string directory = this.ExpandLogDirectory(logSettings);
            RemoteFile file;
            try
            {
                directory = new RemoteFile(directory).GetFullPath();
                // The full path gets the platform separator appended unless the separator check
                // succeeds, so the file name can be joined on directly. The directories are then
                // created, and any failure there becomes error 701.
                if (!TcpConnection.EvaluateState<string, string>(directory, RandomSource.JoinValues<object, object>("", RemoteFile.SeparatorChar(), 'L', 21), 273, 294))
                {
                    directory = RandomSource.JoinValues<object, object>(directory, RemoteFile.SeparatorChar(), '\u0007', 94);
                }
                file = new RemoteFile(directory);
                file.CreateDirectories();
            }
            catch (Exception exception)
            {
                string message = ConcatHelper.D<string, string, string, string>("Cannot create log directory \"", directory, "\": ", SftpException2.i(exception), '\u0098', '\u00AB');
                throw new SftpException2(701, message);
            }
            string fileName = logSettings.GetIssuer();
            // A null or empty file-name pattern falls back to "%Timestamp%".
            if (!((fileName != null) && (HttpFileReceiver.GetStringLength<string>(fileName, 48, 'e') > 0)))
            {
                fileName = "%Timestamp%";
            }
            fileName = StringJoiner.JoinStrings<string, string>(directory, this.ExpandPattern(logSettings, fileName), 744, '\u029A');
            // Checking for a name and creating the file happen under the shared lock, so two
            // writers in this process cannot claim the same file name. Monitor.Exit in the finally
            // block releases the lock even when an exception is thrown.
            object lockObject = LogFileWriter.fileLock;
            ArchiveSettings.EnterLock<object>(lockObject, 804, 851);
            try
            {
                file = new RemoteFile(StringJoiner.JoinStrings<string, string>(fileName, ".log", 871, '\u0315'));
                try
                {
                    // When base.log already exists or cannot be created, the names base-2.log
                    // through base-2000.log are tried in order and the first one created wins. For
                    // example, with app.log and app-2.log present, app-3.log is created and
                    // logPath becomes the directory plus "app-3".
                    if (file.Exists() || !file.TryCreateFile())
                    {
                        bool flag = false;
                        int i;
                        for (i = 2; i <= 2000; i++)
                        {
                            object[] args = new object[] { fileName, "-", i, ".log" };
                            file = new RemoteFile(SftpConnectorException.JoinToString(args, 273, 345));
                            if (!file.Exists() && file.TryCreateFile())
                            {
                                flag = true;
                                break;
                            }
                        }
                        if (!flag)
                        {
                            // If all 1999 numbered names fail, error 701 is raised and logPath
                            // keeps its previous value.
                            string str2 = StringJoiner2.K<string, string, string>("Cannot create log file in directory \"", directory, "\": access denied or too many duplicate logs detected.", 957, 937);
                            throw new SftpException2(701, str2);
                        }
                        fileName = string.Concat(fileName, "-", i);
                    }
                }
                catch (IOException exception2)
                {
                    string str38 = "Cannot create log file in directory \"" + directory + "\": " + SftpException2.i(exception2);
                    throw new SftpException2(701, str38);
                }
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            // The stored path leaves out ".log", which WriteBytesRange callers must supply through
            // their fileName argument.
            this.logPath = fileName;
        }

        private string ExpandLogDirectory(Wy logSettings)
        {
            string str = this.ExpandPattern(logSettings, logSettings.GetSubject());
            logSettings.SetAlias(str);
            return str;
        }

        /// <summary>
        /// Text between a pair of % signs is a token. Timestamp gives the default timestamp, Date
        /// gives yyyy-MM-dd, "date:FORMAT" uses the given format, and any other token is offered to
        /// logSettings.CheckAlias. Patterns that are null or at most one character long come back
        /// unchanged.
        /// </summary>
        private string ExpandPattern(Wy logSettings, string pattern)
        {
            string str3;
            if ((pattern != null) && (HttpFileReceiver.GetStringLength<string>(pattern, 997, '\u03B0') > 1))
            {
                TextBuffer result = new TextBuffer();
                TextBuffer token = new TextBuffer();
                bool flag = false;
                foreach (char ch in FileStreamBase.ConvertToCharArray<string>(pattern, '\u030B', 817))
                {
                    if (flag)
                    {
                        if (ch == '%')
                        {
                            flag = false;
                            string str = token.ToText();
                            token.J(0);
                            if (PemCodec.EqualsIgnoreCase(str, "Timestamp"))
                            {
                                result.Append(CurrentTimestamp());
                            }
                            else if (PemCodec.EqualsIgnoreCase(str, "Date"))
                            {
                                result.Append(HttpDateTime.FormatDefault("yyyy-MM-dd"));
                            }
                            else if (NameComponent.CheckPrefix<string, string>(SetOfAttributeEntries.ReadEnvironmentVariable<string>(str, 84, 32), "date:", '\u00A8', '\u00E7'))
                            {
                                // Skips the five characters of "date:" so the rest of the token is
                                // the format string.
                                string dateFormat = PemCodec.SubstringFrom(str, 5);
                                result.Append(HttpDateTime.FormatDefault(dateFormat));
                            }
                            else if (!logSettings.CheckAlias(result, str))
                            {
                                // An unresolved token is written back with its opening % only.
                                // Resetting the flag makes the closing % open a new token, so
                                // "%Foo%bar" becomes "%Foo" and then collects "bar" as a pending
                                // token.
                                result.Append(RandomSource.JoinValues<object, object>('%', str, '\u0312', 843));
                                flag = true;
                            }
                            continue;
                        }
                        token.Append(ch);
                        continue;
                    }
                    if (ch == '%')
                    {
                        flag = true;
                        continue;
                    }
                    result.Append(ch);
                }
                // At the end, a still-open token is restored as literal text: the % is appended
                // first, then the pending token. So "%Foo%bar" round-trips unchanged and "a%b"
                // stays "a%b".
                if (flag)
                {
                    result.Append('%');
                }
                if (token.GetCapacity() > 0)
                {
                    result.Append(token.ToText());
                }
                str3 = result.ToText();
            }
            else
            {
                str3 = pattern;
            }
            return str3;
        }

        public void WriteDataFile(string fileName, byte[] buf, int offset, int length)
        {
            this.WriteBytesRange(StringJoiner.JoinStrings<string, string>(".dat", fileName, 985, '\u03AB'), buf, offset, length);
        }

        public bool IsEnabled() =>
            this.enabled;

        public void SetEnabled(bool FieldValue)
        {
            this.enabled = FieldValue;
        }
    }

    /// <summary>
    /// Parsed MDN whose inherited fields hold results: UserLogin holds the disposition-notification
    /// content, IsConnected the signed flag, Fingerprint the protocol parameter of a signed content
    /// type, and Passphrase a free-text remark.
    /// </summary>
    internal sealed class MdnMessage : SessionBase
    {
        // Fields
        private string readableText;
        private string originalMessageId;
        private string rawMessage;
        private byte[] data;
        private ReservedTypes.NamedValue receivedMic;

        // Constructors
        public MdnMessage()
        {
            this.receivedMic = new ReservedTypes.NamedValue();
            this.UserLogin = "";
            this.readableText = "";
            this.receivedMic.Name = "";
            this.originalMessageId = "";
            this.rawMessage = "";
            this.data = ProtocolConstants.EmptyBytes;
            this.Passphrase = "";
            this.IsConnected = false;
            this.Fingerprint = "";
        }

        public MdnMessage(string msgSource, byte[] msgContents)
        {
            this.receivedMic = new ReservedTypes.NamedValue();
            this.UserLogin = "";
            this.readableText = "";
            this.receivedMic.Name = "";
            this.originalMessageId = "";
            this.rawMessage = "";
            this.data = ProtocolConstants.EmptyBytes;
            this.Passphrase = "";
            this.IsConnected = false;
            this.Fingerprint = "";
            this.rawMessage = msgSource;
            this.data = msgContents;
            // The raw header text and the body bytes are handed to the MIME encoder, which parses
            // them into parts. The decoded content value then replaces rawMessage.
            MimeEncoder2 encoder = new MimeEncoder2(null, new object());
            encoder.SetDescription(this.rawMessage);
            encoder.SetContentBytes(this.data);
            encoder.EncodeFromStream();
            this.rawMessage = encoder.GetContentValue();
            // The message counts as signed when the decoded text contains "multipart/signed".
            this.IsConnected = !(TextSearchHelper.FindTextIndex<string, string>(SetOfAttributeEntries.ReadEnvironmentVariable<string>(this.rawMessage, 341, 289), "multipart/signed", 64, 42) == -1);
            if (this.IsConnected)
            {
                this.Fingerprint = "";
                ObjectList headerfields = new ObjectList();
                HeaderCollection.ParseHeaders(headerfields, this.rawMessage);
                string contentType = SmimeMessage.ExtractHeaderValue(headerfields, "Content-Type");
                // Drops everything up to the first ';' so that only parameters remain. When there
                // is no ';', the index -1 plus 1 gives 0 and the whole value is parsed.
                contentType = PemCodec.SubstringFrom(contentType, TextSearchHelper.FindTextIndex<string, string>(contentType, ";", 596, 574) + 1);
                ObjectList parameters = (ObjectList) CookiePair.ParseCookieHeader(contentType);
                for (int i = 0; i < parameters.GetCount(); i++)
                {
                    CookiePair parameter = (CookiePair) parameters.GetItemAt(i);
                    if (parameter.MatchesName("protocol"))
                    {
                        this.Fingerprint = parameter.GetValue();
                    }
                }
                // The first part of a signed message is re-parsed in place, so the loops below
                // search the inner MIME parts rather than the signature wrapper.
                MimePart part = encoder.GetPart(0);
                encoder.SetDescription(part.GetHeaderText());
                encoder.SetContentBytes(part.GetContent());
                encoder.EncodeFromStream();
            }
            // Only the first part whose content type begins with "text/" is decoded as UTF-8 into
            // readableText.
            for (int j = 0; j < encoder.GetPartsList().GetCount(); j++)
            {
                if (NameComponent.CheckPrefix<string, string>(SetOfAttributeEntries.ReadEnvironmentVariable<string>(encoder.GetPart(j).GetContentType(), 311, 323), "text/", '\u0120', '\u016F'))
                {
                    this.readableText = PemCodec.BytesToUtf8Text(encoder.GetPart(j).GetContent());
                    break;
                }
            }
            int part1 = 0;
            // The first part of type message/disposition-notification supplies the disposition
            // content. Without one, UserLogin stays empty and the header lookups below run on
            // empty text.
            while (part1 < encoder.GetPartsList().GetCount())
                if (CodeLengthEncoder.AreStringsEqual<string, string>(SetOfAttributeEntries.ReadEnvironmentVariable<string>(encoder.GetPart(part1).GetContentType(), 212, 160), "message/disposition-notification", '\u0017', 35))
                {
                    this.UserLogin = PemCodec.BytesToUtf8Text(encoder.GetPart(part1).GetContent());
                    break;
                }
                else
                    part1++;
            // The disposition content is itself header-formatted, so it is parsed as headers to
            // read Received-Content-MIC and Original-Message-ID.
            ObjectList list4 = new ObjectList();
            HeaderCollection.ParseHeaders(list4, this.UserLogin);
            this.receivedMic.Name = SmimeMessage.ExtractHeaderValue(list4, "Received-Content-MIC");
            string messageId = SmimeMessage.ExtractHeaderValue(list4, "Original-Message-ID");
            // When the ID starts with '<', index moves past that character and length is reduced
            // by one before the substring is taken.
            int index = 0;
            int length = HttpFileReceiver.GetStringLength<string>(messageId, 685, '\u02F8');
            if (NameComponent.CheckPrefix<string, string>(messageId, "<", '\u03A8', '\u03E7'))
            {
                index++;
            }
            if (messageId.StartsWith("<"))
            {
                length--;
            }
            this.originalMessageId = PemCodec.Substring(messageId, index, length);
        }

        /// <summary>
        /// Stores the given values as they are, without any MIME parsing: origDispContentType goes
        /// into the disposition content, origUniqueMessageID into readableText, and rxMessageMIC
        /// into the received MIC.
        /// </summary>
        public MdnMessage(string msgSource, byte[] msgContents, string origDispContentType, string origUniqueMessageID, string rxMessageMIC)
        {
            this.receivedMic = new ReservedTypes.NamedValue();
            this.UserLogin = "";
            this.readableText = "";
            this.receivedMic.Name = "";
            this.originalMessageId = "";
            this.rawMessage = "";
            this.data = ProtocolConstants.EmptyBytes;
            this.Passphrase = "";
            this.IsConnected = false;
            this.Fingerprint = "";
            this.rawMessage = msgSource;
            this.data = msgContents;
            this.UserLogin = origDispContentType;
            this.readableText = origUniqueMessageID;
            this.receivedMic.Name = rxMessageMIC;
        }

        // Methods
        public string GetRawMessage() =>
            this.rawMessage;

        public byte[] GetData() =>
            this.data;

        public string GetContentDescription() =>
            this.UserLogin;

        public string GetOriginalMessageId() =>
            this.originalMessageId;

        public bool IsSigned() =>
            this.IsConnected;

        /// <summary>
        /// Returns the protocol parameter captured from a signed content type, or an empty string
        /// when the message was not signed.
        /// </summary>
        public string GetOsMajorVersion() =>
            this.Fingerprint;

        public void SetRemark(string FieldValue)
        {
            this.Passphrase = FieldValue;
        }

        public string GetRemark() =>
            this.Passphrase;

        internal static int GetCipherBlockSize<T0>(T0 algorithm, int selector, short key) where T0 : SymmetricAlgorithm
        {
            return algorithm.BlockSize;
        }
    }
}
