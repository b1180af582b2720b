/*
 * Writes a usage-information feed for an operation, choosing where that information comes from
 * based on the request inputs. An embedded resource script, or a script row read through the AppDb
 * connection string, is parsed into an OperationInfo and written straight to the session.
 * Otherwise, when no info_xml is given, the operation is looked up in an OpCache or probed as a
 * type in a named assembly, and its Info XML is used. If neither finds it, the name is parsed as a
 * script path. Any XML obtained this way is loaded into an OperationInfo that applies the type
 * mode and the mask before the feed is written.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Data.OleDb;

using MelmeTro.BeldeVio;
using EltaFen;

namespace MelmeTro.BeldeVio
{
	public class GetInfo : RSBOperation
	{
		/// <summary>
		/// Every path either calls WriteFeed on the session or throws. The early returns stop the
		/// script paths from falling through to the final OperationInfo built from info_xml.
		/// </summary>
		public void Exec(RSBContext ctx)
		{
            // Summary mode stays in effect for any type value other than input, output or
            // namespace, compared case-insensitively, so the documented default all gives the
            // summary.
            int type = OperationInfo.ModeSummary;

            BusContext sess = ((OperationContext)ctx).GetSession();
			
			// get all the profile and request params
			string name = ctx.GetInput("name");
			string typestr = ctx.GetInput("type");

            string assemblyName = ctx.GetInput("assembly"); // the name of the assembly to probe

			// The requested name is used as the filter code only when info_xml was supplied. The
			// lookup below replaces it with the found entry's Subject.
			string filterCd = name; // specify default filtercd_

            // get the rule from xml or file as well
			string info_xml = ctx.GetInput("info_xml");
			string info_file = ctx.MapPath(ctx.GetInput("info_file"));
            if (typestr.ToLower() == "input")
                type = OperationInfo.ModeInput;
            else if (typestr.ToLower() == "output")
                type = OperationInfo.ModeOutput;
            else if (typestr.ToLower() == "namespace")
                type = OperationInfo.ModeNamespace;


			bool isresource;
			// TryParse leaves isresource false when the input is missing or not a boolean, so only
			// an explicit true takes the resource path.
			bool.TryParse(ctx.GetInput("isresource"), out isresource); // is the script an embedded resource

			// if the name is a script resource - load the script as a stream.
			if(isresource)
			{
				// The resource is looked up by name in the manifest of the assembly running this
				// code.
				Assembly assem = Assembly.GetExecutingAssembly();
				// Any failure in the block, such as a missing resource or a parse error, is
				// reported as the same invalid_resource error.
				try
				{
					StreamReader reader = new StreamReader(assem.GetManifestResourceStream(name));

					if(reader == null)
						throw new RSBException("getinfo:invalid_resource", "The resource '" + name + "' was not found or it has syntactical errors.");

					string script_code = reader.ReadToEnd();
                    reader.Close();

					// initialize the script handler
					ScriptXmlHandler rs = new ScriptXmlHandler((string)null);
                    rs.ParseScriptText(null, name, script_code, null, null);

                    OperationInfo rsset = rs.RootNode.ParseScriptFile();
                    // No mode is assigned on this path, so the feed uses whatever mode
                    // ParseScriptFile produced, while the mask input still filters the attributes.
                    rsset.NameFilter = ctx.GetInput("mask");
                    rsset.WriteFeed(sess);
				}
				catch(Exception exp)
				{
					throw new RSBException("getinfo:invalid_resource", "The resource '" + name + "' was not found or it has syntactical errors.");
				}
			}
			else // else if its a script rule specified as a simple name via the database
            {
                if (name.StartsWith("database://"))
                {
                    ConnectionStringSettings s = ConfigurationManager.ConnectionStrings["AppDb"];

                    if (s == null || string.IsNullOrEmpty(s.ConnectionString))
                        throw (new Exception("No connection string found."));

                    // The provider factory comes from the ProviderName of the AppDb entry, so the
                    // same code works for any registered ADO.NET provider.
                    DbProviderFactory dbfact = DbProviderFactories.GetFactory(s.ProviderName);

                    if (dbfact == null)
                        throw (new Exception("Unable to load the specified provider."));

                    DbConnection sqlc = dbfact.CreateConnection();
                    sqlc.ConnectionString = s.ConnectionString;
                    // The connection opens before the try, so the finally only runs for a
                    // connection that actually opened.
                    sqlc.Open();

                    try
                    {
                        DbCommand cmd = sqlc.CreateCommand();
                        DbParameter parm = cmd.CreateParameter();
                        parm.ParameterName = "p1";
                        parm.Value = name.Substring("database://".Length);
                        cmd.Parameters.Add(parm);
                        cmd.CommandText = "SELECT * FROM APP_SCRIPTS WHERE name=@p1";
                        DbDataReader dbreader = cmd.ExecuteReader();
                        if (dbreader != null)
                        {
                            try
                            {
                                // The loop body ends with return, so only the first matching row
                                // is used. Both finally blocks still close the reader and the
                                // connection on that return.
                                while (dbreader.Read())
                                {
                                    ScriptXmlHandler rs = new ScriptXmlHandler((string)null);
                                    rs.ParseScriptText(null, name, Convert.ToString(dbreader["script"]), null, null);
                                    OperationInfo rsset = rs.RootNode.ParseScriptFile();
                                    // for this rsbscript is resource, we must set the mask
                                    rsset.NameFilter = ctx.GetInput("mask");
                                    rsset.WriteFeed(sess);

                                    sqlc.Close();
                                    return;
                                }
                            }
                            finally
                            {
                                dbreader.Close();
                            }
                        }
                    }
                    finally 
                    {
                        sqlc.Close();
                    }
                }

                // without info_xml, look up the info of the named operation
                if (info_xml == null || info_xml == "")
                {
                    CertificateHelper2 feed = null;

                    // Without an assembly input, operations come from an OpCache. It is loaded
                    // from info_file when one was mapped; otherwise it comes from memory, and when
                    // updateFromMem returns false the cache is generated and stored there.
                    if (assemblyName == null)
                    {
                        OpCache x;
                        if (info_file != null && info_file != "")
                        {
                            x = new OpCache();
                            x.updateFromFile(info_file);
                        }
                        else
                        {
                            x = new OpCache(null, sess.GetHost(), sess.Session, sess.Options.ValidateMD5);
                            if (!x.updateFromMem())
                            {
                                x.generateCache();
                                x.cacheToMem();
                            }
                        }
                        // The converted name replaces the input only when ValueConverter returns
                        // one. It is then tried first with a prefix, for example Foo as
                        // MelmeTro.Foo, and then as is.
                        String sname = ValueConverter.ToOperationName(name);
                        if (sname != null) name = sname;
                        feed = (CertificateHelper2)x.olist["MelmeTro." + name];
                        if (feed == null)
                            feed = (CertificateHelper2)x.olist[name];
                    }
                    else
                    {
                        // With an assembly input, the resolved file is searched for a type
                        // matching the name.
                        string assemName = AssemblyNames.GetFileName(assemblyName, 1009, 909);

                        AssemblyTypeDiscoverer discoverer = new AssemblyTypeDiscoverer(assemName, sess.Session);

                        MethodResolver op = discoverer.FindType(name, 1);

                        if (op != null && op.TargetType != null)
                        {
                            feed = new CertificateHelper2();
                            feed.Thumbprint = op.TargetType.FullName;
                            feed.Issuer = ValueConverter.ToFilterCode(op.TargetType.FullName, 1);
                            // The type is created through its parameterless constructor, and its
                            // Info method supplies the XML that is kept in Title.
                            object oby = Activator.CreateInstance(op.TargetType);
                            feed.Title = (string)op.TargetType.GetMethod("Info").Invoke(oby, null);
                            // The lower-cased assembly file name becomes Subject, which is used
                            // below as the filter code.
                            feed.Subject = System.IO.Path.GetFileName(op.TargetType.Assembly.Location).ToLower();
                        }
                    }

                    // When neither the cache nor the assembly produced an entry, the name is
                    // treated as a script path resolved through the context.
                    if (feed == null)
                    {
                        // maybe its a script. load the script and then pull in the feed info
                        ScriptXmlHandler rs = null;
                        try
                        {
                            rs = new ScriptXmlHandler(ctx.MapPath(name));
                            rs.ParseScriptFile();
                        }
                        catch (Exception exp)
                        {
                            // The inner error's message is appended so the caller sees why parsing
                            // failed.
                            throw new RSBException("rsb:getinfo", "Could not get the Info for the script '" + name + "' because of the following error. " + exp.Message);
                        }
                        if (rs != null && rs.RootNode != null)
                        {
                            OperationInfo rset = rs.RootNode.ParseScriptFile();
                            if (rset == null)
                            {
                                // A script without its own info block falls back to the info file
                                // that ValueConverter finds for the mapped script path, with notes
                                // shown.
                                rset = new OperationInfo(ValueConverter.FindInfoFile(ctx.MapPath(name)));
                                rset.ShowNotes = true;
                            }
                            // Unlike the resource and database paths, this path applies the
                            // requested type mode.
                            rset.Mode = type;
                            rset.NameFilter = ctx.GetInput("mask");
                            rset.WriteFeed(sess);
                            return;
                        }
                        else
                        {
                            throw new RSBException("getinfo:invalid_script", "The script '" + name + "' was not found or it has syntactical errors.");
                        }
                    }
                    // Subject and Title from either lookup become the filter code and the XML
                    // loaded below.
                    filterCd = feed.Subject;
                    info_xml = feed.Title;
                }

                // write the info for the operation
                OperationInfo info = new OperationInfo(filterCd);
                info.Mode = type;
                info.NameFilter = ctx.GetInput("mask");
                // info_xml here is either the caller's text or the Info XML of the found
                // operation.
                info.LoadFromUrl(info_xml);
                info.WriteFeed(sess);
            }
		}

		/// function to provide the information about this script
		public string Info()
		{
            // Declares this operation's own inputs and outputs. The type input lists all, input,
            // output and namespace, which Exec maps to modes.
            string inf = @"
				<rsb:info desc='Gets the usage information for an operation.' treatas='list'>" +
                ServiceCatalog.InfoNamespaceDeclaration + @"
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
				</rsb:info>";

			return inf;
		}

		/// <summary>
		/// Holds a FeedData reference in its Profile field.
		/// </summary>
		internal sealed class InfoState
		{
			internal FeedData Profile;

			internal InfoState()
			{
			}
		}
	}
}
