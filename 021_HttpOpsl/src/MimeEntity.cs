/*
 * Models one MIME body part: its content type, disposition, transfer encoding, ID, file and
 * attachment names, boundary, charset, raw data or stream, and any other headers. LoadHeaderFields
 * splits an incoming header list, turning Content-* headers into fields and keeping the rest in
 * Parts, and GetHeaderList rebuilds the full list from those fields plus Parts only when the
 * cached HeaderList is empty. A static table maps file extensions to a content type and transfer
 * encoding, used when a file name is set and no type is known. An entity built with IsLoaded false
 * and an owning MimeMessage fetches its content lazily: GetData or GetAttachmentName asks the
 * owner to fill it in once, then drops the owner.
 */
using MelmeTro;

using System.Security.Cryptography;
using Convert = System.Convert;
using System.Collections;
using System.Text;
    using System;


namespace HttpOpsl
    {
internal sealed class MimeEntity: EncodedValueBase {
        /// <summary>
        /// Position in this array is the EncodingIndex value, so index 2 means base64;
        /// SetEncodingIndex and SetEncoding convert between the two.
        /// </summary>
        private static string[] TransferEncodings;
        private static char[] InvalidFileNameChars;
        /// <summary>
        /// Maps a lowercase extension to a two-element array of content type and transfer encoding.
        /// </summary>
        private static System.Collections.Hashtable ExtensionTypes;
        /// <summary>
        /// Cached full header list; emptied by LoadHeaderFields and refilled by BuildHeaders on the
        /// next GetHeaderList.
        /// </summary>
        protected internal BracketList HeaderList;
        /// <summary>
        /// Holds the headers that LoadHeaderFields did not turn into fields; BuildHeaders appends
        /// them after the ones built from fields.
        /// </summary>
        protected internal BracketList Parts;
        protected internal string ContentType;
        /// <summary>
        /// Content-Type parameters other than name and boundary, joined with "; "; a charset
        /// parameter stays here as well as in Charset.
        /// </summary>
        protected internal string ContentParams;
        protected internal string ContentId;
        protected internal string ContentDisposition;
        protected internal string DispositionParams;
        protected internal string EncodingName;
        protected internal string FileName;
        protected internal string Name3;
        protected internal string AttachmentName;
        protected internal string Boundary;
        protected internal string Charset;
        protected internal StreamAdapter ContentStream;
        protected internal StreamAdapter BackupStream;
        public byte[] Data;
        /// <summary>
        /// -1 until an encoding is set or matched; SetEncoding leaves it -1 for names outside
        /// TransferEncodings.
        /// </summary>
        public int EncodingIndex;
        protected internal bool IsLoaded;
        /// <summary>
        /// Both -1 until EnsureLoaded sets offset 0 and the length of Data; GetLength returns
        /// DataLength as is while not loaded.
        /// </summary>
        public long DataOffset;
        public long DataLength;
        /// <summary>
        /// Taken from the owner's GetAutoJapaneseCharset; when set and Charset is empty,
        /// GetDisplayText detects the charset from the data.
        /// </summary>
        private bool raw;
        /// <summary>
        /// Item is the owning message; it stays set until lazy loading runs, and while set it
        /// decides file name sanitizing and boundary quoting.
        /// </summary>
        private  HttpHeaderParser.HeaderSlot owner;
        static MimeEntity ()
        {
            TransferEncodings = new string[] { "7bit", "quoted-printable", "base64", "8bit", "binary", "uuencode"};
            InvalidFileNameChars = new char[] { '\\', '/', '"', ':', '?', '*', '<', '>', '|'};
            ExtensionTypes = new System.Collections.Hashtable();
            NetworkHelpers.SetItem(ExtensionTypes, "avi", new string[] {"video/avi", TransferEncodings[2]});
            NetworkHelpers.SetItem(ExtensionTypes, "bmp", new string[] {"image/bmp", TransferEncodings[2]});
            NetworkHelpers.SetItem(ExtensionTypes, "com", new string[] {"application/octet-stream", TransferEncodings[2]});
            NetworkHelpers.SetItem(ExtensionTypes, "css", new string[] {"text/css", TransferEncodings[1]});
            NetworkHelpers.SetItem(ExtensionTypes, "doc", new string[] {"application/msword", TransferEncodings[2]});
            NetworkHelpers.SetItem(ExtensionTypes, "exe", new string[] {"application/octet-stream", TransferEncodings[2]});
            NetworkHelpers.SetItem(ExtensionTypes, "gif", new string[] {"image/gif", TransferEncodings[2]});
            NetworkHelpers.SetItem(ExtensionTypes, "htm", new string[] {"text/html", TransferEncodings[1]});
            NetworkHelpers.SetItem(ExtensionTypes, "html", new string[] {"text/html", TransferEncodings[1]});
            NetworkHelpers.SetItem(ExtensionTypes, "jpg", new string[] {"image/jpeg", TransferEncodings[2]});
            NetworkHelpers.SetItem(ExtensionTypes, "jpeg", new string[] {"image/jpeg", TransferEncodings[2]});
            NetworkHelpers.SetItem(ExtensionTypes, "mid", new string[] {"audio/midi", TransferEncodings[2]});
            NetworkHelpers.SetItem(ExtensionTypes, "midi", new string[] {"audio/midi", TransferEncodings[2]});
            NetworkHelpers.SetItem(ExtensionTypes, "mjpg", new string[] {"video/x-motion-jpeg", TransferEncodings[2]});
            NetworkHelpers.SetItem(ExtensionTypes, "mov", new string[] {"video/quicktime", TransferEncodings[2]});
            NetworkHelpers.SetItem(ExtensionTypes, "mp2", new string[] {"audio/mpeg", TransferEncodings[2]});
            NetworkHelpers.SetItem(ExtensionTypes, "mp3", new string[] {"audio/mpeg", TransferEncodings[2]});
            NetworkHelpers.SetItem(ExtensionTypes, "mpeg", new string[] {"video/mpeg", TransferEncodings[2]});
            NetworkHelpers.SetItem(ExtensionTypes, "mpg", new string[] {"video/mpeg", TransferEncodings[2]});
            NetworkHelpers.SetItem(ExtensionTypes, "pdf", new string[] {"application/pdf", TransferEncodings[2]});
            NetworkHelpers.SetItem(ExtensionTypes, "png", new string[] {"image/png", TransferEncodings[2]});
            NetworkHelpers.SetItem(ExtensionTypes, "ppt", new string[] {"application/mspowerpoint", TransferEncodings[2]});
            NetworkHelpers.SetItem(ExtensionTypes, "sgm", new string[] {"text/sgml", TransferEncodings[1]});
            NetworkHelpers.SetItem(ExtensionTypes, "sgml", new string[] {"text/sgml", TransferEncodings[1]});
            NetworkHelpers.SetItem(ExtensionTypes, "swf", new string[] {"application/x-shockwave-flash", TransferEncodings[2]});
            NetworkHelpers.SetItem(ExtensionTypes, "tar", new string[] {"application/x-tar", TransferEncodings[2]});
            NetworkHelpers.SetItem(ExtensionTypes, "tif", new string[] {"image/tiff", TransferEncodings[2]});
            NetworkHelpers.SetItem(ExtensionTypes, "tiff", new string[] {"image/tiff", TransferEncodings[2]});
            NetworkHelpers.SetItem(ExtensionTypes, "txt", new string[] {"text/plain", TransferEncodings[1]});
            NetworkHelpers.SetItem(ExtensionTypes, "wav", new string[] {"audio/wav", TransferEncodings[2]});
            NetworkHelpers.SetItem(ExtensionTypes, "wma", new string[] {"audio/x-ms-wma", TransferEncodings[2]});
            NetworkHelpers.SetItem(ExtensionTypes, "wmv", new string[] {"video/x-ms-wmv", TransferEncodings[2]});
            NetworkHelpers.SetItem(ExtensionTypes, "xml", new string[] {"text/xml", TransferEncodings[1]});
            NetworkHelpers.SetItem(ExtensionTypes, "zip", new string[] {"application/x-compressed", TransferEncodings[2]});
        }
        
        public MimeEntity ()
            : this(true, null)
        {
        }
        
        /// <summary>
        /// d becomes IsLoaded and e the owner; with a false d and a non-null e the content is
        /// loaded on the first GetData or GetAttachmentName. The defaults assigned first are
        /// overwritten by the last assignments, so IsLoaded ends as d.
        /// </summary>
        public MimeEntity (bool d, MimeMessage e)
            : base()
        {
            owner = new HttpHeaderParser.HeaderSlot();
            HeaderList = new BracketList();
            this.Parts = new BracketList();
            ContentType = "";
            ContentParams = "";
            this.ContentId = "";
            ContentDisposition = "";
            this.DispositionParams = "";
            EncodingName = "";
            FileName = "";
            Name3 = "";
            AttachmentName = "";
            Boundary = "";
            Charset = "";
            ContentStream = null;
            BackupStream = null;
            Data = CodecBase.EmptyBytes;
            EncodingIndex = -1;
            IsLoaded = true;
            owner.Item = null;
            DataOffset = -1;
            DataLength = -1;
            raw = false;
            IsLoaded = d;
            owner.Item = e;
            if (e != null)
            {
                // Raw mode and charset are inherited from the owner only here, at construction.
                SetRaw(e.GetAutoJapaneseCharset());
                Charset = ((ConfigurableBase) (e)).GetEncodingName();
            }
        }
        
        public bool IsRaw ()
        {
            bool result = raw;
            return result;
        }
        
        public void SetRaw (bool d)
        {
            raw = d;
        }
        
        public string GetBoundary ()
        {
            string result = Boundary as string;
            return result;
        }
        
        public void SetBoundary (string d)
        {
            if (d != null)
            {
                Boundary = d;
            }
            else
            {
                Boundary = "";
            }
        }
        
        /// <summary>
        /// Only a ';' after position 0 splits the value: for "attachment; filename=\"a.txt\"" the
        /// disposition becomes "attachment" and the text after the ';' is parsed as parameters.
        /// Without such a split the whole text is stored and the earlier parameters are kept as
        /// they were.
        /// </summary>
        public void SetContentDisposition (string d)
        {
            int pos = GcmEncryptor.FindSubstringIndex<string, string>(d, ";", 907, 1000);
            if (pos > 0)
            {
                ContentDisposition = CertificateCodec.Substring(d, 0, pos);
                ParseDispositionParams(CertificateCodec.SubstringFrom(d, pos + 1));
            }
            else
            {
                ContentDisposition = d;
            }
        }
        
        public string GetDispositionValue ()
        {
            string result = ContentDisposition as string;
            return result;
        }
        
        /// <summary>
        /// Resets DispositionParams but not FileName or Name3, so values from an earlier parse
        /// survive when the new text lacks them. Name3 is shared with the Content-Type name
        /// parameter, so whichever is parsed last wins.
        /// </summary>
        public void ParseDispositionParams (string d)
        {
            this.DispositionParams = "";
            BracketList parms = (BracketList) HtmlAttribute.ParseAttributes(d);
            
            for (int i = 0; i < parms.GetCount(); i++)
            {
                HtmlAttribute p = (HtmlAttribute) parms.ElementAt(i);
                
                if (p.MatchesName("filename"))
                {
                    FileName = HttpHeaderParser.UnfoldLines(p.GetValue());
                    // Sanitized only when SanitizeIfEnabled finds an owner that reports
                    // IsMasterThread.
                    FileName = SanitizeIfEnabled(FileName);
                }
                else if (p.MatchesName("name"))
                {
                    Name3 = HttpHeaderParser.UnfoldLines(p.GetValue());
                }
                else
                {
                    if (FileReadStream.GetStringLength(this.DispositionParams, 101, 't') > 0)
                    {
                        this.DispositionParams = this.DispositionParams + "; ";
                    }
                    DispositionParams += LegacyKeyDecoder.ToText<object>(p, 524, 575);
                }
            }
        }
        
        /// <summary>
        /// Returns the text unchanged when there is no owner, including after lazy loading has
        /// cleared it.
        /// </summary>
        private string SanitizeIfEnabled (string d)
        {
            string result;
            if (owner.Item == null || !owner.Item.IsMasterThread())
            {
                result = d;
            }
            else
            {
                result = SanitizeFileName(d);
            }
            return result;
        }
        
        /// <summary>
        /// Replaces each control character (codes 0 to 31) and each character in
        /// InvalidFileNameChars with '_', keeping the length: "a:b\t.txt" becomes "a_b_.txt".
        /// </summary>
        public static string SanitizeFileName (string d)
        {
            TextBuilder2 s = new TextBuilder2(d);
            
            for (int i = 0; i < s.GetLength(); i++)
            {
                char c = s.GetChar(i);
                bool found = false;
                
                if (!(c < '\0' || c > 31))
                {
                    found = true;
                }
                
                if (!found)
                {
                    for (int j = 0; j <= InvalidFileNameChars.Length - (1); j++)
                    {
                        if (InvalidFileNameChars[j] == c)
                        {
                            found = true;
                            break;
                        }
                    }
                }
                
                if (found)
                {
                    s.SetCharAt(i, '_');
                }
            }
            
            string result = s.ToText();
            return result;
        }
        
        public string GetDispositionHeader ()
        {
            string result = this.BuildDispositionHeader() as string;
            return result;
        }
        
        public void SetContentId (string d)
        {
            this.ContentId = d;
        }
        
        public string GetLabel ()
        {
            string result = ContentId as string;
            return result;
        }
        
        /// <summary>
        /// Splits like SetContentDisposition: "text/plain; charset=utf-8" stores "text/plain" and
        /// parses the text after the ';'; a value with no ';' past position 0 leaves the old
        /// parameters.
        /// </summary>
        public void SetContentType (string d)
        {
            int pos = GcmEncryptor.FindSubstringIndex<string, string>(d, ";", 513, 610);
            if (pos > 0)
            {
                ContentType = CertificateCodec.Substring(d, 0, pos);
                ParseContentType(CertificateCodec.SubstringFrom(d, pos + 1));
            }
            else
            {
                ContentType = d;
            }
        }
        
        public string GetOsMajorVersion ()
        {
            string result = ContentType as string;
            return result;
        }
        
        public string GetContentTypeHeader ()
        {
            string result = this.BuildContentTypeHeader() as string;
            return result;
        }
        
        /// <summary>
        /// Resets ContentParams and Charset but not Name3 or Boundary. A charset parameter is kept
        /// in ContentParams, so BuildContentTypeHeader writes it back, and is also copied to
        /// Charset. The boundary value is stored without unfolding, unlike name.
        /// </summary>
        public void ParseContentType (string d)
        {
            ContentParams = "";
            Charset = "";
            BracketList parms = (BracketList) HtmlAttribute.ParseAttributes(d);
            
            for (int i = 0; i < parms.GetCount(); i++)
            {
                HtmlAttribute p = (HtmlAttribute) parms.ElementAt(i);
                
                if (p.MatchesName("name"))
                {
                    Name3 = HttpHeaderParser.UnfoldLines(p.GetValue());
                }
                else if (p.MatchesName("boundary"))
                {
                    Boundary = p.GetValue();
                }
                else
                {
                    if (FileReadStream.GetStringLength(ContentParams, 306, 'ģ') > 0)
                    {
                        ContentParams = ContentParams + "; ";
                    }
                    ContentParams = ContentParams + LegacyKeyDecoder.ToText<object>(p, 624, 579);
                    if (p.MatchesName("charset"))
                    {
                        Charset = p.GetValue();
                    }
                }
            }
        }
        
        /// <summary>
        /// Out-of-range indexes store an empty name but keep the index: 2 gives "base64", 9 gives
        /// "" with index 9.
        /// </summary>
        public void SetEncodingIndex (int d)
        {
            EncodingIndex = d;
            EncodingName = d >= 0 && d < TransferEncodings.Length ? TransferEncodings[d] : "";
        }
        
        public int GetEncodingIndex ()
        {
            int result = EncodingIndex;
            return result;
        }
        
        /// <summary>
        /// Matches case-insensitively but keeps the text as given: "BASE64" sets index 2 and name
        /// "BASE64"; an unknown name is kept with index -1.
        /// </summary>
        public void SetEncoding (string d)
        {
            EncodingName = d;
            EncodingIndex = -1;
            
            for (int i = 0; i <= TransferEncodings.Length - 1; i++)
            {
                if (CertificateCodec.EqualsIgnoreCase(TransferEncodings[i], d))
                {
                    EncodingIndex = i;
                    break;
                }
            }
        }
        
        public string GetEncoding ()
        {
            string result = EncodingName as string;
            return result;
        }
        
        public void SetFileName (string d)
        {
            ApplyFileName(d);
        }
        
        /// <summary>
        /// Looks up a type only when ContentType is empty and the name has a '.', so an explicit
        /// type is never replaced. A known extension sets both type and encoding, an unknown one
        /// only application/octet-stream; any exception in the lookup is swallowed.
        /// DispositionParams is cleared in every case.
        /// </summary>
        private void ApplyFileName (string d)
        {
            FileName = d;
            int extPos = CharSearch.N<string>(d, '.', 501, 475);
            if (FileReadStream.GetStringLength(ContentType, 291, 'Ĳ') == 0 && extPos > -1)
            {
                try
                {
                    string ext = NodeContext.NormalizeCase<string>(CertificateCodec.SubstringFrom(d, extPos + 1), 'Ƽ', 'ǒ');
                    string[] parts = (string[]) NetworkHelpers.GetItem(ExtensionTypes, ext);
                    
                    if (parts != null)
                    {
                        SetContentType(parts[0]);
                        SetEncoding(parts[1]);
                    }
                    else
                    {
                        SetContentType("application/octet-stream");
                    }
                }
                catch
                {
                }
                
            }
            this.DispositionParams = "";
        }
        
        public string GetFileName ()
        {
            string result = FileName as string;
            return result;
        }
        
        public void SetName (string d)
        {
            Name3 = d;
        }
        
        public string GetName ()
        {
            string result = Name3 as string;
            return result;
        }
        
        /// <summary>
        /// Loads with Content-* fields applied and MIME-Version left out.
        /// </summary>
        public void LoadHeaders (BracketList d)
        {
            LoadHeadersOption(d, true);
        }
        
        public void LoadHeadersOption (BracketList d, bool e)
        {
            LoadHeaderFields(d, e, false);
        }
        
        /// <summary>
        /// e: whether Content-* headers also set the matching fields. The header list is cleared;
        /// other headers (MIME-Version only when n) go to Parts, from which it is rebuilt.
        /// </summary>
        public void LoadHeaderFields (BracketList d, bool e, bool n)
        {
            // Both lists are cleared first, so headers from an earlier load do not carry over and
            // GetHeaderList rebuilds from the new state.
            Sha224Hash.ClearCollection<System.Collections.ArrayList>(this.Parts, '{', 'i');
            Sha224Hash.ClearCollection<System.Collections.ArrayList>(HeaderList, 'Ÿ', 'Ū');
            
            for (int i = 0; i < d.GetCount(); i++)
            {
                TextHolder hdr = (TextHolder) d.ElementAt(i);
                bool added = false;
                
                // A Content-* header never reaches Parts, so with e false it is dropped entirely:
                // neither kept as a header nor stored in a field.
                if (hdr.Contains("Content-Type"))
                {
                    if (e)
                    {
                        SetContentType(hdr.GetStored());
                    }
                }
                
                else if (hdr.Contains("Content-ID"))
                {
                    if (e)
                    {
                        SetContentId(hdr.GetStored());
                    }
                }
                
                else if (hdr.Contains("Content-Disposition"))
                {
                    if (e)
                    {
                        SetContentDisposition((hdr).GetStored());
                    }
                }
                
                else if (hdr.Contains("Content-Transfer-Encoding"))
                {
                    if (e)
                    {
                        SetEncoding((hdr).GetStored());
                    }
                }
                else
                {
                    if (!(hdr.Contains("MIME-Version") && !n))
                    {
                        added = true;
                    }
                }
                
                if (added)
                {
                    this.Parts.AddItem(hdr);
                }
            }
        }
        
        /// <summary>
        /// Builds only when the cache is empty; setters do not clear it, so fields changed after a
        /// build show up only once LoadHeaderFields or BuildHeaders runs again.
        /// </summary>
        public BracketList GetHeaderList ()
        {
            if (HeaderList.GetCount() == 0)
            {
                BuildHeaders();
            }
            
            BracketList result = HeaderList;
            return result;
        }
        
        /// <summary>
        /// Parses a raw header block and loads it with Content-* fields applied.
        /// </summary>
        public void ParseHeaderText (string d)
        {
            BracketList hdrs = new BracketList();
            HttpHeaderParser.ParseBlock(hdrs, d);
            LoadHeaders(hdrs);
        }
        
        /// <summary>
        /// Returns the whole header list as text, building it first if needed.
        /// </summary>
        public string GetVersionTag ()
        {
            string result = HttpHeaderParser.ToText(GetHeaderList()) as string;
            return result;
        }
        
        public void SetAttachmentName (string d)
        {
            this.SetAttachment(d, false);
        }
        
        /// <summary>
        /// A null name clears AttachmentName only. Otherwise existing Data is dropped together with
        /// encoding and type, so the file's own type can take over. Headers are then derived from
        /// the name FileHandle.GetName returns, when e is true or neither encoding nor type is set.
        /// </summary>
        public void SetAttachment (string d, bool e)
        {
            if (d == null)
            {
                AttachmentName = "";
            }
            else
            {
                AttachmentName = d;
                
                if (Data.Length > 0)
                {
                    Data = CodecBase.EmptyBytes;
                    
                    EncodingName = "";
                    ContentType = "";
                }
                
                if (e || (FileReadStream.GetStringLength(EncodingName, 1016, 'ϩ') == 0 && FileReadStream.GetStringLength(ContentType, 131, '\u0092') == 0))
                {
                    string ext = new FileHandle(d).GetName();
                    
                    // Order matters: base64 is set first and ApplyFileName may replace it from the
                    // extension table, so a .txt name with no type ends as text/plain with
                    // quoted-printable (index 1). With e true and a type already set,
                    // ApplyFileName keeps the type and base64 stays.
                    SetEncodingIndex(2);
                    SetName(ext);
                    // No ';' here, so earlier disposition parameters survive this call, but
                    // ApplyFileName clears them next.
                    SetContentDisposition("attachment");
                    ApplyFileName(ext);
                }
            }
        }
        
        public string GetAttachmentName ()
        {
            EnsureLoaded(true);
            string result = AttachmentName as string;
            return result;
        }
        
        public byte[] GetData ()
        {
            EnsureLoaded(false);
            byte[] result = Data;
            return result;
        }
        
        /// <summary>
        /// Runs at most once: it needs IsLoaded false and an owner, then sets IsLoaded and clears
        /// the owner. The owner's EncodePartContent fills this part's content, and an empty Charset
        /// is then taken from the owner. Clearing the owner also turns off file name sanitizing and
        /// the DontQuoteBoundary check. DataLength becomes Data.Length, so Data must be non-null
        /// after the owner's call.
        /// </summary>
        private void EnsureLoaded (bool d)
        {
            if (!IsLoaded && owner.Item != null)
            {
                owner.Item.EncodePartContent(this, d);
                
                IsLoaded = true;
                
                if (CertificateCodec.IsNullOrEmpty(Charset))
                {
                    Charset = ((ConfigurableBase)owner.Item).GetEncodingName();
                }
                
                this.owner.Item = null;
                
                DataOffset = 0;
                DataLength = Data.Length;
            }
        }
        
        /// <summary>
        /// While loaded, the first source present gives the length: stream, attachment file, Data,
        /// then a positive DataLength, else 0; a failing stream length gives 0. While not loaded it
        /// returns DataLength, which is -1 unless set from outside.
        /// </summary>
        public int GetLength ()
        {
            int result;
            if (IsLoaded)
            {
                if (ContentStream != null)
                {
                    try
                    {
                        result = (int) ContentStream.GetLength32();
                    }
                    catch (Exception)
                    {
                        result = 0;
                    }
                }
                else if (FileReadStream.GetStringLength(AttachmentName, 431, 'ƾ') > 0)
                {
                    result = (int) new FileHandle(AttachmentName).GetSize();
                }
                else if (Data != null && Data.Length > 0)
                {
                    result = Data.Length;
                }
                else if (DataLength > 0)
                {
                    result = (int) DataLength;
                }
                else
                {
                    result = 0;
                }
            }
            else
            {
                result = (int) DataLength;
            }
            
            return result;
        }
        
        /// <summary>
        /// Builds only the parameters, not the type itself: boundary (quoted unless the owner asks
        /// otherwise), name, then ContentParams. Boundary "b1", name "x" and params "charset=utf-8"
        /// give boundary="b1"; name="x"; charset=utf-8.
        /// </summary>
        protected internal string BuildContentTypeHeader ()
        {
            TextBuilder2 s = new TextBuilder2();
            
            if (FileReadStream.GetStringLength(Boundary, 203, 'Ú') > 0)
            {
                if (owner.Item != null && owner.Item.GetDontQuoteBoundary())
                {
                    s.Append("boundary=" + Boundary);
                }
                else
                {
                    s.Append("boundary=\"" + Boundary + "\"");
                }
            }
            if (FileReadStream.GetStringLength(Name3, 725, '˄') > 0)
            {
                if (s.GetLength() > 0)
                {
                    s.Append("; ");
                }
                s.Append("name=\"" + Name3 + "\"");
            }
            if (FileReadStream.GetStringLength(ContentParams, 302, 'Ŀ') > 0)
            {
                if (s.GetLength() > 0)
                {
                    s.Append("; ");
                }
                s.Append(ContentParams);
            }
            
            string result = s.ToText();
            return result;
        }
        
        /// <summary>
        /// Builds the disposition parameters as name, filename, then DispositionParams, joined with
        /// "; "; BuildHeaders adds the disposition value itself in front.
        /// </summary>
        protected internal string BuildDispositionHeader ()
        {
            string name = this.Name3;
            string filename = this.FileName;
            TextBuilder2 s = new TextBuilder2();
            
            if (FileReadStream.GetStringLength(name, 369, 'Š') > 0)
            {
                s.Append("name=\"" + name + "\"");
            }
            
            if (FileReadStream.GetStringLength(filename, 761, '˨') > 0)
            {
                if (s.GetLength() > 0)
                {
                    s.Append("; ");
                }
                s.Append("filename=\"" + filename + "\"");
            }
            
            if (FileReadStream.GetStringLength(this.DispositionParams, 854, '͇') > 0)
            {
                if (s.GetLength() > 0)
                {
                    s.Append("; ");
                }
                s.Append(this.DispositionParams);
            }
            
            string result = s.ToText();
            return result;
        }
        
        /// <summary>
        /// Emits Content-Id, Content-Disposition, Content-Type and Content-Transfer-Encoding in
        /// that order, each only when its main value is non-empty and with any parameters after ";
        /// ", then every header kept in Parts. A type "text/plain" with params "charset=utf-8"
        /// becomes Content-Type: text/plain; charset=utf-8.
        /// </summary>
        protected internal void BuildHeaders ()
        {
            Sha224Hash.ClearCollection<System.Collections.ArrayList>(HeaderList, '\u0012', '\0');
            
            string contID = GetLabel();
            if (FileReadStream.GetStringLength(contID, 875, 'ͺ') > 0)
            {
                HeaderList.AddItem(new TextHolder("Content-Id", contID));
            }
            
            string cdis = GetDispositionValue();
            
            if (FileReadStream.GetStringLength(cdis, 423, 'ƶ') > 0)
            {
                if (FileReadStream.GetStringLength(GetDispositionHeader(), 1004, 'Ͻ') > 0)
                {
                    cdis = cdis + "; " + GetDispositionHeader();
                }
                HeaderList.AddItem(new TextHolder("Content-Disposition", cdis));
            }
            
            string type = this.GetOsMajorVersion();
            
            if (FileReadStream.GetStringLength(type, 452, 'Ǖ') > 0)
            {
                if (FileReadStream.GetStringLength(GetContentTypeHeader(), 466, 'ǃ') > 0)
                {
                    type = type + "; " + GetContentTypeHeader();
                }
                HeaderList.AddItem(new TextHolder("Content-Type", type));
            }
            
            string encode = GetEncoding();
            
            if (FileReadStream.GetStringLength(encode, 792, '̉') > 0)
            {
                HeaderList.AddItem(new TextHolder("Content-Transfer-Encoding", encode));
            }
            
            for (int i = 0; i < this.Parts.GetCount(); i++)
            {
                TextHolder hdr = (TextHolder) this.Parts.ElementAt(i);
                HeaderList.AddItem(hdr);
            }
        }
        
        public StreamAdapter GetStream ()
        {
            StreamAdapter result = ContentStream as StreamAdapter;
            return result;
        }
        
        /// <summary>
        /// MemberwiseClone copies references, so the clone shares the header lists, Data array and
        /// streams with the original.
        /// </summary>
        public override object Clone ()
        {
            object result = MemberwiseClone();
            return result;
        }
        
        /// <summary>
        /// Returns Charset, except that with an empty Charset and raw mode on it detects an
        /// encoding from the data. GetData may trigger lazy loading, which can fill Charset from
        /// the owner; with empty data that filled Charset is returned, otherwise the detected one.
        /// </summary>
        public override string GetDisplayText ()
        {
            string result;
            if (CertificateCodec.IsNullOrEmpty(Charset) && this.IsRaw())
            {
                object data = this.GetData();
                
                if (data is byte[] && ((byte[]) data).Length > 0)
                {
                    result = CertificateCodec.DetectEncoding((byte[]) data);
                }
                else
                {
                    result = Charset;
                }
            }
            else
            {
                result = Charset;
            }
            
            return result;
        }
    }

    
}
