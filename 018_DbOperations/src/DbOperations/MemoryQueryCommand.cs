/*
 * Defines two query commands that can be read from a SqlParser, rendered back to text and copied
 * through CreateInstance, plus a holder that pairs a token with an EventSink. Parsing consumes
 * tokens in order. The memory query reads an identifier and then a text value, while the meta
 * query reads only a text value. Both then call ParseGroupBy on the same scanner. The static
 * helpers forward to framework calls, casting their generic arguments back to string or Type where
 * needed.
 */
using MelmeTro;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Management;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Web;
using System.Windows.Forms;

namespace DbOperations
{
public class MemoryQueryCommand: SelectQuery2
{
public string Filter;
public MemoryQueryCommand()
{
}
public MemoryQueryCommand(string tableName, string filter)
{
// Builds the token from the table name so that a command made without parsing still has one.
EmptyToken = new Token(tableName, false, TokenKind.Identifier);
TableName = tableName;
Filter = filter;
}
public MemoryQueryCommand(SqlParser scanner)
{
// The table name must come first as an identifier, and its token is kept.
EmptyToken = scanner.ExpectIdentifier();
TableName = EmptyToken.Text;
// The filter is the next text item, read before ParseGroupBy continues on the same scanner.
Filter = scanner.NextText();
ParseGroupBy(scanner);
}
public override string Render(QuoteStyle Input)
{
// Renders the table name as an identifier and the filter as a string token, both quoted in the
// given style.
object result = MelmeTro.DbOps.SqlIxsaRenCommand.JoinStrings<string, string, string, string>("MEMORYQUERY ", SqlParser.Render(new Token(TableName, TokenKind.Identifier), Input), " ", SqlParser.Render(new Token(Filter, TokenKind.String), Input), 'ͩ', 782);
return result as string;
}
protected internal override SelectQuery2 CreateInstance()
{
// The copy carries only TableName and Filter, and its token is rebuilt from the name.
object result = new MemoryQueryCommand(TableName, Filter);
return result as SelectQuery2;
}
internal static bool HasKey<T0, T1>(T0 builder, T1 key, short seed, char mark) where T0: System.Data.Common.DbConnectionStringBuilder where T1: class
{
// The key is cast to string, so a key of any other type throws InvalidCastException.
return builder.ContainsKey((string)(object)key);
}

internal static object Instantiate<T0>(T0 type, object[] args, int seed, short mark) where T0: System.Type
{
return System.Activator.CreateInstance((System.Type)type, args);
}

internal static string ToUpperCulture<T0, T1>(T0 text, T1 culture, short seed, int mark) where T0: class where T1: System.Globalization.CultureInfo
{
return ((string)(object)text).ToUpper((System.Globalization.CultureInfo)culture);
}

internal static string FormatString<T0>(T0 format, object[] args, short seed, char mark) where T0: class
{
return string.Format((string)(object)format, args);
}

internal static void DeleteFile<T0>(T0 path, short seed, short mark) where T0: class
{
System.IO.File.Delete((string)(object)path);
}
}

public class MetaQueryCommand: SelectQuery2
{
public string Source;
public MetaQueryCommand()
{
}
public MetaQueryCommand(SqlParser scanner)
{
Source = scanner.NextText();
ParseGroupBy(scanner);
}
public override string Render(QuoteStyle Input)
{
System.Collections.Generic.IEnumerable<char> result = CreateTableStatement.JoinText<string, string>("METAQUERY ", SqlParser.Render(new Token(Source, TokenKind.String), Input), 274, 279);
return result as string;
}
protected internal override SelectQuery2 CreateInstance()
{
// The copy keeps only Source.
object result = new MetaQueryCommand { Source = Source };
return result as SelectQuery2;
}
}

public class DomainContext
{
public Token Source;
public string SourceName;
public EventSink Listener;
public DomainContext(Token funcName, EventSink exe)
{
Source = funcName;
// SourceName is taken from the token once, so assigning Source later leaves it unchanged.
SourceName = funcName.Text;
Listener = exe;
}
internal static System.AppDomain GetCurrentDomain(short seed, int mark)
{
return System.AppDomain.CurrentDomain;
}

internal static int LengthOf<T0>(T0 text, char seed, int mark)
{
return ((string)(object)text).Length;
}
}
}
