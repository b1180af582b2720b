namespace HttpOpsl {
internal sealed class CipherModeConfigurator : SignatureAlgorithmCodec {
    public CipherModeConfigurator() {
    }
    internal static void ConfigureMode<T0>(T0 algorithm, System.Security.Cryptography.CipherMode mode, short key1, char key2) where T0 : System.Security.Cryptography.SymmetricAlgorithm {
        algorithm.Mode = mode;
    }
}
} // namespace HttpOpsl
