/*
 * Assigns 0, 1 and 2 to three static members inherited from ConstantsBase.
 */
namespace HttpOperations {
    internal sealed class ConstantDefaults : ConstantsBase {
        /// <summary>
        /// Runs once, before ConstantDefaults is first constructed or its own statics are touched.
        /// </summary>
        static ConstantDefaults() {
            X = 0;
            u = 1;
            P = 2;
        }
    }
}
