namespace MelmeTro.includes {
    /// <summary>
    /// Holds the dialer's run state that RasDialer keeps as idocPortSettingsForm_rst.SettingsStore.
    /// </summary>
    internal sealed partial class idocPortSettingsForm_rst {
        internal sealed class SettingsStore {
            internal int q, o;
            internal string U, f, D, p;
            internal System.IntPtr n;
            internal byte[] V;
            internal nsoftware.Sys.Internal.Public.RasDialFunc w;
            internal bool idc, X, s;
            internal QuadeRix.IErrorReporter y;
        }
    }
}
