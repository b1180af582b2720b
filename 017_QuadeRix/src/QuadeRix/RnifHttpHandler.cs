/*
 * Wraps an RnifMessage held in base.U so that an HTTP request can be read, checked for its RNIF
 * version headers and parsed, and so that a reply can be written to the current ASP.NET response.
 * A caller first loads the request, and ReadRequestAndParse does this by calling Load and then
 * ParseRequestHeaders. ParseRequestHeaders then picks the version and response type and hands the
 * headers and body to the message. State shared across calls lives in a LookupEntry.EntryState:
 * Row is the version index, Column is the HTTP status code, buffer holds the raw content cached by
 * LoadMessageDigest, and isActive is the NormalizeCRLF flag. Most public accessors simply forward
 * to a message member, and ApplyConfigProperty exposes further settings by name.
 */
using System;
using MelmeTro;
using System.IO;
using System.Web;

namespace QuadeRix
{
internal sealed class RnifHttpHandler : ExpectSession
{
 /// <summary>
 /// Holds 0 for a synchronous reply and 1 for an asynchronous one, set either from the
 /// x-RN-Response-Type header or by SetResponseType.
 /// </summary>
 private int responseType;

 private HttpRequestReader requestReader;

 /// <summary>
 /// Set only when the first constructor argument is a ProxyBase; otherwise it stays null.
 /// </summary>
 private ProxyBase proxy;

 /// <summary>
 /// ExpectedVersion setting: 0 detects the version from the request headers, 1 forces index 0
 /// (RosettaNet/V01.01) and 2 forces index 1 (RosettaNet/V02.00); any other value makes
 /// ParseRequestHeaders throw 3004.
 /// </summary>
 private int expectedVersion;

 /// <summary>
 /// Row holds the version index, Column the HTTP status code used by SendHttpResponse, buffer the
 /// bytes cached by LoadMessageDigest, and isActive the flag passed to the request reader's Load.
 /// </summary>
 private LookupEntry.EntryState state;

 public RnifHttpHandler(object o, object c) : base(c)
  {
  state = new LookupEntry.EntryState ();
  responseType = 0;
  requestReader = null;
  proxy = null;
  base.U = null;
  expectedVersion = 0;
  requestReader = new HttpRequestReader ();
  base.U = new RnifMessage (c);
  // The first argument is kept as the proxy only if it is a ProxyBase; any other value, including
  // null, is ignored.
  bool p = !(o is ProxyBase);

  if (p == false)
    {
    proxy = (ProxyBase) o;
    }

  // Defaults are version index 1 (V02.00), status 200, an empty digest buffer and NormalizeCRLF
  // off.
  state.Row = 1;

  state.Column = 200;

  state.buffer = SessionBase.emptyBytes as byte [] ;

  state.isActive = false;
  }

 /// <summary>
 /// Most accessors from here through SetVersionLabel forward to a member of the message in base.U
 /// whose name often differs from the accessor's own; for example, GetRetryCount returns
 /// GetEncryptionType. Check the body, not the name, before changing one.
 /// </summary>
 public ElementList GetSigningCertificate ()
  {
  return base.U.GetAttachments();
  }

 public string GetDocumentId ()
  {
  return base.U.GetBusinessAction();
  }

 public int GetRetryCount ()
  {
  return base.U.GetEncryptionType();
  }

 public int GetResponseType ()
  {
  return responseType;
  }

 /// <summary>
 /// Returns the version index: 0 for RosettaNet/V01.01 and 1 for V02.00.
 /// </summary>
 public int GetRnifVersion ()
  {
  return state.Row;
  }

 public string GetContentType ()
  {
  return base.U.GetMimeBoundary() as string;
  }

 public CertificateRecord GetPayload ()
  {
  return base.U.GetDecryptionCertificate() as CertificateRecord;
  }

 public CertificateRecord GetAttachments ()
  {
  return base.U.GetSigningCertificate2() as CertificateRecord;
  }

 public CertificateRecord GetDocument ()
  {
  return base.U.GetSigningCertificate() as CertificateRecord;
  }

 public string GetTimeoutValue ()
  {
  return base.U.GetPreambleText();
  }

 public string GetProcessCode ()
  {
  return base.U.GetDeliveryText();
  }

 public string GenerateKeyParameters ()
  {
  return base.U.GetServiceText() as string;
  }

 public string GetSignatureAlgorithm ()
  {
  return base.U.GetPreambleHeader();
  }

 public string ThrowPendingErrors ()
  {
  return base.U.GetServiceHeaderValue() as string;
  }

 public string GetActionCode ()
  {
  return base.U.GetServiceHeaderName();
  }

 public string GetHashAlgorithm ()
  {
  return base.U.GetServiceContentValue() as string;
  }

 public string GetDigestValue ()
  {
  return base.U.GetDeliveryName();
  }

 public string GetNonce ()
  {
  return base.U.GetDeliveryId();
  }

 public string GetLocale ()
  {
  return base.U.GetDeliveryType() as string;
  }

 public string GetReference ()
  {
  return base.U.GetServiceName();
  }

 public string GetAuthor ()
  {
  return base.U.GetServiceType() as string;
  }

 public bool IsCompressed ()
  {
  return base.U.HasServiceFlag();
  }

 public string GetVersionLabel ()
  {
  return base.U.GetPreambleDate();
  }

 public string GetServiceCode ()
  {
  return base.U.GetPreambleId() as string;
  }

 public bool IsSecure ()
  {
  return base.U.IsPreambleFlag();
  }

 public string GetNotes ()
  {
  return base.U.GetPreambleSubject();
  }

 public string GetKeyName ()
  {
  return base.U.GetPreambleSender();
  }

 public string GetSender ()
  {
  return base.U.GetPreambleReceiver();
  }

 public bool IsValid ()
  {
  return base.U.IsPreambleActive();
  }

 public string GetBillTo ()
  {
  return base.U.GetRecipientName() as string;
  }

 public string GetShipTo ()
  {
  return base.U.GetRecipientList();
  }

 public string GetSubject ()
  {
  return base.U.GetRecipientId() as string;
  }

 public string GetComments ()
  {
  return base.U.GetSenderName() as string;
  }

 public bool HasSignature ()
  {
  return base.U.IsRecipientFlag();
  }

 public string GetContact ()
  {
  return base.U.GetSenderId();
  }

 public string GetSupplier ()
  {
  return base.U.GetSenderAddress() as string;
  }

 public string GetBuyer ()
  {
  return base.U.GetSenderType();
  }

 public string GetDescription ()
  {
  return base.U.GetReceiverAddress();
  }

 public string GetCurrency ()
  {
  return base.U.GetReceiverId() as string;
  }

 public string GetCountryCode ()
  {
  return base.U.GetReceiverType() as string;
  }

 public int GetItemCount ()
  {
  return base.U.GetAttachmentCount();
  }

 public string GetUnitCode ()
  {
  return base.U.GetMessageSubject();
  }

 public string GetPriority ()
  {
  return base.U.GetMessageBody();
  }

 public string GetRegion ()
  {
  return base.U.GetMessageHeader() as string;
  }

 public string GetLabel ()
  {
  return base.U.GetMessageFooter();
  }

 public ElementList GetReceivedDocument ()
  {
  return base.U.GetAttachmentList() as ElementList;
  }

 public bool IsEnabled ()
  {
  return base.U.IsMessageValid();
  }

 public string GetTerminal ()
  {
  return base.U.GetMessageVersion() as string;
  }

 public string GetChannel ()
  {
  return base.U.GetMessageTimestamp() as string;
  }

 public string GetSegment ()
  {
  return base.U.GetMessageStatus() as string;
  }

 public string GetCategory ()
  {
  return base.U.GetMessageOrigin();
  }

 public void SetDocument (ElementList dlCV)
  {
  base.U.SetAttachments(dlCV);
  }

 public void AddSignedElementId (string s)
  {
  base.U.SetBusinessAction(s);
  }

 public void SetRetryCount (int I)
  {
  base.U.SetEncryptionType(I);
  }

 public void SetResponseType (int I)
  {
  bool p;

  // Only 0 (sync) and 1 (async) pass; for example, 2 or -1 throws code 3004 and leaves
  // responseType unchanged.
  p = I >= 0 && I < 2;

  if (p == false)
    {
    throw new ConnectionException (3004, "Invalid response type value.");
    }
  responseType = I;
  }

 public void SetRnifVersion (int I)
  {
  // Accepts only 0 or 1 and updates both the local index and the message, so that the two stay in
  // step.
  bool p = I >= 0 && I < 2;
  if ( p == false)
    {
    throw new ConnectionException (3004, "Invalid RNIF version value.");
    }
  state.Row = I;
  base.U.SetRnifVersion(I);
  }

 public void SetContentType (string s)
  {
  base.U.SetMimeBoundary(s);
  }

 public void SetPayload (CertificateRecord dWPV)
  {
  base.U.SetDecryptionCertificate(dWPV);
  }

 public void SetAttachment (CertificateRecord dWPV)
  {
  base.U.SetSigningCertificate(dWPV);
  }

 public void SetDocumentPart (CertificateRecord dWPV)
  {
  base.U.AddCertificate(dWPV);
  }

 public void GetConfigValue (string s)
  {
  base.U.SetPreambleText(s);
  }

 public void SetProcessCode (string s)
  {
  base.U.SetPreambleElementId(s);
  }

 public void SetSignature (string s)
  {
  base.U.SetPreambleVersionIdentifier(s);
  }

 public void SetTimestamp (string s)
  {
  base.U.SetDeliveryHeaderXml(s);
  }

 public void SetFromRole (string s)
  {
  base.U.SetDateTimeStamp(s);
  }

 public void SetToRole (string s)
  {
  base.U.SetDeliveryHeaderValue(s);
  }

 public void SetActionCode (string s)
  {
  base.U.SetToPartnerId(s);
   }

 public void SetTransactionId (string s)
  {
   base.U.SetDeliverySenderValue(s);
  }

 public void SetDigestValue (string s)
  {
   base.U.SetFromPartnerId(s);
  }

 public void SetNonce (string s)
  {
   base.U.SetTrackingIdentifier(s);
  }

 public void SetLocale (string s)
  {
   base.U.SetTemplatePath(s);
  }

 public void SetReference (string s)
  {
   base.U.SetDirectory(s);
  }

 public void SetCompressed (bool b)
  {
   base.U.SetAffirmation(b);
  }

 public void SetAuthor (string s)
  {
   base.U.SetPreambleDate(s);
  }

 public void SetNotes (string s)
  {
   base.U.SetServiceVersion(s);
  }

 public void SetSecure (bool b)
  {
   base.U.SetPreambleActive(b);
  }

 public void SetKeyName (string s)
  {
   base.U.SetPreambleId(s);
  }

 public void SetSender (string s)
  {
   base.U.SetPreambleSender(s);
  }

 public void SetSubject (string s)
  {
   base.U.SetServiceAddress(s);
  }

 public void SetValid (bool b)
  {
   base.U.SetServiceFlag(b);
  }

 public void SetBillTo (string s)
  {
   base.U.SetServiceName(s);
  }

 public void SetShipTo (string s)
  {
   base.U.SetServiceType(s);
  }

 public void SetComments (string s)
  {
   base.U.SetRecipientName(s);
  }

 public void SetContact (string s)
  {
   base.U.SetRecipientId(s);
  }

 public void SetHasSignature (bool b)
  {
   base.U.SetRecipientFlag(b);
  }

 public void SetSupplier (string s)
  {
   base.U.SetSenderName(s);
  }

 public void SetBuyer (string s)
  {
   base.U.SetSenderId(s);
  }

 public void SetDescription (string s)
  {
   base.U.SetSenderAddress(s);
  }

 public void SetCurrency (string s)
  {
   base.U.SetSenderType(s);
  }

 public void SetCountryCode (string s)
  {
   base.U.SetReceiverAddress(s);
  }

 public void SetUnitCode (string s)
  {
   base.U.SetReceiverId(s);
  }

 public void SetItemCount (int i)
  {
   base.U.SetAttachmentCount(i);
  }

 public void SetPriority (string s)
  {
   base.U.SetMessageSubject(s);
  }

 public void SetRegion (string s)
  {
   base.U.SetMessageBody(s);
  }

 public void SetLabel (string s)
  {
   base.U.SetMessageHeader(s);
  }

 public void SetCategory (string s)
  {
   base.U.SetMessageFooter(s);
  }

 public void SetRequestDocument (ElementList dlCV)
  {
   base.U.SetAttachmentList(dlCV);
  }

 public void SetEnabled (bool b)
  {
   base.U.SetMessageValid(b);
  }

 public void SetTerminal (string s)
  {
   base.U.SetMessageVersion(s);
  }

 public void SetChannel (string s)
  {
   base.U.SetMessageTimestamp(s);
  }

 public void SetSegment (string s)
  {
   base.U.SetMessageStatus(s);
  }

 public void SetVersionLabel (string s)
  {
   base.U.SetMessageOrigin(s);
  }

 public void SetBodyBytes (byte [] data)
  {
   requestReader.SetBody(data);
  }

 public byte [] GetBodyBytes ()
  {
   return requestReader.GetBody() as byte [];
  }

 public void SetRequestBody (ElementList dlCV)
  {
   requestReader.SetParameters(dlCV);
  }

 public ElementList GetRequestDocument ()
  {
   return requestReader.GetParameters() as ElementList;
  }

 public void SetRequestText (string s)
  {
   ElementList al;

   al = new ElementList ();

   // Splits the text into lines in a new ElementList, which then replaces the reader's parameters;
   // GetRequestText joins that list back into text.
   MessageParser2.ParseLines(al, s);

   SetRequestBody (al);
  }

  public string GetRequestText ()
   {
    return MessageParser2.JoinHeaders(GetRequestDocument());
   }

  /// <summary>
  /// Each named setting is read when cc.IsValueRequest() is true and written otherwise; settings with no setter
  /// branch can only be read, and names not matched here go to the base class.
  /// </summary>
  protected internal override string ApplyConfigProperty (OptionSet cc)
   {

   if (cc.Is("AttachmentOutputPath") == true)
    {
    if (cc.IsValueRequest() == true)
     {
       return base.U.GetTemplatePath();
     }
    // Write branches fall through to the final return of an empty string.
    base.U.SetTemplatePath(cc.AsString());
    }
   else if (cc.Is("MessageDigest") == true && cc.IsValueRequest() == true)
    {
    // Read-only. It returns only the bytes cached by LoadMessageDigest, so it decodes the initial
    // empty buffer until that method runs.
    return EncodingHelper.DecodeBytesToText ( state.buffer );
    }
   else if (cc.Is("SignatureAlgorithm") == true)
    {
    if (cc.IsValueRequest() == true)
     {
       return base.U.GetHashAlgorithm();
     }
    base.U.SetHashAlgorithm(cc.AsString());
    }
   else if (cc.Is("NormalizeCRLF") == true)
    {
     if (cc.IsValueRequest() == true)
      {
      return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", state.isActive, 336, 349);
      }
     // The flag is passed to the reader's Load in ReadRequestAndParse, so it must be set before
     // the request is read.
     state.isActive = cc.AsBool();
    }
   else if (cc.Is("ContentIdWithBrackets") == true)
    {
    if (cc.IsValueRequest() == true)
     {
     return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", base.U.IsDeliveryMode(), 153, 148);
     }
    base.U.SetDeliveryMode(cc.AsBool());
    }
   else if (cc.Is("IncludePrologueAndDTD") == true)
    {
    if (cc.IsValueRequest() == true)
     {
     return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", base.U.HasValidHeader(), 465, 476);
     }
    base.U.SetSecureFlag(cc.AsBool());
    }
   else if (cc.Is("TransferredHeaders") == true)
    {
    // TransferredHeaders and TransferredData can only be read; writing either changes nothing and
    // returns an empty string.
    if (cc.IsValueRequest() == true)
     {
      return EdiHelpers.FormatAsString<object>(requestReader.GetContext(), 'Ά', 960);
     }
    }
   else if (cc.Is("TransferredData") == true)
    {
     if (cc.IsValueRequest() == true)
      {
      return EncodingHelper.DecodeBytesToText (requestReader.GetBody());
      }
    }
   else if (cc.Is("HTTPStatusCode") == true)
    {
     if (cc.IsValueRequest() == true)
      {
      return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", state.Column, 894, 883);
      }
     // Stored without a range check and used as the status code by SendHttpResponse.
     state.Column = cc.AsInt();
    }
   else if (cc.Is("GlobalProcessCode") == true)
    {
    if (cc.IsValueRequest() == true)
     {
     return base.U.GetMessageTitle();
     }
    base.U.SetMessageTitle(cc.AsString());
    }
   else if (cc.Is("FromPartnerClassificationCode") == true)
    {
    if (cc.IsValueRequest() == true)
     {
     return base.U.GetDeliveryContent();
     }
    base.U.SetFromPartnerClassification(cc.AsString());
    }
   else if (cc.Is("ToPartnerClassificationCode") == true)
    {
    if (cc.IsValueRequest() == true)
     {
     return base.U.GetAttachmentName();
     }
    base.U.SetToPartnerClassification(cc.AsString());
    }
   else if (cc.Is("TransactionCode") == true)
    {
    if (cc.IsValueRequest() == true)
     {
     return base.U.GetAttachmentType();
     }
    base.U.SetGlobalTransactionCode(cc.AsString());
    }
   else if (cc.Is("TransactionId") == true)
    {
    if (cc.IsValueRequest() == true)
     {
     return base.U.GetAttachmentId();
     }
    base.U.SetTransactionInstanceId(cc.AsString());
    }
   else if (cc.Is("ExpectedVersion") == true)
    {
    if (cc.IsValueRequest() == true)
     {
      return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", expectedVersion, 363, 358);
     }
    // Not checked here; an unsupported value is rejected only when ParseRequestHeaders runs.
    expectedVersion = cc.AsInt();
    }
    else if (cc.Is("AllowDifferentContentType") == true)
    {
     if (cc.IsValueRequest() == true)
      {
      return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", base.U.GetSkipSignatureCheck(), 964, 969);
      }
     base.U.SetSkipSignatureCheck(cc.AsBool());
    }
   else
    {
    // Names not handled above go to the base class, which supplies the return value.
    return base.ApplyConfigProperty(cc);
    }
   return "";
   }

 public void ReadBodyStream (StreamWrapper fCP)
  {

   ByteBuffer5 nb;

   try
    {
     // Reads 4096-byte blocks into a growing buffer until ReadBlock returns zero or less, then
     // stores the whole body; an empty stream gives an empty body.
     nb = new ByteBuffer5 ();
     byte [] bb = new byte [4096];


    int read_bytes ;


     read_bytes = 0;
     while ((read_bytes = fCP.ReadBlock(bb as byte [], 0,
      bb.Length)) > 0)
      {
      nb.AppendRange(bb as byte [], 0, read_bytes);
      }
     SetBodyBytes(nb.ToArray());
    }
   catch (IOException e1)
    {
    // An IOException becomes ConnectionException code 751, carrying text taken from the original
    // exception.
    throw new ConnectionException (751, ConnectionException.GetExceptionText(e1));
    }
 }

 public void ParseRequestHeaders ()
  {
  string str;
  // The reader must already hold a request, otherwise code 3001 is thrown; the message is reset
  // before each parse so that values from an earlier request do not carry over.
  if (requestReader.HasData() == true)
    {
    base.U.ResetState();
    base.U.SetDirectory(requestReader.GetText());
    MultiValueMap ff;
    ff = requestReader.GetContext();

    // With ExpectedVersion 0 the version comes from x-RN-Version: RosettaNet/V01.01 gives 0,
    // RosettaNet/V02.00 gives 1, and any other value throws 3004.
    if (expectedVersion == 0)
     {
     str = ff.GetFirst("x-RN-Version") as string;
     if (str == null || TextHelper2.Matches(str, "", 361, 350) == true)
      {
      // When x-RN-Version is absent or empty, a Content-type that, after EncodeValue, contains
      // both application/x-rosettanet-agent and 1.0 selects version index 0; anything else throws
      // 3003.
      bool b = true;
      object o = ff.GetFirst("Content-type");

      if ( o is string &&
       EncodeStream.GetStringLength((string) o, 503, 448) > 0)
        {
        o = TransferEventsBase.EncodeValue (o as string, 'ʦ', 701);

        if ( ConnectionHandlerBase2.FindTextIndex(o as string, "application/x-rosettanet-agent", 888, 784) >= 0 &&
         ConnectionHandlerBase2.FindTextIndex((string) o, "1.0", 361, 257) >= 0)
         {
         state.Row = 0;
         b = false;
         }

        }
       if (b == true)
        {
        throw new ConnectionException (3003, "Missing x-RN-Version header in HTTP request.");
        }

      }
     else
      {
      if ( TextHelper2.Matches(str, "RosettaNet/V01.01", 159, 168) == true)
       {
       state.Row = 0;
       }
      else if ( TextHelper2.Matches(str, "RosettaNet/V02.00", 429, 410) == true)
       {
       state.Row = 1;
       }
      else
       {
       throw new ConnectionException (3004, "Unknown x-RN-Version header value.");
       }
       }
     }
    else if (expectedVersion == 1)
     {
     state.Row = 0;
     }
    else if (expectedVersion == 2)
     {
     state.Row = 1;
     }
    else
     {
     throw new ConnectionException (3004, "Unknown ExpectedVersion config value.");
     }
    // The message receives the chosen index before it is given the headers and body.
    base.U.SetRnifVersion(state.Row);

    // Only version index 1 requires x-RN-Response-Type: sync gives 0, async gives 1, and a missing
    // or other value throws. For index 0, responseType keeps its previous value.
    if (state.Row == 1)
     {
     str = ff.GetFirst("x-RN-Response-Type") as string;
     if (str == null || TextHelper2.Matches(str, "", 261, 306) == true)
      {
      throw new ConnectionException (3003, "Missing x-RN-Response-Type header in HTTP request.");
      }

     if (TextHelper2.Matches(str, "sync", 883, 836) == true)
      {
      responseType = 0;
      }
     else if (TextHelper2.Matches(str, "async", 662, 673) == true)
      {
      responseType = 1;
      }
     else
      {
      throw new ConnectionException (3004, "Unknown x-RN-Response-Type header value.");
      }
     }
    // The whole header collection, as text, and the raw body go to the message, which then parses
    // them.
    base.U.SetAlgorithmName(requestReader.GetContext().ToString());
    base.U.SetContentBytes(requestReader.GetBody());
    base.U.ParseResponse(true);
    }
   else
    {
    throw new ConnectionException (3001, "Must read HTTP request first.");
    }

  }

 public void LoadMessageDigest ()
  {
    if (requestReader.HasData() == true)
      {
      base.U.ParseRequest();
      // Caches the message's raw content so that the MessageDigest setting can return it as text.
      state.buffer = base.U.GetRawContent() as byte [];
      }
    else
      {
      throw new ConnectionException (3001, "Must read HTTP request first.");
      }
  }

 public void ReadRequestAndParse ()
  {
    // Loading first gives ParseRequestHeaders the data it requires, using the NormalizeCRLF flag.
    requestReader.Load(state.isActive);
    ParseRequestHeaders();
  }

 public string GetRequestHeader (string s)
  {
    // Returns the first value of the named header, or null when that value is not a string.
    return requestReader.GetContext().GetFirst(s) as string;
  }

 public void ResetState ()
  {
    base.U.ResetState();
  }

 public void SendHttpResponse ()
  {
  // Not available for version index 0 (1.1); the message is built before any response output is
  // written.
  if (state.Row == 0 )
   {
   throw new ConnectionException ( SessionBase.CodeAborted, "This method is unavailable for version 1.1.");
   }
  base.U.BuildRequest();

  HttpContext hc;
  object o;
  // Throws 721 when GetCurrentContext yields no HttpContext.
  hc = ContextProvider.GetCurrentContext('ł' , 'Ħ') as HttpContext;
  if (hc == null )
   {
   string st;

   st = "There is no HTTP environment in which to send a response.";
   throw new ConnectionException (721, st );
   }
  o = hc.Response;
  // The status comes from state.Column, which is 200 unless changed through HTTPStatusCode.
  As2Sender.SetStatusCode<HttpResponse>(o as HttpResponse, state.Column, 229, 'ý');

  MessageParser2 n ;

  // Header text from the message is split into name/value pairs, and each pair is added to the
  // response in order.
  n = new MessageParser2 ();
  n.SetText (base.U.GetAlgorithmName());
  n.Parse();

  for (int c = 0; c < n.Count(); c++)
   {
   (o as HttpResponse).AddHeader(n.GetName(c), n.GetValue(c)) ;
   }

  byte [] b;
  // Content-Length is set from the body's byte count before the bytes are written and flushed; for
  // example, a 1500-byte body gives 1500.
  b = base.U.GetContentBytes() as byte [];
  (o as HttpResponse).AddHeader("Content-Length" , MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", b.Length, 23, 26)) ;
  (o as HttpResponse).BinaryWrite(b);
  (o as HttpResponse).Flush();

  // Ends the ASP.NET request right after the flush, so later pipeline stages that produce output
  // are skipped.
  hc.ApplicationInstance.CompleteRequest();

  }

 public void ReservedOperation ()
  {
  object o;

  o = ContextProvider.GetCurrentContext('Ȃ', 'ɦ');
  throw new ConnectionException ( SessionBase.CodeAborted, "Not yet implemented.");
  }

 }
}
