/*
 * Public enum of six int phases numbered by their suffixes, so default(ResolutionPhase) is Phase0.
 */
namespace QuadeRix {
    public enum ResolutionPhase : int {
        Phase0 = 0,
        Phase1 = 1,
        Phase2 = 2,
        Phase3 = 3,
        Phase4 = 4,
        Phase5 = 5,
    }
}
