/*
 * Holds one Atom link's title, rel and href. AtomEntry.LoadLinks creates these objects, and
 * ToAtomXml reads them back through the getters.
 */
namespace QuadeRix
{
    using MelmeTro;
    internal sealed class AtomLink : EdiNodeBase
    {
        private string title;
        private string rel;
        private CDataMySqlProvider.ProviderInfo href = new CDataMySqlProvider.ProviderInfo();
        public AtomLink()
        {
        }

        public AtomLink(string title, string href, string rel)
        {
            this.title = title;
            this.href.Value = href;
            this.rel = rel;
        }

        public string GetHref()
        {
            return this.href.Value;
        }

        public string GetTitle()
        {
            return this.title;
        }

        public string GetRel()
        {
            return this.rel;
        }

        /// <summary>
        /// MemberwiseClone copies field references, so a clone shares the same href holder object
        /// with the original.
        /// </summary>
        public override object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
