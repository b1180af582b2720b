/*
 * Checks that a database can be reached. It first confirms that the configured ADO.NET provider
 * can create a connection. It then opens a SqliteConnector with the caller's inputs and, for
 * providers whose name starts with system.data.cdata, also calls the connection's own
 * TestConnection method by reflection. Each failure surfaces as a BusException or an RSBException.
 */
using QuadeRix;
using System;
using MelmeTro;
using System.Data;
using System.Data.Common;
using System.Reflection;


namespace MelmeTro.DbOps
{
	public class TestConnection : DbOperationBase, RSBOperation
	{
		
		///<summary>RSB callback, returns a description of this operation.</summary>
		public string Info()
		{
			string sInfo = "<rsb:info desc='Test connection'>" + BuildDriverInputs("db", "", true, true, true) + "</rsb:info>";
			return(sInfo);
		}

		
		///<summary>RSB callback, execute the test connection operation.</summary>
		/// <param name='context'> RSB context object.</param>
		 public void Exec(RSBContext context)
		 {
		 	//first, try loading the provider from any assemblies
		 	try
		 	{
		 		// The provider check runs before any credentials are used, so a missing driver
		 		// gets its own message rather than a generic connect error.
		 		DbConnection probe = new ConnectionFactory(GetProvider(context)).CreateConnection();
		 		probe.Close();
		 	} 
 			catch(Exception)
		    	{
		    		throw new BusException("Unable to load ADO.NET provider " + GetProvider(context) + " to connect to database.  Make sure this driver is installed on your machine.  See the help section for more details.");		    		
		    	}
		    	
		    	DbConnection conn = null;
		    	string provider = GetProvider(context);

 			try
			{
				try
				{
					DbConnectorBase con = new SqliteConnector();
					con.SetServer(provider);
					con.SetDatabase(context.GetInput("conn"));
					con.SetUser(context.GetInput("user"));
					con.SetPassword(context.GetInput("password"));
					con.Open();

					// ToLower makes the prefix match case-insensitive, and IndexOf returning 0
					// means the name starts with the prefix.
					if (!FileUtils.IsNullOrEmpty(provider) && provider.ToLower().IndexOf("system.data.cdata") == 0)
					{
						conn = (DbConnection)con.GetConnection();
						if (conn != null)
						{
							try
							{
								MethodInfo method = conn.GetType().GetMethod("TestConnection");
								if (method != null)
								{
									object[] args = {};
									method.Invoke(conn, args);
								}
							} 
							catch(TargetInvocationException reflecterr)
							{
								// With no inner exception, the reflective call is treated as a
								// pass. This RSBException is itself caught by the enclosing catch
								// and rewrapped with its message.
								if (reflecterr.InnerException != null)
									throw(new RSBException("Test Connection :", reflecterr.InnerException.Message));
							} 
						}				
					}
				}
				catch(Exception callErr)
				{
					throw(new RSBException("Test Connection : ", callErr.Message));
				}
			}
		    	finally
		    	{
					// conn is assigned only in the cdata branch, so otherwise nothing is closed
					// here; the is-check also covers null.
					if (conn is DbConnection)
					{
						if (conn.State != ConnectionState.Closed)
							conn.Close();
					}

		    	}
		 }
		
	}
	
}
