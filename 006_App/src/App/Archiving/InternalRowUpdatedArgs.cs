namespace App.Archiving {
	using System.Data;
  using System.Data.Common;
  using System.Security.Permissions;

  /// <summary>
  /// Provides data for the RowUpdated event. This cannot be inherited.
  /// </summary>
  sealed internal class InternalRowUpdatedArgs : RowUpdatedEventArgs {
    /// <summary>
    /// Exposes the protected base constructor for use by the provider's data adapter.
    /// </summary>
    public InternalRowUpdatedArgs(DataRow row, IDbCommand command, StatementType statementType, DataTableMapping tableMapping) : base(row, command, statementType, tableMapping) {}
	}
}
