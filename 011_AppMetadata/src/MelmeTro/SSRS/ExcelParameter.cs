/*
 * Adapts a provider ExcelParameter to the Reporting Services IDataParameter interface by keeping a
 * provider parameter of its own in nativeParameter and forwarding the name and value to it.
 */
using Microsoft.ReportingServices.DataProcessing;
using System.Data.RSSBus.Excel;

namespace MelmeTro.SSRS
{
    public class ExcelParameter : IDataParameter
    {
        /// <summary>
        /// Created with each wrapper; ExcelParameterCollection.Add puts this same object into the
        /// command's provider collection, so later changes made through that wrapper reach the
        /// command.
        /// </summary>
        internal System.Data.RSSBus.Excel.ExcelParameter nativeParameter = new System.Data.RSSBus.Excel.ExcelParameter();

        public ExcelParameter()
        {
        }

        public ExcelParameter(System.Data.RSSBus.Excel.ExcelParameter parameter)
        {
            // Copies the name and value into this wrapper's own provider parameter and does not
            // keep the one passed in, so renaming the wrapper leaves the original unchanged.
            this.ParameterName = parameter.ParameterName;
            this.Value = parameter.Value;
        }

        public ExcelParameter(string parameterName, object value)
        {
            this.ParameterName = parameterName;
            this.Value = value;
        }

        #region IDataParameter Members

        public string ParameterName
        {
            get
            {
                string val = nativeParameter.ParameterName;
                return val;
            }
            set
            {
                nativeParameter.ParameterName = value;
            }
        }

        public object Value
        {
            get
            {
                object val = nativeParameter.Value;
                return val;
            }
            set
            {
                nativeParameter.Value = value;
            }
        }

        #endregion
    }
}
