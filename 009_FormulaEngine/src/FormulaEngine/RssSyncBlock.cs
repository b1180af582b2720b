/*
 * Groups the statement builders of one sync block in creation order. Command is the builder the
 * parser is currently filling and is kept apart from the list; AddCommand appends and returns a
 * new builder but leaves Command unchanged.
 */
using MelmeTro;

namespace FormulaEngine
{
    class RssSyncBlock
    {
        private ListWrapper<RssSqlStatementBuilder> commands = new ListWrapper<RssSqlStatementBuilder>();

        public RssSqlStatementBuilder Command = null;

        public int CommandCount()
        {
            int count = this.commands.GetCount();

            return count;
        }

        public RssSqlStatementBuilder GetCommand(int index)
        {
            RssSqlStatementBuilder command = this.commands.ElementAt(index);

            return command;
        }

        public RssSqlStatementBuilder AddCommand()
        {
            RssSqlStatementBuilder command = new RssSqlStatementBuilder();

            commands.Add(command);

            RssSqlStatementBuilder result = command;

            return result;
        }
    }
}
