/*
 * Abstract base adding nothing to ClientOptions; only subclasses can construct it.
 */
namespace QuadeRix
{
    #pragma warning disable 1591

    internal abstract class AbstractProvider : ClientOptions
    {
        /// <summary>
        /// Protected, so instances come only through derived classes.
        /// </summary>
        protected AbstractProvider()
        {
        }
    }

    #pragma warning restore 1591

}
