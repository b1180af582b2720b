/*
 * Base class for connection hosts. It holds the provider, data source, user and password set by
 * the caller, plus a numeric state that starts at 0 and is reset to 0 by Close. Subclasses supply
 * CreateCommand and override Open to create the IDbConnection kept in the protected connection
 * field, which GetConnection hands to commands.
 */
using System;
using System.Data;

namespace SqliteOpsx
{
    public abstract class DbConnectionBase : IConnectionHost
    {
        #region Members

        private int m_state;

        private String m_provider;

        private String m_datasource;

        private String m_userid;

        private String m_password;

        /// <summary>
        /// Null until a subclass Open assigns it, and null again after Close; while it is null,
        /// GetCurrentDatabase and GetConnection both return null.
        /// </summary>
        protected IDbConnection connection = null;

        #endregion

        #region Constructors

        public DbConnectionBase()
        {
            m_state = 0;
        }

        #endregion

        #region Abstract methods

        public abstract DbCommandBase CreateCommand();

        #endregion

        #region Public methods

        public String GetProvider()
        {
            return m_provider;
        }

        public void SetProvider(String value)
        {
            m_provider = value;
        }

        public String GetDataSource()
        {
            return m_datasource;
        }

        public void SetDataSource(String value)
        {
            m_datasource = value;
        }

        public String GetUserId()
        {
            return m_userid;
        }

        public void SetUserId(String value)
        {
            m_userid = value;
        }

        public String GetPassword()
        {
            return m_password;
        }

        public void SetPassword(String value)
        {
            m_password = value;
        }

        public int GetState()
        {
            return m_state;
        }

        public void SetState(int value)
        {
            m_state = value;
        }

        /// <summary>
        /// Gets the name of the current database, or null when not connected.
        /// </summary>
        public String GetCurrentDatabase()
        {
            if (connection != null)
            {
                return connection.Database;
            }

            return null;
        }

        /// <summary>
        /// Does nothing here, so the connection stays null unless a subclass overrides this.
        /// </summary>
        public virtual void Open()
        {
        }

        public void Close()
        {
            if (connection != null)
            {
                // Closing and then clearing the field means a second Close skips this block, and
                // the state is reset even when no connection was open.
                connection.Close();
                connection = null;
            }

            m_state = 0;
        }

        public IDbConnection GetConnection()
        {
            return connection;
        }

        #endregion

        internal static string[] SplitText(string text, char[] separators, int key1, int key2)
        {
            return text.Split(separators);
        }
    }
}
