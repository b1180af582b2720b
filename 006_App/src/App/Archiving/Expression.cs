/*
 * Base class of the formula tree. Evaluate starts each top-level evaluation with a fresh
 * EvalOptions and calls EvaluateCore; subclasses implement EvaluateCore and pass the same options
 * object down to their children. EvaluateCore, Format and Clone throw NotSupportedException unless
 * overridden. Shift returns the node itself, and Subscribe, Unsubscribe and Reset do nothing, so
 * leaf nodes override only what they need.
 */
namespace App.Archiving
{
    using System;

    internal class Expression : ICloneable
    {
        protected internal Expression()
        {
        }

        public virtual object Evaluate(int col, int row, Worksheet currentSheet)
        {
            object obj2 = this.EvaluateCore(col, row, currentSheet, new EvalOptions());
            return obj2;
        }

        protected internal virtual object EvaluateCore(int col, int row, Worksheet currentSheet, EvalOptions funcInEvalData)
        {
            throw new NotSupportedException();
        }

        public virtual string Format(int col, int row, FormulaStyle currentCtx)
        {
            throw new NotSupportedException();
        }

        public virtual Expression Shift(int startCol, int startRow, Worksheet currentSheet, ShiftContext j)
        {
            Expression du = this;
            return du;
        }

        public virtual void Subscribe(DependencyCell updatedCol)
        {
        }

        public virtual void Unsubscribe(DependencyCell updatedCol)
        {
        }

        public virtual object Clone()
        {
            throw new NotSupportedException();
        }

        public virtual void Reset()
        {
        }

        /// <summary>
        /// A shared instance of the base class; it throws NotSupportedException from EvaluateCore,
        /// Format and Clone.
        /// </summary>
        public static Expression Empty = new Expression();
        /// <summary>
        /// Marker object that FunctionCall compares each argument with by reference, before
        /// evaluating that argument.
        /// </summary>
        public static object PendingArgument = new object();
        public static object SyncRoot = new object();
    }
}
