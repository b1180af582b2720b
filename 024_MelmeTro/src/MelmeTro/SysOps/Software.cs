/*
 * Lists the programs registered under the Windows Uninstall registry key on each target computer,
 * one output row per program. Exec handles a license request or resolves the computer list, then
 * calls DoOneRegistrySFT for each computer, which opens either the local registry or a remote one.
 * For every subkey it picks a display name, a version, an install date and an info link, trying
 * several value names in turn. An authorization failure on a remote registry stops the whole run,
 * while any other connection failure skips only that computer.
 */
using System;
using System.Collections;
using MelmeTro;
using Microsoft.Win32;

namespace MelmeTro.SysOps
{
    public class Software : SystemOperation, RSBOperation
    {
        public string Info()
        {
            string info =
            @"
            <rsb:info desc='Summarizes the software installed on the target computer(s).'>"
            + NS
            + COMPUTER
            + @"
                                         <output name=computer desc='The name of the computer from which this data was extracted.'/>
            <output name=name desc='The common name of the product.'/>
            <output name=version desc='Product version.'/>
            <output name=date desc='Installation date.'/>
            <output name=info desc='A link for more info about the product.'/>
            </rsb:info>";
            return info;
        }

        /// <summary>
        /// The computer resolution matches the one Features.Exec performs, so both operations treat
        /// a request naming the local machine the same way as an empty one.
        /// </summary>
        public void Exec(RSBContext ctx)
        {
            if (ctx.GetInput("license:data") != null)
            {
                ctx.SetOutput("license:signature", CheckLicense(ctx.GetInput("license:data")));
                return;
            }
            string computers = Get<string>(ctx.GetInput("computer"));
            string WhoAmI = "";
            WhoAmI = GetWhoAmI();
            if (computers.Equals(WhoAmI, StringComparison.OrdinalIgnoreCase))
            {
                computers = "";
            }

            ArrayList servers = GetServerList(computers, WhoAmI);
            foreach (string computer in servers)
            {
                DoOneRegistrySFT(ctx, computer, WhoAmI);
            }
        }

        /// <summary>
        /// Reads one computer's Uninstall subkeys and pushes one item per subkey; WhoAmI names this
        /// machine in the output rows.
        /// </summary>
        private void DoOneRegistrySFT(RSBContext ctx, string computer,
            string WhoAmI)
        {
            string Product = "";
            string Version = "";
            string InstallDate = "";
            string Info = "";
            RegistryKey lm;
            RegistryKey sOpenSubKey = Registry.LocalMachine;
            string lmkey =
                @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
            // This computer (the name GetServerList hands back for an empty list) is read locally.
            if (computer.Length > 0 && !computer.Equals(WhoAmI, StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    lm = RegistryKey.OpenRemoteBaseKey(
                        Microsoft.Win32.RegistryHive.LocalMachine, computer);
                }
                catch (System.Security.SecurityException)
                {
                    throw new RSBException("sft01", "Authorization failure");
                }
                catch (Exception)
                {
                    // Any other failure to reach the remote registry (for example the host being
                    // down) skips this computer without writing any rows.
                    return;
                }
                sOpenSubKey = lm.OpenSubKey(lmkey);
            }
            else
            {
                sOpenSubKey = Registry.LocalMachine.OpenSubKey(lmkey);
            }
            if (sOpenSubKey == null) return; // no uninstall key: nothing to list
            string[] sfts = sOpenSubKey.GetSubKeyNames();
            for (int i = 0; i < sfts.Length; i++)
            {
                RegistryKey rk = sOpenSubKey.OpenSubKey(sfts[i]) as RegistryKey;
                // Concatenating with "" turns whatever object GetValue returns into text; when
                // DisplayName is absent, the subkey's own name is used as the product name.
                Product = "" + rk.GetValue("DisplayName", "");
                if (Product.Length < 1)
                {
                    Product = "" + sfts[i];
                }
                // The version is taken from the first source that is non-empty: DisplayVersion,
                // then Version, then VersionMajor joined with VersionMinor, so a major of 5 with a
                // minor of 2 gives "5.2".
                Version = "" + rk.GetValue("DisplayVersion", "");
                if (Version.Length < 1)
                {
                    Version = "" + rk.GetValue("Version", "");
                }
                if (Version.Length < 1)
                {
                    Version = "" + rk.GetValue("VersionMajor", "");
                    if (Version.Length > 0)
                    {
                        Version = Version + "." + rk.GetValue("VersionMinor", "");
                    }
                }
                // A version that is only "." is reported as empty instead.
                if (Version.Equals("."))
                {
                    Version = "";
                }
                // InstallDate is passed through exactly as stored, without parsing.
                InstallDate = "" + rk.GetValue("InstallDate", "");
                // The info column uses the first non-empty value among HelpLink, URLInfoAbout,
                // URLUpdateInfo and HelpTelephone, so it can end up holding a phone number rather
                // than a link.
                Info = "" + rk.GetValue("HelpLink", "");
                if (Info.Length < 1)
                {
                    Info = "" + rk.GetValue("URLInfoAbout", "");
                }
                if (Info.Length < 1)
                {
                    Info = "" + rk.GetValue("URLUpdateInfo", "");
                }
                if (Info.Length < 1)
                {
                    Info = "" + rk.GetValue("HelpTelephone", "");
                }
                rk.Close();
                // An empty computer name is replaced with WhoAmI; because the parameter itself is
                // reassigned, the check only changes something on the first subkey.
                if (computer.Length < 1)
                {
                    computer = WhoAmI;
                }
                ctx.SetOutput("computer", computer);
                ctx.SetOutput("name", Product);
                ctx.SetOutput("version", Version);
                ctx.SetOutput("date", InstallDate);
                ctx.SetOutput("info", Info);

                // Each product is pushed as its own item, keyed by the product name, and carries
                // the five outputs set just above it.
                ctx.PushItem(Product, null);
            }
            sOpenSubKey.Close();

        }

        /// <summary>
        /// Returns the Name of the given PropertyData.
        /// </summary>
        internal static string GetPropertyName<T0>(T0 property, char key, char salt) where T0 : System.Management.PropertyData
        {
            return property.Name;
        }
    }
}
