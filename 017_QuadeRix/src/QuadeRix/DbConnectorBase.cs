using MelmeTro;

namespace QuadeRix
{    
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Reflection;

    internal sealed class DbConstants
    {        
        public const string DbTagName = "db";        
        public const string EmptyText = "";       
        public const string BlobTagName = "dbblob";        
        public const string DbSourceTag = "db";        
        public const string DbOpsTag = "DbOps";        
        public const string StringTypeName = "String";        
        public const string StringTypeLabel = "String";       
        public const int UnlimitedRows = -1;        
        public const int ParameterBufferSize = 8;        
        public const string EmptyFormat = "";        
        public const string DateTimeFormat = "yyyy-MM-dd HH':'mm':'ss.fff";       
        public const string DateFormat = "yyyy-MM-dd"; 
        
        public const string TimeFormat = "HH':'mm':'ss";       
        public const int ReturnAuto = 0;        
        public const int ReturnYes = 1;        
        public const int ReturnNo = 2;        
    }

    internal abstract class DbConnectorBase : IConnectionSettings
    {
        private int port;   
        
        private string user;
        
        private string password;
        
        public abstract DbCommandBase CreateCommand();
     
        protected IDbConnection Connection = null;      
        
        private SelectionParameter.StringPair serverAndDatabase = new SelectionParameter.StringPair();
     
        public DbConnectorBase()
        {
            port = 0;
        }
       
        public string GetServer()
        {
            return (string)serverAndDatabase.Left;
        }

        public void SetServer(string server)
        {
            serverAndDatabase.Left = server;
        }

        public string GetDatabase()
        {
            return (string)serverAndDatabase.Right;
        }

        public void SetDatabase(string database)
        {
            serverAndDatabase.Right = database;
        }

        public string GetUser()
        {
            return user;
        }

        public void SetUser(string value)
        {
            user = value;
        }        

        public string GetPassword()
        {
            return password;
        }

        public void SetPassword(string value)
        {
            password = value;
        }

        public int GetPort()
        {
            return port;
        }

        public void SetPort(int value)
        {
            port = value;
        }

        public string GetSchema()
        {
            if (Connection != null)
                return Connection.Database;
            else
                return null;
        }
       
        public virtual void Open()
        {
        }
       
        public void Close()
        {
            if (Connection != null)
            {
                Connection.Close();
                Connection = null;
            }
            port = 0;
        }
      
        public IDbConnection GetConnection()
        {
            return Connection;
        }
     
        public void SetInnerConnection(IDbConnection conn)
        {
            if (Connection != null)
            {
                throw new RSBException("setInnerConnection", "A existing inner connection is used already.");
            }
            Connection = conn;
        }

        internal sealed class RequestState
        {
            internal RandomAccessFile Context;

            internal byte[] Payload;

            internal int Length;

            internal StreamWrapper Options;

            internal long Timestamp;
        }
        
        internal static int ScanCertificateExtensions(nint context, int key, int check) { return nsoftware.Sys.Internal.Public.CertLib.GetExtensionCount(context); }
    }
    
    internal sealed class SqliteConnector : DbConnectorBase
    {
        
        private MacData.MacState state;
       
        public override DbCommandBase CreateCommand()
        {
            return new ProviderCommand(this);
        }
        
        protected string BuildConnectionString()
        {
            string dataSource = NormalizeDataSource();
            string uid = GetUser();
            string pwd = GetPassword();


            string conn = dataSource;
            if (!String.IsNullOrEmpty(uid))
                conn = String.Format(Connection is System.Data.Odbc.OdbcConnection ? "{0};UID={1};PWD={2};" : "{0};User ID={1};Password={2};", dataSource, uid, pwd); // ODBC drivers read UID and PWD
            
            return conn;
        }
        
        public override void Open()
        {
            ConnectionFactory provider = new ConnectionFactory(GetServer());
            Connection = provider.CreateConnection();
            state.Count = provider.GetState();
            Connection.ConnectionString = BuildConnectionString();
            Connection.Open();
            SetPort(1);
        }
       
        public string NormalizeDataSource()
        {
            string newConn = GetDatabase();

            if (TransferEventsBase.EncodeValue<string>(GetServer(), 'ɉ', 594) == "system.data.sqlite" && state.Count == 1)
            {

                //Data Source
                string target = "data source=";
                int pos = ConnectionHandlerBase2.FindTextIndex<string, string>(TransferEventsBase.EncodeValue<string>(newConn, '\u0312', 777), target, 94, 54);

                if (pos >= 0)
                {
                    int nTernSlash = EventSinkBase6.FindIndexOf<string, string>(newConn, ";", pos, 260, 'ż');

                    if (nTernSlash < 0)
                    {
                        nTernSlash = EncodeStream.GetStringLength<string>(newConn, 932, 915);
                    }

                    pos = pos + EncodeStream.GetStringLength<string>(target, 748, 731);
                    newConn = "uri=file://" + newConn.Substring(pos, nTernSlash - pos);
                }
            }
            return newConn;
        }
       
        public SqliteConnector()
        {
            state = new MacData.MacState();
            int count = 0;
            state.Count = count;
        }

    	internal static void CloseSocket(System.Net.Sockets.Socket socket, int key1, int key2)
    	{
    		socket.Close();
    	}
    }

    /// <summary>
    /// Creates connections and parameters for an ADO.NET provider.
    /// </summary>
    public class ConnectionFactory
    {
        
        private int state;
       
        private DbColumn.ProviderHolder provider;
       
        public ConnectionFactory(string prodName)
        {
            provider = new DbColumn.ProviderHolder();
            provider.ProviderFactory = null;
            provider.ProviderName = "";
            provider.ProviderName = prodName;
            state = 0;
        }
       
        public DbConnection CreateConnection()
        {
            IDbConnection conn = null;
            try
            {
                LoadFactory();				// sets the instance provider
                
                if (TransferEventsBase.EncodeValue<string>(provider.ProviderName, 'φ', 989) == "system.data.sqlite")
                {
                    Assembly assembly = EntityTypeReference.LoadAssembly<string>("System.Data.SQLite", 727, 747) as Assembly;
                    Type connectionType =
                        (Type)MelmeTro.Formatters.toabsolutepath.FindType<Assembly, string>(assembly, "System.Data.SQLite.SQLiteConnection", 242, '\u009C');
                    try
                    {
                        conn = (DbConnection)MelmeTro.Formatters.pathmakerelative.CreateFormatterInstance<Type>(connectionType, new object[] { "", true }, 480, 507);
                    }
                    catch (System.Exception)
                    {
                        conn = (DbConnection)FileStreamService.CreateInstance<Type>(connectionType, 234, 204);
                    }
                }
                else
                {
                    conn = ExactFunction.OpenConnection<DbProviderFactory>(provider.ProviderFactory, '\u001C', '/');
                }
                if (conn == null)
                {
                    throw new System.Exception(TransferPump.ReplaceText<string, string, string>("Unable to create connection for provider \"", provider.ProviderName, "\".", '˜', '˗'));
                }
                state = 2;
            }
            catch (System.Exception ex)
            {
                if (TransferEventsBase.EncodeValue<string>(provider.ProviderName, '\u031A', 769).Equals("system.data.sqlite"))
                {
                    state = 1;
                    return new Community.CsharpSqlite.SQLiteClient.SqliteConnection();
                }
                else
                    throw ex;
            }
            
            return (DbConnection)conn;
        }
       
        public int GetState()
        {
            return state;
        }
       
        public void AddParameter(IDbCommand command, TypedValue param, int port)
        {
            if (command != null)
            {

                System.Data.DbType dbType = System.Data.DbType.String;
                System.Object val = null;

                switch (param.GetSize())
                {
                    case 1:		// string
                        dbType = DbType.String;
                        val = param.AsString();
                        break;
                    case 2:	// int
                        dbType = DbType.Int32;
                        val = param.AsInteger();
                        break;
                    case 14:	// bigint
                        dbType = DbType.Int64;
                        val = param.AsLong();
                        break;
                    case 3:		// float
                        dbType = DbType.Double;
                        val = param.AsDouble();
                        break;
                    case 5:		// datetime
                        dbType = DbType.DateTime;
                        val = param.AsDateTime(DbConstants.DateTimeFormat);
                        break;
                    case 8:	// date
                        dbType = DbType.Date;
                        val = param.AsDateTime(DbConstants.DateFormat);
                        break;
                    case 9:	// time
                        dbType = DbType.Time;
                        val = param.AsDateTime(DbConstants.TimeFormat);
                        break;
                    case 4:
                    case 6:
                    case 7:
                    default:
                        break;
                }

                System.Data.Common.DbParameter dbParam = CreateParameter(param.GetName());
                dbParam.DbType = dbType;
                dbParam.Direction = (System.Data.ParameterDirection)param.GetKind();

                if (dbParam.Direction == ParameterDirection.Input)
                    dbParam.Value = val;

                if (dbParam.Value == null)
                    dbParam.Value = DBNull.Value;

                if (param.GetOrdinal() > 0)
                    dbParam.Size = param.GetOrdinal();

                command.Parameters.Add(dbParam);
            }
            
        }

        private void LoadFactory()
        {
            if (TransferEventsBase.EncodeValue<string>(provider.ProviderName, '\u0328', 819) == "system.data.sqlite")
            {
                Assembly assembly = EntityTypeReference.LoadAssembly<string>("System.Data.SQLite", 615, 603) as Assembly;
                Type type = (Type)MelmeTro.Formatters.toabsolutepath.FindType<Assembly, string>(assembly, "System.Data.SQLite.SQLiteFactory", 768, '\u036E');
                provider.ProviderFactory = (DbProviderFactory)FileStreamService.CreateInstance<Type>(type, 512, 550);
            }
            else
                provider.ProviderFactory = (DbProviderFactory)ProviderFactoryLoader.GetFactory<string>(provider.ProviderName, 416, 454);
            if (provider.ProviderFactory == null)
            {
                throw new System.Exception("Unable to create instance of provider \"" + provider.ProviderName + "\".");
            }
        }
       
        private System.Data.Common.DbParameter CreateParameter(string name)
        {
            IDataParameter param = null;
            try
            {
                if (provider.ProviderFactory == null)
                    LoadFactory();
                param = XPathNode.CreateDbParameter<DbProviderFactory>(provider.ProviderFactory, '\u0097', 'ï');
                MelmeTro.help.mft.pg_RSBtry_rst.BindParameter<string, DbParameter>((DbParameter)param, name, 590, 'ɼ');
            }
            catch (System.Exception e)
            {
                if (TransferEventsBase.EncodeValue<string>(provider.ProviderName, 'Ĥ', 319) == "system.data.sqlite")
                {
                    param = new Community.CsharpSqlite.SQLiteClient.SqliteParameter();
                    param.ParameterName = '@' + name;
                    return (System.Data.Common.DbParameter)param;
                }
                else
                    throw e;
            }
            return (System.Data.Common.DbParameter)param;
        }

        internal sealed class ConnectionBuffer
        {
            internal bool Flag;
            internal string Label;
            internal byte[] Salt;
            internal byte[] Bytes;
        }
    }
}
