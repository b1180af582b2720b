using System.Data.Common.CommandTrees;

namespace App.Data.Sql
{
    /// <summary>
    /// Tells whether SqlGenerator translates a command tree itself: query, insert, update, delete
    /// and function trees are; any other tree goes to the generic generator.
    /// </summary>
    internal sealed class SupportChecker
    {
        public bool IsSupported(DbCommandTree tree)
        {
            return tree is DbQueryCommandTree || tree is DbInsertCommandTree || tree is DbUpdateCommandTree
                || tree is DbDeleteCommandTree || tree is DbFunctionCommandTree;
        }
    }
}
