/*
 * Lists connectors, emitting one item per library that contains a matching operation. Exec reads
 * the connector and operation patterns into fields and fills an OpCache. It takes the cache from
 * memory, regenerating and storing it when that fails, or loads it from the file named by
 * info_file. Each cached operation entry is passed, with its library's ExportOptions from the
 * cache's mlist, to pushAssemblyInfo. pushAssemblyInfo filters by both patterns, drops libraries
 * already handled through the seen table and writes the connector outputs. The fields hold
 * per-call state, so Exec resets seen at the start of each run.
 */
using System;
using System.Collections;
using System.Data.Common;
using System.IO;
using MelmeTro.FileOps;
using MelmeTro;
using EltaFen;

namespace MelmeTro.BeldeVio
{
	public class ListConnectors : RSBOperation
	{
		private string opPat = "*";
		private string modPat = "*";
		private string infoFile = null;
		/// <summary>
		/// Keys are library names already emitted or rejected during the current Exec; the values
		/// are only markers.
		/// </summary>
		Hashtable seen = new Hashtable();

		public string Info()
		{
			string info =	@"
				<rsb:info desc='Lists all available connectors or reads connectors information from a specified assembly.' treatas='list'>
                    " + ServiceCatalog.RsbNamespaceDeclaration + @"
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
		
			return info;
		}

		private void pushAssemblyInfo(RSBContext ctx, string shortName, string fullName, ExportOptions minfo, string info_xml)
		{
			// The operation pattern is tried against the short name, the full name, and the full
			// name with MelmeTro. prefixed to the pattern; any one match admits the operation.
			if (ValueConverter.MatchNames(shortName, opPat) || ValueConverter.MatchNames(fullName, opPat) || (ValueConverter.MatchNames(fullName, "MelmeTro." + opPat)))
			{
				string libraryName = "";
				// The library is the full name before its last dot, e.g.
				// MelmeTro.FileOps.ListFiles gives MelmeTro.FileOps. A name without a dot yields
				// an empty library name.
				int st = fullName.LastIndexOf('.');
				if (st != -1)
					libraryName = Copy.TakeSubstring(fullName, 0, st);

				if (seen.ContainsKey(libraryName))
					return;

				// The library is marked before the connector filter runs, so each library is
				// evaluated once. The first matching operation decides, and later operations from
				// the same library return above.
				seen[libraryName] = true;

				string conPart = libraryName;

				if (ValueConverter.MatchNames(conPart, modPat) ||
					(conPart.ToLower() == ("MelmeTro." + modPat.ToLower())) ||
					(conPart.ToLower() == ("MelmeTro." + modPat.ToLower() + "ops")))
				{
					ctx.SetOutput("rsb:company", minfo.Name);
					ctx.SetOutput("rsb:title", minfo.Tags);
					ctx.SetOutput("rsb:description", minfo.Author);
					ctx.SetOutput("rsb:product", minfo.Copyright);
					ctx.SetOutput("rsb:copyright", minfo.Category);
					ctx.SetOutput("rsb:connector", conPart);
					ctx.SetOutput("rsb:library", minfo.Language);
					ctx.SetOutput("rsb:version", minfo.Source);
					ctx.SetOutput("rsb:configuration", minfo.Description);
					ctx.SetOutput("rsb:keywords", minfo.Guid);
                    ctx.SetOutput("rsb:platforms", minfo.Path);
                    ctx.SetOutput("rsb:url", minfo.Comments);

					// rsb:info is set only when non-empty info XML was supplied, which Exec does
					// only when listinfo is true.
					if (info_xml != null && info_xml != "")
						ctx.SetOutput("rsb:info", info_xml);

					// Each pushed item is titled Connector: followed by the library name and a
					// trailing space.
					ctx.PushItem("Connector: " + conPart + " ", null);
				}
			}
		}

		public void Exec(RSBContext ctx)
		{
			// Reset on every call so libraries listed by an earlier run are not suppressed in this
			// one.
			seen = new Hashtable(); 

			modPat = ctx.GetInput("connector");
			opPat = ctx.GetInput("operation");
			string assembly = ctx.GetInput("assembly");
			infoFile = ctx.MapPath(ctx.GetInput("info_file"));
            bool listinfo = ListFormatters.TryGetBool(ctx.GetInput("listinfo"));
			
            BusContext c = ((OperationContext)ctx).GetSession();

            OpCache opCache = null;
            
            // Without an info file the cache is built for the current host. The memory copy is
            // used when updateFromMem reports success; otherwise the cache is generated and saved
            // to memory for later calls.
            if (infoFile == null)
            {
                opCache = new OpCache(null, c.GetHost(), c.Session, c.Options.DataPath);

                if (!opCache.updateFromMem())
                {
                    opCache.generateCache();
                    opCache.cacheToMem();
                }
            }
            else
            {
                // With an info file no host is passed, and the entries come from that file.
                opCache = new OpCache(null, null, c.Session, c.Options.DataPath);
                opCache.updateFromFile(infoFile);
            }

            foreach (string cName in opCache.olist.Keys)
			{
                CertificateHelper2 sbObj = (CertificateHelper2)opCache.olist[cName];
                string library = sbObj.Subject;
                string info_xml = null;
                if (listinfo)
                    info_xml = opCache.serialize(modPat);
                // Issuer serves as the short name, Thumbprint as the full operation name, and
                // Subject as the key into mlist for the library's options.
                this.pushAssemblyInfo(ctx, sbObj.Issuer, sbObj.Thumbprint, (ExportOptions)opCache.mlist[library], info_xml);
			} 
		}
	} 
}
