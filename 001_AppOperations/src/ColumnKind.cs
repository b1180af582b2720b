namespace App.Operations
{
    /// <summary>
    /// How a column selection entry of SchemaHelper.FilterColumns applies: the named column is
    /// taken, the named column is left out ("-name"), or all columns are taken ("*").
    /// </summary>
    enum ColumnKind
    {
        Include,
        Exclude,
        All
    }
}
