/*
 * Models a message made of named headers that can hold several values each, plus a body, and moves
 * it between memory and disk in two layouts. In message layout, the headers are written as "Name:
 * value" lines, followed by a blank line and then the body, into <id>.eml. A body larger than
 * SplitThreshold goes instead into a companion <id>.data.eml that the Content-Location header
 * names. In raw layout only the body is written, under the message's file name. LoadMessage reads
 * either layout back and counts the header bytes, so OpenBodyStream can later seek past them;
 * header writes pass through SetHeaderValues, which remembers the first spelling of each name for
 * output.
 */
namespace QuadeRix
{
    using MelmeTro;
    using System;
    using System.Collections;
    using System.IO;
    using System.Security.Cryptography;

    public class MimeMessage3
    {
        /// <summary>
        /// Header names used by the class; the constructor registers these spellings in the name
        /// map, so GetHeaders and saved files show them exactly as written here.
        /// </summary>
        public const string MessageIdHeader = "Message-Id";
        public const string FilenameHeader = "Filename";
        public const string ContentTypeHeader = "Content-Type";
        public const string MimeVersionHeader = "MIME-Version";
        public const string ProcessedHeader = "Processed";
        public const string ContentLocationHeader = "Content-Location";
        public const string X12TransactionCodeHeader = "X12-TransactionCode";
        public const string EdifactTransactionCodeHeader = "EDIFACT-TransactionCode";
        /// <summary>
        /// Process result codes accepted by AddProcessResult and GetProcessResults and returned by
        /// ParseProcessResultType; any other code makes those methods throw RSBException.
        /// </summary>
        public const int ResultSuccess = 0;
        public const int ResultFailed = 1;
        public const int ResultPending = 2;
        public const int ResultPendingTimeout = 3;
        /// <summary>
        /// Texts written into, and searched for in, Processed header values. The Pending Timeout
        /// text contains the Pending text, which is why ParseProcessResultType tests it first.
        /// </summary>
        private const string SuccessText = "Success";
        private const string FailedText = "Failed";
        private const string PendingText = "Pending";
        private const string PendingTimeoutText = "Pending Timeout";
        /// <summary>
        /// Header lines and the separator between headers and body both use CRLF, in writing as
        /// well as in parsing.
        /// </summary>
        private const string LineBreak = "\r\n";
        /// <summary>
        /// Shared by every instance; it supplies the random suffix bytes of GenerateMessageId.
        /// </summary>
        private static RNGCryptoServiceProvider random = new RNGCryptoServiceProvider();
        /// <summary>
        /// 0x100000 is 1,048,576 bytes; SaveAsMessage moves a body longer than this into a separate
        /// .data.eml file instead of writing it inline.
        /// </summary>
        private static long SplitThreshold = 0x100000L;
        /// <summary>
        /// Path of the file the message was loaded from or last saved to. In message layout the
        /// body is read from this file at the recorded header offset.
        /// </summary>
        private string messageId;
        private string sourcePath;
        /// <summary>
        /// True when sourcePath holds headers followed by the body, so SaveAsRaw must strip the
        /// headers instead of copying the file as it is.
        /// </summary>
        private bool isMessageFormat;
        /// <summary>
        /// True only for a body file created by EnsureContentFile. Saving then transfers it with
        /// CopyFileIfNewer even when moveSource is false, while a file given through SetStoragePath
        /// is copied with CopyFile.
        /// </summary>
        private bool isTemporaryContent;
        private CharBuffer.ContentStore content;

        /// <summary>
        /// Rejects an empty id with RSBException. It then starts with empty header and name tables,
        /// no body file and -1 for both stored numbers; GetDataLength returns that -1 as the
        /// length, and OpenBodyStream treats it as having no body offset.
        /// </summary>
        public MimeMessage3(string messageId)
        {
            this.content = new CharBuffer.ContentStore();
            if (FileUtils.IsNullOrEmpty(messageId))
            {
                throw new MelmeTro.RSBException("CreateMessage", "MessageId can't be null or empty.");
            }
            this.messageId = messageId;
            this.content.I = new TypedTable<string, TypedList<string>>();
            this.content.gzg = new TypedTable<string, string>();
            this.content.n = null;
            this.content.Y = -1L;
            this.content.K = -1L;
            this.isMessageFormat = false;
            this.isTemporaryContent = false;
            // Seeds the key-to-name map with the standard spellings, so a lookup under these keys
            // in GetHeaders or BuildHeaderBytes yields the names as written here.
            this.content.gzg.Put(TransferEventsBase.EncodeValue<string>("Message-Id", 'Ǥ', 511), "Message-Id");
            this.content.gzg.Put(TransferEventsBase.EncodeValue<string>("Filename", 'Ϟ', 965), "Filename");
            this.content.gzg.Put(TransferEventsBase.EncodeValue<string>("Content-Type", 'ʛ', 640), "Content-Type");
            this.content.gzg.Put(TransferEventsBase.EncodeValue<string>("MIME-Version", 'Ö', 205), "MIME-Version");
            this.content.gzg.Put(TransferEventsBase.EncodeValue<string>("Processed", 'ʕ', 654), "Processed");
            this.content.gzg.Put(TransferEventsBase.EncodeValue<string>("Content-Location", 'δ', 943), "Content-Location");
            this.content.gzg.Put("X12-TransactionCode".ToLower(), "X12-TransactionCode");
            this.content.gzg.Put("EDIFACT-TransactionCode".ToLower(), "EDIFACT-TransactionCode");
        }

        public string GetMessageId()
        {
            object id = this.messageId;
            return (string) id;
        }

        public void SetMessageId(string messageId)
        {
            this.messageId = messageId;
        }

        /// <summary>
        /// When no Content-Type is stored, this derives one with As2Connector.GetMimeType from
        /// GetFileName or, failing that, from the body file's name, and stores it. The getter
        /// therefore also writes a header, and later calls return the stored value.
        /// </summary>
        public string GetContentType()
        {
            string str;
            if (FileUtils.IsNullOrEmpty(this.GetHeaderValue("Content-Type")))
            {
                str = null;
                if (!FileUtils.IsNullOrEmpty(this.GetFileName()))
                {
                    str = this.GetFileName();
                }
                else if (this.content.n != null)
                {
                    str = this.content.n.GetName();
                }
                this.SetHeaderValue("Content-Type", As2Connector.GetMimeType(str, null));
            }
            object obj2 = this.GetHeaderValue("Content-Type");
            return (string) obj2;
        }

        public void SetContentType(string contentType)
        {
            this.SetHeaderValue("Content-Type", contentType);
        }

        /// <summary>
        /// Appends to any existing values of the name and writes the whole list back through
        /// SetHeaderValues. An empty name or a null value is ignored, while an empty string is kept
        /// as a value.
        /// </summary>
        public void AddHeaderValue(string name, string value)
        {
            if (!FileUtils.IsNullOrEmpty(name) && (value != null))
            {
                TypedList<string> values = this.GetHeaderValues(name);
                if (values == null)
                {
                    values = new TypedList<string>();
                }
                SessionHandler.CollectState<ArrayList, object>(values, value, 179, 214);
                this.SetHeaderValues(name, values);
            }
        }

        /// <summary>
        /// Returns null when the name is empty or nothing is stored under its encoded key;
        /// otherwise it returns a new TypedList built from the stored collection.
        /// </summary>
        public TypedList<string> GetHeaderValues(string name)
        {
            TypedList<string> values;
            if (!FileUtils.IsNullOrEmpty(name) && SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(this.content.I, TransferEventsBase.EncodeValue<string>(name, 'ɚ', 577), 536, 'Ƀ'))
            {
                values = new TypedList<string>(this.content.I.Get(TransferEventsBase.EncodeValue<string>(name, 'ϛ', 960)) as ICollection);
            }
            else
            {
                values = null;
            }
            return values;
        }

        /// <summary>
        /// Returns null for a missing header or for an index past the end; for example, index 1 of
        /// a header with a single value gives null.
        /// </summary>
        public string GetHeaderValueAt(string name, int index)
        {
            TypedList<string> values = this.GetHeaderValues(name);
            object obj2;
            if ((values != null) && (values.CountItems() > index))
            {
                obj2 = values.PeekAt(index);
            }
            else
            {
                obj2 = null;
            }
            return (string) obj2;
        }

        /// <summary>
        /// Replaces all values of a header, and null values removes the header. The name map gets
        /// an entry only when the encoded key has none yet, so the first spelling recorded is the
        /// one that GetHeaders and saved files use.
        /// </summary>
        public void SetHeaderValues(string name, TypedList<string> values)
        {
            if (!FileUtils.IsNullOrEmpty(name))
            {
                string key = TransferEventsBase.EncodeValue<string>(name, '͐', 843);
                if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(this.content.I, key, 788, '\x034f'))
                {
                    // Removing first means that a null list leaves the header absent rather than
                    // still holding its old values.
                    this.content.I.RemoveAndGet(key);
                }
                if (values != null)
                {
                    if (!SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(this.content.gzg, key, 687, '˴'))
                    {
                        this.content.gzg.Put(key, name);
                    }
                    this.content.I.Put(key, values);
                }
            }
        }

        /// <summary>
        /// Returns only the first value; later values of a repeated header are not seen here.
        /// </summary>
        public string GetHeaderValue(string name)
        {
            object value = this.GetHeaderValueAt(name, 0);
            return (string) value;
        }

        /// <summary>
        /// A null value deletes the header instead of storing a null entry in its list.
        /// </summary>
        public void SetHeaderValue(string name, string value)
        {
            if (value != null)
            {
                TypedList<string> values = new TypedList<string>();
                SessionHandler.CollectState<ArrayList, object>(values, value, 947, 982);
                this.SetHeaderValues(name, values);
            }
            else
            {
                this.SetHeaderValues(name, null);
            }
        }

        /// <summary>
        /// Builds a fresh table keyed by display names, falling back to the stored key when the
        /// name map has no entry for it.
        /// </summary>
        public TypedTable<string, TypedList<string>> GetHeaders()
        {
            TypedTable<string, TypedList<string>> headers = new TypedTable<string, TypedList<string>>();
            ListCursor cursor = FileUtils.CopyMap<string, TypedList<string>>(this.content.I);
            while (cursor.HasNext())
            {
                string key = (string) cursor.Next();
                string name = key;
                if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(this.content.gzg, key, 885, '̮'))
                {
                    name = this.content.gzg.Get(key);
                }
                headers.Put(name, this.content.I.Get(key));
            }
            return headers;
        }

        /// <summary>
        /// Merges the given headers into the current ones: each name replaces its stored list and
        /// registers its spelling if new. Headers absent from the argument stay. Only a null
        /// argument clears the headers, and even then the name map is left as it is.
        /// </summary>
        public void SetHeaders(TypedTable<string, TypedList<string>> headers)
        {
            if (headers != null)
            {
                ListCursor cursor = FileUtils.CopyMap<string, TypedList<string>>(headers);
                while (cursor.HasNext())
                {
                    string name = (string) cursor.Next();
                    if (!SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(this.content.gzg, TransferEventsBase.EncodeValue<string>(name, '\x0380', 923), 862, '̅'))
                    {
                        this.content.gzg.Put(TransferEventsBase.EncodeValue<string>(name, 'ɧ', 636), name);
                    }
                    this.content.I.Put(TransferEventsBase.EncodeValue<string>(name, '\x009f', 132), headers.Get(name));
                }
            }
            else
            {
                this.content.I.Clear();
            }
        }

        /// <summary>
        /// Makes sure a body file exists, then opens a buffered writer on it. The caller must close
        /// the stream, as SetBodyBytes does.
        /// </summary>
        public Stream GetContentStream()
        {
            this.EnsureContentFile();
            Stream stream = new BufferedStream(new FileWriteStream(this.content.n, false));
            return (Stream) (stream);
        }

        /// <summary>
        /// Throws IOException when OpenBodyStream finds neither a body file nor a recorded body
        /// offset. That is the state of a newly constructed message whose body was never set.
        /// </summary>
        public Stream GetBodyStream()
        {
            object boundaryStream = this.OpenBodyStream();
            if (!(boundaryStream as Stream == null))
            {
                return (Stream) ((Stream) boundaryStream);
            }
            throw new System.IO.IOException("No Boundary.");
        }

        /// <summary>
        /// On a message without a body file this creates a temporary one, so the call has a side
        /// effect.
        /// </summary>
        public string GetStoragePath()
        {
            this.EnsureContentFile();
            object obj2 = this.content.n.GetPathOrFallback();
            return (string) obj2;
        }

        /// <summary>
        /// Points the body at an existing file. Clearing isTemporaryContent makes the save methods
        /// copy this file rather than transfer it, unless moveSource is requested.
        /// </summary>
        public void SetStoragePath(string path)
        {
            object obj2 = new FileWrapper(path);
            this.content.n = (FileWrapper) obj2;
            this.isTemporaryContent = false;
        }

        /// <summary>
        /// Reads the whole body from whichever source OpenBodyStream picks, and wraps IOException
        /// in RSBException. The stream is closed even when reading fails.
        /// </summary>
        public byte[] GetBodyBytes()
        {
            try
            {
                Stream stream = this.GetBodyStream();
                try
                {
                    return FileUtils.ReadStreamBytes((InputStream) stream);
                }
                finally
                {
                    IoHelper.CloseStream(stream, 'Ǒ', 0x1da);
                }
            }
            catch (IOException exception)
            {
                throw new MelmeTro.RSBException("getBoundaryData", FileUtils.ExceptionMessage(exception), exception);
            }
        }

        /// <summary>
        /// Writes the bytes into the body file, creating a temporary one first if needed, and
        /// closes the stream afterwards.
        /// </summary>
        public void SetBodyBytes(byte[] data)
        {
            try
            {
                Stream stream = this.GetContentStream();
                try
                {
                    stream.Write(data, 0, data.Length);
                }
                finally
                {
                    IoHelper.CloseStream(stream, 'Ǝ', 0x185);
                }
            }
            catch (IOException exception)
            {
                throw new MelmeTro.RSBException("setBoundaryData", FileUtils.ExceptionMessage(exception), exception);
            }
        }

        public string GetSourcePath()
        {
            object path = this.sourcePath;
            return (string) path;
        }

        public void SetSourcePath(string path)
        {
            this.sourcePath = path;
        }

        /// <summary>
        /// Resolves in this order: the Filename header, the name of sourcePath, the name of the
        /// body file, and finally &lt;messageId&gt;.eml. For example, no header, no paths and id m1
        /// give m1.eml.
        /// </summary>
        public string GetFileName()
        {
            string fileName = this.GetHeaderValue("Filename");
            if (FileUtils.IsNullOrEmpty(fileName))
            {
                if (!FileUtils.IsNullOrEmpty(this.sourcePath))
                {
                    fileName = new FileWrapper(this.sourcePath).GetName();
                }
                else if (this.content.n != null)
                {
                    fileName = this.content.n.GetName();
                }
                else
                {
                    fileName = this.GetMessageId() + ".eml";
                }
            }
            return fileName;
        }

        public void SetFileName(string fileName)
        {
            this.SetHeaderValue("Filename", fileName);
        }

        /// <summary>
        /// Body length is the body file's length when there is one; otherwise it is the value
        /// recorded by LoadMessage or a save, which is -1 for a new message that has no body.
        /// </summary>
        public long GetDataLength()
        {
            long l;
            if (this.content.n == null)
            {
                l = this.content.Y;
            }
            else
            {
                l = this.content.n.Length;
            }
            return l;
        }

        /// <summary>
        /// Deletes the body file and the sourcePath file from disk, not only the references. It
        /// also drops all headers and both recorded numbers, so GetBodyStream throws until a new
        /// body is set. The message id and the name map are kept.
        /// </summary>
        public void Reset()
        {
            if (this.content.n != null)
            {
                FileUtils.DeleteDirectory(this.content.n.GetPathOrFallback());
                this.content.n = null;
            }
            this.content.Y = -1;
            this.content.K = -1;
            this.content.I = new TypedTable<string, TypedList<string>>();
            if (!FileUtils.IsNullOrEmpty(this.sourcePath))
            {
                FileUtils.DeleteDirectory(this.sourcePath);
                this.sourcePath = null;
            }
        }

        /// <summary>
        /// These overloads all end in Save; when not given, asMessage and moveSource default to
        /// true and copyFolder to null.
        /// </summary>
        public void SaveRaw(string folder)
        {
            this.Save(folder, null, true, true);
        }

        public void SaveWithRawOption(string folder, bool asMessage)
        {
            this.Save(folder, null, asMessage, true);
        }

        public void SaveWithOptions(string folder, bool asMessage, bool moveSource)
        {
            this.Save(folder, null, asMessage, moveSource);
        }

        public void SaveRawWithCompanion(string folder, string copyFolder)
        {
            this.Save(folder, copyFolder, true, true);
        }

        public void SaveWithCompanion(string folder, string copyFolder, bool asMessage)
        {
            this.Save(folder, copyFolder, asMessage, true);
        }

        /// <summary>
        /// Chooses the layout: true writes headers and body as a .eml file, false writes the bare
        /// body under the message's file name.
        /// </summary>
        public void Save(string folder, string copyFolder, bool asMessage, bool moveSource)
        {
            if (asMessage)
            {
                this.SaveAsMessage(folder, copyFolder, moveSource);
            }
            else
            {
                this.SaveAsRaw(folder, copyFolder, moveSource);
            }
        }

        /// <summary>
        /// Appends a Processed value such as "by p1; Success; &lt;timestamp&gt;" for portId p1 and
        /// type 0. Types outside 0 to 3 throw before anything is added. ParseProcessResultPortId
        /// and ParseProcessResultType read this format back.
        /// </summary>
        public void AddProcessResult(string portId, int type)
        {
            object obj2 = "by " + portId;
            if (type == 0)
            {
                obj2 = ((string) obj2) + "; Success";
            }
            else if (type == 1)
            {
                obj2 = ((string) obj2) + "; Failed";
            }
            else if (type == 3)
            {
                obj2 = ((string) obj2) + "; Pending Timeout";
            }
            else
            {
                if (type != 2)
                {
                    throw new MelmeTro.RSBException("addProcessResult", "Invalid type.");
                }
                obj2 = ((string) obj2) + "; Pending";
            }
            obj2 = ((string) obj2) + "; " + FlexibleDateTime.Create().ToString();
            this.AddHeaderValue("Processed", (string) obj2);
        }

        /// <summary>
        /// Maps the type to its text, throwing for codes outside 0 to 3. It then returns, in stored
        /// order, each Processed value for which FindTextIndex finds that text. The result is null
        /// when no Processed header exists and an empty list when nothing matches.
        /// </summary>
        public TypedList<string> GetProcessResults(int type)
        {
            string str = "";
            if (type == 0)
            {
                str = "Success";
            }
            else if (type == 1)
            {
                str = "Failed";
            }
            else if (type == 3)
            {
                str = "Pending Timeout";
            }
            else
            {
                if (type != 2)
                {
                    throw new MelmeTro.RSBException("getProcessResult", "Invalid type.");
                }
                str = "Pending";
            }
            TypedList<string> processed = this.GetHeaderValues("Processed");
            if (processed == null)
            {
                return null;
            }
            TypedList<string> results = new TypedList<string>();
            IEnumerator enumerator = MySqlKeys.GetItemEnumerator<ArrayList>(processed, 135, 215);
            try
            {
                while (enumerator.MoveNext())
                {
                    string result = (string) enumerator.Current;
                    if (!FileUtils.IsNullOrEmpty(result) && (ConnectionHandlerBase2.FindTextIndex<string, string>(result, str, 270, 358) > -1))
                    {
                        SessionHandler.CollectState<ArrayList, object>(results, result, 987, 958);
                    }
                }
            }
            finally
            {
                IDisposable disposable = enumerator as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            return results;
        }

        /// <summary>
        /// Returns the newest entry of the given type, since AddProcessResult appends, or null when
        /// there is none.
        /// </summary>
        public string GetLastProcessResultOfType(int type)
        {
            TypedList<string> results = this.GetProcessResults(type);
            object obj2;
            if ((results != null) && (results.CountItems() > 0))
            {
                obj2 = results.PeekAt(results.CountItems() - 1);
            }
            else
            {
                obj2 = null;
            }
            return (obj2 as string);
        }

        /// <summary>
        /// Returns the newest Processed entry of any type, or null when the header is missing or
        /// empty.
        /// </summary>
        public string GetLastProcessResult()
        {
            TypedList<string> results = this.GetHeaderValues("Processed");
            object obj2;
            if ((results != null) && (results.CountItems() > 0))
            {
                obj2 = results.PeekAt(results.CountItems() - 1);
            }
            else
            {
                obj2 = null;
            }
            return (obj2 as string);
        }

        /// <summary>
        /// Copies until Read returns 0 using a 10 KB buffer, writing each chunk to target and, when
        /// copy is not null, to copy as well. Neither stream is flushed or closed here.
        /// </summary>
        private static void CopyStream(Stream source, Stream target, Stream copy)
        {
            byte[] buffer = new byte[10240];
            for (int i = source.Read(buffer, 0, buffer.Length); i > 0; i = source.Read(buffer, 0, buffer.Length))
            {
                target.Write(buffer, 0, i);
                if (copy != null)
                {
                    copy.Write(buffer, 0, i);
                }
            }
        }

        /// <summary>
        /// Fills in missing headers before a message-layout write: Message-Id from the id field,
        /// Filename from GetFileName's fallbacks and MIME-Version 1.0. Content-Type is set through
        /// GetContentType, which stores the derived type itself. Because Filename is filled, the
        /// header block is not empty and ends with a CRLF line.
        /// </summary>
        private void EnsureStandardHeaders()
        {
            if (FileUtils.IsNullOrEmpty(this.GetHeaderValue("Message-Id")))
            {
                this.AddHeaderValue("Message-Id", this.messageId);
            }
            if (FileUtils.IsNullOrEmpty(this.GetHeaderValue("Filename")))
            {
                this.AddHeaderValue("Filename", this.GetFileName());
            }
            if (FileUtils.IsNullOrEmpty(this.GetHeaderValue("MIME-Version")))
            {
                this.AddHeaderValue("MIME-Version", "1.0");
            }
            if (FileUtils.IsNullOrEmpty(this.GetHeaderValue("Content-Type")))
            {
                this.GetContentType();
            }
        }

        /// <summary>
        /// Writes each stored value as one "Name: value" line ending in CRLF, using the display
        /// name from the name map. Values are trimmed, null values become empty and empty keys are
        /// skipped; the result is returned as UTF-8 bytes. A header with three values gives three
        /// lines, and the blank separator line is left to SaveAsMessage.
        /// </summary>
        private byte[] BuildHeaderBytes()
        {
            TextBuffer3 builder = new TextBuffer3();
            ListCursor cursor = FileUtils.CopyMap<string, TypedList<string>>(this.content.I);
            while (cursor.HasNext())
            {
                string key = (string) cursor.Next();
                if (FileUtils.IsNullOrEmpty(key))
                {
                    continue;
                }
                string name = key;
                if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(this.content.gzg, key, 272, 'ŋ'))
                {
                    name = this.content.gzg.Get(key);
                }
                IEnumerator enumerator = MySqlKeys.GetItemEnumerator<ArrayList>(this.content.I.Get(key), 991, 911);
                try
                {
                    while (enumerator.MoveNext())
                    {
                        string value = (string) enumerator.Current;
                        builder.AppendString(name).AppendString(": ").AppendString((value != null) ? EnumParser.TrimText<string>(value, 985, 979) : "").AppendString(LineBreak);
                    }
                }
                finally
                {
                    IDisposable disposable = enumerator as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }
            return FileUtils.GetUtf8Bytes(builder.ToText());
        }

        /// <summary>
        /// Creates a body file through FileWrapper.CreateFromDefault only when none exists, and
        /// flags it as temporary so that saves transfer it rather than copy it.
        /// </summary>
        private void EnsureContentFile()
        {
            if (this.content.n == null)
            {
                object obj2 = FileWrapper.CreateFromDefault("MelmeTro", null);
                this.content.n = (FileWrapper) obj2;
                this.isTemporaryContent = true;
            }
        }

        /// <summary>
        /// Returns a reader at the body start: the body file from its beginning when one exists,
        /// otherwise sourcePath at the recorded offset, or null when no offset is recorded. For an
        /// offset of 4 or more it seeks 4 bytes back and requires CRLF CRLF there, so offset 120
        /// checks bytes 116 to 119 and leaves the reader at 120. Offsets 0 to 3 read from the start
        /// of the file, as for raw files saved with offset 0.
        /// </summary>
        private Stream OpenBodyStream()
        {
            if (this.content.n != null)
            {
                return new BufferedReadStream2(new FileReadStream(this.content.n));
            }
            if (this.content.K >= 0L)
            {
                BufferedReadStream2 stream = new BufferedReadStream2(new FileReadStream(this.GetSourcePath()));
                try
                {
                    if (this.content.K >= 4L)
                    {
                        ItemSequenceEncoder.SeekStream<Stream>(stream, this.content.K - 4L, SeekOrigin.Begin, 50, 20);
                        byte[] separator = FileUtils.GetUtf8Bytes("\r\n\r\n");
                        for (int num = 0; num < separator.Length; num++)
                        {
                            int num2 = ConnectionEventsBase4.ReadDecoded<Stream>(stream, 325, 'Ÿ');
                            if ((num2 == -1) || (separator[num] != num2))
                            {
                                // A mismatch means the file no longer has a header block of the
                                // recorded length, so reading would start at the wrong byte.
                                throw new IOException("Invalid Header.");
                            }
                        }
                    }
                }
                catch (BusException exception)
                {
                    throw new IOException(FileUtils.ExceptionMessage(exception));
                }
                return stream;
            }
            return null;
        }

        /// <summary>
        /// Writes &lt;id&gt;.eml in folder and rejects ids whose .eml or .data.eml path resolves
        /// outside it, such as an id containing ../. The headers and body are written to
        /// &lt;id&gt;.eml.tmp first, and that file is copied into place only after the write
        /// succeeds. The temp file is removed whatever happens.
        /// </summary>
        private void SaveAsMessage(string folder, string copyFolder, bool moveSource)
        {
            string headerPath = FileUtils.CombineRelativePath(folder, this.GetMessageId() + ".eml");
            if (!IsInsideFolder(headerPath, folder) || !IsInsideFolder(FileUtils.CombineRelativePath(folder, this.GetMessageId() + ".data.eml"), folder))
            {
                throw new MelmeTro.RSBException("saveAsMessage", "Message-Id must refer to a file inside the target folder.");
            }
            string tempPath = headerPath + ".tmp";
            // For example, a 2,000,000-byte body exceeds 1,048,576 and is split off, while a
            // 500,000-byte body is written inline.
            bool split = this.GetDataLength() > SplitThreshold;
            FileUtils.EnsureDirectory(folder);
            // Split case: the body goes to <id>.data.eml, and Content-Location is set before the
            // headers are built so that the .eml names its companion file. Afterwards the body
            // file reference points at the data file.
            if (split)
            {
                string dataPath = FileUtils.CombineRelativePath(folder, this.GetMessageId() + ".data.eml");
                this.SetHeaderValue("Content-Location", this.GetMessageId() + ".data.eml");
                if (this.content.n != null)
                {
                    // A temporary body, or one the caller allows to be moved, is transferred with
                    // CopyFileIfNewer; a caller-owned file is copied with CopyFile so the original
                    // remains.
                    if (moveSource || this.isTemporaryContent)
                    {
                        FileUtils.CopyFileIfNewer(this.content.n.GetPathOrFallback(), dataPath);
                    }
                    else
                    {
                        FileUtils.CopyFile(this.content.n.GetPathOrFallback(), dataPath, true);
                    }
                }
                else if (moveSource)
                {
                    FileUtils.CopyFileIfNewer(this.sourcePath, dataPath);
                }
                else
                {
                    FileUtils.CopyFile(this.sourcePath, dataPath, true);
                }
                this.content.n = new FileWrapper(dataPath);
            }
            try
            {
                // Removes a temp file left by an earlier attempt, so none of its content can
                // remain in the new output.
                if (FileUtils.FileExists(tempPath))
                {
                    FileUtils.DeleteDirectory(tempPath);
                }
                StreamWrapper stream = new BufferedStream(new FileWriteStream(tempPath));
                try
                {
                    // Standard headers must be filled in before BuildHeaderBytes runs, or they
                    // would be missing from this file.
                    this.EnsureStandardHeaders();
                    byte[] header = this.BuildHeaderBytes();
                    stream.WriteBlock(header, 0, header.Length);
                    // The blank CRLF line ends the header block. Together with the last header
                    // line's own CRLF it forms the CRLF CRLF that OpenBodyStream checks before the
                    // body.
                    byte[] separator = FileUtils.GetUtf8Bytes(LineBreak);
                    stream.WriteBlock(separator, 0, separator.Length);
                    // Inline case: the body is read through OpenBodyStream, which may still read
                    // from the old sourcePath, so that file is deleted only further down, after
                    // copying.
                    if (!split)
                    {
                        StreamWrapper body = (StreamWrapper) this.OpenBodyStream();
                        if (body != null)
                        {
                            try
                            {
                                CopyStream(body, stream, null);
                            }
                            finally
                            {
                                body.Flush();
                            }
                        }
                        // Once the body is inline, the separate body file is deleted. Its length
                        // is kept first so that GetDataLength still reports the body size.
                        if (this.content.n != null)
                        {
                            this.content.Y = this.content.n.Length;
                            FileUtils.DeleteDirectory(this.content.n.GetPathOrFallback());
                            this.content.n = null;
                        }
                        this.SetHeaderValue("Content-Location", null);
                    }
                    // Body offset within the new .eml; for example, 80 header bytes plus the
                    // 2-byte separator give 82.
                    this.content.K = header.Length + separator.Length;
                }
                finally
                {
                    stream.Flush();
                }
                // The source is deleted only now, after its body has been copied; moveSource is
                // what turns the save into a move.
                if (moveSource && FileUtils.FileExists(this.sourcePath))
                {
                    FileUtils.DeleteDirectory(this.sourcePath);
                }
                // The final file is replaced, not merged, and the finished temp file is then
                // transferred into place with CopyFileIfNewer.
                if (FileUtils.FileExists(headerPath))
                {
                    FileUtils.DeleteDirectory(headerPath);
                }
                FileUtils.CopyFileIfNewer(tempPath, headerPath);
                // From here on the message reads from the file just saved, in message layout.
                this.sourcePath = new FileWrapper(headerPath).GetPathOrFallback();
                this.isMessageFormat = true;
                this.isTemporaryContent = false;
                // Copy folder: the same containment check applies. Nothing is copied when the copy
                // would land on the saved file itself, compared without case; a split body's data
                // file is copied alongside.
                if (!FileUtils.IsNullOrEmpty(copyFolder))
                {
                    string copyPath = FileUtils.CombineRelativePath(copyFolder, this.GetMessageId() + ".eml");
                    if (!IsInsideFolder(copyPath, copyFolder) || !IsInsideFolder(FileUtils.CombineRelativePath(copyFolder, this.GetMessageId() + ".data.eml"), copyFolder))
                    {
                        throw new MelmeTro.RSBException("saveAsMessage", "Message-Id must refer to a file inside the copy folder.");
                    }
                    copyPath = new FileWrapper(copyPath).GetPathOrFallback();
                    if (!TextCodec.EqualsIgnoreCase(this.sourcePath, copyPath))
                    {
                        FileUtils.EnsureDirectory(copyFolder);
                        if (FileUtils.FileExists(copyPath))
                        {
                            FileUtils.DeleteDirectory(copyPath);
                        }
                        FileUtils.CopyFile(this.sourcePath, copyPath, false);
                        if (!FileUtils.IsNullOrEmpty(this.GetHeaderValue("Content-Location")))
                        {
                            FileUtils.CopyFile(this.content.n.GetPathOrFallback(), FileUtils.CombineRelativePath(copyFolder, this.GetMessageId() + ".data.eml"), false);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Failures in the write and copy steps surface as RSBException, with the caught
                // exception as inner exception.
                throw new MelmeTro.RSBException("saveAsMessage", FileUtils.ExceptionMessage(exception), exception);
            }
            finally
            {
                if (FileUtils.FileExists(tempPath))
                {
                    FileUtils.DeleteDirectory(tempPath);
                }
            }
        }

        /// <summary>
        /// Writes only the body into folder, at a path that FileUtils.ResolveFirstExisting derives
        /// from GetFileName, and rejects paths resolving outside the folder. The body comes from
        /// the body file, from the body part of a message-layout source, or from the source file
        /// itself. Afterwards sourcePath is the raw file, the offset is 0 and Content-Location is
        /// cleared.
        /// </summary>
        private void SaveAsRaw(string folder, string copyFolder, bool moveSource)
        {
            string target;
            try
            {
                FileUtils.EnsureDirectory(folder);
                target = null;
                if (!FileUtils.IsNullOrEmpty(this.GetFileName()))
                {
                    target = FileUtils.ResolveFirstExisting(this.GetFileName(), folder);
                }
                else
                {
                    target = FileUtils.ResolveFirstExisting(this.GetMessageId(), folder);
                }
                if (!IsInsideFolder(target, folder))
                {
                    throw new MelmeTro.RSBException("saveAsRaw", "Filename must refer to a file inside the target folder.");
                }
                // Body file case: its length is recorded before the reference is dropped, so
                // GetDataLength keeps reporting the body size.
                if (this.content.n != null)
                {
                    if (moveSource && FileUtils.FileExists(this.sourcePath))
                    {
                        FileUtils.DeleteDirectory(this.sourcePath);
                    }
                    if (FileUtils.FileExists(target))
                    {
                        FileUtils.DeleteDirectory(target);
                    }
                    this.content.Y = this.content.n.Length;
                    if (moveSource || this.isTemporaryContent)
                    {
                        FileUtils.CopyFileIfNewer(this.content.n.GetPathOrFallback(), target);
                    }
                    else
                    {
                        FileUtils.CopyFile(this.content.n.GetPathOrFallback(), target, true);
                    }
                    this.content.n = null;
                }
                else if (this.isMessageFormat)
                {
                    string tempPath = target + ".tmp";
                    try
                    {
                        if (FileUtils.FileExists(tempPath))
                        {
                            FileUtils.DeleteDirectory(tempPath);
                        }
                        StreamWrapper input = (StreamWrapper) this.GetBodyStream();
                        StreamWrapper output = new BufferedStream(new FileWriteStream(tempPath));
                        try
                        {
                            CopyStream(input, output, null);
                        }
                        finally
                        {
                            if (input != null)
                            {
                                input.Flush();
                            }
                            if (output != null)
                            {
                                output.Flush();
                            }
                        }
                        if (moveSource && FileUtils.FileExists(this.sourcePath))
                        {
                            FileUtils.DeleteDirectory(this.sourcePath);
                        }
                        if (FileUtils.FileExists(target))
                        {
                            FileUtils.DeleteDirectory(target);
                        }
                        FileUtils.CopyFileIfNewer(tempPath, target);
                    }
                    finally
                    {
                        if (FileUtils.FileExists(tempPath))
                        {
                            FileUtils.DeleteDirectory(tempPath);
                        }
                    }
                }
                else
                {
                    target = new FileWrapper(target).GetPathOrFallback();
                    this.sourcePath = new FileWrapper(this.sourcePath).GetPathOrFallback();
                    if (!TextCodec.EqualsIgnoreCase(target, this.sourcePath))
                    {
                        if (FileUtils.FileExists(target))
                        {
                            FileUtils.DeleteDirectory(target);
                        }
                        if (moveSource)
                        {
                            FileUtils.CopyFileIfNewer(this.sourcePath, target);
                        }
                        else
                        {
                            FileUtils.CopyFile(this.sourcePath, target, false);
                        }
                    }
                }
                // Offset 0 makes OpenBodyStream read the new raw file from its first byte.
                this.content.K = 0L;
                this.sourcePath = new FileWrapper(target).GetPathOrFallback();
                this.isMessageFormat = false;
                this.isTemporaryContent = false;
                this.SetHeaderValue("Content-Location", null);
                // The companion copy keeps the raw file's name and is skipped when it would be the
                // saved file itself.
                if (!FileUtils.IsNullOrEmpty(copyFolder))
                {
                    string copyPath = FileUtils.ResolveFirstExisting(FileUtils.GetPathName(this.sourcePath), copyFolder);
                    copyPath = new FileWrapper(copyPath).GetPathOrFallback();
                    if (!TextCodec.EqualsIgnoreCase(this.sourcePath, copyPath))
                    {
                        FileUtils.EnsureDirectory(copyFolder);
                        if (FileUtils.FileExists(copyPath))
                        {
                            FileUtils.DeleteDirectory(copyPath);
                        }
                        FileUtils.CopyFile(this.sourcePath, copyPath, false);
                    }
                }
            }
            catch (Exception exception)
            {
                throw new MelmeTro.RSBException("saveAsRaw", FileUtils.ExceptionMessage(exception), exception);
            }
        }

        /// <summary>
        /// Builds the id from the prefix, a dash, a formatted timestamp and another dash through
        /// ConcatStrings, then appends three random bytes as hex. If filling those bytes throws
        /// BusException, 0000 is appended instead, so an id is still returned.
        /// </summary>
        public static string GenerateMessageId(string prefix)
        {
            string id = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(prefix, "-", FlexibleDateTime.Create().FormatWith(""), "-", 'ƀ', 0x1a4);
            try
            {
                byte[] buffer = new byte[3];
                MelmeTro.FeedOps.Union.K<RandomNumberGenerator>(random, buffer, 0xd6, 170);
                id = id + FileUtils.BytesToUtf8String(FileUtils.BytesToHex(buffer, false));
            }
            catch (BusException)
            {
                id = id + "0000";
            }
            return id;
        }

        /// <summary>
        /// Checks that filePath names an existing file and not a directory, reads headers when the
        /// path is a .eml, and builds a message whose body starts after them. A message without a
        /// Message-Id header gets an id from GenerateMessageId(prefix); with several values, the
        /// last one is used. Other files get no headers, offset 0 and the whole file as body.
        /// </summary>
        public static MimeMessage3 LoadMessage(string prefix, string filePath)
        {
            if (FileUtils.IsNullOrEmpty(filePath))
            {
                throw new MelmeTro.RSBException("LoadMessage", "FilePath can't be null or empty.");
            }
            if (!FileUtils.FileExists(filePath))
            {
                throw new MelmeTro.RSBException("LoadMessage", "File [" + filePath + "] does not exist.");
            }
            if (FileUtils.IsDirectory(filePath))
            {
                throw new MelmeTro.RSBException("LoadMessage", "Filepath must be a file, not a directory.");
            }
            TypedTable<string, TypedList<string>> headers = new TypedTable<string, TypedList<string>>();
            try
            {
                string extension = FileUtils.ToStringOrEmpty(filePath);
                long headerLength = 0L;
                bool isMessage = false;
                if (TextCodec.EqualsIgnoreCase(extension, ".eml"))
                {
                    // A .data.eml holds only the split-off body of another message, so loading it
                    // directly is refused.
                    if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(filePath, ".data.eml", 126, 'c'))
                    {
                        throw new MelmeTro.RSBException("LoadMessage", "This is a Content file, please load the Header file.");
                    }
                    isMessage = true;
                    // Reads one byte at a time and keeps the last two in lastBytes. When they
                    // equal CRLF, the buffered line is complete; the CR has already been appended
                    // to the line buffer, which is why the text is trimmed. The first line that
                    // trims to empty ends the header block.
                    byte[] lineBreak = FileUtils.GetUtf8Bytes(LineBreak);
                    byte[] lastBytes = new byte[lineBreak.Length];
                    ByteBuffer2 line = new ByteBuffer2();
                    Stream stream = new BufferedReadStream2(new FileReadStream(filePath));
                    try
                    {
                        int value = ConnectionEventsBase4.ReadDecoded<Stream>(stream, 828, '́');
                        while (value != -1)
                        {
                            // Counts every byte consumed, including the blank line, so
                            // headerLength ends as the body offset. For example, "A: 1" CRLF
                            // followed by CRLF gives 6 + 2 = 8.
                            headerLength++;
                            ShiftIn(lastBytes, value);
                            if (BytesMatch(lastBytes, lineBreak))
                            {
                                string text = EnumParser.TrimText<string>(line.ReadText(), 980, 990);
                                if (FileUtils.IsNullOrEmpty(text))
                                {
                                    // Breaking here stops before any body byte is read, so
                                    // headerLength equals the offset of the first body byte.
                                    break;
                                }
                                // The untrimmed text is passed on, because ParseHeaderLine trims
                                // the key and the value itself.
                                ParseHeaderLine(headers, line.ReadText());
                                line.Reset();
                            }
                            else
                            {
                                line.AppendByte((byte) value);
                            }
                            value = ConnectionEventsBase4.ReadDecoded<Stream>(stream, 331, 'Ŷ');
                        }
                    }
                    finally
                    {
                        IoHelper.CloseStream<Stream>(stream, 'q', 122);
                    }
                }
                string messageId = null;
                if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(headers, "Message-Id", 617, 'Ȳ'))
                {
                    TypedList<string> ids = headers.Get("Message-Id");
                    if (ids.CountItems() > 0)
                    {
                        messageId = ids.PeekAt(ids.CountItems() - 1);
                    }
                }
                MimeMessage3 message = new MimeMessage3(FileUtils.IsNullOrEmpty(messageId) ? GenerateMessageId(prefix) : messageId);
                message.isMessageFormat = isMessage;
                message.SetHeaders(headers);
                message.sourcePath = filePath;
                // Body length is the file size minus the header bytes; for a file that is not
                // .eml, headerLength is 0, so this is the whole file.
                message.content.Y = FileUtils.GetFileSizeSafe(filePath) - headerLength;
                message.content.K = headerLength;
                // Content-Type falls back to a type looked up from the file path.
                if (FileUtils.IsNullOrEmpty(message.GetHeaderValue("Content-Type")))
                {
                    message.SetContentType(As2Connector.GetMimeType(filePath, null));
                }
                // A Content-Location value is resolved against the normalised loaded path. It is
                // used as the body file only if it stays inside that path and exists; otherwise
                // the header is removed.
                if (!FileUtils.IsNullOrEmpty(message.GetHeaderValue("Content-Location")))
                {
                    string dataPath = FileUtils.CombineRelativePath(FileUtils.NormalizePath(filePath), message.GetHeaderValue("Content-Location"));
                    if (IsInsideFolder(dataPath, FileUtils.NormalizePath(filePath)) && FileUtils.FileExists(dataPath))
                    {
                        message.SetStoragePath(dataPath);
                    }
                    else
                    {
                        message.SetHeaderValue("Content-Location", null);
                    }
                }
                return message;
            }
            catch (IOException exception)
            {
                throw new MelmeTro.RSBException("LoadMessage", FileUtils.ExceptionMessage(exception), exception);
            }
        }

        /// <summary>
        /// Lists every file, using the pattern *.
        /// </summary>
        public static TypedList<MimeMessage3> ListMessages(string prefix, string folder)
        {
            return ListMessagesMatching(prefix, folder, "*");
        }

        /// <summary>
        /// Requires an existing directory and loads each listed file that exists and does not end
        /// in .data.eml, which LoadMessage would refuse. Messages are returned in the order
        /// FileUtils.SplitString yields the files, and an IOException becomes RSBException.
        /// </summary>
        public static TypedList<MimeMessage3> ListMessagesMatching(string prefix, string folder, string pattern)
        {
            if (FileUtils.IsNullOrEmpty(folder) || !FileUtils.FileExists(folder))
            {
                throw new MelmeTro.RSBException("MessageList", "Folder can't be null or empty and must exists.");
            }
            if (!FileUtils.IsDirectory(folder))
            {
                throw new MelmeTro.RSBException("MessageList", "Must list in a directory.");
            }
            TypedList<MimeMessage3> messages = new TypedList<MimeMessage3>();
            try
            {
                string[] files = FileUtils.SplitString(folder, pattern);
                for (int index = 0; index < files.Length; index++)
                {
                    string file = files[index];
                    if (FileUtils.FileExists(file) && !MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(file, ".data.eml", 0x1c0, 'ǝ'))
                    {
                        MimeMessage3 message = LoadMessage(prefix, file);
                        SessionHandler.CollectState<ArrayList, object>(messages, message, 192, 165);
                    }
                }
            }
            catch (IOException exception)
            {
                throw new MelmeTro.RSBException("MessageList", FileUtils.ExceptionMessage(exception), exception);
            }
            return messages;
        }

        /// <summary>
        /// Resolves both paths to absolute form and tests, ignoring case, whether path starts with
        /// folder plus a trailing separator; an empty folder means the current directory. For
        /// example, folder out with path out/../x.eml resolves outside and gives false. The folder
        /// itself also gives false because of the added separator.
        /// </summary>
        private static bool IsInsideFolder(string path, string folder)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Slides the window left by one and puts value, cast to a byte, in the last slot; for
        /// example, [13, 10] with 65 becomes [10, 65]. A null or empty window is left unchanged.
        /// </summary>
        private static void ShiftIn(byte[] window, int value)
        {
            if ((window != null) && (window.Length > 0))
            {
                if (window.Length > 1)
                {
                    for (int i = 1; i < window.Length; i++)
                    {
                        window[i - 1] = window[i];
                    }
                }
                window[window.Length - 1] = (byte) value;
            }
        }

        /// <summary>
        /// Compares byte by byte: two nulls match, a single null does not, and the lengths must
        /// agree.
        /// </summary>
        private static bool BytesMatch(byte[] left, byte[] right)
        {
            if (left == null)
            {
                return right == null;
            }
            if (right == null)
            {
                return false;
            }
            if (left.Length != right.Length)
            {
                return false;
            }
            for (int i = 0; i < left.Length; i++)
            {
                if (left[i] != right[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Splits at the first colon and trims the key and the value; a line without a colon
        /// becomes a key with an empty value. A repeated key appends to its list, so two Processed
        /// lines give a two-item list. A line whose key trims to empty is dropped.
        /// </summary>
        private static void ParseHeaderLine(TypedTable<string, TypedList<string>> headers, string line)
        {
            string key = "";
            string value = "";
            int length = SocketSupport.IndexOfChar<string>(line, ':', 794, 860);
            if (length > -1)
            {
                key = TextCodec.Substring(line, 0, length);
                // A value exists only when the line runs past the colon, so "Key:" keeps an empty
                // value.
                if (EncodeStream.GetStringLength<string>(line, 344, 367) > (length + 1))
                {
                    value = EnumParser.TrimText<string>(TextCodec.TailOfString(line, length + 1), 352, 362);
                }
            }
            else
            {
                key = line;
            }
            key = EnumParser.TrimText<string>(key, 256, 266);
            if (!FileUtils.IsNullOrEmpty(key))
            {
                if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(headers, key, 997, 'ξ'))
                {
                    SessionHandler.CollectState<ArrayList, object>(headers.Get(key), value, 993, 900);
                }
                else
                {
                    TypedList<string> values = new TypedList<string>();
                    values.Add(value);
                    headers.Put(key, values);
                }
            }
        }

        /// <summary>
        /// Classifies a Processed entry by searching for the result texts in a fixed order:
        /// Success, Failed, Pending Timeout, then Pending. It throws when none is found. Pending
        /// Timeout is tested before Pending because its text contains Pending, so "by p1; Pending
        /// Timeout; ..." gives 3.
        /// </summary>
        public static int ParseProcessResultType(string result)
        {
            int num;
            if (FileUtils.IsNullOrEmpty(result))
            {
                throw new MelmeTro.RSBException("GetProcessResultType", "Result can't be null or empty");
            }
            if (ConnectionHandlerBase2.FindTextIndex<string, string>(result, "Success", 262, 366) >= 0)
            {
                num = 0;
            }
            else if (ConnectionHandlerBase2.FindTextIndex<string, string>(result, "Failed", 474, 434) >= 0)
            {
                num = 1;
            }
            else if (ConnectionHandlerBase2.FindTextIndex<string, string>(result, "Pending Timeout", 674, 714) >= 0)
            {
                num = 3;
            }
            else
            {
                if (ConnectionHandlerBase2.FindTextIndex<string, string>(result, "Pending", 997, 909) < 0)
                {
                    throw new MelmeTro.RSBException("GetProcessResultType", "Unknown Result Type");
                }
                num = 2;
            }
            return num;
        }

        /// <summary>
        /// Takes the text before the first semicolon, splits it on spaces and returns the second
        /// piece, trimmed; "by p1; Success; ..." gives p1. It throws when there is no second piece,
        /// as for "p1; Success".
        /// </summary>
        public static string ParseProcessResultPortId(string result)
        {
            if (FileUtils.IsNullOrEmpty(result))
            {
                throw new MelmeTro.RSBException("GetProcessResultPortId", "Result can't be null or empty");
            }
            string[] parts = FileUtils.SplitByString(FileUtils.SplitByString(result, true, ";")[0], true, " ");
            if (parts.Length > 1)
            {
                return EnumParser.TrimText<string>(parts[1], 973, 967);
            }
            throw new MelmeTro.RSBException("GetProcessResultPortId", "Invalid result");
        }
    }
}
