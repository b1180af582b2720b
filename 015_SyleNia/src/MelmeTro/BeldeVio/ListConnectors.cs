/*
 * Lists the connectors known to the operation cache, one item per connector. Exec loads the cache
 * from memory, building it and storing it there if that fails, or from an info file when one is
 * given. It then passes every cached operation, with its library info, to listConnector.
 * listConnector filters on the operation input, works out the connector name from the class name,
 * uses conndone to skip connectors it has already seen, filters on the connector input, and pushes
 * an item. The filters and conndone are fields, so Exec sets them before any call to
 * listConnector.
 */
using System;
using System.Collections;
using MelmeTro;

namespace MelmeTro.BeldeVio
{
    public class ListConnectors : RSBOperation
    {

        private string operation = "*";
        private string connector = "*";
        private string sInfoFile = null;
        /// <summary>
        /// Holds the connector names already handled in the current Exec call; it is keyed by name
        /// and the value is not used.
        /// </summary>
        private Hashtable conndone = new Hashtable();
        
        public string Info()
        {
            return 
                @"
				<rsb:info desc='Lists all available connectors or reads connectors information from a specified assembly.' treatas='list'>
                    " + Constants.GENERALINPUTS + @"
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
        /// The operation filter is tested first, against the operation name, the class name and the
        /// class name with "MelmeTro." put in front. Only an operation that passes it can mark its
        /// connector in conndone.
        /// </summary>
        private void listConnector(RSBContext ctx, string opName, string className, LibraryInfo libInfo, string info)
        {
            if (
                (Common.Contains(opName, operation)) ||
                (Common.Contains(className, operation)) ||
                (Common.Contains(className, "MelmeTro." + operation))
                )
            {
                string sConnector = "";
                // The connector name is the class name without its last segment: for example,
                // "MelmeTro.FileOps.ListFiles" gives "MelmeTro.FileOps". A class name with no
                // period gives an empty connector name.
                int lastPeriodPos = className.LastIndexOf(".");
                if (lastPeriodPos != -1)
                    sConnector = className.Substring(0, lastPeriodPos);

                if (!conndone.ContainsKey(sConnector) )
                {
                    // The connector is marked before the connector filter is checked. That filter
                    // depends only on sConnector, so later operations of the same connector would
                    // give the same result and can be skipped.
                    conndone[sConnector] = true;

					if (Common.Contains(sConnector, connector) ||
						sConnector.ToLower() == "MelmeTro." + connector.ToLower() ||
						sConnector.ToLower() == "MelmeTro." + connector.ToLower() + "ops")
					{
                        ctx.SetOutput("rsb:company", libInfo.company);
                        ctx.SetOutput("rsb:title", libInfo.title);
                        ctx.SetOutput("rsb:description", libInfo.description);
                        ctx.SetOutput("rsb:product", libInfo.product);
                        ctx.SetOutput("rsb:copyright", libInfo.copyright);
                        ctx.SetOutput("rsb:connector", sConnector);
                        ctx.SetOutput("rsb:library", libInfo.library);
                        ctx.SetOutput("rsb:version", libInfo.version);
                        ctx.SetOutput("rsb:configuration", libInfo.configuration);
                        ctx.SetOutput("rsb:keywords", libInfo.keywords);
                        ctx.SetOutput("rsb:platforms", libInfo.platforms);
                        ctx.SetOutput("rsb:url", libInfo.url);

                        // The info output is set only when Exec serialized the cache because
                        // listinfo was true; otherwise info is null and nothing is set.
                        if ((info != null) && (info != "")) {
                            ctx.SetOutput("rsb:info", info);
						}


						ctx.PushItem ("Connector: " + sConnector + " ", null);
					}
                }
                
            }
        }

        public void Exec(RSBContext ctx)
        {
			// conndone is replaced on every run, so connectors found by an earlier run are not
			// skipped in this one.
			conndone = new Hashtable();

            connector = ctx.GetInput("connector");
            operation = ctx.GetInput("operation");
            
            string assembly = ctx.GetInput("assembly");
            // When no info_file is given, the cache is read from memory; the code relies on the
            // mapped path being null in that case.
            sInfoFile = ctx.MapPath(ctx.GetInput("info_file"));

            bool bListInfo = Convert.ToBoolean(ctx.GetInput("listinfo"));

			jobContext jCtx = ((opContext) ctx).getJobContext();


			OpCache jInfo = null;


			if (sInfoFile == null) //Read from memory
			{
				jInfo = new OpCache(null,jCtx.getConfig(), jCtx.queryPool, jCtx.policy.logger);
                // If updateFromMem returns false, the cache is generated from the job's config and
                // stored in memory, so later runs can take the first path.
                if (!( (OpCache) jInfo).updateFromMem())
				{

					((OpCache) jInfo).generateCache();

					((OpCache) jInfo).cacheToMem();
				}

			}
			else
			{


				// This file-based cache has no config, so everything it lists comes from
				// updateFromFile.
				jInfo = new OpCache(null,null, jCtx.queryPool, jCtx.policy.logger);
				((OpCache) jInfo).updateFromFile(sInfoFile);
			}

			foreach (string sKey in ((OpCache) jInfo).olist.Keys)
			{
				OpInfo jobInfo = (OpInfo) ((OpCache) jInfo).olist[sKey];

				// The treatedas value of the operation is the key used to look up its LibraryInfo
				// in mlist.
				string sComp = jobInfo.treatedas;
				string sConn = null;

				// The serialization depends only on the connector input, so each operation gets
				// the same info string.
				if (bListInfo)
					sConn = ((OpCache) jInfo).serialize(connector);


				listConnector(ctx, jobInfo.name, jobInfo.classname, (LibraryInfo) ((OpCache) jInfo).mlist[sComp], sConn);
			}




        }
    }


}
