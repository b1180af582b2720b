namespace MelmeTro.help.mft {
    using QuadeRix;

    /// <summary>The upgrade introduction help page; BusConnection5 keeps its engine in the holder below.</summary>
    internal sealed partial class pg_upgradeintro_rst {
        /// <summary>S is the IDoc engine the facade wraps, f the optional audit sink its events go on to.</summary>
        internal sealed class aiq {
            internal IdocSchemaGenerator S;
            internal IAuditSink f;
        }
    }
}
