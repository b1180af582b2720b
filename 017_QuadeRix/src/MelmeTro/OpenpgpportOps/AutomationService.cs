using System.Security.Cryptography;

namespace MelmeTro.OpenpgpportOps {
	/// <summary>The OpenPGP port's AutomationService, as far as its callers name it.</summary>
	public partial class AutomationService {

		/// <summary>Hashes the last block (TransformFinalBlock); the last two arguments are not used.</summary>
		internal static byte[] TransformData<T0>(T0 hash, byte[] buffer, int offset, int count, int check1, int check2) where T0 : HashAlgorithm {
			return hash.TransformFinalBlock(buffer, offset, count);
		}
	}
}
