/*
 * Runs one named operation from the command line. Main starts a worker thread that builds an
 * RSBConsole and calls Execute, then waits for it to finish. Execute splits the arguments into the
 * operation name and an ordered list of name/value pairs with ParseArgs. It then groups those
 * pairs into a table of value lists with ProceessConsoleArgs and passes the table to an RSBEngine
 * that writes to standard output. If there is no operation or the first argument is a help flag,
 * it prints the console help instead; exceptions thrown after parsing are reported by printing
 * only their message.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Net.Sockets;
using System.IO;
using java = MelmeTro.core.j2cs;

namespace MelmeTro
{
  public class RSBConsole 
  {

    internal static Thread exec = null;
    static internal String CMD_NAME = "melmetro.exe";
    /// <summary>
    /// Holds the first command-line argument; stays null when no arguments are given, which makes
    /// Execute print help.
    /// </summary>
    internal String operation = null;
    internal String connectorbin = null;
    /// <summary>
    /// Param objects in command-line order; ParseArgs appends to it and ProceessConsoleArgs reads
    /// it, so ParseArgs must run first.
    /// </summary>
    internal java.JavaArrayList plist = new java.JavaArrayList();
    internal String ConsoleHelp =
      "        MelmeTro Console Usage\n" +
      "        --------------------\n\n" +
      " You can use the MelmeTro console to call MelmeTro operations. The first\n" +
      " argument is the name of the operation followed by one or more named\n" +
      " input parameters. Parameters to an operation are specified by providing\n" +
      " an argument for the name (preceded by a '-' character) followed by\n" +
      " the value. Please refer to the examples below.\n " +
      "\n To get help for an operation, simply use --help as an argument to the\n" +
      " operation.\n" +
      " \n" +
      " Example Usage -- Please see description below.\n" +
      " -----------------------------------------------\n" +
      "(1) Get a remote RSS/ATOM feed. These are natural operations for MelmeTro.\n" +
      "    " + CMD_NAME + "  http://news.google.com/?output=rss\n" +
      "\n(2) Invoke an operation from the connector library with parameters.\n" +
      "    " + CMD_NAME + "  smtpSendEmail -from con@mail.example -to info@mail.example\n" +
      "\n(3) Invoke a script with parameters.\n" +
      "    " + CMD_NAME + "  s3ListObjects.rsb -bucket mybucket\n" +
      "\n(4) Get help for an operation in the connector library.\n" +
      "    " + CMD_NAME + "  smtpSendEmail --help\n" +
      "\n(5) Get help for a remote operation.\n" +
      "    " + CMD_NAME + "  http://mysite.com/myservice.rsb --help\n" +
      "\n(6) Call an operation that takes multiple values for the same parameter.\n" +
      "    " + CMD_NAME + "  feedConcat -feed first.rsb -feed second.rsb\n" +
      "\n(7) Format the output of an operation as HTML. See special parameters.\n" +
      "    " + CMD_NAME + "  s3ListObjects.rsb -bucket mybucket -@html\n" +
      "\n(8) Use a connector from a specific directory.\n" +
      "    " + CMD_NAME + "  amzSearch -title -@libdir \"C:\\MyConnectors\"\n" +
      " \n" +
      " \n" +
      " Special Parameters\n " +
      " ------------------\n" +
      " Certain parameters are not treated as input to an operation, but are\n" +
      " arguments for the MelmeTro console itself. They can be used to change the\n" +
      " behavior of the MelmeTro console. All special parameters start with the\n" +
      " '@' character and thus can be distinguished from operation parameters.\n" +
      " \n" +
      " @info   Same as --help. Can be used to get help for an operation.\n" +
      " @html   Formats the output as a html page. Pipe to file as .html.\n" +
      " @rss    Formats the output as RSS. Pipe to file as .xml.\n" +
      " @atom   Formats the output as ATOM. Pipe to file as .xml.\n" +
      " @json   Formats the output as JSON. Pipe to file as .json.\n" +
      " @ctable Formats the console output in a tabular form.\n" +
      " @csize  Size of a column in table format, defaults to 25 columns.\n" +
      " \n" +
      " Connector discovery and User Profile\n" +
      " ------------------------------------\n\n" +
      " MelmeTro Console ships with the MelmeTro Server and uses the connectors\n" +
      " and profile settings of MelmeTro Server.\n\n" +
      " For any questions or feedback please contact support@mail.example\n";

    internal String[] args = null;

    internal class Param
    {
      /// <summary>
      /// The value defaults to an empty string, so flags and a trailing name with no value still
      /// carry "".
      /// </summary>
      public String name = null; public String value = "";
    }

    internal RSBConsole(String[] args)
    {
      this.args = args;
      System.Reflection.Assembly CA = System.Reflection.Assembly.GetExecutingAssembly();
      connectorbin = System.IO.Path.GetDirectoryName(CA.Location);
    }

    
    private void Execute()
    {
      
      ParseArgs();
      if (operation == null || operation == "--help" || operation == @"\?" || operation == "-h")
      {
        PrintConsoleHelp();
      }
      else
      {
        try
        {
          java.JavaHashtable ht = ProceessConsoleArgs();
          // ParseArgs strips one leading '-', so "-@libdir C:\x" arrives here under the key
          // "@libdir" as a one-item list; only the first value is used.
          if (ht.ContainsKey("@libdir"))
          {
            String directory = ((System.Collections.Generic.List<System.String>)ht.Get("@libdir"))[0];
            if (directory != null && directory.Length != 0)
              connectorbin = directory;
          }
          // The response stream and the template stream are the same standard output stream.
          System.IO.Stream outs = Console.OpenStandardOutput();
          RSBEngine eng = new RSBEngine(System.IO.Directory.GetCurrentDirectory(), connectorbin);
          eng.SetResponseStream(outs);
          eng.SetTemplateStream(outs);
          // Set after the user parameters are grouped, so this plain string replaces any list a
          // user passed as -@console.
          ht["@console"] = "console";
          eng.SetInput(ht);
          eng.Call(operation);
          // Reached only when Call returns normally; if an exception is thrown, control goes to
          // the catch and this line is skipped.
          eng.Dispose();
        }
        catch (System.Exception e)
        {
          ConsoleWriteLine(e.Message);
        }
      }
    }

    private void ConsoleWriteLine(String message)
    {
      Console.WriteLine(message);
    }

    private java.JavaHashtable ProceessConsoleArgs()
    {
      java.JavaHashtable ht = new java.JavaHashtable();
      for (int k = 0; k < this.plist.Size(); k++)
      {
        Param p = (Param)this.plist.Get(k);
        // Three help spellings map to one "@infocon" key with an empty string, not a list; "-help"
        // is what "--help" becomes after one dash is stripped.
        if ( p.name.Equals("@info") || p.name.Equals("@help") || p.name.Equals("-help") )
        {
          ht.Put("@infocon", "");
        }
        else
        {
          // A repeated name adds to its existing list, e.g. "-feed a.rsb -feed b.rsb" yields feed
          // → ["a.rsb", "b.rsb"].
          if ( ht.ContainsKey(p.name) )
            ((System.Collections.Generic.List<System.String>)ht.Get(p.name)).Add(p.value);
          else
          {
            System.Collections.Generic.List<System.String> vl = new System.Collections.Generic.List<System.String>();
            vl.Add(p.value);
            ht.Put(p.name, vl);
          }
        }
      }
      return ht;
    }

    /// <summary>
    /// A two-state scan: in the name state each argument opens a new Param, and in the value state
    /// the argument fills the newest Param.
    /// </summary>
    private void ParseArgs()
    {
      const int stState_name = 1;
      const int stState_value = 2;

      int state = stState_name;

      if ((this.args == null) || (this.args.Length == 0))
        return;

      // Whatever comes first is the operation, even if it starts with '-'; the loop below starts
      // at index 1.
      operation = args[0];

      for (int k = 1; k < this.args.Length; k++)
      {
        String arg = this.args[k];
        if (state == stState_name)
        {
          String name = arg;
          // Only one dash is removed, and an argument without a dash is still taken as a name.
          if (arg.StartsWith("-"))
            name = java.Converter.GetSubstring(arg, 1);

          Param p = new Param();
          p.name = name;
          this.plist.Add(p);

          // Trace "-bucket b -@html -@csize 30": bucket=b, then @html as a flag with "", then
          // @csize=30.
          if (IsNoValArg(name))
            state = stState_name;
          else
            state = stState_value;
        }
        else
        {
          // The value always goes to the last Param added, which is the one that switched the
          // state to value.
          Param p = (Param)plist.Get(plist.Size() - 1);
          p.value = arg;
          state = stState_name;
        }
      }
    }

    private bool IsNoValArg(String name)
    {
      // Names starting with '@' are flags except the four listed, which take a value; names
      // without '@' always take a value.
      if (name.StartsWith("@"))
      {
        if (name == "@format" || name == "@libdir" || name == "@csize" ||
          name == "@x-http-method")
          return false;
        else
          return true;
      }
      else
      {
        return false;
      }
    }

    private void PrintConsoleHelp()
    {
      PrintConsoleAbout();
      ConsoleWriteLine("");
      ConsoleWriteLine(ConsoleHelp);
    }

    private void PrintConsoleAbout()
    {

      String title = "";
      String description = "";
      String assembly = "";
      String company = "";
      String product = "";
      String copyright = "";

      Assembly ass = Assembly.GetExecutingAssembly();
      object[] allAttribs = ass.GetCustomAttributes(true);
      foreach (object objAttrib in allAttribs)
      {
        // Attribute types are matched by comparing each attribute's ToString result with a full
        // type name; an attribute that is not present leaves its string empty.
        if (objAttrib.ToString().Equals("System.Reflection.AssemblyCompanyAttribute"))
          company = ((System.Reflection.AssemblyCompanyAttribute)objAttrib).Company;
        else if (objAttrib.ToString().Equals("System.Reflection.AssemblyTitleAttribute"))
          title = ((System.Reflection.AssemblyTitleAttribute)objAttrib).Title;
        else if (objAttrib.ToString().Equals("System.Reflection.AssemblyDescriptionAttribute"))
          description = ((System.Reflection.AssemblyDescriptionAttribute)objAttrib).Description;
        else if (objAttrib.ToString().Equals("System.Reflection.AssemblyProductAttribute"))
          product = ((System.Reflection.AssemblyProductAttribute)objAttrib).Product;
        else if (objAttrib.ToString().Equals("System.Reflection.AssemblyCopyrightAttribute"))
          copyright = ((System.Reflection.AssemblyCopyrightAttribute)objAttrib).Copyright;

      }

      assembly = ass.FullName;
      String version = ass.GetName().Version.ToString();

      ConsoleWriteLine("");
      ConsoleWriteLine(title + " version " + version);
      ConsoleWriteLine(copyright);
    }

    /// <summary>
    /// The thread start delegate passes the argument array as object, so it is cast back here.
    /// </summary>
    internal static void EngineThread(object o)
    {
      String[] args = (String[])o;
      RSBConsole core = new RSBConsole(args);
      core.Execute();
    }    

    public static void Main(String[] args)
    {
      // Execute runs on its own thread; Join keeps Main from returning until that thread ends.
      exec = new Thread(new ParameterizedThreadStart(EngineThread));
      exec.Start(args);
      exec.Join();
    }

  }
}
