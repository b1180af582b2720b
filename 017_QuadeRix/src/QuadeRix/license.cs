using System;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.Web;
using System.Web.Configuration;
using System.Web.SessionState;
using System.Xml.Serialization;
using MelmeTro;
using MelmeTro.ExcelportOps;
using MelmeTro.includes;
using MelmeTro.BeldeVio;
using MelmeTro.ScpportOps;
using MelmeTro.src;

namespace QuadeRix
{
  internal sealed class ParseBuffer
  {
      internal string Text = "";
  }

  internal sealed class RequestInfo
  {
    public string Address;
    public string Username;
    public long StartTicks;
    public long EndTicks;
    public string Method;
    public string Path;
    public string Query;
    public string Fragment;
    public string Header;
    public string Body;
    public string Reason;
  }

  internal sealed class CertificateOptions
  {
    public string Subject;
    public IFolderLookup Store;
    public string Issuer;
    public string Thumbprint;
    public string SerialNumber { get { return G; } set { G = value; } } // the info request, read as G
    public string FriendlyName { get { return C as string; } set { C = value; } } // the @fmtoptions lines, read as C
    public byte[] RawData;
    public bool HasPrivateKey;
    public bool IsExportable { get { return K; } set { K = value; } } // @ctable, read as K
    public string KeyUsage { get { return H as string; } set { H = value; } } // @csize, read as H
    public string Algorithm;
    public bool IsMachineKey;
    public string Provider;
    public bool IsValid;
    public bool IsTrusted;
    public string Container { get { return O; } set { O = value; } } // the jsonp callback, read as O
    public string Password;
    public string Alias;
    public string Oid;
    public string Extension;
    public string Version;
    public string Policy;
    public string Signature;
    public string Purpose;
    public string Location;
    public string Name;
    public string Description;
    public string Scheme { get { return E; } set { E = value; } } // the @authtoken value, read as E
    public string Pattern { get { return p; } set { p = value; } } // the output format, read as p
    public bool IsArchived;
    public bool IsCached = false;
    public ObjectStack Validity = new ObjectStack();
    public ObjectTable Attributes = new ObjectTable();
    public UntypedList Chain = new UntypedList();
    public bool IsEnabled = true;

    /// <summary>
    /// seed and check are not used here. The result is whatever GetPublicKeyBlob returns, cast with
    /// as, so it is null if that is not a byte array.
    /// </summary>
    internal static byte[] ExtractPublicKey(nsoftware.Sys.Internal.Public.CERT_PUBLIC_KEY_INFO keyInfo, int seed, short check)
    {
      return nsoftware.Sys.Internal.Public.CertLib.GetPublicKeyBlob(keyInfo) as byte[];
    }

    // The state a script context keeps while it runs, by the names the engine reads it under.
    public string D;
    public string l;
    public string j;
    public string p;
    public string G;
    public string E;
    public string O;
    public string B;
    public string ContentType;
    public string khf;
    public string y;
    public string V;
    public string khg;
    public string N;
    public string T;
    public string q;
    public string khh;
    public string nodeSalt;
    public string approot;
    public string appbin;
    public byte[] khc;
    public object C;
    public object u;
    public object H;
    public bool o;
    public bool F;
    public bool K;
    public bool khi;
    public bool R;
    public UntypedList A = new UntypedList();
    public ObjectTable Operations = new ObjectTable();
  }

  internal sealed class ColumnReader
  {
    internal int Index = -1;
    internal string Name = null;
    internal string Value = null;
    internal bool IsNull = false;
    internal string NamespaceUri = null;
    internal string LocalName = null;
    internal bool IsAttribute = false;
    internal bool IsEmpty = false;

    /// <summary>
    /// seed and check are not used. The value comes straight from the reader's indexer, with no
    /// null or DBNull handling.
    /// </summary>
    internal static object ReadColumn<T0>(T0 reader, int index, int seed, char check) where T0 : System.Data.Common.DbDataReader
    {
      return reader[index];
    }
  }

  /// <summary>
  /// Matches a file by name against a pattern that defaults to "*".
  /// </summary>
  internal sealed class PatternFilter : ICutoffChecker
  {
    private CDataMySqlProvider.ProviderInfo pattern;

    public PatternFilter()
    {
      this.pattern = new CDataMySqlProvider.ProviderInfo();
      this.pattern.Value = "*";
    }

    public PatternFilter(string value)
    {
      this.pattern = new CDataMySqlProvider.ProviderInfo();
      this.pattern.Value = "*";
      // The "*" set just above is always replaced, even when value is null.
      this.pattern.Value = value;
    }

    public bool IsBeforeCutoff(FileInfoWrapper file, string name)
    {
      FileInfoWrapper info = new FileInfoWrapper(file.GetPath(), name);
      // Both the wrapper check RV and a name comparison with the pattern must pass.
      return info.IsDirectory() && RsbUtilities.EqualsInvariant(name, this.pattern.Value);
    }

    /// <summary>
    /// The process working folder, which may change while the program runs.
    /// </summary>
    internal static string GetWorkingFolder(int tag1, char tag2)
    {
      return Directory.GetCurrentDirectory();
    }
  }
}
