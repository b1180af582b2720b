/*
 * Opens a database connection for a subclass and creates its tables once per SetupState, which the
 * subclass supplies through GetState.
 */
using MelmeTro;

namespace QuadeRix {
	public abstract class DatabaseSetupBase
	{
		protected internal abstract SetupState GetState(RSBContext cx);

		protected internal abstract void CreateTables();

		public class SetupState
		{
			public string DatabaseFile = null;
			public bool NeedsInit = true;
			public bool IsSetUp = false; // table created or not
			public object Lock = new object();
			
			public SetupState(string tableName)
			{
				DatabaseFile = tableName;
			}
		}

		/// <summary>
		/// A secondary connection is tried first. Once that returns null, NeedsInit is cleared, so
		/// later calls go straight to the named connection for DatabaseFile. The IsSetUp check sits
		/// inside the lock, so concurrent callers create the tables only once.
		/// </summary>
		protected internal virtual void Initialize(RSBContext cx) 
		{
			SetupState box = GetState(cx);
			if(box.NeedsInit)
			{
				Database = DbHelper.OpenSecondaryConnection();
				if(null == Database)
				{
					box.NeedsInit = false;
				}
			}
			
			if(null == Database)
			{
				Database = DbHelper.OpenNamedConnection(cx, box.DatabaseFile);
			}
			Database.SetStartRow(-1L);

			lock(box.Lock)
			{
				if(!box.IsSetUp)
				{
					CreateTables();
					box.IsSetUp = true;
				}
			}
		}

		protected internal BusDbConnector Database = null;
	}
}
