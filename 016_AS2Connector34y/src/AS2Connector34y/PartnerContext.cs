using System;
using MelmeTro;

namespace AS2Connector34y {

    /// <summary>
    /// PartnerContext and DeletePartnerOperation of SqliteQueryBuilder.cs, with the members the profile
    /// operations use. That file stays out: its WorkerPool, SettingsMatcher and PartnerContext.Pair use
    /// names that stand in no file (ThreadStarter, QueueAdder, IntegerEncoder, As2connectorOps.AppLock).
    /// </summary>
    public class PartnerContext {
        public void SetDataDirectory(string a) {
            this.DataDirectory = a;
        }
        public string DataDirectory = "";
    }

    public class DeletePartnerOperation : PartnerContext, RSBOperation {

        public string Info() {
return "<rsb:info desc='Delete specified trading partner'><ns prefix='a2p' name='http://www.vendor.example/ns?As2profileOps/v1/'/>"+
"<input name='datadir' source='tp_datadir' desc='Directory where the trading partner data is stored' default=''/>"+
"<input name='conn' desc='The connection string' />"+
"<input name='app' desc='The app name of settings.' req='true'/>"+
"<input name='orgname' desc='The organization Name.' required='true'/>"+
"<input name='dbonly' desc='Only delete the partner from the database.' />"+
"<output name='success' desc='If true is success. Otherwise false.'/>"+
"</rsb:info>";
        }
        /// <summary>
        /// When DataDirectory was never set, it is resolved from the "datadir" input mapped to a
        /// physical path.
        /// </summary>
        public void Exec(RSBContext a) {try {
                if(DataDirectory == null || DataDirectory.Length==0) {DataDirectory=a.MapPath(a.GetInput("datadir"));}
string orgName=(string)(a.GetInput("orgname"));string app=(string)(a.GetInput("app"));string conn=(string)(a.GetInput("conn"));string provider=(string)(a.GetInput("provider"));
RSBItem item=(RSBItem)a.CreateItem();
item.SetAttr("paramname","group",0);
// Single quotes in the name are doubled before it is bound as @group, as PartnerConfigOperation stores it.
item.SetAttr("paramvalue",orgName.Replace("'", "''"),0);
item.SetAttr("paramname","app",1);
item.SetAttr("paramvalue",app.Replace("'", "''"),1);
// Properties are deleted before their groups because this statement finds its rows through
// cdata_groups; reversing the two would leave the properties orphaned.
string sqlText ="DELETE FROM cdata_properties WHERE group_id IN (SELECT cdata_groups.id AS group_id FROM cdata_groups, cdata_apps WHERE cdata_groups.group_name=@group AND cdata_apps.app_name=@app AND cdata_groups.app_id=cdata_apps.id)";
QuadeRix.SqliteOperations.QueryRowsWithParent(a,provider,conn,sqlText,"",item);
sqlText = "DELETE FROM cdata_groups WHERE group_name=@group AND app_id=(SELECT cdata_apps.id FROM cdata_apps WHERE cdata_apps.app_name=@app)";
QuadeRix.SqliteOperations.QueryRowsWithParent(a,provider,conn,sqlText,"",item);
object dbonly =a.GetInput("dbonly");
// Profile data is removed unless dbonly is non-empty and something other than "false",
// case-insensitive; note "success" is set only on this branch.
if(QuadeRix.FileUtils.IsNullOrEmpty((string)dbonly) || QuadeRix.FileUtils.EqualsIgnoreCase((string) dbonly, "false"))
{
QuadeRix.SecureStoreClient t2p = new QuadeRix.SecureStoreClient();
t2p.SetLabel(DataDirectory);
t2p.SetStoreFromPath((string)orgName);
a.SetOutput("success","True");
}
}catch(Exception ex){a.SetOutput("success","False");throw MiscHelpers.CreateProtocolException("DeletePartner",QuadeRix.FileUtils.ExceptionMessage(ex));}finally{a.PushItem();}
        }
    }

}
