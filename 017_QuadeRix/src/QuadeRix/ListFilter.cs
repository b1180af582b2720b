/**
 * @file ListFilter.cs
 * @brief Implements the methods in the ListFilter class.
 */
using System;

namespace QuadeRix
{
    /// <summary>
    /// Holds one list filter: title, name, description, position, length and sort order. Position,
    /// length and name live in a ListingState, title and description in buffers of their own.
    /// </summary>
    internal sealed class ListFilter : EdiNodeBase
    {
        //
        // private data members of ListFilter class
        //
        private int sortOrder;
        private MelmeTro.DatabaseOps.ListTemplate.ListingState state;
        private TextBuffer2 title;
        private TextBuffer2 description;

        //
        // Constructors
        //
        public ListFilter()
        {
            // The state and its Row buffer must exist before InitializeMembers runs, since it
            // writes to both.
            this.state = new MelmeTro.DatabaseOps.ListTemplate.ListingState();
            this.state.Row = new TextBuffer2() as TextBuffer2;
            this.title = new TextBuffer2();
            this.description = new TextBuffer2();
            this.InitializeMembers();
        }
        /// <summary>
        /// Name is kept in the state's Row buffer, length in Total and position in Index, so a new
        /// ListFilter("T", 10, 3, 1, "N") gives GetLength() 10 and GetPosition() 3.
        /// </summary>
        public ListFilter(string title, int length, int position,
                    int sortOrder, string name)
        {
            this.state = new MelmeTro.DatabaseOps.ListTemplate.ListingState();
            this.state.Row = new TextBuffer2() as TextBuffer2;
            this.title = new TextBuffer2();
            this.description = new TextBuffer2();
            // Reset to zero and empty first, then overwrite with the arguments; any field not set
            // below keeps its reset value.
            this.InitializeMembers();

            this.title.Set(title);
            this.state.Total = length;
            this.state.Index = position;
            this.sortOrder = sortOrder;
            this.state.Row.Set(name);
        }

        //
        // This method initializes data member during the construction.
        //
        private void InitializeMembers()
        {
            this.state.Index = 0;
            this.sortOrder = 0;
            this.state.Total = 0;
            this.title.Reset();
            this.state.Row.Reset();
            this.description.Reset();
        }

        // This method gets position.
        public int GetPosition()
        {
            int position = this.state.Index;
            return position;
        }

        //
        // This method sets position.
        //
        public void SetPosition(int position)
        {
            this.state.Index = position;
        }

        // This method gets name.
        //
        public string GetName()
        {
            // The buffer's value is read as a sequence of chars and handed back only if it is a
            // string; any other kind comes back as null.
            System.Collections.Generic.IEnumerable<char> name = this.state.Row.GetText();
            return name as string;
        }

        //
        // This method sets name.
        //
        public void SetName(string name)
        {
            this.state.Row.Set(name);
        }

        //
        // This method gets sort order.
        //
        public int GetSortOrder()
        {
            int returnValue = this.sortOrder;
            return returnValue;
        }

        //
        // This method sets sort order.
        //
        public void SetSortOrder(int sortOrder)
        {
            this.sortOrder = sortOrder;
        }

        //
        // This method gets title.
        //
        public string GetTitle()
        {
            // Returns null, not an exception, when the stored value is not a string.
            return this.title.GetText() as string;
        }

        //
        // This method gets length.
        //
        public int GetLength()
        {
            int length = this.state.Total;
            return length;
        }
        //
        // This method sets length.
        //
        public void SetLength(int length)
        {
            this.state.Total = length;
        }

        //
        // This method sets title.
        //
        public void SetTitle(string title)
        {
            this.title.Set(title);
        }

        // This method gets description.
        //
        public string GetDescription()
        {
            return this.description.GetText() as string;
        }
        //
        // This method sets description.
        //
        public void SetDescription(string description)
        {
            this.description.Set(description);
        }
    }
}
