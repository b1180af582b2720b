namespace QuadeRix
{
    /// <summary>
    /// The callback of an OData $count or single-property request: l names the attribute to read
    /// ("count" for $count) and f keeps its value from the first fired item that has it; f stays
    /// null when no item has it.
    /// </summary>
    internal sealed partial class CountOrValueResult : MelmeTro.RSBCallback
    {
        internal string l;
        internal string f;

        public void FireItem(MelmeTro.RSBItem item)
        {
            if (f == null)
            {
                f = item.GetAttr(l);
            }
        }
    }
}
