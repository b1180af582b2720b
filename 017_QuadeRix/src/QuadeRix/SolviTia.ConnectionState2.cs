/*
 * Public enum with eight int states numbered 0 to 7; an unassigned field of this type holds
 * State0.
 */
namespace QuadeRix {
    public enum ConnectionState2 : int {
        State0 = 0,
        State1 = 1,
        State2 = 2,
        State3 = 3,
        State4 = 4,
        State5 = 5,
        State6 = 6,
        State7 = 7,
    }
}
