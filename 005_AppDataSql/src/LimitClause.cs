/*
 * Represents a LIMIT clause whose amount is either another handler or an integer turned into a
 * literal fragment. Writing it emits " LIMIT " followed by the amount's own output.
 */
using System;
using System.Globalization;

namespace App.Data.Sql
{
    internal sealed class LimitClause : IHandler
    {
        private IHandler amount;
        private bool withTies;

        internal bool WithTies
        {
            get { return withTies; }
        }

        internal IHandler Amount
        {
            get { return amount; }
        }

        internal LimitClause(IHandler amount, bool withTies)
        {
            this.amount = amount;
            this.withTies = withTies;
        }

        /// <summary>
        /// Wraps the number as a literal fragment, formatted with the invariant culture so the
        /// digits don't vary with the current culture.
        /// </summary>
        internal LimitClause(int amount, bool withTies)
        {
            SqlFragment fragment = new SqlFragment();
            fragment.Append(amount.ToString(CultureInfo.InvariantCulture));
            this.amount = fragment;
            this.withTies = withTies;
        }

        public void Handle(IndentedWriter writer, HandlerContext context)
        {
            // The leading space lets the clause follow the previous clause's text on the same
            // line.
            writer.Write(" LIMIT ");
            Amount.Handle(writer, context);
            // WITH TIES has no rendering here; a clause built with it throws NotSupportedException
            // when written, after the LIMIT text is already in the writer.
            if (WithTies)
            {
                throw new NotSupportedException("WITH TIES");
            }
        }
    }
}
