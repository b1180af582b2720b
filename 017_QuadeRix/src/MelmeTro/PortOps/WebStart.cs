/*
 * Runs the startup step of the web application. In order, it checks the license, applies the
 * application profile's security setting, checks each port's Locks folder and starts the heartbeat
 * timer and the daily task scheduler. It then calls the WebStart operation of each listed module.
 * A new ConnectionProfile is read from the data path for each setting.
 */
using MelmeTro.BeldeVio;
using QuadeRix;

namespace MelmeTro.PortOps
{
    public class WebStart : RSBOperation
    {
        /// <summary>
        ///  \brief
        ///  "<rsb:info desc='Called when the Web application is started.'></rsb:info>"
        /// </summary>
        public string Info() {
            return "<rsb:info desc='Called when the Web application is started.'></rsb:info>";
        }
        /// <summary>
        ///  \brief
        ///  Exec
        /// 
        /// \param
        /// RSBContext c The context.
        /// </summary>
        public void Exec(RSBContext c)
        {
            // Only an RSBException from the license check is caught, and startup continues. Any
            // other exception type ends Exec.
            try {
                // Check for a valid license
                GetLicenseInfo.Run(c);
            }catch (RSBException e) {
                object err = e;
            }

            object dbpath=DbHelper.ReadDataPath(c);
            object config = ConnectionProfile.GetProfile((dbpath as string), ("Application"));
            object args = new KeyStoreClient();
            (args as  KeyStoreClient).ReadEntryEnumerable(Profile.ToStringOf<object, object>(("UseManagedSecurityAPI="), (((config as ConnectionProfile)).UseManagedSecurityApi()),264 ,261));
            object list = Port2.ListPortIds((dbpath as string));
            foreach (string key in (list as TypedList<string>)) {
                // The path checked for each port id is dataPath/portId/Locks.
                // CreateFolderRecursive is called only when FileExists returns true for that path.
                object lockpath = FileUtils.CombineRelativePath(FileUtils.CombineRelativePath((dbpath as string), (key as string)), ("Locks"));
                if (FileUtils.FileExists((lockpath as string))) {
                    FileUtils.CreateFolderRecursive((lockpath as string));
                }
            }

            object Input = c.CreateItem();
            (Input as RSBItem).SetAttr(("url"), ("portAutomationService"));
            (Input as RSBItem).SetAttr(("interval"), FileUtils.IntToString(new ConnectionProfile(DbHelper.ReadDataPath(c)).GetHeartbeatInterval()));
            c.GetFeed(("timerStart"), (Input as RSBItem));
            // AutoTaskTimes is cast to a string array. Element 0 becomes the hours and element 1
            // the minutes, so it must hold at least two entries or the indexing throws.
            object staticTimer = new ConnectionProfile(DbHelper.ReadDataPath(c)).AutoTaskTimes();
            Input = c.CreateItem();
            (Input as RSBItem).SetAttr(("url"), ("portAutomationTask"));
            (Input as RSBItem).SetAttr(("hours"), ((string[])(object)staticTimer)[0]);
            (Input as RSBItem).SetAttr(("minutes"), ((string[])(object)staticTimer)[1]);
            c.GetFeed(("schedulerStart"), (Input as RSBItem));
            // The module start calls begin only after both timers have been requested, and run one
            // after another in this order.
            c.Call(new As2portOps.WebStart());
            c.Call(new SftpportOps.WebStart());
            c.Call(new FtpportOps.WebStart());
            c.Call(new ScpportOps.WebStart());
            c.Call(new S3portOps.WebStart());
            c.Call(new OftpportOps.WebStart());
            c.Call(new EdiOps.WebStart());
            c.Call(new ScriptportOps.WebStart());
            c.Call(new ExcelportOps.WebStart());
            c.Call(new IdocportOps.WebStart());
            c.Call(new OpenpgpportOps.WebStart());
            c.Call(new PdfportOps.WebStart());
            c.Call(new RnifportOps.WebStart());
            c.Call(new SellanexOps.WebStart());
            c.Call(new DatabaseOps.WebStart());
        }
    }
}
