/*
 * Installs a license by checking the inputs, asking a remote license service for license text over
 * a blocking HTTP request, and saving the reply to a file under the application data folder. Exec
 * builds the request URL from the user inputs and from the node id on the language service's
 * _about item, and sends either a key-based or a trial request. Only a reply that contains REGEDIT
 * is written to disk. The saved license is then read back, and the port count and product key are
 * reported as one output item.
 */
using System;
using System.IO; 
using MelmeTro;
using QuadeRix;

namespace MelmeTro.PortOps
{
	public class InstallLicense : RSBOperation
	{
		public string Info()
		{
			return "<rsb:info desc='Installs a license.'>" + "<input name='name' description='The name of the user installing the license.' req='true'/>" + "<input name='email' description='The email of the user installing the license.'  req='true'/>" + "<input name='product' description='The product code for the license.'  req='true'/>" + "<input name='key' description='The product key.' />" + "<input name='file' description='The name of the file to install.'  req='true'/>" + "<input name='trial' description='Is trial.' values='True,False' def='False' />" + "</rsb:info>";
		}

		public void Exec(RSBContext context)
		{
			RSBLanguageService langservice = (RSBLanguageService)context.GetService("language.service");
			RSBItem console = langservice.GetItem("_about");
			string key = (string)(context.GetInput("key"));

            // A key is rejected when its first dash-separated segment, uppercased, does not equal
            // a fixed prefix. An empty key skips this check, as in trial installs.
            if (!string.IsNullOrEmpty(key) && !(key.Split('-')[0].ToUpper() == "XARYB"))
                    throw new RSBException("InstallLicense","This key appears to be from an earlier release. Please check your product key or contact sales@vendor.example to determine if your license is eligible for an upgrade.");

			string isTrial = (string)(context.GetInput("trial"));
			string appData = context.MapPath("~/app_data/");
			string file = FileUtils.CombineRelativePath(appData, context.GetInput("file"));
			// The combined path is resolved and compared with the data folder, so a file name such
			// as ../x cannot point outside it.
			if (!IsInsideFolder(appData, file))
			{
				throw new RSBException("InstallLicense","The file name must refer to a location inside the application data folder.");
			}
			
			string response = "http://lic.vendor.example/lic/?prod=" + context.GetInput("product") + "&nodeid=" + ((RSBItem)console).GetAttr("nodeid") + "&canemail=1&c=2&name=" + FileUtils.EscapeSingleQuote(context.GetInput("name")) + "&email=" + FileUtils.EscapeSingleQuote(context.GetInput("email")) + "&setup=true";
			// Any trial value other than a case-insensitive false is treated as a trial request.
			if (string.IsNullOrEmpty(isTrial) || isTrial.ToLower() == "false")
			{
				response = response + "&a=vset&sno=" + key;
			}
			else
			{
				// A license file that already exists at the target path blocks a second trial
				// install.
				if (System.IO.File.Exists(file))
				{
					throw new RSBException("InstallLicense","The trial license has already been installed for this application.  You can order a free license at http://www.vendor.example/order.");
				}
				response = response + "&a=itrial";
			}
			RssHttpClient http = new RssHttpClient();
            http.SetBlocking(true);
            string sresult = http.GetWithBody(response);


            if (sresult.IndexOf("REGEDIT") >= 0)
            {
                FileUtils.WriteText(context, sresult, file, false);
            }
            else
            {
                throw new RSBException("InstallLicense","Unable to install license. Please check your product key.");
            }

            string[] productKey = new string[1];
            int[] maxports = new int[1];
            bool[] isunlimited = new bool[1];

            // If the check throws, maxports stays 0 and productkey stays null in the output.
            try
            {
                GetLicenseInfo.CheckLicense(context, productKey, maxports,
                                                  isunlimited);
            }
            catch (Exception e)
            {
                // Nothing to do here.
            }

            context.SetOutput("maxports", String.Empty + maxports[0]);
            context.SetOutput("productkey", productKey[0]);
            context.PushItem();
            return;
		}

		/// <summary>
		/// Adding the trailing separator stops a sibling folder such as app_data2 from passing the
		/// prefix test against app_data. The comparison ignores case.
		/// </summary>
		private static bool IsInsideFolder(string baseDir, string path)
		{
			string root = Path.GetFullPath(baseDir);
			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				root += Path.DirectorySeparatorChar;
			}
			string full = Path.GetFullPath(path);
			return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}
	}
}
