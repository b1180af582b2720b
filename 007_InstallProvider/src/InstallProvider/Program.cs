/*
 * Installs or removes an ADO.NET provider assembly from the command line. Main parses the
 * arguments into an invariant name, an assembly path, a factory type and two flags. The install
 * and uninstall paths both run the GAC step through Publish first. Unless only the GAC was
 * requested, they then add or delete the matching add entry under DbProviderFactories in each
 * machine.config found for the running runtime version, the Framework folder before Framework64.
 * Three other switches pass their second argument to helpers and return at once. Any exception
 * from the GAC or config steps is printed and also written to a log file.
 */
using System;
using System.Data.OleDb;
using System.EnterpriseServices.Internal;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace InstallProvider
{
  public class Program
  {
    /// <summary>
    /// Prints the accepted argument forms; Main calls it for /? and for every argument count or
    /// shape it rejects.
    /// </summary>
    public static void PrintUsage()
    {
      Console.WriteLine("usage: InstallProvider.exe [/u] <invariantName> <assemblyFile> [<factoryType>]");
      Console.WriteLine("       InstallProvider.exe /g <assemblyFile>");
      Console.WriteLine("       InstallProvider.exe /gu <assemblyFile>");
      Console.WriteLine("       InstallProvider.exe /removeconnection <GUID>");
      Console.WriteLine("       InstallProvider.exe /installssrs <SSRSLibPath>");
      Console.WriteLine("       InstallProvider.exe /uninstallssrs <SSRSLibPath>");
    }

    public static void Main(string[] args)
    {
      // Only one to three arguments pass; a lone argument gets past this check and the next one
      // only if it is /?.
      if (args.Length < 1 || args.Length > 3)
      {
        PrintUsage();
        return;
      }

      bool unregister = false;
      bool gacOnly = false;
      string assemblyFile = null;
      string invariant = null;
      string factoryType = null;

      if ("/?".Equals(args[0], StringComparison.CurrentCultureIgnoreCase))
      {
        PrintUsage();
        return;
      }

      // Every remaining form needs a second argument, so a single argument other than /? ends here
      // with the usage text.
      if (args.Length < 2)
      {
        PrintUsage();
        return;
      }

      // Switches match case-insensitively, so /U works like /u; e.g. '/u My.Provider p.dll' sets
      // unregister with invariant My.Provider and assembly p.dll.
      if ("/u".Equals(args[0], StringComparison.CurrentCultureIgnoreCase))
      {
        if (args.Length < 3)
        {
          PrintUsage();
          return;
        }

        unregister = true;
        invariant = args[1];
        assemblyFile = args[2];
      }
      else if ("/g".Equals(args[0], StringComparison.CurrentCultureIgnoreCase)) //install assembly in GAC only
      {
        // /g and /gu take only the assembly path; invariant stays null, and gacOnly skips the
        // machine.config step that would use it.
        gacOnly = true;
        assemblyFile = args[1];
      }
      else if ("/gu".Equals(args[0], StringComparison.CurrentCultureIgnoreCase)) //uninstall assembly from GAC only
      {
        gacOnly = true;
        unregister = true;
        assemblyFile = args[1];
      }
      else if ("/removeconnection".Equals(args[0], StringComparison.CurrentCultureIgnoreCase))
      {
        // These three switches return before the try block below, so their exceptions are not
        // printed or logged by the catch there.
        RemoveConnection.ConnectionStringHelper.RemoveConnection(args[1]);
        return;
      }
      else if ("/installssrs".Equals(args[0], StringComparison.CurrentCultureIgnoreCase))
      {
        SSRS.SSRSHelper.Install(args[1]);
        return;
      }
      else if ("/uninstallssrs".Equals(args[0], StringComparison.CurrentCultureIgnoreCase))
      {
        SSRS.SSRSHelper.Uninstall(args[1]);
        return;
      }
      else
      {
        // With no recognised switch, the first argument is the invariant name and all three values
        // are required, e.g. 'My.Provider p.dll My.Factory'.
        if (args.Length < 3)
        {
          PrintUsage();
          return;
        }
        invariant = args[0];
        assemblyFile = args[1];
        factoryType = args[2];
      }

      try
      {
        if (!unregister)
        {
          // The GAC step runs first; if it throws, the machine.config step is skipped and control
          // goes to the catch.
          InstallToGac(assemblyFile);

          if (!gacOnly)
            RegisterProviderInMachineConfig(invariant, assemblyFile, factoryType);
        }
        else
        {
          RemoveFromGac(assemblyFile);

          if (!gacOnly)
            RemoveProviderFromMachineConfig(invariant);
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex);
        WriteToFile(ex, assemblyFile);
      }
    }

    private static void InstallToGac(string assemblyFile)
    {
      // Publish from System.EnterpriseServices.Internal performs the GAC install; the message
      // prints only if the call returns without throwing.
      Publish publish = new Publish();
      publish.GacInstall(assemblyFile);
      Console.WriteLine("Assembly registered in the GAC.");
    }

    private static void RemoveFromGac(string assemblyFile)
    {
      Publish publish = new Publish();
      publish.GacRemove(assemblyFile);
      Console.WriteLine("Assembly removed from the GAC.");
    }

    private static void RegisterProviderInMachineConfig(string invariant,
      string assemblyFile, string factoryType)
    {
      // Builds the runtime-specific folder from Environment.Version, e.g. 4.0.30319 gives
      // %WINDIR%\Microsoft.NET\Framework\v4.0.30319, then repeats with Framework64; each
      // machine.config that exists is edited, and a missing one is skipped.
      string windir = Environment.ExpandEnvironmentVariables("%WINDIR%\\Microsoft.NET\\Framework");
      Version v = Environment.Version;
      string fx = string.Format("v{0}.{1}.{2}", v.Major, v.Minor, v.Build);
      windir = Path.Combine(windir, fx);
      string path = GetFxConfig(windir);
      if (!string.IsNullOrEmpty(path))
      {
        RegisterProviderInMachineConfig(path, invariant, assemblyFile, factoryType);
      }

      windir = Environment.ExpandEnvironmentVariables("%WINDIR%\\Microsoft.NET\\Framework64");
      windir = Path.Combine(windir, fx);
      path = GetFxConfig(windir);
      if (!string.IsNullOrEmpty(path))
      {
        RegisterProviderInMachineConfig(path, invariant, assemblyFile, factoryType);
      }
    }

    private static void RegisterProviderInMachineConfig(string path, string invariant,
      string assemblyFile, string factoryType)
    {
      XmlDocument doc = new XmlDocument();
      // XmlResolver is cleared before Load so external references in the file are not resolved.
      doc.XmlResolver = null;
      doc.Load(path);
      Console.WriteLine("Loaded machine.config");
      string providerPath = "//DbProviderFactories";
      // //DbProviderFactories selects the first such element anywhere in the document; without
      // one, the file is left unsaved.
      XmlNode providerRoot = doc.SelectSingleNode(providerPath);
      if (providerRoot == null)
      {
        Console.WriteLine("Error: No ADO.NET configuration section found.");
        return;
      }

      // Reuses an existing add with the same invariant, so installing again replaces that entry
      // instead of adding a duplicate.
      XmlNode provider = providerRoot.SelectSingleNode(string.Format("add[@invariant='{0}']", invariant));
      if (provider == null)
      {
        provider = doc.CreateElement("add");
        providerRoot.AppendChild(provider);
      }

      // RemoveAll clears the node's old attributes and children, so only the four attributes built
      // next remain.
      provider.RemoveAll();
      CreateProviderNode(doc, provider, invariant, assemblyFile, factoryType);

      // Save rewrites the whole file in place, so the process needs write access to the framework
      // CONFIG folder.
      doc.Save(path);
      Console.WriteLine("{0} updated successfully.", path);
    }

    private static void RemoveProviderFromMachineConfig(string invariant)
    {
      string windir = Environment.ExpandEnvironmentVariables("%WINDIR%\\Microsoft.NET\\Framework");
      Version v = Environment.Version;
      string fx = string.Format("v{0}.{1}.{2}", v.Major, v.Minor, v.Build);
      windir = Path.Combine(windir, fx);
      string path = GetFxConfig(windir);
      if (!string.IsNullOrEmpty(path))
      {
        RemoveProviderFromMachineConfig(path, invariant);
      }

	  windir = Environment.ExpandEnvironmentVariables("%WINDIR%\\Microsoft.NET\\Framework64");
      windir = Path.Combine(windir, fx);
      path = GetFxConfig(windir);
      if (!string.IsNullOrEmpty(path))
      {
        RemoveProviderFromMachineConfig(path, invariant);
      }
    }

    private static void RemoveProviderFromMachineConfig(string path, string invariant)
    {
      XmlDocument doc = new XmlDocument();
      doc.XmlResolver = null;
      doc.Load(path);
      Console.WriteLine("Loaded machine.config");
      string providerPath = "//DbProviderFactories";
      XmlNode providerRoot = doc.SelectSingleNode(providerPath);
      // A file without the section is left unsaved; otherwise it is saved even when no matching
      // add existed.
      if (providerRoot == null)
      {
        return;
      }

      XmlNode provider = providerRoot.SelectSingleNode(string.Format("add[@invariant='{0}']", invariant));
      if (provider != null)
      {
        providerRoot.RemoveChild(provider);
      }

      doc.Save(path);
      Console.WriteLine("{0} updated successfully.", path);
    }

    private static void CreateProviderNode(XmlDocument doc, XmlNode node, string invariant, string assemblyFile, string factoryType)
    {
      // LoadFrom loads the assembly to read its Resources resource set and its FullName;
      // ProviderDisplayName fills both the name and the description attributes.
      Assembly asm = Assembly.LoadFrom(assemblyFile);
      ResourceManager rm = new ResourceManager("Resources", asm);

      XmlAttribute attribute = doc.CreateAttribute("name");
      attribute.Value = rm.GetString("ProviderDisplayName");
      node.Attributes.Append(attribute);
      attribute = doc.CreateAttribute("invariant");
      attribute.Value = invariant;
      node.Attributes.Append(attribute);
      attribute = doc.CreateAttribute("description");
      attribute.Value = rm.GetString("ProviderDisplayName");
      node.Attributes.Append(attribute);
      attribute = doc.CreateAttribute("type");
      attribute.Value = string.Format("{0}, {1}", factoryType, asm.FullName);
      node.Attributes.Append(attribute);
    }

    private static Type FindProviderFactoryType(Assembly asm)
    {
      foreach (Type type in asm.GetTypes())
      {
        if (typeof(System.Data.Common.DbProviderFactory).IsAssignableFrom(type))
          return type;
      }
      throw new Exception("Could not find DbProviderFactory");
    }

    private static string GetFxConfig(string dir)
    {
      // Returns the CONFIG\machine.config path under dir only when that file exists, otherwise
      // null; callers treat null as skipping that framework folder.
      string path = Path.Combine(dir, "CONFIG\\machine.config");
      if (File.Exists(path))
      {
        return path;
      }

      return null;
    }

    private static void WriteToFile(Exception ex, string assemblyFile)
    {
      // Any failure while writing the log is swallowed, so the exception Main already printed
      // stays the only reported error.
      try
      {
        string text = "Exception while registering ADO.NET provider:\r\n";
        text += "Assembly file was: " + assemblyFile + "\r\n";
        text += "Exception was:\r\n";
        text += ex.ToString();

        // The log goes to installprovider.log in the ApplicationData folder and overwrites any
        // earlier log there.
        string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        folder = Path.Combine(folder, "installprovider.log");

        File.WriteAllText(folder, text);
      }
      catch
      {
      }
    }
  }
}
