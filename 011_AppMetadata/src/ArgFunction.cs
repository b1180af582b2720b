/*
 * Base for worksheet functions that are evaluated from an already computed argument array.
 * Subclasses implement Evaluate and the arity bounds. They override the flag methods below only
 * where the defaults do not fit: not volatile, not an array formula, constant-foldable, rank 0.
 */
using System;
namespace App.Metadata
{
    internal abstract class ArgFunction : Function
    {
        public abstract object Evaluate(object[] args, ScanOptions options);
        public abstract int GetMinArgs();
        public abstract int GetMaxArgs();
        /// <summary>
        /// Returns false unless overridden; several text functions override it with their own count
        /// test.
        /// </summary>
        public virtual bool AcceptsCount(int count)
        {
            bool result = false;
            return result;
        }
        public override int GetRank()
        {
            int rank = 0;
            return rank;
        }
        /// <summary>
        /// Only subclasses that override this can evaluate with a cell position and sheet; the base
        /// version always throws NotSupportedException.
        /// </summary>
        public virtual object EvaluateContextFree(object[] args, int row, int column, Worksheet sheet)
        {
            throw new System.NotSupportedException("The method cannot work with context free functions.");
        }
        public virtual bool IsArrayFormula()
        {
            bool result = false;
            return result;
        }
        public virtual bool IsVolatile()
        {
            bool result = false;
            return result;
        }
        public virtual bool IsConstantFoldable()
        {
            bool result = true;
            return result;
        }
        protected ArgFunction()
        {
        }
    }
}
