/*
 * Reports and enforces the license state for the port operations. CheckLicense reads key material,
 * picks a license kind from the key bytes, and fills three caller-owned one-element arrays with
 * serial text, port limit and free flag. It stores the free flag in the static enabled field,
 * then, for limits below 999, counts configured ports in the data directory and throws an
 * RSBException when the count or the hosting server is not allowed. Exec runs that check, emits
 * one item with the results, and rethrows a failure only when silent is false.
 */
namespace MelmeTro.PortOps
{
    using System;
    using System.Collections.Specialized;
    using System.Web;
    using MelmeTro;
    using MelmeTro.includes;
    using MelmeTro.BeldeVio;
    using QuadeRix;
    
    
    public class GetLicenseInfo : RSBOperation
    {
        /// <summary>
        /// Describes the operation; its only input, silent, defaults to false.
        /// </summary>
        public string Info()
        {
            string result = 
                "<rsb:info desc=\'Gets license info for MelmeTro Connect.\'>" + 
                "<input name=\'silent\' def=\'false\'/>" + 
                "</rsb:info>";
            return result;
        }
        
        public void Exec(RSBContext c)
        {
            bool silent = FileUtils.ParseBool(c.GetInput("silent"), false);
            // One-element arrays act as out parameters filled by CheckLicense; maxPorts and isFree
            // start at 0 and false so a check that throws early still reports defined values,
            // while serialNumber may stay null.
            string[] serialNumber = new string[1];
            int[] maxPorts = new int[1];
            bool[] isFree = new bool[1];
            maxPorts[0] = 0;
            isFree[0] = false;
            RSBException reterr = null;
            
            // A failure is held rather than thrown so the item below is still pushed with whatever
            // values were filled before the failure.
            try
            {
                GetLicenseInfo.CheckLicense(c, serialNumber, maxPorts, isFree);
            }
            catch (RSBException e)
            {
                reterr = e;
            }
            c.SetOutput("version", "16.0.5976.0");
            c.SetOutput("serialnumber", serialNumber[0]);
            c.SetOutput("maxports", Profile.ToStringOf<object, object>("", maxPorts[0], 73, 68));
            c.SetOutput("isbeta", Profile.ToStringOf<object, object>("", LicenseData.IsBetaRelease(), 420, 425));
            c.SetOutput("isfree", Profile.ToStringOf<object, object>("", isFree[0], 348, 337));
            c.PushItem();
            // With silent true a failed check is swallowed and the caller only sees the pushed
            // item.
            if ((!silent && (reterr != null)))
            {
                throw reterr;
            }
        }
        
        /// <summary>
        /// Returns the free flag stored by the most recent CheckLicense; before any check has run
        /// it is true.
        /// </summary>
        public static bool IsEnabled()
        {
            return GetLicenseInfo.enabled;
        }
        
        /// <summary>
        /// Writes the flag under lockObj; the finally block pairs the release call with the acquire
        /// call on every path.
        /// </summary>
        private static void SetEnabled(bool value)
        {
            object syncRoot;
            mysqlPortSettingsForm_rst.SyncAcquire<object>((syncRoot = GetLicenseInfo.lockObj), 'Ϩ', 961);
            try
            {
                GetLicenseInfo.enabled = value;
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(syncRoot, 'ŧ', 352);
            }
        }
        
        public static void Run(RSBContext c)
        {
            GetLicenseInfo.RunWithEmptyBuffers(c);
        }

        /// <summary>
        /// Runs the full check with throwaway buffers, so only its exceptions and the enabled flag
        /// it sets are visible to the caller.
        /// </summary>
        public static void RunWithEmptyBuffers(RSBContext c)
        {
            GetLicenseInfo.CheckLicense(c, new string[1], new int[1], new bool[1]);
        }
        
        public static void CheckLicense(RSBContext c, string[] serialNumber, int[] maxPorts, bool[] isFree)
        {
            // keys is filled by GetOrImportKeyMaterial; the branches below read bytes 5 to 9 of
            // keys[0], so it must hold at least ten bytes.
            byte[][] keys = new byte[1][];
            LicenseData.GetOrImportKeyMaterial(c, serialNumber, keys);
            // Branches are tried in order, so a beta release wins over any key content; if none
            // matches, maxPorts and isFree keep the caller's values, which are 0 and false from
            // Exec.
            if (LicenseData.IsBetaRelease())
            {
                isFree[0] = false;
                serialNumber[0] = "[TIME-LIMITED-BETA]";
                maxPorts[0] = 999;
            }
            else if (LicenseManager.IsSpecialCode(keys[0][5]))
            {
                isFree[0] = false;
                serialNumber[0] = Asn1BitString.JoinValues<object, object, object>("[30 DAY TRIAL VERSION - ", LicenseManager.GetRemainingDays(keys[0]), " DAYS LEFT]", 548, 580);
                maxPorts[0] = 999;
            }
            else if ((keys[0][6] == 80) && ((keys[0][7] == 79) || (keys[0][7] == 48)) && (keys[0][8] == 82) && (keys[0][9] == 84))
            {
                isFree[0] = true;
                serialNumber[0] = "[FREE SINGLE PORT VERSION]";
                maxPorts[0] = 1;
            }
            else if (((keys[0][6] == 67) || (keys[0][6] == 80)) || (keys[0][6] == 89))
            {
                isFree[0] = false;
                maxPorts[0] = (((((100 * (keys[0][7] - 48)) + (10 * (keys[0][8] - 48))) + (keys[0][9] - 48))));
            }
            // The flag is stored before the port check, so it is updated even when that check
            // throws.
            GetLicenseInfo.SetEnabled(isFree[0]);
            // A limit of 999, set by the beta and trial branches, skips the port count entirely.
            if (maxPorts[0] < 999)
            {
                bool withinLimit = false;
                string dataDir = DbHelper.ReadDataPath(c);
                if (dataDir == null || EncodeStream.GetStringLength<string>(dataDir, 391, 432) == 0)
                {
                    throw new RSBException("License", "The data directory was not found for this application.");
                }
                int portCount = 0;
                // A data path that exists but is not a directory counts as zero ports.
                if (FileUtils.IsDirectory(dataDir))
                {
                    try
                    {
                        portCount = Port2.ListPortIds(dataDir).CountItems();
                    }
                    catch (Exception e)
                    {
                        throw new RSBException("License", FileUtils.ExceptionMessage(e), e);
                    }
                }
                // The limit is inclusive: with maxPorts 1, one port passes and two fail; with
                // maxPorts 0 any configured port fails.
                withinLimit = (portCount <= maxPorts[0]);
                if (!withinLimit)
                {
                    if (isFree[0])
                    {
                        throw new RSBException("License", "The configuration has more than one port configured which is not supported by this license.");
                    }
                    throw new RSBException("License", FileUtils.TrimJoin("Only {0} port(s) are supported by this license. Please contact sales@vendor.example to enable support for more port configurations.", new string[] { FileUtils.IntToString(maxPorts[0]) }));
                }
                // Free licenses are also tied to the hosting server when a current request context
                // exists: SERVER_SOFTWARE must match the embedded server name, and an exception
                // while reading it counts as a match.
                if ((isFree[0] && (ContextProvider.GetCurrentContext('˥', 'ʁ') != null)))
                {
                    bool isEmbedded = false;
                    try
                    {
                        isEmbedded = TextHelper2.Matches<string, string>(SignedDataStructParser.GetCollectionValue<NameValueCollection, string>(SearchFunction.GetServerVariables<HttpRequest>(HttpServiceAccessor.GetRequest<HttpContext>(ContextProvider.GetCurrentContext('͔', '̰'), 434, 463), 466, 404), "SERVER_SOFTWARE", '\u001C', 86), "MelmeTro Web Server", 793, 801);
                    }
                    catch
                    {
                        isEmbedded = true;
                    }
                    if (!isEmbedded)
                    {
                        throw new RSBException("License", "This version of the MelmeTro Connect only works with the embedded server. To host the MelmeTro Connect in another environment, please upgrade your license.");
                    }
                }
            }
        }
        
        /// <summary>
        /// Starts true and is overwritten by each CheckLicense call through SetEnabled.
        /// </summary>
        private static bool enabled = true;
        
        private static object lockObj = new object();
    }
}
