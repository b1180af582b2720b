namespace QuadeRix {
    /// <summary>
    /// Adds no behaviour of its own; both arguments go straight to the StateHolder constructor.
    /// </summary>
    internal sealed class CookieAdapter : StateHolder {

        public CookieAdapter(object first, object second) :
        base(first, second) {
        }
    }
}
