/*
 * Wraps one AtomFeed behind a flat get/set API for feed settings, the channel document, the entry
 * list, the selected update entry, cookies, namespaces, parsed headers, firewall and proxy. Apart
 * from the event plumbing, each member works on state.Feed or on an object it hands out, such as
 * GetDocument, GetSelectedEntry, GetFirewall, GetProxy or one of its lists. Setters and actions
 * catch ConnectionException and rethrow it as ErrorCodeException. Plain getters and the list
 * helpers let exceptions pass unchanged. Integer codes get paired *Name accessors that map them to
 * upper-case names and back. Callbacks arriving through IColumnWriter go to virtual On* methods,
 * which forward them to the optional IErrorSink in the shared state.
 */
namespace QuadeRix
{
using System;
using System.Collections;
using System.Collections.Generic;

    /// <summary>
    /// One instance owns one AtomFeed from construction until Dispose. The IColumnWriter role lets
    /// the instance receive the callbacks it forwards to the event sink.
    /// </summary>
    internal class BusConnection7 : IColumnWriter, IDisposable
    {
        /// <summary>
        /// Codes shared by the feed's and the proxy's authentication scheme. GetAuthSchemeName and
        /// SetAuthSchemeName map all seven to names. The proxy name accessors list only codes 0
        /// through 5, so AuthOAuth (6) has no proxy name.
        /// </summary>
        public const int AuthBasic = 0;
        public const int AuthDigest = 1;
        public const int AuthProprietary = 2;
        public const int AuthNone = 3;
        public const int AuthNtlm = 4;
        public const int AuthNegotiate = 5;
        public const int AuthOAuth = 6;

        /// <summary>
        /// Format codes used by the rights, subtitle, title, content and summary type properties of
        /// the channel and of the update entry. The *TypeName accessors turn 0, 1 and 2 into TEXT,
        /// HTML and XHTML.
        /// </summary>
        public const int FormatText = 0;
        public const int FormatHtml = 1;
        public const int FormatXhtml = 2;

    /// <summary>
    /// Shared state that holds the feed and the event sink. Feed is null only while the constructor
    /// is building it, if AtomFeed's construction fails, or after Dispose.
    /// </summary>
    private NHA.ConnectionState2 state;

    /// <summary>
    /// Chains with a null sink, so On* callbacks are dropped until SetEventSink supplies one.
    /// </summary>
    public BusConnection7() : this((IErrorSink)null) {
    }

    /// <summary>
    /// Builds the feed, then writes a fixed set of defaults through its setters so every instance
    /// starts from the same values.
    /// </summary>
    public BusConnection7(IErrorSink eventSink) {
        state = new NHA.ConnectionState2();
        // Feed is cleared before the try so that, if new AtomFeed throws a ConnectionException,
        // the field stays null rather than holding a half-built value.
        state.Feed = null;
        state.EventSink = eventSink;
        // A ConnectionException from any call below is swallowed. The calls after the failing one
        // are skipped and the object is still returned with whatever defaults were applied so far.
        try {
            // The feed receives this instance in both argument positions. The instance is also the
            // IColumnWriter whose explicit members route into the On* methods at the end of the
            // class.
            state.Feed = new AtomFeed(this, this);
            // Accept, authorization, password, slug, file paths and user all start as empty
            // strings, not null, so the getters below return "" on a fresh instance.
            state.Feed.SetAccept("");
            state.Feed.SetAuthorization("");
            // Default scheme is AuthBasic (0), which GetAuthSchemeName reports as BASIC.
            state.Feed.SetAuthScheme(AuthBasic);
            // 0 is the code that GetFollowRedirectsName reports as NEVER.
            state.Feed.SetFollowRedirects(0);
            ((TransferConnection)state.Feed).SetTargetFilePath("");
            state.Feed.SetPassword("");
            state.Feed.SetSlug("");
            // 60 is the value GetTimeout later reads back through GetTimeoutSeconds.
            state.Feed.SetTimeout(60);
            // The limit starts at 0L. GetTransferredDataLimit returns it unchanged until
            // SetTransferredDataLimit is called.
            state.Feed.SetTransferredDataLimit(0L);
            state.Feed.SetFilePath("");
            state.Feed.SetUser("");
        }
        catch (ConnectionException) {
        }
    }

    /// <summary>
    /// Disposes the feed and clears the field, so a second call finds null and does nothing. After
    /// this, any member that reaches state.Feed dereferences null and throws
    /// NullReferenceException, so nothing but the On* callbacks and SetEventSink is usable.
    /// </summary>
    public void Dispose() {
        if (state.Feed != null) {
            state.Feed.Dispose();
            state.Feed = null;
        }
    }

    /// <summary>
    /// Can be called at any time, including with null. Each On* method checks the sink at the
    /// moment of the callback, so a replaced sink takes effect on the next event.
    /// </summary>
    public void SetEventSink(IErrorSink eventSink) {
        state.EventSink = eventSink;
    }

    /// <summary>
    /// Getters like this one have no try/catch, so any exception from the feed reaches the caller
    /// in its original type.
    /// </summary>
    public string GetAccept() {
        return state.Feed.GetAccept();
    }

    /// <summary>
    /// The pattern used by the setters and actions: the feed call goes inside try, and a
    /// ConnectionException is wrapped in ErrorCodeException with the original as its argument.
    /// Callers therefore catch ErrorCodeException for failures that come from the feed.
    /// </summary>
    public void SetAccept(string value) {
        try {
            state.Feed.SetAccept(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Returns whatever the feed's GetBytes returns; no encoding or copying happens here.
    /// </summary>
    public byte[] GetAtomData() {
        return state.Feed.GetBytes();
    }

    /// <summary>
    /// Stores the array through the feed's SetBytes as given.
    /// </summary>
    public void SetAtomData(byte[] value) {
        try {
            state.Feed.SetBytes(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Stores only the part of value that EncodingHelper.SliceBytes builds from offset and length.
    /// Any ConnectionException from the slice or the store surfaces as ErrorCodeException.
    /// </summary>
    public void SetAtomData(byte[] value, int offset, int length) {
        try {
            state.Feed.SetBytes(EncodingHelper.SliceBytes(value, offset, length));
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// The string is turned into bytes by EncodingHelper.EncodeDefault before storing, so
    /// GetAtomData returns those bytes rather than the text.
    /// </summary>
    public void SetAtomDataString(string value) {
        try {
            state.Feed.SetBytes(EncodingHelper.EncodeDefault(value));
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Reads the feed's authorization value, which the constructor set to "".
    /// </summary>
    public string GetAuthorization() {
        return state.Feed.GetAuthorization();
    }

    public void SetAuthorization(string value) {
        try {
            state.Feed.SetAuthorization(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Returns the raw integer code. GetAuthSchemeName gives the matching name.
    /// </summary>
    public int GetAuthScheme() {
        return state.Feed.GetAuthScheme();
    }

    /// <summary>
    /// Maps the feed's scheme code to a name. For example, code 4 matches AuthNtlm and returns
    /// "NTLM", while code 7 matches no case and falls to default.
    /// </summary>
    public string GetAuthSchemeName() {
        try {
            int val = GetAuthScheme();
            switch (val) {
                case AuthBasic: return "BASIC";
                case AuthDigest: return "DIGEST";
                case AuthProprietary: return "PROPRIETARY";
                case AuthNone: return "NONE";
                case AuthNtlm: return "NTLM";
                case AuthNegotiate: return "NEGOTIATE";
                case AuthOAuth: return "OAUTH";
                // The ConnectionException thrown here is caught by this method's own catch and
                // rethrown as ErrorCodeException. Callers see one exception type for unknown codes
                // and for feed errors.
                default: throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", val, "' is invalid.", 898, 994));
            }
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Passes the integer straight to the feed. Any range check lives there, not here.
    /// </summary>
    public void SetAuthScheme(int value) {
        try {
            state.Feed.SetAuthScheme(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Reverse of GetAuthSchemeName. Null is rejected first, and the ConnectionException raised for
    /// it is wrapped like every other failure in this method.
    /// </summary>
    public void SetAuthSchemeName(string value) {
        try {
            if (value == null) {
                throw new ConnectionException("The Enum string value can't be null.");
            }
            // Lookup uses the string returned by EnumParser.TrimText, not the raw argument. A null
            // result skips the lookup and ends at the invalid-value exception below.
            string enumValue = EnumParser.TrimText<string>(value, 239, 230);
            if (enumValue != null) {
                // The name table is stored in the static LookupTables.LookupTable324. It is built
                // on the first call that reaches this point and then reused by all instances. The
                // capacity of 7 matches its seven entries.
                if (LookupTables.LookupTable324 == null) {
                    var authSchemeHash = new Dictionary<string, int>(7);
                    authSchemeHash.Add("BASIC", AuthBasic);
                    authSchemeHash.Add("DIGEST", AuthDigest);
                    authSchemeHash.Add("PROPRIETARY", AuthProprietary);
                    authSchemeHash.Add("NONE", AuthNone);
                    authSchemeHash.Add("NTLM", AuthNtlm);
                    authSchemeHash.Add("NEGOTIATE", AuthNegotiate);
                    authSchemeHash.Add("OAUTH", AuthOAuth);
                    LookupTables.LookupTable324 = authSchemeHash;
                }
                int authScheme;
                // Dictionary<string, int> created without a comparer matches keys ordinally and
                // case-sensitively. For example, "NTLM" yields 4, and a string that matches no key
                // exactly is rejected unless TrimText changed it.
                if (LookupTables.LookupTable324.TryGetValue(enumValue, out authScheme)) {
                    // Goes through SetAuthScheme, so a feed failure is wrapped there first. The
                    // return skips the invalid-value throw.
                    SetAuthScheme(authScheme);
                    return;
                }
            }
            // The message quotes the original argument rather than the trimmed one, so the caller
            // sees exactly what they passed.
            throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", 'ͭ', 'ͦ'));
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Swaps in a fresh AtomFeed2 as the channel document. Channel getters below then read that new
    /// object, so every channel field returns to the values a new AtomFeed2 holds.
    /// </summary>
    public void ResetChannel() {
        try {
            state.Feed.SetDocument(new AtomFeed2());
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Each channel accessor calls GetDocument anew, so it always works on the document currently
    /// installed, including one put in by ResetChannel.
    /// </summary>
    public string GetChannelAuthorEmail() {
        return state.Feed.GetDocument().GetAuthorEmail();
    }

    /// <summary>
    /// Writes into the current document in place. The value is lost when ResetChannel installs a
    /// new document.
    /// </summary>
    public void SetChannelAuthorEmail(string value) {
        try {
            state.Feed.GetDocument().SetAuthorEmail(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetChannelAuthorName() {
        return state.Feed.GetDocument().GetAuthorName();
    }

    public void SetChannelAuthorName(string value) {
        try {
            state.Feed.GetDocument().SetAuthorName(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetChannelAuthorUri() {
        return state.Feed.GetDocument().GetAuthorUri();
    }

    public void SetChannelAuthorUri(string value) {
        try {
            state.Feed.GetDocument().SetAuthorUri(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetChannelCategoryLabel() {
        return state.Feed.GetDocument().GetCategoryLabel();
    }

    public void SetChannelCategoryLabel(string value) {
        try {
            state.Feed.GetDocument().SetCategoryLabel(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetChannelCategoryScheme() {
        return state.Feed.GetDocument().GetCategoryScheme();
    }

    public void SetChannelCategoryScheme(string value) {
        try {
            state.Feed.GetDocument().SetCategoryScheme(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// The term is read through the document's GetOsMajorVersion, while the setter below writes
    /// through SetCategoryTerm.
    /// </summary>
    public string GetChannelCategoryTerm() {
        return state.Feed.GetDocument().GetOsMajorVersion();
    }

    /// <summary>
    /// Category term, label and scheme are three separate values on the document, each with its own
    /// setter.
    /// </summary>
    public void SetChannelCategoryTerm(string value) {
        try {
            state.Feed.GetDocument().SetCategoryTerm(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// The contributor e-mail is read through the document's GetLookupText and written through
    /// SetContributorEmail.
    /// </summary>
    public string GetChannelContributorEmail() {
        return state.Feed.GetDocument().GetLookupText();
    }

    public void SetChannelContributorEmail(string value) {
        try {
            state.Feed.GetDocument().SetContributorEmail(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetChannelContributorName() {
        return state.Feed.GetDocument().GetContributorName();
    }

    public void SetChannelContributorName(string value) {
        try {
            state.Feed.GetDocument().SetContributorName(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetChannelContributorUri() {
        return state.Feed.GetDocument().GetContributorUri();
    }

    public void SetChannelContributorUri(string value) {
        try {
            state.Feed.GetDocument().SetContributorUri(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Generator, icon, id and logo below follow the same get-through-GetDocument, wrap-on-set
    /// pattern.
    /// </summary>
    public string GetChannelGenerator() {
        return state.Feed.GetDocument().GetGenerator();
    }

    public void SetChannelGenerator(string value) {
        try {
            state.Feed.GetDocument().SetGenerator(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetChannelIcon() {
        return state.Feed.GetDocument().GetIcon();
    }

    public void SetChannelIcon(string value) {
        try {
            state.Feed.GetDocument().SetIcon(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetChannelId() {
        return state.Feed.GetDocument().GetId();
    }

    public void SetChannelId(string value) {
        try {
            state.Feed.GetDocument().SetId(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// The five link fields (href, hreflang, length, rel, title) plus type are separate strings on
    /// the document. Length is kept as text, not as a number.
    /// </summary>
    public string GetChannelLinkHref() {
        return state.Feed.GetDocument().GetLinkHref();
    }

    public void SetChannelLinkHref(string value) {
        try {
            state.Feed.GetDocument().SetLinkHref(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetChannelLinkHreflang() {
        return state.Feed.GetDocument().GetLinkHreflang();
    }

    public void SetChannelLinkHreflang(string value) {
        try {
            state.Feed.GetDocument().SetLinkHreflang(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetChannelLinkLength() {
        return state.Feed.GetDocument().GetLinkLength();
    }

    public void SetChannelLinkLength(string value) {
        try {
            state.Feed.GetDocument().SetLinkLength(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetChannelLinkRel() {
        return state.Feed.GetDocument().GetLinkRel();
    }

    public void SetChannelLinkRel(string value) {
        try {
            state.Feed.GetDocument().SetLinkRel(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetChannelLinkTitle() {
        return state.Feed.GetDocument().GetLinkTitle();
    }

    public void SetChannelLinkTitle(string value) {
        try {
            state.Feed.GetDocument().SetLinkTitle(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetChannelLinkType() {
        return state.Feed.GetDocument().GetLinkType();
    }

    public void SetChannelLinkType(string value) {
        try {
            state.Feed.GetDocument().SetLinkType(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetChannelLogo() {
        return state.Feed.GetDocument().GetLogo();
    }

    public void SetChannelLogo(string value) {
        try {
            state.Feed.GetDocument().SetLogo(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Rights text and its format code are stored apart. Changing one does not touch the other.
    /// </summary>
    public string GetChannelRights() {
        return state.Feed.GetDocument().GetRights();
    }

    public void SetChannelRights(string value) {
        try {
            state.Feed.GetDocument().SetRights(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Returns the format code. The matching name comes from GetChannelRightsTypeName.
    /// </summary>
    public int GetChannelRightsType() {
        return state.Feed.GetDocument().GetRightsType();
    }

    /// <summary>
    /// For example, a stored code of 1 returns "HTML". Codes other than 0, 1 or 2 raise
    /// ConnectionException, which is rewrapped as ErrorCodeException.
    /// </summary>
    public string GetChannelRightsTypeName() {
        try {
            int val = GetChannelRightsType();
            switch (val) {
                case FormatText: return "TEXT";
                case FormatHtml: return "HTML";
                case FormatXhtml: return "XHTML";
                default: throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", val, "' is invalid.", 553, 585));
            }
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// No range check here. Any int reaches the document, and an out-of-range code shows up later
    /// as the exception in GetChannelRightsTypeName.
    /// </summary>
    public void SetChannelRightsType(int value) {
        try {
            state.Feed.GetDocument().SetRightsType(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Reverse of GetChannelRightsTypeName. Names are tested in order TEXT, HTML, XHTML through
    /// SendFileOpBase.AreEqual, and the first match sets its code and returns.
    /// </summary>
    public void SetChannelRightsTypeName(string value) {
        try {
            if (value == null) {
                throw new ConnectionException("The Enum string value can't be null.");
            }
            // Only the string from EnumParser.TrimText is compared. If it is null, the checks are
            // skipped and the invalid-value exception is raised.
            string enumValue = EnumParser.TrimText<string>(value, 577, 584);
            if (enumValue != null) {
                if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(enumValue, "TEXT", '̵', '̈')) {
                    SetChannelRightsType(FormatText);
                    return;
                }
                if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(enumValue, "HTML", 'Ĭ', 'đ')) {
                    SetChannelRightsType(FormatHtml);
                    return;
                }
                if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(enumValue, "XHTML", 'ǃ', 'Ǿ')) {
                    SetChannelRightsType(FormatXhtml);
                    return;
                }
            }
            // Reached when no name matched. Unlike the auth-scheme setter, the message is built
            // with plain string.Concat.
            throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Subtitle text. Its format is kept separately by the SubtitleType accessors.
    /// </summary>
    public string GetChannelSubtitle() {
        return state.Feed.GetDocument().GetSubtitle();
    }

    public void SetChannelSubtitle(string value) {
        try {
            state.Feed.GetDocument().SetSubtitle(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public int GetChannelSubtitleType() {
        return state.Feed.GetDocument().GetSubtitleType();
    }

    /// <summary>
    /// Same mapping as the rights name: 0, 1 and 2 give TEXT, HTML and XHTML, and anything else
    /// ends as ErrorCodeException.
    /// </summary>
    public string GetChannelSubtitleTypeName() {
        try {
            int val = GetChannelSubtitleType();
            switch (val) {
                case FormatText: return "TEXT";
                case FormatHtml: return "HTML";
                case FormatXhtml: return "XHTML";
                default: throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", val, "' is invalid.", 238, 142));
            }
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public void SetChannelSubtitleType(int value) {
        try {
            state.Feed.GetDocument().SetSubtitleType(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Accepts TEXT, HTML or XHTML as judged by AreEqual on the trimmed value. For example, "XHTML"
    /// leads to SetChannelSubtitleType(2).
    /// </summary>
    public void SetChannelSubtitleTypeName(string value) {
        try {
            if (value == null) {
                throw new ConnectionException("The Enum string value can't be null.");
            }
            string enumValue = EnumParser.TrimText<string>(value, 122, 115);
            if (enumValue != null) {
                if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(enumValue, "TEXT", 'ƽ', 'ƀ')) {
                    SetChannelSubtitleType(FormatText);
                    return;
                }
                if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(enumValue, "HTML", '\u000E', '3')) {
                    SetChannelSubtitleType(FormatHtml);
                    return;
                }
                if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(enumValue, "XHTML", 'ʵ', 'ʈ')) {
                    SetChannelSubtitleType(FormatXhtml);
                    return;
                }
            }
            throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Title text of the current channel document.
    /// </summary>
    public string GetChannelTitle() {
        return state.Feed.GetDocument().GetTitle();
    }

    public void SetChannelTitle(string value) {
        try {
            state.Feed.GetDocument().SetTitle(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public int GetChannelTitleType() {
        return state.Feed.GetDocument().GetTitleType();
    }

    /// <summary>
    /// Title format code to name. For example, 0 returns "TEXT".
    /// </summary>
    public string GetChannelTitleTypeName() {
        try {
            int val = GetChannelTitleType();
            switch (val) {
                case FormatText: return "TEXT";
                case FormatHtml: return "HTML";
                case FormatXhtml: return "XHTML";
                default: throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", val, "' is invalid.", 205, 173));
            }
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public void SetChannelTitleType(int value) {
        try {
            state.Feed.GetDocument().SetTitleType(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Same three-way name match as the other format setters, writing through SetChannelTitleType
    /// so feed errors are wrapped once there.
    /// </summary>
    public void SetChannelTitleTypeName(string value) {
        try {
            if (value == null) {
                throw new ConnectionException("The Enum string value can't be null.");
            }
            string enumValue = EnumParser.TrimText<string>(value, 905, 896);
            if (enumValue != null) {
                if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(enumValue, "TEXT", 'Ȣ', 'ȟ')) {
                    SetChannelTitleType(FormatText);
                    return;
                }
                if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(enumValue, "HTML", 'I', 't')) {
                    SetChannelTitleType(FormatHtml);
                    return;
                }
                if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(enumValue, "XHTML", 'Ϯ', 'ϓ')) {
                    SetChannelTitleType(FormatXhtml);
                    return;
                }
            }
            throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// The updated stamp is held as a string. No date parsing happens here.
    /// </summary>
    public string GetChannelUpdated() {
        return state.Feed.GetDocument().GetUpdated();
    }

    public void SetChannelUpdated(string value) {
        try {
            state.Feed.GetDocument().SetUpdated(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Reports the feed's own connection flag.
    /// </summary>
    public bool IsConnected() {
        return state.Feed.IsConnected();
    }

    /// <summary>
    /// Passes the flag to the feed. Whatever connecting or disconnecting it triggers happens inside
    /// the feed, and its ConnectionException becomes ErrorCodeException.
    /// </summary>
    public void SetConnected(bool value) {
        try {
            state.Feed.SetConnected(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Content type of the request, separate from the entry content type codes.
    /// </summary>
    public string GetContentType() {
        return state.Feed.GetContentType();
    }

    public void SetContentType(string value) {
        try {
            state.Feed.SetContentType(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Cookie list operations work on the ArrayList returned by GetCookies through shared helpers
    /// and have no try/catch. Their exceptions keep their original type.
    /// </summary>
    public void RemoveCookieAt(int index) {
        BusException.RemoveItemAt<ArrayList>(state.Feed.GetCookies(), index, '\u0008', 'N');
    }

    /// <summary>
    /// Empties the same list that AddCookieItem and the index-based cookie accessors use.
    /// </summary>
    public void ClearCookies() {
        ListClearer.ClearList<ArrayList>(state.Feed.GetCookies(), 'P', '\u0003');
    }

    /// <summary>
    /// Appends a Cookie built with no arguments. Its fields can then be filled through
    /// SetCookieName and SetCookieValue using index GetCookieCount() - 1.
    /// </summary>
    public void AddCookieItem() {
        SessionHandler.AddToList<ArrayList, object>(state.Feed.GetCookies(), new Cookie(), 220, 185);
    }

    /// <summary>
    /// Appends a Cookie built from name and value directly to the list, without going through the
    /// feed's AddCookie.
    /// </summary>
    public void AddCookieItem(string name, string value) {
        SessionHandler.AddToList<ArrayList, object>(state.Feed.GetCookies(), new Cookie(name, value), 720, 693);
    }

    /// <summary>
    /// Counts the items in the cookie list. Valid indices for the accessors below run from 0 to
    /// this count minus one.
    /// </summary>
    public int GetCookieCount() {
        return Pop3Connection.CountItems<ArrayList>(state.Feed.GetCookies(), 322, 'Ď');
    }

    /// <summary>
    /// Each cookie accessor fetches the item at index and casts it to Cookie. An item of another
    /// type raises InvalidCastException.
    /// </summary>
    public string GetCookieDomain(int index) {
        return ((Cookie)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetCookies(), index, 'ĕ', 292)).GetDomain();
    }

    /// <summary>
    /// The expiration is returned as the cookie's GetExpires string.
    /// </summary>
    public string GetCookieExpiration(int index) {
        return ((Cookie)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetCookies(), index, 'ň', 377)).GetExpires();
    }

    public string GetCookieName(int index) {
        return ((Cookie)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetCookies(), index, '˃', 754)).GetName();
    }

    /// <summary>
    /// Only the name and value have setters. Domain, expiration, path and secure are read-only
    /// through this class.
    /// </summary>
    public void SetCookieName(int index, string value) {
        try {
            ((Cookie)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetCookies(), index, 'Ě', 299)).SetName(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// The path is read through the cookie's GetFrameworkLabel.
    /// </summary>
    public string GetCookiePath(int index) {
        return ((Cookie)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetCookies(), index, 'ȑ', 544)).GetFrameworkLabel();
    }

    /// <summary>
    /// The secure flag comes from the cookie's GetSecure.
    /// </summary>
    public bool GetCookieSecure(int index) {
        return ((Cookie)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetCookies(), index, 'ʟ', 686)).GetSecure();
    }

    public string GetCookieValue(int index) {
        return ((Cookie)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetCookies(), index, 'ɲ', 579)).GetValue();
    }

    public void SetCookieValue(int index, string value) {
        try {
            ((Cookie)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetCookies(), index, '\u0011', 32)).SetValue(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Entry list operations work on the ArrayList from GetEntryList. Like the cookie helpers, they
    /// are not wrapped.
    /// </summary>
    public void RemoveEntryAt(int index) {
        BusException.RemoveItemAt<ArrayList>(state.Feed.GetEntryList(), index, '{', '=');
    }

    /// <summary>
    /// Clears every entry. Indices held by callers are invalid afterwards.
    /// </summary>
    public void ClearEntries() {
        ListClearer.ClearList<ArrayList>(state.Feed.GetEntryList(), 'ʹ', '̧');
    }

    /// <summary>
    /// The AddEntry overloads differ only in how many strings they pass to the AtomEntry2
    /// constructor, from none to three.
    /// </summary>
    public void AddEntry() {
        SessionHandler.AddToList<ArrayList, object>(state.Feed.GetEntryList(), new AtomEntry2(), 895, 794);
    }

    public void AddEntry(string first) {
        SessionHandler.AddToList<ArrayList, object>(state.Feed.GetEntryList(), new AtomEntry2(first), 212, 177);
    }

    public void AddEntry(string first, string second) {
        SessionHandler.AddToList<ArrayList, object>(state.Feed.GetEntryList(), new AtomEntry2(first, second), 821, 848);
    }

    public void AddEntry(string first, string second, string third) {
        SessionHandler.AddToList<ArrayList, object>(state.Feed.GetEntryList(), new AtomEntry2(first, second, third), 231, 130);
    }

    /// <summary>
    /// Count for the index-based entry accessors, whose valid range is 0 to this count minus one.
    /// </summary>
    public int GetEntryCount() {
        return Pop3Connection.CountItems<ArrayList>(state.Feed.GetEntryList(), 465, 'Ɲ');
    }

    /// <summary>
    /// Entry items are cast to AtomEntry2. The author e-mail is read through GetLookupText and
    /// written through SetAuthorEmail.
    /// </summary>
    public string GetEntryAuthorEmail(int index) {
        return ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'ϱ', 960)).GetLookupText();
    }

    /// <summary>
    /// Setting a field on an entry mutates the object in the list in place, so a later GetEntry*
    /// with the same index sees the change.
    /// </summary>
    public void SetEntryAuthorEmail(int index, string value) {
        try {
            ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, '6', 7)).SetAuthorEmail(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetEntryAuthorName(int index) {
        return ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'Ϸ', 966)).GetAuthorName();
    }

    public void SetEntryAuthorName(int index, string value) {
        try {
            ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'Ÿ', 329)).SetAuthorName(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetEntryAuthorUri(int index) {
        return ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, '̴', 773)).GetAuthorUri();
    }

    public void SetEntryAuthorUri(int index, string value) {
        try {
            ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'Ϧ', 983)).SetAuthorUri(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetEntryCategoryLabel(int index) {
        return ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'ϧ', 982)).GetCategoryLabel();
    }

    public void SetEntryCategoryLabel(int index, string value) {
        try {
            ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'H', 121)).SetCategoryLabel(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetEntryCategoryScheme(int index) {
        // The category scheme is read through the entry's GetDotNetLabelText and written through
        // SetCategoryScheme.
        return ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'Ĝ', 301)).GetDotNetLabelText();
    }

    public void SetEntryCategoryScheme(int index, string value) {
        try {
            ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'ƻ', 394)).SetCategoryScheme(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetEntryCategoryTerm(int index) {
        // The category term is read through GetOsMajorVersion, mirroring the channel term getter.
        return ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, '̙', 808)).GetOsMajorVersion();
    }

    public void SetEntryCategoryTerm(int index, string value) {
        try {
            ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'ʨ', 665)).SetCategoryTerm(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetEntryContent(int index) {
        // Entry content is read through GetFrameworkLabel and written through SetContent.
        return ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'ġ', 272)).GetFrameworkLabel();
    }

    public void SetEntryContent(int index, string value) {
        try {
            ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'Ƿ', 454)).SetContent(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Indexed entries expose only the raw integer format code. Unlike the channel and update
    /// entry, there is no *Name helper, so callers use FormatText, FormatHtml or FormatXhtml.
    /// </summary>
    public int GetEntryContentType(int index) {
        return ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'ň', 377)).GetContentType();
    }

    public void SetEntryContentType(int index, int value) {
        try {
            ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'Ƥ', 405)).SetContentType(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetEntryContributorEmail(int index) {
        return ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'ŭ', 348)).GetContributorEmail();
    }

    public void SetEntryContributorEmail(int index, string value) {
        try {
            ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, '²', 131)).SetContributorEmail(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetEntryContributorName(int index) {
        return ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'Σ', 914)).GetContributorName();
    }

    public void SetEntryContributorName(int index, string value) {
        try {
            ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'ɗ', 614)).SetContributorName(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetEntryContributorUri(int index) {
        return ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'à', 209)).GetContributorUri();
    }

    public void SetEntryContributorUri(int index, string value) {
        try {
            ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, '΄', 949)).SetContributorUri(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetEntryCopyright(int index) {
        return ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'ǭ', 476)).GetCopyright();
    }

    public void SetEntryCopyright(int index, string value) {
        try {
            ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, '˿', 718)).SetCopyright(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetEntryCreated(int index) {
        return ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, '͟', 878)).GetCreated();
    }

    public void SetEntryCreated(int index, string value) {
        try {
            ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'ɻ', 586)).SetCreated(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Returns the entry as produced by its GetSerializedContent.
    /// </summary>
    public string GetEntryXml(int index) {
        return ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'b', 83)).GetSerializedContent();
    }

    /// <summary>
    /// Hands the whole string to the entry's LoadXml. A ConnectionException from it becomes
    /// ErrorCodeException.
    /// </summary>
    public void SetEntryXml(int index, string value) {
        try {
            ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'ł', 371)).LoadXml(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetEntryId(int index) {
        return ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'Č', 317)).GetId();
    }

    public void SetEntryId(int index, string value) {
        try {
            ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, '̉', 824)).SetId(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetEntryIssued(int index) {
        return ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'ϸ', 969)).GetIssued();
    }

    public void SetEntryIssued(int index, string value) {
        try {
            ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'K', 122)).SetIssued(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetEntryLinkHref(int index) {
        return ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'ĸ', 265)).GetLinkHref();
    }

    public void SetEntryLinkHref(int index, string value) {
        try {
            ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'ʢ', 659)).SetLinkHref(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetEntryLinkHreflang(int index) {
        return ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'ϡ', 976)).GetLinkHreflang();
    }

    public void SetEntryLinkHreflang(int index, string value) {
        try {
            ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, '\u0018', 41)).SetLinkHreflang(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetEntryLinkLength(int index) {
        return ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, '\u000B', 58)).GetLinkLength();
    }

    public void SetEntryLinkLength(int index, string value) {
        try {
            ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'ͤ', 853)).SetLinkLength(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetEntryLinkRel(int index) {
        return ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'Λ', 938)).GetLinkRel();
    }

    public void SetEntryLinkRel(int index, string value) {
        try {
            ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'Ŝ', 365)).SetLinkRel(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetEntryLinkTitle(int index) {
        return ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'Į', 287)).GetLinkTitle();
    }

    public void SetEntryLinkTitle(int index, string value) {
        try {
            ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'ÿ', 206)).SetLinkTitle(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetEntryLinkType(int index) {
        return ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'Ƨ', 406)).GetLinkType();
    }

    public void SetEntryLinkType(int index, string value) {
        try {
            ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, '͟', 878)).SetLinkType(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetEntryModified(int index) {
        return ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, '˸', 713)).GetModified();
    }

    public void SetEntryModified(int index, string value) {
        try {
            ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'Ϸ', 966)).SetModified(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetEntryPublished(int index) {
        return ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'ő', 352)).GetPublished();
    }

    public void SetEntryPublished(int index, string value) {
        try {
            ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'ș', 552)).SetPublished(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetEntryRights(int index) {
        return ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, '˵', 708)).GetRights();
    }

    public void SetEntryRights(int index, string value) {
        try {
            ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'ƃ', 434)).SetRights(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Rights, summary and title type codes for indexed entries are read and written as raw
    /// integers only.
    /// </summary>
    public int GetEntryRightsType(int index) {
        return ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'ȑ', 544)).GetRightsType();
    }

    public void SetEntryRightsType(int index, int value) {
        try {
            ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, '"', 19)).SetRightsType(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetEntrySource(int index) {
        return ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'Α', 928)).GetSource();
    }

    public void SetEntrySource(int index, string value) {
        try {
            ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'ʏ', 702)).SetSource(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetEntrySummary(int index) {
        return ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'ñ', 192)).GetSummary();
    }

    public void SetEntrySummary(int index, string value) {
        try {
            ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'l', 93)).SetSummary(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public int GetEntrySummaryType(int index) {
        return ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'ɉ', 632)).GetSummaryType();
    }

    public void SetEntrySummaryType(int index, int value) {
        try {
            ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, '÷', 198)).SetSummaryType(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetEntryTitle(int index) {
        return ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'Ș', 553)).GetTitle();
    }

    public void SetEntryTitle(int index, string value) {
        try {
            ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, '¹', 136)).SetTitle(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public int GetEntryTitleType(int index) {
        return ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, '\u0383', 946)).GetTitleType();
    }

    public void SetEntryTitleType(int index, int value) {
        try {
            ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'ʤ', 661)).SetTitleType(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetEntryUpdated(int index) {
        return ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, '̼', 781)).GetUpdated();
    }

    public void SetEntryUpdated(int index, string value) {
        try {
            ((AtomEntry2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetEntryList(), index, 'ȓ', 546)).SetUpdated(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Installs a fresh FirewallSettings, so host, port, user, password, type and auto-detect all
    /// return to that object's initial values.
    /// </summary>
    public void ResetFirewall() {
        try {
            state.Feed.SetFirewall(new FirewallSettings());
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// The auto-detect flag is read through GetFrameworkLabel on the firewall object and written
    /// through SetAutoDetect.
    /// </summary>
    public bool GetFirewallAutoDetect() {
        return state.Feed.GetFirewall().GetFrameworkLabel();
    }

    public void SetFirewallAutoDetect(bool value) {
        try {
            state.Feed.GetFirewall().SetAutoDetect(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public int GetFirewallType() {
        return state.Feed.GetFirewall().GetFirewallType();
    }

    /// <summary>
    /// Firewall codes are plain literals. For example, 2 returns "SOCKS4", and anything above 3 or
    /// below 0 ends as ErrorCodeException.
    /// </summary>
    public string GetFirewallTypeName() {
        try {
            int val = GetFirewallType();
            switch (val) {
                case 0: return "NONE";
                case 1: return "TUNNEL";
                case 2: return "SOCKS4";
                case 3: return "SOCKS5";
                default: throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", val, "' is invalid.", 451, 419));
            }
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public void SetFirewallType(int value) {
        try {
            state.Feed.GetFirewall().SetFirewallType(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Matches the trimmed value against NONE, TUNNEL, SOCKS4 and SOCKS5 in that order. For
    /// example, "SOCKS5" calls SetFirewallType(3).
    /// </summary>
    public void SetFirewallTypeName(string value) {
        try {
            if (value == null) {
                throw new ConnectionException("The Enum string value can't be null.");
            }
            string enumValue = EnumParser.TrimText<string>(value, 708, 717);
            if (enumValue != null) {
                if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(enumValue, "NONE", 'ō', 'Ű')) {
                    SetFirewallType(0);
                    return;
                }
                if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(enumValue, "TUNNEL", 'Ƀ', 'ɾ')) {
                    SetFirewallType(1);
                    return;
                }
                if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(enumValue, "SOCKS4", 'Ȩ', 'ȕ')) {
                    SetFirewallType(2);
                    return;
                }
                if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(enumValue, "SOCKS5", 'č', 'İ')) {
                    SetFirewallType(3);
                    return;
                }
            }
            throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Host, password, port and user are stored on the firewall object returned by GetFirewall at
    /// call time, so they are lost after ResetFirewall.
    /// </summary>
    public string GetFirewallHost() {
        return state.Feed.GetFirewall().GetHost();
    }

    public void SetFirewallHost(string value) {
        try {
            state.Feed.GetFirewall().SetHost(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetFirewallPassword() {
        return state.Feed.GetFirewall().GetPassword();
    }

    public void SetFirewallPassword(string value) {
        try {
            state.Feed.GetFirewall().SetPassword(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public int GetFirewallPort() {
        return state.Feed.GetFirewall().GetPort();
    }

    public void SetFirewallPort(int value) {
        try {
            state.Feed.GetFirewall().SetPort(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetFirewallUser() {
        return state.Feed.GetFirewall().GetUser();
    }

    public void SetFirewallUser(string value) {
        try {
            state.Feed.GetFirewall().SetUser(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Raw redirect code. The constructor sets 0.
    /// </summary>
    public int GetFollowRedirects() {
        return state.Feed.GetFollowRedirects();
    }

    /// <summary>
    /// For example, 2 gives "SAME_SCHEME". Other values raise the invalid-value error.
    /// </summary>
    public string GetFollowRedirectsName() {
        try {
            int val = GetFollowRedirects();
            switch (val) {
                case 0: return "NEVER";
                case 1: return "ALWAYS";
                case 2: return "SAME_SCHEME";
                default: throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", val, "' is invalid.", 408, 504));
            }
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public void SetFollowRedirects(int value) {
        try {
            state.Feed.SetFollowRedirects(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// NEVER, ALWAYS and SAME_SCHEME map to 0, 1 and 2 through SetFollowRedirects.
    /// </summary>
    public void SetFollowRedirectsName(string value) {
        try {
            if (value == null) {
                throw new ConnectionException("The Enum string value can't be null.");
            }
            string enumValue = EnumParser.TrimText<string>(value, 512, 521);
            if (enumValue != null) {
                if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(enumValue, "NEVER", 'ī', 'Ė')) {
                    SetFollowRedirects(0);
                    return;
                }
                if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(enumValue, "ALWAYS", 'ɻ', 'Ɇ')) {
                    SetFollowRedirects(1);
                    return;
                }
                if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(enumValue, "SAME_SCHEME", 'Ĕ', 'ĩ')) {
                    SetFollowRedirects(2);
                    return;
                }
            }
            throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Reports the feed's idle state and is not wrapped.
    /// </summary>
    public bool IsIdle() {
        return state.Feed.IsIdle();
    }

    public string GetIfModifiedSince() {
        return state.Feed.GetIfModifiedSince();
    }

    /// <summary>
    /// The value is passed to the feed as a string, with no date parsing here.
    /// </summary>
    public void SetIfModifiedSince(string value) {
        try {
            state.Feed.SetIfModifiedSince(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// The local file is the feed's target file path, reached through a cast to TransferConnection.
    /// The constructor set the same path to "" through the same cast.
    /// </summary>
    public string GetLocalFile() {
        return ((TransferConnection)state.Feed).GetTargetFilePath();
    }

    public void SetLocalFile(string value) {
        try {
            ((TransferConnection)state.Feed).SetTargetFilePath(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Local host value held by the feed.
    /// </summary>
    public string GetLocalHost() {
        return state.Feed.GetLocalHost();
    }

    public void SetLocalHost(string value) {
        try {
            state.Feed.SetLocalHost(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Namespaces live in the feed's GetElementList as XmlAttribute items, with the prefix in the
    /// name and the URI in the value.
    /// </summary>
    public void RemoveNamespaceAt(int index) {
        BusException.RemoveItemAt<ArrayList>(state.Feed.GetElementList(), index, 'Φ', 'Ϡ');
    }

    public void ClearNamespaces() {
        ListClearer.ClearList<ArrayList>(state.Feed.GetElementList(), 'Ǝ', 'ǝ');
    }

    /// <summary>
    /// Appends an empty XmlAttribute directly to the list. AddNamespace, near the end of the class,
    /// goes through the feed instead and wraps errors.
    /// </summary>
    public void AddNamespaceItem() {
        SessionHandler.AddToList<ArrayList, object>(state.Feed.GetElementList(), new XmlAttribute(), 654, 747);
    }

    public void AddNamespaceItem(string prefix, string uri) {
        SessionHandler.AddToList<ArrayList, object>(state.Feed.GetElementList(), new XmlAttribute(prefix, uri), 7, 98);
    }

    /// <summary>
    /// Count of namespace items, bounding the index for the prefix and URI accessors.
    /// </summary>
    public int GetNamespaceCount() {
        return Pop3Connection.CountItems<ArrayList>(state.Feed.GetElementList(), 872, '̤');
    }

    /// <summary>
    /// Prefix is the attribute's name.
    /// </summary>
    public string GetNamespacePrefix(int index) {
        return ((XmlAttribute)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetElementList(), index, 'ĩ', 280)).GetName();
    }

    public void SetNamespacePrefix(int index, string value) {
        try {
            ((XmlAttribute)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetElementList(), index, 'Ɉ', 633)).SetName(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// URI is the attribute's value.
    /// </summary>
    public string GetNamespaceUri(int index) {
        return ((XmlAttribute)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetElementList(), index, 'ɍ', 636)).GetValue();
    }

    public void SetNamespaceUri(int index, string value) {
        try {
            ((XmlAttribute)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetElementList(), index, 'Έ', 953)).SetValue(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// The extra headers are stored as one raw string through GetRawText and SetRawText.
    /// </summary>
    public string GetOtherHeaders() {
        return state.Feed.GetRawText();
    }

    public void SetOtherHeaders(string value) {
        try {
            state.Feed.SetRawText(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Parsed headers come from GetParsedHeaders as TextAccumulator2 items.
    /// </summary>
    public int GetParsedHeaderCount() {
        return Pop3Connection.CountItems<ArrayList>(state.Feed.GetParsedHeaders(), 248, '´');
    }

    /// <summary>
    /// The field name is read through GetFrameworkLabel and written through SetText.
    /// </summary>
    public string GetParsedHeaderField(int index) {
        return ((TextAccumulator2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetParsedHeaders(), index, 'ϕ', 996)).GetFrameworkLabel();
    }

    public void SetParsedHeaderField(int index, string value) {
        try {
            ((TextAccumulator2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetParsedHeaders(), index, '¹', 136)).SetText(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// The header value is the accumulator's buffer, written through SetBuffer.
    /// </summary>
    public string GetParsedHeaderValue(int index) {
        return ((TextAccumulator2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetParsedHeaders(), index, 'ʩ', 664)).GetBuffer();
    }

    public void SetParsedHeaderValue(int index, string value) {
        try {
            ((TextAccumulator2)ListItemGetter.GetItemAt<ArrayList>(state.Feed.GetParsedHeaders(), index, 'Ʊ', 384)).SetBuffer(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Feed credential, started as "" by the constructor.
    /// </summary>
    public string GetPassword() {
        return state.Feed.GetPassword();
    }

    public void SetPassword(string value) {
        try {
            state.Feed.SetPassword(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Replaces the proxy object with a default ProxySettings2, dropping server, port, user and
    /// password set earlier.
    /// </summary>
    public void ResetProxy() {
        try {
            state.Feed.SetProxy(new ProxySettings2());
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Builds a whole new ProxySettings2 instead of editing the current one, so any field not
    /// passed here takes that constructor's initial value.
    /// </summary>
    public void SetProxy(string server, int port) {
        try {
            state.Feed.SetProxy(new ProxySettings2(server, port));
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public void SetProxy(string server, int port, string user, string password) {
        try {
            state.Feed.SetProxy(new ProxySettings2(server, port, user, password));
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// The proxy scheme code is read through GetFrameworkLabel on the proxy object and written
    /// through SetStatus.
    /// </summary>
    public int GetProxyAuthScheme() {
        return state.Feed.GetProxy().GetFrameworkLabel();
    }

    /// <summary>
    /// Uses the shared Auth* codes but lists only 0 through 5. For example, 3 returns "NONE", while
    /// 6 goes to default and ends as ErrorCodeException.
    /// </summary>
    public string GetProxyAuthSchemeName() {
        try {
            int val = GetProxyAuthScheme();
            switch (val) {
                case AuthBasic: return "BASIC";
                case AuthDigest: return "DIGEST";
                case AuthProprietary: return "PROPRIETARY";
                case AuthNone: return "NONE";
                case AuthNtlm: return "NTLM";
                case AuthNegotiate: return "NEGOTIATE";
                default: throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", val, "' is invalid.", 885, 789));
            }
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public void SetProxyAuthScheme(int value) {
        try {
            state.Feed.GetProxy().SetStatus(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Mirrors SetAuthSchemeName with its own static table, LookupTables.LookupTable325. It is
    /// built on first use with six entries and no OAUTH key, so "OAUTH" is rejected here.
    /// </summary>
    public void SetProxyAuthSchemeName(string value) {
        try {
            if (value == null) {
                throw new ConnectionException("The Enum string value can't be null.");
            }
            string enumValue = EnumParser.TrimText<string>(value, 455, 462);
            if (enumValue != null) {
                if (LookupTables.LookupTable325 == null) {
                    var proxyAuthSchemeHash = new Dictionary<string, int>(6);
                    proxyAuthSchemeHash.Add("BASIC", AuthBasic);
                    proxyAuthSchemeHash.Add("DIGEST", AuthDigest);
                    proxyAuthSchemeHash.Add("PROPRIETARY", AuthProprietary);
                    proxyAuthSchemeHash.Add("NONE", AuthNone);
                    proxyAuthSchemeHash.Add("NTLM", AuthNtlm);
                    proxyAuthSchemeHash.Add("NEGOTIATE", AuthNegotiate);
                    LookupTables.LookupTable325 = proxyAuthSchemeHash;
                }
                int proxyAuthScheme;
                // Ordinal, case-sensitive lookup as with the feed table. For example, "DIGEST"
                // yields 1 and goes to SetProxyAuthScheme(1).
                if (LookupTables.LookupTable325.TryGetValue(enumValue, out proxyAuthScheme)) {
                    SetProxyAuthScheme(proxyAuthScheme);
                    return;
                }
            }
            throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", '̓', '̘'));
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// The auto-detect flag maps to the proxy object's IsEnabled and SetEnabled.
    /// </summary>
    public bool GetProxyAutoDetect() {
        return state.Feed.GetProxy().IsEnabled();
    }

    public void SetProxyAutoDetect(bool value) {
        try {
            state.Feed.GetProxy().SetEnabled(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetProxyPassword() {
        return state.Feed.GetProxy().GetPassword();
    }

    public void SetProxyPassword(string value) {
        try {
            state.Feed.GetProxy().SetPassword(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public int GetProxyPort() {
        return state.Feed.GetProxy().GetPort();
    }

    public void SetProxyPort(int value) {
        try {
            state.Feed.GetProxy().SetPort(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// The server is kept on the proxy object as its server URL.
    /// </summary>
    public string GetProxyServer() {
        return state.Feed.GetProxy().GetServerUrl();
    }

    public void SetProxyServer(string value) {
        try {
            state.Feed.GetProxy().SetServerUrl(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// The proxy user name is separate from the feed's own user and the firewall user.
    /// </summary>
    public string GetProxyUser() {
        return state.Feed.GetProxy().GetUserName();
    }

    public void SetProxyUser(string value) {
        try {
            state.Feed.GetProxy().SetUserName(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Referer value held by the feed.
    /// </summary>
    public string GetReferer() {
        return state.Feed.GetReferer();
    }

    public void SetReferer(string value) {
        try {
            state.Feed.SetReferer(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Slug value held by the feed. The constructor sets it to "".
    /// </summary>
    public string GetSlug() {
        return state.Feed.GetSlug();
    }

    public void SetSlug(string value) {
        try {
            state.Feed.SetSlug(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Read through GetTimeoutSeconds, so the value is in the unit the feed uses for SetTimeout.
    /// The constructor sets 60.
    /// </summary>
    public int GetTimeout() {
        return state.Feed.GetTimeoutSeconds();
    }

    public void SetTimeout(int value) {
        try {
            state.Feed.SetTimeout(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Returns the feed's transferred data, whatever its last operation left there.
    /// </summary>
    public byte[] GetTransferredData() {
        return state.Feed.GetTransferredData();
    }

    public long GetTransferredDataLimit() {
        return state.Feed.GetTransferredDataLimit();
    }

    /// <summary>
    /// The limit is a long. The constructor starts it at 0.
    /// </summary>
    public void SetTransferredDataLimit(long value) {
        try {
            state.Feed.SetTransferredDataLimit(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Returns the header text the feed recorded for the transfer.
    /// </summary>
    public string GetTransferredHeaders() {
        return state.Feed.GetTransferredHeaders();
    }

    /// <summary>
    /// The update entry is a single AtomEntry2 held by the feed as its selected entry, apart from
    /// the entry list. Resetting installs a blank one.
    /// </summary>
    public void ResetUpdateEntry() {
        try {
            state.Feed.SetSelectedEntry(new AtomEntry2());
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// The SetUpdateEntry overloads replace the selected entry with a new AtomEntry2 built from one
    /// to three strings, discarding all fields set before.
    /// </summary>
    public void SetUpdateEntry(string first) {
        try {
            state.Feed.SetSelectedEntry(new AtomEntry2(first));
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public void SetUpdateEntry(string first, string second) {
        try {
            state.Feed.SetSelectedEntry(new AtomEntry2(first, second));
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public void SetUpdateEntry(string first, string second, string third) {
        try {
            state.Feed.SetSelectedEntry(new AtomEntry2(first, second, third));
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// As with indexed entries, the author e-mail is read through GetLookupText.
    /// </summary>
    public string GetUpdateEntryAuthorEmail() {
        return state.Feed.GetSelectedEntry().GetLookupText();
    }

    public void SetUpdateEntryAuthorEmail(string value) {
        try {
            state.Feed.GetSelectedEntry().SetAuthorEmail(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetUpdateEntryAuthorName() {
        return state.Feed.GetSelectedEntry().GetAuthorName();
    }

    public void SetUpdateEntryAuthorName(string value) {
        try {
            state.Feed.GetSelectedEntry().SetAuthorName(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetUpdateEntryAuthorUri() {
        return state.Feed.GetSelectedEntry().GetAuthorUri();
    }

    public void SetUpdateEntryAuthorUri(string value) {
        try {
            state.Feed.GetSelectedEntry().SetAuthorUri(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetUpdateEntryCategoryLabel() {
        return state.Feed.GetSelectedEntry().GetCategoryLabel();
    }

    public void SetUpdateEntryCategoryLabel(string value) {
        try {
            state.Feed.GetSelectedEntry().SetCategoryLabel(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// The category scheme is read through GetDotNetLabelText, matching the indexed entry getter.
    /// </summary>
    public string GetUpdateEntryCategoryScheme() {
        return state.Feed.GetSelectedEntry().GetDotNetLabelText();
    }

    public void SetUpdateEntryCategoryScheme(string value) {
        try {
            state.Feed.GetSelectedEntry().SetCategoryScheme(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetUpdateEntryCategoryTerm() {
        return state.Feed.GetSelectedEntry().GetOsMajorVersion();
    }

    public void SetUpdateEntryCategoryTerm(string value) {
        try {
            state.Feed.GetSelectedEntry().SetCategoryTerm(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Content is read through GetFrameworkLabel and set through SetContent.
    /// </summary>
    public string GetUpdateEntryContent() {
        return state.Feed.GetSelectedEntry().GetFrameworkLabel();
    }

    public void SetUpdateEntryContent(string value) {
        try {
            state.Feed.GetSelectedEntry().SetContent(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public int GetUpdateEntryContentType() {
        return state.Feed.GetSelectedEntry().GetContentType();
    }

    /// <summary>
    /// Content format code to name. For example, 2 returns "XHTML".
    /// </summary>
    public string GetUpdateEntryContentTypeName() {
        try {
            int val = GetUpdateEntryContentType();
            switch (val) {
                case FormatText: return "TEXT";
                case FormatHtml: return "HTML";
                case FormatXhtml: return "XHTML";
                default: throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", val, "' is invalid.", 331, 299));
            }
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public void SetUpdateEntryContentType(int value) {
        try {
            state.Feed.GetSelectedEntry().SetContentType(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Trimmed TEXT, HTML or XHTML set the content code to 0, 1 or 2 through
    /// SetUpdateEntryContentType.
    /// </summary>
    public void SetUpdateEntryContentTypeName(string value) {
        try {
            if (value == null) {
                throw new ConnectionException("The Enum string value can't be null.");
            }
            string enumValue = EnumParser.TrimText<string>(value, 747, 738);
            if (enumValue != null) {
                if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(enumValue, "TEXT", 'ǥ', 'ǘ')) {
                    SetUpdateEntryContentType(FormatText);
                    return;
                }
                if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(enumValue, "HTML", 'ʴ', 'ʉ')) {
                    SetUpdateEntryContentType(FormatHtml);
                    return;
                }
                if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(enumValue, "XHTML", 'Ǿ', 'ǃ')) {
                    SetUpdateEntryContentType(FormatXhtml);
                    return;
                }
            }
            throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetUpdateEntryContributorEmail() {
        return state.Feed.GetSelectedEntry().GetContributorEmail();
    }

    public void SetUpdateEntryContributorEmail(string value) {
        try {
            state.Feed.GetSelectedEntry().SetContributorEmail(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetUpdateEntryContributorName() {
        return state.Feed.GetSelectedEntry().GetContributorName();
    }

    public void SetUpdateEntryContributorName(string value) {
        try {
            state.Feed.GetSelectedEntry().SetContributorName(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetUpdateEntryContributorUri() {
        return state.Feed.GetSelectedEntry().GetContributorUri();
    }

    public void SetUpdateEntryContributorUri(string value) {
        try {
            state.Feed.GetSelectedEntry().SetContributorUri(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetUpdateEntryCopyright() {
        return state.Feed.GetSelectedEntry().GetCopyright();
    }

    public void SetUpdateEntryCopyright(string value) {
        try {
            state.Feed.GetSelectedEntry().SetCopyright(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetUpdateEntryCreated() {
        return state.Feed.GetSelectedEntry().GetCreated();
    }

    public void SetUpdateEntryCreated(string value) {
        try {
            state.Feed.GetSelectedEntry().SetCreated(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Serialized form of the selected entry. SetUpdateEntryXml feeds a string back through
    /// LoadXml.
    /// </summary>
    public string GetUpdateEntryXml() {
        return state.Feed.GetSelectedEntry().GetSerializedContent();
    }

    public void SetUpdateEntryXml(string value) {
        try {
            state.Feed.GetSelectedEntry().LoadXml(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetUpdateEntryId() {
        return state.Feed.GetSelectedEntry().GetId();
    }

    public void SetUpdateEntryId(string value) {
        try {
            state.Feed.GetSelectedEntry().SetId(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetUpdateEntryIssued() {
        return state.Feed.GetSelectedEntry().GetIssued();
    }

    public void SetUpdateEntryIssued(string value) {
        try {
            state.Feed.GetSelectedEntry().SetIssued(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetUpdateEntryLinkHref() {
        return state.Feed.GetSelectedEntry().GetLinkHref();
    }

    public void SetUpdateEntryLinkHref(string value) {
        try {
            state.Feed.GetSelectedEntry().SetLinkHref(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetUpdateEntryLinkHreflang() {
        return state.Feed.GetSelectedEntry().GetLinkHreflang();
    }

    public void SetUpdateEntryLinkHreflang(string value) {
        try {
            state.Feed.GetSelectedEntry().SetLinkHreflang(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetUpdateEntryLinkLength() {
        return state.Feed.GetSelectedEntry().GetLinkLength();
    }

    public void SetUpdateEntryLinkLength(string value) {
        try {
            state.Feed.GetSelectedEntry().SetLinkLength(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetUpdateEntryLinkRel() {
        return state.Feed.GetSelectedEntry().GetLinkRel();
    }

    public void SetUpdateEntryLinkRel(string value) {
        try {
            state.Feed.GetSelectedEntry().SetLinkRel(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetUpdateEntryLinkTitle() {
        return state.Feed.GetSelectedEntry().GetLinkTitle();
    }

    public void SetUpdateEntryLinkTitle(string value) {
        try {
            state.Feed.GetSelectedEntry().SetLinkTitle(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetUpdateEntryLinkType() {
        return state.Feed.GetSelectedEntry().GetLinkType();
    }

    public void SetUpdateEntryLinkType(string value) {
        try {
            state.Feed.GetSelectedEntry().SetLinkType(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetUpdateEntryModified() {
        return state.Feed.GetSelectedEntry().GetModified();
    }

    public void SetUpdateEntryModified(string value) {
        try {
            state.Feed.GetSelectedEntry().SetModified(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetUpdateEntryPublished() {
        return state.Feed.GetSelectedEntry().GetPublished();
    }

    public void SetUpdateEntryPublished(string value) {
        try {
            state.Feed.GetSelectedEntry().SetPublished(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetUpdateEntryRights() {
        return state.Feed.GetSelectedEntry().GetRights();
    }

    public void SetUpdateEntryRights(string value) {
        try {
            state.Feed.GetSelectedEntry().SetRights(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public int GetUpdateEntryRightsType() {
        return state.Feed.GetSelectedEntry().GetRightsType();
    }

    /// <summary>
    /// Rights format code of the selected entry, with the same three names as the other format
    /// properties.
    /// </summary>
    public string GetUpdateEntryRightsTypeName() {
        try {
            int val = GetUpdateEntryRightsType();
            switch (val) {
                case FormatText: return "TEXT";
                case FormatHtml: return "HTML";
                case FormatXhtml: return "XHTML";
                default: throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", val, "' is invalid.", 915, 1011));
            }
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public void SetUpdateEntryRightsType(int value) {
        try {
            state.Feed.GetSelectedEntry().SetRightsType(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Same ordered TEXT, HTML, XHTML match, writing through SetUpdateEntryRightsType.
    /// </summary>
    public void SetUpdateEntryRightsTypeName(string value) {
        try {
            if (value == null) {
                throw new ConnectionException("The Enum string value can't be null.");
            }
            string enumValue = EnumParser.TrimText<string>(value, 402, 411);
            if (enumValue != null) {
                if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(enumValue, "TEXT", '\u0017', '*')) {
                    SetUpdateEntryRightsType(FormatText);
                    return;
                }
                if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(enumValue, "HTML", 'ʻ', 'ʆ')) {
                    SetUpdateEntryRightsType(FormatHtml);
                    return;
                }
                if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(enumValue, "XHTML", '˯', '˒')) {
                    SetUpdateEntryRightsType(FormatXhtml);
                    return;
                }
            }
            throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetUpdateEntrySource() {
        return state.Feed.GetSelectedEntry().GetSource();
    }

    public void SetUpdateEntrySource(string value) {
        try {
            state.Feed.GetSelectedEntry().SetSource(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetUpdateEntrySummary() {
        return state.Feed.GetSelectedEntry().GetSummary();
    }

    public void SetUpdateEntrySummary(string value) {
        try {
            state.Feed.GetSelectedEntry().SetSummary(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public int GetUpdateEntrySummaryType() {
        return state.Feed.GetSelectedEntry().GetSummaryType();
    }

    /// <summary>
    /// Summary format code to name. An unknown code ends as ErrorCodeException.
    /// </summary>
    public string GetUpdateEntrySummaryTypeName() {
        try {
            int val = GetUpdateEntrySummaryType();
            switch (val) {
                case FormatText: return "TEXT";
                case FormatHtml: return "HTML";
                case FormatXhtml: return "XHTML";
                default: throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", val, "' is invalid.", 3, 99));
            }
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public void SetUpdateEntrySummaryType(int value) {
        try {
            state.Feed.GetSelectedEntry().SetSummaryType(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// For example, "HTML" leads to SetUpdateEntrySummaryType(1).
    /// </summary>
    public void SetUpdateEntrySummaryTypeName(string value) {
        try {
            if (value == null) {
                throw new ConnectionException("The Enum string value can't be null.");
            }
            string enumValue = EnumParser.TrimText<string>(value, 461, 452);
            if (enumValue != null) {
                if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(enumValue, "TEXT", 'ϖ', 'ϫ')) {
                    SetUpdateEntrySummaryType(FormatText);
                    return;
                }
                if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(enumValue, "HTML", '5', '\u0008')) {
                    SetUpdateEntrySummaryType(FormatHtml);
                    return;
                }
                if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(enumValue, "XHTML", '̱', '̌')) {
                    SetUpdateEntrySummaryType(FormatXhtml);
                    return;
                }
            }
            throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetUpdateEntryTitle() {
        return state.Feed.GetSelectedEntry().GetTitle();
    }

    public void SetUpdateEntryTitle(string value) {
        try {
            state.Feed.GetSelectedEntry().SetTitle(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public int GetUpdateEntryTitleType() {
        return state.Feed.GetSelectedEntry().GetTitleType();
    }

    /// <summary>
    /// Title format code of the selected entry to its name.
    /// </summary>
    public string GetUpdateEntryTitleTypeName() {
        try {
            int val = GetUpdateEntryTitleType();
            switch (val) {
                case FormatText: return "TEXT";
                case FormatHtml: return "HTML";
                case FormatXhtml: return "XHTML";
                default: throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", val, "' is invalid.", 330, 298));
            }
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public void SetUpdateEntryTitleType(int value) {
        try {
            state.Feed.GetSelectedEntry().SetTitleType(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// The last of the name setters. It rejects null first, then anything the three AreEqual checks
    /// do not match.
    /// </summary>
    public void SetUpdateEntryTitleTypeName(string value) {
        try {
            if (value == null) {
                throw new ConnectionException("The Enum string value can't be null.");
            }
            string enumValue = EnumParser.TrimText<string>(value, 364, 357);
            if (enumValue != null) {
                if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(enumValue, "TEXT", 'ĭ', 'Đ')) {
                    SetUpdateEntryTitleType(FormatText);
                    return;
                }
                if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(enumValue, "HTML", 'ʲ', 'ʏ')) {
                    SetUpdateEntryTitleType(FormatHtml);
                    return;
                }
                if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(enumValue, "XHTML", 'Ά', 'λ')) {
                    SetUpdateEntryTitleType(FormatXhtml);
                    return;
                }
            }
            throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public string GetUpdateEntryUpdated() {
        return state.Feed.GetSelectedEntry().GetUpdated();
    }

    public void SetUpdateEntryUpdated(string value) {
        try {
            state.Feed.GetSelectedEntry().SetUpdated(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// The update file is the feed's file path, separate from the local file, which lives on the
    /// TransferConnection view.
    /// </summary>
    public string GetUpdateFile() {
        return state.Feed.GetFilePath();
    }

    public void SetUpdateFile(string value) {
        try {
            state.Feed.SetFilePath(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Feed user, started as "" by the constructor.
    /// </summary>
    public string GetUser() {
        return state.Feed.GetUser();
    }

    public void SetUser(string value) {
        try {
            state.Feed.SetUser(value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Adds a cookie through the feed's own AddCookie and wraps its errors, unlike AddCookieItem,
    /// which appends to the list directly.
    /// </summary>
    public void AddCookie(string name, string value) {
        try {
            state.Feed.AddCookie(name, value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Goes through the feed's AddAttribute, the wrapped counterpart of AddNamespaceItem.
    /// </summary>
    public void AddNamespace(string prefix, string uri) {
        try {
            state.Feed.AddAttribute(prefix, uri);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Config is served by the SessionBase view of the feed, reached by a cast, and returns that
    /// view's answer for the given string.
    /// </summary>
    public string Config(string configurationString) {
        try {
            return ((SessionBase)state.Feed).GetConfigValue(configurationString);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Actions from here down hand their argument to the same-named or matching feed method and
    /// only add the ErrorCodeException wrapping.
    /// </summary>
    public void Publish(string url) {
        try {
            state.Feed.Publish(url);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public void WaitShort() {
        try {
            state.Feed.WaitShort();
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Despite the parameter name, the string goes unchanged to the feed's SetContentFromText.
    /// </summary>
    public void SetContentFromText(string url) {
        try {
            state.Feed.SetContentFromText(url);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Returns the feed's result for name. Failures arrive wrapped.
    /// </summary>
    public string ResolveProperty(string name) {
        try {
            return state.Feed.ResolveProperty(name);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public void ApplyEntries(string url) {
        try {
            state.Feed.ApplyEntries(url);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Abort is forwarded as is. Any callbacks it causes arrive through the On* methods below.
    /// </summary>
    public void Abort() {
        try {
            state.Feed.Abort();
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public void SaveToFile(string url) {
        try {
            state.Feed.SaveToFile(url);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public void PutResource(string url) {
        try {
            state.Feed.PutResource(url);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public void SaveAsFile(string url) {
        try {
            state.Feed.SaveAsFile(url);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public void ImportFeed(string url) {
        try {
            state.Feed.ImportFeed(url);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Load takes no argument and acts on whatever settings the feed currently holds.
    /// </summary>
    public void Load() {
        try {
            state.Feed.Load();
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// Sets a named property on the feed, the write side of ResolveProperty.
    /// </summary>
    public void SetProperty(string name, string value) {
        try {
            state.Feed.SetProperty(name, value);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    public void WriteToFile(string url) {
        try {
            state.Feed.WriteToFile(url);
        }
        catch (ConnectionException exc) {
            throw new ErrorCodeException(exc);
        }
    }

    /// <summary>
    /// The On* methods are virtual. An override that skips the base call also skips forwarding to
    /// the sink. Each one checks for a null sink and silently drops the event when there is none.
    /// </summary>
    public virtual void OnConnected(int statusCode, string description) {
        if (state.EventSink != null) {
            // Status code and description go to the sink's SendIntAndText in the same order.
            state.EventSink.SendIntAndText(statusCode, description);
        }
    }

    /// <summary>
    /// Forwards the event text, status code and description to SendTextNumberText.
    /// </summary>
    public virtual void OnConnectionStatus(string connectionEvent, int statusCode, string description) {
        if (state.EventSink != null) {
            state.EventSink.SendTextNumberText(connectionEvent, statusCode, description);
        }
    }

    /// <summary>
    /// Disconnect details go to the sink's ReceiveIntAndText.
    /// </summary>
    public virtual void OnDisconnected(int statusCode, string description) {
        if (state.EventSink != null) {
            state.EventSink.ReceiveIntAndText(statusCode, description);
        }
    }

    /// <summary>
    /// Only the direction value is passed, to ReleaseHandle.
    /// </summary>
    public virtual void OnEndTransfer(int direction) {
        if (state.EventSink != null) {
            state.EventSink.ReleaseHandle(direction);
        }
    }

    /// <summary>
    /// Error code and description go to UpdateIntAndText. This path does not throw, so errors
    /// reported here do not become exceptions.
    /// </summary>
    public virtual void OnError(int errorCode, string description) {
        if (state.EventSink != null) {
            state.EventSink.UpdateIntAndText(errorCode, description);
        }
    }

    /// <summary>
    /// Each header field and value pair goes to ApplyTwoTexts.
    /// </summary>
    public virtual void OnHeader(string field, string value) {
        if (state.EventSink != null) {
            state.EventSink.ApplyTwoTexts(field, value);
        }
    }

    /// <summary>
    /// accept is an array passed by reference, so any element the sink changes is seen by whoever
    /// raised the callback after this returns.
    /// </summary>
    public virtual void OnRedirect(string location, bool[] accept) {
        if (state.EventSink != null) {
            state.EventSink.SetFlags(location, accept);
        }
    }

    /// <summary>
    /// All six cookie attributes go to ConfigureRecord in the received order.
    /// </summary>
    public virtual void OnSetCookie(string name, string value, string expires, string domain, string path, bool secure) {
        if (state.EventSink != null) {
            state.EventSink.ConfigureRecord(name, value, expires, domain, path, secure);
        }
    }

    /// <summary>
    /// Direction goes to the sink's ResetCounter.
    /// </summary>
    public virtual void OnStartTransfer(int direction) {
        if (state.EventSink != null) {
            state.EventSink.ResetCounter(direction);
        }
    }

    /// <summary>
    /// Message, code and description go to the sink's AddEntry.
    /// </summary>
    public virtual void OnStatus(string message, int code, string description) {
        if (state.EventSink != null) {
            state.EventSink.AddEntry(message, code, description);
        }
    }

    /// <summary>
    /// Direction, byte count, percentage and data block go to WriteBlock unchanged.
    /// </summary>
    public virtual void OnTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
        if (state.EventSink != null) {
            state.EventSink.WriteBlock(direction, bytesTransferred, percentDone, text);
        }
    }
    /// <summary>
    /// The explicit IColumnWriter members map one-to-one onto the On* methods and keep the argument
    /// order. Here OnColumnStatus becomes OnConnected.
    /// </summary>
    void IColumnWriter.OnColumnStatus(int lConnectionID, string lPropertyName) { OnConnected(lConnectionID, lPropertyName); }
    /// <summary>
    /// OnLogConfigured becomes OnConnectionStatus, with its three arguments in place.
    /// </summary>
    void IColumnWriter.OnLogConfigured(string lDataSource, int intVerbosity, string lLogFile) { OnConnectionStatus(lDataSource, intVerbosity, lLogFile); }
    /// <summary>
    /// OnColumnValue becomes OnDisconnected.
    /// </summary>
    void IColumnWriter.OnColumnValue(int intConnectionId, string strPropertyName) { OnDisconnected(intConnectionId, strPropertyName); }
    /// <summary>
    /// OnColumnCount becomes OnEndTransfer, and OnColumnClosed, further down, becomes
    /// OnStartTransfer.
    /// </summary>
    void IColumnWriter.OnColumnCount(int intConnectionId) { OnEndTransfer(intConnectionId); }
    /// <summary>
    /// OnColumnQuery becomes OnError, so the sink receives it through UpdateIntAndText.
    /// </summary>
    void IColumnWriter.OnColumnQuery(int intConnectionId, string strPropertyName) { OnError(intConnectionId, strPropertyName); }
    /// <summary>
    /// OnColumnPair becomes OnHeader.
    /// </summary>
    void IColumnWriter.OnColumnPair(string strDataSource, string strUri) { OnHeader(strDataSource, strUri); }
    /// <summary>
    /// OnColumnFlags becomes OnRedirect. The same bool array goes through, so the sink's changes
    /// reach the caller.
    /// </summary>
    void IColumnWriter.OnColumnFlags(string strDataSource, bool[] blnOutputArray) { OnRedirect(strDataSource, blnOutputArray); }
    /// <summary>
    /// OnColumnSource becomes OnSetCookie, with the six values in the same order.
    /// </summary>
    void IColumnWriter.OnColumnSource(string strDataSource, string strService, string strServiceURL, string strFolder, string strResourceName, bool blnOriginal) { OnSetCookie(strDataSource, strService, strServiceURL, strFolder, strResourceName, blnOriginal); }
    /// <summary>
    /// OnColumnClosed becomes OnStartTransfer, which calls the sink's ResetCounter.
    /// </summary>
    void IColumnWriter.OnColumnClosed(int intConnectionId) { OnStartTransfer(intConnectionId); }
    /// <summary>
    /// OnColumnLog becomes OnStatus.
    /// </summary>
    void IColumnWriter.OnColumnLog(string lDataSource, int lLogLevel, string lLogMessage) { OnStatus(lDataSource, lLogLevel, lLogMessage); }
    /// <summary>
    /// OnColumnData becomes OnTransfer. Its offset and byte-count arguments arrive as
    /// bytesTransferred and percentDone.
    /// </summary>
    void IColumnWriter.OnColumnData(int intConnectionId, long lngOffset, int intBytesToRead, byte[] bBytes) { OnTransfer(intConnectionId, lngOffset, intBytesToRead, bBytes); }
}
}
