/*
 * Adapts the provider's ExcelCommand to the Reporting Services IDbCommand interface. The
 * constructor takes the wrapped command, and most members forward to it, with Utilities converting
 * command types and behaviors between the two frameworks. ExecuteReader wraps the provider's
 * reader in ExcelReader, and Parameters wraps the provider's parameters in
 * ExcelParameterCollection. Transactions are not supported, and Dispose disposes the wrapped
 * command, so the wrapper owns it once built.
 */
using System;
using Microsoft.ReportingServices.DataProcessing;
using System.Data.RSSBus.Excel;

namespace MelmeTro.SSRS
{
    public partial class ExcelCommand : IDbCommand
    {
        /// <summary>
        /// The command must not be null, because the members use it without checking.
        /// </summary>
        public ExcelCommand(System.Data.RSSBus.Excel.ExcelCommand command)
        {
            m_command = null;
            m_command = command;
        }


        #region IDbCommand Members

        public void Cancel()
        {
            m_command.Cancel();
        }

        public string CommandText
        {
            get
            {
                string val = m_command.CommandText;
                return val;
            }
            set
            {
                m_command.CommandText = value;
            }
        }

        public int CommandTimeout
        {
            get
            {
                int val = 0;
                return val;
            }
            set
            {
                ;
            }
        }

        public CommandType CommandType
        {
            get
            {
                CommandType val = Utilities.ConvertToReportCommandType(m_command.CommandType);
                return val;
            }
            set
            {
                // Only CommandType.Text is accepted; any other value, TableDirect included, throws
                // before the wrapped command is changed.
                if (value != CommandType.Text)
                    throw new Exception("This connection support CommandType.Text only.");
                m_command.CommandType = Utilities.ConvertToDataCommandType(value);
            }
        }

        public IDataParameter CreateParameter()
        {
            // The new parameter is not attached to this command; its name and value reach the
            // command only when it is passed to Parameters.Add, which copies them.
            IDataParameter param = new ExcelParameter();
            return param;
        }

        public IDataReader ExecuteReader(CommandBehavior behavior)
        {
            // The report behavior is converted to the provider's CommandBehavior before execution,
            // and the provider reader is wrapped so the caller sees the report IDataReader
            // interface.
            IDataReader rdr = new ExcelReader(m_command.ExecuteExcelReaderBehavior(Utilities.ConvertToDataCommandBehavior(behavior)));
            return rdr;
        }

        /// <summary>
        /// Each read builds a new copy of the provider's parameters; a parameter added to it is
        /// added to the command's too.
        /// </summary>
        public IDataParameterCollection Parameters
        {
            get
            {
                IDataParameterCollection col = new ExcelParameterCollection(m_command.GetParameters());
                return col;
            }
        }

        public IDbTransaction Transaction
        {
            get
            {
                // Both accessors throw NotSupportedException, so report code must run without a
                // transaction.
                throw new NotSupportedException("Transactions not supported");
            }
            set
            {
                throw new NotSupportedException("Transactions not supported");
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Disposes the provider command given to the constructor, so that command must not be
            // used elsewhere afterwards.
            m_command.Dispose();
        }

        #endregion
    }
}
