namespace ZipOpsc
{
	/// <summary>The worker holder of ArchiveWrapper (its Worker is the GZIP worker).</summary>
	internal sealed class ArchiveWrapperHolders
	{
		internal sealed class GzipWorkerHolder
		{
			internal ZipArchiveWorker Worker;
		}
	}

	/// <summary>The round-count holder of the TEA algorithm and transforms (Value).</summary>
	internal sealed class TeaStateHolders
	{
		internal sealed class StateHolder
		{
			internal int Value;
		}
	}

	/// <summary>The key word holders of the XTEA encryptor (s) and the triple TEA decryptor.</summary>
	internal sealed class KeyStore
	{
		internal sealed class KeySchedule
		{
			internal uint[] s;
		}

		internal sealed class KeyHolder
		{
			internal uint[] workingKey;
		}
	}

	/// <summary>
	/// The base of the block decryptors (DesDecryptor, IdeaDecryptor, TeaDecryptor, XteaDecryptor,
	/// BlowfishFeedbackTransform): ModeTransformBase, whose ProcessRounds they override; also the
	/// host of the worker holder JarWorkerHolder of ArchiveFacade (its Worker is the JAR worker).
	/// </summary>
	internal abstract class AssemblyLoader : ModeTransformBase
	{
		protected AssemblyLoader(byte[] iv, int blockSize, int feedbackSize, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(iv, blockSize, feedbackSize, mode, padding)
		{
		}

		internal static int ResolveKeyLength<T0>(T0 algorithm, char key1, int key2) where T0 : System.Security.Cryptography.SymmetricAlgorithm
		{
			return algorithm.BlockSize;
		}

		internal sealed class JarWorkerHolder
		{
			internal JarArchiveWorker Worker;
		}
	}

	/// <summary>The holders that BlockCipherEncryptorBase's ContextWrapper and TransformState name.</summary>
	internal sealed class ContextOwner
	{
	}

	internal sealed class DeflateSource
	{
	}

	internal sealed class DeflateSink
	{
	}

	internal sealed class DeflateCursor
	{
	}

	/// <summary>The holder of ZipEntryReadStream: the bzip2 entry stream it signals (T).</summary>
	internal sealed class ZipHelpers
	{
		internal sealed class HelperState
		{
			internal FenreNix.BZip2Stream T;
		}
	}

	/// <summary>The base of TeaCore, whose members are all its own.</summary>
	internal abstract class BlockCoreBase
	{
	}
}
