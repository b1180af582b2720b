namespace QuadeRix
{
    /// <summary>
    /// The base of the objects a BusConnection6 is given as its base connection.
    /// </summary>
    internal abstract class BusEndpoint
    {
        protected BusEndpoint()
        {
        }
    }
}
