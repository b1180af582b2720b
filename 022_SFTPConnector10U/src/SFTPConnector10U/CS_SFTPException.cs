/*
 * Wraps two engine objects behind public connector classes and enforces license limits.
 * SftpConnection holds a MimeEncoder2 and SftpFileSession holds an XmlDomBuilder. Each passes
 * itself to its engine as the callback sink and forwards engine callbacks to an optional handler
 * supplied by the caller. Their action methods rethrow the engine's SftpException2 as
 * SftpConnectorException2. LicenseManager.ApplyLicense first has LicenseValidator check for an EC2
 * node id and load key material, then derives an edition and a host-configuration limit from bytes
 * of that key, counts the configured hosts in the data directory, and may tie free editions to a
 * particular web server.
 */
using System;
using MelmeTro;
using MimePart = QuadeRix.MimeEntity;
using NamespaceEntry = QuadeRix.XmlAttribute;
using KeyValueItem = QuadeRix.PropertyEntry;
using RemoteNode = QuadeRix.XmlNode;
using ObjectList = QuadeRix.ElementList;
using Certificate = QuadeRix.CertificateRecord;

namespace SFTPConnector10U
{
  /// <summary>
  /// Exception raised by the public classes in place of the engine's SftpException2; it carries an
  /// integer code that stays -1 unless it was built from an SftpException2.
  /// </summary>
  public class SftpConnectorException2 : System.SystemException
  {
    #region Private Properties

    int code = -1;
    #endregion

    #region Public Functions

    /// <summary>
    /// Writes the base exception fields, then adds the code to the serialization payload under the
    /// key "code".
    /// </summary>
    [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
    public override void GetObjectData(System.Runtime.Serialization.SerializationInfo i, System.Runtime.Serialization.StreamingContext c)
    {
      base.GetObjectData(i, c);
      i.AddValue("code", code);
    }

    #endregion

    #region Private Functions

    /// <summary>
    /// Walks InnerException links past every SftpException2, so the stored inner exception is the
    /// first cause of another type, or null when the chain holds only SftpException2 instances.
    /// Example: an SftpException2 wrapping an SftpException2 that wraps an IOException yields the
    /// IOException.
    /// </summary>
    static Exception UnwrapInner(Exception ex)
    {
      while ((ex != null) && (ex is SftpException2)) ex = ex.InnerException;
      return ex;
    }

    public SftpConnectorException2() : base() { }

    /// <summary>
    /// Takes the engine exception's D() result as the message; the public constructor then unwraps
    /// the chain and copies the code.
    /// </summary>
    internal SftpConnectorException2(SftpException2 ex) : this(ex.D(), ex) { }

    public SftpConnectorException2(string message, Exception cause) : base(message, UnwrapInner(cause))
    {
      // Only the direct cause is checked, so a code held by a deeper SftpException2 is not copied.
      if ((cause is SftpException2))
      {
        code = ((SftpException2)cause).a();
      }
    }
    #endregion

  }
  /// <summary>
  /// Facade over a MimeEncoder2 kept in m_ctx.Owner; the engine receives this object as both
  /// constructor arguments, so its callbacks arrive in the On* methods below.
  /// </summary>
  public class SftpConnection : IByteSink, IDisposable
  {
    public SftpConnection()
      : this((IProgressSink)null)
    {

    }

    private ParseContext m_ctx;

    /// <summary>
    /// Disposes the engine once and then clears it, so a second Dispose does nothing; other members
    /// read m_ctx.Owner without a null check and so need an undisposed instance.
    /// </summary>
    public void Dispose()
    {
      if ((m_ctx.Owner != null))
      {
        m_ctx.Owner.Dispose();
        m_ctx.Owner = null;
      }
    }


    /// <summary>
    /// eh1 may be null, in which case callbacks are dropped. The engine is created and four of its
    /// string settings are set to empty; an SftpException2 during this setup is swallowed, and
    /// Owner stays null if the MimeEncoder2 constructor itself threw.
    /// </summary>
    public SftpConnection(IProgressSink eh1)
    {
      m_ctx = new ParseContext();
      m_ctx.Owner = null;
      m_eh = null;
      m_eh = eh1;
      try
      {
        m_ctx.Owner = new MimeEncoder2(this, this);
        m_ctx.Owner.SetHeaderValue("");
        m_ctx.Owner.SetContentId("");
        m_ctx.Owner.SetLabel("");
        m_ctx.Owner.SetDescription("");
      }
      catch (SftpException2)
      {

      }
    }

    #region Event Props
    private IProgressSink m_eh = null;

    #endregion

    #region Public Functions

    /// <summary>
    /// Returns null instead of throwing when the engine value is not a string.
    /// </summary>
    public string GetVersion()
    {
      return m_ctx.Owner.GetRecordFile() as string;
    }

    /// <summary>
    /// Passes the bytes straight to the engine; like the other action methods, it converts an
    /// SftpException2 into an SftpConnectorException2.
    /// </summary>
    public void Write(byte[] data)
    {
      try
      {
        m_ctx.Owner.SetContentBytes(data);
      }
      catch (SftpException2 ex)
      {
        throw new SftpConnectorException2(ex);
      }
    }

    public void ChangeDirectory(string path)
    {
      try
      {
        m_ctx.Owner.SetDescription(path);
      }
      catch (SftpException2 ex)
      {
        throw new SftpConnectorException2(ex);
      }
    }

    /// <summary>
    /// Each indexed getter below fetches the parts list again on every call, so a valid index runs
    /// from 0 to GetCount() minus one at the time of that call; an index outside that range fails
    /// in the list's indexer.
    /// </summary>
    public int GetCount()
    {
      return m_ctx.Owner.GetPartsList().Count;
    }

    /// <summary>
    /// Getters that use a (string) cast throw InvalidCastException for a non-string value, while
    /// getters that use "as string" return null.
    /// </summary>
    public string GetName(int index)
    {
      return (string)((MimePart)m_ctx.Owner.GetPartsList()[index]).GetDispositionType();
    }

    public string GetDescription(int index)
    {
      return (string)((MimePart)m_ctx.Owner.GetPartsList()[index]).GetContentId();
    }

    public string GetOwner(int index)
    {
      return (string)((MimePart)m_ctx.Owner.GetPartsList()[index]).GetContentType();
    }

    public string GetPath(int index)
    {
      return ((MimePart)m_ctx.Owner.GetPartsList()[index]).GetContentTypeParameters() as string;
    }

    public byte[] GetContent(int index)
    {
      // The byte[] cast fails if the body holds some other type.
      return (byte[])((MimePart)m_ctx.Owner.GetPartsList()[index]).GetBody();
    }

    public int GetSize(int index)
    {
      return ((MimePart)m_ctx.Owner.GetPartsList()[index]).GetOsMajorVersion();
    }

    public string GetPermissions(int index)
    {
      return ((MimePart)m_ctx.Owner.GetPartsList()[index]).GetFileName() as string;
    }

    public string GetModified(int index)
    {
      return (string)((MimePart)m_ctx.Owner.GetPartsList()[index]).GetHeadersText();
    }

    public string GetAccessed(int index)
    {
      return (string)((MimePart)m_ctx.Owner.GetPartsList()[index]).GetFrameworkLabel();
    }

    public int GetFlags(int index)
    {
      return ((MimePart)m_ctx.Owner.GetPartsList()[index]).GetBodyLength();
    }

    /// <summary>
    /// The engine result goes through "as string", so a non-string result comes back as null;
    /// engine errors are converted as in the other actions.
    /// </summary>
    public string ListDirectory(string path)
    {
      object result;
      try
      {
        result = m_ctx.Owner.i(path);
      }
      catch (SftpException2 ex)
      {
        throw new SftpConnectorException2(ex);
      }
      return result as string;
    }

    public void Flush()
    {
      try
      {
        m_ctx.Owner.EncodeFromStream();
      }
      catch (SftpException2 ex)
      {
        throw new SftpConnectorException2(ex);
      }
    }

    #endregion

    #region Event Handlers


    /// <summary>
    /// Engine callback, forwarded only when a handler was given and ignored otherwise; OnDataSent
    /// and OnStatus follow the same rule, and subclasses may override all three.
    /// </summary>
    public virtual void OnDataReceived(int connid, string message)
    {
      if ((m_eh != null))
      {
        m_eh.OnDataReceived(connid, message);
      }
    }

    public virtual void OnDataSent(int connid, string message, byte[] data)
    {
      if ((m_eh != null))
      {
        m_eh.OnDataSent(connid, message, data);
      }
    }

    public virtual void OnStatus(int connid)
    {
      if ((m_eh != null))
      {
        m_eh.OnStatus(connid);
      }
    }

    #endregion

    /// <summary>
    /// Plain holder of option fields with no logic of its own; only code in this assembly can
    /// create or read it.
    /// </summary>
    internal sealed class ConnectionOptions
    {
      internal ObjectList settings;
      internal long timeout;
      internal long maxSize;
      internal bool useCompression;
      internal string[] hostKeys;
      internal string[] userKeys;
      internal Certificate proxy;
      internal bool isSecure;
      internal bool keepAlive;
      internal byte[] keyData;
      internal int retryCount;
      internal System.Security.Cryptography.KeyedHashAlgorithm hashAlgorithm;
      internal bool verbose;
      internal byte[] salt;
      internal bool strictHostCheck;

      internal ConnectionOptions() { }
    }
  }
  /// <summary>
  /// Facade over an XmlDomBuilder, built the same way as SftpConnection: this object is passed as
  /// both callback arguments, and engine callbacks go to the optional IRemoteOps handler.
  /// </summary>
  public class SftpFileSession : IListingSink, IDisposable
  {
    public SftpFileSession()
      : this((IRemoteOps)null)
    {

    }

    private XmlDomBuilder m_xml = null;
    private IRemoteOps m_eh = null;

    /// <summary>
    /// Turns on three engine flags and validates an empty path; an SftpException2 here is
    /// swallowed, and m_xml stays null only if the XmlDomBuilder constructor itself threw.
    /// </summary>
    public SftpFileSession(IRemoteOps eh1)
    {
      m_eh = eh1;
      try
      {
        m_xml = new XmlDomBuilder(this, this);
        m_xml.SetDomMode(true);
        m_xml.SetEmitLineBreaks(true);
        m_xml.SetDomFlag(true);
        m_xml.ValidateXPath("");
      }
      catch (SftpException2)
      {

      }
    }

    /// <summary>
    /// Clears m_xml after disposing it, so repeated calls do nothing; any later member call then
    /// meets a null m_xml.
    /// </summary>
    public void Dispose()
    {
      if ((m_xml != null))
      {
        m_xml.Dispose();
        m_xml = null;
      }
    }

    #region Public Functions

    /// <summary>
    /// Sets the same engine flag that the constructor sets to true.
    /// </summary>
    public void SetBlocking(bool value)
    {
      try
      {
        m_xml.SetDomMode(value);
      }
      catch (SftpException2 ex)
      {
        throw new SftpConnectorException2(ex);
      }
    }

    /// <summary>
    /// Entry getters index GetNamespaces(), item getters index GetPendingNodes() and attribute
    /// getters index GetSelectedNodes(); each list is fetched on every call, and its elements must
    /// be of the cast type.
    /// </summary>
    public int GetEntryCount()
    {
      return m_xml.GetNamespaces().Count;
    }

    public string GetEntryName(int index)
    {
      return (string)((NamespaceEntry)m_xml.GetNamespaces()[index]).GetName();
    }

    public string GetEntryType(int index)
    {
      return ((NamespaceEntry)m_xml.GetNamespaces()[index]).GetValue() as string;
    }

    public int GetItemCount()
    {
      return m_xml.GetPendingNodes().Count;
    }

    public string GetItemName(int index)
    {
      return ((KeyValueItem)m_xml.GetPendingNodes()[index]).GetKey() as string;
    }

    public string GetItemPath(int index)
    {
      return ((KeyValueItem)m_xml.GetPendingNodes()[index]).GetValue() as string;
    }

    public string GetItemOwner(int index)
    {
      return (string)((KeyValueItem)m_xml.GetPendingNodes()[index]).GetPrefix();
    }

    public string GetItemGroup(int index)
    {
      return ((KeyValueItem)m_xml.GetPendingNodes()[index]).GetContent() as string;
    }

    public int GetAttributeCount()
    {
      return m_xml.GetSelectedNodes().Count;
    }

    public string GetAttributeValue(int index)
    {
      return ((RemoteNode)m_xml.GetSelectedNodes()[index]).GetPrefix() as string;
    }

    public string GetAttributeName(int index)
    {
      return ((RemoteNode)m_xml.GetSelectedNodes()[index]).GetNamespace() as string;
    }

    public string GetAttributeType(int index)
    {
      return (string)((RemoteNode)m_xml.GetSelectedNodes()[index]).GetLookupText();
    }

    public string GetAttributeFlag(int index)
    {
      return ((RemoteNode)m_xml.GetSelectedNodes()[index]).GetTextContent() as string;
    }

    public string GetCurrentDirectory()
    {
      return (string)m_xml.GetNodeLocalName();
    }

    public string GetHomeDirectory()
    {
      return (string)m_xml.GetNodeNamespace();
    }

    public string GetWorkingDirectory()
    {
      return m_xml.GetParentName() as string;
    }

    public string GetRootDirectory()
    {
      return m_xml.GetCurrentPath() as string;
    }

    public void SetDirectory(string path)
    {
      try
      {
        m_xml.ValidateXPath(path);
      }
      catch (SftpException2 ex)
      {
        throw new SftpConnectorException2(ex);
      }
    }

    public string GetLinkTarget()
    {
      return (string)m_xml.GetNodeKey();
    }

    public string GetFileType()
    {
      return m_xml.GetSelectedText() as string;
    }

    public string GetFileMode()
    {
      return (string)m_xml.GetNodeTextCache();
    }

    /// <summary>
    /// Unlike ListDirectory, this uses a (string) cast, so a non-string engine result throws
    /// InvalidCastException.
    /// </summary>
    public string ReadFile(string path)
    {
      object result;
      try
      {
        result = m_xml.i(path);
      }
      catch (SftpException2 ex)
      {
        throw new SftpConnectorException2(ex);
      }
      return (string)result;
    }

    /// <summary>
    /// Hands the path to the engine's AppendText and converts an SftpException2 as the other
    /// actions do.
    /// </summary>
    public void DeleteFile(string path)
    {
      try
      {
        m_xml.AppendText(path);
      }
      catch (SftpException2 ex)
      {
        throw new SftpConnectorException2(ex);
      }
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Engine callback; this method, WriteValue and every On* method below forward to m_eh only
    /// when it is non-null.
    /// </summary>
    public virtual void OnWriteBytes(byte[] data)
    {
      if ((m_eh != null))
      {
        m_eh.OnWriteBytes(data);
      }
    }

    public virtual void OnWriteText(string text)
    {
      if ((m_eh != null))
      {
        m_eh.OnWriteText(text);
      }
    }

    public virtual void OnRename(string source, string target, string extra, bool flag)
    {
      if ((m_eh != null))
      {
        m_eh.OnRename(source, target, extra, flag);
      }
    }

    public virtual void OnMakeDirectory(string path)
    {
      if ((m_eh != null))
      {
        m_eh.OnMakeDirectory(path);
      }
    }

    public virtual void WriteValue(int code, string value)
    {
      if ((m_eh != null))
      {
        m_eh.WriteValue(code, value);
      }
    }

    public virtual void OnSetAttributes(string path, string[] attributes)
    {
      if ((m_eh != null))
      {
        m_eh.OnSetAttributes(path, attributes);
      }
    }

    public virtual void OnRemove(string path)
    {
      if ((m_eh != null))
      {
        m_eh.OnRemove(path);
      }
    }

    public virtual void OnOpenHandle(string path)
    {
      if ((m_eh != null))
      {
        m_eh.OnOpenHandle(path);
      }
    }

    public virtual void OnClose(string path)
    {
      if ((m_eh != null))
      {
        m_eh.OnClose(path);
      }
    }

    public virtual void OnLink(string source, string target)
    {
      if ((m_eh != null))
      {
        m_eh.OnLink(source, target);
      }
    }

    public virtual void OnCopy(string source, string target, string extra, bool flag)
    {
      if ((m_eh != null))
      {
        m_eh.OnCopy(source, target, extra, flag);
      }
    }

    public virtual void OnSymlink(string source, string target)
    {
      if ((m_eh != null))
      {
        m_eh.OnSymlink(source, target);
      }
    }

    #endregion
  }
  /// <summary>
  /// Requires an EC2 node id when the stored profile asks for one, then requests the license key
  /// material.
  /// </summary>
  internal sealed class LicenseValidator
  {
    public static void ValidateEc2License(string[] py, byte[][] eh2, RSBContext context)
    {
      object nodeId = QuadeRix.LicenseManager.GetHostName();
      RSBLanguageService language;
      RSBItem profile;
      string licenseType;
      RSBItem about;

      // With a null context the EC2 check is skipped, but key material is still requested with the
      // null context.
      if (context != null)
      {
        language = (RSBLanguageService)context.GetService("language.service");

        profile = (RSBItem)language.GetItem("_profile");
        licenseType = profile.GetAttr("license_type_global");
        // The stored license type is lower-cased (EncodeValue, with fixed arguments) before it
        // is compared. Only a result of "ec2" makes a node id mandatory.
        if (licenseType != null && ("ec2").Equals(QuadeRix.TransferEventsBase.EncodeValue<string>(licenseType, 125, 9)))
        {
          about = (RSBItem)language.GetItem("_about");
          nodeId = about.GetAttr("ec2nodeid");

          // A non-string or empty ec2nodeid stops licensing with an RSBException.
          if (!(nodeId is string) || ((string)nodeId).Length == 0)
          {
            throw new RSBException("rsb:license", "No EC2 instance id was found for this machine.");
          }
        }
      }
      // ApplyLicense reads bytes 5 to 9 of outKey[0] right after this call, so it depends on this
      // call leaving at least ten bytes in eh2[0].
      QuadeRix.LicenseData.GetOrImportKeyMaterial(context, py, eh2);
    }

    internal static bool IsTimeLimited()
    {
      return false;
    }
  }
  /// <summary>
  /// Turns the license key into a limit on host configurations and enforces that limit.
  /// </summary>
  public class LicenseManager
  {

    /// <summary>
    /// Runs the full check with one-slot output arrays and discards both the label and the key
    /// type.
    /// </summary>
    public static void CheckLicense(RSBContext context)
    {
      ApplyLicense(context, new string[1], new int[1]);
    }
    /// <summary>
    /// txt and keyType are outputs that need at least one slot. txt[0] receives the label for the
    /// trial and free outcomes, and keyType[0] receives the allowed number of host configurations:
    /// 0 means one free host, and 999 skips the directory count.
    /// </summary>
    public static void ApplyLicense(RSBContext context, string[] txt, int[] keyType)
    {
      string overall = "HOST";
      string txt_0 = "host configuration";

      byte ec2_edition = 72;
      byte[][] outKey = new byte[1][];
      int num;
      string[] directories;
      bool allowed;
      object dataDirectory;

      LicenseValidator.ValidateEc2License(txt, outKey, context);

      if (LicenseValidator.IsTimeLimited())
      {
        txt[0] = "[TIME-LIMITED-BETA]";
        keyType[0] = 999;
        return;
      }

      // Time Limited
      if (QuadeRix.LicenseManager.IsSpecialCode(outKey[0][5]))
      {
        // Trial keys, identified by byte 5, get a limit of 10 and return before the directory
        // count, with the remaining days shown in the label.
        keyType[0] = 10;
        txt[0] = "[30 DAY TRIAL VERSION - " + QuadeRix.LicenseManager.GetRemainingDays(outKey[0]) + " DAYS LEFT]";

        return;
      }


      // Byte 6 must equal ec2_edition and bytes 7 to 9 must be ASCII digits; any failed test falls
      // back to the free single-host edition with limit 0.
      if (outKey[0][6] != ec2_edition)
      {
        keyType[0] = 0;
        txt[0] = "[FREE SINGLE " + overall + " VERSION]";
      }
      else if ((outKey[0][7] < '0') || (outKey[0][7] > '9'))
      {
        keyType[0] = 0;
        txt[0] = "[FREE SINGLE " + overall + " VERSION]";
      }
      else if ((outKey[0][8] < '0') || (outKey[0][8] > '9'))
      {
        keyType[0] = 0;
        txt[0] = "[FREE SINGLE " + overall + " VERSION]";
      }
      else if ((outKey[0][9] < '0') || (outKey[0][9] > '9'))
      {
        keyType[0] = 0;
        txt[0] = "[FREE SINGLE " + overall + " VERSION]";
      }
      else
      {
        // Subtracting 48, the code of '0', turns each digit into its value: bytes '1','2','5' give
        // 100*1 + 10*2 + 5 = 125, so the range is 0 to 999. txt[0] is left unchanged in this
        // branch.
        keyType[0] = (((100 * ((int)outKey[0][7] - 48)) + (10 * ((int)outKey[0][8] - 48))) + ((int)outKey[0][9] - 48));
      }
      if (keyType[0] < 999)
      {
        allowed = false;
        try
        {
        
          // Every exception in this try block is caught below, including the RSBException for a
          // missing data directory; allowed then stays false, so such failures surface as the
          // limit error.
          dataDirectory = MelmeTro.SftpconnectorOps.Util.GetDataDirectory(context);
          if ((dataDirectory == null) || ((string)dataDirectory).Length == 0)
          {
            throw new RSBException("License", "The data directory was not found for this application.");
          }

          // Counts the immediate subdirectories that contain partner.cfg; a data directory that
          // does not exist counts as zero.
          num = 0;
          if (System.IO.Directory.Exists((string)dataDirectory))
          {
            directories = System.IO.Directory.GetDirectories((string)dataDirectory, "*");
            for (int i = 0; i < directories.Length; i++)
            {
              if (System.IO.File.Exists(System.IO.Path.Combine(directories[i], "partner.cfg")))
              {
                 num++;
              }
            }
          }

          

          // Limit 0 still allows one configuration. Example: three subdirectories with partner.cfg
          // give num 3, which fails under limit 0 (3 > 1) and brings the "more than one" error,
          // but passes under limit 5.
          if (keyType[0] == 0)
          {
            allowed = num <= 1;
          }
          else
          {
            allowed = num <= keyType[0];
          }
        }
        catch (Exception)
        {
        }

        if (!allowed)
        {
          if (keyType[0] == 0)
          {
            throw new RSBException("License", "The configuration has more than one " + txt_0 + " which is not supported.");
          }
          string text2 = "License";
          string[] arguments = new string[1] { keyType[0].ToString() };
          throw new RSBException(text2, String.Format("Only {0} " + txt_0 + "/s are supported in this version. Please contact sales@vendor.example to enable support for more host configurations.", (object[])arguments));
        }
      }
      // A free edition hosted under ASP.NET must run on a server whose SERVER_SOFTWARE starts with
      // a fixed prefix; outside a web request no check is made.
      if (keyType[0] == 0)
      {
        if (System.Web.HttpContext.Current != null)
        {
          try
          {
            // If the variable is absent, Get returns null and StartsWith throws; the catch then
            // allows the call, as it does for any other failure while reading the request.
            allowed = System.Web.HttpContext.Current.Request.ServerVariables.Get("SERVER_SOFTWARE").StartsWith("MelmeTro AppServer");
          }
          catch
          {
            allowed = true;
          }
          if (!allowed)
          {
            throw new RSBException("License", "This version of the MelmeTro SFTP Connector only works with the embedded server. To host the MelmeTro SFTP Connector in another environment, please upgrade your license.");
          }
        }
      }
    }
    public LicenseManager() { }
  }
}
