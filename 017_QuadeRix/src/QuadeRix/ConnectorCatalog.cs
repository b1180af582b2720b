/*
 * Keeps an in-memory catalog of connectors, their operations and their formatters in three sorted
 * lists. The lists are filled in one of three ways. LoadTypes reads them from the assemblies of an
 * AssemblyCatalog. ParseFile and ParseXmlText hand this object to an XmlStreamParser, and the
 * event methods below rebuild entries from connector XML. RestoreCaches takes lists that
 * SaveCaches stored earlier in a static table shared by every instance. GenerateConnectorXml turns
 * one connector, with its matching operations and formatters, back into that XML, and SaveInfoFile
 * writes it out as a .info file, so the writer and ProcessEntry must keep the same
 * attribute-to-property mapping.
 */
using System;
using System.Collections;
using System.Text;
using System.Data;
using System.IO;

namespace QuadeRix
{
  // Catalog of the connectors with their operations and formatters
  
  public class ConnectorCatalog : IFolderWriter
  {
    // Internal variables

    private AssemblyCatalog assemblyCatalog;
    private Logger logger;     // Logger
    /// <summary>
    /// Folder that WriteAllInfoFiles writes into; it is joined to file names by plain
    /// concatenation, so it needs a trailing separator.
    /// </summary>
    private string connectorPath;   // Directory for the connector info files

    /// <summary>
    /// Keyed by type name; GenerateConnectorXml picks entries whose type name equals the requested
    /// adapter type, ignoring case.
    /// </summary>
    public SortedList Operations;   // operations
    /// <summary>
    /// Keyed by type name and shared by the Attribute, Item and Feed groups, so a later group
    /// overwrites an earlier entry with the same name; matched by prefix in GenerateConnectorXml.
    /// </summary>
    public SortedList Formatters;     // formatters
    /// <summary>
    /// Keyed by library name, lower-cased by LoadTypes but stored as given by ProcessEntry.
    /// </summary>
    public SortedList Connectors;     // connectors

    /// <summary>
    /// Chunk size for ParseFile; the char buffer there is sized from it.
    /// </summary>
    private byte[] readBuffer;    // Read buffer
    private string namespaceUri;    // Connector XML namespace

    private FileStream assemblyFile;  // File being parsed
    /// <summary>
    /// Carries the entry being built by the XML events (Writer), the active parser (Sink), the text
    /// encoding and the Name that suffixes the shared cache keys.
    /// </summary>
    private DsaPrivateKeyReader.DsaWriteContext context;   // Parser context


    // Create the XML for the specified adapter type

    public string GenerateConnectorXml(string a)
    {
      // Set once a connector claims the adapter type; it stops both loops and decides whether any
      // XML is returned.
      bool c = false;
      string d = "<rsb:connector xmlns:rsb=\"http://www.vendor.example/ns?BeldeVio/v2/\"";

      if (Connectors.Count != 0)
        foreach (ConnectionSettings16 j in Connectors.Values)
        {
          // Compares each value yielded from the connector's Attributes with the requested type,
          // ignoring case; LoadTypes fills Attributes with the prefixes of operation names, so
          // "Email.Send" lets "email" select this connector.
          IEnumerator l = j.Attributes.U().GetEnumerator();
          while (l.MoveNext())
          {
            string k = (string) l.Current;

            if (k.ToLower() == a.ToLower())
            {
              // Each attribute name maps to a fixed property, and ProcessEntry maps it back the
              // same way, so a change here must be mirrored there.
              d += " company=\"" + RsbUtilities.EscapeXml(j.Name) + "\"";
              d += " configuration=\"" + RsbUtilities.EscapeXml(j.Title) + "\"";
              d += " copyright=\"" + RsbUtilities.EscapeXml(j.Description) + "\"";
              d += " description=\"" + RsbUtilities.EscapeXml(j.Link) + "\"";
              d += " product=\"" + RsbUtilities.EscapeXml(j.Language) + "\"";
              d += " title=\"" + RsbUtilities.EscapeXml(j.Type) + "\"";
              d += " version=\"" + RsbUtilities.EscapeXml(j.Owner) + "\"";
              d += " platforms=\"" + RsbUtilities.EscapeXml(j.Provider) + "\"";

              if (j.Provider.IndexOf("JAVA") >= 0)
                d += " jar=\"" + RsbUtilities.EscapeXml(j.Copyright.Substring(0, j.Copyright.LastIndexOf(".dll")) + ".jar") + "\"";
              d += " library=\"" + RsbUtilities.EscapeXml(j.Copyright) + "\"";
              d += " keywords=\"" + RsbUtilities.EscapeXml(j.Category) + "\"";
              d += " url=\"" + RsbUtilities.EscapeXml(j.Version) + "\"";
              d += ">\n";
              // Only the first matching connector is written, even if later ones also list the
              // type.
              c = true;
              break;
            }
          }
          if (c)
            break;
        }

      if (c)
      {
        // Operations must match the type exactly (case aside), while formatters below only need to
        // start with it.
        if (Operations.Count != 0)
          foreach (string m in Operations.Keys)
          {
            ConnectorInfo p = (ConnectorInfo) Operations[m];
            if (p.TypeName.ToLower() == a.ToLower())
            {   
              d += "<rsb:operation name=\"" + RsbUtilities.EscapeXml(p.TypeName) + "\" shortname=\"" + RsbUtilities.EscapeXml(p.Name)
                   + "\" modname=\"" + RsbUtilities.EscapeXml(p.Key) + "\">\n";

              // The operation's stored Label goes through OperationInfo and ProfileHelper before
              // being emitted, unlike formatters, whose Label is copied raw.
              OperationInfo r = new OperationInfo(p.TypeName);
              r.Connect(p.Label);

              d += ProfileHelper.GetInfoXml(r);
              d += "\n</rsb:operation>\n";
            }
          }
        
        
        if (Formatters.Count != 0)
          foreach (string t in Formatters.Keys)
          {
            ConnectorInfo p = (ConnectorInfo) Formatters[t];
            if (p.TypeName.ToLower().StartsWith(a.ToLower()))
            {   
              d += "<rsb:formatter name=\"" + RsbUtilities.EscapeXml(p.TypeName) + "\" shortname=\"" + RsbUtilities.EscapeXml(p.Name)
                   + "\" modname=\"" + RsbUtilities.EscapeXml(p.Key) + "\" type=\"" + RsbUtilities.EscapeXml(p.Path) + "\">\n";

              // Label is inserted unescaped, so it must already be well-formed XML.
              d += p.Label;
              d += "\n</rsb:formatter>\n";
            }
          }

        d += "</rsb:connector>\n\n";

        // Returns null when no connector lists the type, and callers use that to skip writing.
        return d;
      }
      else
        return null;    // Connector not found
    }


    // Save the XML for the specified adapter type
    
    private void SaveInfoFile(string a, string c)
    {
      FileStream u = null;
      try
      {
        // Creates the target folder on first use.
        if (!Directory.Exists(a))
          Directory.CreateDirectory(a);

        // Nothing is written, and no empty file is left behind, when the type belongs to no
        // connector.
        string t = GenerateConnectorXml(c);
        if (t == null)
          return;


        // The path is a plain concatenation, so "conn/" and "email" give "conn/email.info";
        // FileMode.Create overwrites an existing file.
        u = new FileStream(a + c + ".info",  
                           FileMode.Create, FileAccess.Write);
        // Encodes with the context encoding, the same UTF-8 that ParseFile decodes with.
        byte[] r = context.Encoding.GetBytes(t);
        u.Write(r, 0, r.Length);
      }
      catch (Exception s)
      {
        throw s;
      }
      finally
      {
        if (u != null)
          u.Close();
      }
    }
    
    #region Read File

    // Load the connector info from an XML file

    public bool ParseFile(string a)
    {
      bool c = false;
      try
      {
        // A new parser per call keeps state from an earlier parse from carrying over.
        context.Sink = new XmlStreamParser(this, this);
        context.Sink.SetTreeEnabled(true);

        FileInfo d = new FileInfo(a);

        assemblyFile = new FileStream(a, FileMode.Open, FileAccess.Read);
        // One Decoder is kept across all chunks so that a multi-byte UTF-8 character split between
        // two 1024-byte reads still decodes correctly.
        Decoder e = context.Encoding.GetDecoder();
        // GetMaxCharCount gives the most chars one full buffer can yield, so GetChars never
        // overruns the array.
        char[] chars = new char[context.Encoding.GetMaxCharCount(readBuffer.Length)];
        int h;
        while ((h = assemblyFile.Read(readBuffer, 0, readBuffer.Length)) != 0)
        {
          int n = e.GetChars(readBuffer, 0, h, chars, 0);
          context.Sink.WriteRaw(new string(chars, 0, n));
        }

        // Reached only if every chunk was read and parsed; any exception leaves the result false.
        c = true;
      }
      catch (Exception j)
      {
      }
      finally
      {
        // The file is closed whether or not parsing failed.
        if (assemblyFile != null)
          assemblyFile.Close();
      }

      return c;
    }
    #endregion // Read File

    
    #region Constructor Functions

    // Constructor function - directory for the connector info files

    public ConnectorCatalog(string a)
    {
      // The three main constructors set the same defaults; only connectorPath and assemblyCatalog
      // differ.
      context = new DsaPrivateKeyReader.DsaWriteContext();
      context.Writer = null;                 // current entry

      assemblyCatalog = null;
      logger = null;
      connectorPath = null;
      context.Name = "";
      Operations = new SortedList();    // operations
      this.Formatters = new SortedList();   // formatters
      Connectors = new SortedList();    // connectors

      context.Sink = null;
      this.readBuffer = new byte[1024]; // Buffer size
      namespaceUri = "http://www.vendor.example/ns?BeldeVio/v2/";
      
      // UTF-8 is used both for reading .info files and for writing them.
      context.Encoding = new UTF8Encoding();
      this.assemblyFile = null;   // Opened only while parsing a file

      // The public constructors leave assemblyCatalog null, so LoadTypes can run only on instances
      // built by the internal ones.
      connectorPath = a;
    }

    // Constructor function
   
    public ConnectorCatalog()
    {
      context = new DsaPrivateKeyReader.DsaWriteContext();
      context.Writer = null;                 // current entry

      assemblyCatalog = null;
      logger = null;
      connectorPath = null;
      context.Name = "";
      Operations = new SortedList();    // operations
      this.Formatters = new SortedList();   // formatters
      Connectors = new SortedList();    // connectors

      context.Sink = null;
      this.readBuffer = new byte[1024]; // Buffer size
      namespaceUri = "http://www.vendor.example/ns?BeldeVio/v2/";
      
      context.Encoding = new UTF8Encoding();
      this.assemblyFile = null;   // Opened only while parsing a file

      connectorPath = null;
    }

    // Constructor Function
    
    internal ConnectorCatalog(string a, IFolderNavigator c)
    {
      context = new DsaPrivateKeyReader.DsaWriteContext();
      context.Writer = null;                 // current entry

      assemblyCatalog = null;
      logger = null;
      connectorPath = null;
      context.Name = "";
      Operations = new SortedList();    // operations
      this.Formatters = new SortedList();   // formatters
      Connectors = new SortedList();    // connectors
      
      context.Sink = null;
      this.readBuffer = new byte[1024]; // Buffer size
      namespaceUri = "http://www.vendor.example/ns?BeldeVio/v2/";
      
      context.Encoding = new UTF8Encoding();
      this.assemblyFile = null;   // Opened only while parsing a file

      connectorPath = a;
      // Requires the navigator to actually be an AssemblyCatalog, otherwise the cast throws.
      assemblyCatalog = (AssemblyCatalog)(object) c;
    }

    // Constructor Function

    internal ConnectorCatalog(string a, IFolderNavigator c, Logger d) : this(a, c)
    {
      logger = d;
    }

    // Constructor Function

    internal ConnectorCatalog(string a, IFolderNavigator c, Logger d, string h) : this(a, c, d)
    {
      // Name suffixes the shared cache keys, so catalogs with different names keep separate caches
      // and those with equal names share one.
      context.Name = h;
    }
    #endregion   // Constructor Functions


    #region Load Types
    // Load all the connectors from the connector assemblies

    public int LoadTypes()
    {
      // Counts successful insertions across all four groups; a type name stored twice is counted
      // twice.
      int a = 0;
      foreach (ConnectorAssembly t in assemblyCatalog.EnumerateAssemblies())
      {
        ConnectionSettings16 d = null;
        try
        {
          d = t.GetAssemblyInfo();
          // If reading the assembly info fails, the whole assembly is skipped, including its
          // operations and formatters.
          Connectors[d.Copyright.ToLower()] = d;
        }
        catch (Exception h)
        {
          if (logger != null)
            logger.WriteMessage("error", "Failed to get the assembly information of a connector assembly." + h.Message);
          continue;
        }
        
        // Load the meta data for operation nodes
        foreach (FormatterEntry r in t.GetFormatters(1))
        {
          try
          {
            // Group 1 holds operations; Path is left unset for them.
            ConnectorInfo j = new ConnectorInfo();
            j.TypeName = r.Name;
            j.Name = r.Alias;
            j.Label = r.GetUsage();
            // Key is the last '/'-separated part of Author, lower-cased: "x/y/MailMod" gives
            // "mailmod".
            j.Key = d.Author.Split("/"[0])[d.Author.Split("/"[0]).Length - 1].ToLower();

            Operations[j.TypeName] = j;

            // Records the part before the first dot as a type the connector serves; for example
            // "Email.Send" adds "Email", which GenerateConnectorXml later matches. Names without a
            // dot add nothing.
            int l = r.Name.IndexOf(".");
            if (l != -1)
              d.Attributes[r.Name.Substring(0, l)] = r.Name.Substring(0, l);
            
            a ++;
          }
          catch (Exception k)
          {
            // A failing entry is logged and skipped without stopping the rest of the assembly.
            if (logger != null)
              logger.WriteMessage("error", "Failed to get the meta data for the type:" + r.Name + ". Error: " + k.Message);
          }
        }
        
        // Load the meta data for attribute nodes
        foreach (FormatterEntry r in t.GetFormatters(2))
        {
          try
          {
            ConnectorInfo j = new ConnectorInfo();
            j.TypeName = r.Name;
            j.Name = r.Alias;
            j.Label = r.GetUsage();
            j.Key = d.Author.Split("/"[0])[d.Author.Split("/"[0]).Length - 1].ToLower();
            // Path tags the group the formatter came from and is written back as the type
            // attribute.
            j.Path = "Attribute";

            Formatters[j.TypeName] = j;

            a ++;
          }
          catch (Exception k)
          {
            if (logger != null)
              logger.WriteMessage("error", "Failed to get the meta data for the type:" + r.Name + ". Error: " + k.Message);
          }
        }
        
        // Load the meta data for item nodes
        foreach (FormatterEntry r in t.GetFormatters(3))
        {
          try
          {
            ConnectorInfo j = new ConnectorInfo();
            j.TypeName = r.Name;
            j.Name = r.Alias;
            j.Label = r.GetUsage();
            j.Key = d.Author.Split("/"[0])[d.Author.Split("/"[0]).Length - 1].ToLower();
            j.Path = "Item";

            Formatters[j.TypeName] = j;
            a ++;
          }
          catch (Exception k)
          {
            if (logger != null)
              logger.WriteMessage("error", "Failed to get the meta data for the type:" + r.Name + ". Error: " + k.Message);
          }
        }
        
        // Load the meta data for feed nodes
        foreach (FormatterEntry r in t.GetFormatters(4))
        {
          try
          {
            ConnectorInfo j = new ConnectorInfo();
            j.TypeName = r.Name;
            j.Name = r.Alias;
            j.Label = r.GetUsage();
            j.Key = d.Author.Split("/"[0])[d.Author.Split("/"[0]).Length - 1].ToLower();
            j.Path = "Feed";

            this.Formatters[j.TypeName] = j;
            a ++;
          }
          catch (Exception k)
          {
            if (logger != null)
              logger.WriteMessage("error", "Failed to get the meta data for the type:" + r.Name + ". Error: " + k.Message);
          }
        }
      }

      return a;
    }
    #endregion   // Load Types

    
    // Save the info XML for every connector

    public void WriteAllInfoFiles(string a)
    {
      // Writes one file per type listed in each connector's Attributes, always into connectorPath.
      foreach (ConnectionSettings16 c in Connectors.Values)
      {
        foreach (string d in c.Attributes.U())
          SaveInfoFile(connectorPath, d);
      }
    }


    // This method saves the connector info in the shared memory

    public void SaveCaches()
    {
      try
      {
        // The static table is shared by every instance, so access to it is serialized.
        lock (cacheLock)
        {
          // The list objects themselves are stored, so later changes to these lists show up in any
          // restore.
          sharedCache["_opcache" + context.Name] = Operations;
          sharedCache["_formatcache" + context.Name] = this.Formatters;
          sharedCache["_modcache" + context.Name] = Connectors;
        }
      }
      catch (Exception a)
      {
      }
    }


    // This method loads the connector info from the shared memory

    public bool RestoreCaches()
    {
      // The lists are replaced with empty ones before lookup, so a failed restore never leaves stale entries.
      Operations = new SortedList();
      this.Formatters = new SortedList();
      Connectors = new SortedList();

      int a = 0;
      try
      {
        // Uses the same lock as SaveCaches so that a restore never sees a half-written set.
        lock (cacheLock)
        {
          SortedList c;
          // A missing key gives null; an entry of another type makes the cast throw, which leaves
          // the count short.
          c = (SortedList) sharedCache["_modcache" + context.Name];
          if (c != null)
          {
            Connectors = c;
            ++ a;
          }

          c = (SortedList) sharedCache["_opcache" + context.Name];
          if (c != null)
          {
            Operations = c;
            ++ a;
          }

          c = (SortedList) sharedCache["_formatcache" + context.Name];
          if (c as SortedList != null)
          {
            this.Formatters = (SortedList) c;
            ++ a;
          }
        }
      }
      catch (Exception d)
      {
      }

      bool h;
      // All three lists must be found; a partial restore is discarded and the catalog is left
      // empty.
      if (a == 3)
        h = true;
      else
      {
        Operations = new SortedList();
        this.Formatters = new SortedList();
        Connectors = new SortedList();
        h = false;
      }
      return h;
    }


    // Load the connector info from the given XML text

    public bool ParseXmlText(string a)
    {
      bool c = false;
      try
      {
        context.Sink = new XmlStreamParser(this, this);
        // Unlike ParseFile, this enables capture on the parser before feeding it the whole text at
        // once.
        context.Sink.SetCapture(true);
        context.Sink.SetTreeEnabled(true);
        context.Sink.WriteRaw(a);
        c = true;
      }
      catch (Exception d)
      {
      }

      return c;
    }
    
    
    #region The XML Reader Event Functions

    public void OnStartDocument(string a)
    {
      // Appends text to the entry being built, if any, so it builds up in Label.
      if (context.Writer != null)
      {
        ConnectorInfo d = context.Writer;
        d.Label += a;
      }
    }


    public void OnEndDocument(string a)
    {
    }
    
    
    // Handle callback from the XML reader and load the type info into the appropriate tables

    public void ProcessEntry(string a, string c, string d, bool h)
    {
      // Attribute names and values of the current node are copied into parallel lists k and m, so
      // the index found in k selects the value in m.
      XPathNode j = (XPathNode)(object) context.Sink.documentRoot;
      UntypedList k = new UntypedList();
      UntypedList m = new UntypedList();
      for (int n = 0; n < j.Namespaces.CountItems(); n++)
      {
        ServerEntry p = (ServerEntry) j.Namespaces.GetAt(n);
        k.Add(p.GetKey());
        m.Add(p.GetExtra());
      }


      // Save the connector info

      if (c == "connector")
      {
        ConnectionSettings16 r = new ConnectionSettings16();
        
        int t = -1;
        // jar is read first and library after it, so library wins when both are present, matching
        // the order GenerateConnectorXml writes them in.
        if ((t = k.IndexOf("jar")) != -1)
          r.Copyright = (string) m.GetAt(t);
        if ((t = k.IndexOf("library")) != -1)
          r.Copyright = (string) m.GetAt(t);
        if ((t = k.IndexOf("product")) != -1)
          r.Language = (string) m.GetAt(t);
        if ((t = k.IndexOf("configuration")) != -1)
          r.Title = (string) m.GetAt(t);
        if ((t = k.IndexOf("company")) != -1)
          r.Name = (string) m.GetAt(t);
        if ((t = k.IndexOf("copyright")) != -1)
          r.Description = (string) m.GetAt(t);
        if ((t = k.IndexOf("description")) != -1)
          r.Link = (string) m.GetAt(t);
        if ((t = k.IndexOf("title")) != -1)
          r.Type = (string) m.GetAt(t);
        if ((t = k.IndexOf("version")) != -1)
          r.Owner = (string) m.GetAt(t);
        if ((t = k.IndexOf("keywords")) != -1)
          r.Category = (string) m.GetAt(t);
        if ((t = k.IndexOf("url")) != -1)
          r.Version = (string) m.GetAt(t);
        if ((t = k.IndexOf("platforms")) != -1)
          r.Provider = (string) m.GetAt(t);

        // Connectors without a library or jar value are not stored.
        if (!"".Equals(r.Copyright))
          Connectors[r.Copyright] = r;
      }

      // Relies on OnStartElement having created context.Writer for this element.
      if (c == "operation" || c == "formatter")  // Save operations and formatters
      {
        int t = -1;
        if ((t = k.IndexOf("name")) != -1)
          context.Writer.TypeName = (string) m.GetAt(t);
        if ((t = k.IndexOf("shortname")) != -1)
          context.Writer.Name = (string) m.GetAt(t);
        if ((t = k.IndexOf("modname")) != -1)
          context.Writer.Key = (string) m.GetAt(t);
        if ((t = k.IndexOf("type")) != -1)
          context.Writer.Path = (string) m.GetAt(t);

        object s = null;
        // An info child, when present, replaces any text built up in Label.
        XPathNode x = j.FindChild("info");
        s = x;
        if (s != null)
          context.Writer.Label = ((XPathNode) s).scope.q(((XPathNode) s).Line, ((XPathNode) s).Tag);

        // Operations and formatters are keyed by type name, so a repeated name replaces the
        // earlier entry.
        if (c.Equals("operation"))
          Operations[context.Writer.TypeName] = context.Writer;
        else
          this.Formatters[context.Writer.TypeName] = context.Writer;

        // Cleared so that text events after this element no longer add to the stored entry.
        context.Writer = null;
      }
    }


    public void OnComment(string a)
    {
    }
    
    
    public void NotifyRecordUpdated(int a, string c)
    {
    }
    

    public void OnAttributeList(string a, string[] c)
    {
    }

    
    public void OnEntityReference(string a)
    {
    }

    public void OnDoctype(string a)
    {
    }
    

    public void OnXmlDeclaration(string a)
    {
    }

    
    public void OnCData(string a, string c)
    {
      // Only CDATA sections add to Label, and this needs an open operation or formatter entry.
      if (a == "CDATA")
      {
        ConnectorInfo d = context.Writer;
        d.Label += c;
      }
    }


    // Start of an element
    
    public void OnStartElement(string a, string c, string d, bool h)
    {
      // Each operation or formatter start gives a fresh entry that the CDATA and text events fill
      // and that ProcessEntry stores.
      if (c == "operation" || c == "formatter")
      {
        ConnectorCatalog o = this;
        object j = new ConnectorInfo();
        o.context.Writer = (ConnectorInfo) j;
      }
    }


    public void OnEndElement(string a, string c)
    {
    }
    #endregion   // The XML Reader Event Functions

    
    // Shared memory for persisting the connector info
    
    static Hashtable sharedCache = new Hashtable();
    /// <summary>
    /// Guards sharedCache for SaveCaches and RestoreCaches across all instances.
    /// </summary>
    static object cacheLock = new object();
  }
}
