/*
 * Shared base for the DbOps operations, derived from DatabaseFeed. It holds the text of the api
 * input and maps parameter type names given by the caller to integer type codes, rejecting names
 * it does not know. A nested WordBuffer type carries a single array of unsigned words.
 */
namespace QuadeRix
{
using MelmeTro;
using System;
using System.Data.OleDb;

public class DbOperationBase : DatabaseFeed
{
    public const string ApiInputDescription = "<input  name=api desc='The API to use for communicating with the database.' values='OLEDB, ODBC' required='true' default='OLEDB' />";

    /// <summary>
    /// Names are matched ignoring case, group by group in a fixed order. For example, "NVARCHAR"
    /// gives 1, "Number" gives 2, "long" gives 14, "Float" gives 3, "timestamp" gives 5, "date"
    /// gives 8 and "time" gives 9.
    /// </summary>
    protected internal override int MapReturnValueType(int index, string typeName)
    {
        int type;
        bool notMatched = !TextCodec.EqualsIgnoreCase(typeName, "String") && !TextCodec.EqualsIgnoreCase(typeName, "char") && !TextCodec.EqualsIgnoreCase(typeName, "text") && !TextCodec.EqualsIgnoreCase(typeName, "varchar") && !TextCodec.EqualsIgnoreCase(typeName, "nvarchar") && !TextCodec.EqualsIgnoreCase(typeName, "varchar2") && !TextCodec.EqualsIgnoreCase(typeName, "nvarchar2");
        if (!notMatched)
        {
            type = 1;
        }
        else
        {
            notMatched = !TextCodec.EqualsIgnoreCase(typeName, "integer") && !TextCodec.EqualsIgnoreCase(typeName, "number") && !TextCodec.EqualsIgnoreCase(typeName, "int") && !TextCodec.EqualsIgnoreCase(typeName, "decimal");
            if (!notMatched)
            {
                type = 2;
            }
            else
            {
                notMatched = !TextCodec.EqualsIgnoreCase(typeName, "long");
                if (!notMatched)
                {
                    type = 14;
                }
                else
                {
                    notMatched = !TextCodec.EqualsIgnoreCase(typeName, "double") && !TextCodec.EqualsIgnoreCase(typeName, "float");
                    if (!notMatched)
                    {
                        type = 3;
                    }
                    else
                    {
                        notMatched = !TextCodec.EqualsIgnoreCase(typeName, "datetime") && !TextCodec.EqualsIgnoreCase(typeName, "timestamp");
                        if (!notMatched)
                        {
                            type = 5;
                        }
                        else
                        {
                            notMatched = !TextCodec.EqualsIgnoreCase(typeName, "date");
                            if (!notMatched)
                            {
                                type = 8;
                            }
                            else
                            {
                                notMatched = !TextCodec.EqualsIgnoreCase(typeName, "time");
                                if (!notMatched)
                                {
                                    type = 9;
                                }
                                else
                                {
                                    // Any other name, such as "bigint" or "bool", ends the mapping
                                    // with a BusException naming the unsupported type.
                                    throw new BusException(TransferPump.ReplaceText<string, string, string>("DbOps doesn't support the '", typeName, "' parameter type.", (char)123, (char)112));
                                }
                            }
                        }
                    }
                }
            }
        }
        return type;
    }
    /// <summary>
    /// Words has no initializer and the constructor does not set it, so it is null until assigned
    /// after construction.
    /// </summary>
    internal sealed class WordBuffer
    {
        internal uint[] Words;
        internal WordBuffer()
        {
        }
    }
}
}
