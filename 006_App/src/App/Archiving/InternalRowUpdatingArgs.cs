namespace App.Archiving {
	using System.Data;
  using System.Data.Common;
  using System.Security.Permissions;

  /// <summary>
  /// Provides data for the RowUpdating event. This cannot be inherited.
  /// </summary>
  sealed internal class InternalRowUpdatingArgs : RowUpdatingEventArgs {
    /// <summary>
    /// Exposes the protected base constructor for use by the provider's data adapter.
    /// </summary>
    public InternalRowUpdatingArgs(DataRow row, IDbCommand command, StatementType statementType, DataTableMapping tableMapping) : base(row, command, statementType, tableMapping) {}
  }
}
