namespace QuadeRix
{
    /// <summary>
    /// A transaction set definition of a SEF file's .SETS section, kept by SefDocument under its set id.
    /// </summary>
    internal sealed class SectionNode : EdiNodeBase
    {
        private TextBuffer2 id = new TextBuffer2();

        public SectionNode(string id)
        {
            this.id.Set(id);
        }

        /// <summary>The id the node is kept under.</summary>
        public string GetId()
        {
            return (string)this.id.GetText();
        }
    }
}
