namespace QuadeRix
{
    //
    // Node for xpath search
    //
    internal sealed class XPathStep
    {
        //node type
        public const int ElementKind = 0; //element
        /// <summary>
        /// Allowed only on the last step of a path.
        /// </summary>
        public const int AttributeKind = 1; //attribute

        //current node type
        public int Kind = ElementKind;

        //current node name
        public string Name = null;

        //conditions of the current node in xpath
        public TypedList<string> Predicates = null;
    }
}
