/*
 * Holds one deferred callback for a ProxyClient. Each Queue method records an action code and its
 * arguments in a single pending slot, and Execute later delivers that action to the client under a
 * lock on the client's syncObject. Only one action is kept, so queueing again before Execute
 * replaces the earlier action, and the error, tag and path fields are shared between actions.
 * IsIdle reports whether the slot is empty. ExtractUriPart is a static switch loop, driven by two
 * keys and shared tables, that returns a URI's host, its local path or null.
 */
namespace QuadeRix
{
    internal sealed class OperationQueue
    {
        /// <summary>
        /// Action codes start at 2. A value of 0 in pending.Index means nothing is queued, which is
        /// what IsIdle tests.
        /// </summary>
        private const int ActionName = 2;
        private const int ActionData = 3;
        private const int ActionError = 4;
        private const int ActionAbort = 5;
        private const int ActionCall = 6;
        private const int ActionEnd = 7;
        private const int ActionFinish = 8;
        private string endText;
        private object callArgument;
        private byte[] data;

        private MelmeTro.includes.oftpProfileSettingsForm_rst.ConnectionState2 pending =
            new MelmeTro.includes.oftpProfileSettingsForm_rst.ConnectionState2();

        internal OperationQueue(ProxyClient client)
        {
            pending.Connection = client;
            // Execute locks this object, which is the client's syncObject, so delivery is
            // serialized with any other code that locks it.
            pending.State = ((SessionBase)client).syncObject;
        }

        internal void QueueError(ConnectionException error)
        {
            pending.Index = ActionError;
            pending.Owner = error;
        }

        internal void QueueEnd(string text, ConnectionException error)
        {
            pending.Index = ActionEnd;
            endText = text;
            pending.Owner = error;
        }

        internal void QueueAbort(ConnectionException error)
        {
            pending.Index = ActionAbort;
            pending.Owner = error;
        }

        internal void QueueData(byte[] bytes, string host, string name, string path, bool[] flags)
        {
            pending.Index = ActionData;
            data = bytes;
            pending.Host = host;
            pending.Name = name;
            pending.Path = path;
            pending.Flags = flags;
        }

        internal void QueueName(string path)
        {
            pending.Index = ActionName;
            pending.Path = path;
        }

        internal void QueueCall(ConnectionException error, object tag, object argument)
        {
            pending.Index = ActionCall;
            pending.Owner = error;
            pending.Tag = tag;
            callArgument = argument;
        }

        internal void QueueFinish(ConnectionException error)
        {
            // Tag and argument are cleared so that values left by an earlier QueueCall do not
            // accompany this action.
            pending.Index = ActionFinish;
            pending.Owner = error;
            pending.Tag = null;
            callArgument = null;
        }

        internal void Execute()
        {
            object sync = pending.State;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(sync, 'ΰ', 921);
            try
            {
                int action = pending.Index;
                // The slot is emptied before the callback runs, so an action that a callback
                // queues stays pending instead of being wiped. A code with no matching case is
                // dropped.
                pending.Index = 0;
                // Error, End and Abort are delivered through RaiseConnected, RaiseStatus and
                // RaiseDisconnected; Call and Finish go through OnSslStatus and OnSslHandshake.
                switch (action)
                {
                    case ActionName:
                        pending.Connection.OnMessage(pending.Path);
                        break;
                    case ActionData:
                        pending.Connection.OnReceive(data, pending.Host, pending.Name, pending.Path, pending.Flags);
                        break;
                    case ActionCall:
                        pending.Connection.OnSslStatus(pending.Owner, pending.Tag, callArgument);
                        break;
                    case ActionFinish:
                        pending.Connection.OnSslHandshake(pending.Owner);
                        break;
                    case ActionError:
                        pending.Connection.RaiseConnected(pending.Owner);
                        break;
                    case ActionEnd:
                        pending.Connection.RaiseStatus(endText, pending.Owner);
                        break;
                    case ActionAbort:
                        pending.Connection.RaiseDisconnected(pending.Owner);
                        break;
                }

                // This runs only when the callback returns normally. If the callback throws, this
                // step is skipped, while the finally block still releases the lock.
                NetworkHelper.ReleaseObject(pending.State);
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(sync, '˱', 758);
            }
        }

        internal bool IsIdle()
        {
            return pending.Index == 0;
        }

        internal static string ExtractUriPart<TUri>(TUri uri, char keyA, short keyB) where TUri : System.Uri
        {
            string part = null;
            byte[] resources = MelmeTro.src.switchPort_rst.ResourceBytes;
            byte[] lookup = ByteTables.Lookup;
            char[] separators = ElementEnumerator.Separators;
            byte[] defaults = DefaultBagAttributes.Defaults;
            char[] buffer = XmlWriterHandle.CharBuffer;
            // Starting at 3 leads to 12, the key test. A value of (keyB ^ keyA) - 44 equal to 0 or
            // 1 takes the next state from a table. Any other value goes to state 5, which sets the
            // result to null and then reads its next state from a table.
            int state = 3;
            while (true)
            {
                switch (state)
                {
                    case 0:
                        part = uri.Host;
                        state = defaults[312] - 56;
                        break;
                    case 1:
                        // Before returning, entry 81 of the shared ConnectionInfo2.Table is XORed
                        // with keyB and masked with 211, so later readers of that table see a
                        // changed value. For example, an entry of 0 with keyB 100 becomes 64.
                        ConnectionInfo2.Table[81] = (ConnectionInfo2.Table[81] ^ keyB) & 211;
                        return part;
                    case 2:
                        part = uri.LocalPath;
                        state = 1;
                        break;
                    case 3:
                    case 8:
                        state = 12;
                        break;
                    case 4:
                    case 5:
                        part = null;
                        state = separators[135] - 12474;
                        break;
                    case 7:
                        state = buffer[537] - 54795;
                        break;
                    case 9:
                    case 11:
                        return part;
                    case 12:
                        switch ((keyB ^ keyA) - 44)
                        {
                            case 0:
                                state = resources[74] - 45;
                                break;
                            case 1:
                                state = lookup[284] - lookup[45];
                                break;
                            default:
                                state = 5;
                                break;
                        }

                        break;
                    default:
                        state = 3;
                        break;
                }
            }
        }
    }
}
