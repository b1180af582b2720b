/*
 * Joins two conditions with AND or OR, writes them as a parenthesized pair and partially evaluates
 * them. Evaluate applies short-circuit rules to the results of each side's Evaluate, each either a
 * bool or a leftover Condition. It returns a bool when the outcome is decided, one side when the
 * other is neutral, or a new LogicalExpression over the leftovers.
 */
using System;
using System.Text;

namespace FormulaEngine
{
	internal class LogicalExpression : Condition
	{
		public LogicalOperator Operator;
		public Condition Left;
		public Condition Right;

		public LogicalExpression()
		{
		}

		public override bool IsSimple()
		{
			return false;
		}

		public LogicalExpression(LogicalOperator op, Condition left, Condition right)
		{
			this.Operator = op;
			this.Left = left;
			this.Right = right;
		}

		public override Condition Clone()
		{
			// Both children are cloned through their own Clone, so the copy does not share the
			// child nodes.
			return new LogicalExpression(this.Operator, this.Left.Clone(), this.Right.Clone());
		}

		public override void AppendTo(StringBuilder builder, SqlNameFormatter formatter)
		{
			builder.Append("(");
			this.Left.AppendTo(builder, formatter);
			builder.Append(" ");
			switch (this.Operator)
			{
				case LogicalOperator.AND:
				{
					builder.Append("AND ");
					break;
				}

				case LogicalOperator.OR:
				{
					builder.Append("OR ");
					break;
				}
			}
			this.Right.AppendTo(builder, formatter);
			builder.Append(")");
		}

		public override object Evaluate()
		{
			object object1 = this.Left.Evaluate();
			object object2 = null;
			LogicalOperator op = this.Operator;
			if (op == LogicalOperator.AND)
			{
				// A false left side decides the AND, and the right side is not evaluated.
				if (object1.Equals(false))
				{
					return false;
				}
				if (object1.Equals(true))
				{
					// A true left side is neutral, so the AND reduces to the right side. For
					// example, (1 = 1) AND (x > 2) returns the x > 2 comparison.
					return this.Right.Evaluate();
				}
				object2 = this.Right.Evaluate();
				if (object2.Equals(false))
				{
					return false;
				}
				if (object2.Equals(true))
				{
					// A true right side is neutral, so the leftover left condition is returned on
					// its own.
					return object1;
				}
			}
			else
			{
				if (op == LogicalOperator.OR)
				{
					if (object1.Equals(true))
					{
						return true;
					}
					if (object1.Equals(false))
					{
						return this.Right.Evaluate();
					}
					object2 = this.Right.Evaluate();
					if (object2.Equals(true))
					{
						return true;
					}
					if (object2.Equals(false))
					{
						return object1;
					}
				}
				else
				{
					// For any other operator value, both sides are evaluated and recombined
					// without simplification.
					object2 = this.Right.Evaluate();
				}
			}
			// For AND and OR, any bool result has already returned, so both values here are
			// leftover Conditions.
			return new LogicalExpression(this.Operator, (Condition)object1, (Condition)object2);
		}
	}
}
