/*
 * Emits one output record for each operation that matches a name mask and a connector name. Exec
 * draws the candidates from one of three sources: the engine's cached connector catalog, connector
 * info given as XML text or as a file, or the formatters of a named assembly. Each source is
 * turned into ConnectorInfo entries, which are passed one at a time to AddSinmpleOpDetails. That
 * method filters each entry and writes its name, alias, description, connector and library
 * outputs. The isSource field is set at the start of each Exec call and read by that method, so
 * the two share state within one call.
 */
using QuadeRix;
using System;
using System.IO;
using System.Reflection;

using MelmeTro;


namespace MelmeTro.BeldeVio
{
	/// <summary>
	/// Lists the operations available in the assembly
	/// </summary>
	public class ListOperations : RSBOperation
	{
        /// <summary>
        /// Set by Exec for each call; when true, AddSinmpleOpDetails also writes a source output
        /// built from the inputs of each matching operation.
        /// </summary>
        bool isSource = false;
        
		public ListOperations()
		{
		}

        #region Utility Methods

        /// <summary>
        /// Writes outputs only when the entry's type name or alias equals the mask and its
        /// connector part matches connectorName, then pushes the record.
        /// </summary>
        private void AddSinmpleOpDetails(RSBContext context, ConnectorInfo opInfo, string mask, string connectorName)
        {
            string connName = "";
            // The connector part is everything before the last dot, so a TypeName of
            // MelmeTro.FooOps.Bar gives MelmeTro.FooOps; a name with no dot leaves it empty.
            int colon = opInfo.TypeName.LastIndexOf('.');
            if (colon != -1)
                connName = opInfo.TypeName.Substring(0, colon);

            if ((RsbUtilities.EqualsInvariant(opInfo.TypeName, mask) || RsbUtilities.EqualsInvariant(opInfo.Name, mask))
                && (RsbUtilities.EqualsInvariant(connName, connectorName) || connName.ToLower().Contains("MelmeTro." + connectorName.ToLower()) ||
                connName.ToLower().Contains("MelmeTro." + connectorName.ToLower() + "ops")))
            {
          
                // The info text held in Label is loaded into an OperationInfo so that its
                // description and input list can be read.
                OperationInfo op = new OperationInfo(opInfo.TypeName);
                op.Connect(opInfo.Label);

                context.SetOutput("mirorel:name", opInfo.TypeName);
                context.SetOutput("mirorel:shortname", opInfo.Name);
                context.SetOutput("mirorel:description", op.GetDescription());
                context.SetOutput("mirorel:connector", connName);
                context.SetOutput("mirorel:library", opInfo.Key);

                // The full info is written only when listinfo is exactly the string true; any
                // other value, including null, skips it.
                if (context.GetInput("listinfo") == "true")
                {
                    object info = ProfileHelper.GetInfoXml(op);
                    context.SetOutput("mirorel:info", info as string);
                }

                if (isSource)
                {
                    string src = "";

                    // Joins the non-empty certificateStore values of all inputs, each with a
                    // leading space, so two inputs holding a and b give " a b".
                    for (int i = 0; i < op.Inputs.CountItems(); i++)
                    {
                        string s = ((ConnectionOptions)op.Inputs.GetAt(i)).certificateStore;
                        if (s != "")
                        {
                            src = src + " " + s;
                        }
                    }

                    context.SetOutput("mirorel:source", src);
                }
                // The record is pushed under a title made from the alias, with the description
                // passed alongside.
                context.PushItem("Operation: " + opInfo.Name, op.GetDescription());
            }
        }

        #endregion


        public void Exec(RSBContext context)
        {
            ScriptContext connection = ((OperationContext)context).GetServerContext();
            string mask = context.GetInput("mask");
            string connectorName = context.GetInput("connector");
            string searchAssemblyName = context.GetInput("assembly");
            string connectorInfo = context.GetInput("connector_info");
            // MapPath turns the info_file input into a path, which the check below compares
            // against the folder taken from the connection's format.
            string connectorInfoFile = context.MapPath(context.GetInput("info_file"));
            // The info file is read only from the application's folder, as in ListConnectors.
            if (!String.IsNullOrEmpty(connectorInfoFile) && !ListFeeds.IsWithinBaseDir(connection.Format.D, connectorInfoFile))
                throw new RSBException("rsb:listoperations", "The info file must be within the application folder.");

            // Only null is tested, so any listsource value, even empty or false, turns on the
            // source output.
            isSource = (context.GetInput("listsource") != null);
            
            // With no assembly, no info text and no info file, the engine's own catalog supplies
            // the operations.
            if (searchAssemblyName == null && connectorInfo == null && connectorInfoFile == null)
            {
                //Load up all opreations in the current engine collection that matches 
                ConnectorCatalog list = new ConnectorCatalog((string)null, connection.GetSession(), connection.request, connection.Format.l);
                // Types are loaded only when restoring the cache fails, and the result is then
                // saved so that later calls can restore it.
                if (!list.RestoreCaches())
                {
                    list.LoadTypes();
                    list.SaveCaches();
                }

                foreach (string opKey in list.Operations.Keys)
                {
                    ConnectorInfo opInfo = (ConnectorInfo)list.Operations[opKey];
                    AddSinmpleOpDetails(context, opInfo, mask, connectorName);
                }
            }
            else
                //used to load the operations directly from the connector info, not from the assembly itself.
                if (connectorInfo != null || connectorInfoFile != null)
                {
                    // No folder navigator is passed, because the entries come from the given text
                    // or file; connector_info text takes precedence over the file when both are
                    // set.
                    ConnectorCatalog list = new ConnectorCatalog((string)null, (IFolderNavigator)null, connection.request, connection.Format.l);

                    if (connectorInfo != null)
                        list.ParseXmlText(connectorInfo);
                    else
                        list.ParseFile(connectorInfoFile);
                    
                    foreach (string opKey in list.Operations.Keys)
                    {
                        ConnectorInfo opInfo = list.Operations[opKey] as ConnectorInfo;
                        AddSinmpleOpDetails(context, opInfo, mask, connectorName);
                    }
                }
                else
                {

                // The assembly is loaded through a catalog rooted at its own directory, and each
                // formatter from GetFormatters(1) is wrapped into a ConnectorInfo keyed by the
                // assembly's full name, so it passes through the same filter.
                string assemblyDir = Path.GetDirectoryName(searchAssemblyName);
                AssemblyCatalog catalog = new AssemblyCatalog(assemblyDir, connection.request);
                ConnectorAssembly assembly = (ConnectorAssembly)catalog.LoadAssembly(searchAssemblyName);

                foreach (FormatterEntry entry in assembly.GetFormatters(1))
                {
                    ConnectorInfo op = new ConnectorInfo();
                    op.TypeName = entry.Name;
                    op.Name = entry.Alias;
                    op.Label = entry.GetUsage();
                    op.Key = assembly.Assembly.FullName;
                    AddSinmpleOpDetails(context, op, mask, connectorName);
                }
            }
        }

        /// <summary>
        /// Returns the static info markup that describes this operation's inputs and outputs.
        /// </summary>
        public string Info()
        {
            string info =
            @"
				<mirorel:info desc='Lists the operations available to the engine or in the specified assembly.' treatas='list'>" + ProfileHelper.RsbNamespaceDecl + @"
                    <input name=mask desc='To select the operations listed based on name.' default='*' />
                    <input name=connector desc='To select the operations listed based on connector.' default='*' />
                    <input name=connector_info desc='The complete info of a connector.' style='multi-line'/>
                    <input name=info_file desc='The file from which to read the info.'/>
                    <input name=listinfo desc='To optionally list the entire info of the operation.' default='false' value='false, true'/>
        					  <output name=mirorel:name desc='The name of the operation.'/>
        					  <output name=mirorel:description desc='Brief description of what the operation does.'/>
        					  <output name=mirorel:shortName desc='The alias of the operation.'/>
                    <output name=mirorel:connector desc='The name of the connector.'/>
                    <output name=mirorel:library desc='The library that contains this operation.'/>
                    <output name=mirorel:info desc='Info of the operation.'/>
				</mirorel:info>";

            return info;
        }
    }
}
