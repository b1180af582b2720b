/*
 * Lists the software features each target computer reports through WMI and emits one output row
 * per feature. Exec first checks for a license request, then resolves the requested computers
 * against the local name, and for each server opens the root\cimv2 namespace and queries
 * Win32_SoftwareFeature. Each feature's name, product, vendor, version and description are read
 * property by property, so a missing or failing property only blanks that one field. The output
 * columns Exec writes match the ones Info advertises.
 */
using System;
using System.Collections;
using MelmeTro;
using System.Management;
using Microsoft.Win32;
using System.Security.Principal;

namespace MelmeTro.SysOps
{
    public class Features : SystemOperation, RSBOperation
    {
        /// <summary>
        /// Builds the self-description: the info header, then the shared NS and COMPUTER fragments,
        /// then one output element per column that Exec sets.
        /// </summary>
        public string Info()
        {
            string info =
            @"
        <rsb:info desc='Summarizes features installed on the target computer(s)'>"
            + NS + COMPUTER
            + @"
                                         <output name=computer desc='The name of the computer from which this data was extracted.'/>
        <output name=feature desc='Feature name.'/>
        <output name=prod desc='Parent product name.'/>
        <output name=vend desc='Vendor name.'/>
        <output name=ver desc='Feature version.'/>
        <output name=desc desc='Feature description.'/>
        </rsb:info>";
            return info;
        }

        public void Exec(RSBContext ctx)
        {
            // A license request takes priority: when license:data is supplied only the signature
            // is returned and no computer is queried.
            if (ctx.GetInput("license:data") != null)
            {
                ctx.SetOutput("license:signature", CheckLicense(ctx.GetInput("license:data")));
                return;
            }
            string feature = "";
            string prod = "";
            string vend = "";
            string ver = "";
            string desc = "";
            string computers = Get<string>(ctx.GetInput("computer"));
            string WhoAmI = "";
            WhoAmI = GetWhoAmI();
            // If the caller named only this computer, the input is blanked so GetServerList is
            // handed the same empty list it would get for no input.
            if (computers.Equals(WhoAmI, StringComparison.OrdinalIgnoreCase))
            {
                computers = "";
            }
            ArrayList servers = GetServerList(computers, WhoAmI);
            foreach (string computer in servers)
            {
                string server = computer;
                // WMI reads an empty server name as an invalid path, so "." is used to address the
                // local machine.
                if (server.Length < 1) server = ".";
                ManagementScope wscope;
                ManagementObjectSearcher osSearcher;
                ManagementObjectCollection osCollection;
                // A computer that cannot be reached, refuses the connection or rejects the query
                // is skipped, and the loop moves on to the next server.
                try
                {
                    wscope = new ManagementScope(@"\\" + server
                        + @"\root\cimv2");
                    
                    wscope.Connect();
                    ObjectQuery osquery = new ObjectQuery("Select * from Win32_SoftwareFeature");
                    osSearcher = new ManagementObjectSearcher(wscope, osquery);
                    osCollection = osSearcher.Get();
                }
                catch (Exception) { continue; }

                if (osCollection != null)
                {
                    try
                    {

                        foreach (ManagementObject m in osCollection)
                        {
                            // The fields are reset for each feature so that a value read for one
                            // feature never carries over into the next.
                            feature = "";
                            prod = "";
                            vend = "";
                            ver = "";
                            desc = "";
                            try
                            {
                                if (null!=m.GetPropertyValue("Name")) feature = Get<string>(m.GetPropertyValue("Name"));
                                // When Name is empty the Caption is used instead, so a feature
                                // still gets a usable label.
                                if (feature.Length < 1)
                                {
                                    if (null!=m.GetPropertyValue("Caption")) feature = Get<string>(m.GetPropertyValue("Caption"));
                                }
                            }
                            catch (Exception) { }
                            try
                            {
                                if (null!=m.GetPropertyValue("ProductName")) prod = Get<string>(m.GetPropertyValue("ProductName"));
                            }
                            catch (Exception) { }
                            try
                            {
                                if (null!=m.GetPropertyValue("Vendor")) vend = Get<string>(m.GetPropertyValue("Vendor"));
                            }
                            catch (Exception) { }
                            try
                            {
                                if (null!=m.GetPropertyValue("Version")) ver = Get<string>(m.GetPropertyValue("Version"));
                            }
                            catch (Exception) { }
                            try
                            {
                                if (null!=m.GetPropertyValue("Description")) desc = Get<string>(m.GetPropertyValue("Description"));
                            }
                            catch (Exception) { }

                            // The row reports the name as it was requested; an empty entry (the
                            // local machine) is reported as WhoAmI rather than as an empty string
                            // or ".".
                            string s = Get<string>(computer);
                            if (s.Length < 1) s = WhoAmI;
                            ctx.SetOutput("computer", s);
                            ctx.SetOutput("feature", feature);
                            ctx.SetOutput("prod", prod);
                            ctx.SetOutput("vend", vend);
                            ctx.SetOutput("ver", ver);
                            ctx.SetOutput("desc", desc);
                            // The feature name is the item key, and the six outputs set just
                            // before it become that item's columns.
                            ctx.PushItem(feature, null);

                        }
                    }
                    catch (Exception) { continue; }
                }
                osSearcher.Dispose();

            }
        }

        /// <summary>
        /// Returns the Value of the given PropertyData.
        /// </summary>
        internal static object GetPropertyValue<T0>(T0 property, int key, int salt) where T0 : PropertyData
        {
            return property.Value;
        }
    }
}
