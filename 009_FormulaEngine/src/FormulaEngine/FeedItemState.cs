/*
 * Mutable record of an item's state. Index starts at -1, every flag is false and every string is
 * null until a caller sets them.
 */
namespace FormulaEngine
{

    internal sealed class FeedItemState
    {

        internal int Index = -1;
        internal string Title = null;
        internal string Link = null;
        internal bool IsComplete = false;
        internal string Content = null;
        internal string Author = null;
        internal bool IsDirty = false;
        internal bool IsClosed = false;

        public FeedItemState()
        {
        }

    }
}
