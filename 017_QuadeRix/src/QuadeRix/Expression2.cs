namespace QuadeRix
{
    /// <summary>
    /// Base node of a parsed cell formula (FormulaParser builds the tree, SheetEngine evaluates
    /// it). The base node has no value of its own: Evaluate, ToText and Clone are for the concrete
    /// nodes, and Bind, VisitFirst, VisitLast and Reset do nothing here.
    /// </summary>
    internal class Expression2 : System.ICloneable
    {
        /// <summary>
        /// The row operand of a cell reference.
        /// </summary>
        protected internal NumericOperand Source;

        protected internal SheetEngine Context;

        /// <summary>
        /// The rows of an array constant.
        /// </summary>
        protected internal object[][] Values;

        protected internal Expression2(SheetEngine context)
        {
            this.Context = context;
        }

        public virtual object Evaluate(int domainIndex, int rowIndex, int outputDomainIndex)
        {
            // Every top-level evaluation starts with a fresh state that the nodes below share.
            return this.EvaluateCore(domainIndex, rowIndex, outputDomainIndex, new EvalState());
        }

        protected internal virtual object EvaluateCore(int domainIndex, int rowIndex, int outputDomainIndex, EvalState evalContext)
        {
            throw new System.NotSupportedException();
        }

        public virtual string ToText(int domainIndex, int rowIndex, int outputDomainIndex)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Nodes with no references bind to themselves.
        /// </summary>
        public virtual Expression2 Bind(int domainIndex, int rowIndex, int outputDomainIndex)
        {
            return this;
        }

        /// <summary>
        /// Called when the cell takes this formula.
        /// </summary>
        public virtual void VisitFirst(SheetEngine.Cell2 cell)
        {
        }

        /// <summary>
        /// Called when the cell lets this formula go.
        /// </summary>
        public virtual void VisitLast(SheetEngine.Cell2 cell)
        {
        }

        public virtual object Clone()
        {
            throw new System.NotSupportedException();
        }

        public virtual void Reset()
        {
        }

        /// <summary>
        /// Shared sentinels, compared by reference: Empty is the formula that failed to parse,
        /// EvalLock the placeholder of a missing function argument, ResultLock a result that is
        /// not available yet.
        /// </summary>
        public static Expression2 Empty = new Expression2(null);
        public static object EvalLock = new object();
        public static object ResultLock = new object();
    }
}
