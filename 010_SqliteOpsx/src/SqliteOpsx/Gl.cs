namespace SqliteOpsx
{
    /// <summary>
    /// A command written as markup rather than SQL; its text is kept whole.
    /// </summary>
    public class Gl : SqlSelectParser
    {
        public Gl(string text)
        {
            RawText = text;
        }
    }
}
