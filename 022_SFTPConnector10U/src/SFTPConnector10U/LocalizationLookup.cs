/*
 * Provides the file, command and URL helpers of an SFTP connector, together with base classes that
 * turn a partner's settings item into lookup tables. Failed transfers are tracked in the file name
 * through a ".failed." marker with an attempt count, and the file's last-write time gates when a
 * retry may run. Command lines and paths get macros such as %server%, %filename% and
 * %dateformat:...% replaced, quoting each value for a command line. ConnectorBase.FireItem fills
 * the properties, headers and tasks that the ITransferPaths getters read, so those getters return
 * only defaults, or null from the two log-folder getters, until FireItem has run.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Text;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using MelmeTro;
using MelmeTro.Formatters;
using System.Text.RegularExpressions;
using System.Web;
using System.Reflection;
using SftpClient = QuadeRix.SftpConnection2;

namespace SFTPConnector10U {
public class LocalizationLookup {

/// <summary>
/// Matches sixteen two-character word groups joined by colons: fifteen "xx:" pairs plus a final
/// "xx", so the shortest full match is 47 characters.
/// </summary>
public static Regex FingerprintRegex = new Regex("(\\w{2}:){15}\\w{2}", RegexOptions.Compiled);
public static string Current = null;
public static string ContinueValue = "continue";
public static string DefaultLanguage = "en";
/// <summary>
/// Caches one ResourceManager per resource name for GetResourceString; it is static, so all callers
/// share the cache.
/// </summary>
private static PropertyTable resourceManagers = new PropertyTable();

/// <summary>
/// The service's request is cast to HttpRequest and then returned through "as"; ResolveUrl relies
/// on it for the current URL.
/// </summary>
public static HttpRequest GetRequest(RSBContext context)
{
  object request = (HttpRequest) FileStringHelper.GetHttpService(context).GetRequest();
  return request as HttpRequest;
}

public static void NotifyAdministrator(RSBContext context, LocalSettingsFeed settings, string subject, string message)
{
  string mailFeed = null;
  try {
    mailFeed = context.GetInput("mailfeed");
    // Without a mail feed nothing is sent and nothing is logged.
    if(!FileStringHelper.IsNullOrEmpty(mailFeed)) {
      RSBItem item = context.CreateItem();
      item.SetAttr("subject", subject);
      item.SetAttr("message", message);
      context.Call(mailFeed, item);
    }
  } catch(RSBException ex) {
    ((RSBLogService) context.GetService("log.service")).LogError("An attempt was made to notify the administrator via email that has failed: " + ex.Message);
  }
}

public static void WriteText(RSBContext context, string path, string text, bool append)
{
  string value = text;
  // A null text writes nothing, and no empty file is created.
  if(value == null)
    return;
  // Encodes as US-ASCII before handing the bytes to WriteBytes.
  byte[] data = FileStringHelper.GetEncodedBytes(value, "US-ASCII");
  WriteBytes(context, path, data, append);
}

public static void WriteBytes(RSBContext context, string path, byte[] data, bool append)
{
  // A null array or an empty path is a silent no-op, not an error.
  if(data == null || FileStringHelper.IsNullOrEmpty(path))
    return;
  try {
    // The flag pair is the inverse of append, then append itself; any failure is rethrown wrapped
    // in SftpConnectorException.
    FileStringHelper.WriteBytesOptional(context, data, path, !append, append);
  } catch(Exception ex) {
    throw new SftpConnectorException(ex);
  }
}

/// <summary>
/// True once the file exists, passes IsPathValid and has gone unwritten for interval seconds: with
/// interval 10 and a last write at 12:00:00, it is false at 12:00:09 and true from 12:00:10.
/// </summary>
public static bool IsFileSettled(string path, int interval)
{
  FileHandle file = new FileHandle(path);
  return file.Exists() && file.IsPathValid() && FileStringHelper.AddSeconds(new DateTime(FenreNix.UnixTime.FromUnixTime(file.GetLastWriteTicks())), interval).CompareTo(FileStringHelper.GetCurrentTime()) <= 0;
}

/// <summary>
/// Returns 0 when the name has no ".failed." marker; otherwise the parsed count, with 1 as the
/// fallback when parsing fails. Any exception becomes an RSBException naming the path.
/// </summary>
public static int GetAttemptCount(RSBContext context, string path)
{
  try {
    string name = FileStringHelper.GetFileName3(context, path);
    int index = name.IndexOf(".failed.", StringComparison.Ordinal);
    return (index == -1) ? 0 : FileStringHelper.ParseIntOrDefault(FileStringHelper.ToStringOrEmpty(name).Substring(1), 1);
  } catch(Exception) {
    throw new MelmeTro.RSBException((string) null, "Attempts for file " + path + " could not be returned.");
  }
}

/// <summary>
/// A file never marked failed is always allowed; otherwise CanRetry decides on the attempt limit
/// and interval.
/// </summary>
public static bool ShouldRetry(RSBContext context, string path, int maxAttempts, int retryInterval)
{
  bool retry = false;
  try {
    int attempts = GetAttemptCount(context, path);
    FileHandle file = new FileHandle(path);
    if(attempts == 0)
      retry = true;
    else
      retry = CanRetry(context, path, maxAttempts, retryInterval);
    // Touching the last-write time restarts the retry clock, so the next CanRetry waits a full
    // retryInterval from now.
    if(retry)
      file.SetLastWriteTicks(FenreNix.UnixTime.ToUnixTime(FileStringHelper.GetCurrentTime().Ticks));
  } catch(Exception) {
  }
  return retry;
}

public static bool CanRetry(RSBContext context, string path, int maxAttempts, int retryInterval)
{
  try {
    int attempts = GetAttemptCount(context, path);
    FileHandle file = new FileHandle(path);
    // A maxAttempts of 0 means no limit. With maxAttempts 5, a file at attempt 5 is refused.
    if(maxAttempts != 0 && attempts >= maxAttempts)
      return false;
    // Same timing test as IsFileSettled, using retryInterval as the number of seconds.
    if((file.Exists() && file.IsPathValid()) && FileStringHelper.AddSeconds(new DateTime(FenreNix.UnixTime.FromUnixTime(file.GetLastWriteTicks())), retryInterval).CompareTo(FileStringHelper.GetCurrentTime()) <= 0)
      return true;
  } catch(Exception) {
  }
  return false;
}

public static string MoveFile(RSBContext context, string path, string directory)
{
  // The destination folder is created before the move so the move can succeed.
  FileStringHelper.CreateDirectory(context, directory);
  // Drops the ".failed." marker and everything after it: "out/a.txt.failed.2" becomes "out/a.txt".
  // A marker at index 0 is left in place.
  string target = path.IndexOf(".failed.", StringComparison.Ordinal) > 0 ? path.Substring(0, path.IndexOf(".failed.", StringComparison.Ordinal)) : path;
  // The stripped path is then resolved against the destination directory to give the final target.
  target = FileStringHelper.ResolveTemplatePath(context, target, directory);
  FileStringHelper.MoveFile(path, target);
  return target;
}

public static string MarkFailed(RSBContext context, LocalSettingsFeed settings, string path)
{
  return MarkFailed(context, settings, path, null);
}

/// <summary>
/// Renames the file so that GetAttemptCount and GetBaseName can read its state from the name. The
/// optional suffix adds ".suffix" to both the ".etag" and ".msgid" markers it looks for and to the
/// ".failed" marker it writes.
/// </summary>
public static string MarkFailed(RSBContext context, LocalSettingsFeed settings, string path, string suffix)
{
  int attempt = 1;
  string target = "";
  try {
    string name = FileStringHelper.GetFileName3(context, path);
    string extra = FileStringHelper.IsNullOrEmpty(suffix) ? "" : "." + suffix;
    int failedIndex = name.IndexOf(".failed.", StringComparison.Ordinal);
    int etagIndex = name.IndexOf(".etag" + extra, StringComparison.Ordinal);
    int msgIdIndex = name.IndexOf(".msgid" + extra, StringComparison.Ordinal);
    // First failure: any ".etag" marker is cut, else any ".msgid" marker, before ".failed.1" is
    // appended. For example, "a.txt.etag" becomes "a.txt.failed.1" and "a.txt" becomes
    // "a.txt.failed.1".
    if(failedIndex == -1) {
      if(etagIndex > -1) {
        target = FileStringHelper.CombineRelativePath(FileStringHelper.GetDirectoryName(path), name.Substring(0, etagIndex) + ".failed" + extra + ".1");
      } else if(msgIdIndex > -1) {
        target = FileStringHelper.CombineRelativePath(FileStringHelper.GetDirectoryName(path), name.Substring(0, msgIdIndex) + ".failed" + extra + ".1");
      } else {
        target = FileStringHelper.CombineRelativePath(FileStringHelper.GetDirectoryName(path), name + ".failed" + extra + ".1");
      }
    } else {
      attempt = FileStringHelper.ParseIntOrDefault(FileStringHelper.ToStringOrEmpty(path).Substring(1), 1);
      attempt++;
      target = FileStringHelper.CombineRelativePath(FileStringHelper.GetDirectoryName(path), FileStringHelper.GetFileNameWithoutExtension(context, name) + "." + attempt);
    }
    FileStringHelper.MoveFile(path, target);
    return target;
  } catch(Exception ex) {
    ((RSBLogService) context.GetService("log.service")).LogError("File could not be marked as failed: " + FileStringHelper.ExceptionMessage(ex) + "\r\n\t" + path + " is unchanged.");
    // Returns the path the caller should keep using. Since the rename did not happen, that is the
    // original path.
    return path;
  }
}

/// <summary>
/// Returns the list of paths to send. If the file service's assembly name begins with
/// "MelmeTro.SharePoint", the path is taken as given without touching the disk.
/// </summary>
public static ItemList GetFilesToSend(RSBContext context, LocalSettingsFeed settings, string path)
{
  ItemList files = new ItemList();
  try {
    object fileService = context.GetService("file.service");
    if(fileService != null && fileService.GetType().Assembly.FullName.StartsWith("MelmeTro.SharePoint")) {
      files.Add(path);
    } else {
      FileHandle file = new FileHandle(path);
      if(file.Exists()) {
        // A path that passes IsPathValid is sent on its own. Otherwise, if CheckCertificate holds,
        // the path is read as a directory.
        if(file.IsPathValid()) {
          files.Add(file.GetPath());
        } else if(file.CheckCertificate()) {
          // Directory.GetFiles lists only the top level, so files in subfolders are not sent.
          string[] entries = Directory.GetFiles(path);
          int index = 0;
          while(index < entries.Length) {
            if(File.Exists(entries[index])) {
              files.Add(entries[index]);
            }
            index++;
          }
        }
      } else {
        // This exception is caught just below, logged, and wrapped like every other failure.
        throw new RSBException("sendfile", "File or directory not found.");
      }
    }
  } catch(Exception ex) {
    ((RSBLogService) context.GetService("log.service")).LogError(ex);
    throw new SftpConnectorException(ex);
  }
  return files;
}

public static void RunCommand(string command, string arguments, SftpClient client, string fileName, ConnectorBase connector)
{
  // The arguments are expanded before the process starts, so macros in them see the client's host
  // name and the file name.
  arguments = ExpandCommandArgs(arguments, client, fileName, connector);
  StartProcess(command, arguments);
}

/// <summary>
/// An empty command does nothing.
/// </summary>
private static void StartProcess(string command, string arguments)
{
  if(!FileStringHelper.IsNullOrEmpty(command)) {
    try {
      Process process = new Process();
      process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
      FileSystemInfo file = new FileInfo(command);
      // The working directory is the folder that holds the command file.
      process.StartInfo.WorkingDirectory = ((FileInfo) file).Directory.FullName;
      if(!(arguments == null || arguments == "")) {
        process.StartInfo.Arguments = arguments;
      }
      process.StartInfo.RedirectStandardInput = true;
      process.StartInfo.FileName = command;
      process.StartInfo.UseShellExecute = false;
      // The process is started and not waited on, so its exit code and output are not checked
      // here. A start failure becomes an Exception naming the command.
      process.Start();
    } catch(Exception ex) {
      throw new Exception(FileStringHelper.Format("{0} could not be run: {1}", new string[] {command, FileStringHelper.ExceptionMessage(ex)}));
    }
  }
}

/// <summary>
/// Reduces a path to its file name without the state markers. ".failed." wins over ".etag.", which
/// wins over ".msgid.". For example, "a.txt.failed.3" gives "a.txt" and "b.xml.etag.7" gives
/// "b.xml".
/// </summary>
public static string GetBaseName(RSBContext context, string path)
{
  path = FileStringHelper.GetFileName3(context, path);
  int failedIndex = path.IndexOf(".failed.", StringComparison.Ordinal);
  int etagIndex = path.IndexOf(".etag.", StringComparison.Ordinal);
  int msgIdIndex = path.IndexOf(".msgid.", StringComparison.Ordinal);
  if(failedIndex != -1)
    return path.Substring(0, failedIndex);
  if(etagIndex >= 0)
    return path.Substring(0, etagIndex);
  if(msgIdIndex >= 0)
    return path.Substring(0, msgIdIndex);
  return path;
}

public static string ExpandCommandArgs(string text, SftpClient client, string fileName, ConnectorBase connector)
{
  if(!FileStringHelper.IsNullOrEmpty(text)) {
    // %server% becomes the client's host name, quoted if needed; the general macros follow in
    // ExpandMacros.
    text = FileStringHelper.ReplaceFirst(text, "%server%", QuoteIfNeeded(client.GetHostName()));
    return ExpandMacros(text, fileName, connector);
  }
  return text;
}

public static string ExpandFileMacros(string text, string path, RSBContext context)
{
  if(!FileStringHelper.IsNullOrEmpty(text)) {
    // %name% gets the file name and %ext% gets what GetFileNameWithoutExtension returns for the
    // path, each quoted if needed, before %dateformat:...% is applied.
    string name = FileStringHelper.GetFileName3(context, path);
    text = FileStringHelper.ReplaceFirst(text, "%name%", QuoteIfNeeded(name));
    string extension = FileStringHelper.GetFileNameWithoutExtension(context, path);
    text = FileStringHelper.ReplaceFirst(text, "%ext%", QuoteIfNeeded(extension));
    return ExpandDateFormat(text);
  }
  return text;
}

public static string ExpandMacros(string text, string fileName, ConnectorBase connector)
{
  if(!FileStringHelper.IsNullOrEmpty(text)) {
    // The organization is the friendly name, else the org name, else an empty string, which
    // QuoteIfNeeded turns into "".
    string organization = FileStringHelper.DefaultIfEmpty(connector.GetProperty("a2p:friendlyname"), FileStringHelper.DefaultIfEmpty(connector.GetProperty("a2p:orgname"), ""));
    text = FileStringHelper.ReplaceFirst(text, "%organization%", QuoteIfNeeded(organization));
    text = FileStringHelper.ReplaceFirst(text, "%filename%", QuoteIfNeeded(fileName));
    text = FileStringHelper.ReplaceFirst(text, "%shortdate%", QuoteIfNeeded(FileStringHelper.DateToIsoString(FileStringHelper.GetCurrentTime())));
    text = FileStringHelper.ReplaceFirst(text, "%longdate%", QuoteIfNeeded(FileStringHelper.DateToLongString(FileStringHelper.GetCurrentTime())));
    // Order matters: fixed macros first, then %regexfilename:...%, then %dateformat:...% last.
    text = ExpandRegexFileName(text, fileName);
    return ExpandDateFormat(text);
  }
  return text;
}

public static string ExpandRegexFileName(string text, string fileName)
{
  // Only the first match is expanded. Because (.+) is greedy, the captured pattern runs to the
  // last % in the text.
  Regex macro = new Regex("%regexfilename:(.+)%");
  Match match = macro.Match(text);
  if(!match.Success) {
    return text;
  }
  Match fileMatch = new Regex(match.Groups[1].Value).Match(fileName);
  // The captured text is used as a pattern against the file name; the matched part replaces the
  // macro, and no match leaves an empty string.
  text = text.Replace(match.Value, fileMatch.Value.Length == 0 ? "" : QuoteIfNeeded(fileMatch.Value));
  return text;
}

protected internal static string ExpandDateFormat(string text)
{
  Regex macro = new Regex("%dateformat:(.+)%");
  Match match = macro.Match(text);
  if(match.Success) {
    // The captured text is the date format applied to the timestamp. string.Replace swaps every
    // copy of the exact macro text.
    return text.Replace(match.Value, FileStringHelper.FormatDate(QuadeRix.OpmlReader.GetTimestamp(44, 72), match.Groups[1].Value));
  }
  return text;
}

/// <summary>
/// Wraps a value in double quotes when it is empty or holds a space, tab, quote, &lt; or &gt;,
/// escaping it for a command line. Backslashes are doubled only before a quote or the closing
/// quote.
/// </summary>
private static string QuoteIfNeeded(string value)
{
  if(value == null)
    value = "";
  if(value.IndexOf(" ", StringComparison.Ordinal) >= 0 || value.IndexOf("\t", StringComparison.Ordinal) >= 0 || value.IndexOf("\"", StringComparison.Ordinal) >= 0 || value.IndexOf("<", StringComparison.Ordinal) >= 0 || value.IndexOf(">", StringComparison.Ordinal) >= 0 || value.Length == 0) {
    StringBuilder quoted = new StringBuilder();
    quoted.Append('"');
    int backslashes = 0;
    foreach(char c in value) {
      // Backslashes are counted rather than copied, because how many to write depends on the next
      // character.
      if(c == '\\') {
        backslashes++;
        continue;
      }
      if(c == '"') {
        // A run of n backslashes before a quote becomes 2n+1 so the quote stays literal. For
        // example, say "hi" becomes "say \"hi\"".
        quoted.Append('\\', backslashes * 2 + 1);
      } else {
        quoted.Append('\\', backslashes);
      }
      backslashes = 0;
      quoted.Append(c);
    }
    // Trailing backslashes are doubled so the closing quote is not escaped: a b\ becomes "a b\\".
    quoted.Append('\\', backslashes * 2);
    quoted.Append('"');
    value = quoted.ToString();
  }
  return value;
}

public static void RequestSslUrl(string url, string proxy)
{
  // The URL is requested with a timeout of 300 seconds. A given certificate (a file, or its encoded
  // text) is a server certificate accepted besides the ones the machine trusts.
  System.Net.HttpWebRequest client = (System.Net.HttpWebRequest) System.Net.WebRequest.Create(url);
  client.Timeout = 300 * 1000;
  if(!FileStringHelper.IsNullOrEmpty(proxy)) {
    X509Certificate accepted = File.Exists(proxy) ? new X509Certificate(proxy) : new X509Certificate(Encoding.ASCII.GetBytes(proxy));
    // Accepts the server when the platform finds no policy errors, or when the presented
    // certificate's hash equals the given one.
    client.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => errors == SslPolicyErrors.None || (certificate != null && certificate.GetCertHashString() == accepted.GetCertHashString());
  }
  // Only success matters; the response is closed unread, and any failure surfaces as the request's
  // exception.
  client.GetResponse().Close();
}

public static string ResolveUrl(RSBContext context, string url)
{
  try {
    HttpRequest request = GetRequest(context);
    string baseUrl = "";
    string httpPort = "80";
    string httpsPort = "443";
    string relative = "";
    string result = "";
    string scheme = request.Url.Scheme;
    string port = request.Url.Port.ToString();
    string host = request.Url.Host;
    string userInfo = request.Url.UserInfo;
    string path = request.Url.AbsolutePath;
    // The directory keeps its trailing slash: "/app/page.aspx" gives "/app/".
    string directory = path.Substring(0, path.LastIndexOf("/", StringComparison.Ordinal) + 1);
    baseUrl = scheme + "://";
    if(!FileStringHelper.IsNullOrEmpty(userInfo))
      baseUrl = baseUrl + userInfo + "@";
    baseUrl = baseUrl + host;
    // Port 80 or 443 is left out whatever the scheme, so https on port 80 also drops the port.
    if(!(port == httpPort || port == httpsPort))
      baseUrl = baseUrl + ":" + port;
    if(FileStringHelper.IsNullOrEmpty(url)) {
      result = baseUrl + directory;
    } else {
      relative = url;
      // A "~" path is resolved against the application path with a trailing slash. Other paths
      // lose a leading "/" and resolve against the current page's directory.
      if(relative.StartsWith("~")) {
        baseUrl = baseUrl + request.ApplicationPath;
        if(!baseUrl.EndsWith("/", StringComparison.Ordinal))
          baseUrl = baseUrl + "/";
        relative = FileStringHelper.FirstNonEmpty(relative, "~/", "");
      } else {
        if(relative.StartsWith("/"))
          relative = relative.Substring(1);
        baseUrl = baseUrl + directory;
      }
      string[] parts = FileStringHelper.SplitByString(relative, false, "?");
      result = baseUrl;
      result = result + parts[0];
      if(parts.Length > 1)
        result = result + "?" + parts[1];
    }
    return result;
  } catch(Exception) {
    // Any failure, including a missing request, is reported with this one message.
    throw new SftpConnectorException("The HttpContext cannot be null.");
  }
}

public static string BuildElement(string name, string value)
{
  // Name and value are inserted as given, and FileStringHelper.NewLine ends the element.
  string element = string.Concat(new string[] {"<", name, ">", value, "</", name, ">", FileStringHelper.NewLine});
  return element;
}

public static int GetCertStoreType(string path)
{
  // The whole string from ToStringOrEmpty is compared case-insensitively. .pfx and .p12 give 2,
  // .crt and .cer give 8, .p7b gives 11, and .pem or anything else gives 6.
  string extension = FileStringHelper.ToStringOrEmpty(path);
  if(PemEncoding.EqualsIgnoreCase(extension, ".pfx") || PemEncoding.EqualsIgnoreCase(extension, ".p12")) {
    return 2;
  }
  else if(PemEncoding.EqualsIgnoreCase(extension, ".crt") || PemEncoding.EqualsIgnoreCase(extension, ".cer")) {
    return 8;
  }
  else if(PemEncoding.EqualsIgnoreCase(extension, ".p7b")) {
    return 11;
  }
  else if(PemEncoding.EqualsIgnoreCase(extension, ".pem")) {
    return 6;
  }
  return 6;
}

public static string GetResourceString(string key, string resource, string culture)
{
  // An empty key or resource name gives an empty string, without looking anything up.
  if(FileStringHelper.IsNullOrEmpty(key) || FileStringHelper.IsNullOrEmpty(resource))
    return "";
  string resourceKey = resource;
  try {
    ResourceManager manager = null;
    if(resourceManagers.ContainsKey(resourceKey)) {
      manager = (ResourceManager) resourceManagers.GetValue(resourceKey);
    } else {
      // The manager is built once per resource name from this assembly and reused on later calls.
      manager = new ResourceManager("MelmeTro.As2connectOps.resx." + resource, typeof(LocalizationLookup).Assembly);
      resourceManagers.ReplaceValue(resourceKey, manager);
    }
    // An empty culture falls back to the culture the helper reports as current.
    return manager.GetString(key, FileStringHelper.IsNullOrEmpty(culture) ? QuadeRix.SheetReaderBase.GetCurrentCulture('-', 93) : new CultureInfo(culture));
  }
  catch (Exception) {
    // On any failure the key itself is returned, so callers still get readable text.
    return key;
  }
}

// The names the connector's operations call these members by.
public static string Culture { get { return DefaultLanguage; } set { DefaultLanguage = value; } }
public static string AutomatedSendUrl { get { return Current; } set { Current = value; } }
public static Regex StorePattern { get { return FingerprintRegex; } }
/// <summary>
/// GetHttpPathForVfsPath, WriteAllText, MakeXmlElement, TestSendUrl and GetStoreType forward
/// directly to the methods above with the same arguments.
/// </summary>
public static string GetHttpPathForVfsPath(RSBContext context, string vfsPath) { return ResolveUrl(context, vfsPath); }
public static void WriteAllText(RSBContext context, string path, string text, bool append) { WriteText(context, path, text, append); }
public static string MakeXmlElement(string name, string value) { return BuildElement(name, value); }
public static void TestSendUrl(string url, string cert) { RequestSslUrl(url, cert); }
public static int GetStoreType(string path) { return GetCertStoreType(path); }
}

public abstract class ConnectorBase : RSBCallback {
  /// <summary>
  /// Holds the settings under encoded attribute names; FireItem fills it and GetProperty reads it.
  /// </summary>
  protected internal PropertyTable properties;
  /// <summary>
  /// Stays null until an item carries "a2p:headername" values.
  /// </summary>
  protected internal PropertyTable headers;
  /// <summary>
  /// Stays null until an item carries "fa:Task_*" attributes.
  /// </summary>
  protected internal ArchiveSettings[] tasks;
  /// <summary>
  /// Set by FireItem and returned by the bool IsUploadMode.
  /// </summary>
  private bool loaded = false;
  internal string tag;
  internal string setPartnerFeed;

  /// <summary>
  /// The context is not kept here; only the empty property table is created.
  /// </summary>
  public ConnectorBase(RSBContext context) {
    this.properties = new PropertyTable();
  }

  public bool IsUploadMode()
  {
    return loaded;
  }

  // The name the settings classes built on this one call GetProperty by.
  public string F(string name) { return GetProperty(name); }

  public string GetProperty(string name)
  {
    // The name is encoded before lookup, in the same way FireItem encodes names before storing
    // values.
    return (string) this.properties.GetValue(QuadeRix.TransferEventsBase.EncodeValue(name, 935, 979));
  }

  public void FireItem(RSBItem item)
  {
    this.OnItem(item);
    // The constructor always creates properties, so any call to FireItem sets loaded.
    if(this.properties != null) {
      loaded = true;
    }

    string[] names = item.ListAttrs();
    for(int index = 0; index < names.Length; index++) {
      if(item.GetAttrCount(names[index]) == 1) {
        this.properties.ReplaceValue(QuadeRix.TransferEventsBase.EncodeValue(names[index], 185, 205), item.GetAttr(names[index]));
      }
      else
      {
        // A multi-valued attribute is stored as one comma-joined string: values "a" and "b" become
        // "a,b".
        string value = "";
        for(int valueIndex = 0; valueIndex < item.GetAttrCount(names[index]); valueIndex++) {
          value += (valueIndex > 0 ? "," : "") + item.GetAttr(names[index], valueIndex);
        }
        this.properties.ReplaceValue(QuadeRix.TransferEventsBase.EncodeValue(names[index], 511, 395), value);
      }
    }

    int headerCount = item.GetAttrCount("a2p:headername");
    if(headerCount > 0) {
      // Each item with headers replaces the whole table. Names and values pair up by index, and a
      // repeated name keeps its last value.
      this.headers = new PropertyTable();
      for(int index = 0; index < headerCount; index++) {
        string headerName = item.GetAttr("a2p:headername", index);
        string headerValue = item.GetAttr("a2p:headervalue", index);
        this.headers.ReplaceValue(headerName, headerValue);
      }
    }

    names = item.ListAttrs("fa:Task_*");
    if(names != null && names.Length > 0) {
      PropertyTable taskTable = new PropertyTable();
      for(int index = 0; index < names.Length; index++) {
        string[] parts = FileStringHelper.SplitByString(names[index], false, "_");
        // Only names with exactly three parts count: "fa:Task_Archive_Dir" updates setting "Dir"
        // of task "Archive", while names with more underscores are skipped.
        if(parts.Length == 3) {
          ArchiveSettings task;
          if(taskTable.ContainsKey(parts[1])) {
            task = (ArchiveSettings) taskTable.GetValue(parts[1]);
          }
          else {
            task = new ArchiveSettings();
            task.Name = parts[1];
            taskTable.ReplaceValue(parts[1], task);
          }
          task.ApplySetting(parts[2], item.GetAttr(names[index]));
        }
      }

      // The array is rebuilt from this item alone, in the key order of the task table.
      this.tasks = new ArchiveSettings[taskTable.GetSize()];
      int position = 0;
      ItemEnumerator keys = (ItemEnumerator) taskTable.GetKeyEnumerator();
      while(keys.HasNext())
        this.tasks[position++] = (ArchiveSettings) taskTable.GetValue(keys.NextItem());
    }
  }

  /// <summary>
  /// Empty hook that FireItem calls before copying any attributes.
  /// </summary>
  protected internal void OnItem(RSBItem item)
  {
  }
}

public abstract class ITransferPaths : ConnectorBase {

private RSBContext context;

/// <summary>
/// The base constructor has already created properties, so the partner feed's reply can be stored
/// during this call. The name argument is not used.
/// </summary>
public ITransferPaths(RSBContext context, string name) : base(context)
{
  this.context = context;
  string partnerFeed = context.GetInput("partnerfeed");
  if(!FileStringHelper.IsNullOrEmpty(partnerFeed)) {
    // The input item goes to the partner feed with this object as the callback.
    context.Call(partnerFeed, context.GetInputItem(), this as RSBCallback);
  }
  // Read after the partner feed call, so the call does not depend on it; UpdatePartner uses it
  // later.
  this.setPartnerFeed = context.GetInput("setpartnerfeed");
}

protected internal void UpdatePartner(string name, string value)
{
  // Without a context or a set-partner feed, updates are dropped silently.
  if(this.context == null || FileStringHelper.IsNullOrEmpty(this.setPartnerFeed))
    return;
  RSBItem item = this.context.CreateItem();
  // orgname and neworgname carry the same value, so the partner keeps its name while the one named
  // setting changes.
  item.SetAttr("orgname", this.GetOrgName());
  item.SetAttr("neworgname", this.GetOrgName());
  item.SetAttr("type", this.GetLocalFileScheme());
  item.SetAttr(name, value);
  this.context.Call(this.setPartnerFeed, item);
}

public string GetOrgName()
{
  return FileStringHelper.DefaultIfEmpty(this.GetProperty("a2p:orgname"), "");
}

public string GetLocalFileScheme()
{
  // "AS2" when no "a2p:type" is set.
  return FileStringHelper.DefaultIfEmpty(this.GetProperty("a2p:type"), "AS2");
}

public string GetTimeout()
{
  // Returns the "a2p:dirincoming" setting, or an empty string.
  return FileStringHelper.DefaultIfEmpty(this.GetProperty("a2p:dirincoming"), "");
}

public string GetOutgoingDir()
{
  return FileStringHelper.DefaultIfEmpty(this.GetProperty("a2p:diroutgoing"), "");
}

public string GetUser()
{
  return FileStringHelper.DefaultIfEmpty(this.GetProperty("a2p:dirsent"), "");
}

public string GetUploadDir()
{
  return FileStringHelper.DefaultIfEmpty(this.GetProperty("a2p:dirlogs"), "");
}

/// <summary>
/// Returns the "Sent" subfolder of the "a2p:dirlogs" folder, or null when that folder is not set.
/// </summary>
public string GetPassword()
{
  string logDir = this.GetUploadDir();
  if(FileStringHelper.IsNullOrEmpty(logDir))
    return null;
  return FileStringHelper.CombineRelativePath(logDir, "Sent");
}

/// <summary>
/// Returns the "Received" subfolder of the same log folder, or null when it is not set.
/// </summary>
public string ShouldLogPackets()
{
  string logDir = this.GetUploadDir();
  if(FileStringHelper.IsNullOrEmpty(logDir))
    return null;
  return FileStringHelper.CombineRelativePath(logDir, "Received");
}

public string GetLocalPaths()
{
  return FileStringHelper.DefaultIfEmpty(this.GetProperty("a2p:dirlocks"), "");
}

/// <summary>
/// "new" hides the base bool IsUploadMode, so calls through a ConnectorBase reference still get the
/// loaded flag, while this one returns "a2p:sslacceptcert".
/// </summary>
public new virtual string IsUploadMode()
{
  return FileStringHelper.DefaultIfEmpty(this.GetProperty("a2p:sslacceptcert"), "");
}

public string GetCmdBeforeSend()
{
  return FileStringHelper.DefaultIfEmpty(this.GetProperty("a2p:cmdbeforesend"), "");
}

public string GetCmdBeforeSendArgs()
{
  return FileStringHelper.DefaultIfEmpty(this.GetProperty("a2p:cmdbeforesendargs"), "");
}

/// <summary>
/// Returns the "a2p:cmdaftersend" setting, or an empty string.
/// </summary>
public string GetRemotePath()
{
  return FileStringHelper.DefaultIfEmpty(this.GetProperty("a2p:cmdaftersend"), "");
}

/// <summary>
/// Returns the "a2p:cmdaftersendargs" setting, or an empty string.
/// </summary>
public string GetHost()
{
  return FileStringHelper.DefaultIfEmpty(this.GetProperty("a2p:cmdaftersendargs"), "");
}

public string GetCmdAfterSendFailure()
{
  return FileStringHelper.DefaultIfEmpty(this.GetProperty("a2p:cmdaftersendfailure"), "");
}

public string GetCmdAfterSendFailureArgs()
{
  return FileStringHelper.DefaultIfEmpty(this.GetProperty("a2p:cmdaftersendfailureargs"), "");
}

public string GetCmdAfterRecv()
{
  return FileStringHelper.DefaultIfEmpty(this.GetProperty("a2p:cmdafterrecv"), "");
}

public string GetCmdAfterRecvArgs()
{
  return FileStringHelper.DefaultIfEmpty(this.GetProperty("a2p:cmdafterrecvargs"), "");
}

public string GetCmdAfterRecvFailure()
{
  return FileStringHelper.DefaultIfEmpty(this.GetProperty("a2p:cmdafterrecvfailure"), "");
}

public string GetCmdAfterRecvFailureArgs()
{
  return FileStringHelper.DefaultIfEmpty(this.GetProperty("a2p:cmdafterrecvfailureargs"), "");
}

/// <summary>
/// Defaults to 10 seconds when the setting is absent or not a number, which suits IsFileSettled's
/// interval.
/// </summary>
public int GetSafeInterval()
{
  return FileStringHelper.ParseIntOrDefault(this.GetProperty("a2p:safeinterval"), 10);
}

/// <summary>
/// Defaults to 60 seconds, the retryInterval that CanRetry uses.
/// </summary>
public int GetRetryInterval()
{
  return FileStringHelper.ParseIntOrDefault(this.GetProperty("a2p:retryinterval"), 60);
}

/// <summary>
/// Defaults to 5. A configured 0 turns off the limit in CanRetry.
/// </summary>
public int GetMaxAttempts()
{
  return FileStringHelper.ParseIntOrDefault(this.GetProperty("a2p:maxattempts"), 5);
}

public bool SendMailOnAutomationError()
{
  // Missing or unparsable values mean no mail.
  return FileStringHelper.ParseBool(this.GetProperty("a2p:sendmailonautomationerror"), false);
}

public int GetConnectionTimeout()
{
  // Defaults to 60 when the setting is absent or not a number.
  return FileStringHelper.ParseIntOrDefault(this.GetProperty("a2p:connectiontimeout"), 60);
}

}

}
