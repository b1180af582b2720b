/*
 * Wraps one MimeMessageWriter as a flat get/set and action API. Almost every property forwards to
 * a single writer member, sometimes through an SmtpSession cast, which can reach a different
 * member than the uncast call. Three indexed lists are handled the same way: attachments are the
 * collection from GetRecipients, recipients the one from GetImages, and headers the one from
 * SmtpSession's GetRecipientList. Setters and actions catch ConnectionException and rethrow it
 * wrapped in ErrorCodeException, while plain getters and list helpers let exceptions pass
 * unwrapped. Callbacks on the On* methods go to an optional ILockWriter sink, and Dispose releases
 * the writer, after which any member that uses it fails on the null field.
 */
using System;
using System.Windows.Forms;
using MelmeTro;
using System.ComponentModel.Design;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Web.UI;
using System.Web;
using System.Data;
using System.IO;
using System.Management;

namespace QuadeRix
{
  /// <summary>
  /// Owns the writer created in its constructor and implements ILogWriter through the virtual On*
  /// methods, which relay to the sink when one is set.
  /// </summary>
  class MailClient3 : ILogWriter, IDisposable
  {
  #region Constructors and Destructors

    /// <summary>
    /// Chains to the main constructor with no sink, so callbacks are dropped until SetEventSink
    /// supplies one; the cast only gives the null literal a type.
    /// </summary>
    public MailClient3() : this( (ILockWriter) null )
    {
    }

    /// <summary>
    /// Created in the constructor and set back to null by Dispose. It also stays null if creating
    /// the writer throws ConnectionException, because that exception is swallowed.
    /// </summary>
    private MimeMessageWriter messageWriter = null;
    /// <summary>
    /// Optional receiver of relayed callbacks; every On* method checks it for null first, so a
    /// missing sink silently drops events.
    /// </summary>
    private ILockWriter eventSink = null;


    /// <summary>
    /// Stores the sink, builds the writer and then writes a fixed set of starting values into it.
    /// </summary>
    public MailClient3(ILockWriter a)
    {
      // Assigned before the writer exists, so any callback the writer raises while being set up
      // already finds the sink.
      eventSink = a;
      // A ConnectionException from any step is swallowed. The defaults after the failing step are
      // then left unset, and if the writer's constructor itself fails the field stays null.
      try
      {
        // The writer receives this object twice, so it can call back into this instance.
        messageWriter = new MimeMessageWriter(this, this);
        // Phase is the member SetAuthMethod writes, so the starting auth value is 0, which
        // GetAuthMethodName reports as USER_PASSWORD if GetAuthMethod reads the same state.
        messageWriter.SetPhase( 0 );
        // SetUsername writes this same BCC member, so the username starts empty.
        messageWriter.SetBccAddress( String.Empty );
        // SetPassword writes the CC member, so the password starts empty.
        messageWriter.SetCcAddress( String.Empty );
        // SetLocalHost writes the return-receipt member, so it starts empty.
        messageWriter.SetReturnReceipt( String.Empty );
        // SetCharset writes the From member, so the charset starts empty.
        messageWriter.SetFrom( String.Empty );
        // Importance 0 matches ImportanceUnspecified, so GetImportanceName starts at
        // "UNSPECIFIED".
        messageWriter.SetImportance( 0 );
        ((SmtpSession) messageWriter).SetHeaderTextChecked( String.Empty );
        // SetOrganization writes this content-text member.
        messageWriter.SetContentText( String.Empty );
        // SetContentType uses this uncast SetToAddress, while SetDisposition uses the SmtpSession
        // one cleared two lines below; both are emptied because the two calls can resolve to
        // different members.
        messageWriter.SetToAddress( String.Empty );
        // SetHtmlBody writes this flag, so a fresh client behaves as if SetHtmlBody(true) had been
        // called.
        messageWriter.SetBypassHtmlConverter( true );
        // Priority 0 matches PriorityUnspecified, so GetMessagePriorityName starts at
        // "UNSPECIFIED".
        messageWriter.SetPriority( 0 );
        // SetSubjectPrefix writes this disposition-to member.
        messageWriter.SetDispositionTo( String.Empty );
        ((SmtpSession) messageWriter).SetReplyTo( String.Empty );
        ((SmtpSession) messageWriter).SetToAddress( String.Empty );
        // Sensitivity 0 is reported by GetSensitivityName as "UNSPECIFIED".
        messageWriter.SetSensitivity( 0 );
        // SetComments writes this subject member.
        messageWriter.SetSubject( String.Empty );
        // SetTimeout writes the same member, so GetTimeout starts at 60 unless the writer changes
        // the value it reports.
        messageWriter.SetTimeout( 60 );
      }
      catch (ConnectionException) { }
    }

    /// <summary>
    /// Can be called more than once, because the null check makes every later call a no-op.
    /// </summary>
    public void Dispose()
    {
      // Also covers a writer that was never created because its constructor threw.
      if (messageWriter != null)
      {
        messageWriter.Dispose();
        // Clearing the field makes repeat Dispose calls harmless; every other member then fails on
        // the null field.
        messageWriter = null;
      }
    }
  #endregion
#region Custom Code

    /// <summary>
    /// Replaces the sink at any time; passing null stops all relaying from the On* methods.
    /// </summary>
    public void SetEventSink(ILockWriter a)
    {
      eventSink = a;
    }


    /// <summary>
    /// The auth codes are not contiguous (0, 1, 2, 4, 6, 7). SetAuthMethodName therefore maps names
    /// to positions 0 to 5 and converts each position to one of these constants.
    /// </summary>
    public const int UserPasswordAuth  = 0;
    public const int CramMd5Auth       = 1;
    public const int NtlmAuth          = 2;
    public const int SaslPlainAuth     = 4;
    public const int KerberosAuth      = 6;
    public const int OAuth2Auth        = 7;
    /// <summary>
    /// These match the case values in GetFirewallTypeName and SetFirewallTypeName.
    /// </summary>
    public const int FirewallNone      = 0;
    public const int FirewallTunnel    = 1;
    public const int FirewallSocks4    = 2;
    public const int FirewallSocks5    = 3;
    /// <summary>
    /// These match the case values in GetImportanceName and SetImportanceName.
    /// </summary>
    public const int ImportanceUnspecified = 0;
    public const int ImportanceHigh    = 1;
    public const int ImportanceNormal  = 2;
    public const int ImportanceLow     = 3;
    /// <summary>
    /// These match the case values in GetMessagePriorityName and SetMessagePriorityName.
    /// </summary>
    public const int PriorityUnspecified = 0;
    public const int PriorityNormal    = 1;
    public const int PriorityUrgent    = 2;
    public const int PriorityNonUrgent = 3;


    /// <summary>
    /// Attachments live in the collection from the writer's GetRecipients. Removal by index is left
    /// to BusException.RemoveItemAt, and out-of-range indices are handled there, not wrapped here.
    /// </summary>
    public void RemoveAttachment(int a)
    {
      BusException.RemoveItemAt((messageWriter.GetRecipients()),(int) a, (char) 369, (char) 311);
    }

    /// <summary>
    /// Empties the attachment collection through ListClearer; the recipient and header lists are
    /// separate collections and are not touched.
    /// </summary>
    public void ClearAttachments()
    {
      ListClearer.ClearList((messageWriter.GetRecipients()), (char) 82, (char) 1);
    }

    /// <summary>
    /// Hands a default Attachment and the attachment collection to SessionHandler.CollectState,
    /// which adds it; the new entry's fields are then set by index.
    /// </summary>
    public void AddAttachment()
    {
      SessionHandler.CollectState((messageWriter.GetRecipients()), (object) new Attachment(), 233, 140);
    }


    /// <summary>
    /// Same as the parameterless form, but the Attachment is built from one string.
    /// </summary>
    public void AddAttachment( string a )
    {
      SessionHandler.CollectState((messageWriter.GetRecipients()), (object) new Attachment((string) a), 601, 572);
    }


    /// <summary>
    /// Same as the parameterless form, but the Attachment is built from two strings.
    /// </summary>
    public void AddAttachment( string a, string d )
    {
      SessionHandler.CollectState((messageWriter.GetRecipients()), (object) new Attachment((string) a, (string) d), 1001, 908);
    }


    /// <summary>
    /// The Stream is converted to StreamWrapper by an explicit cast before the Attachment is built,
    /// so it must be something that cast accepts.
    /// </summary>
    public void AddAttachment( string a, Stream d )
    {
      SessionHandler.CollectState((messageWriter.GetRecipients()), (object) new Attachment((string) a, (StreamWrapper) d), 164, 193);
    }


    /// <summary>
    /// Same as the two-argument stream form, with a third string passed to the Attachment
    /// constructor.
    /// </summary>
    public void AddAttachment( string a, Stream d, string m )
    {
      SessionHandler.CollectState((messageWriter.GetRecipients()), (object) new Attachment((string) a, (StreamWrapper) d, (string) m), 502, 403);
    }


    /// <summary>
    /// The count comes from Pop3Connection.CountItems over the same collection the other attachment
    /// methods index into.
    /// </summary>
    public int GetAttachmentCount()
    {
      int a = Pop3Connection.CountItems((messageWriter.GetRecipients()), (short) 44, (char) 96);
      return a;
    }

    /// <summary>
    /// Returns the item's IsDirty2 value as a string; a non-string value gives null rather than an
    /// exception.
    /// </summary>
    public string GetAttachmentName( int a )
    {
      object d = ((Attachment) ListItemGetter.GetItem((messageWriter.GetRecipients()),a, (char) 780, 829)).IsDirty2();
      return (d as string);
    }

    /// <summary>
    /// Writes the attachment's SetContentId, the member GetAttachmentName is not shown reading.
    /// </summary>
    public void SetAttachmentName( int a, string d)
    {
      try
      {
        ((Attachment) ListItemGetter.GetItem((messageWriter.GetRecipients()),a, (char) 717, 764)).SetContentId((string) d);
      }
      catch (ConnectionException n)
      {
        throw new ErrorCodeException((ConnectionException) n);
      }
    }

    /// <summary>
    /// Casts the item's GetAttachmentInfo result to Stream, which throws InvalidCastException if
    /// that value is not a Stream.
    /// </summary>
    public Stream GetAttachmentData( int a )
    {
      IDisposable d = (Stream) ((Attachment) ListItemGetter.GetItem((messageWriter.GetRecipients()),a, (char) 809, 792)).GetAttachmentInfo();
      return (Stream) d;
    }

    /// <summary>
    /// The stream goes through the same StreamWrapper cast as AddAttachment before being stored on
    /// the item.
    /// </summary>
    public void SetAttachmentData( int a, Stream d)
    {
      try
      {
        ((Attachment) ListItemGetter.GetItem((messageWriter.GetRecipients()),a, (char) 892, 845)).SetAttachmentInfo((StreamWrapper) d);
      }
      catch (ConnectionException n)
      {
        throw new ErrorCodeException((ConnectionException) n);
      }
    }

    /// <summary>
    /// Converts the GetFrameworkLabel result with a hard cast through object, so a non-null value
    /// that is not a string throws instead of returning null.
    /// </summary>
    public string GetAttachmentText( int a )
    {
      IEnumerable<Char> d = ((Attachment) ListItemGetter.GetItem((messageWriter.GetRecipients()),a, (char) 869, 852)).GetFrameworkLabel();
      return (string) (object) d;
    }

    /// <summary>
    /// Writes the attachment's SetName.
    /// </summary>
    public void SetAttachmentText( int a, string d)
    {
      try
      {
        ((Attachment) ListItemGetter.GetItem((messageWriter.GetRecipients()),a, (char) 383, 334)).SetName((string) d);
      }
      catch (ConnectionException n)
      {
        throw new ErrorCodeException((ConnectionException) n);
      }
    }


    /// <summary>
    /// Returns the writer's GetAttachments value as the raw auth code, with no range check.
    /// </summary>
    public int GetAuthMethod()
    {
      int a = messageWriter.GetAttachments();
      return a;
    }


    /// <summary>
    /// Turns the code from GetAuthMethod into its name. For example 4 gives "SASLPLAIN", while 3 or
    /// 5 have no case and throw.
    /// </summary>
    public string GetAuthMethodName()
    {
      try
      {
        int a = GetAuthMethod();
        switch (a)
        {
          case UserPasswordAuth:
            return ("USER_PASSWORD") as string;
          case CramMd5Auth:
            return ("CRAMMD5") as string;
          case NtlmAuth:
            return ("NTLM") as string;
          case SaslPlainAuth:
            return ("SASLPLAIN") as string;
          case KerberosAuth:
            return ("KERBEROS") as string;
          case OAuth2Auth:
            return ("XOAUTH2") as string;
          default:
          // This exception is caught by the method's own handler below, so callers see
          // ErrorCodeException, not ConnectionException.
          throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object) a, "' is invalid.", 395, 491));
        }
      }
      catch (ConnectionException d)
      {
        throw new ErrorCodeException((ConnectionException) d);
      }
    }
    /// <summary>
    /// Stores the code through the writer's SetPhase without validation; any int is passed on.
    /// </summary>
    public void SetAuthMethod( int a)
    {
      try
      {
        messageWriter.SetPhase((int) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }


    /// <summary>
    /// Accepts the names GetAuthMethodName returns and stores the matching constant; null and
    /// unknown names end as ErrorCodeException.
    /// </summary>
    public void SetAuthMethodName( string a)
    {
      try
      {
        if (a == null)
          throw new ConnectionException("The Enum string value can't be null.");
        // The text is normalised by EnumParser.TrimText before lookup, but error messages still
        // quote the original argument.
        object n = (string)EnumParser.TrimText((string)a, (int) 496, (int) 505);
        // The name table is static and shared by every instance; it is built on the first call and
        // reused afterwards.
        if (LookupTables.LookupTable330 == null)
        {
          // Capacity 6 matches the six names added below.
          Dictionary<string, int> s = new Dictionary<string, int>(6);
          s.Add("USER_PASSWORD", 0);
          s.Add("CRAMMD5", 1);
          s.Add("NTLM", 2);
          // The values are table positions, not auth codes: "SASLPLAIN" maps to 3, and the switch
          // turns 3 into SaslPlainAuth, which is 4.
          s.Add("SASLPLAIN", 3);
          s.Add("KERBEROS", 4);
          s.Add("XOAUTH2", 5);
          LookupTables.LookupTable330 = s;
        }
        int p;
        // Uses the Dictionary's default string comparer, so matching is exact and case-sensitive
        // on the trimmed text.
        if ((string) n != null && LookupTables.LookupTable330.TryGetValue((string) n, out p))
        {
          // Every position the table can return (0 to 5) has a case, so a successful lookup always
          // calls SetAuthMethod.
          switch (p)
          {
            case 0:
              SetAuthMethod( UserPasswordAuth );
              break;
            case 1:
              SetAuthMethod( CramMd5Auth );
              break;
            case 2:
              SetAuthMethod( NtlmAuth );
              break;
            case 3:
              SetAuthMethod( SaslPlainAuth );
              break;
            case 4:
              SetAuthMethod( KerberosAuth );
              break;
            case 5:
              SetAuthMethod( OAuth2Auth );
              break;
          }
        }
        else
          throw new ConnectionException(TransferPump.ReplaceText("The Enum string value '", a, "' is invalid.", (char) 22, (char) 29));
      }
      catch (ConnectionException d)
      {
        throw new ErrorCodeException((ConnectionException) d);
      }
    }


    /// <summary>
    /// Reads the BCC member that SetUsername writes, with a hard cast, so a non-string value
    /// throws.
    /// </summary>
    public string GetUsername()
    {
      IEquatable<string> a = messageWriter.GetBccAddress();
      return (string) (object) a;
    }


    /// <summary>
    /// Writes the BCC member, which the constructor set to empty.
    /// </summary>
    public void SetUsername( string a)
    {
      try
      {
        messageWriter.SetBccAddress((string) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }


    /// <summary>
    /// Reads the CC member with "as", so a non-string value comes back as null.
    /// </summary>
    public string GetPassword()
    {
      IComparable a = messageWriter.GetCcAddress();
      return (a as string);
    }


    /// <summary>
    /// Writes the CC member, which the constructor set to empty.
    /// </summary>
    public void SetPassword( string a)
    {
      try
      {
        messageWriter.SetCcAddress((string) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }


    /// <summary>
    /// Writes the writer's host name; GetReplyTo reads GetHostName, and there is no separate host
    /// getter.
    /// </summary>
    public void SetServerHost( string a)
    {
      try
      {
        messageWriter.SetHostName((string) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }


    /// <summary>
    /// Reads the SSL flag straight from the writer; not wrapped, so exceptions pass through as they
    /// are.
    /// </summary>
    public bool GetUseSsl()
    {
      bool a = messageWriter.GetUseSsl();
      return a;
    }


    /// <summary>
    /// Stores the SSL flag; a ConnectionException is wrapped.
    /// </summary>
    public void SetUseSsl( bool a)
    {
      try
      {
        messageWriter.SetUseSsl((bool) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }


    /// <summary>
    /// Reads the return-receipt member that SetLocalHost writes, with a hard cast through object.
    /// </summary>
    public string GetLocalHost()
    {
      IConvertible a = messageWriter.GetReturnReceipt();
      return (string) (object) a;
    }


    /// <summary>
    /// Writes the return-receipt member, which the constructor set to empty.
    /// </summary>
    public void SetLocalHost( string a)
    {
      try
      {
        messageWriter.SetReturnReceipt((string) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }


    /// <summary>
    /// Replaces the writer's firewall settings with a fresh FirewallSettings. Every firewall
    /// accessor below goes through GetFirewall, so all of them see the new object afterwards.
    /// </summary>
    public void ResetOptions()
    {
      try
      {
        messageWriter.SetFirewall((FirewallSettings) new FirewallSettings());
      }
      catch (ConnectionException d)
      {
        throw new ErrorCodeException((ConnectionException) d);
      }
    }


    /// <summary>
    /// Reads GetFrameworkLabel on the current firewall settings object.
    /// </summary>
    public bool GetFirewallEnabled()
    {
      bool a = messageWriter.GetFirewall().GetFrameworkLabel();
      return a;
    }


    /// <summary>
    /// Writes SetAutoDetect on the current firewall settings object.
    /// </summary>
    public void SetFirewallEnabled( bool a)
    {
      try
      {
        messageWriter.GetFirewall().SetAutoDetect((bool) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }


    /// <summary>
    /// Returns the raw firewall type code with no range check.
    /// </summary>
    public int GetFirewallType()
    {
      int a = messageWriter.GetFirewall().GetFirewallType();
      return a;
    }


    /// <summary>
    /// Maps codes 0 to 3 to names, for example 2 gives "SOCKS4"; any other code throws, and the
    /// method's own handler wraps it in ErrorCodeException.
    /// </summary>
    public string GetFirewallTypeName()
    {
      try
      {
        int a = GetFirewallType();
        switch (a)
        {
          case 0:
            return ("NONE") as string;
          case 1:
            return ("TUNNEL") as string;
          case 2:
            return ("SOCKS4") as string;
          case 3:
            return ("SOCKS5") as string;
          default:
          throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object) a, "' is invalid.", 1, 97));
        }
      }
      catch (ConnectionException d)
      {
        throw new ErrorCodeException((ConnectionException) d);
      }
    }
    /// <summary>
    /// Passes any int to the firewall settings; only the name-based setter limits values to 0 to 3.
    /// </summary>
    public void SetFirewallType( int a)
    {
      try
      {
        messageWriter.GetFirewall().SetFirewallType((int) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }


    /// <summary>
    /// Names are tested in order with SendFileOpBase.AreEqual, so matching follows that helper's
    /// rules; the first match sets codes 0 to 3.
    /// </summary>
    public void SetFirewallTypeName( string a)
    {
      try
      {
        if (a == null)
          throw new ConnectionException("The Enum string value can't be null.");
        object n = (string)EnumParser.TrimText((string)a, (int) 821, (int) 828);
        // A null result from TrimText fails this type test and is reported as an invalid value.
        if (n is string)
        {
          if (MelmeTro.PortOps.SendFileOpBase.AreEqual((string) n,"NONE", (char) 384, (char) 445))
            SetFirewallType( 0 );
          else if (MelmeTro.PortOps.SendFileOpBase.AreEqual((string) n,"TUNNEL", (char) 819, (char) 782))
            SetFirewallType( 1 );
          else if (MelmeTro.PortOps.SendFileOpBase.AreEqual((string) n,"SOCKS4", (char) 435, (char) 398))
            SetFirewallType( 2 );
          else if (MelmeTro.PortOps.SendFileOpBase.AreEqual((string) n,"SOCKS5", (char) 388, (char) 441))
            SetFirewallType( 3 );
          else
          throw new ConnectionException("The Enum string value '"+a+"' is invalid.");
        }
        else
          throw new ConnectionException("The Enum string value '"+a+"' is invalid.");
      }
      catch (ConnectionException d)
      {
        throw new ErrorCodeException((ConnectionException) d);
      }
    }
    /// <summary>
    /// Hard cast through object: a non-string host throws InvalidCastException.
    /// </summary>
    public string GetFirewallHost()
    {
      IEnumerable a = messageWriter.GetFirewall().GetHost();
      return (string) (object) a;
    }
    /// <summary>
    /// Writes the host on the current firewall settings; ResetOptions discards it.
    /// </summary>
    public void SetFirewallHost( string a)
    {
      try
      {
        messageWriter.GetFirewall().SetHost((string) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }
    /// <summary>
    /// Reads the firewall settings' GetPassword, the same member SetFirewallUser writes.
    /// </summary>
    public string GetFirewallUser()
    {
      IComparable<string> a = messageWriter.GetFirewall().GetPassword();
      return (a as string);
    }
    /// <summary>
    /// Writes the firewall settings' SetPassword.
    /// </summary>
    public void SetFirewallUser( string a)
    {
      try
      {
        messageWriter.GetFirewall().SetPassword((string) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }
    /// <summary>
    /// Returns the port as stored, with no range check.
    /// </summary>
    public int GetFirewallPort()
    {
      int a = messageWriter.GetFirewall().GetPort();
      return a;
    }
    /// <summary>
    /// Stores any int as the port; range checks, if any, happen inside the firewall settings.
    /// </summary>
    public void SetFirewallPort( int a)
    {
      try
      {
        messageWriter.GetFirewall().SetPort((int) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }
    /// <summary>
    /// Reads the firewall settings' GetUser, the same member SetFirewallPassword writes.
    /// </summary>
    public string GetFirewallPassword()
    {
      IConvertible a = messageWriter.GetFirewall().GetUser();
      return (string) (object) a;
    }
    /// <summary>
    /// Writes the firewall settings' SetUser.
    /// </summary>
    public void SetFirewallPassword( string a)
    {
      try
      {
        messageWriter.GetFirewall().SetUser((string) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }
    /// <summary>
    /// Reads the From member, which SetCharset writes and the constructor empties.
    /// </summary>
    public string GetCharset()
    {
      IComparable<string> a = messageWriter.GetFrom();
      return (string) (object) a;
    }
    /// <summary>
    /// Writes the From member.
    /// </summary>
    public void SetCharset( string a)
    {
      try
      {
        messageWriter.SetFrom((string) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }
    /// <summary>
    /// Reads the writer's GetStatus with a hard cast.
    /// </summary>
    public string GetLocale()
    {
      IComparable a = messageWriter.GetStatus();
      return (string) (object) a;
    }
    /// <summary>
    /// Writes the uncast SetPassword; SetPreamble calls SetPassword through the SmtpSession cast,
    /// which can resolve to a different member.
    /// </summary>
    public void SetLocale( string a)
    {
      try
      {
        messageWriter.SetPassword((string) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }
    /// <summary>
    /// Returns SmtpSession's IsIdle result as is.
    /// </summary>
    public bool IsConnected()
    {
      bool a = ((SmtpSession) messageWriter).IsIdle();
      return a;
    }
    /// <summary>
    /// Recipients live in the collection from the writer's GetImages, separate from attachments and
    /// headers.
    /// </summary>
    public void RemoveRecipient( int a)
    {
      BusException.RemoveItemAt((messageWriter.GetImages()),(int) a, (char) 22, (char) 80);
    }
    /// <summary>
    /// Empties only the recipient collection.
    /// </summary>
    public void ClearRecipients()
    {
      ListClearer.ClearList((messageWriter.GetImages()), (char) 733, (char) 654);
    }
    /// <summary>
    /// Adds a default ConnectionSettings13 entry through SessionHandler.CollectState.
    /// </summary>
    public void AddRecipient()
    {
      SessionHandler.CollectState((messageWriter.GetImages()), (object) new ConnectionSettings13(), 570, 607);
    }
    /// <summary>
    /// Adds a ConnectionSettings13 built from the given string.
    /// </summary>
    public void AddRecipient( string a)
    {
      SessionHandler.CollectState((messageWriter.GetImages()), (object) new ConnectionSettings13((string) a), 959, 986);
    }
    /// <summary>
    /// Counts the entries in the GetImages collection.
    /// </summary>
    public int GetRecipientCount()
    {
      int a = Pop3Connection.CountItems((messageWriter.GetImages()), (short) 748, (char) 672);
      return a;
    }
    /// <summary>
    /// Reads the entry's GetName, returned with "as", so a non-string value gives null.
    /// </summary>
    public string GetRecipientAddress( int a)
    {
      object d = ((ConnectionSettings13) ListItemGetter.GetItem((messageWriter.GetImages()),a, (char) 429, 412)).GetName();
      return (d as string);
    }
    /// <summary>
    /// Writes the entry's SetThird.
    /// </summary>
    public void SetRecipientAddress( int a, string d)
    {
      try
      {
        ((ConnectionSettings13) ListItemGetter.GetItem((messageWriter.GetImages()),a, (char) 434, 387)).SetThird((string) d);
      }
      catch (ConnectionException n)
      {
        throw new ErrorCodeException((ConnectionException) n);
      }
    }
    /// <summary>
    /// Reads the entry's GetSecond, the member SetRecipientName writes.
    /// </summary>
    public string GetRecipientName( int a)
    {
      IConvertible d = ((ConnectionSettings13) ListItemGetter.GetItem((messageWriter.GetImages()),a, (char) 62, 15)).GetSecond();
      return (d as string);
    }
    /// <summary>
    /// Writes the entry's SetSecond.
    /// </summary>
    public void SetRecipientName( int a, string d)
    {
      try
      {
        ((ConnectionSettings13) ListItemGetter.GetItem((messageWriter.GetImages()),a, (char) 508, 461)).SetSecond((string) d);
      }
      catch (ConnectionException n)
      {
        throw new ErrorCodeException((ConnectionException) n);
      }
    }
    /// <summary>
    /// Reads GetOsMajorVersion with a hard cast, so a non-string value throws.
    /// </summary>
    public string GetRecipientEmail( int a)
    {
      IEnumerable d = ((ConnectionSettings13) ListItemGetter.GetItem((messageWriter.GetImages()),a, (char) 339, 354)).GetOsMajorVersion();
      return (string) (object) d;
    }
    /// <summary>
    /// Writes the entry's SetBaseName.
    /// </summary>
    public void SetRecipientEmail( int a, string d)
    {
      try
      {
        ((ConnectionSettings13) ListItemGetter.GetItem((messageWriter.GetImages()),a, (char) 88, 105)).SetBaseName((string) d);
      }
      catch (ConnectionException n)
      {
        throw new ErrorCodeException((ConnectionException) n);
      }
    }
    /// <summary>
    /// Returns the raw importance code; the constructor starts it at 0.
    /// </summary>
    public int GetImportance()
    {
      int a = messageWriter.GetImportance();
      return a;
    }
    /// <summary>
    /// Maps codes 0 to 3 to names, for example 1 gives "HIGH"; other codes become an
    /// ErrorCodeException.
    /// </summary>
    public string GetImportanceName()
    {
      try
      {
        int a = GetImportance();
        switch (a)
        {
          case 0:
            return ("UNSPECIFIED") as string;
          case 1:
            return ("HIGH") as string;
          case 2:
            return ("NORMAL") as string;
          case 3:
            return ("LOW") as string;
          default:
          throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object) a, "' is invalid.", 97, 1));
        }
      }
      catch (ConnectionException d)
      {
        throw new ErrorCodeException((ConnectionException) d);
      }
    }
    /// <summary>
    /// Any int is forwarded; only SetImportanceName limits values to 0 to 3.
    /// </summary>
    public void SetImportance( int a)
    {
      try
      {
        messageWriter.SetImportance((int) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }
    /// <summary>
    /// Compares the trimmed text against the four names in order; for example "LOW" stores 3.
    /// </summary>
    public void SetImportanceName( string a)
    {
      try
      {
        if (a == null)
          throw new ConnectionException("The Enum string value can't be null.");
        object n = (string)EnumParser.TrimText((string)a, (int) 1021, (int) 1012);
        if (n is string)
        {
          if (MelmeTro.PortOps.SendFileOpBase.AreEqual((string) n,"UNSPECIFIED", (char) 523, (char) 566))
            SetImportance( 0 );
          else if (MelmeTro.PortOps.SendFileOpBase.AreEqual((string) n,"HIGH", (char) 543, (char) 546))
            SetImportance( 1 );
          else if (MelmeTro.PortOps.SendFileOpBase.AreEqual((string) n,"NORMAL", (char) 54, (char) 11))
            SetImportance( 2 );
          else if (MelmeTro.PortOps.SendFileOpBase.AreEqual((string) n,"LOW", (char) 312, (char) 261))
            SetImportance( 3 );
          else
          throw new ConnectionException("The Enum string value '"+a+"' is invalid.");
        }
        else
          throw new ConnectionException("The Enum string value '"+a+"' is invalid.");
      }
      catch (ConnectionException d)
      {
        throw new ErrorCodeException((ConnectionException) d);
      }
    }
    /// <summary>
    /// Returns the writer's GetResponseText with a hard cast through object.
    /// </summary>
    public string GetSubject()
    {
      ICloneable a = messageWriter.GetResponseText();
      return (string) (object) a;
    }
    /// <summary>
    /// Returns the writer's GetLocalHost with "as", so a non-string value gives null.
    /// </summary>
    public string GetBody()
    {
      object a = messageWriter.GetLocalHost();
      return (a as string);
    }
    /// <summary>
    /// Writes through the writer's SetLocalHost.
    /// </summary>
    public void SetSubject( string a)
    {
      try
      {
        messageWriter.SetLocalHost((string) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }
    /// <summary>
    /// Returns the writer's GetConnectionState value as an int.
    /// </summary>
    public int GetMessageSize()
    {
      int a = messageWriter.GetConnectionState();
      return a;
    }
    /// <summary>
    /// Writes SmtpSession's SetTimeout5 with no range check.
    /// </summary>
    public void SetHeaderLimit( int a)
    {
      try
      {
        ((SmtpSession)messageWriter).SetTimeout5((int) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }
    /// <summary>
    /// Returns GetHostName, which SetServerHost writes, with a hard cast.
    /// </summary>
    public string GetReplyTo()
    {
      object a = messageWriter.GetHostName();
      return (string) a;
    }
    /// <summary>
    /// Writes SmtpSession's SetHeaderTextChecked, a member the constructor also empties.
    /// </summary>
    public void SetReplyTo( string a)
    {
      try
      {
        ((SmtpSession)messageWriter).SetHeaderTextChecked((string) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }
    /// <summary>
    /// Returns the writer's GetDate with "as", so a non-string value gives null.
    /// </summary>
    public string GetSender()
    {
      IEnumerable<Char> a = messageWriter.GetDate();
      return (a as string);
    }
    /// <summary>
    /// Writes the writer's SetDate.
    /// </summary>
    public void SetSender( string a)
    {
      try
      {
        messageWriter.SetDate((string) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }
    /// <summary>
    /// Returns whatever the writer's ClearStatus call yields, cast to string.
    /// </summary>
    public string GetOrganization()
    {
      IConvertible a = messageWriter.ClearStatus();
      return (string) (object) a;
    }
    /// <summary>
    /// Writes the content-text member, which the constructor set to empty.
    /// </summary>
    public void SetOrganization( string a)
    {
      try
      {
        messageWriter.SetContentText((string) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }
    /// <summary>
    /// Returns the writer's message id with a hard cast.
    /// </summary>
    public string GetMessageId()
    {
      IEnumerable<Char> a = messageWriter.GetMessageId();
      return (string) (object) a;
    }
    /// <summary>
    /// Passes the id to the writer unchanged.
    /// </summary>
    public void SetMessageId( string a)
    {
      try
      {
        messageWriter.SetMessageId((string) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }
    /// <summary>
    /// Headers live in the collection from SmtpSession's GetRecipientList, reached through the
    /// cast.
    /// </summary>
    public void RemoveHeader( int a)
    {
      BusException.RemoveItemAt((((SmtpSession)messageWriter).GetRecipientList()),(int) a, (char) 455, (char) 385);
    }
    /// <summary>
    /// Empties only the header collection.
    /// </summary>
    public void ClearHeaders()
    {
      ListClearer.ClearList((((SmtpSession)messageWriter).GetRecipientList()), (char) 546, (char) 625);
    }
    /// <summary>
    /// Adds a default DisplayText entry through SessionHandler.CollectState.
    /// </summary>
    public void AddHeader()
    {
      SessionHandler.CollectState((((SmtpSession)messageWriter).GetRecipientList()), (object) new DisplayText(), 531, 630);
    }
    /// <summary>
    /// Adds a DisplayText built from one string.
    /// </summary>
    public void AddHeader( string a)
    {
      SessionHandler.CollectState((((SmtpSession)messageWriter).GetRecipientList()), (object) new DisplayText((string) a), 863, 826);
    }
    /// <summary>
    /// Adds a DisplayText built from a string and an int.
    /// </summary>
    public void AddHeader( string a, int d)
    {
      SessionHandler.CollectState((((SmtpSession)messageWriter).GetRecipientList()), (object) new DisplayText((string) a, (int) d), 498, 407);
    }
    /// <summary>
    /// Counts the entries in the header collection.
    /// </summary>
    public int GetHeaderCount()
    {
      int a = Pop3Connection.CountItems((((SmtpSession)messageWriter).GetRecipientList()), (short) 560, (char) 636);
      return a;
    }
    /// <summary>
    /// Reads the entry's GetFragment, the member SetHeaderName writes.
    /// </summary>
    public string GetHeaderName( int a)
    {
      IComparable<string> d = ((DisplayText) ListItemGetter.GetItem((((SmtpSession)messageWriter).GetRecipientList()),a, (char) 642, 691)).GetFragment();
      return (string) (object) d;
    }
    /// <summary>
    /// Writes the entry's SetFragment.
    /// </summary>
    public void SetHeaderName( int a, string d)
    {
      try
      {
        ((DisplayText) ListItemGetter.GetItem((((SmtpSession)messageWriter).GetRecipientList()),a, (char) 13, 60)).SetFragment((string) d);
      }
      catch (ConnectionException n)
      {
        throw new ErrorCodeException((ConnectionException) n);
      }
    }
    /// <summary>
    /// Reads the entry's GetValue, the member SetHeaderValue writes.
    /// </summary>
    public string GetHeaderValue( int a)
    {
      IEquatable<string> d = ((DisplayText) ListItemGetter.GetItem((((SmtpSession)messageWriter).GetRecipientList()),a, (char) 755, 706)).GetValue();
      return (string) (object) d;
    }
    /// <summary>
    /// Writes the entry's SetValue.
    /// </summary>
    public void SetHeaderValue( int a, string d)
    {
      try
      {
        ((DisplayText) ListItemGetter.GetItem((((SmtpSession)messageWriter).GetRecipientList()),a, (char) 1019, 970)).SetValue((string) d);
      }
      catch (ConnectionException n)
      {
        throw new ErrorCodeException((ConnectionException) n);
      }
    }
    /// <summary>
    /// Reads the entry's GetSeparator, the member SetHeaderText writes.
    /// </summary>
    public string GetHeaderText( int a)
    {
      IEnumerable<Char> d = ((DisplayText) ListItemGetter.GetItem((((SmtpSession)messageWriter).GetRecipientList()),a, (char) 444, 397)).GetSeparator();
      return (string) (object) d;
    }
    /// <summary>
    /// Writes the entry's SetSeparator.
    /// </summary>
    public void SetHeaderText( int a, string d)
    {
      try
      {
        ((DisplayText) ListItemGetter.GetItem((((SmtpSession)messageWriter).GetRecipientList()),a, (char) 745, 728)).SetSeparator((string) d);
      }
      catch (ConnectionException n)
      {
        throw new ErrorCodeException((ConnectionException) n);
      }
    }
    /// <summary>
    /// Returns the entry's GetCount as the flag.
    /// </summary>
    public int GetHeaderFlag( int a)
    {
      int d = ((DisplayText) ListItemGetter.GetItem((((SmtpSession)messageWriter).GetRecipientList()),a, (char) 967, 1014)).GetCount();
      return d;
    }
    /// <summary>
    /// Writes the entry's SetCount.
    /// </summary>
    public void SetHeaderFlag( int a, int d)
    {
      try
      {
        ((DisplayText) ListItemGetter.GetItem((((SmtpSession)messageWriter).GetRecipientList()),a, (char) 162, 147)).SetCount((int) d);
      }
      catch (ConnectionException n)
      {
        throw new ErrorCodeException((ConnectionException) n);
      }
    }
    /// <summary>
    /// Calls GetRecipientList without the SmtpSession cast. Here it yields a string-like value,
    /// while the header methods go through the cast, so the two calls can reach different members.
    /// </summary>
    public string GetContentType()
    {
      IEquatable<string> a = messageWriter.GetRecipientList();
      return (string) (object) a;
    }
    /// <summary>
    /// Writes the uncast SetToAddress, which the constructor empties.
    /// </summary>
    public void SetContentType( string a)
    {
      try
      {
        messageWriter.SetToAddress((string) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }
    /// <summary>
    /// Returns the writer's GetMessageText with a hard cast.
    /// </summary>
    public string GetReferences()
    {
      IEnumerable a = messageWriter.GetMessageText();
      return (string) (object) a;
    }
    /// <summary>
    /// Writes the writer's SetOtherHeaders.
    /// </summary>
    public void SetReferences( string a)
    {
      try
      {
        messageWriter.SetOtherHeaders((string) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }
    /// <summary>
    /// Returns the writer's bool GetAuthUser, while GetFromAddress calls GetAuthUser through the
    /// SmtpSession cast.
    /// </summary>
    public bool IsHtmlBody()
    {
      bool a = messageWriter.GetAuthUser();
      return a;
    }
    /// <summary>
    /// Writes the bypass flag, which the constructor set to true.
    /// </summary>
    public void SetHtmlBody( bool a)
    {
      try
      {
        messageWriter.SetBypassHtmlConverter((bool) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }
    /// <summary>
    /// Returns the uncast GetPassword with a hard cast.
    /// </summary>
    public string GetPreamble()
    {
      IConvertible a = messageWriter.GetPassword();
      return (string) (object) a;
    }
    /// <summary>
    /// Writes SmtpSession's SetPassword, unlike SetLocale, which uses the uncast call.
    /// </summary>
    public void SetPreamble( string a)
    {
      try
      {
        ((SmtpSession)messageWriter).SetPassword((string) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }
    /// <summary>
    /// Returns the raw priority code; the constructor starts it at 0.
    /// </summary>
    public int GetMessagePriority()
    {
      int a = messageWriter.GetPriority();
      return a;
    }
    /// <summary>
    /// Maps codes 0 to 3 to names, for example 2 gives "URGENT"; other codes become an
    /// ErrorCodeException.
    /// </summary>
    public string GetMessagePriorityName()
    {
      try
      {
        int a = GetMessagePriority();
        switch (a)
        {
          case 0:
            return ("UNSPECIFIED") as string;
          case 1:
            return ("NORMAL") as string;
          case 2:
            return ("URGENT") as string;
          case 3:
            return ("NON_URGENT") as string;
          default:
          throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object) a, "' is invalid.", 890, 794));
        }
      }
      catch (ConnectionException d)
      {
        throw new ErrorCodeException((ConnectionException) d);
      }
    }
    /// <summary>
    /// Any int is forwarded; only SetMessagePriorityName limits values to 0 to 3.
    /// </summary>
    public void SetMessagePriority( int a)
    {
      try
      {
        messageWriter.SetPriority((int) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }
    /// <summary>
    /// Compares the trimmed text against the four names in order; "NON_URGENT" stores 3.
    /// </summary>
    public void SetMessagePriorityName( string a)
    {
      try
      {
        if (a == null)
          throw new ConnectionException("The Enum string value can't be null.");
        object n = (string)EnumParser.TrimText((string)a, (int) 928, (int) 937);
        // A null check works the same as the type test used in the other name setters, because n
        // only ever holds a string or null.
        if (n != null)
        {
          if (MelmeTro.PortOps.SendFileOpBase.AreEqual((string) n,"UNSPECIFIED", (char) 629, (char) 584))
            SetMessagePriority( 0 );
          else if (MelmeTro.PortOps.SendFileOpBase.AreEqual((string) n,"NORMAL", (char) 165, (char) 152))
            SetMessagePriority( 1 );
          else if (MelmeTro.PortOps.SendFileOpBase.AreEqual((string) n,"URGENT", (char) 1014, (char) 971))
            SetMessagePriority( 2 );
          else if (MelmeTro.PortOps.SendFileOpBase.AreEqual((string) n,"NON_URGENT", (char) 402, (char) 431))
            SetMessagePriority( 3 );
          else
          throw new ConnectionException("The Enum string value '"+a+"' is invalid.");
        }
        else
          throw new ConnectionException("The Enum string value '"+a+"' is invalid.");
      }
      catch (ConnectionException d)
      {
        throw new ErrorCodeException((ConnectionException) d);
      }
    }
    /// <summary>
    /// Returns the disposition-to member with "as", so a non-string value gives null.
    /// </summary>
    public string GetSubjectPrefix()
    {
      ICloneable a = messageWriter.GetDispositionTo();
      return (a as string);
    }
    /// <summary>
    /// Writes the disposition-to member, which the constructor set to empty.
    /// </summary>
    public void SetSubjectPrefix( string a)
    {
      try
      {
        messageWriter.SetDispositionTo((string) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }
    /// <summary>
    /// Returns the uncast GetReplyTo with a hard cast.
    /// </summary>
    public string GetMailer()
    {
      ICloneable a = messageWriter.GetReplyTo();
      return (string) (object) a;
    }
    /// <summary>
    /// Writes SmtpSession's SetReplyTo, which the constructor empties.
    /// </summary>
    public void SetMailer( string a)
    {
      try
      {
        ((SmtpSession)messageWriter).SetReplyTo((string) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }
    /// <summary>
    /// Returns the uncast GetToAddress with "as", so a non-string value gives null.
    /// </summary>
    public string GetDisposition()
    {
      IEnumerable a = messageWriter.GetToAddress();
      return (a as string);
    }
    /// <summary>
    /// Writes SmtpSession's SetToAddress; SetContentType uses the uncast SetToAddress.
    /// </summary>
    public void SetDisposition( string a)
    {
      try
      {
        ((SmtpSession)messageWriter).SetToAddress((string) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }
    /// <summary>
    /// Returns the raw sensitivity code; the constructor starts it at 0.
    /// </summary>
    public int GetSensitivity()
    {
      int a = messageWriter.GetSensitivity();
      return a;
    }
    /// <summary>
    /// Maps codes 0 to 3 to names, for example 3 gives "COMPANY_CONFIDENTIAL"; other codes become
    /// an ErrorCodeException.
    /// </summary>
    public string GetSensitivityName()
    {
      try
      {
        int a = GetSensitivity();
        switch (a)
        {
          case 0:
            return ("UNSPECIFIED") as string;
          case 1:
            return ("PERSONAL") as string;
          case 2:
            return ("PRIVATE") as string;
          case 3:
            return ("COMPANY_CONFIDENTIAL") as string;
          default:
          throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object) a, "' is invalid.", 229, 133));
        }
      }
      catch (ConnectionException d)
      {
        throw new ErrorCodeException((ConnectionException) d);
      }
    }
    /// <summary>
    /// Any int is forwarded; only SetSensitivityName limits values to 0 to 3.
    /// </summary>
    public void SetSensitivity( int a)
    {
      try
      {
        messageWriter.SetSensitivity((int) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }
    /// <summary>
    /// Compares the trimmed text against the four names in order; "PRIVATE" stores 2.
    /// </summary>
    public void SetSensitivityName( string a)
    {
      try
      {
        if (a == null)
          throw new ConnectionException("The Enum string value can't be null.");
        object n = (string)EnumParser.TrimText((string)a, (int) 768, (int) 777);
        if (n != null)
        {
          if (MelmeTro.PortOps.SendFileOpBase.AreEqual((string) n,"UNSPECIFIED", (char) 578, (char) 639))
            SetSensitivity( 0 );
          else if (MelmeTro.PortOps.SendFileOpBase.AreEqual((string) n,"PERSONAL", (char) 359, (char) 346))
            SetSensitivity( 1 );
          else if (MelmeTro.PortOps.SendFileOpBase.AreEqual((string) n,"PRIVATE", (char) 690, (char) 655))
            SetSensitivity( 2 );
          else if (MelmeTro.PortOps.SendFileOpBase.AreEqual((string) n,"COMPANY_CONFIDENTIAL", (char) 272, (char) 301))
            SetSensitivity( 3 );
          else
          throw new ConnectionException("The Enum string value '"+a+"' is invalid.");
        }
        else
          throw new ConnectionException("The Enum string value '"+a+"' is invalid.");
      }
      catch (ConnectionException d)
      {
        throw new ErrorCodeException((ConnectionException) d);
      }
    }
    /// <summary>
    /// Returns the subject member with "as", so a non-string value gives null.
    /// </summary>
    public string GetComments()
    {
      ICloneable a = messageWriter.GetSubject();
      return (a as string);
    }
    /// <summary>
    /// Writes the subject member, which the constructor set to empty.
    /// </summary>
    public void SetComments( string a)
    {
      try
      {
        messageWriter.SetSubject((string) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }
    /// <summary>
    /// Returns GetTimeoutSeconds; the constructor's default is 60.
    /// </summary>
    public int GetTimeout()
    {
      int a = messageWriter.GetTimeoutSeconds();
      return a;
    }
    /// <summary>
    /// Any int is forwarded to the writer.
    /// </summary>
    public void SetTimeout( int a)
    {
      try
      {
        messageWriter.SetTimeout((int) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }
    /// <summary>
    /// Returns SmtpSession's GetAuthUser with a hard cast, so a non-string value throws.
    /// </summary>
    public string GetFromAddress()
    {
      object a = ((SmtpSession)messageWriter).GetAuthUser();
      return (string) a;
    }
    /// <summary>
    /// Writes SmtpSession's SetAuthUser.
    /// </summary>
    public void SetFromAddress( string a)
    {
      try
      {
        ((SmtpSession)messageWriter).SetAuthUser((string) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }
    /// <summary>
    /// Passes the string to the writer's AddAttachment, so what repeated calls do depends on that
    /// writer method.
    /// </summary>
    public void SetToAddress( string a)
    {
      try
      {
        messageWriter.AddAttachment((string) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }
    /// <summary>
    /// Returns the writer's GetConfigValue for the given key with a hard cast; a
    /// ConnectionException is wrapped.
    /// </summary>
    public string ResolveAddress( string a)
    {
      try
      {
        return (string) (object) messageWriter.GetConfigValue((string) a);
      }
      catch (ConnectionException n)
      {
        throw new ErrorCodeException((ConnectionException) n);
      }
    }
    /// <summary>
    /// Connects through the SmtpSession cast; Connect2 calls the uncast Connect.
    /// </summary>
    public void Connect()
    {
      try
      {
        ((SmtpSession)messageWriter).Connect();
      }
      catch (ConnectionException d)
      {
        throw new ErrorCodeException((ConnectionException) d);
      }
    }
    /// <summary>
    /// Disconnects through the SmtpSession cast.
    /// </summary>
    public void Disconnect()
    {
      try
      {
        ((SmtpSession)messageWriter).Disconnect();
      }
      catch (ConnectionException d)
      {
        throw new ErrorCodeException((ConnectionException) d);
      }
    }
    /// <summary>
    /// Calls the writer's WaitShort; a ConnectionException is wrapped.
    /// </summary>
    public void Abort()
    {
      try
      {
        messageWriter.WaitShort();
      }
      catch (ConnectionException d)
      {
        throw new ErrorCodeException((ConnectionException) d);
      }
    }
    /// <summary>
    /// Calls the writer's own Connect without the cast used by Connect.
    /// </summary>
    public void Connect2()
    {
      try
      {
        messageWriter.Connect();
      }
      catch (ConnectionException d)
      {
        throw new ErrorCodeException((ConnectionException) d);
      }
    }
    /// <summary>
    /// Hands the text to SmtpSession's SendQueuedFiles.
    /// </summary>
    public void SendCommand( string a)
    {
      try
      {
        ((SmtpSession)messageWriter).SendQueuedFiles((string) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }
    /// <summary>
    /// Returns the result of SetLocalFilePath with a hard cast through object.
    /// </summary>
    public string SendQuery( string a)
    {
      try
      {
        IEnumerable result = messageWriter.SetLocalFilePath((string) a);
        return (string) (object) result;
      }
      catch (ConnectionException n)
      {
        throw new ErrorCodeException((ConnectionException) n);
      }
    }
    /// <summary>
    /// Calls SmtpSession's ResetSession.
    /// </summary>
    public void Authenticate()
    {
      try
      {
        ((SmtpSession)messageWriter).ResetSession();
      }
      catch (ConnectionException d)
      {
        throw new ErrorCodeException((ConnectionException) d);
      }
    }
    /// <summary>
    /// Calls the writer's Quit; a ConnectionException is wrapped.
    /// </summary>
    public void Send()
    {
      try
      {
        messageWriter.Quit();
      }
      catch (ConnectionException d)
      {
        throw new ErrorCodeException((ConnectionException) d);
      }
    }
    /// <summary>
    /// The stream goes through the StreamWrapper cast before being handed to SetBodyStream.
    /// </summary>
    public void SendData( Stream a)
    {
      try
      {
        messageWriter.SetBodyStream((StreamWrapper) a);
      }
      catch (ConnectionException m)
      {
        throw new ErrorCodeException((ConnectionException) m);
      }
    }

    /// <summary>
    /// Relays to the sink's OnLogged with the arguments unchanged. These relays are virtual, so an
    /// override that skips the base call stops forwarding to the sink.
    /// </summary>
    public virtual void OnSendStatus( string a, int d, string m)
    {
      if (eventSink != null)
        eventSink.OnLogged( (string)a, (int)d, (string)m);
    }

    /// <summary>
    /// Relays the code to the sink's OnPing.
    /// </summary>
    public virtual void OnResponseCode( int a)
    {
      if (eventSink != null)
        eventSink.OnPing( (int)a);
    }

    /// <summary>
    /// Relays to the sink's OnHeader.
    /// </summary>
    public virtual void OnHeaderReceived( int a, string d)
    {
      if (eventSink != null)
        eventSink.OnHeader( (int)a, (string)d);
    }

    /// <summary>
    /// Relays to the sink's OnResponse.
    /// </summary>
    public virtual void OnLineReceived( int a, string d)
    {
      if (eventSink != null)
        eventSink.OnResponse( (int)a, (string)d);
    }

    /// <summary>
    /// Relays the value to the sink's OnCancel.
    /// </summary>
    public virtual void OnProgress( int a)
    {
      if (eventSink != null)
        eventSink.OnCancel( (int)a);
    }

    /// <summary>
    /// Relays to the sink's OnRecord, keeping the long value as a long.
    /// </summary>
    public virtual void OnTransfer( int a, long d, int m)
    {
      if (eventSink != null)
        eventSink.OnRecord( (int)a, (long)d, (int)m);
    }
  #endregion
    /// <summary>
    /// Returns only the external certificate helper's critical flag for the extension handle; key
    /// and check play no part in the result.
    /// </summary>
    internal static bool CheckHandleFlag(nint extension, char key, int check) { return nsoftware.Sys.Internal.Public.CertLib.GetExtensionCritical(extension); }
  }
}
