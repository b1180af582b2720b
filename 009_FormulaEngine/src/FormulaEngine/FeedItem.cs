/*
 * Plain data holder for one feed entry, made of text fields, flags and three collections. Each
 * instance creates its own Children, Properties and Links, so they start empty and are not shared
 * between items.
 */
namespace FormulaEngine
{

    internal sealed class FeedItem
    {

        public string Title;
        public IResourceResolver ItemSource;
        public string Link;
        public string Description;
        public string Guid;
        public string Author;
        public byte[] ContentBytes;
        public bool IsDeleted;
        public bool IsHidden;
        public string Category;
        public string Summary;
        public bool IsFlagged;
        public string Comments;
        public bool IsNew;
        public bool IsStarred;
        public string Source;
        public string Language;
        public string Copyright;
        public string Generator;
        public string Encoding;
        public string Rights;
        public string Date;
        public string Updated;
        public string Published;
        public string Id;
        public string Subtitle;
        public string Tagline;
        public string Path;
        public string Contents;
        public bool IsRead;
        /// <summary>
        /// Items start not visible but published. Every other bool field keeps its default of
        /// false.
        /// </summary>
        public bool IsVisible = false;
        public ObjectStack Children = new ObjectStack();
        public ObjectTable Properties = new ObjectTable();
        public ObjectList3 Links = new ObjectList3();
        public bool IsPublished = true;

    }
}
