/*
 * Runs a stored procedure with parameters taken from the context. Exec fills one connector with
 * connection details, then adds every input parameter, then every name listed as an output
 * parameter, then applies the output and row settings, and finally executes in one of two modes
 * chosen by the dynamic input. Per-parameter overrides come from two tables, one of type values
 * and one of sizes. Input parameters are looked up in these tables by their plain name, output
 * parameters by an encoded form of the name.
 */
namespace MelmeTro.DbOps
{
using QuadeRix;
using System.Collections;

using MelmeTro.help.mft;
using MelmeTro.ScpportOps;

public class Call : DbOperationBase, RSBOperation
{
    /// <summary>
    /// The eight fragments are joined in array order, so the order here is the order of the
    /// returned description, ending with the closing rsb:info tag.
    /// </summary>
    public string Info()
    {
        string[] parts = new string[8];
        parts[0] = ExecuteProcedureInfo;
        parts[1] = BuildDriverInputs("db", "", true, true, true);
        parts[2] = "<input  name=api desc='The API to use for communicating with the database.' values='OLEDB, ODBC' required='true' default='OLEDB' /><input name=sp desc='The name of the stored procedure.' required=true/><input name=dynamic desc='The type of stored procedure. True if this is a dynamic stored procedure.' default='false'/><input name=inparam:* desc='Stored procedure input parameters with a value other than null.' /><input name=outparams desc='Enter stored procedure output parameters, separated by commas.' /><input name='paramtype:*' desc='The data type of a specified data column.' required='false' /><input name='paramsize:*' desc='The data type of a specified data column.' required='false' /><input name=nullparams desc='Enter stored procedure parameters with a null value, separated by commas.' /><input name=pushreturn desc='Stored procedures can have output parameters and return values which are pushed at the end. You can choose not to see this output.' values='TRUE,FALSE' default='TRUE'/><input name='fromrow' desc='Number of rows to skip from start.' required='false' default='0' /><input name='maxrows' desc='Maximum number of rows to return from the database. Set to -1 to get all results.' required='false' default='-1' />";
        parts[3] = BuildNamespaceInput("db", "DbOps", "");
        parts[4] = BuildNamespaceInput(ProcedureAttrName, ProcedureTag, "");
        parts[5] = BuildWildcardOutput("db", ProcedureOutputText);
        parts[6] = BuildOutputInput(ProcedureAttrName, IsResultItemAttr, ReturnValueOutputText);
        parts[7] = "</rsb:info>";
        return DownloadFile.JoinStrings(parts, 345, 358);
    }
    public void Exec(RSBContext context)
    {
        object query;
        Hashtable inParams;
        object paramTypes;
        Hashtable paramSizes;
        object keys;
        string name;
        string value;
        int direction, size;
        string[] outParams;
        string typeKey;
        // A null context is rejected before any connector work, because every later step reads its
        // inputs from it.
        bool check = !((object)context == null);
        if (!check)
        {
            throw new BusException("The RSBContext can't be null.");
        }
        query = new BusDbConnector(8);
        ((QueryBase)query).SetConnectionInfo(GetProvider(context), GetConnectionString(context), GetUser(context), GetPassword(context));
        inParams = GetInParams(context);
        paramTypes = GetParamTypes(8, context);
        paramSizes = GetParamSizes(-1, context);
        // Input parameters are added only when the in-param table is present as an ObjectTable;
        // otherwise this loop is skipped and only output parameters are registered.
        check = (object)inParams as ObjectTable == null;
        if (!check)
        {
            keys = ((ObjectTable)(object)inParams).KeyList();
            while (((ListCursor)keys).HasNext())
            {
                name = (string)(keys as ListCursor).Next();
                value = (string)((ObjectTable)(object)inParams).Get(name);
                // A value equal to NullValueMarker is sent as a real null rather than as that
                // text.
                check = !TextHelper2.Matches<string, string>(NullValueMarker, value, 14, 57);
                if (!check)
                {
                    value = null;
                }
                // Starts from the connector's default input value and replaces it only when the
                // type table holds an entry under this parameter's name.
                direction = ((QueryBase)query).GetInputDirection();
                check = (ObjectTable)paramTypes == null || !SumXMinusY2Function.HashtableContainsKey<Hashtable, object>((ObjectTable)paramTypes, name, 955, '\u03E0');
                if (!check)
                {
                    direction = (int)pg_advintro_rst.LookupHashtableItem<object, Hashtable>((ObjectTable)paramTypes, name, '\u02B5', 734);
                }
                // Size follows the same pattern: the connector's GetReturnDirection value is the
                // default, and an entry for the name in the sizes table is parsed to an int and
                // used instead.
                size = ((QueryBase)query).GetReturnDirection();
                check = (ObjectTable)(object)paramSizes == null || !SumXMinusY2Function.HashtableContainsKey<Hashtable, object>((object)paramSizes as ObjectTable, name, 424, '\u01F3');
                if (!check)
                {
                    size = FileUtils.ParseIntOrThrow((string)((object)paramSizes as ObjectTable).Get(name));
                }
                (query as QueryBase).AddParameter(name, (query as QueryBase).ConvertValue(context, value, direction), direction, size);
            }
        }
        outParams = (string[])GetOutParams(context);
        for (int index = 0; index < outParams.Length; index++)
        {
            name = outParams[index];
            direction = ((QueryBase)query).GetOutputDirection();
            // Output parameters are looked up in the type and size tables under this encoded key,
            // not under the raw name used for input parameters.
            typeKey = TransferEventsBase.EncodeValue<string>(name, '\u0303', 792) as string;
            check = !(paramTypes is ObjectTable) || !SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(paramTypes as ObjectTable, typeKey, 408, '\u01C3');
            if (!check)
            {
                direction = (int)pg_advintro_rst.LookupHashtableItem<object, Hashtable>((ObjectTable)paramTypes, typeKey, '\u0099', 242);
            }
            size = ((QueryBase)query).GetReturnDirection();
            check = (ObjectTable)(object)paramSizes == null || !SumXMinusY2Function.HashtableContainsKey<Hashtable, object>((ObjectTable)(object)paramSizes, typeKey, 209, '\u008A');
            if (!check)
            {
                size = FileUtils.ParseIntOrThrow((string)((ObjectTable)(object)paramSizes).Get(typeKey));
            }
            (query as QueryBase).AddOutParameter(name, direction, size);
        }
        (query as QueryBase).SetOutputEnabled(GetPushReturn(context));
        ((QueryBase)query).SetTimestamp(GetFromRow(context));
        (query as QueryBase).SetStartRow(GetMaxRows(context));
        ((QueryBase)query).SetBufferedMode(false);
        // When the dynamic input is true the procedure runs through ExecuteCommand; otherwise it
        // runs through ExecuteCommandNoResult.
        check = !GetDynamic(context);
        if (!check)
        {
            (query as QueryBase).ExecuteCommand(context, GetProcedureName(context), 5);
        }
        else
        {
            ((QueryBase)query).ExecuteCommandNoResult(context, GetProcedureName(context));
        }
    }
}
}
