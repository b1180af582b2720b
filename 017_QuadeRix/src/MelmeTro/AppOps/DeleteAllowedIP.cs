using System;
using MelmeTro;
using MelmeTro.src;
using System.Text;
using QuadeRix;

namespace MelmeTro.AppOps
{
    /// <summary>
    /// Removes one address from the comma-separated "trustedip" value in the Application section of
    /// app_settings.
    /// </summary>
    public class DeleteAllowedIP : RSBOperation
    {
        internal sealed class AllowedIpState {
            internal QuadeRix.StreamWrapper Client;
            internal long Ticks;
        }
        public void Exec( RSBContext cx )
        {
            // The store is paused for the read-modify-write and resumed in the finally block, even
            // when an error occurs.
            object db = DbHelper.CreateStore(cx);

            try
            {
                (db as IJobScheduler).Pause();

                object input_ip = cx.GetInput("ipaddress");

                string appsettings_value = null;

                //Get IP setting from app setting
                object reader = (db as IJobScheduler).ScheduleJob("SELECT name, value FROM app_settings where section = 'Application'", null);
                try
                {
                    if (reader is DataResult)
                    {
                        while (reader is DataResult && (reader as DataResult).Read())
                        {
                            string name = EdiHelpers.FormatAsString<object>((reader as DataResult).GetValue(0), 'æ', 160);
                            object val = (reader as DataResult).GetValue(1);

                            // The setting name is matched case-insensitively, and only the first
                            // non-null trustedip value is used.
                            if (!FileUtils.IsNullOrEmpty(name) && name.ToLower() == "trustedip")
                            {
                                if (val != null)
                                {
                                    appsettings_value = EdiHelpers.FormatAsString<object>(val, 'Ś', 284); break;
                                }
                            }

                        }

                    }//End if
                }
                finally
                {
                    if( reader is DataResult)
                        (reader as DataResult).Close();
                }

                // If the setting is missing or empty, new_ip stays null and the UPDATE writes
                // null.
                string new_ip = null;

                if (!FileUtils.IsNullOrEmpty(appsettings_value))
                {
                    new_ip = RemoveIp(appsettings_value, input_ip as string);
                }

                //Update Ip for this new user
                string sql = "UPDATE app_settings SET section='Application', value=@value WHERE name=@name";
                var parameter = new ListWrapper<ScriptParameter>();
                parameter.Add(new ScriptParameter("value", new_ip as string));
                parameter.Add(new ScriptParameter("name", "trustedip"));

                (db as IJobScheduler).ScheduleTask(sql as string, parameter as ListWrapper<ScriptParameter>);

            }
            catch (Exception e)
            {
                throw new RSBException("DeleteIPs", ProtocolException.GetMessage(e));
            }
            finally
            {
                (db as IJobScheduler).Resume();
            }

        }//Exe

        /// <summary>
        /// Rebuilds the list without any entry equal to new_ip, comparing by exact, case-sensitive
        /// string match.
        /// </summary>
        private string RemoveIp(string ips, string new_ip)
        {
            StringBuilder sb = new StringBuilder();
            object array = FileUtils.SplitByString(ips, true, ",");
            int count = 0;

            // If the split yields no array or an empty array, the result is an empty string.
            if (array is string[] && (array as string[]).Length > 0)
            {
                if ((array as string[]).Length == 1)
                {
                    if ((array as string[])[0] != new_ip)
                    {
                        // A single surviving entry is returned as the original string, not the
                        // split token.
                        sb.Append(ips);
                    }
                }
                else
                {


                    // Removes every occurrence, not just the first, for example "a,b,a" minus "a"
                    // gives "b".
                    for (int i = 0; i < (array as string[]).Length; i++)
                    {
                        if (new_ip != (array as string[])[i])
                        {
                            // The count check keeps commas only between kept entries, so the list
                            // never gets a leading comma.
                            if (count == 0)
                            {
                                sb.Append((array as string[])[i]);
                            }
                            else
                            {
                                sb.Append("," + (array as string[])[i]);
                            }
                            count++;
                        }
                    }

                }
            }


            return sb.ToString();
        }//End

        public string Info()
        {
            string info = "<rsb:info desc='Delete the IP address." +
                                    "'><input name='ipaddress' description='The IP address." +
                                    "' required='true'/></rsb:info>";

            return info;
        }
    }

}
