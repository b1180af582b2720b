/*
 * Adapts the provider's ExcelDataReader to the Reporting Services IDataReader interface. Each
 * member forwards to the wrapped reader, so field indexes, names and the result of Read mean
 * exactly what they mean in the provider.
 */
using System;
using Microsoft.ReportingServices.DataProcessing;
using System.Data.RSSBus.Excel;

namespace MelmeTro.SSRS
{
    public class ExcelReader : IDataReader
    {
        private ExcelDataReader m_reader = null;

        public ExcelReader(ExcelDataReader reader)
        {
            m_reader = reader;
        }

        #region IDataReader Members

        public int FieldCount
        {
            get
            {
                int val = m_reader.FieldCount;
                return val;
            }
        }

        public Type GetFieldType(int fieldIndex)
        {
            Type val = m_reader.GetFieldType(fieldIndex);
            return val;
        }

        public string GetName(int fieldIndex)
        {
            string val = m_reader.GetName(fieldIndex);
            return val;
        }

        public int GetOrdinal(string fieldName)
        {
            int val = m_reader.GetOrdinal(fieldName);
            return val;
        }

        public object GetValue(int fieldIndex)
        {
            object val = m_reader.GetValue(fieldIndex);
            return val;
        }

        public bool Read()
        {
            bool val = m_reader.Read();
            return val;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Disposing the wrapper disposes the provider reader, so whoever calls
            // ExcelCommand.ExecuteReader owns both.
            m_reader.Dispose();
        }

        #endregion

    }
}
