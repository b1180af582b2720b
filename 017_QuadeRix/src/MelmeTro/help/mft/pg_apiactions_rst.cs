namespace MelmeTro.help.mft {
    using QuadeRix;

    /// <summary>The API actions help page; HttpRequestReader keeps its state in the holder below.</summary>
    internal sealed partial class pg_apiactions_rst {
        /// <summary>H holds the request parameters by name, q is set once parameters and body are loaded.</summary>
        internal sealed class ahg {
            internal MultiValueMap H;
            internal bool q;
        }
    }
}
