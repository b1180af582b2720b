using Microsoft.ReportingServices.DataProcessing;

namespace MelmeTro.SSRS
{
    // The SSRS classes' converters, copied from MelmeTro.SSRS.Utilities in
    // nsoftware/BribeNex/MelmeTro.SSRS2005.Excel.cs (a file of declarations built elsewhere, which stays
    // out), with the members they call; and the provider objects their partial classes wrap.
    public class Utilities
    {
        /// <summary>
        /// Converts between the ADO.NET and Reporting Services command types; only StoredProcedure,
        /// TableDirect and Text map, and any other value throws NotImplementedException.
        /// </summary>
        public static CommandType ConvertToReportCommandType(System.Data.CommandType commandType)
        {
            switch (commandType)
            {
                case System.Data.CommandType.StoredProcedure: return CommandType.StoredProcedure;
                case System.Data.CommandType.TableDirect: return CommandType.TableDirect;
                case System.Data.CommandType.Text: return CommandType.Text;
                default: throw new System.NotImplementedException();
            }
        }

        public static System.Data.CommandType ConvertToDataCommandType(CommandType commandType)
        {
            switch (commandType)
            {
                case CommandType.StoredProcedure: return System.Data.CommandType.StoredProcedure;
                case CommandType.TableDirect: return System.Data.CommandType.TableDirect;
                case CommandType.Text: return System.Data.CommandType.Text;
                default: throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Only SchemaOnly and SingleResult map back to ADO.NET; any other reporting behaviour
        /// throws NotImplementedException.
        /// </summary>
        public static System.Data.CommandBehavior ConvertToDataCommandBehavior(CommandBehavior behavior)
        {
            switch (behavior)
            {
                case CommandBehavior.SchemaOnly: return System.Data.CommandBehavior.SchemaOnly;
                case CommandBehavior.SingleResult: return System.Data.CommandBehavior.SingleResult;
                default: throw new System.NotImplementedException();
            }
        }
    }

    public partial class ExcelConnection
    {
        private System.Data.RSSBus.Excel.ExcelConnection m_connection;
    }

    public partial class ExcelCommand
    {
        private System.Data.RSSBus.Excel.ExcelCommand m_command;
    }
}
