namespace XmlOpsM
{
    /// <summary>
    /// The three codes that XmlOpsConstants sets in its static constructor.
    /// </summary>
    internal class XmlOpsBase
    {
        internal static int L, C, J;
    }
}
