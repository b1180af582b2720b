namespace QuadeRix
{
    /// <summary>
    /// A segment definition of a SEF file's .SEGS section, kept by SefDocument under its segment id.
    /// </summary>
    internal sealed class FieldNode : EdiNodeBase
    {
        private TextBuffer2 id = new TextBuffer2();

        public FieldNode(string id)
        {
            this.id.Set(id);
        }

        /// <summary>The id the node is kept under.</summary>
        public string q()
        {
            return (string)this.id.GetText();
        }
    }
}
