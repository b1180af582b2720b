/*
 * Command-line entry point that runs an operation, script or URL through RSBEngine. Main starts a
 * worker thread and joins it. On that thread, Execute first has ParseArgs split the arguments into
 * an operation name and ordered name/value pairs, then ProceessConsoleArgs groups them into a
 * table of value lists. Execute reads a few @-prefixed settings from that table, sets up the
 * engine's streams, HTTP settings and input, and then compiles or calls the operation. Errors go
 * to standard error with exit code 1.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Collections.Generic;
using System.Configuration;

using EltaFen;

/**
 * Command: melmetro.exe
 * args[0]: OperationName
 * args[1..n]: OperationParams
 */
namespace MelmeTro 
{
	public class RSBConsole
	{
		internal const String	CMD_NAME = "melmetro.exe";
		/// <summary>
		/// Worker thread that Main starts and joins; Execute runs on it, not on the main thread.
		/// </summary>
		internal static Thread	exec;
		internal String operation = null;
		internal String connectorbin = null;
		/// <summary>
		/// ConsoleArgument entries in command-line order, filled by ParseArgs and read by
		/// ProceessConsoleArgs.
		/// </summary>
		internal QuadeRix.UntypedList plist = new QuadeRix.UntypedList();
		internal String[] args = null;

		/// <summary>
		/// One parsed argument; Value stays "" when no value follows the name.
		/// </summary>
		internal sealed class ConsoleArgument {
			public String Name;
			public String Value="";
		}

		internal String ConsoleHelp = 
        @"        GarvoVex Usage
        --------------------

 You can use the GarvoVex to call MelmeTro operations. The first
 argument is the name of the operation followed by one or more named
 input parameters. Parameters to an operation are specified by providing
 an argument for the name (preceded by a '-' character) followed by
 the value. Please refer to the examples below.
 
 To get help for an operation, simply use --help as an argument to the
 operation.
 
 Example Usage -- Please see description below.
 -----------------------------------------------
(1) Get a remote RSS/ATOM feed. These are natural operations for MelmeTro.
    melmetro.exe  http://news.google.com/?output=rss

(2) Invoke an operation from the connector library with parameters.
    melmetro.exe  smtpSendEmail -from sender@vendor.example -to info@vendor.example

(3) Invoke a script with parameters.
    melmetro.exe  s3ListObjects.rsb -bucket mybucket

(4) Get help for an operation in the connector library.
    melmetro.exe  smtpSendEmail --help

(5) Get help for a remote operation.
    melmetro.exe  http://mysite.com/myservice.rsb --help

(6) Call an operation that takes multiple values for the same parameter.
    melmetro.exe  feedConcat -feed first.rsb -feed second.rsb

(7) Format the output of an operation as HTML. See special parameters.
    melmetro.exe  s3ListObjects.rsb -bucket mybucket -@html

(8) Use a connector from a specific directory.
    melmetro.exe  amzSearch -title -@libdir ""C:\MyConnectors""

 
 
 Special Parameters
 ------------------
 Certain parameters are not treated as input to an operation, but are
 arguments for the GarvoVex itself. They can be used to change the
 behavior of the GarvoVex. All special parameters start with the
 '@' character and thus can be distinguished from operation parameters.
 
 @info   Same as --help. Can be used to get help for an operation.
 @html   Formats the output as a html page. Pipe to file as .html.
 @rss    Formats the output as RSS. Pipe to file as .xml.
 @atom   Formats the output as ATOM. Pipe to file as .xml.
 @json   Formats the output as JSON. Pipe to file as .json.
 @ctable Formats the console output in a tabular form.
 @csize  Size of a column in table format, defaults to 25 columns.
 
 Connector discovery and User Profile
 ------------------------------------

 GarvoVex ships with the MelmeTro Server and uses the connectors
 and profile settings of MelmeTro Server.

 For any questions or feedback please contact support@vendor.example
";


		internal RSBConsole(String[] args) {
			this.args = args;
			Assembly assembly = Assembly.GetExecutingAssembly();
			connectorbin=Path.GetDirectoryName(assembly.Location);		
		}


		/// <summary>
		/// Order matters: operation and plist stay empty until ParseArgs runs, and the help check
		/// reads operation.
		/// </summary>
		private void Execute() {
			this.ParseArgs();

			// if no op name is specified or if help is needed, then print help and exit
			if(operation == null || operation.Equals("--help")
				|| operation.Equals("\\?") || operation.Equals("-h")) {
				//print help and exit
				this.PrintConsoleHelp();
				// The "\\?" literal is the two-character text \? ; a bare ? is not matched and
				// goes to the engine as an operation name.
				return;
			}		

			try {
				// Parameter values are List<string>, which is why each lookup below casts and
				// takes element [0], the first value given.
				QuadeRix.ObjectTable ps = ProceessConsoleArgs();

				if(ps.Contains("@libdir")) {
					string usrinputlibpath=((List<string>)ps.Get("@libdir"))[0];
					// An empty value, as from a trailing -@libdir with nothing after it, keeps the
					// assembly folder.
					if(usrinputlibpath!=null && usrinputlibpath.Length>0){ 
						connectorbin=usrinputlibpath;
					}
				}


				// The same stream is set below as both the response and the template stream, so
				// both kinds of output share one destination.
				Stream cw = QuadeRix.RandomAccessFile.CreateOutputStream('7', '\r');
				HttpClientSettings settings = new HttpClientSettings();
				settings.url = "";
				
				RSBEngine wr=new RSBEngine(QuadeRix.PatternFilter.GetWorkingFolder(425, 'ƣ'),connectorbin);

				bool platformEncodingDetect=true;
				String upEncoding=ConfigurationManager.AppSettings["UsePlatformEncoding"];
				if(BeldeVio.ListFormatters.TryGetBool(upEncoding, 745, 'ʩ'))
				{
					platformEncodingDetect=false;
				}

				// Only when the setting parses to true is platform encoding detection turned off
				// on the engine.
				if (!platformEncodingDetect)
				{
					RSBEngine.usePlatformEncodedScripts=true;
					RSBEngine.outputPlatformEncodedStrings=true;
				}
				wr.SetResponseStream(cw);
				wr.SetTemplateStream(cw);

				if(ps.Contains("@http-timeout")) {
					string httpTimeout=((List<string>)ps.Get("@http-timeout"))[0];
					// int.Parse throws on text such as "10s"; the catch below then prints "Error:
					// " with the message and sets exit code 1.
					settings.timeout=int.Parse(httpTimeout);
				}
				if(ps.Contains("@x-http-method")) {
					// The @x-http-method value is stored as the method of the settings.
					settings.method=((List<string>)ps.Get("@x-http-method"))[0];
				}	
				wr.SetHttpParams(settings);

				// Added after parsing, so it sits beside the user's parameters in the engine
				// input; it holds a plain string, not a list.
				ps.Set("@console","console");
				wr.SetInput(ps);

				// "@compile" anywhere writes the compiled script; otherwise the operation runs through Call.
				if(ps.Contains("@compile")) {
					wr.Compile(operation, null);			
				}
				else {
					wr.Call(operation);
				}

				// Dispose is skipped when an exception is thrown.
				wr.Dispose();
			}
			catch(Exception ex) {
				String message = "";
				if (ex is RSBException) {
					message = "Error Code: " + ((RSBException)ex).GetCode() + "\n";
					message += "Error Description: " + ((RSBException)ex).GetMessage();
				}
				else {
					message = "Error: " + ex.Message + "\n";
				}
				Console.Error.WriteLine(message);
				// Exit code 1 marks any failure; RSBException errors print their code and
				// description. The process ends as after a success, when Main returns and the
				// engine's event runner thread has ended: Environment.Exit here could stop that
				// thread holding its queue's lock, which the engine's finalizer (EventDispatcher.Stop)
				// then waited on for the runtime's 40 s finalizer timeout.
				Environment.ExitCode = 1;
			}
		}


		private void ConsoleWriteLine(String message) {
			Console.WriteLine(message);
		}
		
		/**
		 * Process input parameters to the console:
		 *
		 * Special params start with "@"
		 * params with no value are mapped to "" string
		 */
		private QuadeRix.ObjectTable ProceessConsoleArgs() {
			QuadeRix.ObjectTable ps = new QuadeRix.ObjectTable();

			// Example: -feed a.rsb -feed b.rsb gives one key "feed" holding [a.rsb, b.rsb], in
			// command-line order.
			for(int i=0;i<plist.CountItems();i++) {   
				ConsoleArgument p = (ConsoleArgument) plist.GetAt(i);

				// Help aliases all collapse into the single key @infocon with an empty string, not
				// a list. This includes --help after the operation, because ParseArgs strips one
				// dash and leaves -help.
				if(String.Equals(p.Name,"@info") || String.Equals(p.Name,"@help")
					|| String.Equals(p.Name,"-help")) 
				{
					ps.Set("@infocon","");
				}//if
				else {
					if (ps.ContainsKey(p.Name)) {
						((List<string>)ps.Get(p.Name)).Add(p.Value);
					}
					else {
						List<string> valsInPut=new List<string>();
						valsInPut.Add(p.Value);
						ps.Set(p.Name,valsInPut);
					}
				}
			}

			return ps;
		}
		
		private void ParseArgs() {	
			
			int STARE_IN_OPNAME = 0;
			int STARE_IN_OPNAME_OR_MAY_BE_VAL = 1;	
		
			int COMMAND_STARE = STARE_IN_OPNAME_OR_MAY_BE_VAL; 
			
			// With no arguments, operation stays null and Execute prints help.
			if(this.args==null || this.args.Length == 0) {
				return;
			}		

			operation = args[0];
		
			for(int i=1;i<args.Length;i++){
				string arg=args[i];	
				if(COMMAND_STARE == STARE_IN_OPNAME_OR_MAY_BE_VAL) {
					string thisArg=arg;
					// Only one leading dash is removed; arguments with no dash are also taken as
					// names in this state.
					if(arg.StartsWith("-")) {
						thisArg=arg.Substring(1);
					}
					ConsoleArgument p=new ConsoleArgument();					
					p.Name=thisArg;
					plist.Add(p);

					if(IsNoValArg(thisArg)) {
						COMMAND_STARE=STARE_IN_OPNAME_OR_MAY_BE_VAL;
					}
					else {
						COMMAND_STARE=STARE_IN_OPNAME;
					}					
				}
				else {
					// State 0 is only entered after a name was added, so the last entry is that
					// name; an argument starting with - is still taken as its value here.
					ConsoleArgument p = (ConsoleArgument) plist.GetAt(plist.CountItems()-1);
					p.Value = arg;
					COMMAND_STARE=STARE_IN_OPNAME_OR_MAY_BE_VAL;
				}			
			}		
		
		}
		
		private bool IsNoValArg(String name) {
			if  (
				(!name.StartsWith("@")) 
				||
				( 
				name.Equals("@format")
				||
				name.Equals("@libdir")
				||
				name.Equals("@csize")
				||
				name.Equals("@x-http-method")
				||
				name.Equals("@authtoken")
				||	
				name.Equals("@http-timeout")
				)	
				)
			  {
				return false;
			}	
			else {
				return true;
			}
		}
		
		private void PrintConsoleHelp() {		
			PrintConsoleAbout();	
			ConsoleWriteLine("");
			ConsoleWriteLine(ConsoleHelp);
		}

		private void PrintConsoleAbout() {
			String title="";
			String description="";
			String company="";
			String copyright="";
			String product="";
			String version="";

			Assembly a = Assembly.GetExecutingAssembly();
			Version _Version = a.GetName().Version;

			foreach(Object attribute in a.GetCustomAttributes(true)) {
				if (String.Equals(attribute.GetType().ToString(), "System.Reflection.AssemblyCompanyAttribute")) {
					company = ((AssemblyCompanyAttribute)attribute).Company;
				}
				else if (String.Equals(attribute.GetType().ToString(), "System.Reflection.AssemblyTitleAttribute")) {
					title = ((AssemblyTitleAttribute)attribute).Title;
				}
				else if (String.Equals(attribute.GetType().ToString(), "System.Reflection.AssemblyDescriptionAttribute")) {
					description = ((AssemblyDescriptionAttribute)attribute).Description;
				}
				else if (String.Equals(attribute.GetType().ToString(), "System.Reflection.AssemblyProductAttribute")) {
					product = ((AssemblyProductAttribute)attribute).Product;
				}
				else if (String.Equals(attribute.GetType().ToString(), "System.Reflection.AssemblyCopyrightAttribute")) {
					copyright = ((AssemblyCopyrightAttribute)attribute).Copyright;
				}
			}

			version = _Version.ToString();

			ConsoleWriteLine("");
			ConsoleWriteLine(title + " version " + version);
			ConsoleWriteLine(copyright);
		}
		
		/// <summary>
		/// Thread entry point; o is the args array that Main passed to Start.
		/// </summary>
		internal static void EngineThread(object o) {
			String[] args=(String[])o;

			RSBConsole console=new RSBConsole(args);
			console.Execute();
		}


		/// <summary>
		/// Join blocks until Execute returns, so an Environment.ExitCode set on the worker becomes
		/// the process exit code.
		/// </summary>
		public static void Main(string[] args) {
			exec = new Thread(new ParameterizedThreadStart(EngineThread));
			exec.Start(args);
			exec.Join();	
		}
	}
}
