/*
 * Keeps a store of trading-partner profiles under a data directory: the own profile ("self") lives
 * in me.cfg, and each partner has a subdirectory named by EncodePartnerKey that holds partner.cfg
 * and working folders. Settings for the current profile are held in the Properties Hashtable.
 * Loading parses a file with the XmlDomBuilder in LoadXml, and saving writes the text built by
 * BuildProfileXml. The data directory must be set through GetConfigValue before SetPartnerName,
 * SavePartner, LoadPartner or LoadAllPartners, which otherwise throw error 602. Errors are raised
 * as SftpException2 with codes 601 to 607, and the optional IErrorSink owner gets notifications.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Windows.Forms;

namespace SFTPConnector10U
{
  internal sealed class ProfileManager : SftpConnectionBase, IListingSink
  {
    /// <summary>
    /// Shared state for every method: the data directory, the current partner ("" for none, "self"
    /// for the own profile), the folder-creation flag, the XML builder and the optional error sink.
    /// </summary>
    private IPartnerData data;

    public ProfileManager(object owner, object config)
      : base(config)
    {
      data = new IPartnerData();

      data.dataDir = "";
      data.partner = "";
      data.createDirs = true;

      Properties = new Hashtable();

      data.xml = null;
      data.events = null;

      // The sink is only set when the owner implements IErrorSink; otherwise it stays null and
      // every notification below is skipped.
      if (owner is IErrorSink)
        data.events = (IErrorSink)owner;

      data.xml = new XmlDomBuilder(this, config);
      // This has to run after the builder is created, because ResetSettings calls data.xml.Reset;
      // it also sets the same field defaults as the lines above.
      ResetSettings();
    }

    /// <summary>
    /// Turns a partner name into its directory name: the UTF-8 bytes go through Base64Codec, and
    /// the resulting text is then re-escaped character by character. For example, if the codec text
    /// were "a%20b*.", the loop yields "a b%2a%2E".
    /// </summary>
    public static string EncodePartnerKey(string name)
    {
      Base64Codec enc = new Base64Codec(null, new object());
      enc.V(PemCodec.EncodeUtf8(name));
      enc.u(3);
      enc.H(2);
      string encoded = PemCodec.BytesToUtf8Text(enc.B());

      TextBuffer sb = new TextBuffer();
      int i;
      for (i = 0; i < encoded.Length; i++)
      {
        char c = encoded[i];

        if (c == '*')
        {
          sb.Append("%2a");
        }
        else if ((i < encoded.Length - 3) && (c == '%') && (encoded[i + 1] == '2') &&
          (encoded[i + 2] == '0'))
        {
          // The three characters %20 collapse to one space, and i skips the other two; the bound
          // means this only matches when at least one character follows the triple.
          sb.Append(' ');
          i += 2;
        }
        else if ((i == encoded.Length - 1) && (c == '.'))
        {
          // A dot is escaped only when it is the final character.
          sb.Append("%2E");
        }
        else
          sb.Append(c);
      }

      return sb.ToText();
    }

    /// <summary>
    /// Builds a Certificate from stored settings, returning null when no cert value is set. With no
    /// store type, the type code comes from whether a password is given and whether the file
    /// exists: 2 or 3 with a password, 8 or 9 without one. Otherwise the store type text is parsed
    /// by ValueHolder.ParseInt.
    /// </summary>
    private Certificate CreateCertificate(string storeType, string cert, string password, string subject)
    {
      int type;
      RemoteFile file;

      if (cert == null)
        return null;

      type = 0;
      if (storeType == null)
      {
        file = new RemoteFile(cert);
        if (!file.Exists() && !file.IsValidPath())
          file = new RemoteFile(data.dataDir + RemoteFile.SeparatorChar() + cert);

        if (password != null)
        {
          if (file.Exists())
            type = 2;
          else
            type = 3;
        }
        else
        {
          if (file.Exists())
            type = 8;
          else
            type = 9;
        }
      }
      else
        type = ValueHolder.ParseInt<string>(storeType, 653, 730);

      // A missing subject becomes "*".
      if (subject == null)
        subject = "*";
      return new Certificate(type, cert, password, subject);
    }

    /// <summary>
    /// Reverses the space and %2a substitutions made by EncodePartnerKey before feeding the text
    /// back through Base64Codec. For example, "a b%2ac" becomes "a%20b*c". Only lowercase "%2a" is
    /// matched, and only when at least one character follows it.
    /// </summary>
    private string DecodeDirectoryName(string directoryName)
    {
      TextBuffer sb = new TextBuffer();
      int i;
      for (i = 0; i < directoryName.Length; i++)
      {
        char c = directoryName[i];

        if (c == ' ')
        {
          sb.Append("%20");
        }
        else if ((i < directoryName.Length - 3) && (c == '%') && (directoryName[i + 1] == '2') &&
          (directoryName[i + 2] == 'a'))
        {
          sb.Append('*');
          i += 2;
        }
        else
        {
          sb.Append(c);
        }
      }

      Base64Codec enc = new Base64Codec(null, this);
      enc.G(PemCodec.EncodeUtf8(sb.ToText()));
      enc.u(3);
      enc.H(1);

      return PemCodec.BytesToUtf8Text(enc.GetRecordFile());
    }

    /// <summary>
    /// Escapes text for XML element content. Returns null for null input. Characters above 127
    /// become numeric references, so 'é' (233) becomes "&amp;#233;", and the five markup characters
    /// become entities.
    /// </summary>
    private string EscapeXml(string input)
    {
      if (input == null)
        return null;

      TextBuffer sb = new TextBuffer(input.Length);

      int i = 0;
      while (i < input.Length)
      {
        char c = input[i];
        if (c > 127)
        {
          sb.Append("&#" + (int)c + ";");
        }
        else if (c >= ' ' || c == '\t' || c == '\n' || c == '\r')
        {
          switch (c)
          {
            case '<':
              sb.Append("&lt;");
              break;
            case '>':
              sb.Append("&gt;");
              break;
            case '&':
              sb.Append("&amp;");
              break;
            case '\'':
              sb.Append("&apos;");
              break;
            case '"':
              sb.Append("&quot;");
              break;
            default:
              sb.Append(c);
              break;
          }
        }
        else
        {
          // Control characters other than tab, newline and carriage return are copied unchanged.
          sb.Append(c);
        }
        i++;
      }

      return sb.ToText();
    }

    /// <summary>
    /// Walks a directory depth-first, handling each child before the directory itself. An exception
    /// from a child counts as failure, and the walk stops at the first failed child and returns
    /// false without visiting the rest.
    /// </summary>
    private bool DeleteTree(RemoteFile file)
    {
      if (file.IsDirectory())
      {
        string[] names = (string[])file.GetNames();
        int i;

        for (i = 0; i < names.Length; i++)
        {
          bool done = false;
          try
          {
            done = DeleteTree(new RemoteFile(file.GetFullPath(), names[i]));
          }
          catch (Exception)
          {
          }

          if (!done)
            return false;
        }
      }

      return file.TryCreate();
    }

    private string BoolToString(bool value)
    {
      if (value)
        return "true";
      return "false";
    }

    /// <summary>
    /// Loads XML from a file path or from literal text into the builder. Each child of the root
    /// element is then turned into a name and value: DataDir goes through GetConfigValue, and every
    /// other name is passed with Properties to MimeTypeTable.j.
    /// </summary>
    private void LoadXml(string source, string root, bool fromFile)
    {
      data.xml.Reset();
      data.xml.SetDomMode(true);

      if (fromFile)
        data.xml.ParseFromPath(source);
      else
        data.xml.AppendText(source);

      // Both callers in this class pass a root. Without one, the root name decides the profile
      // kind: MyInfo makes the partner "self", PartnerInfo takes the partner from its Organization
      // node, and anything else raises 607.
      if (root == null)
      {
        data.xml.ValidateXPath("/[1]");
        string rootName = data.xml.GetNodeValue() as string;

        if (rootName == "MyInfo")
        {
          root = "MyInfo";
          data.partner = "self";
        }
        else if (rootName == "PartnerInfo")
        {
          root = "PartnerInfo";
          data.xml.ValidateXPath("/PartnerInfo/Organization");
          data.partner = data.xml.GetNodeLocalName() as string;
        }
        else
        {
          throw new SftpException2(607,
              "Invalid aggregate, the root element should either be MyInfo or PartnerInfo.");
        }
      }

      data.xml.ValidateXPath("/" + root);
      ObjectList nodes = (ObjectList)data.xml.GetSelectedNodes();
      int count = nodes.GetCount();

      int i;
      for (i = 0; i < count; i++)
      {
        RemoteNode node = (RemoteNode)nodes.GetItemAt(i);
        string name = node.GetName() as string;
        string value = node.GetPath() as string;

        if (name == "DataDir")
          GetConfigValue(value);
        else
          MimeTypeTable.j(Properties, name, value);
      }
    }

    /// <summary>
    /// A missing me.cfg is not an error; Properties is then left as the caller prepared it. Any
    /// failure during the load is rethrown as 604.
    /// </summary>
    private void LoadSelfProfile()
    {
      try
      {
        RemoteFile file = new RemoteFile(data.dataDir + RemoteFile.SeparatorText() + "me.cfg");

        if (file.Exists())
          LoadXml(file.GetFullPath(), "MyInfo", true);
      }
      catch (Exception ex)
      {
        throw new SftpException2(604, "Cannot load self profile: " + SftpException2.i(ex));
      }
    }

    /// <summary>
    /// Serialises the entries returned by MimeTypeTable.D as one element per key inside a root
    /// named by tablename. Values are escaped, but keys are written as they are.
    /// </summary>
    private TextBuffer BuildProfileXml(string tablename, bool withDataDir)
    {
      TextBuffer sb = new TextBuffer();
      sb.Append("<" + EscapeXml(tablename) + ">\n");

      IEnumerator keys = (IEnumerator)MimeTypeTable.D((IDictionary)Properties);
      while (keys.MoveNext())
      {
        string key = (string)keys.Current;
        string value = (string)MimeTypeTable.D((IDictionary)Properties, (object)key);
        if (value != "")
          sb.Append("<" + key + ">" + EscapeXml(value) + "</" + key + ">\n");
      }

      // Both callers here pass false. If the data directory is not a directory, or checking it
      // throws, an empty DataDir element is written.
      if (withDataDir)
      {
        string dir = "";
        try
        {
          RemoteFile file = new RemoteFile(data.dataDir);

          if (file.IsDirectory())
            dir = file.GetFullPath();
        }
        catch (Exception)
        {
        }

        sb.Append("<DataDir>" + dir + "</DataDir>\n");
      }

      sb.Append("</" + EscapeXml(tablename) + ">\n");
      return sb;
    }

    /// <summary>
    /// Overwrites me.cfg under the data directory with the current settings. A failed write becomes
    /// error 603.
    /// </summary>
    private void SaveSelfProfile()
    {
      TextBuffer xml = BuildProfileXml("MyInfo", false);
      byte[] bytes = PemCodec.EncodeUtf8(xml.ToText());
      string path = data.dataDir + RemoteFile.SeparatorText() + "me.cfg";
      Credentials file = null;

      try
      {
        try
        {
          file = new Credentials(path, false);
          file.WriteBlock(bytes, 0, bytes.Length);
        }
        catch (Exception ex)
        {
          throw new SftpException2(603, "Cannot save self profile: " + SftpException2.i(ex));
        }
      }
      finally
      {
        // A failure while flushing is swallowed, so it cannot replace the 603 exception already in
        // flight.
        try
        {
          if (file != null)
            file.Flush();
        }
        catch (System.IO.IOException)
        {
        }
      }
    }

    /// <summary>
    /// Makes the named profile current. It needs a data directory (602) and a non-empty name (606),
    /// and "self" is matched without regard to case.
    /// </summary>
    private void SetPartner(string name, bool notify)
    {
      if ((data.dataDir == null) || (data.dataDir.Length == 0))
      {
        throw new SftpException2(602,
            "This operation requires data directory to be set.");
      }

      if ((name == null) || name == "")
      {
        throw new SftpException2(606,
            "Partner name not specified.");
      }

      // Properties is replaced before loading so that keys from the previous profile do not carry
      // over.
      Properties = new Hashtable();
      data.partner = name;

      if (PemCodec.EqualsIgnoreCase(name, "self"))
        LoadSelfProfile();
      else
        LoadPartnerProfile(name, notify);
    }

    /// <summary>
    /// Empties the settings and rewrites me.cfg, which leaves only the MyInfo root element in the
    /// file.
    /// </summary>
    private void ClearSelfProfile()
    {
      Properties = new Hashtable();
      SaveSelfProfile();
    }

    /// <summary>
    /// Loads partner.cfg from the partner's encoded directory. The sink is only notified when
    /// notify is set and a sink exists.
    /// </summary>
    private void LoadPartnerProfile(string name, bool notify)
    {
      try
      {
        string[] dataPath = new string[1];
        dataPath[0] = data.dataDir + RemoteFile.SeparatorText() + EncodePartnerKey(name);

        // The path is passed in a one-element array and read back afterwards, so any change the
        // sink makes to element 0 alters where partner.cfg is looked for.
        if (notify && (data.events != null))
          data.events.We(name, dataPath);

        RemoteFile file = new RemoteFile(dataPath[0] + RemoteFile.SeparatorText() + "partner.cfg");

        if (file.Exists())
        {
          LoadXml(file.GetFullPath(), "PartnerInfo", true);
        }
        else
        {
          // This exception is caught just below and wrapped again, so the final 606 message
          // contains this text.
          throw new SftpException2(606,
              "No such partner. [" + name + "] Directory expected [" + EncodePartnerKey(name) + "]");
        }
      }
      catch (Exception ex)
      {
        throw new SftpException2(606, "Cannot load partner profile. " + SftpException2.i(ex));
      }
    }

    /// <summary>
    /// Writes partner.cfg under the partner's encoded directory. Organization is set to the given
    /// name, and each MDN, sign, encrypt and compress option that MimeTypeTable.D returns null for
    /// gets its default first.
    /// </summary>
    private void SavePartnerProfile(string name)
    {
      string key = EncodePartnerKey(name);
      string separator = RemoteFile.SeparatorText();
      RemoteFile dir = new RemoteFile(data.dataDir + separator + key);

      MimeTypeTable.j(Properties, "Organization", name);

      if (MimeTypeTable.D((IDictionary)Properties, (object)"RequestMDNSigned") == null)
        MimeTypeTable.j(Properties, "RequestMDNSigned", "true");

      if (MimeTypeTable.D((IDictionary)Properties, (object)"RequestMDNSynchronous") == null)
        MimeTypeTable.j(Properties, "RequestMDNSynchronous", "true");

      if (MimeTypeTable.D((IDictionary)Properties, (object)"RequestMDN") == null)
        MimeTypeTable.j(Properties, "RequestMDN", "false");

      if (MimeTypeTable.D((IDictionary)Properties, (object)"RequireSign") == null)
        MimeTypeTable.j(Properties, "RequireSign", "false");

      if (MimeTypeTable.D((IDictionary)Properties, (object)"RequireEncrypt") == null)
        MimeTypeTable.j(Properties, "RequireEncrypt", "false");

      if (MimeTypeTable.D((IDictionary)Properties, (object)"OptionSign") == null)
        MimeTypeTable.j(Properties, "OptionSign", "false");

      if (MimeTypeTable.D((IDictionary)Properties, (object)"OptionEncrypt") == null)
        MimeTypeTable.j(Properties, "OptionEncrypt", "false");

      if (MimeTypeTable.D((IDictionary)Properties, (object)"OptionCompress") == null)
        MimeTypeTable.j(Properties, "OptionCompress", "false");

      if (!dir.Exists())
      {
        if (!dir.CreateDirectories())
        {
          throw new SftpException2(605,
              "Cannot save partner profile: cannot create the partner directory.");
        }

        if (data.createDirs)
        {
          bool created = true;
          string[] folders = { "Incoming", "Logs", "Outgoing", "Pending", "PendingInfo", "Sent" };

          foreach (string folder in folders)
          {
            RemoteFile sub = new RemoteFile(data.dataDir + separator + key + separator + folder);
            if (!sub.Exists())
              created = sub.CreateDirectories();
          }

          if (!created)
          {
            throw new SftpException2(605,
                "Could not create partner directory structure.");
          }
        }
      }

      TextBuffer xml = BuildProfileXml("PartnerInfo", false);
      byte[] bytes = PemCodec.EncodeUtf8(xml.ToText());
      string path = data.dataDir + separator + key + separator + "partner.cfg";

      Credentials fw = null;
      try
      {
        try
        {
          fw = new Credentials(path, false);
          fw.WriteBlock(bytes, 0, bytes.Length);
        }
        catch (Exception ex)
        {
          throw new SftpException2(605, "Cannot save partner profile: " + SftpException2.i(ex));
        }
      }
      finally
      {
        try
        {
          if (fw != null)
            fw.Flush();
        }
        catch (System.IO.IOException)
        {
        }
      }
    }

    /// <summary>
    /// Clears the settings and removes the partner directory, but only when it contains
    /// partner.cfg. Any exception becomes a 606 "no such partner" error.
    /// </summary>
    private void DeletePartner(string name)
    {
      Properties = new Hashtable();

      try
      {
        RemoteFile file = new RemoteFile(data.dataDir + RemoteFile.SeparatorText() +
            EncodePartnerKey(name) + RemoteFile.SeparatorText() + "partner.cfg");

        if (file.Exists())
        {
          DeleteTree(new RemoteFile(data.dataDir + RemoteFile.SeparatorText() + EncodePartnerKey(name)));
        }
      }
      catch (Exception)
      {
        throw new SftpException2(606, "Cannot load partner profile: no such partner.");
      }
    }

    /// <summary>
    /// Sets the data directory. Null or empty is accepted without a check; any other value must be
    /// an existing directory.
    /// </summary>
    public void GetConfigValue(string dir)
    {
      if (dir == null || dir == "")
        data.dataDir = dir;
      else
      {
        try
        {
          RemoteFile file = new RemoteFile(dir);

          if (!file.IsDirectory())
            throw new SftpException2(601, "Cannot access data directory.");

          data.dataDir = dir;
        }
        catch (Exception)
        {
          throw new SftpException2(601, "Cannot access data directory.");
        }
      }
    }

    public void SetCreateDirectories(bool value)
    {
      data.createDirs = value;
    }

    /// <summary>
    /// Returns the full path of the current partner's "Deleted" subfolder without checking that it
    /// exists. Returns null for no partner, for "self", or when building the path throws.
    /// </summary>
    public string GetTimeout()
    {
      try
      {
        if (!(data.partner == "" || data.partner == "self"))
        {
          RemoteFile dir = new RemoteFile(data.dataDir + RemoteFile.SeparatorText() +
              EncodePartnerKey(data.partner) + RemoteFile.SeparatorText() + "Deleted");

          return dir.GetFullPath();
        }
      }
      catch (Exception)
      {
      }

      return null;
    }

    /// <summary>
    /// Same pattern as the getters that follow, each for one working folder: null when no partner
    /// or "self" is current, otherwise the folder's full path with no existence check.
    /// </summary>
    public string GetIncomingProfile()
    {
      try
      {
        if (!(data.partner == "" || data.partner == "self"))
        {
          RemoteFile dir = new RemoteFile(data.dataDir + RemoteFile.SeparatorText() +
              EncodePartnerKey(data.partner) + RemoteFile.SeparatorText() + "Incoming");

          return dir.GetFullPath();
        }
      }
      catch (Exception)
      {
      }

      return null;
    }

    public string GetLogsProfile()
    {
      try
      {
        if (!(data.partner == "" || data.partner == "self"))
        {
          RemoteFile dir = new RemoteFile(data.dataDir + RemoteFile.SeparatorText() +
              EncodePartnerKey(data.partner) + RemoteFile.SeparatorText() + "Logs");

          return dir.GetFullPath();
        }
      }
      catch (Exception)
      {
      }

      return null;
    }

    public string GetOutgoingProfile()
    {
      try
      {
        if (!(data.partner == "" || data.partner == "self"))
        {
          RemoteFile dir = new RemoteFile(data.dataDir + RemoteFile.SeparatorText() +
              EncodePartnerKey(data.partner) + RemoteFile.SeparatorText() + "Outgoing");

          return dir.GetFullPath();
        }
      }
      catch (Exception)
      {
      }

      return null;
    }

    public string GetPendingProfile()
    {
      try
      {
        if (!(data.partner == "" || data.partner == "self"))
        {
          RemoteFile dir = new RemoteFile(data.dataDir + RemoteFile.SeparatorText() +
              EncodePartnerKey(data.partner) + RemoteFile.SeparatorText() + "Pending");

          return dir.GetFullPath();
        }
      }
      catch (Exception)
      {
      }

      return null;
    }

    public string GetPendingInfo()
    {
      try
      {
        if (!(data.partner == "" || data.partner == "self"))
        {
          RemoteFile dir = new RemoteFile(data.dataDir + RemoteFile.SeparatorText() +
              EncodePartnerKey(data.partner) + RemoteFile.SeparatorText() + "PendingInfo");

          return dir.GetFullPath();
        }
      }
      catch (Exception)
      {
      }

      return null;
    }

    /// <summary>
    /// Returns the current partner's "Sent" folder path under the same rules as the folder getters
    /// above.
    /// </summary>
    public string GetHostName()
    {
      try
      {
        if (!(data.partner == "" || data.partner == "self"))
        {
          RemoteFile dir = new RemoteFile(data.dataDir + RemoteFile.SeparatorText() +
              EncodePartnerKey(data.partner) + RemoteFile.SeparatorText() + "Sent");

          return dir.GetFullPath();
        }
      }
      catch (Exception)
      {
      }

      return null;
    }

    public void SetEmail(string value)
    {
      MimeTypeTable.j(Properties, "Email", value);
    }

    /// <summary>
    /// Plain accessors over Properties keys: readers pass the key to MimeTypeTable.D, and writers
    /// pass Properties, the key and the value to MimeTypeTable.j.
    /// </summary>
    public string GetAsyncMdnUrl()
    {
      string strval = (string)MimeTypeTable.D((IDictionary)Properties, (object)"AsyncMDNUrl");
      return strval;
    }

    public void SetAsyncMdnUrl(string val)
    {
      MimeTypeTable.j(Properties, "AsyncMDNUrl", val);
    }

    public string GetUrl()
    {
      string str = (string)MimeTypeTable.D((IDictionary)Properties, (object)"Url");
      return str;
    }

    public void SetUrl(string url)
    {
      MimeTypeTable.j(Properties, "Url", url);
    }

    public string GetOrganization()
    {
      string str = (string)MimeTypeTable.D((IDictionary)Properties, (object)"Organization");
      return str;
    }

    public void SetOrganization(string val)
    {
      MimeTypeTable.j(Properties, "Organization", val);
    }

    /// <summary>
    /// Returns null when no EncryptionCert value is set; otherwise it passes store type, cert,
    /// password and subject to CreateCertificate.
    /// </summary>
    public Certificate GetEncryptionCert()
    {
      string encryptionCertStoreType = (string)MimeTypeTable.D((IDictionary)Properties,
        (object)"EncryptionCertStoreType");

      string subject = (string)MimeTypeTable.D((IDictionary)Properties, (object)"EncryptionCertSubject");

      string encryptionCert = (string)MimeTypeTable.D((IDictionary)Properties, (object)"EncryptionCert");
      Certificate cer;

      if (encryptionCert == null)
        cer = null;
      else
      {
        string password = (string)MimeTypeTable.D((IDictionary)Properties, (object)"EncryptionCertPassword");

        cer = this.CreateCertificate(encryptionCertStoreType, encryptionCert, password, subject);
      }

      return cer;
    }

    /// <summary>
    /// The boolean option setters store the text "true" or "false", the same form
    /// SavePartnerProfile uses for its defaults.
    /// </summary>
    public void SetOptionSign(bool sign)
    {
      MimeTypeTable.j(Properties, "OptionSign", this.BoolToString(sign));
    }

    public void SetOptionEncrypt(bool encrypt)
    {
      MimeTypeTable.j(Properties, "OptionEncrypt", this.BoolToString(encrypt));
    }

    public void SetOptionCompress(bool compress)
    {
      MimeTypeTable.j(Properties, "OptionCompress", this.BoolToString(compress));
    }

    public void SetRequireSign(bool reqSign)
    {
      MimeTypeTable.j(Properties, "RequireSign", this.BoolToString(reqSign));
    }

    public void SetRequestMdn(bool reqMDN)
    {
      MimeTypeTable.j(Properties, "RequestMDN", this.BoolToString(reqMDN));
    }

    public void SetRequireEncrypt(bool reqEncrypt)
    {
      MimeTypeTable.j(Properties, "RequireEncrypt", this.BoolToString(reqEncrypt));
    }

    public void SetRequestMdnSigned(bool reqMDNSigned)
    {
      MimeTypeTable.j(Properties, "RequestMDNSigned", this.BoolToString(reqMDNSigned));
    }

    public void SetRequestMdnSynchronous(bool reqSynchronous)
    {
      MimeTypeTable.j(Properties, "RequestMDNSynchronous", this.BoolToString(reqSynchronous));
    }

    /// <summary>
    /// Loads a profile as the current one, notifying the sink because notify is true.
    /// </summary>
    public void SetPartnerName(string org)
    {
      SetPartner(org, true);
    }

    /// <summary>
    /// data.partner changes before the directory check, so it is updated even when 602 is thrown.
    /// "self" saves me.cfg, and any other name saves a partner directory.
    /// </summary>
    public void SavePartner(string org)
    {
      data.partner = org;

      if (data.dataDir == null || data.dataDir.Length == 0)
      {
        throw new SftpException2(602,
            "This operation requires data directory to be set.");
      }

      if (PemCodec.EqualsIgnoreCase(org, "self"))
      {
        this.SaveSelfProfile();
        return;
      }
      this.SavePartnerProfile(org);
    }

    /// <summary>
    /// Clears the current partner. For "self" it empties me.cfg; for any other name it removes that
    /// partner's directory through DeletePartner.
    /// </summary>
    public void LoadPartner(string org)
    {
      data.partner = "";

      if (data.dataDir == null || data.dataDir.Length == 0)
      {
        throw new SftpException2(602,
            "This operation requires data directory to be set.");
      }

      if (PemCodec.EqualsIgnoreCase(org, "self"))
      {
        this.ClearSelfProfile();
        return;
      }
      this.DeletePartner(org);
    }

    /// <summary>
    /// Loads every subdirectory of the data directory as a partner, without notification, and
    /// swallows each entry's failure. Afterwards it reloads the partner that was current, so
    /// Properties ends up holding that profile again; if none was current, the last loaded
    /// partner's settings remain.
    /// </summary>
    public void LoadAllPartners()
    {
      string current = data.partner;

      if (data.dataDir == null || data.dataDir.Length == 0)
        throw new SftpException2(602, "This operation requires data directory to be set.");

      RemoteFile dir = new RemoteFile(data.dataDir);
      try
      {
        if (dir.IsDirectory())
        {
          string[] names = dir.GetNames() as string[];
          if (names != null)
          {
            int i;
            for (i = 0; i < names.Length; i++)
            {
              try
              {
                RemoteFile entry = new RemoteFile(dir.GetFullPath(), names[i]);
                if (entry.IsDirectory())
                {
                  this.SetPartner(DecodeDirectoryName(names[i]), false);

                  string organization = this.GetOrganization();
                  // The sink is only told about a partner whose stored Organization matches the
                  // decoded directory name, ignoring case.
                  if (data.events != null && PemCodec.EqualsIgnoreCase(organization, DecodeDirectoryName(names[i])))
                    data.events.O(this.GetOrganization(), GetUrl());
                }
              }
              catch (Exception)
              {
              }
            }
          }
        }
        else
        {
          throw new SftpException2(601, "Cannot access data directory.");
        }
      }
      finally
      {
        // Restoring uses SetPartner, so a previous partner that can no longer be loaded makes this
        // finally block throw.
        if (current != null && current != "")
          this.SetPartner(current, false);
      }
    }

    public string GetSetting(string name)
    {
      string value = (string)MimeTypeTable.D((IDictionary)Properties, (object)name);
      return value;
    }

    public void SetSetting(string name, string val)
    {
      MimeTypeTable.j(Properties, name, val);
    }

    /// <summary>
    /// Passes every key and value in Properties to the sink's z method. Does nothing when there is
    /// no sink.
    /// </summary>
    public void SyncSettings()
    {
      if (data.events != null)
      {
        IEnumerator itr = (IEnumerator)MimeTypeTable.D((IDictionary)Properties);
        while (itr.MoveNext())
        {
          string k = (string)itr.Current;
          string val = (string)MimeTypeTable.D((IDictionary)Properties, (object)k);

          data.events.z(k, val);
        }
      }
    }

    /// <summary>
    /// Clears the XML builder and restores the field defaults used by the constructor, then hands
    /// Properties to HashtableHelper.J.
    /// </summary>
    public void ResetSettings()
    {
      data.xml.Reset();
      data.xml.SetDomMode(true);
      data.dataDir = "";
      data.partner = "";
      data.createDirs = true;
      HashtableHelper.J<Hashtable>(Properties, 897, 'Ϩ');
    }

    /// <summary>
    /// The IListingSink callbacks below do nothing in this class.
    /// </summary>
    public void OnWriteBytes(byte[] value)
    {
    }

    public void OnWriteText(string value)
    {
    }

    public void OnRename(string source, string target, string path, bool flag)
    {
    }

    public void OnMakeDirectory(string value)
    {
    }

    /// <summary>
    /// Forwards an error code and message to the sink's j method, if a sink exists.
    /// </summary>
    public override void WriteValue(int errorCode, string errorMessage)
    {
      if (data.events != null)
      {
        data.events.j(errorCode, errorMessage);
      }
    }

    public void OnSetAttributes(string url, string[] headers)
    {
    }

    public void OnRemove(string value)
    {
    }

    public void OnOpenHandle(string value)
    {
    }

    public void OnClose(string value)
    {
    }

    public void OnLink(string first, string second)
    {
    }

    public void OnCopy(string source, string target, string path, bool flag)
    {
    }

    public void OnSymlink(string first, string second)
    {
    }

    /// <summary>
    /// Returns the encoding's code page; seed and key are not used.
    /// </summary>
    internal static int GetCodePage<T0>(T0 encoding, int seed, char key) where T0 : System.Text.Encoding
    {
      return encoding.CodePage;
    }

    /// <summary>
    /// Looks up a field by name; seed and key are not used, and a name that is not a string makes
    /// the cast throw InvalidCastException.
    /// </summary>
    internal static System.Reflection.FieldInfo FindField<T0, T1>(T0 type, T1 name,
        System.Reflection.BindingFlags bindingAttr, short seed, int key)
        where T0 : System.Type where T1 : class
    {
      return type.GetField((string)(object)name, bindingAttr);
    }

    /// <summary>
    /// Holder for the per-instance state read by every method of ProfileManager.
    /// </summary>
    private sealed class IPartnerData
    {
      internal string dataDir;
      internal string partner;
      internal bool createDirs;
      internal XmlDomBuilder xml;
      internal IErrorSink events;

      internal IPartnerData() { }
    }

    internal sealed class ChunkState
    {
      internal byte[] Data;
      internal ulong Length;
      internal bool IsFinal;
      internal bool IsOpen;

      internal ChunkState() { }
    }

    internal sealed class Batch
    {
      internal AdapterEntry[] Parts;

      internal Batch() { }
    }
  }
}
