/*
 * Compile-time constants, whose values C# copies into each referencing call site, so any change
 * takes effect only after that code is recompiled.
 */
namespace QuadeRix {
    internal static class ProductInfo {
        public const string Version = "16.0.5976.0";
        public const string ComponentName = "Connect";
        public const string VendorName = "MelmeTro";
    }
}
