/*
 * Provides three list-style operations that each write one row per item through an RSBContext. The
 * first lists connectors found in an operation cache, the second lists feed scripts stored as
 * manifest resources in an assembly, and the third lists .rsb and .rsd script files in a directory
 * tree. Each class returns its input and output schema from Info as an rsb:info XML fragment. Each
 * Exec reads its inputs into instance fields, then calls a private helper that reads those fields,
 * sets outputs and calls PushItem once per row, so Exec must set the fields before any helper
 * runs.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Security.Permissions;
using System.IO;
using System.Reflection;
using System.Web;

using MelmeTro;
using MelmeTro.BeldeVio;
using shared30l;

namespace MelmeTro.BeldeVio
{
	// List Connectors
	public class ListConnectors : RSBOperation
	{  
		public string Info()
		{
			return @"
				<rsb:info desc='Lists all available connectors or reads connectors information from a specified assembly.' treatas='list'>
                    " + ScriptHelpers.RsbNamespaceDeclaration + @"
					<input name=connector desc='To select the connectors to be listed based on name.' default='*'/>
                    <input name=operation desc='To select the connectors based on an operation name.' default='*'/>
                    <input name=assembly desc='The assembly to read the connector information from.'/>
                    <input name=info_file desc='The info file to read the connector info from.'/>
                    <input name=listinfo desc='To optionally list the info of the connector.' def='false' values='false, true'/>
                    <output name=connector desc='The name of the connector.'/> 
                    <output name=library desc='The name of the library that contains the connector.'/>  
                    <output name=description desc='The description of the connector.'/>     
                    <output name=title desc='The title of the connector.'/>     
                    <output name=company desc='The company that authored the connector.'/>     
                    <output name=product desc='The name of the product.'/> 
                    <output name=copyright desc='The copyright of the connector.'/> 
                    <output name=version desc='The version of the connector.'/> 
                    <output name=keywords desc='Keywords that describe the utility of the connector.'/> 
                    <output name=url desc='URL that provides more information about the connector.'/> 
                    <output name=info desc='The info of the connector.'/>   
                    <output name=date desc='The creation date of the connector.'/>  
                    <output name=configuration desc='An optional configuration of the connector.'/>                                            
				</rsb:info>";
		}

		/// <summary>
		/// Writes at most one row per connector. The connector name is the library name minus its
		/// last dotted segment, duplicates within one Exec are dropped through htC, and a row is
		/// written only if the operation filter and then the connector filter both pass.
		/// </summary>
		private void OutputInfoRow(RSBContext rsbContext, string name, string libName, FeedOptions mi, string info)
		{
			// Operation filter: the type name, the library name, and the library name with a
			// MelmeTro. prefix are each checked against sAny from the operation input, and any one
			// passing is enough.
			if(ErrorMatcher.MY(name, sAny)
				|| ErrorMatcher.MY(libName, sAny)
				|| ErrorMatcher.MY(libName, "MelmeTro." + sAny))
			{
				string itemName = "";
				// For example, a library name MelmeTro.FileOps.dll yields MelmeTro.FileOps. A name
				// with no dot leaves itemName empty, so all such libraries share one key and only
				// the first of them is listed.
				int idx = libName.LastIndexOf('.');
				if(idx != -1)
					itemName = libName.Substring(0, idx);

				// htC is recreated at the start of each Exec, so duplicates are suppressed only
				// within one run.
				if(htC.ContainsKey(itemName))
					return;

				htC.Add(itemName, true);

				string connector = itemName;

				// Connector filter: the connector is checked against strName directly, and its
				// transformed form is checked against MelmeTro. plus the transformed filter, with
				// and without an ops suffix; if none of the three checks passes, no row is
				// written.
				if(!(ErrorMatcher.MY(connector, this.strName)
					|| StringChecks.p(EncodedSettingsSequence.TransformText(connector, 974, 954), "MelmeTro." + EncodedSettingsSequence.TransformText(this.strName, 903, 1011), 842, 809)
					|| StringChecks.p(EncodedSettingsSequence.TransformText(connector, 633, 525), "MelmeTro." + EncodedSettingsSequence.TransformText(this.strName, 316, 328) + "ops", 734, 701)))
					return;
			
				// Precondition: mi must be non-null, because its fields are read here without a
				// check; each FeedOptions field fills the rsb output it is paired with below.
				rsbContext.SetOutput("rsb:company", mi.Title);
				rsbContext.SetOutput("rsb:title", mi.Summary);
				rsbContext.SetOutput("rsb:description", mi.Author);
				rsbContext.SetOutput("rsb:product", mi.Generator);
				rsbContext.SetOutput("rsb:copyright", mi.Link);

				rsbContext.SetOutput("rsb:connector", connector);
				rsbContext.SetOutput("rsb:library", mi.Copyright);

				rsbContext.SetOutput("rsb:version", mi.Header);
				rsbContext.SetOutput("rsb:configuration", mi.Description);

				rsbContext.SetOutput("rsb:keywords", mi.Language);
				rsbContext.SetOutput("rsb:platforms", mi.Identifier);
				rsbContext.SetOutput("rsb:url", mi.Footer);

				// The info output is set only when listinfo produced a non-empty string.
				if(info != null && info != "")
					rsbContext.SetOutput("rsb:info", info);

				// PushItem is called last, so the row carries every output set above.
				rsbContext.PushItem("Connector: " + connector + " ", (string)null);
			}
		}

		/// <summary>
		/// Reads the filters, chooses where the cache comes from, then calls OutputInfoRow once for
		/// each cached operation entry.
		/// </summary>
		public void Exec(RSBContext ctx)
		{  
			// Resetting the duplicate table here lets the same instance run again without hiding
			// connectors seen in an earlier run.
			htC = new Hashtable();

			strName = ctx.GetInput("connector");
			sAny = ctx.GetInput("operation");
			string assembly = ctx.GetInput("assembly");
			strInfoFile = ctx.MapPath(ctx.GetInput("info_file"));
			// Convert.ToBoolean returns false for a null input and throws FormatException for any
			// text other than true or false.
			bool bListInfo = Convert.ToBoolean(ctx.GetInput("listinfo"));
			// The cast requires ctx to be an RssScriptContext; any other context type throws
			// InvalidCastException.
			QuerySession cd = ((RssScriptContext) ctx).GetContext();

			OpCache oCache = null;

			// When the mapped info_file is null, the cache is built from the environment: the
			// in-memory copy is used when updateFromMem succeeds, and otherwise the cache is
			// generated and then stored in memory.
			if(strInfoFile == null)
			{
				oCache = new OpCache(null, cd.GetEnvironment(), cd.userContext, cd.settings.U);
				if(!oCache.updateFromMem())
				{
					oCache.generateCache();
					oCache.cacheToMem();
				}
			}
			else
			{
				// With an info file, no navigator is passed and the entries are loaded from that
				// file instead.
				oCache = new OpCache(null, (INavigator)null, cd.userContext, cd.settings.U);
				oCache.updateFromFile(strInfoFile);
			}

				// The values in olist are OperationEntry objects, and each entry's MapKey selects
				// its FeedOptions in mlist.
				foreach(string key in oCache.olist.Keys)
				{
					OperationEntry oc = (OperationEntry)oCache.olist[key];

					string methodKey = oc.MapKey;
					string info = null;
					// serialize receives the connector filter strName, not the current entry, and
					// it is called again on every iteration while listinfo is true.
					if(bListInfo)
						info = oCache.serialize(strName);

					this.OutputInfoRow(ctx, oc.TypeName, oc.AssemblyName, (FeedOptions)oCache.mlist[methodKey], info);
				}
		}

		private string sAny = "*";
		private string strName = "*";
		private string strInfoFile = null;
		/// <summary>
		/// Connector names already written in the current run, keyed by connector name.
		/// </summary>
		private Hashtable htC = new Hashtable();
	}

	// List Assembly Feeds
	public class ListAssemblyFeeds : RSBOperation
	{
		public string Info()
		{
			return @"
				<rsb:info desc='Lists the feeds installed within an Assembly.' treatas='list'>
                    " + ScriptHelpers.RsbNamespaceDeclaration + ScriptHelpers.RfcNamespaceDeclaration + @"
                    <input name=listinfo desc='To optionally list the info of the script.' def='true' values='false, true'/>
                    <input name=assembly desc='The assembly to be probed for feeds. If none is specified the operation looks into the currently executing assembly.'/>
                    <output name=title desc='The title of the script.'/> 
                    <output name=description desc='The description of the script.'/>     
                    <output name=url desc='The URL of the script.'/>    
                    <output name=infoxml desc='The metadata for the feed.'/>     
               </rsb:info>";
		}

		/// <summary>
		/// Loads the target assembly, reads each manifest resource whose name starts with rsb as
		/// text, and passes that text to OutputInfoRow as one feed.
		/// </summary>
		public void Exec(RSBContext ctx)
		{
            ctxR = ctx;
			string[] resources = new string[0];

			string assembly = ctx.GetInput("assembly");
			Assembly theAssembly = null;

			// A given assembly input is parsed as an assembly display name and then loaded; if
			// Assembly.Load throws, the exception is not caught here.
			if(assembly != null)
			{
				AssemblyName a = new AssemblyName(assembly);
				theAssembly = Assembly.Load(a);
			}
			else
			{
				// With no assembly input, the resources come from the assembly that contains this
				// code.
				theAssembly = System.Reflection.Assembly.GetExecutingAssembly();
			}
			
			if(theAssembly != null)
				resources = theAssembly.GetManifestResourceNames();

            bListInfo = Convert.ToBoolean(ctx.GetInput("listinfo"));

			QuerySession cd = ((RssScriptContext) ctx).GetContext();
            strPath = cd.settings.O;

			foreach(string resource in resources)
			{
				// Any failure while reading one resource is swallowed, so the loop moves on to the
				// next resource.
				try
				{
					string infoXmlString = "";
					// Only resources whose names begin with rsb are treated as feeds; all others
					// are skipped without output.
					if (resource.StartsWith("rsb"))
					{
						// The stream is read in 2048-byte chunks until Read returns 0; the first
						// num_read bytes of each chunk go through ArraySlicer.G, and the result is
						// appended.
						using (BinaryReader br = new BinaryReader(theAssembly.GetManifestResourceStream(resource)))
						{
							byte[] buff = new byte[2048];

							int num_read = 0;
							while ((num_read = br.Read(buff, 0, buff.Length)) > 0)
								infoXmlString += ArraySlicer.G(buff, 0, num_read);
						}

						// Resources from a named assembly are qualified as assembly::resource, for
						// example Feeds::rsb.list. Resources from the executing assembly keep
						// their bare name.
						string finalResource = (assembly == null ? resource : assembly + "::" + resource);
						this.OutputInfoRow(finalResource, infoXmlString, bListInfo);
					}
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Parses the feed text, writes the url and title outputs, and pushes one row. If parsing
		/// or any output call throws, the exception is swallowed and that feed gets no row.
		/// </summary>
		private void OutputInfoRow(string url, string infoxml, bool bListInfo)
		{
			try
			{
				ScriptParser serverInfo = new ScriptParser((string)null);
				serverInfo.Parse(null, url, infoxml, null, null);

				OperationDocument si = serverInfo.Script.h();
				string sUrl = null;
				sUrl = "resource://" + url;
				ctxR.SetOutput("url", sUrl);
				// The resource name serves as the title until the parsed metadata supplies one.
				ctxR.SetOutput("rss:title", url);

				// When the parser yields no document, the row carries only the url and the default
				// title.
				if(si != null)
				{
					ctxR.SetOutput("title", si.coc);
					ctxR.SetOutput("rss:title", si.coc);
					ctxR.SetOutput("description", si.N());
					ctxR.SetOutput("methods", si.f);

					// infoxml is added only when listinfo is true, and the Info schema gives
					// listinfo a default of true.
					if(bListInfo)
						ctxR.SetOutput("infoxml", si.I());

					if(si.coc != "")
						ctxR.SetOutput("rss:title", si.coc);
				}

				ctxR.PushItem();
			}
			catch(Exception)
			{   
			}
		}

		private string strPath = null;
		private bool bListInfo = false;
        private RSBContext ctxR = null;
	}

	// List Scripts
	public class ListFeeds : RSBOperation
	{
		public string Info()
		{
			return @"
				<rsb:info desc='Lists the feeds currently installed in MelmeTro.' treatas='list'>
                    " + ScriptHelpers.RsbNamespaceDeclaration + ScriptHelpers.RfcNamespaceDeclaration + @"
                    <input name=recurse desc='To selectively recurse through sub-directories.' default='false' values='true, false'/>
                    <input name=listinfo desc='To optionally list the info of the script.' def='true' values='false, true'/>
                    <input name=path desc='List the feeds at the path specified. Ideally you should leave the default unchanged so that the path changes as you drop the .rsb in different directories.' def='.'/>
                    <input name=siteurl desc='The operation will use the siteURL to form the complete URL to be advertized for the scripts.'/>
                    <output name=title desc='The title of the script.'/> 
                    <output name=description desc='The description of the script.'/>     
                    <output name=url desc='The URL of the script.'/>    
                    <output name=infourl desc='The URL of the info (meta-data) of the script.'/>
                    <output name=cdate desc='The date on which this feed was created.'/> 
                    <output name=mdate desc='The date on which this feed was modified.'/>
                    <output name=filename desc='The filename of the script.'/>
                    <output name=infoxml desc='The metadata for the feed.'/>     
               </rsb:info>";
		}

		/// <summary>
		/// Maps the path input to a directory, reads the flags, builds a site URL when none is
		/// given, and then lists the directory.
		/// </summary>
		public void Exec(RSBContext ctx)
		{
            ctxM = ctx;
			// Relative paths, such as the default ., are mapped by ctx.MapPath before any
			// directory is opened.
			string strDir = ctx.MapPath(ctx.GetInput("path"));

			bRecurse = Convert.ToBoolean(ctx.GetInput("recurse"));
			bListInfo = Convert.ToBoolean(ctx.GetInput("listinfo"));

			siteUrl = ctx.GetInput("baseURL");

            QuerySession cd = ((RssScriptContext)ctx).GetContext();

			// Without that input, and outside an HTTP request, siteUrl stays null.
			if(siteUrl == null)
			{
				if(HttpContext.Current != null)
				{
					HttpRequest Request = HttpContext.Current.Request;
					string cert_suffix = Request.Url.IsDefaultPort ? "" : ":" + Request.Url.Port;

					siteUrl = Request.Url.Scheme + "://" + Request.Url.Host + cert_suffix + Request.ApplicationPath;
				}
			}

            strPath = cd.settings.O;

			ListDirectory(strDir);
		}
	
		/// <summary>
		/// Processes the .rsb files and then the .rsd files in this directory, then descends into
		/// each subdirectory when recurse is true, so a directory's files come before those of its
		/// subdirectories.
		/// </summary>
		private void ListDirectory(string strDir)
		{
            DirectoryInfo objDir = new DirectoryInfo(strDir);

			// With a three-letter extension pattern, Directory.GetFiles also matches longer
			// extensions that begin with the same three letters.
			FileInfo[] fileInfos = objDir.GetFiles("*.rsb"); 

			foreach (FileInfo fileInfo in fileInfos) 
			{ 
				// Each file is passed to WebUtils.ProcessFeed together with the shared context and
				// the listinfo flag.
				WebUtils.ProcessFeed(fileInfo.FullName, ctxM, bListInfo);
			}

			fileInfos = objDir.GetFiles("*.rsd"); 

			// Iterate through each file. 
			foreach (FileInfo fileInfo in fileInfos) 
			{ 
				WebUtils.ProcessFeed(fileInfo.FullName, ctxM, bListInfo);
			}

			if(bRecurse)
			{
				DirectoryInfo[] subDirectories = objDir.GetDirectories(); 
			
				foreach (DirectoryInfo subDirectory in subDirectories) 
				{ 
					// Recursion depth follows directory depth, and an exception from
					// GetDirectories on an unreadable directory ends the whole listing.
					ListDirectory(subDirectory.FullName);
				}
			}
		}

        private string siteUrl = null;
		private string strPath = null;
		private bool bRecurse = false;
		private bool bListInfo = false;
		/// <summary>
		/// Context stored by Exec, so ListDirectory can pass it to ProcessFeed at every level.
		/// </summary>
		private RSBContext ctxM = null;
	}
}
