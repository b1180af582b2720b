namespace DbOperations
{
    using System;
    using System.Resources;

    using MelmeTro;

    /// <summary>
    /// Raised when no parse step or layout accepts a date text.
    /// </summary>
    public class DateFormatException: MelmeTro.RSBException
    {
        /// <summary>
        /// Static, so one buffer is shared by all instances.
        /// </summary>
        internal static byte[] Buffer;

        #region Exception Constructors
        /// <summary>
        /// Create a RSBException with a message
        /// </summary>
		/// <param name="a">message</param>
		public DateFormatException(string a)
            : base("", a)
        {

        }

        /// <summary>
        /// Create a RSBException with a message
        /// </summary>
		public DateFormatException(System.Exception a)
            : base("", a.Message, a)
        {
        }
        #endregion
    }
}
