/*
 * Holds the connection's shared state: the receive buffer and parsed text, source and target
 * settings for file transfer, byte counters, and the socket-based constructor.
 */
using System.Net.Sockets;

namespace XmlOpsu
{
	internal partial class StreamingConnection : BaseClient
	{
        protected internal static byte[] SpaceBytes = ArrayHelper.ToBytes(" ");
        protected internal static byte[] DashBytes = ArrayHelper.ToBytes("-"); 

		protected internal int TimeoutSeconds;
		protected internal ByteBuffer ReceiveBuffer = new ByteBuffer();
		protected internal string ReceivedText = null;
		protected internal StreamWrapper2 SourceStream = null;
		protected internal string SourcePath = "";
		protected internal string TargetPath = "";
        protected internal int ErrorAction = 0;
        protected internal StreamWrapper2 LocalStream = null;
        private RandomAccessStream dataFileStream = null;
		internal long ReceivedBytes = 0L;
		protected internal HashFactory[] ReceiveSlots = new HashFactory[] { new HashFactory(), new HashFactory() };
		/// <summary>
		/// UpdateState compares GetActivity against this value.
		/// </summary>
		internal int IdleState = 0;


		internal StreamingConnection(object sender, Socket socket, object poCallback): 
            base(sender, socket, poCallback)
		{
			// Sets 60 retries and synchronized events.
			this.SetRetries(60);
			((TimedSession)this).SetSynchronizeEvents(true);
		}
	}
}
