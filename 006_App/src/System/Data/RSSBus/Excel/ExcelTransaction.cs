using System.Data;
using System.Data.Common;

namespace System.Data.RSSBus.Excel
{
	/// <summary>
	/// Commit and rollback are delegated to the connection.
	/// </summary>
	public class ExcelTransaction : DbTransaction
	{
    ExcelConnection connection;

    /// <summary>
    /// Creates an instance of ExcelTransaction for given ExcelConnection
    /// object.
    /// </summary>
    /// <param name="connection">An ExcelConnection object for which the 
    ///       the transaction has to be created.</param>
    /// <remarks>Users should not create an instance of the ExcelTransaction
    /// class directly.  Rather they should use ExcelConnection.BeginTransaction
    /// method to get the ExcelTransaction object.</remarks>
    public ExcelTransaction(ExcelConnection connection)
    {
      this.connection = connection;
    }

    public override IsolationLevel IsolationLevel
    {
      get
      {
        return IsolationLevel.ReadCommitted;
      }
    }
    
    /// <summary>
    /// Commits the database transaction.
    /// </summary>
    public override void Commit()
    {
			if( connection != null)
				connection.CommitTransaction();
    }

    /// <summary>
    /// Rolls back a transaction from a pending state.
    /// </summary>
    public override void Rollback()
    {
			if( connection != null)
				connection.RollbackTransaction();
    }

    /// <summary>
    /// Gets the ExcelConnection object associated with the transaction, or 
    /// a null reference
    /// (Nothing in Visual Basic) if the transaction is no longer valid.
    /// </summary>
    protected override DbConnection DbConnection 
    {
			get{ 
				return connection;
			}
    }

    /// <summary>
    /// Gets the ExcelConnection object associated with the transaction, or 
    /// a null reference
    /// (Nothing in Visual Basic) if the transaction is no longer valid.
    /// </summary>
    public ExcelConnection Connection 
    {
			get{ 
				return connection;
			}
    }

    /// <summary>
    /// Disposing always calls Rollback, including after a Commit.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing) {
        if (null != Connection) {
          Rollback();
        }
      }
    }

	}
}
