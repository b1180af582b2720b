/*
 * Describes one table column and turns its SQL type name into a short type name. A static table,
 * filled on first use, maps names such as VARCHAR or BIGINT to string or long. SqlTypeName passes
 * SqlTypeNameValue through that lookup and throws for any name that is not in the table.
 */
using MelmeTro;
using System.Collections;

namespace QuadeRix
{
  public class ColumnDefinition
  {
    private static TypedTable<string, string> typeMap = new TypedTable<string, string>();

    public string DefaultValue = "";
    public string Prefix = "";
    /// <summary>
    /// This is the raw SQL type text that SqlTypeName reads; it must match one of the mapped names,
    /// or that call throws.
    /// </summary>
    public string SqlTypeNameValue = "";
    public string Suffix = "";
    public bool UseDefault = true;
    public bool IsArray = false;
    public bool IsOptional = false;
    public string Comment = "";
    // The column as Expression parses it from a CREATE TABLE statement and SqliteDialect writes it.
    public string Name = "";
    public string DataType = "";
    public string Size = "";
    public string AutoIncrement = "";
    public string Identity = "";
    public bool AllowsNull = true;
    public bool IsPrimaryKey = false;
    public bool IsUnique = false;

    private static TypedTable<string, string> GetTypeMap()
    {
      object map;
      // A table that already has entries is returned at once, without taking the lock. The fill
      // below runs under a lock that is released in the finally block, so a failing Put still
      // frees it.
      if (typeMap.CountEntries() > 0)
      {
        map = typeMap;
      }
      else
      {
        object lockTarget = map = typeMap;
        MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(typeMap, 'Ú', 243);
        try
        {
          typeMap.Put("BIT", "bool");
          typeMap.Put("TINYINT", "int");
          typeMap.Put("SMALLINT", "int");
          typeMap.Put("INT", "int");
          typeMap.Put("INTEGER", "int");
          typeMap.Put("DOUBLE", "double");
          typeMap.Put("BIGINT", "long");
          typeMap.Put("FLOAT", "double");
          // DECIMAL maps to decimal, while NUMERIC maps to double.
          typeMap.Put("DECIMAL", "decimal");
          typeMap.Put("NUMERIC", "double");
          typeMap.Put("DATE", "datetime");
          typeMap.Put("TIME", "datetime");
          typeMap.Put("TIMESTAMP", "datetime");
          typeMap.Put("DATETIME", "datetime");
          typeMap.Put("VARCHAR", "string");
          typeMap.Put("TEXT", "string");
          typeMap.Put("NVARCHAR", "string");
          typeMap.Put("LONGTEXT", "string");
        }
        finally
        {
          ResponseWrapper.ReleaseLock<object>((TypedTable<string, string>)lockTarget, 'ʹ', 702);
        }

        map = typeMap;
      }

      return (TypedTable<string, string>) map;
    }

    private static string ToDataType(string value)
    {
      // The value goes through EnumParser.TrimText before the lookup, and that same result appears
      // in the exception message.
      object trimmed = EnumParser.TrimText<string>(value, 167, 174);
      var map = GetTypeMap();
      object dataType;
      if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(map, (trimmed as string), 1003, 'ΰ'))
      {
        dataType = GetTypeMap().Get((trimmed as string));
      }
      else
      {
        // Any type outside the eighteen mapped names, such as CHAR, ends here with a
        // QueryException.
        throw ExceptionFactory.j("QueryException",
                    "The value [{0}] is not valid as a data type.",
                    (trimmed));
      }

      return (string) dataType;
    }

    public string SqlTypeName()
    {
      return ToDataType(SqlTypeNameValue) as string;
    }
  }
}
