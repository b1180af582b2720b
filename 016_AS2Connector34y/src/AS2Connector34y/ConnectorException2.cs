/*
 * Defines the connector's exception type, which carries an integer fault code beside its message,
 * plus static helpers that read and trim exception messages. Wrapping another exception through
 * the one-argument constructor copies both code and message from it: a wrapped ConnectorException2
 * keeps its own, a SocketException lends its ErrorCode, and any other exception gets code 700 and
 * a "System error: " message. Constructors that receive an exception keep it as the inner
 * exception.
 */
namespace AS2Connector34y
{
    #region Using Directives
    using System;
    using System.Net.Sockets;
    #endregion

    internal class ConnectorException2 : Exception
    {
        #region Public Methods
        public static string GetMessage(Exception e)
        {
            string retval = e.Message;
            return retval;
        }


        /// <summary>
        /// Strips only space, tab, CR and LF from both ends, and only when trimExceptions is set;
        /// other whitespace stays. The two scans can meet, so an all-whitespace message becomes
        /// empty. Example: "  err\n" stops with start 2 and end 4, sliced from 2 to 5 into "err".
        /// </summary>
        public static string GetTrimmedMessage(Exception e, bool trimExceptions)
        {
            string outputVal = GetMessage(e);
            if (outputVal != null && trimExceptions)
            {
                int start_pos = 0;
                int end_pos = outputVal.Length - 1;
                while (start_pos <= end_pos)
                {
                    char c = outputVal[start_pos];
                    if (c != ' ' && c != '\t' && c != '\r' && c != '\n')
                    {
                        break;
                    }
                    start_pos++;
                }
                while (start_pos <= end_pos)
                {
                    char c = outputVal[end_pos];
                    if (c != ' ' && c != '\t' && c != '\r' && c != '\n')
                    {
                        break;
                    }
                    end_pos--;
                }
                if (start_pos > end_pos)
                {
                    outputVal = "";
                }
                else
                {
                    outputVal = CertificateCodec.SliceString(outputVal, start_pos, end_pos + 1);
                }
            }
            return outputVal;
        }
        #endregion

        #region Copy Methods
        /// <summary>
        /// Calls the virtual GetCode, so a subclass override decides the code a wrapping exception
        /// inherits. A null exception matches neither type test and falls to 700.
        /// </summary>
        private static int GetErrorCode(Exception ex)
        {
            int rtn;
            if (ex is ConnectorException2)
            {
                rtn = ((ConnectorException2)ex).GetCode();
            }
            else if (ex is SocketException)
            {
                rtn = ((SocketException)ex).ErrorCode;
            }
            else
            {
                rtn = 700;
            }

            return rtn;
        }

        /// <summary>
        /// The prefix only appears on messages taken from exceptions that are not
        /// ConnectorException2; those keep their own message through the virtual GetDescription.
        /// </summary>
        private static string GetErrorMessage(Exception ex)
        {
            string rtn;
            if (ex is ConnectorException2)
            {
                rtn = ((ConnectorException2)ex).GetDescription();
            }
            else
            {
                // Default case
                rtn = "System error: " + GetMessage(ex);
            }
            return rtn;
        }
        #endregion

        #region Constructors
        private int m_faultCode = 0;

        public ConnectorException2(Exception ex, int FaultCode, string Message) : base(Message, ex)
        {
            m_faultCode = FaultCode;
        }

        public ConnectorException2(int FaultCode, string Message) : this((Exception)null, FaultCode, Message)
        {
        }

        /// <summary>
        /// Message-only errors carry fault code 0 and no inner exception.
        /// </summary>
        public ConnectorException2(string Message) : this(0, Message)
        {
        }

        public ConnectorException2(Exception ex, string Message) : this(ex, GetErrorCode(ex), Message)
        {
        }

        /// <summary>
        /// Code and message are derived independently from the same exception; GetErrorCode runs in
        /// the next constructor in the chain.
        /// </summary>
        public ConnectorException2(Exception ex) : this(ex, GetErrorMessage(ex))
        {
        }
        #endregion

        #region Remote Methods
        /// <summary>
        /// Virtual so subclasses can change the code that GetErrorCode copies into wrapping
        /// exceptions.
        /// </summary>
        public virtual int GetCode()
        {
            int rtn = m_faultCode;
            return rtn;
        }

        public virtual string GetDescription()
        {
            string rtnException = this.Message;
            return rtnException;
        }
        #endregion
    }
}
