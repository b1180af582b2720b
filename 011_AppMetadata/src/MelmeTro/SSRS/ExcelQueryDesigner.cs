/*
 * Supplies the report designer's query editor for this provider, built on VDTQueryDesigner. The
 * constructor declares text and table-direct commands as supported. InitializeQueryDesigner then
 * chooses the graphical query builder for text commands or the base class's stored-procedure
 * designer for table-direct ones. Both use the command, connection and service provider held in
 * inherited fields.
 */
using Microsoft.ReportingServices.QueryDesigners;
using Microsoft.ReportingServices.DataProcessing;
using Microsoft.DataWarehouse.Controls;
using System.Windows.Forms;

namespace MelmeTro.SSRS
{
    public class ExcelQueryDesigner : VDTQueryDesigner
    {

        public ExcelQueryDesigner()
        {
            CommandType rptCommandType = CommandType.Text;
            CommandType [] arr = { rptCommandType, CommandType.TableDirect };
            base.SupportedCommandTypes = arr;
        }

        public override bool InitializeQueryDesigner()
        {
            // With no command there is nothing to edit, so the designer reports failure and does
            // not initialize.
            if ((m_command == null))
                return false;

            CommandType rptCommandType = m_command.CommandType;
            if ((rptCommandType == Microsoft.ReportingServices.DataProcessing.CommandType.Text))
            {
                return initQueryBuilder();

            }
            else if ((rptCommandType == Microsoft.ReportingServices.DataProcessing.CommandType.TableDirect))
            {
                return base.InitializeStoredProcQueryDesigner();
            }

            // Any other command type is not handled and reports failure.
            return false;

        }


        private bool initQueryBuilder()
        {
            // The builder control receives the service provider, connection string, current
            // command text, timeout and the provider's invariant name before InitQueryBuilder
            // runs, so it opens on the saved query.
            QueryBuilderCtlWithToolBar ctlDesigner = this.QueryDesigner as QueryBuilderCtlWithToolBar;
            ctlDesigner.ServiceProvider = m_serviceProvider;
            ctlDesigner.ConnString = m_connection.ConnectionString;
            ctlDesigner.InitDml = m_command.CommandText;
            ctlDesigner.CommandTimeOut = m_command.CommandTimeout;
            ctlDesigner.ProviderInvariantName = "System.Data.RSSBus.Excel";

            if ((ctlDesigner.InitQueryBuilder()))
            {
                // The toolbar is created only after the builder has initialized, and it binds to
                // the builder's command target.
                m_ToolBar = new VDTToolBar(ctlDesigner.OleCommandTarget);
                return true;
            }
            else
            {
                return false;
            }
        }

    }
}
