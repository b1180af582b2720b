/*
 * Gives connection events a base of empty virtual callbacks. A subclass overrides only the events
 * it needs and inherits no-op bodies for the rest, so raising any event on this base has no
 * effect.
 */
namespace QuadeRix
{
	/// <summary>
	/// Marked abstract although it declares no abstract members, so only a subclass can be
	/// instantiated.
	/// </summary>
	internal abstract class ConnectionEventHandler : IPageWriter
	{
		public virtual void OnMessage(string schemaName, int actionType, string actionText)
		{
		}
		public virtual void OnProgress(int actionType)
		{
		}
		public virtual void OnWarning(int recordCount, string rows)
		{
		}
		public virtual void OnColumnInfo(string storedProcedureName, string Parameters)
		{
		}
		public virtual void OnRowInserted(string tableName, string fieldName, string Parameters)
		{
		}
		public virtual void OnRowUpdated(string tableName, string fieldName, string Parameters)
		{
		}
		public virtual void OnFileTransfer(string sql, string primaryKeys, string foreignKeys, string subQueries, string subQueryPrimaryKeys, long recordsToPrefetch)
		{
		}
		public virtual void OnTableChanged(string sql, long prefetchRowCount, string primaryKeys, string foreignKeys, string subQueries, string subQueryPrimaryKeys, string prefetchRows, string pageLocation, string pageNumber)
		{
		}
		public virtual void OnSessionState(int recordCount, string rows)
		{
		}
		public virtual void OnBlockReceived(byte[] binaryAttachment, string binaryAttachmentMimeType, string modifiedRows, string innerTransmissions, bool[] moreInnerTransmissions)
		{
		}
		public virtual void OnDisconnect(string logText)
		{
		}
		public virtual void OnRetryAttempt(int errorCode)
		{
		}
		/// <summary>
		/// By default an error code or executeError passed here is ignored. A subclass must
		/// override this method for transfer failures to be noticed.
		/// </summary>
		public virtual void OnTransferStatus(int errorCode, long rowsAffected, int commandNodeId, string executeError)
		{
		}
	}
}
