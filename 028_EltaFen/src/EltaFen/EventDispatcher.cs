/*
 * Queues named events in a shared list and keeps a background thread running to process them. The
 * constructor creates that list and an EventRunner that receives the same list and session.
 * PublishEvent adds each event to the list while holding a lock on it. If no live worker thread
 * exists, it starts a new one on the runner's Run, then signals the list. StopWorker sets the
 * runner's stopped flag under the same lock. A failure while publishing is reported as an error
 * event to the log operation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using MelmeTro;
using System.Xml.Schema;
using System.Management;

namespace EltaFen {
	/// <summary> 
	/// Queues script events and hands them to a background worker. 
	/// </summary> 
	internal sealed class EventDispatcher {
		public SolviTiaor Session ;
		private ObjectList EventIDseed ;
		private Thread EventQueue ;
		private RsaKeyParts.PartsHolder _queue ;
		
		public EventDispatcher( SolviTiaor argumentData )
		{
			this._queue = new RsaKeyParts.PartsHolder();
			this.Session = null;
			this._queue.key = null ;
			EventIDseed = null;
			EventQueue = null ;
			Session = argumentData;
			EventIDseed = new ObjectList();
			// The runner gets the same list instance, so both sides share the queue and its lock.
			EventRunner EventBatch = new EventRunner ( argumentData , EventIDseed );
			this._queue.key = EventBatch ;
		}

		public void StopWorker ( )
		{
			ObjectList Queue = EventIDseed;
			
			// Taking the queue lock keeps the stop flag from changing while an event is being
			// added or a thread is being started.
			lock ( Queue ) 
			{
				this._queue.key.stopped = true;
			}
		}

		public void Publish ( string name , FeedData input , RSBCallback callback )
		{
			PublishEvent ( name , input , callback , null , null );
		}

		public void PublishEvent ( string name , FeedData input , RSBCallback callback , FeedData options , FeedData meta )
		{
			if ( ValueConverter.IsStopping ( ) )
			{
				return;
			}

			try
			{
				if ( name == null || ConnectionBase.MeasureLength<string> ( name , 809 , '\u033D' ) < 1 || Session == null )
				{
					return;
				}

				ScriptEvent scriptEvent = new ScriptEvent ( name , input , callback , options , meta );
				ObjectList Queue = EventIDseed;

				lock ( Queue )
				{
					ArchiveStreamService.StorageUri.AddEntry<ArrayList, object> ( EventIDseed , scriptEvent , 245 , 243 );
					// A new thread is created only when none exists or the previous one has ended;
					// otherwise the running worker picks up the new entry after the signal.
					if ( !( EventQueue != null && MiscHelpers2.IsThreadAlive<Thread> ( EventQueue , 619 , 619 ) ) )
					{
						EventQueue = new Thread ( new ThreadStart ( this._queue.key.Run ) );
						SessionWriter.StartThread<Thread> ( EventQueue , '\u0301' , '\u0322' );
					}
					FileHelper.Signal ( EventIDseed );
				}
			}
			catch ( Exception ex )
			{
				// Skipping when the failing event is the log operation itself stops a failed log
				// event from republishing itself without end.
				bool skip = LogSettings.IsNullOrEmpty ( SolviTiaor.LogOperation )
					|| S3FileService.S3Location.StringEquals<string, string> (
						ObjectStack.ToLowerText<string> ( name , 570 , 519 ),
						ObjectStack.ToLowerText<string> ( SolviTiaor.LogOperation , 899 , 958 ),
						237 , 151 );
				if ( !skip )
				{
					FeedData error = new FeedData ( );
					error.Set ( "message" , MelmeTro.BeldeVio.AuthenticateUser.Concat<string, string, string, string> ( "Exception caused when trying to execute the event " , name , ".\n" , ArchiveException.GetMessage ( ex ) , 486 , '\u01E9' ) );
					error.Set ( "script" , name );
					error.Set ( "type" , "error" );
					error.Set ( "timestamp" , Logger.GetTimestamp ( ) );
					Publish ( SolviTiaor.LogOperation , error , callback );
				}
			}
		}
	}
}
