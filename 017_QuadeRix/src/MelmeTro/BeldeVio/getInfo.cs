using QuadeRix;
using System;
using System.IO;
using System.Data;
using System.Data.Common;
using System.Configuration;
using System.Reflection;


using MelmeTro;

namespace MelmeTro.BeldeVio
{
	/// <summary>
	/// GetInfo operation to get meta information about an operation.
	/// </summary>
	public class GetInfo : RSBOperation
	{
		public GetInfo()
		{
		}

        	#region public methods
		public void Exec(RSBContext context)
		{

			ScriptContext connection = ((OperationContext)context).GetServerContext();
			// Summary mode stays in force unless type equals input, output or namespace, compared
			// in lowercase.
			int detailsFor = OperationInfo.ModeSummary;
			ConnectorInfo opInfo = null;

			string opName = context.GetInput("name");
			string type = context.GetInput("type");
			string searchAssembly = context.GetInput("assembly");
			// Starts as the operation name and is replaced by the found entry's Key when the info
			// is looked up from a catalog or an assembly.
			string libraryName = opName;
			string connectorInfo = context.GetInput("info_xml");
			string connectorInfoFile = context.MapPath(context.GetInput("info_file"));
			// The info file is read only from the application's folder, as in ListConnectors.
			if (!String.IsNullOrEmpty(connectorInfoFile) && !ListFeeds.IsWithinBaseDir(connection.Format.D, connectorInfoFile))
				throw new RSBException("getinfo:info_file", "The info file must be within the application folder.");

            //Adding "input", "output", "namespace based on the attribute value.
            if (type.ToLower() == "input")
            {
                detailsFor = OperationInfo.ModeInputs;
            }
            else if (type.ToLower() == "output")
            {
                detailsFor = OperationInfo.ModeOutputs;

            }
            else if (type.ToLower() == "namespace")
            {
                detailsFor = OperationInfo.ModeNamespaces;

            }

			bool isResource;
			// A missing or unparsable isresource leaves isResource false, because TryParse sets it
			// to false on failure.
			bool.TryParse(context.GetInput("isresource"), out isResource);
			if (isResource)
			{
				try
				{
                   
                    object obj = Assembly.GetExecutingAssembly();
                    StreamReader reader;
                    Stream str;
                    // With isresource, the name input is taken as the name of a manifest resource
                    // inside the executing assembly.
                    str = ((Assembly)obj).GetManifestResourceStream(opName);
					if(str as Stream == null)
                        throw new RSBException("getinfo:invalid_resource", "The resource '" + opName + "' was not found or it has syntactical errors.");
                    
                    reader = new StreamReader(str);
                    string rssText = (string)reader.ReadToEnd();
                    reader.Close();
                    RsbScript script = new RsbScript((string)null);
 
					script.Parse(null, opName, rssText, null, null);

					//Modify it to account the mask.
					OperationInfo info = script.RootKeyWordNode.GetOperationInfo();
					info.NamePattern = context.GetInput("mask");
					info.WriteResponse(connection);
				}
				catch (Exception)
				{
					// Every failure in this block, including the missing-resource case thrown
					// above, ends in this same error.
					throw new RSBException("getinfo:invalid_resource", "The resource '" + opName + "' was not found or it has syntactical errors.");
				}
			}
			else
			{
				if (opName.Contains("database://"))
				{
					//Read from a database
					
					object sqlSection = ConfigurationManager.ConnectionStrings["AppDb"];
					if (sqlSection as ConnectionStringSettings == null || (((ConnectionStringSettings)sqlSection).ConnectionString as string) == null)
						throw new Exception("No connection string found.");

                    DbProviderFactory factory = DbProviderFactories.GetFactory(((ConnectionStringSettings)sqlSection).ProviderName);
					if (factory == null)
						throw new Exception("Unable to load the specified provider.");

					DbConnection connection2 = factory.CreateConnection();
                    connection2.ConnectionString = ((ConnectionStringSettings)sqlSection).ConnectionString;
                    connection2.Open();

					try
					{
						IDbCommand command = connection2.CreateCommand();
						IDataParameter opNameParam = command.CreateParameter();
						opNameParam.ParameterName = "p1";

                        opNameParam.Value = opName.Substring("database://".Length);
						command.Parameters.Add(opNameParam);

                        command.CommandText = "SELECT * FROM APP_SCRIPTS WHERE name=@p1";
						IDataReader reader = command.ExecuteReader();
                        
                        if (reader != null)
                        {
                            using (reader)
                            {
                                // Only the first row is used: its script column is parsed, its
                                // info is written with the mask applied, and the method returns.
                                while (reader.Read())
                                {
                                    RsbScript script = new RsbScript((string)null);
	                                script.Parse(null, opName, Convert.ToString(reader["script"]), null, null);
	 
						            //Modify it to account the mask.
						            OperationInfo info = script.RootKeyWordNode.GetOperationInfo();
						            info.NamePattern = context.GetInput("mask");
						            info.WriteResponse(connection);
                                    connection2.Close();
                                    return;
                                }
                            }
                        }
					}
					finally
					{
						connection2.Close();
					}
				}

				//Various methods to find the info of the operation

				if (connectorInfo == null || connectorInfo == "")
				{
					// Without info_xml, the info text must be found in a catalog, an assembly or a
					// script; the catalog is read from info_file when one is given, otherwise from
					// the engine cache.
					ConnectorCatalog catalog = null;

					if (searchAssembly == null)
					{
						if (connectorInfoFile != null && connectorInfoFile != "")
						{
							catalog = new ConnectorCatalog();
							catalog.ParseFile(connectorInfoFile);
						}
						else
						{
							catalog = new ConnectorCatalog((string)null, connection.GetSession(), connection.request, connection.Format.l);
							// As in listing, types are loaded and the cache saved only when
							// restoring it fails.
							if (!catalog.RestoreCaches())
							{
								catalog.LoadTypes();
								catalog.SaveCaches();
							}
						}

						// A name that ToOperationName can convert is replaced by the converted
						// form before the lookup.
						string operationName = RsbUtilities.ToOperationName(opName) as string;
						if (operationName != null)
							opName = operationName;

						// The MelmeTro-prefixed key is tried first, so for a name Foo the entry
						// MelmeTro.Foo wins over a bare Foo.
						opInfo = (ConnectorInfo)catalog.Operations["MelmeTro." + opName];
						if (opInfo == null)
							opInfo = (ConnectorInfo)catalog.Operations[opName];
					}
					else
					{
						string assemblyDir = Path.GetDirectoryName(searchAssembly);
						AssemblyCatalog assemblyCatalog = new AssemblyCatalog(assemblyDir, connection.request);
						// The result counts only if it is a TypeHandle with a type; that type is
						// then instantiated and its Info method invoked for the info text, and Key
						// becomes its assembly's lowercase file name.
						TypeHandle handle = assemblyCatalog.FindFormatter(opName, 1) as TypeHandle;

                        if (handle != null && handle.Type != null)
                        {
                            opInfo = new ConnectorInfo();
                            opInfo.TypeName = handle.Type.FullName;
                            opInfo.Name = RsbUtilities.ResolveFormatterKey(handle.Type.FullName, 1);

                            object op = Activator.CreateInstance(handle.Type);
                            opInfo.Label = (string)handle.Type.GetMethod("Info").Invoke(op, null);

                            opInfo.Key = Path.GetFileName(handle.Type.Assembly.Location).ToLower();
                        }
					}
					
					// When neither a catalog entry nor an assembly formatter was found, the name
					// is treated as a script path.
					if (opInfo == null)
					{
						RsbScript script = null;
						HelpPageBase root = null;
						try
						{
							// A script compiled into the library (a page of the web application) has
							// its info in its class, as the engine runs it when the file is missing.
							string appPath = RsbUtilities.ResolveAppPath(context.MapPath(opName));
							// The compiled class is used only when the mapped file is absent and
							// the processor resolves a type named from the app path; otherwise the
							// file is loaded and parsed.
							if (!File.Exists(context.MapPath(opName)) && connection.GetProcessor().ResolveType(CodeWriter.ToClassNameSimple(appPath) + "." + CodeWriter.ToClassNameFromFile(appPath), 5) != null)
							{
								FileScript compiled = new FileScript(appPath, null);
								compiled.Load(connection);
								root = compiled.GetRootKeyWord();
							}
							else
							{
								script = new RsbScript(context.MapPath(opName));
								script.LoadFile();
								root = script.RootKeyWordNode;
							}
						}
						catch (Exception ee)
						{
							throw new RSBException("mirorel:getinfo", "Could not get the Info for the script '" + opName + "' because of the following error. " + ee.Message);
						}

						if (root != null)
						{
							OperationInfo pr = root.GetOperationInfo();

							// A script without its own info gets an OperationInfo named by its
							// virtual path, built from its usage lines.
							if (pr == null)
							{
								pr = new OperationInfo(RsbUtilities.MapVirtualPath(context.MapPath(opName)));
								pr.UseUsageLines = true;
							}

							pr.Mode = detailsFor;
							pr.NamePattern = context.GetInput("mask");
							pr.WriteResponse(connection);
							return;
						}

						// Reached when neither loading route produced a root keyword node.
						throw new RSBException("getinfo:invalid_script", "The script '" + opName + "' was not found or it has syntactical errors.");
					}

					libraryName = opInfo.Key;
					connectorInfo = opInfo.Label;
				}

				// At this point connectorInfo holds either info_xml or the found entry's Label,
				// and libraryName holds either the name or the entry's Key.
				OperationInfo resultOp = new OperationInfo(libraryName);
				resultOp.Mode = detailsFor;
				resultOp.NamePattern = context.GetInput("mask");
				resultOp.Connect(connectorInfo);
				resultOp.WriteResponse(connection);
			}
		}

		#endregion

        #region Info
        /// <summary>
        /// Returns the static info markup describing this operation's inputs and outputs.
        /// </summary>
        public string Info()
		{
			string info =
				@"
				<mirorel:info desc='Gets the usage information for an operation.' treatas='list'>" + ProfileHelper.InfoNamespaceDecl + @"
					<input name=name desc='Name of the operation.' required='true'/>
                    <input name=info_xml desc='If info_xml is specified the operation simply generates a feed out of it.' default='' style='multi-line'/>
                    <input name=info_file desc='If info_file (contains info of the entire connector) is specified the named operation is searched and its info is retrieved.'/>
                    <input name=type desc='The type of attributes to list.' default=all value='all, input, output, namespace'/>
                    <input name=mask desc='List only the attributes whose name matches to the specified mask.' default='*'/>
					      <input name=assembly desc='The name of the assembly to probe for the specified operation.'/>
                    <output name=name desc='The name of the input or output attribute.'/>
                    <output name=type desc='The type of the attribute - input or output.'/>
                    <output name=description desc='Brief text describing the attribute.'/>
                    <output name=source desc='An optional profile element from which the input value may be read.'/>
                    <output name=required desc='If the attribute is required or not - only for input attributes.'/>
                    <output name=default desc='The default for an input attribute if specified.'/>
                    <output name=group desc='The group to which an attribute belongs. Useful for grouping a set of input attributes.'/>
                    <output name=value# desc='The values that an attribute will accept. It is specified only for attributes that are an enumeration.'/>
                    <output name=style desc='The preferred display style for an input attribute. This is to help in designing forms based on inputs to the operation.'/>
                    <output name=ns desc='The namespace the output attribute belongs to.'/>
				</mirorel:info>";

			return info;
		}
		#endregion
	}// class
}//namespace
