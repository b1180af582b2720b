namespace QuadeRix
{
    /// <summary>
    /// Holds the one event a worker thread of a FirewallConnection hands to the connection's
    /// master thread: Run, called there, raises it, and IsIdle is true once nothing waits.
    /// </summary>
    internal sealed class PendingCommand
    {
        private const int CommandNone = 0;
        private const int CommandText = 1;
        private const int CommandCertificate = 2;
        private const int CommandSslComplete = 3;
        private const int CommandSslError = 4;
        private const int CommandStatus = 5;
        private const int CommandConnected = 6;
        private const int CommandDisconnected = 7;

        private FirewallConnection connection;
        private int command;
        private string text;
        private ProtocolException error;
        private byte[] certificate;
        private string certSubject;
        private string certIssuer;
        private string certStatus;
        private bool[] accept;
        private object firstSession;
        private object secondSession;

        internal PendingCommand(FirewallConnection connection)
        {
            this.connection = connection;
        }

        internal void ScheduleQuery(string text)
        {
            this.text = text;
            command = CommandText;
        }

        internal void ScheduleWrite(byte[] certificate, string certSubject, string certIssuer, string certStatus, bool[] accept)
        {
            this.certificate = certificate;
            this.certSubject = certSubject;
            this.certIssuer = certIssuer;
            this.certStatus = certStatus;
            this.accept = accept;
            command = CommandCertificate;
        }

        internal void ScheduleReset(ProtocolException error)
        {
            this.error = error;
            command = CommandSslComplete;
        }

        internal void ScheduleInvoke(ProtocolException error, object firstSession, object secondSession)
        {
            this.error = error;
            this.firstSession = firstSession;
            this.secondSession = secondSession;
            command = CommandSslError;
        }

        internal void ScheduleNamed(string text, ProtocolException error)
        {
            this.text = text;
            this.error = error;
            command = CommandStatus;
        }

        internal void ScheduleAction(ProtocolException error)
        {
            this.error = error;
            command = CommandConnected;
        }

        internal void ScheduleClose(ProtocolException error)
        {
            this.error = error;
            command = CommandDisconnected;
        }

        /// <summary>
        /// Raises the waiting event on the calling (master) thread; the marker is cleared after the
        /// call, so a waiting worker goes on only once the event has run.
        /// </summary>
        internal void Run()
        {
            switch (command)
            {
                case CommandText:
                    connection.AppendText(text);
                    break;
                case CommandCertificate:
                    connection.ValidateCredentials(certificate, certSubject, certIssuer, certStatus, accept);
                    break;
                case CommandSslComplete:
                    connection.OnSslComplete(error);
                    break;
                case CommandSslError:
                    connection.OnSslError(error, firstSession, secondSession);
                    break;
                case CommandStatus:
                    connection.RaiseRemoteError(text, error);
                    break;
                case CommandConnected:
                    connection.FinishWithError(error);
                    break;
                case CommandDisconnected:
                    connection.OnDisconnected(error);
                    break;
            }
            command = CommandNone;
        }

        internal bool IsIdle()
        {
            return command == CommandNone;
        }
    }
}
