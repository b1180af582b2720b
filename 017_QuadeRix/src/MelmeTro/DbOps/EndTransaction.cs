/*
 * Finishes the transaction named by the context's transaction id, committing or rolling it back
 * over a connector built from the same context inputs that BeginTransaction reads.
 */
namespace MelmeTro.DbOps
{
using QuadeRix;
using System.Data.Common;

public class EndTransaction : DbOperationBase, RSBOperation
{
    public string Info()
    {
        string info = TransferPump.ReplaceText<string, string, string>("<rsb:info desc='Commit or rollback the transaction.'>", BuildDriverInputs("db", "", true, true, true), "<input name=transactionid desc='The Id of the transaction.'/><input name=transactionaction desc='The action of the transaction.' value='commit, rollback'/></rsb:info>", (char)575, (char)564);
        return info;
    }
    public void Exec(RSBContext context)
    {
        object query = new BusDbConnector(8);
        ((QueryBase)query).SetConnectionInfo(GetProvider(context), GetConnectionString(context), GetUser(context), GetPassword(context));
        ((QueryBase)query).SetTransactionId(GetTransactionId(context));
        // Commit is the default, so a missing or empty transactionaction commits.
        bool commit = true;
        string action;
        bool check = FileUtils.IsNullOrEmpty(GetTransactionAction(context));
        if (!check)
        {
            action = GetTransactionAction(context);
            // The action is matched ignoring case: "Commit" commits, "ROLLBACK" rolls back, and
            // any other text, such as "abort", raises a BusException before CommitOrRollback is
            // reached.
            check = !TextCodec.EqualsIgnoreCase(action, "commit");
            if (!check)
            {
                commit = true;
            }
            else
            {
                check = !TextCodec.EqualsIgnoreCase(action, "rollback");
                if (!check)
                {
                    commit = false;
                }
                else
                {
                    throw new BusException("the value from transaction action is invalid.");
                }
            }
        }
        (query as QueryBase).CommitOrRollback(context, commit);
    }
}
}
