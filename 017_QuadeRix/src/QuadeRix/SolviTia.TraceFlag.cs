/*
 * Two int values with Flag0 as zero; without a [Flags] attribute they act as plain alternatives,
 * not as combinable bits.
 */
namespace QuadeRix {
    public enum TraceFlag : int {
        Flag0 = 0,
        Flag1 = 1,
    }
}
