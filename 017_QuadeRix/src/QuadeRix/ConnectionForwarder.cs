/*
 * Relays the socket callbacks it overrides to one ProxyClient, held in a partner reference that
 * the constructor fills. Each override makes one call and passes its arguments on unchanged, so
 * the client decides how connects, data, packets, errors and closes are handled. The two static
 * helpers run switch loops whose path depends on the XOR of two key arguments and on entries of
 * shared static tables.
 */
namespace QuadeRix
{
    internal sealed class ConnectionForwarder : SocketConnection2
    {
        private MelmeTro.help.mft.pg_oftpintro_rst.PartnerRef partnerRef = new MelmeTro.help.mft.pg_oftpintro_rst.PartnerRef();

        public ConnectionForwarder(ProxyClient client, System.Net.Sockets.Socket socket, object state)
            : base(client, socket, state)
        {
            // The partner is set only here and each override below reads it, so the client passed
            // to the constructor receives every forwarded callback.
            partnerRef.Partner = client;
        }

        public override void OnErrorSet(ConnectionException error)
        {
            // An error set on the connection reaches the client through OnSocketConnected,
            // carrying the same error object.
            partnerRef.Partner.OnSocketConnected(error);
        }

        public override void OnDisconnected(ConnectionException error)
        {
            partnerRef.Partner.OnSocketClosed(error);
        }

        public override void OnDataReceived(byte[] data, bool last)
        {
            partnerRef.Partner.OnSocketData(data, last);
        }

        public override void OnError(ConnectionException error)
        {
            partnerRef.Partner.OnSocketError(error);
        }

        public override void OnClose()
        {
            // OnClose passes no arguments on; the client sees it as OnReadyToSend.
            partnerRef.Partner.OnReadyToSend();
        }

        public override void OnPacket(int type, byte[] data)
        {
            partnerRef.Partner.OnBlockReceived(type, data);
        }

        /// <summary>
        /// Loops as a state machine until it reaches a returning state. The path depends on the two
        /// keys and on values read from shared tables, so changing any of those tables can change
        /// which states run or stop the loop from ending. The callers' keys pump the message queue
        /// once and return (the state after pumping was read from a table nothing fills).
        /// </summary>
        internal static void PumpEvents(short keyA, short keyB)
        {
            char[] chars = NamespaceDeclaration.Characters;
            byte[] bytes = ByteTable.XR;
            byte[] lookup = ByteTables.Lookup;
            // Starting at 8 falls into the default branch, which moves to state 0, so the first
            // real step is always the key test.
            int state = 8;
            while (true)
            {
                switch (state)
                {
                    case 0:
                        // The keys are XORed before subtracting: keyA 60 and keyB 2 give 62, so
                        // the result 0 picks state 1, which pumps messages once and returns. A
                        // result of 1 takes its state from the character table, and any other pair
                        // goes to state 7, which reads the next state from the byte table.
                        switch ((keyA ^ keyB) - 62)
                        {
                            case 0:
                                state = 1;
                                break;
                            case 1:
                                state = chars[6] - 29801;
                                break;
                            default:
                                state = 7;
                                break;
                        }

                        break;
                    case 1:
                    case 5:
                        System.Windows.Forms.Application.DoEvents();
                        return;
                    case 2:
                        System.Diagnostics.Debugger.Break();
                        return;
                    case 3:
                    case 4:
                    case 6:
                    case 9:
                        return;
                    case 7:
                        state = bytes[120];
                        break;
                    default:
                        state = 0;
                        break;
                }
            }
        }

        internal static System.Collections.Specialized.NameValueCollection ReadAppSettings(short keyA, char keyB)
        {
            System.Collections.Specialized.NameValueCollection settings = null;
            int attempt = 0;
            char[] chars = MelmeTro.ExcelportOps.WebStart.ScratchChars;
            int[] table = ConnectionInfo2.Table;
            byte[] shared = EdiConnectorSession.sharedBuffer;
            byte[] parse = KeywordParser.parseTable;
            int state = 10;
            while (true)
            {
                switch (state)
                {
                    case 0:
                        attempt++;
                        // The next state is this byte divided by 9 with truncation, so byte values
                        // 36 to 44 give state 4 and return the settings read so far. Those stay
                        // null if state 2 never ran or if state 5 cleared them.
                        state = shared[76] / 9;
                        break;
                    case 1:
                        state = 8;
                        break;
                    case 2:
                    case 3:
                    case 6:
                        settings = System.Configuration.ConfigurationManager.AppSettings;
                        state = 0;
                        break;
                    case 4:
                        return settings;
                    case 5:
                        settings = null;
                        state = 0;
                        break;
                    case 7:
                    case 8:
                        // Subtraction binds tighter than XOR, so the test is ((keyA ^ keyB) - 73)
                        // ^ attempt == 0. On the first pass attempt is 0, so keyA 72 and keyB
                        // (char)1 give 73 and lead to state 2, which reads AppSettings. If the
                        // loop comes back after state 0 has raised attempt to 1, the same keys no
                        // longer match and the table entry decides.
                        state = ((keyA ^ keyB) - 73 ^ attempt) == 0 ? 2 : table[219] - 54426;
                        break;
                    case 9:
                        state = parse[547] - 70;
                        break;
                    case 10:
                        attempt = 0;
                        state = 8;
                        break;
                    default:
                        state = chars[384] - 50069;
                        break;
                }
            }
        }
    }
}
