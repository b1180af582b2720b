/*
 * Holds at most one pending callback for a SocketControl and runs it later. Each Queue method
 * records a command code in the shared SessionState plus its arguments, and Execute dispatches on
 * that code to the matching SocketControl method. After dispatch, Execute resets the code to 0,
 * which IsIdle reports as nothing pending. Only one slot exists, so a caller must Execute, or
 * check IsIdle, before queuing again, or the earlier command is replaced.
 */
using System;
using System.Configuration.Install;
using System.Windows.Forms;
using System.Net.Sockets ;
using System.ServiceProcess;
namespace SyleNia
{
	internal sealed class DeferredCommand
	{
		////////////////////////////////////////////////////////////////////////////////
		//
		// Constants
		//
		////////////////////////////////////////////////////////////////////////////////

		private const int CommandPath=2;
		/// <summary>
		/// Codes run 2 to 8 and none is 0, so 0 can mean idle; a new command needs a distinct
		/// non-zero value and a matching case in Execute.
		/// </summary>
		private const int CommandBuild=3 ;
		private const int CommandStart=4 ;
		private const int CommandStop=5;
		private const int CommandJoin=6;
		private const int CommandOpen=7 ;
		private const int CommandClose=8 ;

		////////////////////////////////////////////////////////////////////////////////
		//
		// Fields
		//
		////////////////////////////////////////////////////////////////////////////////

		private SslChainException error;
		private string statusText ;
		private string extraText ;
		private string path ;
		/// <summary>
		/// Every queued command shares this state; the constructor sets its Context once, and every
		/// Execute call goes through that Context.
		/// </summary>
		private MessageProcessor.SessionState state=new MessageProcessor.SessionState();

		////////////////////////////////////////////////////////////////////////////////
		//
		// Constructors
		//
		////////////////////////////////////////////////////////////////////////////////

		//
		// Constructor - Initializes new instance
		//
		internal DeferredCommand(SocketControl control) {state.Context=control;}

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

		internal void QueueStart(SslChainException error)
		{
			// Queue methods only record; nothing reaches the control until Execute runs.
			state.Index=CommandStart;
			this.error=error;
		}
		
		internal void QueueOpen( string text, SslChainException error)
		{
			state.Index=CommandOpen;
			statusText=text;
			this.error=error;
		}

		internal void QueueStop( SslChainException error)
		{
			state.Index=CommandStop;
			this.error=error;
		}

		/// <summary>
		/// The error field is left untouched, and path is shared with QueuePath, so each overwrites
		/// the other's value.
		/// </summary>
		internal void QueueBuild( byte[] data, string label, string extra, string text, bool[] flags)
		{
			state.Index=CommandBuild;
			state.Data=data ;
			state.Label=label ;
			extraText=extra;
			path=text;
			state.Flags=flags ;
		}

		internal void QueuePath( string text)
		{
			state.Index=CommandPath;
			path=text ;
		}
	
		internal void QueueJoin( SslChainException error,object tag, object payload)
		{
			state.Index=CommandJoin;
			this.error=error;
			state.Tag=tag ;
			state.Payload=payload ;
		}

		internal void QueueClose( SslChainException error)
		{
			state.Index=CommandClose;
			this.error=error;
			// Clearing drops any Tag and Payload left by an earlier QueueJoin.
			state.Tag=null ;
			state.Payload=null ;
		}

		internal void Execute()
		{
			// An index matching no case, including 0 after a previous Execute, calls nothing, and
			// the index is still reset to 0 below.
			switch( state.Index)
			{
				case CommandPath:
					state.Context.ForwardLogMessage( path);
					break;
				case CommandBuild:
					state.Context.BuildRequest( state.Data, state.Label, extraText, path, state.Flags);
					break;
				case CommandJoin:
					state.Context.OnSslSucceeded( error, state.Tag, state.Payload);
					break;
				case CommandClose:
					state.Context.OnSslComplete( error);
					break;
				case CommandStart:
					state.Context.NotifyConnected( error) ;
					break;
				case CommandOpen:
					state.Context.LogStatus( statusText, error);
					break;
				case CommandStop:
					state.Context.NotifyDisconnected( error);
					break;
			}
			// Only the code is reset; error, path, statusText and the other state values stay
			// until a later Queue call overwrites them.
			state.Index=0;
		}

		internal bool IsIdle()
		{
			return state.Index==0 ;
		}
	}
}
