using System;

using shared30l;

namespace shared30l
{
	/// <summary>
	/// Service that allows the
	/// user to write messages to the log.
	/// </summary>
	sealed class ServiceLogger : MelmeTro.RSBLogService
	{
		private QuerySession session;

		public ServiceLogger( QuerySession  session ) {
		this.session = session;
	}

		public void LogError( Exception  error ) {
		// Errors are logged at level "error" using the exception message text.
		Log( "error", ResultCache.ExceptionMessage( error, 962, 975 ) );
	}

		public void LogError( string  message ) {
		Log( "error", message );
	}

		public void Log( string  level,  string  message ) {
		session.userContext.m( session.settings.K, level, message );
	}
	}
}
