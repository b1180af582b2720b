/*
 * Opens a database transaction for the operation. Exec builds a connector from the context's
 * provider, connection string, user and password, optionally sets a timeout, then begins the
 * transaction under the context's transaction id.
 */
namespace MelmeTro.DbOps
{
using QuadeRix;
using System.Data.Common;

public class BeginTransaction : DbOperationBase, RSBOperation
{
    public string Info()
    {
        string info = TransferPump.ReplaceText<string, string, string>("<rsb:info desc='Start a the transaction.'>", BuildDriverInputs("db", "", true, true, true), "<input name=transactiontimeout desc='Timeout, in seconds, of this transaction. Zero (0) means no timeout. ' default='60'/><input name=transactionid desc='The Id of the transaction.'/></rsb:info>", (char)1023, (char)1012);
        return info;
    }
    public void Exec(RSBContext context)
    {
        object query = new BusDbConnector(8);
        (query as QueryBase).SetConnectionInfo(GetProvider(context), GetConnectionString(context), GetUser(context), GetPassword(context));
        // An empty or missing transactiontimeout input leaves the connector's own timeout
        // untouched; otherwise the text is parsed with 60 as the fallback value.
        bool noTimeout = FileUtils.IsNullOrEmpty(context.GetInput("transactiontimeout"));
        if (!noTimeout)
        {
            ((QueryBase)query).SetTimeout(FileUtils.ParseIntOrDefault(context.GetInput("transactiontimeout"), 60));
        }
        (query as QueryBase).BeginTransaction2(context, GetTransactionId(context));
    }
}
}
