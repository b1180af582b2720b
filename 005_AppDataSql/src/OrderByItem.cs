namespace App.Data.Sql {
    ///////////////////////////////////////////////////////////////////////////
    // Class representing a named item with a sort direction within the statement
    ///////////////////////////////////////////////////////////////////////////

    internal class OrderByItem {

        public string Name;
        /// <summary>
        /// ColumnType holds the sort direction given to the constructor.
        /// </summary>
        public SortDirection ColumnType;

        public OrderByItem(string name, SortDirection direction) {
            this.Name = name;
            this.ColumnType = direction;
        }
    }
}
