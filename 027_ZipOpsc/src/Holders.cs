namespace ZipOpsc
{
	/// <summary>The worker holder of ArchiveWrapper (the GZIP worker l).</summary>
	internal sealed class A
	{
		internal sealed class Y
		{
			internal ZipArchiveWorker l;
		}
	}

	/// <summary>
	/// The base of the block decryptors (DesDecryptor, IdeaDecryptor, TeaDecryptor, XteaDecryptor,
	/// BlowfishFeedbackTransform): ModeTransformBase, whose ProcessRounds they override; also the
	/// host of the worker holder ac of ArchiveFacade (the JAR worker A).
	/// </summary>
	internal abstract class AssemblyLoader : ModeTransformBase
	{
		protected AssemblyLoader(byte[] iv, int blockSize, int feedbackSize, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(iv, blockSize, feedbackSize, mode, padding)
		{
		}

		internal sealed class ac
		{
			internal qD A;
		}
	}
}
