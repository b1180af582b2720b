/*
 * Five RSBOperation services work over the app_settings table and the script tree. One authorizes
 * a request by user, method and client address, one builds a connection string from arbitrary
 * inputs, one compiles script files into an output directory, and two add a trusted IP or a named
 * data connection. The Exec methods read inputs from the RSBContext and report results with
 * SetOutput and PushItem, and Info returns the XML description of those inputs and outputs.
 * Database work goes through an IJobScheduler from DbHelper.CreateStore, with Resume called in a
 * finally block. Authorize reads the same trustedip setting that CreateAllowedIP writes.
 */
using System;
using System.Data.Common;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.AppOps
{
	/// <summary>
	/// A request is granted only when two separate checks both pass: the user may use the method,
	/// and the remote address is loopback or matches a trustedip entry. Any exception during the
	/// address check resets both flags, so the output is then "false".
	/// </summary>
	public class Authorize : RSBOperation
	{
		public void Exec(RSBContext ctx)
		{
			// allow records the user and method check and originator records the address check;
			// both start false, so every path that skips a check ends in a denial.
			bool allow = false;
			bool originator = false;
			string user = ctx.GetInput("user"), method = ctx.GetInput("method"), ip = ctx.GetInput("ipaddress"), script = ctx.GetInput("script");
			// A blank user, an unknown or inactive user, or a blank method leaves allow false
			// without raising an error.
			if (!FileUtils.IsNullOrEmpty(user))
			{
				AppUser item = AppUser.FindByUsername(ctx, user) as AppUser;
				if (item != null && item.IsActive())
				{
					string methods = item.GetMethod();
					if (!FileUtils.IsNullOrEmpty(method))
					{
						// A method list of exactly "*" grants every method. Otherwise the list is
						// comma-separated, so "GET,POST" lets method "post" through because the
						// comparison ignores case.
						if ("*".Equals(methods))
						{
							allow = true;
						}
						else
						{
							if (!FileUtils.IsNullOrEmpty(script))
							{
								// OPTIONS and HEAD on /api.torratia are permitted whatever the user's
								// method list holds. The loop below can only add permission, never
								// take it away.
								if (TextCodec.EqualsIgnoreCase(script, "/api.torratia"))
								{
									if (TextCodec.EqualsIgnoreCase(method, "options") || TextCodec.EqualsIgnoreCase(method, "head"))
									{
										allow = true;
									}
								}
							}
							// Empty entries, such as those from doubled commas, are skipped, and
							// the first case-insensitive match ends the loop.
							string[] a = (string[]) FileUtils.SplitByString(methods, true, ",");
							for (int i = 0; i < a.Length; i++)
							{
								if (!FileUtils.IsNullOrEmpty(a[i]))
								{
									if (TextCodec.EqualsIgnoreCase(a[i], method))
									{
										allow = true;
										break;
									}
								}
							}
						}
					}
				}
			}
			IJobScheduler store = (IJobScheduler) DbHelper.CreateStore(ctx);
			try
			{
				// The address is examined only after the method check has passed, so a denied
				// method never reaches the settings table.
				if(allow)
				{
					// The three loopback spellings are compared exactly and count as local without
					// any database lookup.
					if (ip.Equals("127.0.0.1") || ip.Equals("::1") || ip.Equals("0:0:0:0:0:0:0:1"))
					{
						originator = true;
					}
					else
					{
						store.Pause();
						string sql = "SELECT name, value FROM app_settings WHERE section='Application'";
						DataResult rs = (DataResult) store.ScheduleJob(sql, null);
						if(rs != null)
						{
							try
							{
								// The loop stops as soon as originator is set, and rows whose
								// lowercased name is not "trustedip" are passed over.
								while(rs.Read() && (!originator))
								{
									string name = (string) rs.GetValue(0), value = (string) rs.GetValue(1);
									if (name.ToLower().Equals("trustedip"))
									{
										// The setting value is a comma list; each entry is given
										// to MatchPattern as the pattern for the client address,
										// and the first match sets originator.
										string[] ips = (string[]) FileUtils.SplitByString(value, true, ",");
										for (int i = 0; i < ips.Length; i++)
										{
											if (WildcardMatcher2.MatchPattern(ip, ips[i]))
											{
												originator = true;
												break;
											}
										}
									}
								}
							}
							finally
							{
								if (rs != null) rs.Close();
							}
						}
					}
				}
			}
			catch (Exception)
			{
				allow = false;
				originator = false;
			}
			finally
			{
				// This runs on success and on failure alike, so the caller always receives one
				// item with allow set to "true" or "false".
				ctx.SetOutput("allow", allow && originator ? "true" : "false");
				ctx.PushItem();
				store.Resume();
			}
		}

		public string Info()
		{
string web = "<rsb:info desc='Gets the users.'>"+
"<input name='user' description='The name of the user trying to access the service.'/>"+
"<input name='roles' description='The roles of the user.'/>"+
"<input name='script' description='The script that is being accessed.' req='true'/>"+
"<input name='method' description='The method of the request.' def='GET'/>"+
"<input name='ipaddress' description='The IP address of the remote host.' />"+
"<output name='allow' description='Whether or not the request should be allowed'/></rsb:info>";
return web;		}
	}

        /// <summary>
        /// Every non-empty input attribute becomes a key of a DbConnectionStringBuilder, so inputs
        /// server=db1 and database=app yield a string such as "server=db1;database=app". Blank
        /// values are left out rather than written as empty keys.
        /// </summary>
        public class BuildConnectionString : RSBOperation
        {
            public string Info()
            {
                string info = "<rsb:info desc='Sets the app log.'>" +
                             "<input name='*' description='The connection string options.' />" +
                             "<output name='connectionstring' description='The connection string.' />" +
                             "</rsb:info>";
                return info;
            }

            public void Exec(RSBContext ctx)
            {
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
                string[] attrs = ctx.GetInputItem().ListAttrs();
                for (int i = 0; i < attrs.Length; i++)
                {
                    string val = ctx.GetInput(attrs[i]);
                    if (!FileUtils.IsNullOrEmpty(val))
                    {
                        builder[attrs[i]] = val;
                    }
                }
                string cs = builder.ConnectionString;

                ctx.SetOutput("connectionstring", cs);
                ctx.PushItem();
            }

        }

        /// <summary>
        /// Every script file under the server's configured root is compiled, with subfolders walked
        /// recursively, into the directory named by the outputdirectory input.
        /// </summary>
        public class Compile : RSBOperation
        {
            public string Info()
            {
                string web = "<rsb:info desc='Compiles scripts.'>"+
                    "<input name='outputdirectory' description='The output directory.' req='true'/>"+
                    "<input name='encoding' description='The incoming file encoding.'/>"+
                    "</rsb:info>";
                return web;
            }

            public void Exec(RSBContext ctx)
            {
                try
                {
                    // The root passed to DoIt is the same formatting value the engine is built
                    // with, and the folder argument starts empty, meaning the root itself.
                    ScriptContext impl = ((OperationContext) ctx).GetServerContext();
                    RSBEngine inst = new RSBEngine(impl.GetFormatting().D,
                        impl.GetFormatting().l);

                    IFileService fs = (IFileService) ctx.GetService("file.service");
                    DoIt(ctx, inst, impl.GetFormatting().D, "", fs);
                }
                catch (Exception e)
                {
                    // Any failure, including a duplicate destination raised in DoIt, surfaces as
                    // an RSBException tagged "compile" that carries the original message.
                    throw new RSBException("compile", e.Message);
                }
            }

            /// <summary>
            /// path stays the fixed root across the recursion, while folder accumulates the
            /// relative subpath; each file is then located as folder plus its Address.
            /// </summary>
            private void DoIt(RSBContext ctx, RSBEngine eng, string path, string folder, IFileService fs)
            {
                string fp = new FileInfoWrapper(path, folder).Dir();
                RequestInfo[] files = fs.ListFiles(fp, "*", "all") as RequestInfo[];
                if (files != null)
                {
                    for (int i = 0; i < files.Length; i++)
                    {
                        RequestInfo file = files[i];
                        if ("file".Equals(file.Method))
                        {
                            // Only the .rsb, .rst, .rsd and .torratia extensions are compiled. Any
                            // entry whose method is not "file" is treated as a folder and recursed
                            // into.
                            if (file.Address.EndsWith(".rsb") || file.Address.EndsWith(".rst") || file.Address.EndsWith(".rsd") || file.Address.EndsWith(".torratia"))
                            {
                                ScriptContext contextimpl = ((OperationContext) eng.GetContext()).GetServerContext();
                                // The destination name flattens the address: dots and dashes
                                // become underscores and ".java" is appended, so "main-page.rsb"
                                // becomes "main_page_rsb.java" in the output directory.
                                FileInfoWrapper destination = new FileInfoWrapper(ctx.GetInput("outputdirectory"), file.Address.Replace(".", "_").Replace("-", "_") + ".java");
                                // An existing destination aborts the whole run instead of being
                                // overwritten. This also stops two sources that flatten to the
                                // same name, such as "a-b.rsb" and "a_b.rsb", which both map to
                                // "a_b_rsb.java".
                                if(destination.Exists())
                                {
                                    throw new Exception("Duplicate file detected. The file " + destination.RealPath() + " could not be written.");
                                }
                                // A writer for this destination is installed on the engine's
                                // server context just before Compile, and a new one replaces it
                                // for each later file.
                                contextimpl.SetConfig(new ArchiveWriter2(destination, false));
                                eng.Compile(new FileInfoWrapper(folder, file.Address).Path(), ctx.GetInput("encoding"));
                            }
                        }
                        else
                        {
                            DoIt(ctx, eng, path, new FileInfoWrapper(folder, file.Address).Path(), fs);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The ipaddress input is added to the comma-separated trustedip value in the Application
        /// section of app_settings, and a new row is created when no usable value exists.
        /// </summary>
        public class CreateAllowedIP : RSBOperation
        {
            internal sealed class AllowedIpState {
                internal QuadeRix.ElementList Connection;
                internal int Length, StartIndex;
                internal QuadeRix.StringList RequestInfo;
                internal QuadeRix.ElementBase Settings;
            }
            public void Exec(RSBContext ctx)
            {
                IJobScheduler store = (IJobScheduler) DbHelper.CreateStore(ctx);
                store.Pause();
                try
                {
                    string value = ctx.GetInput("ipaddress"), trustedips = null;
                    string sql = "SELECT name, value FROM app_settings where section = 'Application'";
                    DataResult rs = (DataResult) store.ScheduleJob(sql, null);
                    if(rs != null)
                    {
                        try
                        {
                            // Only the first row named trustedip (ignoring case) that has a
                            // non-null value is used; any later matching rows are ignored.
                            while (rs != null && rs.Read())
                            {
                                string name = (string) rs.GetValue(0), val = (string) rs.GetValue(1);
                                if (!FileUtils.IsNullOrEmpty(name) && name.ToLower().Equals("trustedip"))
                                {
                                    if(val != null)
                                    {
                                        trustedips = (string) rs.GetValue(1);
                                        break;
                                    }
                                }
                            }
                        }
                        finally
                        {
                            if (rs != null) rs.Close();
                        }
                    }

                    // InUse either returns false or throws, so reaching this block means the
                    // address is non-empty and not yet listed.
                    if (!InUse(trustedips, value))
                    {
                        string tmp = null;
                        if (!FileUtils.IsNullOrEmpty(trustedips))
                        {
                            tmp = value + "," + trustedips;
                        }
                        else
                        {
                            tmp = value;
                        }

                        ListWrapper<ScriptParameter> parameters = new ListWrapper<ScriptParameter>();
                        // An existing trustedip value, even an empty string, is updated in place.
                        // A new row is inserted only when no non-null value was found.
                        if (trustedips != null)
                        {
                            sql = "UPDATE app_settings SET section='Application', value=@value WHERE name=@name";
                        }
                        else
                        {
                            sql = "INSERT INTO app_settings(section, value, name) " + "VALUES('Application', @value, @name)";
                        }

                        parameters.Add(new ScriptParameter("value", tmp));
                        parameters.Add(new ScriptParameter("name", "trustedip"));

                        store.ScheduleTask(sql, parameters);

                        ctx.SetOutput("ipaddress", value);
                        ctx.PushItem();
                    }
                }
                catch (Exception e)
                {
                    // Every failure, including InUse's duplicate and empty-address errors, is
                    // rethrown as an RSBException tagged "CreateAllowedIP" with the message taken
                    // from ProtocolException.GetMessage.
                    throw new RSBException("CreateAllowedIP", ProtocolException.GetMessage(e));
                }
                finally
                {
                    store.Resume();
                }
            }

            /// <summary>
            /// ip is compared case-insensitively against each comma entry. A match or a blank ip
            /// throws, so a false return only means the address may be added.
            /// </summary>
            private bool InUse(string trustedips, string ip)
            {
                if (FileUtils.IsNullOrEmpty(ip))
                {
                    throw new RSBException("CreateAllowedIP", "IP address can't be null or empty.");
                }
                else
                {
                    if (!FileUtils.IsNullOrEmpty(trustedips))
                    {
                        string[] ips = (string[]) FileUtils.SplitByString(trustedips, ",");

                        for (int i = 0; i < ips.Length; i++)
                        {
                            if (TextCodec.EqualsIgnoreCase(ip, ips[i]))
                            {
                                throw new RSBException("CreateAllowedIP", "The IP \"" + ip + "\" already exist.");
                            }
                        }
                    }
                }

                return false;
            }

            public string Info()
            {
                string web = "<rsb:info desc='Creates the IPs.'>" +
                    "<input name='ipaddress' description='The IP Address.' required='true'/>" +
                    "</rsb:info>";
                return web;
            }
        }

        /// <summary>
        /// A named data connection is stored as one Connections row, whose value joins the provider
        /// name and the connection string with "+", once the name has been checked as not yet
        /// taken.
        /// </summary>
        public class CreateConnection : RSBOperation
        {
            public void Exec(RSBContext ctx)
            {
                IJobScheduler store = (IJobScheduler) DbHelper.CreateStore(ctx);
                ListWrapper<ScriptParameter> parameters = new ListWrapper<ScriptParameter>();

                // InUse throws on a blank or taken name, so the insert runs only for a new name;
                // in those cases the exception propagates and nothing is output.
                if (!InUse(ctx))
                {
                    try
                    {
                        store.Pause();
                        string sql = "INSERT INTO app_settings(section, value , name) VALUES ('Connections',@value, @name)";
                        string[] cs = new string[]{
                            ctx.GetInput("providerName"),
                            ctx.GetInput("ConnectionString")
                        };
                        parameters.Add(new ScriptParameter("value", FileUtils.JoinWithSeparator("+", cs, false)));
                        parameters.Add(new ScriptParameter("name", ctx.GetInput("name")));

                        store.ScheduleTask(sql, parameters);

                        ctx.SetOutput("name", ctx.GetInput("name"));
                        ctx.SetOutput("providername", ctx.GetInput("providerName"));
                        ctx.SetOutput("connectionstring", ctx.GetInput("connectionString"));
                        ctx.PushItem();

                    }
                    catch (Exception e)
                    {
                        throw new RSBException("CreateConnection", ProtocolException.GetMessage(e));
                    }
                    finally
                    {
                        if (store != null) store.Resume();
                    }
                }
            }

            /// <summary>
            /// A separate store is opened and every Connections row is scanned. Names are compared
            /// with string.Equals, which is case-sensitive, so "Main" and "main" can both exist.
            /// The duplicate exception is caught by this method's own catch and rethrown with the
            /// same tag.
            /// </summary>
            private bool InUse(RSBContext item)
            {
                if (FileUtils.IsNullOrEmpty(item.GetInput("name")))
                {
                    throw new RSBException("CreateConnection", "Connection name can't be null or empty.");
                }
                else
                {
                    IJobScheduler store = (IJobScheduler) DbHelper.CreateStore(item);
                    string connname = item.GetInput("name");
                    try
                    {
                        store.Pause();
                        string sql = "SELECT name, value FROM app_settings where section = 'Connections'";
                        DataResult result = (DataResult) store.ScheduleJob(sql, null);
                        while (result != null && result.Read())
                        {
                            if(string.Equals(connname, (string) result.GetValue(0)))
                            {
                                throw new RSBException("CreateConnection", "The data connection \"" + connname + "\" already exist.");
                            }
                        }
                    }
                    catch(Exception e)
                    {
                        throw new RSBException("CreateConnection", ProtocolException.GetMessage(e));
                    }
                    finally
                    {
                        if (store != null) store.Resume();
                    }
                }
                return false;
            }

            public string Info()
            {
                string info = "<rsb:info desc='Creates the data connections.'>" +
                    "<input name='name' description='Name of the data connection.' required='true'/>" +
                    "<input name='providerName' description='The name of ADO.NET provider for the data connection.' required='true'/>" +
                    "<input name='connectionString' description='The connection string for the data connection' required='true'/>" +
                    "</rsb:info>";
                return info;
            }
        }
}
