namespace nsoftware.Sys.Internal.Public
{
    using System;

    public class NSSystemException : Exception
    {
        /// <summary>
        /// Chains to the two-argument form with no inner exception.
        /// </summary>
        public NSSystemException(string message) : this(null, message)
        {
        }

        public NSSystemException(Exception e, string message) : base(message, e)
        {
        }

        public string GetMessage()
        {
            return base.Message;
        }
    }
}
