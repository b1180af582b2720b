/*
 * Three RSB operations read system data and return it as output items. Services lists the services
 * registered under the registry Services key of one or more computers, FileInformation reports the
 * version resource of one file, and WMIQuery runs a WMI query and turns each returned object into
 * an item. Each operation pairs an Info method with an Exec method: Info's markup names the inputs
 * the operation reads and the outputs it sets, and Exec does the work. Every Exec first checks for
 * a license:data input; when one is present, it only sets license:signature. Rows are built by
 * setting each named output and then calling PushItem.
 */
#region Imports
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Web;

using Microsoft.Win32;
#endregion
namespace MelmeTro.SysOps
{
    /// <summary>
    /// Reads services directly from the registry, so each one is reported from its stored settings
    /// and its running state is never part of the output.
    /// </summary>
    public class Services: SystemOperation,RSBOperation
    {
        /// <summary>
        /// The output names declared here are the keys DoOneRegistrySVC passes to SetOutput, so
        /// renaming an output means changing both places.
        /// </summary>
        public string Info()
        {
            string result = @"
            <rsb:info desc='Lists system services on the specified computer(s)'><ns prefix=sys name=http://www.melmetro.com/ns?SysOps/v1/><input name=computer desc='Servers to query. Leave empty for this computer, otherwise separate names with spaces.  Use double-quotes for names with embedded spaces. Enter * for all servers.' default=''/>
                                         <output name=computer desc='The name of the computer from which this data was extracted.'/>
            <output name=name desc='Short name'/>
            <output name=caption desc='Display name'/>
            <output name=desc desc='Description'/>
            <output name=path desc='Fully qualified executable file name'/>
            <output name=context desc='Account context'/>
            <output name=group desc='Load group'/>
            <output name=grpdep desc='Group dependencies'/>
            <output name=svcdep desc='Service dependencies'/>
            <output name=start desc='Start type'/>
            <output name=tag desc='Service ID within group'/>
            <output name=type desc='Service type'/>
            </rsb:info>";
            return result;
		}

        /// <summary>
        /// Resolves the computer input to a list of servers and lists the services of each in turn.
        /// An RSBException raised for one server ends the whole run, since nothing here catches it.
        /// </summary>
        public void Exec(RSBContext ctx)
		{
            // A license request short-circuits the operation: only the signature is returned and
            // no service is listed.
            if (ctx.GetInput("license:data") != null)
            {
                ctx.SetOutput("license:signature", SysOpsi.ByteTables.SignLicense(ctx.GetInput("license:data")));
            }
            else
            {

			string computer = ((string)(SysOpsi.ValueReader.ReadString<string>(ctx.GetInput("computer"), '\u01ae', 465)));
			// Used twice below. DoOneRegistrySVC compares each server name with it, ignoring case,
			// to decide when to read the local registry. It is also reported as the computer
			// output when the name is empty.
			string WhoAmI = GetWhoAmI();
			ArrayList Servers = GetServerList(computer, WhoAmI);

			foreach(string s in Servers)
			{
				DoOneRegistrySVC(ctx, s, WhoAmI);
			}
            }
		}

		#region Registry
		/// <summary>
		/// Pushes one item for each service subkey that has an ImagePath, a Start value of 2, 3 or
		/// 4, and a Type value; every other subkey is passed over. The buffers are declared once
		/// and reset for each service.
		/// </summary>
		private void DoOneRegistrySVC(RSBContext ctx, string computer, string WhoAmI)
		{

			// Displays all services installed in the Services key for registry.
			// Includes: Automatic services, manual services, disabled services
			string cname="";
			string capt="";
			string desc="";
			string cpath="";
			string ctext="";
			string group="";
			string svcdep="";
			string grpdep="";
			string start="";
			string tag="";
			string type="";
			RegistryKey rcname=null;
			RegistryKey rc;

			// This computer (the name GetServerList hands back for an empty list) is read locally.
			if (computer.Length > 0 && !computer.Equals(WhoAmI, StringComparison.OrdinalIgnoreCase))
			{
				// Only a SecurityException becomes an error the caller sees. Any other failure to
				// connect, such as an unreachable host, means this server yields no items while
				// the remaining servers are still listed.
				try
				{
					rcname = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine,computer);
				}
				catch (System.Security.SecurityException )
				{
					throw new RSBException("svc01","Authorization failure");
				}
				catch (Exception )
				{
					return;
				}
				// OpenSubKey returns null when the key is missing, which the check below handles
				// for both the remote and the local branch.
				rc = rcname.OpenSubKey(@"System\CurrentControlSet\Services");
			}
			else
			{
				rc = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Services");
			}
			if (rc == null) return;	// no services key: nothing to list
			Object regdata;
			// Each subkey name is the service's short name; it becomes the name output and the
			// item title.
			string[] services = rc.GetSubKeyNames();

			foreach (string s in services)
			{
				RegistryKey crc = rc.OpenSubKey(s);
				// ImagePath and Start are both required; a subkey lacking either is skipped before
				// anything is output for it.
				if ((regdata = crc.GetValue("ImagePath")) == null)
				{
					continue;
				}
				cpath = regdata.ToString();
				if ((regdata = crc.GetValue("Start")) == null)
				{
					continue;
				}
				start = regdata.ToString();
				// Start is compared by its string form. A value of 2 gives Automatic, 3 gives
				// Manual and 4 gives Disabled; any other value, for example 0 or 1, skips the
				// service.
				if ("2".Equals(start) == true)
				{
					start="Automatic";
				}
				else if ("3".Equals(start) == true)
				{
					start="Manual";
				}
				else if ("4".Equals(start) == true)
				{
					start="Disabled";
				}
				else
				{
					continue;	// Not interested
				}

				// The optional fields are reset here because the previous service may have set
				// them, and the lookups below only assign when a value exists.
				cname = s;
				capt="";
				desc="";
				ctext="";
				group="";
				tag="";
				grpdep="";
				svcdep="";
				
				if ((regdata = crc.GetValue("DisplayName")) != null)
				{
					capt = regdata.ToString();
				}
				if ((regdata = crc.GetValue("Description")) != null)
				{
					desc = regdata.ToString();
				}
				if ((regdata = crc.GetValue("ObjectName")) != null)
				{
					ctext = regdata.ToString();
				}
				if ((regdata = crc.GetValue("Group")) != null)
				{
					group = regdata.ToString();
				}
				if ((regdata = crc.GetValue("Tag")) != null)
				{
					tag = regdata.ToString();
				}

				if ((regdata = crc.GetValue("DependOnGroup")) != null)
				{
					// A multi-string value comes back as a string array, whose ToString yields its
					// type name, so this comparison detects REG_MULTI_SZ. A plain string value is
					// simply wrapped in quotes.
					if ("System.String[]".Equals(regdata.ToString()) == true)
					{
						grpdep="";
						Array arr = (Array)(crc.GetValue("DependOnGroup"));
						foreach(string a in arr)
						{
							// Each entry is appended with a leading comma and quotes, and the
							// first comma is cut afterwards. For entries RpcSs and Tcpip, the text
							// grows to ,"RpcSs","Tcpip" and ends as "RpcSs","Tcpip". An empty
							// array leaves an empty string.
							grpdep = grpdep +",\"" + a +"\"";
						}
						if (grpdep.Length > 0)
						{
							grpdep = grpdep.Substring(1);
						}
					}
					else
					{
						grpdep = "\"" + regdata.ToString() + "\"";
					}
				}
				// Built the same way as the group dependencies: each entry quoted and the entries
				// comma separated.
				if ((regdata = crc.GetValue("DependOnService")) != null)
				{
					if ("System.String[]".Equals(regdata.ToString()) == true)
					{
						svcdep="";
						Array arr = (Array)(crc.GetValue("DependOnService"));
						foreach(string a in arr)
						{
							svcdep = svcdep +",\"" + a +"\"";
						}
						if (svcdep.Length > 0)
						{
							svcdep = svcdep.Substring(1);
						}
					}
					else
					{
						svcdep = "\"" + regdata.ToString() + "\"";
					}
				}

				// A missing Type skips the service even though its other fields were already read,
				// so no item is pushed for it.
				if ((regdata = crc.GetValue("Type")) == null)
				{
					continue;
				}

				type="";
				// The cast assumes Type comes back boxed as an int; a value of another kind would
				// make this cast throw.
				int i = (int)regdata;
				// Any value above 255 adds Interactive, and the low byte is then decoded bit by
				// bit, each set bit adding a word with a trailing space. For example, 0x110 (272)
				// gives "Interactive Own Process " and 0x20 gives "Shared Process ".
				if (i > 255)
				{
					type = type + "Interactive ";
				}
				byte trunc = (byte)(i);

				if ((trunc & (byte)(0x20)) > 0)
				{
					type = type + "Shared Process ";
				}
				if ((trunc & (byte)(0x10)) > 0)
				{
					type = type + "Own Process ";
				}
				if ((trunc & (byte)(0x01)) > 0)
				{
					type = type + "Kernel mode driver ";
				}
				if ((trunc & (byte)(0x02)) > 0)
				{
					type = type + "File system driver ";
				}
				if ((trunc & (byte)(0x04)) > 0)
				{
					type = type + "Adapter args ";
				}
				if ((trunc & (byte)(0x08)) > 0)
				{
					type = type + "File system driver service ";
				}

				// An empty computer name means the local registry was read, so the caller's own
				// name is reported in its place. The assignment holds for the rest of the loop.
				if (computer.Length < 1)
				{
					computer = WhoAmI;
				}
				ctx.SetOutput("computer",computer);
				ctx.SetOutput("name",cname);
				ctx.SetOutput("caption", capt);
				ctx.SetOutput("desc", desc);
				ctx.SetOutput("path", cpath);
				ctx.SetOutput("context", ctext);
				ctx.SetOutput("group", group);
				ctx.SetOutput("grpdep", grpdep);
				ctx.SetOutput("svcdep", svcdep);
				ctx.SetOutput("start", start);
				ctx.SetOutput("tag", tag);
				ctx.SetOutput("type", type);
				ctx.PushItem(cname,null);
			}
		}
		#endregion

		/// <summary>
		/// Indexes the WMI object by name. Because the name is cast through object to string, any
		/// TName other than string throws InvalidCastException.
		/// </summary>
		internal static object GetWmiPropertyValue<TName, TObject>(TObject source, TName name, char key1, char key2) where TName : class where TObject : ManagementBaseObject
		{
			return source[(string)(object)name];
		}

		internal static DateTime GetCurrentTime(short key1, char key2)
		{
			return DateTime.Now;
		}

		/// <summary>
		/// Looks up a property by name using the same string cast as above; WMIQuery calls it to
		/// find each row's Name property.
		/// </summary>
		internal static PropertyData FindPropertyData<TName, TCollection>(TCollection collection, TName name, int key1, short key2) where TName : class where TCollection : PropertyDataCollection
		{
			return collection[(string)(object)name] as PropertyData;
		}

		/// <summary>
		/// Formats the date with the given format string; although the value is passed by ref, it
		/// is not changed.
		/// </summary>
		internal static string FormatDateTime<TFormat>(ref DateTime value, TFormat format, short key1, short key2) where TFormat : class
		{
			return value.ToString((string)(object)format);
		}
	}


    /// <summary>
    /// Reports the version resource fields of one file as a single item.
    /// </summary>
    public class FileInformation : SystemOperation, RSBOperation
    {
        public string Info()
        {
            string result = @"
                <rsb:info desc='Retrieve file information from a local file.'><ns prefix=sys name=http://www.melmetro.com/ns?SysOps/v1/>
                <input name='path'                  desc='The full path to the file.' required=true />
                <output name='Comments'             desc='The file comments.' />
                <output name='CompanyName'          desc='The name of the company.' />
                <output name='FileBuildPart'        desc='The file build part.' />
                <output name='FileDescription'      desc='The file description' />
                <output name='FileMajorPart'        desc='The major part of the file.' />
                <output name='FileMinorPart'        desc='The minor part of the file.' />
                <output name='FileName'             desc='The valid file name.' />
                <output name='FilePrivatePart'      desc='The private part of the file.' />
                <output name='FileVersion'          desc='The file version.' />
                <output name='InternalName'         desc='The file internal name.' />
                <output name='IsDebug'              desc='True or false if the file is in debug mode.' />
                <output name='IsPatched'            desc='True or false if the file is patched.' />
                <output name='IsPreRelease'         desc='True or false if the file is pre-release.' />
                <output name='IsPrivateBuild'       desc='True or false if the file is a private build.' />
                <output name='IsSpecialBuild'       desc='True or false if the file is a special build.' />
                <output name='Language'             desc='The language of the file.' />
                <output name='LegalCopyright'       desc='Legal copyright of the file.' />
                <output name='LegalTrademarks'      desc='Legal trademarks of the file.' />
                <output name='OriginalFilename'     desc='The original file name.' />
                <output name='PrivateBuild'         desc='True or false if the file is a private build.' />
                <output name='ProductBuildPart'     desc='The file product build part.' />
                <output name='ProductMajorPart'     desc='The file product major part.' />
                <output name='ProductMinorPart'     desc='The file product minor part.' />
                <output name='ProductName'          desc='The product name.' />
                <output name='ProductPrivatePart'   desc='The file product private part.' />
                <output name='ProductVersion'       desc='The file product version.' />
                <output name='SpecialBuild'         desc='The file special version.' />
                </rsb:info>
            ";
            return result;
        }

        /// <summary>
        /// Unlike Services, any failure here, including a missing file, reaches the caller as an
        /// RSBException with the code FILEINFORMATION_FAILED.
        /// </summary>
        public void Exec(RSBContext ctx)
        {
            if (ctx.GetInput("license:data") != null)
            {
                ctx.SetOutput("license:signature", SysOpsi.ByteTables.SignLicense(ctx.GetInput("license:data")));
            }
            else
            {

			try
			{
				// The path input passes through ctx.MapPath, and that mapped path is the one
				// opened and reported.
				string sFilePath = ctx.MapPath(ctx.GetInput("path"));

                // GetVersionInfo throws when the file does not exist. A file with no version
                // resource still returns an object, with null strings and zero version parts.
                System.Diagnostics.FileVersionInfo foo = FileVersionInfo.GetVersionInfo(sFilePath);
                ctx.SetOutput("Comments",GetValue(foo.Comments));
                ctx.SetOutput("CompanyName",GetValue(foo.CompanyName));
                ctx.SetOutput("FileBuildPart",GetValue(foo.FileBuildPart));
                ctx.SetOutput("FileDescription",GetValue(foo.FileDescription));
                ctx.SetOutput("FileMajorPart",GetValue(foo.FileMajorPart));
                ctx.SetOutput("FileMinorPart",GetValue(foo.FileMinorPart));
                ctx.SetOutput("FileName",GetValue(foo.FileName));
                ctx.SetOutput("FilePrivatePart",GetValue(foo.FilePrivatePart));
                ctx.SetOutput("FileVersion",GetValue(foo.FileVersion));
                ctx.SetOutput("InternalName",GetValue(foo.InternalName));
                ctx.SetOutput("IsDebug",GetValue(foo.IsDebug));
                ctx.SetOutput("IsPatched",GetValue(foo.IsPatched));
                ctx.SetOutput("IsPreRelease",GetValue(foo.IsPreRelease));
                ctx.SetOutput("IsPrivateBuild",GetValue(foo.IsPrivateBuild));
                ctx.SetOutput("IsSpecialBuild",GetValue(foo.IsSpecialBuild));
                ctx.SetOutput("Language",GetValue(foo.Language));
                ctx.SetOutput("LegalCopyright",GetValue(foo.LegalCopyright));
                ctx.SetOutput("LegalTrademarks",GetValue(foo.LegalTrademarks));
                ctx.SetOutput("OriginalFilename",GetValue(foo.OriginalFilename));
                ctx.SetOutput("PrivateBuild",GetValue(foo.PrivateBuild));

                ctx.SetOutput("ProductBuildPart",GetValue(foo.ProductBuildPart));
                ctx.SetOutput("ProductMajorPart",GetValue(foo.ProductMajorPart));
                ctx.SetOutput("ProductMinorPart",GetValue(foo.ProductMinorPart));
                ctx.SetOutput("ProductName",GetValue(foo.ProductName));
                ctx.SetOutput("ProductPrivatePart",GetValue(foo.ProductPrivatePart));
                ctx.SetOutput("ProductVersion",GetValue(foo.ProductVersion));
                ctx.SetOutput("SpecialBuild",GetValue(foo.SpecialBuild));

                // Exactly one item is pushed per call, titled with the mapped path.
                ctx.PushItem("File information for " + sFilePath,"File information for " + sFilePath);

			}
			catch (Exception ex)
			{
				// The message carries ex.ToString(), so it includes the exception type and stack
				// trace as well as the message.
				throw new RSBException("FILEINFORMATION_FAILED", ex.ToString());
			}
                }
        }

        /// <summary>
        /// string.Concat on two objects treats a null as empty; for "v" and 2, the result is "v2".
        /// </summary>
        internal static string JoinValues<TSecond, TFirst>(TFirst first, TSecond second, short key1, int key2)
        {
            return string.Concat((object)first, (object)second);
        }

    }

    /// <summary>
    /// Runs a caller-supplied WMI query and emits one item per returned object, with one output for
    /// each property that has both a name and a value.
    /// </summary>
    public class WMIQuery : RSBOperation
    {
        internal static byte[] LookupTable;

        public string Info()
        {
            string result = @"
                <rsb:info desc='Run a WMI query against a computer's WMI Interface.'><ns prefix=sys name=http://www.melmetro.com/ns?SysOps/v1/>
                <input name='username'  desc='Your username.' />
                <input name='password'  desc='Your password.' />
                <input name='computer'  desc='The computer upon which to execute.' />
                <input name='query'     desc='The WMI query to execute' default='SELECT Name FROM Win32_Process' required='true'/>
                <output name='*'        desc='Output varies.' /> 
                </rsb:info>
            ";
            return result;
        }

        /// <summary>
        /// Errors are pushed rather than thrown. RSBException and any other exception each become a
        /// single item whose title tells them apart and whose value is the exception message.
        /// </summary>
        public void Exec(RSBContext context)
        {
            try
            {
                // License requests return before any WMI connection is made.
                if (context.GetInput("license:data") != null)
                {
                    context.SetOutput("license:signature", SysOpsi.ByteTables.SignLicense(context.GetInput("license:data")));
                    return;
                }

                string username = context.GetInput("username");
                string password = context.GetInput("password");
                string computer = context.GetInput("computer");
                string query    = context.GetInput("query");

                ConnectionOptions options = new ConnectionOptions();
                SysOpsi.WmiHelpers.ApplyCredentials<ConnectionOptions, string>(options, username, '\u017c', 292);
                SysOpsi.WmiHelpers.ApplyCredentials<ConnectionOptions, string>(options, password, '\u02d2', 651);

                // The computer input is passed as the scope path, together with the options built
                // above.
                ManagementScope scope = new ManagementScope(computer, options);

                ObjectQuery objquery = new ObjectQuery(query);
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, objquery);

                // Rows are produced only when the result counted here holds at least one object.
                // The foreach below iterates the result of its own RunSearch call.
                if (WriteEventLog.CountObjects<ManagementObjectCollection>(Processes.RunSearch<ManagementObjectSearcher>(searcher, 804, 843), 260, 361) > 0)
                {

                    foreach (ManagementObject mo in Processes.RunSearch<ManagementObjectSearcher>(searcher, 970, 933))
                    {
                        string objName = String.Empty;

                        // Gather up the name for this row.
                        if (SysOpsi.ValueReader.GetCount<PropertyDataCollection>(Processes.GetPropertyData<ManagementBaseObject>(mo, 'Ω', 942), 535, '\u0211') > 0)
                        {
                            // Each row's title is the value of its Name property when the
                            // collection has one; otherwise, the literal text Name is used.
                            PropertyDataCollection pdcoll = Processes.GetPropertyData<ManagementBaseObject>(mo, '\u03dd', 986);
                            string propname = String.Empty;

                            if (Services.FindPropertyData<string, PropertyDataCollection>(pdcoll, "Name", 495, 446) != null)
                            {
                                propname = Processes.ConvertToText<object>(Features.GetPropertyValue<PropertyData>(Services.FindPropertyData<string, PropertyDataCollection>(pdcoll, "Name", 742, 695), 615, 631), '\u020d', 570);
                            }
                            else
                                propname = "Name";

                            if (pdcoll != null)
                            {
                                foreach (PropertyData pd in pdcoll)
                                {
                                    // Properties with a null name or null value are skipped, so
                                    // the set of outputs can differ from one object to the next.
                                    // This is why Info declares its output as *.
                                    if (Software.GetPropertyName<PropertyData>(pd, '\u0176', '\u013b') != null && Features.GetPropertyValue<PropertyData>(pd, 650, 666) != null)
                                    {
                                        context.SetOutput(Software.GetPropertyName<PropertyData>(pd, '\u014f', '\u0102'), Processes.ConvertToText<object>(Features.GetPropertyValue<PropertyData>(pd, 722, 706), '\u028c', 699));
                                    }
                                }
                                // Pushed once per object after all of that object's properties
                                // have been set.
                                context.PushItem(propname, null);
                            }
                        }
                    }
                }
            }
            catch (RSBException exec)
            {
                context.PushItem("MelmeTro Error", exec.Message);
            }
            catch (System.Exception exec)
            {
                context.PushItem(".NET Error", exec.Message);
            }
        }
	}
}
