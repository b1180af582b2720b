namespace DbOperations
{
	/// <summary>
	/// Oracle Database Factory, implements Oracle-specific overrides from 
	/// the base dialect class.
	/// </summary>
	internal sealed class OracleProviderInfo : OracleDialect
	{	
		/// <summary>
		/// This string is the ADO.NET provider invariant name, not a connection class name as the
		/// SQLite dialect returns.
		/// </summary>
		public override string GetProviderName()
		{
			return "System.Data.OracleClient";
		}
		
		/// <summary>
		/// Each call creates a new dialect instance instead of returning this one.
		/// </summary>
		protected internal override SqlDialect CreateDialect()
		{
			return new OracleProviderInfo();
		}
    }
}
