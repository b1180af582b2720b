namespace QuadeRix
{
	/// <summary>
	/// The command session SshClientAdapter runs: SshCommandChannel's exec channel, with its events
	/// going to the IOutputBuffer host (SshChannelBase.Host) instead of an IQueueWriter.
	/// </summary>
	internal sealed class CipherSetup : SshCommandChannel
	{
		public CipherSetup(object sink, object context) : base(sink, context)
		{
			Host = sink as IOutputBuffer;
		}

		public override void SetSettingsObject(object settings)
		{
			if (settings is IOutputBuffer)
			{
				Host = (IOutputBuffer)settings;
			}
			base.SetSettingsObject(settings);
		}

		public override void Detach()
		{
			Host = null;
			base.Detach();
		}

		public override void OnError(int code, string description)
		{
			if (Host != null)
			{
				Host.OnDebugMessage(code, description);
			}
		}

		public override void OnClosed(int code, string description)
		{
			if (Host != null)
			{
				Host.OnError(code, description);
			}
		}

		public override void OnResult(int code, string description)
		{
			if (Host != null)
			{
				Host.OnWarning(code, description);
			}
		}

		public override void WriteStdErr(byte[] data)
		{
			if (Host != null)
			{
				Host.OnDataReceived(data);
			}
		}

		public override void WriteStdOut(byte[] data)
		{
			if (Host != null)
			{
				Host.OnDataSent(data);
			}
		}

		internal static void V<T0>(T0 algorithm, int blockSize, int key1, char key2) where T0 : System.Security.Cryptography.SymmetricAlgorithm { algorithm.BlockSize = blockSize; }
	}
}
