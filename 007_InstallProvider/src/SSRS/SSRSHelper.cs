using System;
using System.IO;
using System.Xml;

namespace SSRS
{
  // Installs the provider's data extension (MelmeTro.SSRS.ExcelConnection) into a report server:
  // the assembly that holds it and what it loads are copied into the server's library folder
  // (SSRSLibPath, its bin) and the extension is registered under Extensions/Data of
  // rsreportserver.config, the file in that folder's parent. Uninstall takes both back.
  public class SSRSHelper
  {
    private const string ExtensionName = "MelmeTro.Excel";
    private const string ExtensionType = "MelmeTro.SSRS.ExcelConnection";
    private const string ConfigFile = "rsreportserver.config";
    // What the extension loads beside its assembly: the SQLite engine and its native library.
    private static readonly string[] Dependencies = { "System.Data.SQLite.dll", "SQLite.Interop.dll" };

    public static void Install(string libPath)
    {
      string assembly = typeof(MelmeTro.RSBOperation).Assembly.Location;
      File.Copy(assembly, Path.Combine(libPath, Path.GetFileName(assembly)), true);
      foreach (string file in Dependencies)
        File.Copy(Path.Combine(Path.GetDirectoryName(assembly), file), Path.Combine(libPath, file), true);
      Console.WriteLine("Assembly copied to {0}.", libPath);

      XmlDocument doc = LoadConfig(libPath);
      if (doc == null) return;
      XmlNode data = doc.SelectSingleNode("//Extensions/Data");
      if (data == null)
      {
        Console.WriteLine("Error: No data extensions section found.");
        return;
      }
      XmlElement extension = data.SelectSingleNode(string.Format("Extension[@Name='{0}']", ExtensionName)) as XmlElement;
      if (extension == null)
      {
        extension = doc.CreateElement("Extension");
        data.AppendChild(extension);
      }
      extension.SetAttribute("Name", ExtensionName);
      extension.SetAttribute("Type", string.Format("{0},{1}", ExtensionType, Path.GetFileNameWithoutExtension(assembly)));
      doc.Save(ConfigPath(libPath));
      Console.WriteLine("{0} updated successfully.", ConfigPath(libPath));
    }

    public static void Uninstall(string libPath)
    {
      string copied = Path.Combine(libPath, Path.GetFileName(typeof(MelmeTro.RSBOperation).Assembly.Location));
      if (File.Exists(copied))
      {
        File.Delete(copied);
        foreach (string file in Dependencies)
          File.Delete(Path.Combine(libPath, file));
        Console.WriteLine("Assembly removed from {0}.", libPath);
      }

      XmlDocument doc = LoadConfig(libPath);
      if (doc == null) return;
      XmlNode extension = doc.SelectSingleNode(string.Format("//Extensions/Data/Extension[@Name='{0}']", ExtensionName));
      if (extension != null)
      {
        extension.ParentNode.RemoveChild(extension);
        doc.Save(ConfigPath(libPath));
        Console.WriteLine("{0} updated successfully.", ConfigPath(libPath));
      }
    }

    private static string ConfigPath(string libPath)
    {
      return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(libPath).TrimEnd(Path.DirectorySeparatorChar)), ConfigFile);
    }

    private static XmlDocument LoadConfig(string libPath)
    {
      string path = ConfigPath(libPath);
      if (!File.Exists(path))
      {
        Console.WriteLine("Error: {0} not found.", path);
        return null;
      }
      XmlDocument doc = new XmlDocument();
      doc.XmlResolver = null;
      doc.Load(path);
      return doc;
    }
  }
}
