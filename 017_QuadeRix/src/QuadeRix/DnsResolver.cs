/*
 * Wraps one DnsClient, kept in context.Target, behind a flat get/set API. Setters and action
 * methods each forward one call to the client and turn any ConnectionException into an
 * ErrorCodeException that wraps it, while most plain getters forward without catching. Integer
 * record-type and section codes are translated to and from fixed names through paired switches.
 * Result records are read by index from Target.GetCurrentRecords(), each cast to DnsRecord.
 * NotifyRecord and NotifyDetail pass events on to an optional ILinkWriter sink. Dispose releases
 * the client and clears the reference, after which client-facing members dereference null.
 */
using System;
using System.Collections.Generic;
using static MelmeTro.unauth_rst;

namespace QuadeRix;

internal class DnsResolver : IRangeHandler, IDisposable
{
    /// <summary>
    /// Record type codes handled by SetRecordType and the two name switches. The numbers are not
    /// contiguous (22–27, 29–32, 34, 36 and 38–99 are absent), and GetRecordTypeName rejects any
    /// code outside this set.
    /// </summary>
    public const int Address = 1;

    public const int NameServer = 2;

    public const int MailDestination = 3;

    public const int MailForwarder = 4;

    public const int CanonicalName = 5;

    public const int StartOfAuthority = 6;

    public const int MailBox = 7;

    public const int MailGroup = 8;

    public const int MailRename = 9;

    public const int NullRecord = 10;

    public const int WellKnownServices = 11;

    public const int Pointer = 12;

    public const int HostInfo = 13;

    public const int MailInfo = 14;

    public const int MailExchange = 15;

    public const int Text = 16;

    public const int ResponsibleParty = 17;

    public const int AfsDatabase = 18;

    public const int X25 = 19;

    public const int Isdn = 20;

    public const int RouteThrough = 21;

    public const int Ipv6Address = 28;

    public const int ServiceLocator = 33;

    public const int Naptr = 35;

    public const int Certificate = 37;

    public const int ReverseLookup = 100;

    /// <summary>
    /// Section codes used by SetSectionType and GetSectionName; any other value read back makes
    /// GetSectionName throw.
    /// </summary>
    public const int AnswerSection = 0;

    public const int NameServerSection = 1;

    public const int AdditionalRecordsSection = 2;

    /// <summary>
    /// Optional receiver for NotifyRecord and NotifyDetail; while it is null those calls do
    /// nothing. It is set by the constructor or by SetSink.
    /// </summary>
    private ILinkWriter sink;

    /// <summary>
    /// Holds the DnsClient in Target; every client-facing member reaches the client through it, and
    /// Dispose sets it to null.
    /// </summary>
    private Context context;

    /// <summary>
    /// Creates a resolver with no sink, so notifications are dropped until SetSink supplies one.
    /// </summary>
    public DnsResolver() : this(null)
    {
    }

    public DnsResolver(ILinkWriter eh)
    {
        context = new Context();
        DnsClientBase clientBase = null;
        context.Target = (DnsClient)clientBase;
        sink = null;
        sink = eh;
        // If the DnsClient constructor throws ConnectionException, the catch swallows it and
        // Target stays null, so later client calls throw NullReferenceException. If only
        // SetTimeout throws, the client exists without the 60 setting.
        try
        {
            // Passes the resolver itself as both constructor arguments.
            context.Target = new DnsClient(this, this);
            // Starts every client with a value of 60 passed to SetTimeout, the same call SetTimeoutSeconds
            // makes.
            context.Target.SetTimeout(60);
        }
        catch (ConnectionException)
        {
        }
    }

    public void Dispose()
    {
        // The null check makes a second Dispose, or a Dispose after a failed construction, do
        // nothing; clearing Target afterwards is what keeps the check valid.
        if (context.Target != null)
        {
            context.Target.Dispose();
            context.Target = null;
        }
    }

    /// <summary>
    /// Can replace the sink at any time; passing null silences later notifications without touching
    /// the client.
    /// </summary>
    public void SetSink(ILinkWriter eh)
    {
        sink = eh;
    }

    /// <summary>
    /// Returns the client's HasValidHeader result unchanged, with no wrapping, so client errors
    /// surface in their own exception type.
    /// </summary>
    public int GetReplyCode()
    {
        int retVal = context.Target.HasValidHeader();
        return retVal;
    }

    /// <summary>
    /// Forwards the value to the client's ServerPort, not to its SetQueryType, which SetRecordType
    /// uses. A ConnectionException is rethrown as an ErrorCodeException wrapping it, the pattern
    /// every catch in this class follows.
    /// </summary>
    public void SetQueryType(int i)
    {
        try
        {
            ((DnsClientBase)context.Target).ServerPort(i);
        }
        catch (ConnectionException ex)
        {
            ConnectionException ex2 = ex;
            throw new ErrorCodeException((ConnectionException)ex2);
        }
    }

    /// <summary>
    /// The explicit cast to string passes a null result through as null but throws
    /// InvalidCastException if FindLinkLocalAddress returns any other kind of char sequence.
    /// </summary>
    public string GetQueryName()
    {
        IEnumerable<char> retVal = ((DnsClientBase)context.Target).FindLinkLocalAddress();
        return (string)retVal;
    }

    /// <summary>
    /// Forwards s to the client's SetServerAddress.
    /// </summary>
    public void SetQueryName(string s)
    {
        try
        {
            context.Target.SetServerAddress(s);
        }
        catch (ConnectionException ex)
        {
            Exception ex2 = ex;
            throw new ErrorCodeException(ex2 as ConnectionException);
        }
    }

    public bool GetRecursion()
    {
        // Reads the client's GetAddressFamily flag.
        bool retVal = ((DnsClientBase)context.Target).GetAddressFamily();
        return retVal;
    }

    /// <summary>
    /// Uses "as string", so a non-string value from GetLocalAddressString yields null instead of
    /// throwing, unlike the cast in GetQueryName.
    /// </summary>
    public string GetDomain()
    {
        object obj = context.Target.GetLocalAddressString();
        return obj as string;
    }

    /// <summary>
    /// Forwards s to the client's SetLocalHost.
    /// </summary>
    public void SetDomain(string s)
    {
        try
        {
            context.Target.SetLocalHost(s);
        }
        catch (ConnectionException ex)
        {
            Exception ex2 = ex;
            throw new ErrorCodeException(ex2 as ConnectionException);
        }
    }

    /// <summary>
    /// Reads the current type code from GetSyncObject; SetRecordType writes it through the client's
    /// SetQueryType.
    /// </summary>
    public int GetRecordType()
    {
        int retVal = context.Target.GetSyncObject();
        return retVal;
    }

    /// <summary>
    /// Translates the current code to its name. For example, 28 gives "AAAA" and 100 gives
    /// "REV_LOOKUP", while 22 reaches default and leaves as an ErrorCodeException wrapping a
    /// ConnectionException whose message names 22.
    /// </summary>
    public string GetRecordTypeName()
    {
        string retVal = null;
        try
        {
            int i = GetRecordType();
            switch (i)
            {
                case Address:
                    retVal = "ADDRESS";
                    break;
                case NameServer:
                    retVal = "NS";
                    break;
                case MailDestination:
                    retVal = "MD";
                    break;
                case MailForwarder:
                    retVal = "MF";
                    break;
                case CanonicalName:
                    retVal = "CNAME";
                    break;
                case StartOfAuthority:
                    retVal = "SOA";
                    break;
                case MailBox:
                    retVal = "MAIL_BOX";
                    break;
                case MailGroup:
                    retVal = "MAIL_GROUP";
                    break;
                case MailRename:
                    retVal = "MR";
                    break;
                case NullRecord:
                    retVal = "NULL";
                    break;
                case WellKnownServices:
                    retVal = "WKS";
                    break;
                case Pointer:
                    retVal = "POINTER";
                    break;
                case HostInfo:
                    retVal = "HOST_INFO";
                    break;
                case MailInfo:
                    retVal = "MAIL_INFO";
                    break;
                case MailExchange:
                    retVal = "MX";
                    break;
                case Text:
                    retVal = "TEXT";
                    break;
                case ResponsibleParty:
                    retVal = "RP";
                    break;
                case AfsDatabase:
                    retVal = "AFSDB";
                    break;
                case X25:
                    retVal = "X25";
                    break;
                case Isdn:
                    retVal = "ISDN";
                    break;
                case RouteThrough:
                    retVal = "RT";
                    break;
                case Ipv6Address:
                    retVal = "AAAA";
                    break;
                case ServiceLocator:
                    retVal = "SRV";
                    break;
                case Naptr:
                    retVal = "NAPTR";
                    break;
                case Certificate:
                    retVal = "CERT";
                    break;
                case ReverseLookup:
                    retVal = "REV_LOOKUP";
                    break;
                default:
                    // Because this is thrown inside the try, the catch below converts it, so an
                    // unknown code always reaches the caller as ErrorCodeException.
                    throw new ConnectionException("The Enum value '" + i + "' is invalid.");
            }
        }
        catch (ConnectionException ex)
        {
            Exception ex2 = ex;
            throw new ErrorCodeException((ConnectionException)ex2);
        }
        return retVal;
    }

    /// <summary>
    /// Any int is passed to the client's SetQueryType; nothing here checks it against the
    /// constants, so any validation happens in the client.
    /// </summary>
    public void SetRecordType(int i)
    {
        try
        {
            context.Target.SetQueryType(i);
        }
        catch (ConnectionException ex)
        {
            Exception ex2 = ex;
            throw new ErrorCodeException(ex2 as ConnectionException);
        }
    }

    /// <summary>
    /// Exact, case-sensitive match against the same names GetRecordTypeName returns, so a name read
    /// back can be set again. "aaaa" or " AAAA" fall to default, and adding a type means editing
    /// both switches.
    /// </summary>
    public void SetRecordTypeName(string s)
    {
        try
        {
            // Checked first so null gets its own message; a switch on a null string would
            // otherwise reach default.
            if (s == null)
            {
                throw new ConnectionException("The Enum string value can't be null.");
            }
            switch (s)
            {
                case "ADDRESS":
                    SetRecordType(Address);
                    break;
                case "NS":
                    SetRecordType(NameServer);
                    break;
                case "MD":
                    SetRecordType(MailDestination);
                    break;
                case "MF":
                    SetRecordType(MailForwarder);
                    break;
                case "CNAME":
                    SetRecordType(CanonicalName);
                    break;
                case "SOA":
                    SetRecordType(StartOfAuthority);
                    break;
                case "MAIL_BOX":
                    SetRecordType(MailBox);
                    break;
                case "MAIL_GROUP":
                    SetRecordType(MailGroup);
                    break;
                case "MR":
                    SetRecordType(MailRename);
                    break;
                case "NULL":
                    SetRecordType(NullRecord);
                    break;
                case "WKS":
                    SetRecordType(WellKnownServices);
                    break;
                case "POINTER":
                    SetRecordType(Pointer);
                    break;
                case "HOST_INFO":
                    SetRecordType(HostInfo);
                    break;
                case "MAIL_INFO":
                    SetRecordType(MailInfo);
                    break;
                case "MX":
                    SetRecordType(MailExchange);
                    break;
                case "TEXT":
                    SetRecordType(Text);
                    break;
                case "RP":
                    SetRecordType(ResponsibleParty);
                    break;
                case "AFSDB":
                    SetRecordType(AfsDatabase);
                    break;
                case "X25":
                    SetRecordType(X25);
                    break;
                case "ISDN":
                    SetRecordType(Isdn);
                    break;
                case "RT":
                    SetRecordType(RouteThrough);
                    break;
                case "AAAA":
                    SetRecordType(Ipv6Address);
                    break;
                case "SRV":
                    SetRecordType(ServiceLocator);
                    break;
                case "NAPTR":
                    SetRecordType(Naptr);
                    break;
                case "CERT":
                    SetRecordType(Certificate);
                    break;
                case "REV_LOOKUP":
                    SetRecordType(ReverseLookup);
                    break;
                default:
                    throw new ConnectionException("The Enum string value '" + s + "' is invalid.");
            }
        }
        catch (ConnectionException ex)
        {
            Exception ex2 = ex;
            throw new ErrorCodeException(ex2 as ConnectionException);
        }
    }

    /// <summary>
    /// Each GetAnswer* method indexes the same GetCurrentRecords() collection by i, so this count
    /// bounds what they can reach. For example, a count of 3 allows i of 0, 1 and 2.
    /// </summary>
    public int GetAnswerCount()
    {
        int retVal = context.Target.GetCurrentRecords().Count;
        return retVal;
    }

    public string GetAnswerRecordName(int i)
    {
        // GetCurrentRecords() is fetched again on every call. An element that is not a DnsRecord
        // throws InvalidCastException, and without a try/catch, index or client errors pass up
        // unwrapped.
        string retVal = ((DnsRecord)context.Target.GetCurrentRecords()[i]).GetOwnerName();
        return (string)retVal;
    }

    public int GetAnswerIntValue(int i)
    {
        // Returns the record's GetLookupText value.
        int retVal = ((DnsRecord)context.Target.GetCurrentRecords()[i]).GetLookupText();
        return retVal;
    }

    public int GetAnswerPriority(int i)
    {
        // Returns the record's GetOsMajorVersion value.
        int retVal = ((DnsRecord)context.Target.GetCurrentRecords()[i]).GetOsMajorVersion();
        return retVal;
    }

    /// <summary>
    /// The only per-record setter. It passes length to the record's SetFieldIndex; GetAnswerData,
    /// GetAnswerRawData and GetAnswerString read that record's GetCurrentField* accessors.
    /// </summary>
    public void SetAnswerValue(int i, int length)
    {
        try
        {
            ((DnsRecord)context.Target.GetCurrentRecords()[i]).SetFieldIndex(length);
        }
        catch (ConnectionException ex)
        {
            object obj = ex;
            throw new ErrorCodeException(obj as ConnectionException);
        }
    }

    public string GetAnswerData(int i)
    {
        string retVal = ((DnsRecord)context.Target.GetCurrentRecords()[i]).GetCurrentFieldName();
        return (string)retVal;
    }

    public byte[] GetAnswerRawData(int i)
    {
        byte[] retVal = ((DnsRecord)context.Target.GetCurrentRecords()[i]).GetCurrentFieldBytes();
        return retVal;
    }

    /// <summary>
    /// Decodes GetCurrentFieldBytes() of record i with CodecHelper.GetString. The second argument
    /// is the client's GetSigningCertificate(), reached through a cast to SessionBase. Only
    /// ConnectionException is wrapped; a bad index or cast passes up as is.
    /// </summary>
    public string GetAnswerString(int i)
    {
        string retVal;
        try
        {
            retVal = CodecHelper.GetString(((DnsRecord)context.Target.GetCurrentRecords()[i]).GetCurrentFieldBytes(), ((SessionBase)context.Target).GetSigningCertificate());
        }
        catch (ConnectionException ex)
        {
            ConnectionException ex2 = ex;
            throw new ErrorCodeException(ex2 as ConnectionException);
        }
        return retVal as string;
    }

    /// <summary>
    /// Returns the record's whole GetRawData, in contrast to GetAnswerRawData, which returns
    /// GetCurrentFieldBytes.
    /// </summary>
    public byte[] GetAnswerBytes(int i)
    {
        byte[] retVal = ((DnsRecord)context.Target.GetCurrentRecords()[i]).GetRawData();
        return retVal;
    }

    /// <summary>
    /// Same decoding as GetAnswerString, applied to GetRawData() instead of the current field
    /// bytes.
    /// </summary>
    public string GetAnswerEncodedString(int i)
    {
        string retVal;
        try
        {
            retVal = CodecHelper.GetString(((DnsRecord)context.Target.GetCurrentRecords()[i]).GetRawData(), ((SessionBase)context.Target).GetSigningCertificate());
        }
        catch (ConnectionException ex)
        {
            object obj = ex;
            throw new ErrorCodeException((ConnectionException)obj);
        }
        return (string)retVal;
    }

    /// <summary>
    /// GetAnswerSerial, GetAnswerName and GetAnswerClass read GetTypeCode, GetTypeName and
    /// GetRecordLength of record i, respectively. The public names differ from the accessors, so go
    /// by this mapping.
    /// </summary>
    public int GetAnswerSerial(int i)
    {
        int retVal = ((DnsRecord)context.Target.GetCurrentRecords()[i]).GetTypeCode();
        return retVal;
    }

    public string GetAnswerName(int i)
    {
        string retVal = ((DnsRecord)context.Target.GetCurrentRecords()[i]).GetTypeName();
        return (string)retVal;
    }

    public int GetAnswerClass(int i)
    {
        int retVal = ((DnsRecord)context.Target.GetCurrentRecords()[i]).GetRecordLength();
        return retVal;
    }

    /// <summary>
    /// Reads GetRecordSource; SetSectionType writes the same setting through SetRecordSource.
    /// </summary>
    public int GetSectionType()
    {
        int retVal = context.Target.GetRecordSource();
        return retVal;
    }

    /// <summary>
    /// Maps 0, 1 and 2 to the three section names. Any other code, such as 3, throws a
    /// ConnectionException inside the try, which leaves as an ErrorCodeException.
    /// </summary>
    public string GetSectionName()
    {
        string retVal = null;
        try
        {
            int num = GetSectionType();
            switch (num)
            {
                case AnswerSection:
                    retVal = "ANSWER_SECTION";
                    break;
                case NameServerSection:
                    retVal = "NAME_SERVER_SECTION";
                    break;
                case AdditionalRecordsSection:
                    retVal = "ADDITIONAL_RECORDS_SECTION";
                    break;
                default:
                    throw new ConnectionException("The Enum value '" + num + "' is invalid.");
            }
        }
        catch (ConnectionException ex)
        {
            object obj = ex;
            throw new ErrorCodeException((ConnectionException)obj);
        }
        return retVal;
    }

    /// <summary>
    /// Passes any int through unchecked, so a value such as 5 that the client accepts here would
    /// make GetSectionName throw later.
    /// </summary>
    public void SetSectionType(int i)
    {
        try
        {
            context.Target.SetRecordSource(i);
        }
        catch (ConnectionException ex)
        {
            Exception ex2 = ex;
            throw new ErrorCodeException((ConnectionException)ex2);
        }
    }

    /// <summary>
    /// Exact-match inverse of GetSectionName, with the same null handling as SetRecordTypeName.
    /// </summary>
    public void SetSectionName(string s)
    {
        try
        {
            if (s == null)
            {
                throw new ConnectionException("The Enum string value can't be null.");
            }
            switch (s)
            {
                case "ANSWER_SECTION":
                    SetSectionType(AnswerSection);
                    break;
                case "NAME_SERVER_SECTION":
                    SetSectionType(NameServerSection);
                    break;
                case "ADDITIONAL_RECORDS_SECTION":
                    SetSectionType(AdditionalRecordsSection);
                    break;
                default:
                    throw new ConnectionException("The Enum string value '" + s + "' is invalid.");
            }
        }
        catch (ConnectionException ex)
        {
            object obj = ex;
            throw new ErrorCodeException((ConnectionException)obj);
        }
    }

    /// <summary>
    /// Reads the client's IsDeliveryMode.
    /// </summary>
    public bool IsAuthoritative()
    {
        bool retVal = context.Target.IsDeliveryMode();
        return retVal;
    }

    /// <summary>
    /// Writes through SetShareLocalPort, while IsAuthoritative reads IsDeliveryMode.
    /// </summary>
    public void SetAuthoritative(bool b)
    {
        try
        {
            context.Target.SetShareLocalPort(b);
        }
        catch (ConnectionException ex)
        {
            object obj = ex;
            throw new ErrorCodeException((ConnectionException)obj);
        }
    }

    /// <summary>
    /// Calls the parameterless Request() overload and returns its int; SetResponseCode uses the
    /// Request(int) overload.
    /// </summary>
    public int GetResponseCode()
    {
        int retVal = context.Target.Request();
        return retVal;
    }

    public void SetResponseCode(int i)
    {
        try
        {
            context.Target.Request(i);
        }
        catch (ConnectionException ex)
        {
            Exception ex2 = ex;
            throw new ErrorCodeException((ConnectionException)ex2);
        }
    }

    /// <summary>
    /// Returns the client's GetSigningCertificate2 string as is.
    /// </summary>
    public string GetServerName()
    {
        string retVal = context.Target.GetSigningCertificate2();
        return retVal;
    }

    /// <summary>
    /// Reads GetAllowReconnect, not the client's GetTimeoutSeconds, which GetLastError reads.
    /// SetTimeoutSeconds writes through SetTimeout, the call the constructor makes with 60.
    /// </summary>
    public int GetTimeoutSeconds()
    {
        int retVal = context.Target.GetAllowReconnect();
        return retVal;
    }

    public int GetLastError()
    {
        int retVal = context.Target.GetTimeoutSeconds();
        return retVal;
    }

    /// <summary>
    /// Any int is forwarded; range checks, if any, happen in SetTimeout.
    /// </summary>
    public void SetTimeoutSeconds(int i)
    {
        try
        {
            context.Target.SetTimeout(i);
        }
        catch (ConnectionException ex)
        {
            Exception ex2 = ex;
            throw new ErrorCodeException((ConnectionException)ex2);
        }
    }

    /// <summary>
    /// Looks up n with GetConfigValue and returns it through "as string", so a non-string or null
    /// result becomes null. Unlike most getters, it wraps ConnectionException.
    /// </summary>
    public string GetHostAddress(string n)
    {
        string retVal;
        try
        {
            retVal = context.Target.GetConfigValue(n);
        }
        catch (ConnectionException ex)
        {
            ConnectionException ex2 = ex;
            throw new ErrorCodeException((ConnectionException)ex2);
        }
        return retVal as string;
    }

    /// <summary>
    /// Runs the client's WaitShort.
    /// </summary>
    public void Flush()
    {
        try
        {
            context.Target.WaitShort();
        }
        catch (ConnectionException ex)
        {
            Exception ex2 = ex;
            throw new ErrorCodeException((ConnectionException)ex2);
        }
    }

    /// <summary>
    /// Forwards both arguments unchanged to GetRecordField.
    /// </summary>
    public string Lookup(int aix, string v)
    {
        string retVal;
        try
        {
            retVal = context.Target.GetRecordField(aix, v);
        }
        catch (ConnectionException ex)
        {
            Exception ex2 = ex;
            throw new ErrorCodeException((ConnectionException)ex2);
        }
        return retVal as string;
    }

    /// <summary>
    /// Runs ThrowPendingErrors; any ConnectionException it raises reaches the caller as
    /// ErrorCodeException.
    /// </summary>
    public void Execute()
    {
        try
        {
            context.Target.ThrowPendingErrors();
        }
        catch (ConnectionException ex)
        {
            object obj = ex;
            throw new ErrorCodeException(obj as ConnectionException);
        }
    }

    /// <summary>
    /// Despite the setter form, it calls the client's Lookup with s.
    /// </summary>
    public void SetServer(string s)
    {
        try
        {
            context.Target.Lookup(s);
        }
        catch (ConnectionException ex)
        {
            object obj = ex;
            throw new ErrorCodeException((ConnectionException)obj);
        }
    }

    /// <summary>
    /// Virtual so a subclass can intercept. The base version forwards to sink.RecordReceived only
    /// when a sink is set and otherwise drops the call.
    /// </summary>
    public virtual void NotifyRecord(int stageID, string message)
    {
        if (sink != null)
        {
            sink.RecordReceived(stageID, message);
        }
    }

    /// <summary>
    /// Same forwarding for detail events. cancel is passed by value, so a handler cannot change it
    /// for the caller.
    /// </summary>
    public virtual void NotifyDetail(int eventID, string message, int status, string description, bool cancel)
    {
        if (sink != null)
        {
            sink.DetailReceived(eventID, message, status, description, cancel);
        }
    }

    /// <summary>
    /// Parses only when (key2 ^ key1) - 40 is zero. For example, key1 = 8 and key2 = 32 give 8 ^ 32
    /// = 40, so parsing happens, while equal keys give -40 and return default(DateTime). text must
    /// be a string or the cast throws InvalidCastException, and DateTime.Parse throws on null or
    /// unparsable text.
    /// </summary>
    internal static DateTime ParseDate<T0, T1>(T0 text, T1 provider, int key1, int key2) where T0 : class where T1 : IFormatProvider
    {
        if (((key2 ^ key1) - 40) != 0)
        {
            return default(DateTime);
        }
        return DateTime.Parse((string)(object)text, provider);
    }

    /// <summary>
    /// Splits only when key1 and key2 are equal as integers, for example 'A' with 65; otherwise it
    /// returns null. count caps the number of substrings, so 0 yields an empty array and a negative
    /// count throws ArgumentOutOfRangeException. text must be a string or the cast throws.
    /// </summary>
    internal static string[] SplitText<T0>(T0 text, char[] separators, int count, char key1, int key2) where T0 : class
    {
        if ((key1 ^ key2) != 0)
        {
            return null;
        }
        return ((string)(object)text).Split(separators, count);
    }
}
