/*
 * Defines two sealed subclasses of ConnectorException2 that add no members; their only code passes
 * an int, a string and optionally an Exception straight to the base constructors.
 */
using System;
using MelmeTro;
namespace AS2Connector34y
{
    #region Class ErrorDescriber

    sealed class ErrorDescriber : ConnectorException2
    {
        #region ErrorDescriber Constructors

        internal ErrorDescriber(int a, string b) : base(a, b) { }
        /// <summary>
        /// Here the Exception comes first, followed by the int b and string d, all passed on
        /// unchanged.
        /// </summary>
        internal ErrorDescriber(Exception a, int b, string d) : base(a, b, d) { }

        #endregion
    }

    #endregion

    #region Class ConnectorException

    /// <summary>
    /// Has the same constructors as ErrorDescriber; the two differ only in type.
    /// </summary>
    sealed class ConnectorException : ConnectorException2
    {
        #region ConnectorException Constructors

        internal ConnectorException(int a, string b) : base(a, b) { }
        internal ConnectorException(Exception a, int b, string d) : base(a, b, d) { }

        #endregion
    }

    #endregion
}
