/*
 * Lists formatters and their usage metadata as output items. With no assembly input, Exec walks a
 * cached list of entries filtered by the mask pattern. With an assembly input, it scans that
 * assembly's folder through AssemblyTypeDiscoverer and fetches attribute, item and feed formatters
 * as the type input selects. Both sources end in a CertificateHelper2 record carrying the
 * formatter's name, alias, info text, library path and kind. The first PushFormatterInfo overload
 * turns that record into rsb outputs and one pushed item. The fKind field is shared state: Exec
 * sets it before each group so the second overload can stamp the kind.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using System.Reflection;

using MelmeTro.BeldeVio;
using MelmeTro.RSBFormatters;
using MelmeTro.Attributes;

using EltaFen;

namespace MelmeTro.BeldeVio
{
	public class ListFormatters : RSBOperation
	{
		/// <summary>
		/// Type filter read from the input; it is compared with "all" exactly and, in
		/// PushFormatterInfo, with the lowercased kind.
		/// </summary>
		public string fType;
		/// <summary>
		/// Kind label (Attribute, Item or Feed) of the group Exec is currently pushing; read by the
		/// FormatterTypeInfo overload.
		/// </summary>
		private string fKind;

		/// <summary>
		/// Returns this operation's own metadata (inputs, defaults and outputs), with the rsb
		/// namespace declaration inserted from ServiceCatalog.
		/// </summary>
		public string Info()
		{
			return
			@"
				<rsb:info desc='Lists the formatters, and their usage information if available.'>
                     " + ServiceCatalog.RsbNamespaceDeclaration + @"
					<input name=assembly desc='The name of the assembly to probe for formatters.'/>
                    <input name=mask desc='The pattern to use to list formatters.' default='*'/>
                    <input name=type desc='The type of formatters to list.' values='attribute, item, feed, all' default='all'/>
					<output name=rsb:name desc='The name of the formatter.'/>
                    <output name=rsb:shortname desc='An alias for the formatter if available.'/>
                    <output name=rsb:type desc='The type of the formatter.'/>
					<output name=rsb:description desc='Brief description of what the formatter does.'/>
                    <output name=rsb:output desc='The output of the formatter.'/>
                    <output name=rsb:module desc='The module name of the formatter.'/>
                    <output name=rsb:group desc='The category of the formatter.'/>
                    <output name=rsb:library desc='The library that contains the formatter.'/>
                    <output name=rsb:input_name# desc='The name of the input parameter.'/>
                    <output name=rsb:input_desc# desc='A short description of the input parameter.'/>
                    <output name=rsb:input_required# desc='Whether the input parameter is required or not.'/>
				</rsb:info>";
		}

        /// <summary>
        /// Reads the record's fields as follows: Thumbprint is the formatter name, Title its info
        /// text, Subject the library path and StoreName the kind.
        /// </summary>
        private void PushFormatterInfo(RSBContext ctx, CertificateHelper2 odet)
        {
            string code = odet.Thumbprint;
            OperationInfo fi = new OperationInfo(code);

            // The check is exact: fType "all" passes; otherwise fType must equal the lowercased
            // StoreName, e.g. "item" matches StoreName "Item".
            bool skip = !(fType.Equals("all") || fType.Equals(odet.StoreName.ToLower()));
            if(skip) return;

            // Parses the formatter's info text so its description, prefixes, inputs and outputs
            // can be read from fi.
            fi.LoadFromUrl(odet.Title);
            
            ctx.SetOutput("rsb:name", code);
            // The alias is recomputed from the name with length 2 rather than taken from
            // odet.Issuer.
            ctx.SetOutput("rsb:shortname", ValueConverter.MakeShortPath(code, 2));
            ctx.SetOutput("rsb:description", fi.GetDescription());
            ctx.SetOutput("rsb:usage", fi.Title);
            // The group is the first prefix and is set only when at least one prefix exists.
            if(fi.GetPrefixes().Count() > 0)
            {
                ctx.SetOutput("rsb:group", (string)fi.GetPrefixes().Get(0));
            }
            ctx.SetOutput("rsb:type", odet.StoreName);
            
            int i;
            
            for(i = 0; i < fi.Inputs.Count(); ++i)
            {
                FilterOptions inf = (FilterOptions)fi.Inputs.Get(i);
                ObjectList o = inf.Items;
                string opts = "";
                
                // Joins the allowed values with a comma and a space, e.g. items a, b, c give "a,
                // b, c"; an empty list gives "".
                for(int j = 0; j < o.Count(); ++j)
                {
                    if(j != 0) opts = opts + ", ";
                    opts = opts + (string)o.Get(j);
                }
                
                // The index i keeps each input's name, description, required flag, values and
                // default in their own numbered slot.
                ctx.SetOutput("rsb:input_name", inf.Separator, i);
                ctx.SetOutput("rsb:input_desc", inf.Prefix, i);
                ctx.SetOutput("rsb:input_required", "" + inf.Quoted, i);
                ctx.SetOutput("rsb:input_values", "" + opts, i);
                ctx.SetOutput("rsb:input_default", "" + inf.Name, i);
            }
            
            for(i = 0; i < fi.Outputs.Count(); ++i)
            {
                FilterOptions inf = (FilterOptions)fi.Outputs.Get(i);
                ctx.SetOutput("rsb:output", inf.Prefix);
            }
            
            ctx.SetOutput("rsb:library", odet.Subject);
            
            // The item is pushed under the info title, or under "Formatter " plus the name when
            // the title is empty.
            if (fi.Title == "")
                ctx.PushItem("Formatter " + code, (string)null);                
            else
                ctx.PushItem(fi.Title, (string)null);
        }

        /// <summary>
        /// Wraps a discovered type in a CertificateHelper2 so both sources share one output path;
        /// the caller must set fKind first.
        /// </summary>
        private void PushFormatterInfo(RSBContext ctx, FormatterTypeInfo tinfo)
        {
            string t_name = tinfo.ResolveName(); 
            // AssemblyName is resolved with Type.GetType, and the module is the lowercased full
            // path of that type's assembly file.
            string amodule = Path.GetFullPath(Type.GetType(tinfo.AssemblyName).Assembly.Location).ToLower();
                        
            CertificateHelper2 odet = new CertificateHelper2();
            odet.Thumbprint = tinfo.Identifier;
            odet.Issuer = ValueConverter.MakeShortPath(tinfo.Identifier, tinfo.ShortNameLength);
            odet.Title = t_name;
            odet.Subject = amodule;
            odet.StoreName = fKind;

            PushFormatterInfo(ctx, odet);
        }

		public void Exec(RSBContext ctx)
        {        
            // The double cast requires ctx to be an OperationContext at run time; its session
            // supplies the host, options and logger.
            BusContext conn = ((OperationContext)(object)ctx).GetSession();

            string mask = ctx.GetInput("mask");
            string asmname = ctx.GetInput("assembly");
            fType = ctx.GetInput("type");

            // Without an assembly input, entries come from the operation cache instead of
            // reflection.
            if(asmname == null)
            {
                OpCache cache = new OpCache(null, conn.GetHost(), conn.Session, conn.Options.libmgr);

                // Reuses the in-memory cache when it can be refreshed; otherwise the cache is
                // rebuilt and stored back in memory for later calls.
                bool cacheUpdated = cache.updateFromMem();
                if(! cacheUpdated)
                {
                    cache.generateCache();
                    cache.cacheToMem();
                }
            
                CertificateHelper2 tinfo;
            
                foreach(string code in cache.elist.Keys)
                {
                    tinfo = (CertificateHelper2)cache.elist[code];
                    // An entry is listed when either its name or its alias matches the mask.
                    bool hasMatch = ValueConverter.MatchString(tinfo.Thumbprint, mask) || ValueConverter.MatchString(tinfo.Issuer, mask);
                    if(hasMatch)
                    {
                        // Clears the rsb attributes before each push so values from the previous
                        // entry are not carried along.
                        ctx.GetOutputItem().ClearAttrs("rsb");
                        PushFormatterInfo(ctx, tinfo);
                    }              
                }

                
                return;
            }

            // Only the folder of the assembly path is scanned. A bare name gives an empty folder,
            // so nothing is preloaded and the lookup relies on FindAssemblyTypes alone.
            string amodule = Path.GetDirectoryName(asmname);            
            AssemblyTypeDiscoverer pmgr = new AssemblyTypeDiscoverer(amodule, conn.Session);
            // GetTypeSource returns null when the assembly cannot be located.
            AssemblyEntry pinfo = pmgr.GetTypeSource(asmname);

            // "all" is matched exactly while the kind names ignore case; each enabled group sets
            // fKind before pushing its formatters.
            bool doformat = fType.Equals("all") || fType.Equals("attribute", StringComparison.CurrentCultureIgnoreCase);
            if(doformat)
            {
                fKind = "Attribute";
                // The attribute group passes 2 to FetchRSBFormatters; the item group passes 3 and
                // the feed group passes 4.
                IEnumerable<FormatterTypeInfo> finfo = pinfo.FetchRSBFormatters(2);
                foreach(FormatterTypeInfo fi in finfo)
                {
                    PushFormatterInfo(ctx, fi);                
                }
            }
            
            doformat = fType.Equals("all") || fType.Equals("item", StringComparison.CurrentCultureIgnoreCase);
            if(doformat)
            {
                fKind = "Item";
                IEnumerable<FormatterTypeInfo> finfo = pinfo.FetchRSBFormatters(3);
                foreach(FormatterTypeInfo fi in finfo)
                {
                    PushFormatterInfo(ctx, fi);                
                }
            }
            
            doformat = fType.Equals("all") || fType.Equals("feed", StringComparison.CurrentCultureIgnoreCase);
            if(doformat)
            {
                fKind = "Feed";
                IEnumerable<FormatterTypeInfo> finfo = pinfo.FetchRSBFormatters(4);
                foreach(FormatterTypeInfo fi in finfo)
                {
                    PushFormatterInfo(ctx, fi);                
                }
            }
		}
    }
}
