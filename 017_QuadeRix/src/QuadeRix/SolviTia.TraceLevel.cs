/*
 * Three int levels numbered 0 to 2. The name clashes with System.Diagnostics.TraceLevel, so a file
 * importing both namespaces must qualify it.
 */
namespace QuadeRix {
    public enum TraceLevel : int {
        Level0 = 0,
        Level1 = 1,
        Level2 = 2,
    }
}
