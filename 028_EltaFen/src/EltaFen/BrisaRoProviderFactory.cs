/*
 * Provides the ADO.NET provider factory for the BrisaRo types. The static constructor creates a
 * single instance while holding a lock on SyncRoot. Each Create method builds a new BrisaRo object
 * and converts it to the matching System.Data.Common base type.
 */
using System;
using System.Collections.Generic;

namespace EltaFen
{
	internal class BrisaRoProviderFactory : System.Data.Common.DbProviderFactory
	{
		public static BrisaRoProviderFactory Instance;
		public static object SyncRoot;

		private BrisaRoProviderFactory()
		{
		}

		/// <summary>
		/// Runs once before the type is first used. The lock is released in finally, so SyncRoot is
		/// freed even if the constructor throws.
		/// </summary>
		static BrisaRoProviderFactory()
		{
			Instance=null;
			SyncRoot=new object();
			object b;
			MelmeTro.FeedOps.Diff.LockObject<object>(b=SyncRoot,991,959);
			try{bool d=!(Instance==null);if(!d){Instance=new BrisaRoProviderFactory();}
			}finally{PushElement.ReleaseLock<object>(b,'Ì',161);}
		}

		public override bool CanCreateDataSourceEnumerator
		{
			get
			{
				bool b = false;
				return b;
			}
		}

		public override System.Data.Common.DbCommand CreateCommand()
		{
			System.Data.IDbCommand b = new AssemblyNames();
			// If the created object is not a DbCommand, the as conversion yields null instead of
			// throwing. The other as-based methods behave the same way.
			return b as System.Data.Common.DbCommand;
		}

		public override System.Data.Common.DbCommandBuilder CreateCommandBuilder()
		{
			System.ComponentModel.Component b = new BrisaRoCommandBuilder();
			return b as System.Data.Common.DbCommandBuilder;
		}

		public override System.Data.Common.DbConnection CreateConnection()
		{
			System.IDisposable b = new BrisaRoConnection();
			// A direct cast is used here, so a type mismatch throws InvalidCastException instead
			// of returning null.
			return (System.Data.Common.DbConnection)b;
		}

		public override System.Data.Common.DbDataAdapter CreateDataAdapter()
		{
			System.ICloneable b = new BrisaRoDataAdapter();
			return b as System.Data.Common.DbDataAdapter;
		}

		public override System.Data.Common.DbDataSourceEnumerator CreateDataSourceEnumerator()
		{
			object b = new BrisaRoDataSourceEnumerator();
			return b as System.Data.Common.DbDataSourceEnumerator;
		}

		public override System.Data.Common.DbParameter CreateParameter()
		{
			System.MarshalByRefObject b = new BrisaRoParameter();
			return b as System.Data.Common.DbParameter;
		}

		public override System.Data.Common.DbConnectionStringBuilder CreateConnectionStringBuilder()
		{
			System.Collections.ICollection b = new BrisaRoConnectionStringBuilder();
			return (System.Data.Common.DbConnectionStringBuilder)b;
		}
	}
}
