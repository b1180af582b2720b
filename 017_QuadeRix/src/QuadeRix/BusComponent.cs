namespace QuadeRix
{
    /// <summary>
    /// The base of the GISB components; a GisbRequestHandler built with one keeps it as the
    /// component its PGP client works for.
    /// </summary>
    internal abstract class BusComponent
    {
    }
}
