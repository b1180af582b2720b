/*
 * Holds one database command's settings and parameter list and runs it against the connection
 * supplied by an IConnectionSettings. Each execute call creates a fresh IDbCommand from that
 * connection, enlists the optional transaction, sets text, type and timeout, binds parameters
 * through the abstract BindParameter, and keeps the command in CurrentCommand until DisposeCommand
 * releases it. ExecuteReader2 gathers cursor-style output parameters into a composite result, and
 * BindOutputParameters reads output values from an executed command into a DataResult.
 * ProviderCommand supplies the concrete text building, binding and value reading.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Reflection;
namespace QuadeRix;
using MelmeTro;
using MelmeTro.src;

public abstract class DbCommandBase
{
	/// <summary>
	/// Store for every command setting: Text is the command text, Position the command kind, Length
	/// the timeout, Count the return-value size, Done whether a return value is bound, and Parts
	/// the parameter list.
	/// </summary>
	private CertificateLoader.LineState settings;

	/// <summary>
	/// Replaced by each execute call and cleared by DisposeCommand, so it is the command whose
	/// output values BindOutputParameters can read.
	/// </summary>
	public IDbCommand CurrentCommand;

	protected IDbTransaction Transaction;

	protected internal IConnectionSettings ConnectionProvider;

	protected internal bool ShouldTranslate;

	/// <summary>
	/// Stored by BindOutputParameters in place of a value for size 13 output parameters, whose data
	/// comes back as a reader instead.
	/// </summary>
	private static string ResultSetName = "(Result Set)";

	protected abstract void BindParameter(IDbCommand command, TypedValue paramDefinition, int ordinal);

	protected abstract object ReadParameterValue(IDbCommand command, string paramName);

	protected internal DbCommandBase(IConnectionSettings connection)
	{
		// Defaults: a timeout of -1, which the execute calls turn into 30 seconds, a return-value
		// size of 2, and a return value that is bound.
		settings = new CertificateLoader.LineState();
		settings.Length = -1;
		settings.Count = 2;
		CurrentCommand = null;
		ShouldTranslate = false;
		Transaction = null;
		ConnectionProvider = connection;
		settings.Done = true;
	}

	public bool HasReturnValue()
	{
		return settings.Done;
	}

	public void SetHasReturnValue(bool hasReturnValue)
	{
		settings.Done = hasReturnValue;
	}

	public int GetValueSize()
	{
		return settings.Count;
	}

	public void SetValueSize(int size)
	{
		settings.Count = size;
	}

	public string GetCommandText()
	{
		return settings.Text as string;
	}

	public void SetCommandText(string text)
	{
		settings.Text = text;
	}

	public int GetCommandKind()
	{
		return settings.Position;
	}

	public void SetCommandKind(int kind)
	{
		settings.Position = kind;
	}

	public int GetTimeout()
	{
		return settings.Length;
	}

	public void SetTimeout(int timeout)
	{
		settings.Length = timeout;
	}

	public IConnectionSettings GetConnectionProvider()
	{
		return ConnectionProvider as IConnectionSettings;
	}

	public void SetConnectionProvider(IConnectionSettings connection)
	{
		ConnectionProvider = connection;
	}

	protected virtual string BuildCommandText()
	{
		return settings.Text as string;
	}

	public void SetTransaction(IDbTransaction transaction)
	{
		Transaction = transaction;
	}

	public void SetShouldTranslate(bool translate)
	{
		ShouldTranslate = translate;
	}

	public DataResult ExecuteReader2()
	{
		IDbCommand dbCommand = ((IDbConnection)ConnectionProvider.GetConnection()).CreateCommand();
		if (Transaction != null)
		{
			dbCommand.Transaction = Transaction;
		}
		dbCommand.CommandText = BuildCommandText();
		// Kind 101 maps to StoredProcedure and 5 to Text; any other kind is cast straight to
		// CommandType, so 1, 4 and 512 give Text, StoredProcedure and TableDirect.
		if (settings.Position == 101)
		{
			dbCommand.CommandType = CommandType.StoredProcedure;
		}
		else if (settings.Position == 5)
		{
			dbCommand.CommandType = CommandType.Text;
		}
		else
		{
			dbCommand.CommandType = (CommandType)settings.Position;
		}
		// -1 means no timeout was set and gives 30 seconds; SetTimeout(120) gives 120.
		dbCommand.CommandTimeout = ((settings.Length == -1) ? 30 : settings.Length);
		CurrentCommand = dbCommand;
		// The return parameter is bound only for stored procedures, and then only while
		// HasReturnValue is true.
		if (dbCommand.CommandType == CommandType.StoredProcedure)
		{
			BindParameters(dbCommand, settings.Done);
		}
		else
		{
			BindParameters(dbCommand, false);
		}
		IDataReader dataReader = dbCommand.ExecuteReader();
		CompositeRecordSet compositeRecordSet = new CompositeRecordSet();
		if (dbCommand.CommandType == CommandType.StoredProcedure)
		{
			// After execution, each kind 2 parameter of size 13 has its value read as an
			// IDataReader, wrapped, named after the parameter and appended to the composite; if
			// the command has no parameter of that name, the wrapper gets a null reader.
			for (int i = 0; i < GetParameterCount(); i++)
			{
				object obj = GetParameter(i);
				if (obj is TypedValue && ((TypedValue)obj).GetKind() == 2)
				{
					if (((TypedValue)obj).GetSize() == 13)
					{
						DbParameter parameter = dbCommand.Parameters[((TypedValue)obj).GetName()] as DbParameter;
						IDataReader cursor = (parameter == null) ? null : MessageParser2.ReadParameter<DbParameter>(parameter, '¦', 'È') as IDataReader;
						DataReaderRecordSet recordSet = new DataReaderRecordSet(cursor);
						recordSet.SetCommandText(((TypedValue)obj).GetName());
						compositeRecordSet.Append(recordSet);
					}
				}
			}
		}
		// If the composite reports HasParameters, the command's own reader is closed and the
		// composite is returned; otherwise the direct reader is wrapped.
		if (compositeRecordSet.HasParameters())
		{
			dataReader.Close();
			return compositeRecordSet;
		}
		return new DataReaderRecordSet(dataReader);
	}

	public void BindOutputParameters(IDbCommand command, DataResult rs)
	{
		// The return value is read under the provider name RETURN_VALUE, the name BindParameters
		// gives it, and stored as retvalue.
		if (settings.Done)
		{
			rs.SetParameter("retvalue", ReadParameterValue(command, "RETURN_VALUE"));
		}
		for (int i = 0; i < GetParameterCount(); i++)
		{
			TypedValue parameter = GetParameter(i);
			if (parameter != null)
			{
				if (parameter.GetKind() == 2)
				{
					object value = null;
					// Size 13 parameters get the fixed placeholder; their data is returned by
					// ExecuteReader2 as a record set.
					if (parameter.GetSize() == 13)
					{
						value = ResultSetName;
					}
					else
					{
						value = ReadParameterValue(command, parameter.GetName());
					}
					rs.SetParameter(parameter.GetName(), value);
				}
			}
		}
	}

	public int ExecuteNonQuery2()
	{
		IDbCommand dbCommand = ((IDbConnection)ConnectionProvider.GetConnection()).CreateCommand();
		if (Transaction != null)
		{
			dbCommand.Transaction = Transaction;
		}
		dbCommand.CommandText = BuildCommandText();
		// As in ExecuteReader2, kind 101 stands for a stored procedure and 5 for plain text.
		dbCommand.CommandType = settings.Position == 101 ? CommandType.StoredProcedure : settings.Position == 5 ? CommandType.Text : (CommandType)settings.Position;
		dbCommand.CommandTimeout = ((settings.Length == -1) ? 30 : settings.Length);
		CurrentCommand = dbCommand;
		// No return parameter is bound here, whatever HasReturnValue says; the result is the count
		// the provider's ExecuteNonQuery returns.
		BindParameters(dbCommand, false);
		return dbCommand.ExecuteNonQuery();
	}

	public void ClearParameters()
	{
		if (settings.Parts != null)
		{
			ListClearer.ClearList<ArrayList>(settings.Parts, 'ǆ', 'ƕ');
		}
	}

	public int GetParameterCount()
	{
		int result;
		// With no parameter list yet, the count is 0.
		if (settings.Parts != null)
		{
			result = settings.Parts.CountItems();
			if (result != 0)
			{
				return result;
			}
		}
		return 0;
	}

	public TypedValue GetParameter(int index)
	{
		if (settings.Parts != null)
		{
			return (TypedValue)settings.Parts.PeekAt(index);
		}
		return null;
	}

	public void AddParameter(TypedValue parameter)
	{
		// The list is created on the first add; ClearParameters empties it but keeps it.
		if (settings.Parts == null)
		{
			settings.Parts = new UntypedList();
		}
		SessionHandler.CollectState<ArrayList, object>(settings.Parts, parameter, 458, 431);
	}

	protected internal virtual string DateTimeFormat()
	{
		return "yyyy-MM-dd HH:mm:ss.SSS";
	}

	protected internal virtual string UsDateTimeFormat()
	{
		return "MM/dd/yyyy HH:mm:ss";
	}

	protected internal virtual string DateFormat()
	{
		return "yyyy-MM-dd";
	}

	protected internal virtual string TimeFormat()
	{
		return "HH:mm:ss";
	}

	private void BindInputParameter(IDbCommand command, TypedValue paramDefinition, int ordinal)
	{
		BindParameter(command, paramDefinition, ordinal);
	}

	private void BindOutputParameter(IDbCommand command, TypedValue paramDefinition, int ordinal)
	{
		BindParameter(command, paramDefinition, ordinal);
	}

	private void BindParameters(IDbCommand command, bool includeReturnParameter)
	{
		// Providers whose command type has a public BindByName property get it set to true, so
		// parameters are matched by name; other commands are left as they are.
		PropertyInfo bindByName = (PropertyInfo)MelmeTro.src.testConnection_rsb.FindProperty<Type, string>(ReadOperation.ResolveType<object>(command, 435, 407), "BindByName", BindingFlags.Instance | BindingFlags.Public, 'Ǿ', 398);
		if (bindByName != null)
		{
			MelmeTro.as2connector.pub.ReceiveFile_rsb.SetPropertyValue<object, object, PropertyInfo>(bindByName, command, (object)true, new object[0], '\u0081', 238);
		}
		int ordinal = 0;
		if (includeReturnParameter)
		{
			// The return parameter is bound first, with ordinal -1 and the size from GetValueSize.
			BindParameter(command, new TypedValue(6, "RETURN_VALUE", null, settings.Count, -1), -1);
		}
		if (settings.Parts == null)
		{
			return;
		}
		// Ordinals count only kind 1 and kind 2 parameters, from 1; kinds [1, 3, 2] give ordinals
		// 1 and 2, and the kind 3 entry is not bound.
		for (int i = 0; i < settings.Parts.CountItems(); i++)
		{
			TypedValue parameter = (TypedValue)settings.Parts.PeekAt(i);
			if (parameter.GetKind() == 1)
			{
				BindInputParameter(command, parameter, ++ordinal);
			}
			else if (parameter.GetKind() == 2)
			{
				BindOutputParameter(command, parameter, ++ordinal);
			}
		}
	}

	public void DisposeCommand()
	{
		IDbCommand dbCommand = CurrentCommand;
		// A failure while disposing is ignored so that CurrentCommand is always reset.
		try
		{
			if (dbCommand != null)
			{
				dbCommand.Dispose();
			}
		}
		catch (Exception)
		{
		}
		CurrentCommand = null;
	}
}
internal sealed class ProviderCommand : DbCommandBase
{
	public ProviderCommand(IConnectionSettings connection)
		: base(connection)
	{
	}

	protected override string BuildCommandText()
	{
		// Kinds 4 and 101 both run as stored procedures, so their text is used unchanged; other
		// text is parsed and rebuilt by the provider for the connection's server only while
		// ShouldTranslate is set.
		if (GetCommandKind() != 4 && GetCommandKind() != 101)
		{
			if (ShouldTranslate)
			{
				return DatabaseProvider.GetProvider(GetConnectionProvider().GetServer()).BuildPagedQuery(SqlStatement.ParseText(base.BuildCommandText()));
			}
			return base.BuildCommandText();
		}
		return GetCommandText();
	}

	protected override object ReadParameterValue(IDbCommand command, string paramName)
	{
		// The parameter is looked up by name in the DbCommand's parameter collection; anything
		// that is not a DbParameter yields null.
		IDataParameter parameter = ConnectionSettings14.GetParameter<DbParameterCollection, string>(QueueHelper.GetParameters<DbCommand>(command as DbCommand, 491, 442), PathAndCryptoSupport.JoinPaths<string, string>("", paramName, 710, 737), 'Ȅ', 593);
		if (parameter is DbParameter dbParameter)
		{
			return dbParameter.Value;
		}
		return null;
	}

	protected override void BindParameter(IDbCommand command, TypedValue paramDefinition, int ordinal)
	{
		// Binding is handed to a ConnectionFactory built from the connector's server; with no
		// connection provider, nothing is bound.
		SqliteConnector connector = (SqliteConnector)GetConnectionProvider();
		if (connector != null)
		{
			new ConnectionFactory(connector.GetServer()).AddParameter(command, paramDefinition, ordinal);
		}
	}

	internal static int TransformChunk<T0>(T0 hashAlgorithm, byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset, short key1, int key2) where T0 : System.Security.Cryptography.HashAlgorithm
	{
		return hashAlgorithm.TransformBlock(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
	}

	internal static void ApplyPasswordChar<T0>(T0 textBox, char passwordChar, char key1, int key2) where T0 : System.Windows.Forms.TextBox
	{
		textBox.PasswordChar = passwordChar;
	}
}
