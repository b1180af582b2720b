using System;
using MelmeTro;
using MelmeTro.src;
using QuadeRix;

namespace MelmeTro.AppOps
{
    /// <summary>
    /// Emits one output item per address found in the trustedip setting.
    /// </summary>
    public class GetAllowedIPs : RSBOperation
    {
        public void Exec( RSBContext cx )
        {
            object db = DbHelper.CreateStore(cx);

            try
            {
                (db as IJobScheduler).Pause();

                string sql = "SELECT name, value FROM app_settings where section = 'Application'";
                
                object reader = (db as IJobScheduler).ScheduleJob(sql as string, null);
                try
                {
                    // The reader is rechecked on every pass, so a non-DataResult result yields no
                    // items.
                    while (reader is DataResult && (reader as DataResult).Read())
                    {
                        string name = EdiHelpers.FormatAsString<object>(
                            (reader as DataResult).GetValue(0), 'ί', 1001);

                        object val = (reader as DataResult).GetValue(1);

                        // Unlike the delete operation, this does not stop at the first match, so
                        // every trustedip row is emitted.
                        if (!FileUtils.IsNullOrEmpty(name) && name.ToLower() == "trustedip")
                        {
                            if (val != null)
                            {
                                object ips = FileUtils.SplitByString(
                                    EdiHelpers.FormatAsString<object>(val, 'Ȅ', 578),
                                    true, ",");

                                if (ips is string[] && (ips as string[]).Length > 0)
                                {
                                    for (int j = 0; j < (ips as string[]).Length; j++)
                                    {
                                        cx.SetOutput("ipaddress", (ips as string[])[j]);
                                        cx.PushItem();
                                    }
                                }
                            }
                        }

                    }//end while

                }
                finally
                {
                    // This checks for null, not type; a non-DataResult reader would make the cast
                    // null and throw on Close.
                    if (reader != null)
                        (reader as DataResult).Close();

                }


            }
            catch (Exception e)
            {
                throw new RSBException("getAllowedIPs", ProtocolException.GetMessage(e));
            }
            finally
            {
                (db as IJobScheduler).Resume();
            }
        }//Exe

        public string Info()
        {
            string info = "<rsb:info desc='Gets the IPs.'>" +
                               "<output name='ipaddress' description='The IP address.'/>" +
                               "</rsb:info>";

            return info;

        }
    }

}
