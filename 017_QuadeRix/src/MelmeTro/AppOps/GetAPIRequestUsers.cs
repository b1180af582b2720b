using System;

namespace MelmeTro.AppOps
{
    using global::QuadeRix;
    using global::System.Data;
    using global::System.Collections;
    using global::System.Runtime.Serialization;

    /// <summary>
    /// Returns one row per user with that user's request count, largest first.
    /// </summary>
    public class GetAPIRequestUsers : DatabaseSchemaBuilder, RSBOperation
    {
        public void Exec(MelmeTro.RSBContext cx)
        {
            try
            {
                this.Initialize(cx);

                // The "count" alias is used as the sort key, so ties have no defined order.
                string query = "select user, count(*) as count FROM app_api_requests GROUP BY user ORDER BY count DESC";

                object reader = Database.Query(query as string);
                try
                {
                    // A null reader yields no rows; each value is converted to a string before
                    // output.
                    while (reader != null && (reader as DataResult).Read())
                    {
                        object user = EdiHelpers.FormatAsString<object>(
                            (reader as DataResult).GetValue(0), 'ϗ', 913);

                        object count = EdiHelpers.FormatAsString<object>(
                            (reader as DataResult).GetValue(1), 'Ĥ', 354);
                        
                        cx.SetOutput("user", user as string);
                        cx.SetOutput("count", count as string);
                        cx.PushItem();
                    }
                }
                finally
                {
                    if (reader is DataResult)
                        (reader as DataResult).Close();
                }

            }
            catch (System.Exception e)
            {
                throw new RSBException("GetAPIRequestUsers", ProtocolException.GetMessage(e));
            }
            finally
            {
                // Runs on every path, even after an exception.
                Database.GetAutoCommit();
            }


        }

        public string Info()
        {
            string info = "<rsb:info desc='Gets the users and count of API requests.'>" +
                                                "<output name='user' description='The user of API request.'/>" +
                                                "<output name='count' description='The count of an user accessing API.'/>" +
                                                "</rsb:info>";

            return info;
        }

    }

}
