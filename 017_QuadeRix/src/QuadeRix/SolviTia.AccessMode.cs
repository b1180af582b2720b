/*
 * Public enum with six int values whose numbers match their suffixes, so default(AccessMode) is
 * Mode0.
 */
namespace QuadeRix {
    public enum AccessMode : int {
        Mode0 = 0,
        Mode1 = 1,
        Mode2 = 2,
        Mode3 = 3,
        Mode4 = 4,
        Mode5 = 5,
    }
}
