using System;
using FormulaEngine;

namespace FormulaEngine
{
    /// <summary>
    /// Exception raised by the formula engine, carrying an error number.
    /// </summary>
    internal sealed class FormulaException : System.Exception
    {
        /// <summary>
        /// Stored but not exposed by any member of this class.
        /// </summary>
        private int errorNumber;

        public FormulaException(int errorNumber, string message)
            : base(message)
        {
            this.errorNumber = errorNumber;
        }
    }
}
