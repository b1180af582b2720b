/*
 * Lists operations, emitting one item per operation whose name and connector match the mask and
 * connector patterns. Exec chooses where the operation entries come from. With none of assembly,
 * connector_info or info_file given, it uses the host's OpCache. With connector_info or info_file,
 * it uses a cache loaded from the connector_info text, which takes precedence, or from the info
 * file. With only an assembly, it uses the types discovered in that assembly, wrapped in the same
 * entry type. Every entry goes through PushOpInfo, which filters it, loads the operation's info
 * and pushes the item. The ls field carries the listsource flag from Exec into PushOpInfo.
 */
using System;
using System.Data.Common;
using System.Reflection;
using MelmeTro.FileOps;
using MelmeTro;
using EltaFen;

namespace MelmeTro.BeldeVio
{
	public class ListOperations : RSBOperation
	{
		public string Info()
		{
			string info =	@"
				<rsb:info desc='Lists the operations available to the engine or in the specified assembly.' treatas='list'>" + 
					ServiceCatalog.RsbNamespaceDeclaration + @"
                    <input name=mask desc='To select the operations listed based on name.' default='*' />
                    <input name=connector desc='To select the operations listed based on connector.' default='*' />
                    <input name=connector_info desc='The complete info of a connector.' style='multi-line'/>
                    <input name=info_file desc='The file from which to read the info.'/>
                    <input name=listinfo desc='To optionally list the entire info of the operation.' default='false' value='false, true'/>
        					  <output name=rsb:name desc='The name of the operation.'/>
        					  <output name=rsb:description desc='Brief description of what the operation does.'/>
        					  <output name=rsb:shortName desc='The alias of the operation.'/>
                    <output name=rsb:connector desc='The name of the connector.'/>
                    <output name=rsb:library desc='The library that contains this operation.'/>
                    <output name=rsb:info desc='Info of the operation.'/>
				</rsb:info>";
		
			return info;
		}

		private void PushOpInfo(RSBContext ctx, CertificateHelper2 opDetail, string namePat, string modPat)
        {
			string libraryName = "";
			// The connector is the full operation name before its last dot, e.g.
			// MelmeTro.FileOps.ListFiles gives MelmeTro.FileOps; with no dot it is empty.
			int st = opDetail.Thumbprint.LastIndexOf('.');
			if (st != -1)
				libraryName = Copy.TakeSubstring(opDetail.Thumbprint, 0, st);

			string conPart = libraryName;

			// Both filters must pass. The name pattern may match either the full name or the
			// alias, and the connector pattern is checked against the derived connector name.
			if (
				(ValueConverter.MatchNames(opDetail.Thumbprint, namePat) ||
				ValueConverter.MatchNames(opDetail.Issuer, namePat)) 
				&&
				(ValueConverter.MatchNames(conPart, modPat) || 
				conPart.ToLower() == ("MelmeTro." + modPat.ToLower()) ||
				conPart.ToLower() == ("MelmeTro." + modPat.ToLower() + "ops")
                )
				)
			{
                OperationInfo j = new OperationInfo(opDetail.Thumbprint);
                // Title holds the name from which the operation's info is loaded; in the assembly
                // branch it comes from ResolveName.
                j.LoadFromUrl(opDetail.Title);

				ctx.SetOutput("rsb:name", opDetail.Thumbprint);
				ctx.SetOutput("rsb:shortname", opDetail.Issuer);
				ctx.SetOutput("rsb:description", j.GetDescription());
				ctx.SetOutput("rsb:connector", conPart);
				ctx.SetOutput("rsb:library", opDetail.Subject);

				// listinfo is read from the context for each item rather than once in Exec.
				if (ListFormatters.TryGetBool(ctx.GetInput("listinfo")))
				{
                    string info_xml = ServiceCatalog.GetRequestUrl(j);
					ctx.SetOutput("rsb:info", info_xml);
				}

				// ls is set by Exec from the mere presence of a listsource input, whatever its
				// value.
				if (ls)
				{
					string sources = "";

                    // Sources are the Footer values of the operation's inputs that pass SkipCheck,
                    // each preceded by a space; e.g. passing footers a and b give " a b".
                    for (int i = 0; i < j.Inputs.Count(); i++)
                    {
                        string s = ((FilterOptions)j.Inputs.Get(i)).Footer;
                        if (BrisaRoDataSourceEnumerator.SkipCheck(s, ""))
                        {
                            sources = sources + " " + s;
                        }

                    }
					
					ctx.SetOutput("rsb:source", sources);
				}

                // Items are titled with the alias, and the description goes in the second
                // argument.
                ctx.PushItem("Operation: " + opDetail.Issuer, j.GetDescription());
			}
		}

        /// <summary>
        /// Written at the start of each Exec before any PushOpInfo call; PushOpInfo only reads it.
        /// </summary>
        private bool ls = false;

		public void Exec(RSBContext ctx)
		{
            BusContext c = ((OperationContext)ctx).GetSession();

            string namePat = ctx.GetInput("mask");
            string modPat = ctx.GetInput("connector");
			string assembly = ctx.GetInput("assembly");
			string connector_info = ctx.GetInput("connector_info");
			string infoFile = ctx.MapPath(ctx.GetInput("info_file"));
			ls = (ctx.GetInput("listsource") != null);

			string basePath = c.Options.DataPath;

            OpCache opCache = null;

            // Uses the in-memory cache when updateFromMem succeeds; otherwise generates the cache
            // and stores it in memory for later calls.
            if (assembly == null && connector_info == null && infoFile == null)
            {
                opCache = opCache = new OpCache(null, c.GetHost(), c.Session, c.Options.DataPath);
                if (!opCache.updateFromMem())
                {
                    opCache.generateCache();
                    opCache.cacheToMem();
                }

                foreach (string cName in opCache.olist.Keys)
                {
                    CertificateHelper2 opDetail = (CertificateHelper2)opCache.olist[cName];

                    PushOpInfo(ctx, opDetail, namePat, modPat);
                }
            }
            else
            {

                // connector_info wins when both it and info_file are given, and the resulting
                // cache has no host.
                if (connector_info != null || infoFile != null)
                {
                    opCache = new OpCache(null, null, c.Session, c.Options.DataPath);
                    if (connector_info != null)
                        opCache.updateFromString(connector_info);
                    else
                        opCache.updateFromFile(infoFile);

                    foreach (string cName in opCache.olist.Keys)
                    {
                        CertificateHelper2 opDetail = (CertificateHelper2)opCache.olist[cName];

                        PushOpInfo(ctx, opDetail, namePat, modPat);
                    }
                }
                else
                {
                    // With only an assembly, its types are discovered through the package path
                    // derived from the assembly name. Each type returned by GetTypes(1) is wrapped
                    // and filtered.
                    string packPat = AssemblyNames.GetPackagePath(assembly);
                    AssemblyTypeDiscoverer opl = new AssemblyTypeDiscoverer(packPat, c.Session);

                    AssemblyEntry scriptList = opl.GetTypeSource(assembly);
                    int st = 0;
                    foreach (FormatterTypeInfo o in scriptList.GetTypes(1))
                    {
                        // The wrapper gets the fields PushOpInfo reads: Thumbprint the identifier,
                        // Issuer the alias, Title the resolved name for loading info, and Subject
                        // the assembly's full name as the library.
                        CertificateHelper2 opDetail = new CertificateHelper2();

                        opDetail.Thumbprint = o.Identifier;
                        opDetail.Issuer = o.Alias;
                        opDetail.Title = o.ResolveName();
                        opDetail.Subject = scriptList.Assembly.FullName;

                        PushOpInfo(ctx, opDetail, namePat, modPat);
                        st++;
                    }
                }
            }
		}
	}
}
