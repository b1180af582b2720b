using System.Xml.XPath;

using System.Web.Configuration;

using QuadeRix;


namespace MelmeTro.AppOps
{
    /// <summary>
    /// Deletes one connection, matched by name, from the Connections section of app_settings.
    /// </summary>
    public class DeleteConnection : RSBOperation
    {

        public void Exec( RSBContext cx )
        {
            // The parameter is built before the pause, so only the DELETE itself runs between
            // Pause and Resume.
            object dbh = DbHelper.CreateStore(cx);
            
            //Delete Connection
            object parameter = new ListWrapper<ScriptParameter>();
            (parameter as ListWrapper<ScriptParameter>).Add(new ScriptParameter("name", cx.GetInput("name")));

            try
            {
                (dbh as IJobScheduler).Pause();

                (dbh as IJobScheduler).ScheduleTask("DELETE FROM app_settings WHERE section = 'Connections' and name=@name", parameter as ListWrapper<ScriptParameter>);

            } finally {

                (dbh as IJobScheduler).Resume();
            }

        }
        public string Info()
        {
            string info = "<rsb:info desc='Deletes the data connections." +
                               "'><input name='name' description='The name of the data connection" +
                               "' required='true'/></rsb:info>";

            return info;

        }
    }
}
