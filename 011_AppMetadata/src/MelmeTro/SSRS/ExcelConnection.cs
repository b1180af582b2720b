/*
 * Adapts the provider's ExcelConnection to the Reporting Services connection interfaces, either
 * creating a new provider connection or wrapping one that is passed in. Credentials live in the
 * provider connection's Settings under the keys integratedsecurity, authscheme, user and password.
 * The provider signals an unsupported key with ArgumentException, which the properties here either
 * ignore or turn into InvalidOperationException. CreateCommand hands out ExcelCommand wrappers
 * over commands made by this same provider connection, and Connection exposes that provider
 * connection as a plain System.Data.IDbConnection.
 */
using System;
using Microsoft.ReportingServices.DataProcessing;
using System.Data.RSSBus.Excel;

namespace MelmeTro.SSRS
{
    public partial class ExcelConnection : IDbConnectionExtension, IDbConnectionWrapper
    {

        #region Public Methods and Properties

        public ExcelConnection()
        {
            m_connection = null;
            m_connection = new System.Data.RSSBus.Excel.ExcelConnection();
        }

        /// <summary>
        /// Wraps the given provider connection without copying it, so settings made here change
        /// that connection.
        /// </summary>
        public ExcelConnection(System.Data.RSSBus.Excel.ExcelConnection connection)
        {
            m_connection = null;
            m_connection = connection;
        }

        /// <summary>
        /// This parameter is not used in the ADO.NET Data Provider for Excel.
        /// </summary>
        public string Impersonate
        {
            set
            {
                throw new NotImplementedException("Impersonation is not supported in RSSBus SSRS Provider for Excel");
            }
        }

        public bool IntegratedSecurity
        {
            get
            {
                // Any exception while reading the setting yields false, not only
                // ArgumentException.
                try
                {
                    return Convert.ToBoolean(m_connection.Settings["integratedsecurity"]);
                }
                catch { return false; }
            }
            set
            {
                // enc records whether the provider accepted either setting; for example, if
                // integratedsecurity is rejected but authscheme is accepted, enc becomes true and
                // nothing is thrown.
                bool enc = false;
                try
                {
                    m_connection.Settings["integratedsecurity"] = value;
                    enc = true;
                }
                catch (ArgumentException)
                {
                    ;
                }

                try
                {
                    // NEGOTIATE is written only when integrated security is turned on; turning it
                    // off leaves authscheme as it was.
                    if (value)
                    {
                        m_connection.Settings["authscheme"] = "NEGOTIATE";
                        enc = true;
                    }
                }
                catch (ArgumentException)
                {
                    ;
                }

                // Throws only when enabling was asked for and neither key was accepted; disabling
                // never throws on a rejected key.
                if ((value) && (!enc))
                    throw new System.InvalidOperationException("Integrated Security is not supported in this provider.");
            }
        }

        public string UserName
        {
            get
            {
                try
                {
                    return Convert.ToString(m_connection.Settings["user"]);
                }
                catch(ArgumentException)
                {
                    // A key the provider rejects is reported as InvalidOperationException, the
                    // same way for reading and writing both user and password.
                    throw new System.InvalidOperationException("Username/Password based authentication is not supported in this provider.");
                }
            }
            set
            {
                try
                {
                    m_connection.Settings["user"] = value;
                }
                catch (ArgumentException)
                {
                    throw new System.InvalidOperationException("Username/Password based authentication is not supported in this provider.");
                }
            }
        }

        public string Password
        {
            get
            {
                try
                {
                    return Convert.ToString(m_connection.Settings["password"]);
                }
                catch (ArgumentException)
                {
                    throw new System.InvalidOperationException("Username/Password based authentication is not supported in this provider.");
                }
            }
            set
            {
                try
                {
                    m_connection.Settings["password"] = value;
                }
                catch (ArgumentException)
                {
                    throw new System.InvalidOperationException("Username/Password based authentication is not supported in this provider.");
                }
            }
        }

        #endregion

        #region IDbConnection Members

        public IDbTransaction BeginTransaction()
        {
            throw new NotImplementedException();
        }

        public void Close()
        {
            // Close is passed on only when the provider reports the Open state, so calling it
            // twice or before Open does not reach the provider.
            if (m_connection.State == System.Data.ConnectionState.Open)
                m_connection.Close();
        }

        public string ConnectionString
        {
            get
            {
                string val = m_connection.ConnectionString;
                return val;
            }
            set
            {
                m_connection.ConnectionString = value;
            }
        }

        public int ConnectionTimeout
        {
            get
            {
                int val = 0;
                return val;
            }
        }

        public IDbCommand CreateCommand()
        {
            // Each call asks the provider connection for a new command and wraps it; disposing the
            // wrapper disposes that command.
            IDbCommand cmd = new ExcelCommand(m_connection.CreateExcelCommand());
            return cmd;
        }

        public void Open()
        {
            m_connection.Open();
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            ;
        }

        #endregion

        #region IExtension Members

        public string LocalizedName
        {
            get
            {
                // A constant display name that does not depend on the connection's state.
                string name = "RSSBus Excel Report";
                return name;
            }
        }

        public void SetConfiguration(string configuration)
        {
            ;
        }

        #endregion

        #region IDbConnectionWrapper Members

        public System.Data.IDbConnection Connection
        {
            get
            {
                // Assigns the connection string to itself, sending the current value through the
                // provider's setter again before the provider connection is handed out as
                // System.Data.IDbConnection.
                m_connection.ConnectionString = m_connection.ConnectionString;
                System.Data.IDbConnection conn = (System.Data.IDbConnection)m_connection;
                return conn;
            }
        }

        #endregion


        
    }
}
