/*
 * Removes one port transaction record, found by message id, port and direction, together with the
 * files tied to it. Exec reads the inputs and then works inside one database transaction. It first
 * reads the record's file path and status, then deletes the row, then handles the message folders
 * and the stored file for that message. Both SQL statements use the direction as normalized by
 * GetDB2ActionType, and an unknown direction throws before any row is deleted. Any failure is
 * rethrown as an RSBException named DeleteTransaction.
 */
using MelmeTro;
using QuadeRix;
using System;

namespace MelmeTro.PortOps
{  
    public class DeleteTransactionLogs : TransactionTable, RSBOperation
    {
        internal sealed class ExecState {
            internal QuadeRix.ElementList localEndpoint, peerEndpoint, tracker;
            internal QuadeRix.PdfObject q;
            internal QuadeRix.ByteBuffer5 remote;
            internal int retryCount;
        }
        /// <summary>
        /// Describes three required inputs, with direction limited to Send or Receive.
        /// </summary>
        public string Info()
        {

            return @"<rsb:info desc='Delete transaction log.'><input name='portid' description='The id of the port.' required='true'/><input name='messageid' description='The message Id.' required='true'/><input name='direction' description='The direction of the file transaction.' values='Send,Receive' required='true'/></rsb:info>";
        }

        public void Exec(RSBContext context)
        {
            try
            {
                try
                {
                    Initialize(context);

                    String portId = context.GetInput("portid");
                    Object directionValue = context.GetInput("direction");
                    String messageId = context.GetInput("messageid");
                    Port2.GetPortTypeOf(DbHelper.ReadDataPath(context), portId);
                    // Stays false unless all three steps below return, so EndTransaction learns
                    // whether the work finished.
                    Boolean transaction = false;

                    // With an empty message id nothing is read or deleted, and Exec returns
                    // without output.
                    if (FileUtils.IsNullOrEmpty(messageId) == false)
                    {
                        String userId = DbHelper.ReadDataPath(context);

                        try
                        {
                            Database.StartTransaction(null);

                            // Get the file paths and delete the transaction log.
                            String[] filepaths = new String[2];
                            // The path and status must be read before the row is deleted, because
                            // afterwards the SELECT would find nothing. Slot 0 is later passed on
                            // as filePath and slot 1 as status, and both stay null when no row
                            // matches.
                            GetTransactionsLogsAndFilePaths(messageId, directionValue, portId, filepaths);
                            DeleteTransactionLog(messageId, directionValue, portId);
                            DeleteExchangedFiles(userId, directionValue, portId, messageId, filepaths[0], filepaths[1]);
                            transaction = true;
                        }
                        finally
                        {
                            // Runs whether or not a step threw, and passes true only when the
                            // read, the delete and the file handling all returned.
                            Database.EndTransaction(transaction);
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Wraps every failure, including the Invalid Direction error, so callers see a
                    // single DeleteTransaction error carrying the original message.
                    throw new RSBException("DeleteTransaction", FileUtils.ExceptionMessage(exception));
                }
            }
            finally
            {
                Database.GetAutoCommit();
            }
        }

        // Deletes from either an individually specified transaction log or the entire log based directional input.
        private void DeleteTransactionLog(String messageId, Object directionValue, String portId)
        {
            Object sql = null;
            // Clears parameters left from a previous command, so only the parameters added below
            // are bound.
            Database.ResetCommand();
            // With a message id only that message's row is removed; without one, every row for the
            // port in that direction is removed.
            if (FileUtils.IsNullOrEmpty(messageId) == false)
            {
                sql = "DELETE FROM app_transactions WHERE messageid=@messageid and direction=@direction and portid=@portid";
                Database.AddInputParameter("messageid", messageId);
            }
            else
            {
                sql = "DELETE FROM app_transactions WHERE direction=@direction and portid=@portid";
            }

            // Direction and portid are bound after the branch because both statements use them. An
            // unknown direction throws here, before the statement runs.
            Database.AddInputParameter("direction", GetDB2ActionType((String)directionValue));
            Database.AddInputParameter("portid", portId);
            Database.ExecuteNonQueryOnly((String)sql);
        }

        // Gets the file path and the status of the transaction log.
        private void GetTransactionsLogsAndFilePaths(String messageId, Object directionValue, String portId, String[] parameters)
        {
            Database.ResetCommand();
            // Matches on the same three keys as the DELETE, so it reads the row that is about to
            // be removed.
            Object sql = "SELECT filepath,status FROM app_transactions WHERE messageid=@messageid and direction=@direction and portid=@portid";
            Database.AddInputParameter("messageid", messageId);
            Database.AddInputParameter("direction", GetDB2ActionType((String)directionValue));
            Database.AddInputParameter("portid", portId);

            Object resultSet = Database.Query((String)sql);
            try
            {
                // Only the first row is examined. If the query yields no DataResult or no row, the
                // array is left as it was.
                if ((resultSet is DataResult) && ((DataResult)resultSet).Read())
                {
                    // Walks every column of that row and skips empty values. A column whose string
                    // value equals filepath or status, ignoring case, has its column name stored
                    // in slot 0 or slot 1.
                    for (int i = 0; i < ((DataResult)resultSet).GetFieldCount(); i++)
                    {
                        Object field = ((DataResult)resultSet).GetStringValue(i);
                        if (FileUtils.IsNullOrEmpty((String)field) == false)
                        {
                            if (TextCodec.EqualsIgnoreCase((String)field, "filepath"))
                            {
                                parameters[0] = ((DataResult)resultSet).GetFieldName(i);
                            }
                            else if (FileUtils.IsNullOrEmpty((String)field) == false && TextCodec.EqualsIgnoreCase((String)field, "status"))
                            {
                                parameters[1] = ((DataResult)resultSet).GetFieldName(i);
                            }
                        }
                    }
                }
            }
            finally
            {
                // Closes the result in every case, including when reading a column throws.
                if (resultSet is DataResult)
                {
                    ((DataResult)resultSet).Close();
                }
            }
        }

        // Converts the input direction to the database format/value
        private static String GetDB2ActionType(String direction)
        {
            // Matching ignores case but returns the constant itself, so "send" or "SEND" is stored
            // with SendDirection's own spelling.
            if (TextCodec.EqualsIgnoreCase(direction, SendDirection))
            {
                return SendDirection;
            }
            else if (TextCodec.EqualsIgnoreCase(direction, ReceiveDirection))
            {
                return ReceiveDirection;
            }
            else
            {
                // Any other value ends the operation with an Invalid Direction error.
                throw new RSBException("DeleteTransactionLogs", "Invalid Direction");
            }
        }

        /// <summary>
        /// Method to delete the files associated with a deleted transaction.
        /// </summary>
        /// <param name="userId">
        /// The user data path the port belongs to.
        /// </param>
        /// <param name="directionValue">
        /// The direction belonging to the transaction. Whether the file is Sending or receiving.
        /// </param>
        /// <param name="portId">
        /// The port id associated with the transaction.
        /// </param>
        /// <param name="messageId">
        /// The message id of the transaction.
        /// </param>
        /// <param name="filePath">
        /// The file path of the file associated with the transaction that is going to get deleted.
        /// </param>
        /// <param name="status">
        /// The status of the transaction.
        /// </param>
        private void DeleteExchangedFiles(String userId, Object directionValue, String portId, String messageId, String filePath, String status)
        {
            Port2 port = Port2.GetPort(userId, portId);
            String destinationPath = null;
            // When called from Exec, the direction has already passed GetDB2ActionType, so one of
            // these two branches sets destinationPath.
            if (TextCodec.EqualsIgnoreCase((String)directionValue, ReceiveDirection))
            {
                destinationPath = port.GetReceivedSubfolder();
            }
            else if (TextCodec.EqualsIgnoreCase((String)directionValue, SendDirection))
            {
                destinationPath = port.GetSentSubfolder();
            }

            // The message's entry is the chosen sent or received subfolder joined with the message
            // id.
            String messagePath = FileUtils.CombineRelativePath(destinationPath, messageId);
            if (FileUtils.FileExists(messagePath))
            {
                FileUtils.CreateFolderRecursive(messagePath);
            }

            // Sent messages also have an entry named by the message id under the port's async MDN
            // folder, which is handled the same way.
            if (TextCodec.EqualsIgnoreCase((String)directionValue, "send"))
            {
                String mdnPath = FileUtils.CombineRelativePath(port.GetAsyncMdnFolder(), messageId);
                if (FileUtils.FileExists(mdnPath))
                {
                    FileUtils.CreateFolderRecursive(mdnPath);
                }
            }

            // The stored file is handled only when a status was read, that status is not Send
            // Error, Receive Error or MDN Error, and the file path is non-empty and exists.
            if (FileUtils.IsNullOrEmpty(status) == false && !TextCodec.EqualsIgnoreCase(status, "Send Error") && !TextCodec.EqualsIgnoreCase(status, "Receive Error") && !TextCodec.EqualsIgnoreCase(status, "MDN Error") && FileUtils.IsNullOrEmpty(filePath) == false && FileUtils.FileExists(filePath))
            {
                String extension = FileUtils.ToStringOrEmpty(filePath);
                // A value matching .eml is handed to MimeMessage3 with the port id; any other
                // value goes to FileUtils.DeleteDirectory.
                if (TextCodec.EqualsIgnoreCase(extension, ".eml"))
                {
                    MimeMessage3.LoadMessage(port.GetPortId(), filePath).Reset();
                }
                else
                {
                    FileUtils.DeleteDirectory(filePath);
                }
            }
        }
    }
}
