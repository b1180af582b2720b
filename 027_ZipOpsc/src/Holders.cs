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
	/// BlowfishFeedbackTransform) and host of the worker holder ac of ArchiveFacade (the JAR
	/// worker A). The decryptor members are not written yet.
	/// </summary>
	internal abstract class AssemblyLoader
	{
		internal sealed class ac
		{
			internal qD A;
		}
	}
}
