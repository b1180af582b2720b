/*
 * Adapts SocketConnection callbacks to a SocketControl, passing each callback's arguments straight
 * to one control method. It keeps no state besides the control reference. The mapping is not name
 * for name: a send failure goes to OnConnectFailed and a completed send goes to RaiseReadEvent.
 * The nested RequestState is a bare field holder with no behaviour.
 */
using System.Configuration.Install;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Windows.Forms;
namespace SyleNia
{
	internal sealed class ForwardingSession : SocketConnection
	{
		/// <summary>
		/// The same control is also passed to the base constructor; this copy is what the overrides
		/// call.
		/// </summary>
		private SocketControl control;

		public ForwardingSession(SocketControl control, Socket socket, object syncObject) : base(control,socket,syncObject)
		{
			this.control=control;
		}

		////////////////////////////////////////////////////////////////////////////////
		//
		// Properties
		//
		////////////////////////////////////////////////////////////////////////////////

		// None

		////////////////////////////////////////////////////////////////////////////////
		//
		// Public methods
		//
		////////////////////////////////////////////////////////////////////////////////

		public override void OnConnectFailed( SslChainException error) 
		{
			control.HandleConnectResult(error);
		}

		public override void OnSendFailed( SslChainException error) 
		{
			// The control cannot tell this send failure apart from a connect failure reported
			// through the same method.
			control.OnConnectFailed(error);
		}

		public override void  OnDataReceived( byte[] data, bool last) 
		{
			control.HandleReceivedData(data,last);
		}

		public override void OnSocketError( SslChainException error) 
		{
			control.OnDisconnectError(error);
		}

		public override void OnWritable() 
		{
			control.CheckPendingSend();
		}

		public override void  OnDataSent( int count, byte[] data) 
		{
			// The byte count and the data are passed on unchanged.
			control.RaiseReadEvent(count,data);
		}

		////////////////////////////////////////////////////////////////////////////////
		//
		// Private methods
		//
		////////////////////////////////////////////////////////////////////////////////

		// None

		internal sealed class RequestState
		{
			/// <summary>
			/// The empty constructor leaves Position at 0, IsComplete false and every reference
			/// null until a caller assigns them.
			/// </summary>
			internal int Position;
			internal CharBuilder Source;
			internal CharBuilder Target;
			internal bool IsComplete;
			internal string Name;
			internal string Title;
			internal ILogWriter Owner;

			internal RequestState()
			{
			}
		}
	}
}
