/*
 * Query connector for the db tag whose connections are created as SqliteConnector instances and
 * can be read back as IDbConnection.
 */
using System.Data;
using MelmeTro;


namespace QuadeRix
{
    public class BusDbConnector : QueryBase
    {
    	
        /// Instantiate a non-activated db connection.
        public BusDbConnector(int connId):base(connId){
        	QueryText = "";
        }

        /// Create an object of the implementing class.
        protected internal override IConnectionSettings CreateConnection() 
        {
            return(new SqliteConnector());
        }

        public IDbConnection GetDbConnection()
        {
        	object j = GetConnection().GetConnection();
        	// The as-cast yields null when the underlying object is not an IDbConnection.
        	return(j as IDbConnection);
        }

        public void SetEnabled(bool def)
        {
        	command.SetShouldTranslate(def);
        }

        /// <summary>
        /// Turns auto-commit on and then releases the connection through the base class; nothing is
        /// returned.
        /// </summary>
        public void GetAutoCommit(){
            SetAutoCommit(true);
            base.ReleaseConnection();
        }
        
        public override string GetTag()
        {
            return "db";
        }
        
        public override string GetPrefix()
        {
        	return "dbblob";
        }
    }
}
