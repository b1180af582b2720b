// Stand-in for the data-processing interfaces of SQL Server Reporting Services
// (Microsoft.ReportingServices.Interfaces.dll, namespace Microsoft.ReportingServices.DataProcessing),
// which no package serves: Reporting Services is the host program that loads a data extension and
// calls it through these interfaces. Only the members 011's MelmeTro.SSRS classes implement or call;
// interfaces and enums, no logic. The enum values are those the host uses.
using System;
using System.Collections;

namespace Microsoft.ReportingServices.DataProcessing
{
    public enum CommandType { Text = 1, StoredProcedure = 4, TableDirect = 512 }

    [Flags]
    public enum CommandBehavior { SingleResult = 1, SchemaOnly = 2 }

    public interface IExtension
    {
        string LocalizedName { get; }
        void SetConfiguration(string configuration);
    }

    public interface IDbTransaction : IDisposable { }

    public interface IDbConnection : IDisposable, IExtension
    {
        string ConnectionString { get; set; }
        int ConnectionTimeout { get; }
        IDbTransaction BeginTransaction();
        void Open();
        void Close();
        IDbCommand CreateCommand();
    }

    public interface IDbConnectionExtension : IDbConnection
    {
        string Impersonate { set; }
        string UserName { set; }
        string Password { set; }
        bool IntegratedSecurity { get; set; }
    }

    public interface IDbConnectionWrapper
    {
        System.Data.IDbConnection Connection { get; }
    }

    public interface IDataParameter
    {
        string ParameterName { get; set; }
        object Value { get; set; }
    }

    public interface IDataParameterCollection : IEnumerable
    {
        int Add(IDataParameter parameter);
    }

    public interface IDbCommand : IDisposable
    {
        string CommandText { get; set; }
        int CommandTimeout { get; set; }
        CommandType CommandType { get; set; }
        IDataParameterCollection Parameters { get; }
        IDbTransaction Transaction { get; set; }
        void Cancel();
        IDataParameter CreateParameter();
        IDataReader ExecuteReader(CommandBehavior behavior);
    }

    public interface IDataReader : IDisposable
    {
        int FieldCount { get; }
        Type GetFieldType(int fieldIndex);
        string GetName(int fieldIndex);
        int GetOrdinal(string fieldName);
        object GetValue(int fieldIndex);
        bool Read();
    }
}
