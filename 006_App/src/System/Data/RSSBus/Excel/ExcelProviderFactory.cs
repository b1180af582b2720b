/*
 * Hands out the Excel connection, command, parameter, command builder and data adapter objects
 * through the shared Instance. It answers a service request for DbProviderServices by reflecting
 * into its own assembly. Permissions and data source enumeration are not supported.
 */
namespace System.Data.RSSBus.Excel
{
	using System;
	using System.Data.Common;
	using System.Reflection;

	public class ExcelProviderFactory : DbProviderFactory, IServiceProvider
	{
		public static ExcelProviderFactory Instance = new ExcelProviderFactory();

		/// <summary>
		/// Resolved by name with throwOnError false, so it is null when that assembly cannot be
		/// loaded.
		/// </summary>
		static Type DbProviderServicesType = Type.GetType("System.Data.Common.DbProviderServices, System.Data.Entity, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089", false);

		public override DbConnection CreateConnection()
		{
			return new ExcelConnection();
		}

		public override DbCommand CreateCommand()
		{
			return new ExcelCommand();
		}

		public override DbConnectionStringBuilder CreateConnectionStringBuilder()
		{
			return new ExcelConnectionStringBuilder();
		}

		public override DbParameter CreateParameter()
		{
			return new ExcelParameter();
		}

		public override DbDataAdapter CreateDataAdapter()
		{
			return new ExcelDataAdapter();
		}

		public override DbCommandBuilder CreateCommandBuilder()
		{
			return new ExcelCommandBuilder();
		}

		public override System.Security.CodeAccessPermission CreatePermission(System.Security.Permissions.PermissionState state)
		{
			throw new NotSupportedException();
		}

		public override DbDataSourceEnumerator CreateDataSourceEnumerator()
		{
			throw new NotSupportedException();
		}
		
		object IServiceProvider.GetService(Type serviceType)
		{
			if (serviceType == DbProviderServicesType)
			{
				// The provider services are built into this library.
				var assembly = typeof(ExcelProviderFactory).Assembly;

				var providerType = assembly.GetType("System.Data.RSSBus.Excel.ExcelProviderServices");
				if (providerType != null)
				{
					// Reads the static Instance field of the provider services type; a missing
					// type or field ends in a null result, as does any other requested service.
					var providerInstance = providerType.GetField("Instance");
					if (providerInstance != null)
						return providerInstance.GetValue(null);
				}
			}

			return null;
		}
	}
}
