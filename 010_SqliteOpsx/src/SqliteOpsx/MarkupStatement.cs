namespace SqliteOpsx
{
    /// <summary>
    /// A command written as markup rather than SQL; its text is kept whole.
    /// </summary>
    public class MarkupStatement : SqlSelectParser
    {
        public MarkupStatement(string text)
        {
            RawText = text;
        }
    }
}
