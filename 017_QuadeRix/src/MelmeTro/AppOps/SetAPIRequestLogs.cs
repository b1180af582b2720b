using System.Security.Cryptography;

namespace MelmeTro.AppOps {
	/// <summary>SetAPIRequestLogs, as far as its callers name it.</summary>
	public partial class SetAPIRequestLogs {

		/// <summary>Sets the key size (Update.GetKeySize reads it back); the last two arguments are not used.</summary>
		internal static void ConfigureCipher<T0>(T0 algorithm, int size, char check1, int check2) where T0 : SymmetricAlgorithm {
			algorithm.KeySize = size;
		}
	}
}
