namespace QuadeRix {
    
    using System;
    using System.Collections;
    using System.Collections.Generic;
    
    
    internal class SolviTiaion3 : ConnectionBase4, IColumnWriter, IClientSession, IDisposable {
        
        public const int AuthSchemeBasic = 0;
        
        public const int AuthSchemeDigest = 1;
        
        public const int AuthSchemeProprietary = 2;
        
        public const int AuthSchemeNone = 3;
        
        public const int AuthSchemeNtlm = 4;
        
        public const int AuthSchemeNegotiate = 5;
        
        public const int AuthSchemeOAuth = 6;
        
        public const int TextTypeText = 0;
        
        public const int TextTypeHtml = 1;
        
        public const int TextTypeXhtml = 2;
        
        private static readonly string[] TextTypeNames = new string[] { "TEXT", "HTML", "XHTML" };
        
        private static readonly string[] StoreTypeNames = new string[] {
            "USER", "MACHINE", "PFXFILE", "PFXBLOB", "JKSFILE", "JKSBLOB", "PEMKEY_FILE", "PEMKEY_BLOB",
            "PUBLIC_KEY_FILE", "PUBLIC_KEY_BLOB", "SSHPUBLIC_KEY_BLOB", "P7BFILE", "P7BBLOB",
            "SSHPUBLIC_KEY_FILE", "PPKFILE", "PPKBLOB", "XMLFILE", "XMLBLOB" };
        
        private ChannelAdapter adapter;
        
        private MelmeTro.ports_rst.ContextHolder context;
        
        public SolviTiaion3() : 
                this((ITagWriter)null) {
        }
        
        public SolviTiaion3(ITagWriter eventSink) {
            this.context = new MelmeTro.ports_rst.ContextHolder();
            this.adapter = null;
            this.context.Target = eventSink;
            try {
                this.adapter = new ChannelAdapter(this, this);
                this.adapter.SetRequestAccept("");
                this.adapter.SetRequestAuthorization("");
                this.adapter.SetRequestAuthScheme(0);
                this.adapter.SetRedirectPolicy(0);
                ((TransferConnection)this.adapter).SetTargetFilePath("");
                this.adapter.SetRequestPassword("");
                this.adapter.SetSlug("");
                this.adapter.SetTimeout(60);
                this.adapter.SetStartOffset(0L);
                this.adapter.SetFilePath("");
                this.adapter.SetRequestUser("");
            }
            catch (ConnectionException) {
            }
        }
        
        public void Dispose() {
            if ((this.adapter != null)) {
                this.adapter.Dispose();
                this.adapter = null;
            }
        }
        
        public void SetEventSink(ITagWriter eventSink) {
            this.context.Target = eventSink;
        }
        
        private static Dictionary<string, int> CreateStoreTypeTable() {
            Dictionary<string, int> table = new Dictionary<string, int>(StoreTypeNames.Length);
            for (int i = 0; i < StoreTypeNames.Length; i++) {
                table.Add(StoreTypeNames[i], i);
            }
            return table;
        }
        
        public String GetUserName() {
            return adapter.GetRequestAccept() as string;
        }
        
        public void SetUserName(String value) {
            try {
                adapter.SetRequestAccept(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public byte[] GetBinaryData() {
            return adapter.GetBytes() as byte[];
        }
        
        public void SetBinaryData(byte[] value) {
            try {
                adapter.SetBytes(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetBinaryData(byte[] buffer, int offset, int count) {
            try {
                adapter.SetBytes(EncodingHelper.SliceBytes(buffer, offset, count));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetBinaryDataFromText(String value) {
            try {
                adapter.SetBytes(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetTextData() {
            return adapter.GetRequestAuthorization() as string;
        }
        
        public void SetTextData(String value) {
            try {
                adapter.SetRequestAuthorization(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public int GetAuthSchemeValue() {
            return adapter.GetRequestAuthScheme();
        }
        
        public String GetAuthScheme() {
            try {
                int value = GetAuthSchemeValue();
                switch (value) {
                    case 0:
                        return "BASIC";
                    case 1:
                        return "DIGEST";
                    case 2:
                        return "PROPRIETARY";
                    case 3:
                        return "NONE";
                    case 4:
                        return "NTLM";
                    case 5:
                        return "NEGOTIATE";
                    case 6:
                        return "OAUTH";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value \'", value, "\' is invalid.", 745, 649));
                }
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetAuthSchemeValue(int value) {
            try {
                adapter.SetRequestAuthScheme(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetAuthScheme(String value) {
            try {
                if ((value == null)) {
                    throw new ConnectionException("The Enum string value can\'t be null.");
                }
                string name = EnumParser.TrimText<string>(value, 214, 223);
                if ((name != null)) {
                    if ((LookupTables.LookupTable216 == null)) {
                        Dictionary<string, int> dict = new Dictionary<string, int>(7);
                        dict.Add("BASIC", 0);
                        dict.Add("DIGEST", 1);
                        dict.Add("PROPRIETARY", 2);
                        dict.Add("NONE", 3);
                        dict.Add("NTLM", 4);
                        dict.Add("NEGOTIATE", 5);
                        dict.Add("OAUTH", 6);
                        LookupTables.LookupTable216 = dict;
                    }
                    int intValue;
                    if (LookupTables.LookupTable216.TryGetValue(name, out intValue)) {
                        this.SetAuthSchemeValue(intValue);
                        return;
                    }
                }
                throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value \'", value, "\' is invalid.", '˗', '˜'));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void ClearCookies() {
            try {
                adapter.SetDocument(new AtomFeed2());
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetFeedAuthorEmail() {
            return adapter.GetDocument().GetAuthorEmail() as string;
        }
        
        public void SetFeedAuthorEmail(String value) {
            try {
                adapter.GetDocument().SetAuthorEmail(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetFeedAuthorName() {
            return adapter.GetDocument().GetAuthorName() as string;
        }
        
        public void SetFeedAuthorName(String value) {
            try {
                adapter.GetDocument().SetAuthorName(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetFeedAuthorUri() {
            return adapter.GetDocument().GetAuthorUri() as string;
        }
        
        public void SetFeedAuthorUri(String value) {
            try {
                adapter.GetDocument().SetAuthorUri(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetFeedCategoryLabel() {
            return adapter.GetDocument().GetCategoryLabel() as string;
        }
        
        public void SetFeedCategoryLabel(String value) {
            try {
                adapter.GetDocument().SetCategoryLabel(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetFeedCategoryScheme() {
            return adapter.GetDocument().GetCategoryScheme() as string;
        }
        
        public void SetFeedCategoryScheme(String value) {
            try {
                adapter.GetDocument().SetCategoryScheme(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetFeedCategoryTerm() {
            return adapter.GetDocument().GetOsMajorVersion() as string;
        }
        
        public void SetFeedCategoryTerm(String value) {
            try {
                adapter.GetDocument().SetCategoryTerm(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetFeedContributorEmail() {
            return adapter.GetDocument().GetLookupText() as string;
        }
        
        public void SetFeedContributorEmail(String value) {
            try {
                adapter.GetDocument().SetContributorEmail(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetFeedContributorName() {
            return adapter.GetDocument().GetContributorName() as string;
        }
        
        public void SetFeedContributorName(String value) {
            try {
                adapter.GetDocument().SetContributorName(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetFeedContributorUri() {
            return adapter.GetDocument().GetContributorUri() as string;
        }
        
        public void SetFeedContributorUri(String value) {
            try {
                adapter.GetDocument().SetContributorUri(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetFeedGenerator() {
            return adapter.GetDocument().GetGenerator() as string;
        }
        
        public void SetFeedGenerator(String value) {
            try {
                adapter.GetDocument().SetGenerator(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetFeedIcon() {
            return adapter.GetDocument().GetIcon() as string;
        }
        
        public void SetFeedIcon(String value) {
            try {
                adapter.GetDocument().SetIcon(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetFeedId() {
            return adapter.GetDocument().GetId() as string;
        }
        
        public void SetFeedId(String value) {
            try {
                adapter.GetDocument().SetId(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetFeedLinkHref() {
            return adapter.GetDocument().GetLinkHref() as string;
        }
        
        public void SetFeedLinkHref(String value) {
            try {
                adapter.GetDocument().SetLinkHref(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetFeedLinkHreflang() {
            return adapter.GetDocument().GetLinkHreflang() as string;
        }
        
        public void SetFeedLinkHreflang(String value) {
            try {
                adapter.GetDocument().SetLinkHreflang(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetFeedLinkLength() {
            return adapter.GetDocument().GetLinkLength() as string;
        }
        
        public void SetFeedLinkLength(String value) {
            try {
                adapter.GetDocument().SetLinkLength(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetFeedLinkRel() {
            return adapter.GetDocument().GetLinkRel() as string;
        }
        
        public void SetFeedLinkRel(String value) {
            try {
                adapter.GetDocument().SetLinkRel(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetFeedLinkTitle() {
            return adapter.GetDocument().GetLinkTitle() as string;
        }
        
        public void SetFeedLinkTitle(String value) {
            try {
                adapter.GetDocument().SetLinkTitle(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetFeedLinkType() {
            return adapter.GetDocument().GetLinkType() as string;
        }
        
        public void SetFeedLinkType(String value) {
            try {
                adapter.GetDocument().SetLinkType(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetFeedLogo() {
            return adapter.GetDocument().GetLogo() as string;
        }
        
        public void SetFeedLogo(String value) {
            try {
                adapter.GetDocument().SetLogo(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetFeedRights() {
            return adapter.GetDocument().GetRights() as string;
        }
        
        public void SetFeedRights(String value) {
            try {
                adapter.GetDocument().SetRights(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public int GetFormatIndex() {
            return adapter.GetDocument().GetRightsType();
        }
        
        public String GetFormatName() {
            try {
                int value = GetFormatIndex();
                if ((value >= 0) && (value < TextTypeNames.Length)) {
                    return TextTypeNames[value];
                }
                throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value \'", value, "\' is invalid.", 589, 557));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetFormatValue(int value) {
            try {
                adapter.GetDocument().SetRightsType(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetFormatName(String value) {
            try {
                if ((value == null)) {
                    throw new ConnectionException("The Enum string value can\'t be null.");
                }
                string name = EnumParser.TrimText<string>(value, 79, 70);
                if ((name != null)) {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "TEXT", 'ΰ', '\u038D')) {
                        SetFormatValue(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "HTML", 'ɜ', 'ɡ')) {
                        SetFormatValue(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "XHTML", 'ǯ', 'ǒ')) {
                        SetFormatValue(2);
                        return;
                    }
                }
                throw new ConnectionException(string.Concat("The Enum string value \'", value, "\' is invalid."));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetFeedSubtitle() {
            return adapter.GetDocument().GetSubtitle() as string;
        }
        
        public void SetFeedSubtitle(String value) {
            try {
                adapter.GetDocument().SetSubtitle(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public int GetFormatIndexAlt() {
            return adapter.GetDocument().GetSubtitleType();
        }
        
        public String GetFormatNameAlt() {
            try {
                int value = GetFormatIndexAlt();
                if ((value >= 0) && (value < TextTypeNames.Length)) {
                    return TextTypeNames[value];
                }
                throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value \'", value, "\' is invalid.", 154, 250));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetFormatValueAlt(int value) {
            try {
                adapter.GetDocument().SetSubtitleType(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetFormatNameAlt(String value) {
            try {
                if ((value == null)) {
                    throw new ConnectionException("The Enum string value can\'t be null.");
                }
                string name = EnumParser.TrimText<string>(value, 623, 614);
                if ((name != null)) {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "TEXT", '˫', '˖')) {
                        SetFormatValueAlt(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "HTML", 'æ', 'Û')) {
                        SetFormatValueAlt(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "XHTML", 'ʹ', '͉')) {
                        SetFormatValueAlt(2);
                        return;
                    }
                }
                throw new ConnectionException(string.Concat("The Enum string value \'", value, "\' is invalid."));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetFeedTitle() {
            return adapter.GetDocument().GetTitle() as string;
        }
        
        public void SetFeedTitle(String value) {
            try {
                adapter.GetDocument().SetTitle(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public int GetFeedTitleType() {
            return adapter.GetDocument().GetTitleType();
        }
        
        public String GetFeedTitleTypeName() {
            try {
                int value = this.GetFeedTitleType();
                if ((value >= 0) && (value < TextTypeNames.Length)) {
                    return TextTypeNames[value];
                }
                throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value \'", value, "\' is invalid.", 318, 350));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetFeedTitleType(int value) {
            try {
                adapter.GetDocument().SetTitleType(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetFeedTitleTypeName(String value) {
            try {
                if ((value == null)) {
                    throw new ConnectionException("The Enum string value can\'t be null.");
                }
                string name = EnumParser.TrimText<string>(value, 429, 420);
                if ((name != null)) {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "TEXT", 'ú', 'Ç')) {
                        this.SetFeedTitleType(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "HTML", 'Ƽ', 'Ɓ')) {
                        this.SetFeedTitleType(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "XHTML", 'ɢ', 'ɟ')) {
                        this.SetFeedTitleType(2);
                        return;
                    }
                }
                throw new ConnectionException(string.Concat("The Enum string value \'", value, "\' is invalid."));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetFeedUpdated() {
            return adapter.GetDocument().GetUpdated() as string;
        }
        
        public void SetFeedUpdated(String value) {
            try {
                adapter.GetDocument().SetUpdated(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public bool GetConnected() {
            return adapter.IsSessionConnected();
        }
        
        public void SetConnected(bool value) {
            try {
                adapter.SetRequestConnected(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetContentType() {
            return adapter.GetContentType() as string;
        }
        
        public void SetContentType(String value) {
            try {
                adapter.SetContentType(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void RemoveCookie(int index) {
            BusException.RemoveItemAt<ArrayList>(adapter.GetRequestCookies(), index, '͋', '̍');
        }
        
        public void ClearHeaders() {
            ListClearer.ClearList<ArrayList>(adapter.GetRequestCookies(), 'Ğ', 'ō');
        }
        
        public void AddCookie() {
            SessionHandler.CollectState<ArrayList, object>(adapter.GetRequestCookies(), new Cookie(), 695, 722);
        }
        
        public void AddCookie(string name, string value) {
            SessionHandler.CollectState<ArrayList, object>(adapter.GetRequestCookies(), new Cookie(name, value), 737, 644);
        }
        
        public int GetHeaderCount() {
            return Pop3Connection.CountItems<ArrayList>(adapter.GetRequestCookies(), 782, '͂');
        }
        
        public String GetCookieDomain(int index) {
            return ((Cookie)ListItemGetter.x<ArrayList>(adapter.GetRequestCookies(), index, '̕', 804)).GetDomain() as string;
        }
        
        public String GetCookieExpiration(int index) {
            return ((Cookie)ListItemGetter.x<ArrayList>(adapter.GetRequestCookies(), index, 'ɉ', 632)).GetExpires() as string;
        }
        
        public String GetCookieName(int index) {
            return ((Cookie)ListItemGetter.x<ArrayList>(adapter.GetRequestCookies(), index, 'ʇ', 694)).GetName() as string;
        }
        
        public void SetCookieName(int index, string value) {
            try {
                ((Cookie)ListItemGetter.x<ArrayList>(adapter.GetRequestCookies(), index, 'Ƥ', 405)).SetName(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetCookiePath(int index) {
            return ((Cookie)ListItemGetter.x<ArrayList>(adapter.GetRequestCookies(), index, 'β', 899)).GetFrameworkLabel() as string;
        }
        
        public bool GetCookieSecure(int index) {
            return ((Cookie)ListItemGetter.x<ArrayList>(adapter.GetRequestCookies(), index, '\u001C', 45)).GetSecure();
        }
        
        public String GetCookieValue(int index) {
            return ((Cookie)ListItemGetter.x<ArrayList>(adapter.GetRequestCookies(), index, 'Ĳ', 259)).GetValue() as string;
        }
        
        public void SetCookieValue(int index, string value) {
            try {
                ((Cookie)ListItemGetter.x<ArrayList>(adapter.GetRequestCookies(), index, 'Ǩ', 473)).SetValue(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void RemoveHeader(int index) {
            BusException.RemoveItemAt<ArrayList>(adapter.GetEntryList(), index, '÷', '±');
        }
        
        public void ClearParameters() {
            ListClearer.ClearList<ArrayList>(adapter.GetEntryList(), 'η', 'Ϥ');
        }
        
        public void AddEntry() {
            SessionHandler.CollectState<ArrayList, object>(adapter.GetEntryList(), new AtomEntry2(), 859, 830);
        }
        
        public void AddEntry(string first) {
            SessionHandler.CollectState<ArrayList, object>(adapter.GetEntryList(), new AtomEntry2(first), 669, 760);
        }
        
        public void AddEntry(string first, string second) {
            SessionHandler.CollectState<ArrayList, object>(adapter.GetEntryList(), new AtomEntry2(first, second), 569, 604);
        }
        
        public void AddEntry(string first, string second, string third) {
            SessionHandler.CollectState<ArrayList, object>(adapter.GetEntryList(), new AtomEntry2(first, second, third), 579, 550);
        }
        
        public int GetParameterCount() {
            return Pop3Connection.CountItems<ArrayList>(adapter.GetEntryList(), 412, 'ǐ');
        }
        
        private AtomEntry2 GetEntry(int index, char first, int second) {
            return (AtomEntry2)ListItemGetter.x<ArrayList>(adapter.GetEntryList(), index, first, second);
        }
        
        public String GetEntryAuthorEmail(int index) {
            return GetEntry(index, 'ϋ', 1018).GetLookupText() as string;
        }
        
        public void SetEntryAuthorEmail(int index, string value) {
            try {
                GetEntry(index, 'Ȟ', 559).SetAuthorEmail(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetEntryAuthorName(int index) {
            return GetEntry(index, '\u0004', 53).GetAuthorName() as string;
        }
        
        public void SetEntryAuthorName(int index, string value) {
            try {
                GetEntry(index, '̙', 808).SetAuthorName(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetEntryAuthorUri(int index) {
            return GetEntry(index, 'ˊ', 763).GetAuthorUri() as string;
        }
        
        public void SetEntryAuthorUri(int index, string value) {
            try {
                GetEntry(index, 'Κ', 939).SetAuthorUri(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetEntryCategoryLabel(int index) {
            return GetEntry(index, '!', 16).GetCategoryLabel() as string;
        }
        
        public void SetEntryCategoryLabel(int index, string value) {
            try {
                GetEntry(index, 'ã', 210).SetCategoryLabel(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetEntryCategoryScheme(int index) {
            return GetEntry(index, '͑', 864).GetDotNetLabelText() as string;
        }
        
        public void SetEntryCategoryScheme(int index, string value) {
            try {
                GetEntry(index, 'Ί', 955).SetCategoryScheme(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetEntryCategoryTerm(int index) {
            return GetEntry(index, '·', 950).GetOsMajorVersion() as string;
        }
        
        public void SetEntryCategoryTerm(int index, string value) {
            try {
                GetEntry(index, 'Į', 287).SetCategoryTerm(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetEntryContent(int index) {
            return GetEntry(index, '˯', 734).GetFrameworkLabel() as string;
        }
        
        public void SetEntryContent(int index, string value) {
            try {
                GetEntry(index, '\u009B', 170).SetContent(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public int GetEntryContentType(int index) {
            return GetEntry(index, 'Ɵ', 430).GetContentType();
        }
        
        public void SetEntryContentType(int index, int value) {
            try {
                GetEntry(index, 'ì', 221).SetContentType(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetEntryContributorEmail(int index) {
            return GetEntry(index, '\u000C', 61).GetContributorEmail() as string;
        }
        
        public void SetEntryContributorEmail(int index, string value) {
            try {
                GetEntry(index, '\u0007', 54).SetContributorEmail(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetEntryContributorName(int index) {
            return GetEntry(index, 'ǐ', 481).GetContributorName() as string;
        }
        
        public void SetEntryContributorName(int index, string value) {
            try {
                GetEntry(index, 'ς', 1011).SetContributorName(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetEntryContributorUri(int index) {
            return GetEntry(index, '\u0004', 53).GetContributorUri() as string;
        }
        
        public void SetEntryContributorUri(int index, string value) {
            try {
                GetEntry(index, 'ƾ', 399).SetContributorUri(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetEntryCopyright(int index) {
            return GetEntry(index, 'Ǩ', 473).GetCopyright() as string;
        }
        
        public void SetEntryCopyright(int index, string value) {
            try {
                GetEntry(index, 'ʯ', 670).SetCopyright(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetEntryCreated(int index) {
            return GetEntry(index, 'Ƶ', 388).GetCreated() as string;
        }
        
        public void SetEntryCreated(int index, string value) {
            try {
                GetEntry(index, 'ͧ', 854).SetCreated(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetEntryXml(int index) {
            return GetEntry(index, '~', 79).GetSerializedContent() as string;
        }
        
        public void SetEntryXml(int index, string value) {
            try {
                GetEntry(index, 'Ȥ', 533).LoadXml(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetEntryId(int index) {
            return GetEntry(index, '÷', 198).GetId() as string;
        }
        
        public void SetEntryId(int index, string value) {
            try {
                GetEntry(index, 'ϭ', 988).SetId(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetEntryIssued(int index) {
            return GetEntry(index, 'ʠ', 657).GetIssued() as string;
        }
        
        public void SetEntryIssued(int index, string value) {
            try {
                GetEntry(index, 'ͫ', 858).SetIssued(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetEntryLinkHref(int index) {
            return GetEntry(index, 'ʃ', 690).GetLinkHref() as string;
        }
        
        public void SetEntryLinkHref(int index, string value) {
            try {
                GetEntry(index, 'ϥ', 980).SetLinkHref(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetEntryLinkHreflang(int index) {
            return GetEntry(index, 'ʔ', 677).GetLinkHreflang() as string;
        }
        
        public void SetEntryLinkHreflang(int index, string value) {
            try {
                GetEntry(index, 'î', 223).SetLinkHreflang(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetEntryLinkLength(int index) {
            return GetEntry(index, 'ŉ', 376).GetLinkLength() as string;
        }
        
        public void SetEntryLinkLength(int index, string value) {
            try {
                GetEntry(index, 'Ν', 940).SetLinkLength(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetEntryLinkRel(int index) {
            return GetEntry(index, '\u0017', 38).GetLinkRel() as string;
        }
        
        public void SetEntryLinkRel(int index, string value) {
            try {
                GetEntry(index, 'ʹ', 837).SetLinkRel(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetEntryLinkTitle(int index) {
            return GetEntry(index, '˴', 709).GetLinkTitle() as string;
        }
        
        public void SetEntryLinkTitle(int index, string value) {
            try {
                GetEntry(index, 'ť', 340).SetLinkTitle(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetEntryLinkType(int index) {
            return GetEntry(index, '̶', 775).GetLinkType() as string;
        }
        
        public void SetEntryLinkType(int index, string value) {
            try {
                GetEntry(index, 'Ț', 555).SetLinkType(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetEntryModified(int index) {
            return GetEntry(index, '*', 27).GetModified() as string;
        }
        
        public void SetEntryModified(int index, string value) {
            try {
                GetEntry(index, 'ˮ', 735).SetModified(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetEntryPublished(int index) {
            return GetEntry(index, 'Ƀ', 626).GetPublished() as string;
        }
        
        public void SetEntryPublished(int index, string value) {
            try {
                GetEntry(index, 'Ō', 381).SetPublished(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetEntryRights(int index) {
            return GetEntry(index, '̒', 803).GetRights() as string;
        }
        
        public void SetEntryRights(int index, string value) {
            try {
                GetEntry(index, '˷', 710).SetRights(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public int GetEntryRightsType(int index) {
            return GetEntry(index, '\u034F', 894).GetRightsType();
        }
        
        public void SetEntryRightsType(int index, int value) {
            try {
                GetEntry(index, 'ʕ', 676).SetRightsType(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetEntrySource(int index) {
            return GetEntry(index, 'h', 89).GetSource() as string;
        }
        
        public void SetEntrySource(int index, string value) {
            try {
                GetEntry(index, 'ʁ', 688).SetSource(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetEntrySummary(int index) {
            return GetEntry(index, 'Ɨ', 422).GetSummary() as string;
        }
        
        public void SetEntrySummary(int index, string value) {
            try {
                GetEntry(index, 'Ȍ', 573).SetSummary(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public int GetEntrySummaryType(int index) {
            return GetEntry(index, '5', 4).GetSummaryType();
        }
        
        public void SetEntrySummaryType(int index, int value) {
            try {
                GetEntry(index, 'Ŕ', 357).SetSummaryType(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetEntryTitle(int index) {
            return GetEntry(index, 'Ť', 341).GetTitle() as string;
        }
        
        public void SetEntryTitle(int index, string value) {
            try {
                GetEntry(index, 'ͣ', 850).SetTitle(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public int GetEntryTitleType(int index) {
            return GetEntry(index, '̛', 810).GetTitleType();
        }
        
        public void SetEntryTitleType(int index, int value) {
            try {
                GetEntry(index, 'Ǽ', 461).SetTitleType(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetEntryUpdated(int index) {
            return GetEntry(index, 'Ϭ', 989).GetUpdated() as string;
        }
        
        public void SetEntryUpdated(int index, string value) {
            try {
                GetEntry(index, 'ͣ', 850).SetUpdated(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void ClearCertificates() {
            try {
                adapter.ApplyFirewallSettings(new FirewallSettings());
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public bool GetUseProxy() {
            return adapter.GetFirewallConfig().GetFrameworkLabel();
        }
        
        public void SetUseProxy(bool value) {
            try {
                adapter.GetFirewallConfig().SetAutoDetect(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public int GetProxyType() {
            return adapter.GetFirewallConfig().GetFirewallType();
        }
        
        public String GetProxyTypeName() {
            try {
                int value = GetProxyType();
                switch (value) {
                    case 0:
                        return "NONE";
                    case 1:
                        return "TUNNEL";
                    case 2:
                        return "SOCKS4";
                    case 3:
                        return "SOCKS5";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value \'", value, "\' is invalid.", 233, 137));
                }
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetProxyType(int value) {
            try {
                adapter.GetFirewallConfig().SetFirewallType(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetProxyTypeName(String value) {
            try {
                if ((value == null)) {
                    throw new ConnectionException("The Enum string value can\'t be null.");
                }
                string name = EnumParser.TrimText<string>(value, 21, 28);
                if ((name != null)) {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "NONE", 'ʗ', 'ʪ')) {
                        SetProxyType(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "TUNNEL", '̴', '̉')) {
                        SetProxyType(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "SOCKS4", 'Ⱥ', 'ȇ')) {
                        SetProxyType(2);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "SOCKS5", '\u008C', '±')) {
                        SetProxyType(3);
                        return;
                    }
                }
                throw new ConnectionException(string.Concat("The Enum string value \'", value, "\' is invalid."));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetFirewallHost() {
            return adapter.GetFirewallConfig().GetHost() as string;
        }
        
        public void SetFirewallHost(String value) {
            try {
                adapter.GetFirewallConfig().SetHost(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetFirewallPassword() {
            return adapter.GetFirewallConfig().GetPassword() as string;
        }
        
        public void SetFirewallPassword(String value) {
            try {
                adapter.GetFirewallConfig().SetPassword(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public int GetFirewallPort() {
            return adapter.GetFirewallConfig().GetPort();
        }
        
        public void SetFirewallPort(int value) {
            try {
                adapter.GetFirewallConfig().SetPort(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetFirewallUser() {
            return adapter.GetFirewallConfig().GetUser() as string;
        }
        
        public void SetFirewallUser(String value) {
            try {
                adapter.GetFirewallConfig().SetUser(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public int GetSessionMode() {
            return adapter.GetRedirectPolicy();
        }
        
        public String GetSessionModeName() {
            try {
                int value = GetSessionMode();
                switch (value) {
                    case 0:
                        return "NEVER";
                    case 1:
                        return "ALWAYS";
                    case 2:
                        return "SAME_SCHEME";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value \'", value, "\' is invalid.", 931, 963));
                }
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetSessionMode(int value) {
            try {
                adapter.SetRedirectPolicy(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetSessionModeName(String value) {
            try {
                if ((value == null)) {
                    throw new ConnectionException("The Enum string value can\'t be null.");
                }
                string name = EnumParser.TrimText<string>(value, 103, 110);
                if ((name != null)) {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "NEVER", 'ύ', 'ϰ')) {
                        SetSessionMode(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "ALWAYS", 'ɡ', 'ɜ')) {
                        SetSessionMode(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "SAME_SCHEME", 'ó', 'Î')) {
                        SetSessionMode(2);
                        return;
                    }
                }
                throw new ConnectionException(string.Concat("The Enum string value \'", value, "\' is invalid."));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public bool GetFlag() {
            return adapter.IsRequestIdle();
        }
        
        public String GetIfModifiedSince() {
            return adapter.GetRequestIfModifiedSince() as string;
        }
        
        public void SetIfModifiedSince(String value) {
            try {
                adapter.SetRequestIfModifiedSince(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetLocalFile() {
            return ((TransferConnection)adapter).GetTargetFilePath() as string;
        }
        
        public void SetLocalFile(String value) {
            try {
                ((TransferConnection)adapter).SetTargetFilePath(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetLocalHost() {
            return adapter.GetLocalHost() as string;
        }
        
        public void SetLocalHost(String value) {
            try {
                adapter.SetLocalHost(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void RemoveNamespace(int index) {
            BusException.RemoveItemAt<ArrayList>(adapter.GetElementList(), index, '˘', 'ʞ');
        }
        
        public void ClearNamespaces() {
            ListClearer.ClearList<ArrayList>(adapter.GetElementList(), '˛', 'ʈ');
        }
        
        public void ClearRequestOptions() {
            SessionHandler.CollectState<ArrayList, object>(adapter.GetElementList(), new XmlAttribute(), 974, 939);
        }
        
        public void AddNamespace(string prefix, string uri) {
            SessionHandler.CollectState<ArrayList, object>(adapter.GetElementList(), new XmlAttribute(prefix, uri), 645, 736);
        }
        
        public int GetNamespaceCount() {
            return Pop3Connection.CountItems<ArrayList>(adapter.GetElementList(), 710, 'ʊ');
        }
        
        public String GetNamespacePrefix(int index) {
            return ((XmlAttribute)ListItemGetter.x<ArrayList>(adapter.GetElementList(), index, 'Ĥ', 277)).GetName() as string;
        }
        
        public void SetNamespacePrefix(int index, string value) {
            try {
                ((XmlAttribute)ListItemGetter.x<ArrayList>(adapter.GetElementList(), index, '̲', 771)).SetName(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetNamespaceUri(int index) {
            return ((XmlAttribute)ListItemGetter.x<ArrayList>(adapter.GetElementList(), index, '̒', 803)).GetValue() as string;
        }
        
        public void SetNamespaceUri(int index, string value) {
            try {
                ((XmlAttribute)ListItemGetter.x<ArrayList>(adapter.GetElementList(), index, 'Ȁ', 561)).SetValue(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetOtherHeaders() {
            return adapter.GetRawText() as string;
        }
        
        public void SetOtherHeaders(String value) {
            try {
                adapter.SetRawText(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public int GetParsedHeaderCount() {
            return Pop3Connection.CountItems<ArrayList>(adapter.GetParameters(), 157, 'Ñ');
        }
        
        public String GetParsedHeaderField(int index) {
            return ((TextAccumulator2)ListItemGetter.x<ArrayList>(adapter.GetParameters(), index, '\u000B', 58)).GetFrameworkLabel() as string;
        }
        
        public void SetParsedHeaderField(int index, string value) {
            try {
                ((TextAccumulator2)ListItemGetter.x<ArrayList>(adapter.GetParameters(), index, '̂', 819)).SetText(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetParsedHeaderValue(int index) {
            return ((TextAccumulator2)ListItemGetter.x<ArrayList>(adapter.GetParameters(), index, '\u0002', 51)).GetBuffer() as string;
        }
        
        public void SetParsedHeaderValue(int index, string value) {
            try {
                ((TextAccumulator2)ListItemGetter.x<ArrayList>(adapter.GetParameters(), index, 'ɍ', 636)).SetBuffer(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetPassword() {
            return adapter.GetRequestPassword() as string;
        }
        
        public void SetPassword(String value) {
            try {
                adapter.SetRequestPassword(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void ClearRequest() {
            try {
                adapter.SetRequestProxy(new ProxySettings2());
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetProxySettings(string server, int port) {
            try {
                adapter.SetRequestProxy(new ProxySettings2(server, port));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetProxySettings(string server, int port, string user, string password) {
            try {
                adapter.SetRequestProxy(new ProxySettings2(server, port, user, password));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public int GetAuthIndex() {
            return adapter.GetRequestProxy().GetFrameworkLabel();
        }
        
        public String GetAuthName() {
            try {
                int value = this.GetAuthIndex();
                switch (value) {
                    case 0:
                        return "BASIC";
                    case 1:
                        return "DIGEST";
                    case 2:
                        return "PROPRIETARY";
                    case 3:
                        return "NONE";
                    case 4:
                        return "NTLM";
                    case 5:
                        return "NEGOTIATE";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value \'", value, "\' is invalid.", 135, 231));
                }
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetAuthIndex(int value) {
            try {
                adapter.GetRequestProxy().SetStatus(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetAuthName(String value) {
            try {
                if ((value == null)) {
                    throw new ConnectionException("The Enum string value can\'t be null.");
                }
                string name = EnumParser.TrimText<string>(value, 176, 185);
                if ((name != null)) {
                    if ((LookupTables.LookupTable217 == null)) {
                        Dictionary<string, int> dict = new Dictionary<string, int>(6);
                        dict.Add("BASIC", 0);
                        dict.Add("DIGEST", 1);
                        dict.Add("PROPRIETARY", 2);
                        dict.Add("NONE", 3);
                        dict.Add("NTLM", 4);
                        dict.Add("NEGOTIATE", 5);
                        LookupTables.LookupTable217 = dict;
                    }
                    int intValue;
                    if (LookupTables.LookupTable217.TryGetValue(name, out intValue)) {
                        this.SetAuthIndex(intValue);
                        return;
                    }
                }
                throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value \'", value, "\' is invalid.", 'ϴ', 'Ͽ'));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public bool GetProxyAutoDetect() {
            return adapter.GetRequestProxy().IsEnabled();
        }
        
        public void SetProxyAutoDetect(bool value) {
            try {
                adapter.GetRequestProxy().SetEnabled(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetProxyPassword() {
            return adapter.GetRequestProxy().GetPassword() as string;
        }
        
        public void SetProxyPassword(String value) {
            try {
                adapter.GetRequestProxy().SetPassword(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public int GetProxyPort() {
            return adapter.GetRequestProxy().GetPort();
        }
        
        public void SetProxyPort(int value) {
            try {
                adapter.GetRequestProxy().SetPort(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetProxyServer() {
            return adapter.GetRequestProxy().GetServerUrl() as string;
        }
        
        public void SetProxyServer(String value) {
            try {
                adapter.GetRequestProxy().SetServerUrl(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public int GetAuthIndexAlt() {
            return adapter.GetRequestProxy().GetMode();
        }
        
        public String GetAuthNameAlt() {
            try {
                int value = this.GetAuthIndexAlt();
                switch (value) {
                    case 0:
                        return "AUTOMATIC";
                    case 1:
                        return "ALWAYS";
                    case 2:
                        return "NEVER";
                    case 3:
                        return "TUNNEL";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value \'", value, "\' is invalid.", 569, 601));
                }
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetAuthIndexAlt(int value) {
            try {
                adapter.GetRequestProxy().SetMode(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetAuthNameAlt(String value) {
            try {
                if ((value == null)) {
                    throw new ConnectionException("The Enum string value can\'t be null.");
                }
                string name = EnumParser.TrimText<string>(value, 186, 179);
                if ((name != null)) {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "AUTOMATIC", 'e', 'X')) {
                        this.SetAuthIndexAlt(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "ALWAYS", 'Ê', '÷')) {
                        this.SetAuthIndexAlt(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "NEVER", 'ń', 'Ź')) {
                        this.SetAuthIndexAlt(2);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "TUNNEL", 'Ϯ', 'ϓ')) {
                        this.SetAuthIndexAlt(3);
                        return;
                    }
                }
                throw new ConnectionException(string.Concat("The Enum string value \'", value, "\' is invalid."));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetProxyUser() {
            return adapter.GetRequestProxy().GetUserName() as string;
        }
        
        public void SetProxyUser(String value) {
            try {
                adapter.GetRequestProxy().SetUserName(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetReferer() {
            return adapter.GetRequestReferer() as string;
        }
        
        public void SetReferer(String value) {
            try {
                adapter.SetRequestReferer(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetSlug() {
            return adapter.GetSlug() as string;
        }
        
        public void SetSlug(String value) {
            try {
                adapter.SetSlug(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void ClearFiles() {
            try {
                adapter.SetTrustedServerCertificate(new CertificateRecord());
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void AddFile(string value) {
            try {
                adapter.SetTrustedServerCertificate(new CertificateRecord(value));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void AddFileData(byte[] data) {
            try {
                adapter.SetTrustedServerCertificate(new CertificateRecord(((data != null) ? ((byte[])SinkBase.CloneObject<Array>(data, 304, 'Ľ')) : null)));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void AddFile(int storeType, string store, string password, string subject) {
            try {
                adapter.SetTrustedServerCertificate(new CertificateRecord(storeType, store, password, subject));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void AddFile(int storeType, string store, string password, byte[] data) {
            try {
                adapter.SetTrustedServerCertificate(new CertificateRecord(storeType, store, password, ((data != null) ? ((byte[])SinkBase.CloneObject<Array>(data, 13, '\0')) : null)));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void AddFileData(int storeType, byte[] store, string password, string subject) {
            try {
                adapter.SetTrustedServerCertificate(new CertificateRecord(storeType, ((store != null) ? ((byte[])SinkBase.CloneObject<Array>(store, 68, 'I')) : null), password, subject));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void AddFileData(int storeType, byte[] store, string password, byte[] data) {
            try {
                adapter.SetTrustedServerCertificate(new CertificateRecord(storeType, ((store != null) ? ((byte[])SinkBase.CloneObject<Array>(store, 825, '̴')) : null), password, ((data != null) ? ((byte[])SinkBase.CloneObject<Array>(data, 836, '͉')) : null)));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetAcceptCertValidFrom() {
            return adapter.GetTrustedServerCertificate().GetValidFromText() as string;
        }
        
        public byte[] GetAcceptCertData() {
            return adapter.GetTrustedServerCertificate().GetExportData() as byte[];
        }
        
        public void SetAcceptCertData(byte[] value) {
            try {
                adapter.GetTrustedServerCertificate().LoadFromData(((value != null) ? ((byte[])SinkBase.CloneObject<Array>(value, 609, 'ɬ')) : null));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetAcceptCertData(byte[] buffer, int offset, int count) {
            try {
                adapter.GetTrustedServerCertificate().LoadFromData(EncodingHelper.SliceBytes(buffer, offset, count));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetAcceptCertDataText(String value) {
            try {
                adapter.GetTrustedServerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetAcceptCertValidTo() {
            return adapter.GetTrustedServerCertificate().GetValidToText() as string;
        }
        
        public String GetAcceptCertEnhancedKeyUsage() {
            return adapter.GetTrustedServerCertificate().GetEnhancedKeyUsage() as string;
        }
        
        public void SetAcceptCertEnhancedKeyUsage(String value) {
            try {
                adapter.GetTrustedServerCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetAcceptCertSshPublicKey() {
            return adapter.GetTrustedServerCertificate().GetSshPublicKey() as string;
        }
        
        public String GetAcceptCertSerialNumber() {
            return adapter.GetTrustedServerCertificate().GetSerialNumber() as string;
        }
        
        public String GetAcceptCertTextData() {
            return adapter.GetTrustedServerCertificate().GetTextData() as string;
        }
        
        public bool GetAcceptCertHasPrivateKey() {
            return adapter.GetTrustedServerCertificate().HasPrivateKey();
        }
        
        public String GetAcceptCertKeyContainer() {
            return adapter.GetTrustedServerCertificate().GetKeyContainer() as string;
        }
        
        public String GetAcceptCertCharData() {
            return adapter.GetTrustedServerCertificate().GetCharData() as string;
        }
        
        public String GetAcceptCertKeyAlgorithm() {
            return adapter.GetTrustedServerCertificate().GetKeyAlgorithmName() as string;
        }
        
        public void SetAcceptCertKeyAlgorithm(String value) {
            try {
                adapter.GetTrustedServerCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public int GetAcceptCertVersion() {
            return adapter.GetTrustedServerCertificate().GetVersion();
        }
        
        public String GetAcceptCertFriendlyName() {
            return adapter.GetTrustedServerCertificate().GetFriendlyName() as string;
        }
        
        public String GetAcceptCertSubjectSummary() {
            return adapter.GetTrustedServerCertificate().GetSubjectSummary() as string;
        }
        
        public byte[] GetAcceptCertStore() {
            return adapter.GetTrustedServerCertificate().GetStoreBytes() as byte[];
        }
        
        public void SetAcceptCertStore(byte[] value) {
            try {
                adapter.GetTrustedServerCertificate().SetStoreData(((value != null) ? ((byte[])SinkBase.CloneObject<Array>(value, 851, '͞')) : null));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetAcceptCertStore(byte[] buffer, int offset, int count) {
            try {
                adapter.GetTrustedServerCertificate().SetStoreData(EncodingHelper.SliceBytes(buffer, offset, count));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetAcceptCertStoreText(String value) {
            try {
                adapter.GetTrustedServerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetAcceptCertStorePath() {
            return adapter.GetTrustedServerCertificate().GetDotNetLabelText() as string;
        }
        
        public void SetAcceptCertStorePath(String value) {
            try {
                adapter.GetTrustedServerCertificate().SetStorePath(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public int GetCertificateStoreIndex() {
            return adapter.GetTrustedServerCertificate().GetStoreType();
        }
        
        public String GetCertificateStoreName() {
            try {
                int value = this.GetCertificateStoreIndex();
                if ((value >= 0) && (value < StoreTypeNames.Length)) {
                    return StoreTypeNames[value];
                }
                throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value \'", value, "\' is invalid.", 736, 640));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetCertificateStoreIndex(int value) {
            try {
                adapter.GetTrustedServerCertificate().SetStoreType(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetCertificateStoreName(String value) {
            try {
                if ((value == null)) {
                    throw new ConnectionException("The Enum string value can\'t be null.");
                }
                string name = EnumParser.TrimText<string>(value, 685, 676);
                if ((name != null)) {
                    if ((LookupTables.LookupTable218 == null)) {
                        LookupTables.LookupTable218 = CreateStoreTypeTable();
                    }
                    int intValue;
                    if (LookupTables.LookupTable218.TryGetValue(name, out intValue)) {
                        this.SetCertificateStoreIndex(intValue);
                        return;
                    }
                }
                throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value \'", value, "\' is invalid.", 'Ȍ', 'ȇ'));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetCertificateStoreType() {
            return adapter.GetTrustedServerCertificate().GetSubjectName() as string;
        }
        
        public void SetAcceptCertSubject(String value) {
            try {
                adapter.GetTrustedServerCertificate().LoadBySubject(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetAcceptCertSubjectAltNames() {
            return adapter.GetTrustedServerCertificate().GetSubjectAltNameText() as string;
        }
        
        public String GetAcceptCertThumbprint() {
            return adapter.GetTrustedServerCertificate().GetThumbprintText() as string;
        }
        
        public String GetAcceptCertIssuer() {
            return adapter.GetTrustedServerCertificate().GetIssuerText() as string;
        }
        
        public String GetAcceptCertKeyUsage() {
            return adapter.GetTrustedServerCertificate().GetKeyUsageText() as string;
        }
        
        public void SetAcceptCertKeyUsage(String value) {
            try {
                adapter.GetTrustedServerCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public int GetAcceptCertKeyUsageFlags() {
            return adapter.GetTrustedServerCertificate().GetKeyUsageFlags();
        }
        
        public void SetAcceptCertKeyUsageFlags(int value) {
            try {
                adapter.GetTrustedServerCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetAcceptCertPrivateKeyName() {
            return adapter.GetTrustedServerCertificate().GetPrivateKeyName() as string;
        }
        
        public void ClearFilesInternal() {
            try {
                adapter.SetSslClientCertificate(new CertificateRecord());
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void AddFileInternal(string value) {
            try {
                adapter.SetSslClientCertificate(new CertificateRecord(value));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void AddFileInternalData(byte[] data) {
            try {
                adapter.SetSslClientCertificate(new CertificateRecord(((data != null) ? ((byte[])SinkBase.CloneObject<Array>(data, 435, 'ƾ')) : null)));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void AddFileInternal(int storeType, string store, string password, string subject) {
            try {
                adapter.SetSslClientCertificate(new CertificateRecord(storeType, store, password, subject));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void AddFileInternal(int storeType, string store, string password, byte[] data) {
            try {
                adapter.SetSslClientCertificate(new CertificateRecord(storeType, store, password, ((data != null) ? ((byte[])SinkBase.CloneObject<Array>(data, 761, '˴')) : null)));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void AddFileInternalData(int storeType, byte[] store, string password, string subject) {
            try {
                adapter.SetSslClientCertificate(new CertificateRecord(storeType, ((store != null) ? ((byte[])SinkBase.CloneObject<Array>(store, 900, 'Ή')) : null), password, subject));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void AddFileInternalData(int storeType, byte[] store, string password, byte[] data) {
            try {
                adapter.SetSslClientCertificate(new CertificateRecord(storeType, ((store != null) ? ((byte[])SinkBase.CloneObject<Array>(store, 103, 'j')) : null), password, ((data != null) ? ((byte[])SinkBase.CloneObject<Array>(data, 719, '˂')) : null)));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetClientCertValidFrom() {
            return adapter.GetSslClientCertificate().GetValidFromText() as string;
        }
        
        public byte[] GetClientCertData() {
            return adapter.GetSslClientCertificate().GetExportData() as byte[];
        }
        
        public void SetClientCertData(byte[] value) {
            try {
                adapter.GetSslClientCertificate().LoadFromData(((value != null) ? ((byte[])SinkBase.CloneObject<Array>(value, 669, 'ʐ')) : null));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetClientCertData(byte[] buffer, int offset, int count) {
            try {
                adapter.GetSslClientCertificate().LoadFromData(EncodingHelper.SliceBytes(buffer, offset, count));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetClientCertDataText(String value) {
            try {
                adapter.GetSslClientCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetClientCertValidTo() {
            return adapter.GetSslClientCertificate().GetValidToText() as string;
        }
        
        public String GetClientCertEnhancedKeyUsage() {
            return adapter.GetSslClientCertificate().GetEnhancedKeyUsage() as string;
        }
        
        public void SetClientCertEnhancedKeyUsage(String value) {
            try {
                adapter.GetSslClientCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetClientCertSshPublicKey() {
            return adapter.GetSslClientCertificate().GetSshPublicKey() as string;
        }
        
        public String GetClientCertSerialNumber() {
            return adapter.GetSslClientCertificate().GetSerialNumber() as string;
        }
        
        public String GetClientCertTextData() {
            return adapter.GetSslClientCertificate().GetTextData() as string;
        }
        
        public bool GetClientCertHasPrivateKey() {
            return adapter.GetSslClientCertificate().HasPrivateKey();
        }
        
        public String GetClientCertKeyContainer() {
            return adapter.GetSslClientCertificate().GetKeyContainer() as string;
        }
        
        public String GetClientCertCharData() {
            return adapter.GetSslClientCertificate().GetCharData() as string;
        }
        
        public String GetClientCertKeyAlgorithm() {
            return adapter.GetSslClientCertificate().GetKeyAlgorithmName() as string;
        }
        
        public void SetClientCertKeyAlgorithm(String value) {
            try {
                adapter.GetSslClientCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public int GetClientCertVersion() {
            return adapter.GetSslClientCertificate().GetVersion();
        }
        
        public String GetClientCertFriendlyName() {
            return adapter.GetSslClientCertificate().GetFriendlyName() as string;
        }
        
        public String GetClientCertSubjectSummary() {
            return adapter.GetSslClientCertificate().GetSubjectSummary() as string;
        }
        
        public byte[] GetClientCertStore() {
            return adapter.GetSslClientCertificate().GetStoreBytes() as byte[];
        }
        
        public void SetClientCertStore(byte[] value) {
            try {
                adapter.GetSslClientCertificate().SetStoreData(((value != null) ? ((byte[])SinkBase.CloneObject<Array>(value, 575, 'Ȳ')) : null));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetClientCertStore(byte[] buffer, int offset, int count) {
            try {
                adapter.GetSslClientCertificate().SetStoreData(EncodingHelper.SliceBytes(buffer, offset, count));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetClientCertStoreText(String value) {
            try {
                adapter.GetSslClientCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetClientCertStorePath() {
            return adapter.GetSslClientCertificate().GetDotNetLabelText() as string;
        }
        
        public void SetClientCertStorePath(String value) {
            try {
                adapter.GetSslClientCertificate().SetStorePath(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public int GetClientCertStoreTypeIndex() {
            return adapter.GetSslClientCertificate().GetStoreType();
        }
        
        public String GetClientCertStoreTypeName() {
            try {
                int value = GetClientCertStoreTypeIndex();
                if ((value >= 0) && (value < StoreTypeNames.Length)) {
                    return StoreTypeNames[value];
                }
                throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value \'", value, "\' is invalid.", 1001, 905));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetClientCertStoreTypeIndex(int value) {
            try {
                adapter.GetSslClientCertificate().SetStoreType(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetClientCertStoreTypeName(String value) {
            try {
                if ((value == null)) {
                    throw new ConnectionException("The Enum string value can\'t be null.");
                }
                string name = EnumParser.TrimText<string>(value, 739, 746);
                if ((name != null)) {
                    if ((LookupTables.LookupTable219 == null)) {
                        LookupTables.LookupTable219 = CreateStoreTypeTable();
                    }
                    int intValue;
                    if (LookupTables.LookupTable219.TryGetValue(name, out intValue)) {
                        SetClientCertStoreTypeIndex(intValue);
                        return;
                    }
                }
                throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value \'", value, "\' is invalid.", 'ǫ', 'Ǡ'));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetClientCertSubject() {
            return adapter.GetSslClientCertificate().GetSubjectName() as string;
        }
        
        public void SetClientCertSubject(String value) {
            try {
                adapter.GetSslClientCertificate().LoadBySubject(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetClientCertSubjectAltNames() {
            return adapter.GetSslClientCertificate().GetSubjectAltNameText() as string;
        }
        
        public String GetClientCertThumbprint() {
            return adapter.GetSslClientCertificate().GetThumbprintText() as string;
        }
        
        public String GetClientCertIssuer() {
            return adapter.GetSslClientCertificate().GetIssuerText() as string;
        }
        
        public String GetClientCertKeyUsage() {
            return adapter.GetSslClientCertificate().GetKeyUsageText() as string;
        }
        
        public void SetClientCertKeyUsage(String value) {
            try {
                adapter.GetSslClientCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public int GetClientCertKeyUsageFlags() {
            return adapter.GetSslClientCertificate().GetKeyUsageFlags();
        }
        
        public void SetClientCertKeyUsageFlags(int value) {
            try {
                adapter.GetSslClientCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetClientCertPrivateKeyName() {
            return adapter.GetSslClientCertificate().GetPrivateKeyName() as string;
        }
        
        public String GetServerCertValidFrom() {
            return adapter.GetPeerCertificate().GetValidFromText() as string;
        }
        
        public byte[] GetServerCertData() {
            return adapter.GetPeerCertificate().GetExportData() as byte[];
        }
        
        public void SetServerCertData(byte[] value) {
            try {
                adapter.GetPeerCertificate().LoadFromData(((value != null) ? ((byte[])SinkBase.CloneObject<Array>(value, 710, 'ˋ')) : null));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetServerCertData(byte[] buffer, int offset, int count) {
            try {
                adapter.GetPeerCertificate().LoadFromData(EncodingHelper.SliceBytes(buffer, offset, count));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetServerCertDataText(String value) {
            try {
                adapter.GetPeerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetServerCertValidTo() {
            return adapter.GetPeerCertificate().GetValidToText() as string;
        }
        
        public String GetServerCertEnhancedKeyUsage() {
            return adapter.GetPeerCertificate().GetEnhancedKeyUsage() as string;
        }
        
        public void SetServerCertEnhancedKeyUsage(String value) {
            try {
                adapter.GetPeerCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetServerCertSshPublicKey() {
            return adapter.GetPeerCertificate().GetSshPublicKey() as string;
        }
        
        public String GetServerCertSerialNumber() {
            return adapter.GetPeerCertificate().GetSerialNumber() as string;
        }
        
        public String GetServerCertTextData() {
            return adapter.GetPeerCertificate().GetTextData() as string;
        }
        
        public bool GetServerCertHasPrivateKey() {
            return adapter.GetPeerCertificate().HasPrivateKey();
        }
        
        public String GetServerCertKeyContainer() {
            return adapter.GetPeerCertificate().GetKeyContainer() as string;
        }
        
        public String GetServerCertCharData() {
            return adapter.GetPeerCertificate().GetCharData() as string;
        }
        
        public String GetServerCertKeyAlgorithm() {
            return adapter.GetPeerCertificate().GetKeyAlgorithmName() as string;
        }
        
        public void SetServerCertKeyAlgorithm(String value) {
            try {
                adapter.GetPeerCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public int GetServerCertVersion() {
            return adapter.GetPeerCertificate().GetVersion();
        }
        
        public String GetServerCertFriendlyName() {
            return adapter.GetPeerCertificate().GetFriendlyName() as string;
        }
        
        public String GetServerCertSubjectSummary() {
            return adapter.GetPeerCertificate().GetSubjectSummary() as string;
        }
        
        public byte[] GetServerCertStore() {
            return adapter.GetPeerCertificate().GetStoreBytes() as byte[];
        }
        
        public void SetServerCertStore(byte[] value) {
            try {
                adapter.GetPeerCertificate().SetStoreData(((value != null) ? ((byte[])SinkBase.CloneObject<Array>(value, 221, 'Ð')) : null));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetServerCertStore(byte[] buffer, int offset, int count) {
            try {
                adapter.GetPeerCertificate().SetStoreData(EncodingHelper.SliceBytes(buffer, offset, count));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetServerCertStoreText(String value) {
            try {
                adapter.GetPeerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetServerCertStorePath() {
            return adapter.GetPeerCertificate().GetDotNetLabelText() as string;
        }
        
        public void SetServerCertStorePath(String value) {
            try {
                adapter.GetPeerCertificate().SetStorePath(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public int GetServerCertStoreTypeIndex() {
            return adapter.GetPeerCertificate().GetStoreType();
        }
        
        public String GetServerCertStoreTypeName() {
            try {
                int value = GetServerCertStoreTypeIndex();
                if ((value >= 0) && (value < StoreTypeNames.Length)) {
                    return StoreTypeNames[value];
                }
                throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value \'", value, "\' is invalid.", 281, 377));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetServerCertStoreTypeIndex(int value) {
            try {
                adapter.GetPeerCertificate().SetStoreType(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetServerCertStoreTypeName(String value) {
            try {
                if ((value == null)) {
                    throw new ConnectionException("The Enum string value can\'t be null.");
                }
                string name = EnumParser.TrimText<string>(value, 673, 680);
                if ((name != null)) {
                    if ((LookupTables.LookupTable220 == null)) {
                        LookupTables.LookupTable220 = CreateStoreTypeTable();
                    }
                    int intValue;
                    if (LookupTables.LookupTable220.TryGetValue(name, out intValue)) {
                        SetServerCertStoreTypeIndex(intValue);
                        return;
                    }
                }
                throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value \'", value, "\' is invalid.", '¼', '·'));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetServerCertSubject() {
            return adapter.GetPeerCertificate().GetSubjectName() as string;
        }
        
        public void SetServerCertSubject(String value) {
            try {
                adapter.GetPeerCertificate().LoadBySubject(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetServerCertSubjectAltNames() {
            return adapter.GetPeerCertificate().GetSubjectAltNameText() as string;
        }
        
        public String GetServerCertThumbprint() {
            return adapter.GetPeerCertificate().GetThumbprintText() as string;
        }
        
        public String GetServerCertIssuer() {
            return adapter.GetPeerCertificate().GetIssuerText() as string;
        }
        
        public String GetServerCertKeyUsage() {
            return adapter.GetPeerCertificate().GetKeyUsageText() as string;
        }
        
        public void SetServerCertKeyUsage(String value) {
            try {
                adapter.GetPeerCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public int GetServerCertKeyUsageFlags() {
            return adapter.GetPeerCertificate().GetKeyUsageFlags();
        }
        
        public void SetServerCertKeyUsageFlags(int value) {
            try {
                adapter.GetPeerCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetServerCertPrivateKeyName() {
            return adapter.GetPeerCertificate().GetPrivateKeyName() as string;
        }
        
        public int GetTimeout() {
            return adapter.GetTimeoutSeconds();
        }
        
        public void SetTimeout(int value) {
            try {
                adapter.SetTimeout(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public byte[] GetTransferredData() {
            return adapter.GetReceivedBytes() as byte[];
        }
        
        public long GetMaxSize() {
            return adapter.GetStartOffset();
        }
        
        public void SetMaxSize(long value) {
            try {
                adapter.SetStartOffset(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetTransferredHeaders() {
            return adapter.GetResponseHeaderText() as string;
        }
        
        public void ClearHeadersInternal() {
            try {
                adapter.SetSelectedEntry(new AtomEntry2());
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetUpdateEntry(string first) {
            try {
                adapter.SetSelectedEntry(new AtomEntry2(first));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetUpdateEntry(string first, string second) {
            try {
                adapter.SetSelectedEntry(new AtomEntry2(first, second));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetUpdateEntry(string first, string second, string third) {
            try {
                adapter.SetSelectedEntry(new AtomEntry2(first, second, third));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetRequestBody() {
            return adapter.GetSelectedEntry().GetLookupText() as string;
        }
        
        public void SetUpdateAuthorEmail(String value) {
            try {
                adapter.GetSelectedEntry().SetAuthorEmail(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetUpdateAuthorName() {
            return adapter.GetSelectedEntry().GetAuthorName() as string;
        }
        
        public void SetUpdateAuthorName(String value) {
            try {
                adapter.GetSelectedEntry().SetAuthorName(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetUpdateAuthorUri() {
            return adapter.GetSelectedEntry().GetAuthorUri() as string;
        }
        
        public void SetUpdateAuthorUri(String value) {
            try {
                adapter.GetSelectedEntry().SetAuthorUri(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetUpdateCategoryLabel() {
            return adapter.GetSelectedEntry().GetCategoryLabel() as string;
        }
        
        public void SetUpdateCategoryLabel(String value) {
            try {
                adapter.GetSelectedEntry().SetCategoryLabel(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetUpdateCategoryScheme() {
            return adapter.GetSelectedEntry().GetDotNetLabelText() as string;
        }
        
        public void SetUpdateCategoryScheme(String value) {
            try {
                adapter.GetSelectedEntry().SetCategoryScheme(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetUpdateCategoryTerm() {
            return adapter.GetSelectedEntry().GetOsMajorVersion() as string;
        }
        
        public void SetUpdateCategoryTerm(String value) {
            try {
                adapter.GetSelectedEntry().SetCategoryTerm(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetUpdateContent() {
            return adapter.GetSelectedEntry().GetFrameworkLabel() as string;
        }
        
        public void SetUpdateContent(String value) {
            try {
                adapter.GetSelectedEntry().SetContent(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public int GetUpdateContentType() {
            return adapter.GetSelectedEntry().GetContentType();
        }
        
        public String GetUpdateContentTypeName() {
            try {
                int value = GetUpdateContentType();
                if ((value >= 0) && (value < TextTypeNames.Length)) {
                    return TextTypeNames[value];
                }
                throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value \'", value, "\' is invalid.", 383, 287));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetUpdateContentType(int value) {
            try {
                adapter.GetSelectedEntry().SetContentType(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetUpdateContentTypeName(String value) {
            try {
                if ((value == null)) {
                    throw new ConnectionException("The Enum string value can\'t be null.");
                }
                string name = EnumParser.TrimText<string>(value, 1022, 1015);
                if ((name != null)) {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "TEXT", 'Β', 'ί')) {
                        SetUpdateContentType(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "HTML", 'Ȉ', 'ȵ')) {
                        SetUpdateContentType(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "XHTML", '́', '̼')) {
                        SetUpdateContentType(2);
                        return;
                    }
                }
                throw new ConnectionException(string.Concat("The Enum string value \'", value, "\' is invalid."));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetUpdateContributorEmail() {
            return adapter.GetSelectedEntry().GetContributorEmail() as string;
        }
        
        public void SetUpdateContributorEmail(String value) {
            try {
                adapter.GetSelectedEntry().SetContributorEmail(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetUpdateContributorName() {
            return adapter.GetSelectedEntry().GetContributorName() as string;
        }
        
        public void SetUpdateContributorName(String value) {
            try {
                adapter.GetSelectedEntry().SetContributorName(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetUpdateContributorUri() {
            return adapter.GetSelectedEntry().GetContributorUri() as string;
        }
        
        public void SetUpdateContributorUri(String value) {
            try {
                adapter.GetSelectedEntry().SetContributorUri(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetUpdateCopyright() {
            return adapter.GetSelectedEntry().GetCopyright() as string;
        }
        
        public void SetUpdateCopyright(String value) {
            try {
                adapter.GetSelectedEntry().SetCopyright(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetUpdateCreated() {
            return adapter.GetSelectedEntry().GetCreated() as string;
        }
        
        public void SetUpdateCreated(String value) {
            try {
                adapter.GetSelectedEntry().SetCreated(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetUpdateXml() {
            return adapter.GetSelectedEntry().GetSerializedContent() as string;
        }
        
        public void SetUpdateXml(String value) {
            try {
                adapter.GetSelectedEntry().LoadXml(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetUpdateId() {
            return adapter.GetSelectedEntry().GetId() as string;
        }
        
        public void SetUpdateId(String value) {
            try {
                adapter.GetSelectedEntry().SetId(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetUpdateIssued() {
            return adapter.GetSelectedEntry().GetIssued() as string;
        }
        
        public void SetUpdateIssued(String value) {
            try {
                adapter.GetSelectedEntry().SetIssued(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetUpdateLinkHref() {
            return adapter.GetSelectedEntry().GetLinkHref() as string;
        }
        
        public void SetUpdateLinkHref(String value) {
            try {
                adapter.GetSelectedEntry().SetLinkHref(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetUpdateLinkHreflang() {
            return adapter.GetSelectedEntry().GetLinkHreflang() as string;
        }
        
        public void SetUpdateLinkHreflang(String value) {
            try {
                adapter.GetSelectedEntry().SetLinkHreflang(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetUpdateLinkLength() {
            return adapter.GetSelectedEntry().GetLinkLength() as string;
        }
        
        public void SetUpdateLinkLength(String value) {
            try {
                adapter.GetSelectedEntry().SetLinkLength(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetUpdateLinkRel() {
            return adapter.GetSelectedEntry().GetLinkRel() as string;
        }
        
        public void SetUpdateLinkRel(String value) {
            try {
                adapter.GetSelectedEntry().SetLinkRel(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetUpdateLinkTitle() {
            return adapter.GetSelectedEntry().GetLinkTitle() as string;
        }
        
        public void SetUpdateLinkTitle(String value) {
            try {
                adapter.GetSelectedEntry().SetLinkTitle(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetUpdateLinkType() {
            return adapter.GetSelectedEntry().GetLinkType() as string;
        }
        
        public void SetUpdateLinkType(String value) {
            try {
                adapter.GetSelectedEntry().SetLinkType(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetUpdateModified() {
            return adapter.GetSelectedEntry().GetModified() as string;
        }
        
        public void SetUpdateModified(String value) {
            try {
                adapter.GetSelectedEntry().SetModified(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetUpdatePublished() {
            return adapter.GetSelectedEntry().GetPublished() as string;
        }
        
        public void SetUpdatePublished(String value) {
            try {
                adapter.GetSelectedEntry().SetPublished(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetUpdateRights() {
            return adapter.GetSelectedEntry().GetRights() as string;
        }
        
        public void SetUpdateRights(String value) {
            try {
                adapter.GetSelectedEntry().SetRights(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public int GetUpdateRightsType() {
            return adapter.GetSelectedEntry().GetRightsType();
        }
        
        public String GetUpdateRightsTypeName() {
            try {
                int value = GetUpdateRightsType();
                if ((value >= 0) && (value < TextTypeNames.Length)) {
                    return TextTypeNames[value];
                }
                throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value \'", value, "\' is invalid.", 516, 612));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetUpdateRightsType(int value) {
            try {
                adapter.GetSelectedEntry().SetRightsType(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetUpdateRightsTypeName(String value) {
            try {
                if ((value == null)) {
                    throw new ConnectionException("The Enum string value can\'t be null.");
                }
                string name = EnumParser.TrimText<string>(value, 990, 983);
                if ((name != null)) {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "TEXT", 'ę', 'Ĥ')) {
                        this.SetUpdateRightsType(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "HTML", 'ʉ', 'ʴ')) {
                        this.SetUpdateRightsType(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "XHTML", 'ʠ', 'ʝ')) {
                        this.SetUpdateRightsType(2);
                        return;
                    }
                }
                throw new ConnectionException(string.Concat("The Enum string value \'", value, "\' is invalid."));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetUpdateSource() {
            return adapter.GetSelectedEntry().GetSource() as string;
        }
        
        public void SetUpdateSource(String value) {
            try {
                adapter.GetSelectedEntry().SetSource(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetUpdateSummary() {
            return adapter.GetSelectedEntry().GetSummary() as string;
        }
        
        public void SetUpdateSummary(String value) {
            try {
                adapter.GetSelectedEntry().SetSummary(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public int GetUpdateSummaryType() {
            return adapter.GetSelectedEntry().GetSummaryType();
        }
        
        public String GetUpdateSummaryTypeName() {
            try {
                int value = GetUpdateSummaryType();
                if ((value >= 0) && (value < TextTypeNames.Length)) {
                    return TextTypeNames[value];
                }
                throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value \'", value, "\' is invalid.", 631, 535));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetUpdateSummaryType(int value) {
            try {
                adapter.GetSelectedEntry().SetSummaryType(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetUpdateSummaryTypeName(String value) {
            try {
                if ((value == null)) {
                    throw new ConnectionException("The Enum string value can\'t be null.");
                }
                string name = EnumParser.TrimText<string>(value, 651, 642);
                if ((name != null)) {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "TEXT", 'Ǘ', 'Ǫ')) {
                        this.SetUpdateSummaryType(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "HTML", 'ϓ', 'Ϯ')) {
                        this.SetUpdateSummaryType(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "XHTML", '\u008C', '±')) {
                        this.SetUpdateSummaryType(2);
                        return;
                    }
                }
                throw new ConnectionException(string.Concat("The Enum string value \'", value, "\' is invalid."));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetUpdateTitle() {
            return adapter.GetSelectedEntry().GetTitle() as string;
        }
        
        public void SetUpdateTitle(String value) {
            try {
                adapter.GetSelectedEntry().SetTitle(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public int GetUpdateTitleType() {
            return adapter.GetSelectedEntry().GetTitleType();
        }
        
        public String GetUpdateTitleTypeName() {
            try {
                int value = GetUpdateTitleType();
                if ((value >= 0) && (value < TextTypeNames.Length)) {
                    return TextTypeNames[value];
                }
                throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value \'", value, "\' is invalid.", 684, 716));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetUpdateTitleType(int value) {
            try {
                adapter.GetSelectedEntry().SetTitleType(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetUpdateTitleTypeName(String value) {
            try {
                if ((value == null)) {
                    throw new ConnectionException("The Enum string value can\'t be null.");
                }
                string name = EnumParser.TrimText<string>(value, 437, 444);
                if ((name != null)) {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "TEXT", 'ś', 'Ŧ')) {
                        this.SetUpdateTitleType(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "HTML", 'Ë', 'ö')) {
                        this.SetUpdateTitleType(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "XHTML", 'ɲ', 'ɏ')) {
                        this.SetUpdateTitleType(2);
                        return;
                    }
                }
                throw new ConnectionException(string.Concat("The Enum string value \'", value, "\' is invalid."));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetUpdateUpdated() {
            return adapter.GetSelectedEntry().GetUpdated() as string;
        }
        
        public void SetUpdateUpdated(String value) {
            try {
                adapter.GetSelectedEntry().SetUpdated(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetUpdateFile() {
            return adapter.GetFilePath() as string;
        }
        
        public void SetUpdateFile(String value) {
            try {
                adapter.SetFilePath(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetUser() {
            return adapter.GetRequestUser() as string;
        }
        
        public void SetUser(String value) {
            try {
                adapter.SetRequestUser(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void AddPair(string name, string value) {
            try {
                adapter.h(name, value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void AddAttribute(string name, string value) {
            try {
                adapter.AddAttribute(name, value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String Config(String setting) {
            try {
                return ((SessionBase)adapter).GetConfigValue(setting) as string;
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void Publish(String value) {
            try {
                adapter.Publish(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void DoEvents() {
            try {
                adapter.WaitShort();
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetContentFromText(String value) {
            try {
                adapter.SetContentFromText(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public String GetProperty(String name) {
            try {
                return adapter.ResolveProperty(name) as string;
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void ApplyEntries(String value) {
            try {
                adapter.ApplyEntries(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void Abort() {
            try {
                adapter.Abort();
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SaveToFile(String value) {
            try {
                adapter.SaveToFile(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void LoadFile(String value) {
            try {
                adapter.DoPut(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SaveAsFile(String value) {
            try {
                adapter.SaveAsFile(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void ImportFeed(String value) {
            try {
                adapter.ImportFeed(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void Load() {
            try {
                adapter.Load();
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void SetProperty(string name, string value) {
            try {
                adapter.SetProperty(name, value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public void WriteToFile(String value) {
            try {
                adapter.WriteToFile(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        
        public virtual void di(int code, string text) {
            if ((context.Target != null)) {
                context.Target.OnMessage(code, text);
            }
        }
        
        public virtual void QW(string name, int code, string text) {
            if ((context.Target != null)) {
                context.Target.OnRecord(name, code, text);
            }
        }
        
        public virtual void du(int code, string text) {
            if ((context.Target != null)) {
                context.Target.OnError(code, text);
            }
        }
        
        public virtual void CQ(int count) {
            if ((context.Target != null)) {
                context.Target.OnCount(count);
            }
        }
        
        public virtual void dQ(int code, string text) {
            if ((context.Target != null)) {
                context.Target.OnWarning(code, text);
            }
        }
        
        public virtual void dO(string name, string value) {
            if ((context.Target != null)) {
                context.Target.OnAttribute(name, value);
            }
        }
        
        public virtual void dY(string text, bool[] flags) {
            if ((context.Target != null)) {
                context.Target.OnFlags(text, flags);
            }
        }
        
        public virtual void l(string first, string second, string third, string fourth, string fifth, bool flag) {
            if ((context.Target != null)) {
                context.Target.OnColumnDefinition(first, second, third, fourth, fifth, flag);
            }
        }
        
        public virtual void J(byte[] data, string first, string second, string third, bool[] flags) {
            if ((context.Target != null)) {
                context.Target.OnBlob(data, first, second, third, flags);
            }
        }
        
        public virtual void uN(string name) {
            if ((context.Target != null)) {
                context.Target.OnTableName(name);
            }
        }
        
        public virtual void CO(int count) {
            if ((context.Target != null)) {
                context.Target.OnResultCount(count);
            }
        }
        
        public virtual void Qp(string name, int code, string text) {
            if ((context.Target != null)) {
                context.Target.OnField(name, code, text);
            }
        }
        
        public virtual void ux(int code, long position, int length, byte[] data) {
            if ((context.Target != null)) {
                context.Target.OnChunk(code, position, length, data);
            }
        }
        
        /// <summary>
        /// Sets table[key] to value, replacing an entry of the same key; the last two arguments
        /// are ignored.
        /// </summary>
        internal static void PutEntry<T0, T1, T2>(T0 table, T1 key, T2 value, int seed, int check) where T0 : Hashtable {
            table[key] = value;
        }
        void IColumnWriter.OnColumnStatus(int lConnectionID, string lPropertyName) { di(lConnectionID, lPropertyName); }
        void IColumnWriter.OnLogConfigured(string lDataSource, int intVerbosity, string lLogFile) { QW(lDataSource, intVerbosity, lLogFile); }
        void IColumnWriter.OnColumnValue(int intConnectionId, string strPropertyName) { du(intConnectionId, strPropertyName); }
        void IColumnWriter.OnColumnCount(int intConnectionId) { CQ(intConnectionId); }
        void IColumnWriter.OnColumnQuery(int intConnectionId, string strPropertyName) { dQ(intConnectionId, strPropertyName); }
        void IColumnWriter.OnColumnPair(string strDataSource, string strUri) { dO(strDataSource, strUri); }
        void IColumnWriter.OnColumnFlags(string strDataSource, bool[] blnOutputArray) { dY(strDataSource, blnOutputArray); }
        void IColumnWriter.OnColumnSource(string strDataSource, string strService, string strServiceURL, string strFolder, string strResourceName, bool blnOriginal) { l(strDataSource, strService, strServiceURL, strFolder, strResourceName, blnOriginal); }
        void IColumnWriter.OnColumnClosed(int intConnectionId) { CO(intConnectionId); }
        void IColumnWriter.OnColumnLog(string lDataSource, int lLogLevel, string lLogMessage) { Qp(lDataSource, lLogLevel, lLogMessage); }
        void IColumnWriter.OnColumnData(int intConnectionId, long lngOffset, int intBytesToRead, byte[] bBytes) { ux(intConnectionId, lngOffset, intBytesToRead, bBytes); }
    }
}
