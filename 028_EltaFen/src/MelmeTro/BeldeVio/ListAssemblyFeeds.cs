/*
 * Lists feed scripts embedded as manifest resources in an assembly and emits one list item per
 * script. Exec uses the assembly named by the assembly input, or the executing assembly when none
 * is given. It reads every resource whose name ends in rsb into a string and hands that string to
 * ProcessScriptInfo. ProcessScriptInfo parses the script, sets the url, title, description,
 * methods and optional infoxml outputs, and pushes the item. The context is kept in a field so
 * ProcessScriptInfo can write outputs, so Exec must set it before any resource is processed.
 */
using System;
using System.Reflection;
using System.IO;
using MelmeTro.FileOps;
using MelmeTro.FeedOps;
using EltaFen;

namespace MelmeTro.BeldeVio
{
	public class ListAssemblyFeeds : RSBOperation
	{
		private string baseURL = null;
		private string basePath = null;
		private bool recurse = false;
		private bool listinfo = false;
		RSBContext ctx = null;

		public string Info()
		{
			string info =	@"
				<rsb:info desc='Lists the feeds installed within an Assembly.' treatas='list'>
                    " + ServiceCatalog.RsbNamespaceDeclaration + ServiceCatalog.RfcNamespaceDeclaration + @"
                    <input name=listinfo desc='To optionally list the info of the script.' def='true' values='false, true'/>
                    <input name=assembly desc='The assembly to be probed for feeds. If none is specified the operation looks into the currently executing assembly.'/>
                    <output name=title desc='The title of the script.'/> 
                    <output name=description desc='The description of the script.'/>     
                    <output name=url desc='The URL of the script.'/>    
                    <output name=infoxml desc='The metadata for the feed.'/>     
               </rsb:info>";
		
			return info;
		}

		public void Exec(RSBContext ctx)
		{
			this.ctx = ctx;			
			
			// Starts empty so the loop below does nothing when no assembly is resolved.
			string[] resnames= new string[0];

			string assembly = ctx.GetInput("assembly");
			Assembly a = null;

			if (assembly != null)
			{
				AssemblyName name = new AssemblyName(assembly);
				// Assembly.Load throws when the name cannot be resolved; this call is outside the
				// per-resource try, so that exception leaves Exec.
				a = Assembly.Load(name);
			}
			else
			{
				a = Assembly.GetExecutingAssembly();
			}

			if (a != null)
				resnames = a.GetManifestResourceNames();

			listinfo = ListFormatters.TryGetBool(ctx.GetInput("listinfo"));

            BusContext c = ((OperationContext)ctx).GetSession();

            basePath = c.Options.BasePath;

			// Resources not ending in rsb are skipped by the continue. An exception while reading
			// or processing one resource is caught, so the remaining resources are still listed.
			foreach (string res in resnames)
			{
				try 
				{
					string script = "";
                    
                    if (Matcher.EndsWith(res, "rsb"))
                    {
                        using (BinaryReader reader = new BinaryReader(a.GetManifestResourceStream(res)))
                        {
                            // The resource is read in 2048-byte chunks. The bytes of each chunk,
                            // up to the count actually read, go through
                            // CertificateCodec.DecodeDefaultRange and are appended to script.
                            byte[] data = new byte[2048];
                            int size = 0;
                            while ((size = reader.Read(data, 0, data.Length)) > 0)
                                script += CertificateCodec.DecodeDefaultRange(data, 0, size);
                        }
                    }
                    else
                    {
                        continue;
                    }

                    string moduleName = (assembly == null) ? res : assembly + "::" + res;
                    ProcessScriptInfo(moduleName, script, listinfo);
				} 
				catch (Exception)
				{
				}
 			}
		}

		private void ProcessScriptInfo(string resname, string script, bool listInfo)
        {
            try
            {
                ScriptXmlHandler f = new ScriptXmlHandler(null);
                f.ParseScriptText(null, resname, script, null, null);

                OperationInfo j = f.RootNode.get();
                string url = null;
                url = "resource://" + resname;
                ctx.SetOutput("url", url);

                // rss:title defaults to the module name so the item still has a title when no
                // operation info is parsed; the lines below replace it with the parsed title.
                ctx.SetOutput("rss:title", resname);


                if (j != null)
                {
                    ctx.SetOutput("title", j.Title);
                    ctx.SetOutput("rss:title", j.Title);
                    ctx.SetOutput("description", j.GetDescription());
                    ctx.SetOutput("methods", j.Methods);

                    // infoxml is built only when the listinfo input converts to true.
                    if (listInfo)
                        ctx.SetOutput("infoxml", j.BuildInfoXml());

                    if (BrisaRoDataSourceEnumerator.SkipCheck(j.Title, ""))
                        ctx.SetOutput("rss:title", j.Title);
                }

                // The item is pushed whether or not operation info was found. A parse failure
                // throws before this line, so that resource yields no item.
                ctx.PushItem();
            }
            catch (Exception)
            {
            }
		}
	}
}
