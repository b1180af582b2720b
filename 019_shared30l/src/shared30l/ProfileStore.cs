/*
 * Keeps a table of global settings in one XML config file, placed in the web application's root or
 * in a given folder. LoadProfile returns the table held in application state when there is one;
 * otherwise it parses each child of the root element into a lowercased key and its text.
 * WriteProfile rewrites the whole file from a table and drops the held copy, and GetValue and
 * WriteOutputs both read through LoadProfile.
 */
using System; 
using System.Text; 
using System.Collections; 
using System.Web;
using System.IO;
using MelmeTro;

namespace shared30l {
/// <summary>
/// Reads and writes the global profile as flat XML elements under MelmeTroGlobalProfile, and caches
/// the parsed table in application state when running under ASP.NET.
/// </summary>
class ProfileStore {
//*************************************************************
// Public
//*************************************************************
  public const string ProfileRegistryKey = @"Software\MelmeTro\Profile";

  public const string ConfigFileName = "MelmeTro.config";
  public const string GlobalProfileName = "MelmeTroGlobalProfile";
  /// <summary>
  /// Namespace written on the root element; it includes RssRequestProcessor.Version.
  /// </summary>
  internal static string ProfileNamespaceUri = "http://www.melmetro.com/ns?Profile/" + RssRequestProcessor.Version + "/";

  private System.String  configFilePath = null;

  /// <summary>
  /// Under ASP.NET, profDir is ignored and the file is mapped to the application root; otherwise
  /// the path is profDir joined with the file name.
  /// </summary>
  public ProfileStore(string profDir) {
    if(System.Web.HttpContext.Current != null)
      configFilePath = System.Web.HttpContext.Current.Server.MapPath("~/MelmeTro.config");
    else
      configFilePath = System.IO.Path.Combine(profDir, "MelmeTro.config");
  }
  
  /// <summary>
  /// Writes each key as an element name, with its value HTML-encoded and the key itself written as
  /// given. Any failure is rethrown as an RSBException that includes the underlying message.
  /// </summary>
  public void WriteProfile(Hashtable prof)
  {
    FileStream fs = null;
    try {
      if(configFilePath != null) {
        string xml = "";
        xml = xml + @"<?xml version=""1.0"" encoding=""UTF-8"" ?>" + '\n';
        xml = xml + "<MelmeTroGlobalProfile xmlns=\"" + ProfileNamespaceUri + "\">" + '\n';

        foreach(string attrname in prof.Keys)
        {
          xml = xml + "<" + attrname + ">" + WebUtils.HtmlEncode((string)prof[attrname]) + "</" + attrname +">\n";
        }
        xml = xml + "</MelmeTroGlobalProfile>";

        // Create makes the config file if it is missing and truncates it otherwise.
        fs = new FileStream(configFilePath, FileMode.Create);
        byte[] info = ByteConverter.GetBytes(xml);
        fs.Write(info, 0, info.Length);
        if(HttpContext.Current != null){
          // Dropping the cached profile makes the next read reload the file, with keys lowercased.
          HttpContext.Current.Application.Remove(GlobalProfileName);
        }
      }
    } catch(Exception ex) {
      throw new RSBException("rsb:profile", "Could not write to the profile in MelmeTro.config. The write failed because of the following error. " + ex.Message);
    } finally {
      if(fs != null)
        fs.Close();
    }
  }

  /// <summary>
  /// Lowercases the name to match the keys LoadProfile stores; returns null when the setting is
  /// absent.
  /// </summary>
  public string GetValue(string attr)
  {
    Hashtable prof = LoadProfile();
    string str = (string)prof[attr.ToLower()];
    return str;
  }

  public Hashtable LoadProfile()
  {
    Hashtable prof = new Hashtable();
    FileStream fs = null;

    try {
      // A table already held in application state means the file is not read.
      if(HttpContext.Current != null){
        prof = (Hashtable)HttpContext.Current.Application[GlobalProfileName];
      }
      if(prof == null) {
        prof = new Hashtable();
        // A missing file yields an empty table.
        if(File.Exists(configFilePath)) {
          Archive pro = new Archive(this, this);

          pro.SetDoc(true);
          fs = new FileStream(configFilePath, FileMode.Open, FileAccess.Read);
          byte[] b = new byte[fs.Length];
          fs.Read(b, 0, b.Length);
          pro.SetDoc(ByteConverter.GetString(b));

          pro.SetXpath("/MelmeTroGlobalProfile/");
          // Children are addressed by a 1-based index, and the XPath is reset to the root after
          // each one so the next index is read relative to it. Example: an element Theme with text
          // dark becomes key 'theme' with value 'dark'.
          for(int i=1; i <= pro.Children.Count(); i++)
          {
            pro.SetXpath("/MelmeTroGlobalProfile/[" + i + "]");
            string key = pro.GetName();
            string val = pro.GetValue();
            prof[key.ToLower()] = val;
            pro.SetXpath("/MelmeTroGlobalProfile/");
          }
        }

        // Only a non-empty table is stored, so an empty or missing file is read again on every
        // call.
        if(HttpContext.Current != null && prof != null &&prof.Count > 0){
          HttpContext.Current.Application.Set(GlobalProfileName, prof);
        }
      }
    } catch(Exception) {
    } finally {
      if(fs != null)
        fs.Close();
    }

    // Errors while reading or parsing are swallowed, so the caller receives whatever was collected
    // before the error, or an empty table.
    return prof;
  }

  /// <summary>
  /// Adds each setting as a profile:-prefixed output and pushes them together as one item.
  /// </summary>
  public void WriteOutputs(RSBContext ctx)
  {
    Hashtable prof = LoadProfile();
    foreach(string attr in prof.Keys)
    {
      ctx.SetOutput("profile:" + attr, (string)prof[attr]);
    }
    ctx.PushItem();
  }
}
}
