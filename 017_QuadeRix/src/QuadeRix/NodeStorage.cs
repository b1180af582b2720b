namespace QuadeRix
{
    internal sealed partial class NodeStorage
    {
        /// <summary>
        /// A configuration node's child sections (E), its values (V) and its index (k).
        /// </summary>
        internal sealed class NodeState
        {
            internal ElementList E;
            internal ElementList V;
            internal int k;
        }
    }
}
