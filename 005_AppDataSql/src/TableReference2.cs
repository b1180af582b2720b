/*
 * One join of a statement: the joined table's name, its alias and the join condition, empty or
 * null until set. QualifyNames strips the table name's schema.
 */
namespace App.Data.Sql {
    ///////////////////////////////////////////////////////////////////////////
    // Class representing a join within a statement.
    ///////////////////////////////////////////////////////////////////////////

    internal class TableReference2 {
        
        public string Alias = "";
        public string TableName = "";
        public SqlExpression Condition = null;

        // Constructor
        public TableReference2() {}
    }
}
