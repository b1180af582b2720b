using FenreNix;

namespace ZalroRex
{
	/// <summary>
	/// The worker that the window and the service start and stop.
	/// </summary>
	internal abstract class AppEngineHost
	{
		public abstract bool Initialize();
		public abstract void Shutdown();
	}

	/// <summary>
	/// Runs the web server through its listener; Start(true) reports a failure to the log only.
	/// </summary>
	internal sealed class AppEngine : AppEngineHost
	{
		private IListener listener = new AspNetListener();

		public override bool Initialize() {
			return listener.Start(true);
		}

		public override void Shutdown() {
			listener.Stop();
		}
	}
}
