/*
 * Presents the provider's parameter collection to Reporting Services as an
 * IDataParameterCollection that supports only Add and enumeration.
 */
using System.Collections.Generic;
using Microsoft.ReportingServices.DataProcessing;
using System.Collections;
using System.Data.RSSBus.Excel;

namespace MelmeTro.SSRS
{
    /// <summary>
    /// Holds copies of parameters; a parameter added here is added to the provider collection it
    /// was built from too, so the command runs with it.
    /// </summary>
    public class ExcelParameterCollection : IDataParameterCollection
    {
        private List<ExcelParameter> m_collection = new System.Collections.Generic.List<ExcelParameter>();
        private System.Data.RSSBus.Excel.ExcelParameterCollection m_native;

        public ExcelParameterCollection(System.Data.RSSBus.Excel.ExcelParameterCollection collection)
        {
            // The wrapper list is filled only here, so parameters added straight to the provider
            // collection later do not show up when enumerating this object.
            m_native = collection;
            foreach (System.Data.RSSBus.Excel.ExcelParameter param in collection)
            {
                m_collection.Add(new ExcelParameter(param));
            }
        }

        #region IDataParameterCollection Members

        public int Add(IDataParameter parameter)
        {
            // The caller's parameter is copied by name and value, and the copy's own provider
            // parameter is the one that joins the command, so changing the caller's object
            // afterwards has no effect.
            m_collection.Add(new ExcelParameter(parameter.ParameterName, parameter.Value));
            m_native.Add(m_collection[m_collection.Count - 1].nativeParameter);
            // Returns the new index; for a collection built from two provider parameters, the
            // first Add returns 2.
            return m_collection.Count - 1;
        }

        #endregion

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            // Enumerates the wrappers, not the provider collection.
            IEnumerator collection = m_collection.GetEnumerator();
            return collection;
        }

        #endregion
    }
}
