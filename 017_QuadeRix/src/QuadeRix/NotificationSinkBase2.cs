/*
 * Supplies a base notification sink whose callbacks all do nothing, so derived classes override
 * only the events they need.
 */
namespace QuadeRix {
      /// <summary>
      /// Marked abstract though it has no abstract members, so it can only serve as a base; any
      /// callback a subclass leaves alone silently discards its arguments.
      /// </summary>
      internal abstract class NotificationSinkBase2 : IQueryWriter {
           public virtual void  OnLogEntry(string message, int level, string category) {
           }
           public virtual void  OnStateChanged(int state) {
           }
           public virtual void  OnErrorReceived(int code, string description) {
           }
           public virtual void  OnHeaderAdded(string name, string value) {
           }
           public virtual void  OnFieldUpdated(string table, string field, string value) {
           }
           public virtual void  OnRecordInserted(string table, string key, string values) {
           }
           public virtual void  OnQueryExecuted(string query, string table, string columns, string filter, string order, long rowCount) {
           }
           public virtual void  OnBatchCompleted(string batchId, long rowCount, string table, string operation, string status, string message, string source, string target, string details) {
           }
           public virtual void  OnWarningRaised(int code, string message) {
           }
           public virtual void  OnProgressChanged(int percent) {
           }
           /// <summary>
           /// Like every other callback here, the body ignores its arguments, so null strings or
           /// out-of-range numbers go unchecked unless an override validates them.
           /// </summary>
           public virtual void  OnTransferCompleted(int id, long bytes, int status, string message) {
           }
      }
}
