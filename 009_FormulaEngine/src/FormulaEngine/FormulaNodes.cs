/*
 * Represents a parsed spreadsheet formula as a tree of nodes. The tree can be evaluated at a cell
 * position, written back as A1 or R1C1 text, shifted after row and column operations, and
 * registered as a dependency of the cells it reads. Evaluation starts at FormulaNode.Evaluate,
 * which creates one EvaluationFlags object and passes it down through EvaluateCore. Each operator
 * or function sets the visible and locked flags before it evaluates a child, and reference nodes
 * read those flags to choose between a cell value, a ValueBlock or a circular-reference error.
 * Relocate reads the calc engine's last operation. Composite nodes store relocated children in
 * their own fields and return a new node that shares them, and CellReferenceNode changes its
 * SortKey objects with SetValue. A relocated tree therefore shares changed state with its source,
 * and Clone is the way to get separate nodes.
 */
namespace FormulaEngine
{
    /// <summary>
    /// Base of every node type here. Its defaults suit nodes with nothing to relocate, depend on or
    /// reset: Relocate returns the same instance and the dependency and reset methods do nothing.
    /// EvaluateCore, Format and Clone throw NotSupportedException unless a subclass overrides them.
    /// </summary>
    internal class FormulaNode : System.ICloneable
    {
        
        protected internal FormulaNode()
        {
        }
        
        /// <summary>
        /// Entry point for callers outside the tree. Each call starts a fresh EvaluationFlags, so
        /// flag changes made during one evaluation do not reach the next. Nodes that evaluate
        /// children call EvaluateCore directly so that the whole tree shares one flags object.
        /// </summary>
        public virtual object Evaluate(int row, int column, Worksheet sheet)
        {
            object result = EvaluateCore(row, column, sheet, new EvaluationFlags());
            return result;
        }
        
        /// <summary>
        /// Overrides receive the flags object owned by the outermost Evaluate call and may change
        /// it. A caller that needs particular flag values for a child therefore sets them right
        /// before the child call, as BinaryNode does for each operand.
        /// </summary>
        protected internal virtual object EvaluateCore(int row, int column, Worksheet sheet, EvaluationFlags flags)
        {
            throw new System.NotSupportedException();
        }
        
        public virtual string Format(int row, int column, FeatureFlags flags)
        {
            throw new System.NotSupportedException();
        }
        
        /// <summary>
        /// Default for nodes with no position-dependent content: the node itself is returned, so
        /// the caller's tree keeps it unchanged.
        /// </summary>
        public virtual FormulaNode Relocate(int row, int column, Worksheet sheet, ExcelWorkbook workbook)
        {
            FormulaNode result = this;
            return result;
        }
        
        /// <summary>
        /// No-op default. Only nodes that hold children or cell references forward or record the
        /// dependency.
        /// </summary>
        public virtual void AddDependent(Cell2 cell)
        {
        }
        
        public virtual void RemoveDependent(Cell2 cell)
        {
        }
        
        public virtual object Clone()
        {
            throw new System.NotSupportedException();
        }
        
        /// <summary>
        /// No-op default. CellReferenceNode's override marks its keys absolute, and the composite
        /// nodes pass the call down to their children.
        /// </summary>
        public virtual void Reset()
        {
        }
        /// <summary>
        /// A bare FormulaNode, so calling EvaluateCore, Format or Clone on Empty throws
        /// NotSupportedException.
        /// </summary>
        public static FormulaNode Empty = new FormulaNode();
        /// <summary>
        /// Sentinel objects compared by reference. FunctionCallNode compares argument values
        /// against UnsetMarker, and only that same instance matches.
        /// </summary>
        public static object UnsetMarker = new object();
        public static object SkippedMarker = new object();
    }
    
    
    /// <summary>
    /// Applies a one-argument ScalarFunction to a single operand. Formatting recognizes only
    /// percent, which goes after the operand, and unary plus and minus, which go before it.
    /// </summary>
    internal sealed class UnaryFunctionNode : FormulaNode
    {
        
        private FormulaNode operand;
        
        private ScalarFunction function;
        
        public UnaryFunctionNode(ScalarFunction function, FormulaNode operand)
        {
            this.operand = operand;
            this.function = function;
        }
        
        protected internal override object EvaluateCore(int row, int column, Worksheet sheet, EvaluationFlags flags)
        {
            // The flags for the operand come from the function. Whether it returns a scalar
            // decides if a cell reference below yields its value or a ValueBlock. Whether it
            // accepts references decides if a range containing the current cell is allowed.
            flags.SetVisible(function.ReturnsScalar());
            flags.SetLocked(function.AcceptsReferences());
            object[] args = new object[1];
            args[0] = operand.EvaluateCore(row, column, sheet, flags);
            object result;
            // An error operand becomes the result without the function being called, so negating
            // an invalid-reference error yields that same error object.
            bool notError = !(args[0] is ErrorValue);
            if (!notError)
            {
                result = args[0];
            }
            else
            {
                // The function gets the one-element argument array and the workbook's calculation
                // settings, but not the position or the sheet.
                result = function.Evaluate(args, sheet.GetWorkbook().GetCalcSettings());
            }
            return result;
        }
        
        public override string Format(int row, int column, FeatureFlags flags)
        {
            TextBuilder text = new TextBuilder();
            string result;
            // Percent writes the operand and then the function name, and unary plus or minus write
            // the name first. Any other ScalarFunction appends nothing, so the result is the text
            // of an empty builder.
            bool check = !(function is PercentOperator);
            if (!check)
            {
                text.Append(operand.Format(row, column, flags));
                text.Append(function.FunctionName());
            }
            else
            {
                check = !(function is UnaryPlusOperator) && !(function is UnaryMinusOperator);
                if (!check)
                {
                    text.Append(function.FunctionName());
                    text.Append(operand.Format(row, column, flags));
                }
            }
            result = text.Text();
            return result;
        }
        
        /// <summary>
        /// The relocated operand is written back into this node's field before a new node wrapping
        /// it is returned, so this node and the result share the same operand afterwards.
        /// </summary>
        public override FormulaNode Relocate(int row, int column, Worksheet sheet, ExcelWorkbook workbook)
        {
            FormulaNode result;
            bool isNull = operand == null;
            if (!isNull)
            {
                operand = operand.Relocate(row, column, sheet, workbook);
            }
            result = new UnaryFunctionNode(function, operand);
            return result;
        }
        
        public override void AddDependent(Cell2 cell)
        {
            bool isNull = operand == null;
            if (!isNull)
            {
                operand.AddDependent(cell);
            }
        }
        
        public override void RemoveDependent(Cell2 cell)
        {
            bool isNull = operand == null;
            if (!isNull)
            {
                operand.RemoveDependent(cell);
            }
        }
        
        /// <summary>
        /// Deep copy: the operand subtree is cloned while the ScalarFunction object is shared, so
        /// relocating the clone leaves this node's references untouched. The operand must be
        /// non-null, because Clone is called on it.
        /// </summary>
        public override object Clone()
        {
            object result = new UnaryFunctionNode(function, ((FormulaNode)(operand.Clone())));
            return result;
        }
        
        public override void Reset()
        {
            bool isNull = operand == null;
            if (!isNull)
            {
                operand.Reset();
            }
        }
    }
    
    
    /// <summary>
    /// Holds an operator and two operands. RangeNode derives from it and reuses the operand
    /// accessors and the walks for dependencies and reset.
    /// </summary>
    internal class BinaryNode : FormulaNode
    {
        
        private FormulaNode left;
        
        private FormulaNode right;
        
        private BinaryOperator op;
        
        public BinaryNode(BinaryOperator op, FormulaNode left, FormulaNode right)
        {
            this.left = left;
            this.right = right;
            this.op = op;
        }
        
        /// <summary>
        /// Accessors used by RangeNode, which keeps its two corners as the left and right operands.
        /// </summary>
        public FormulaNode LeftOperand()
        {
            FormulaNode result = left;
            return result;
        }
        
        public FormulaNode RightOperand()
        {
            FormulaNode result = right;
            return result;
        }
        
        protected internal override object EvaluateCore(int row, int column, Worksheet sheet, EvaluationFlags flags)
        {
            object leftValue;
            object rightValue;
            object result;
            // A missing operand records a FormulaException with the text "Argument null." in the
            // workbook's calc engine and yields ErrorValue.Empty instead of throwing.
            bool check = left != null && right != null;
            if (!check)
            {
                sheet.GetWorkbook().GetCalcEngine().SetError(new FormulaException(RecalcEngine.OpError, "Argument null."));
                result = ErrorValue.Empty;
            }
            else
            {
                flags.SetVisible(op.ReturnsScalar());
                flags.SetLocked(op.AcceptsReferences());
                // Both operands are evaluated before either is checked for an error, so the right
                // operand is evaluated even when the left one failed.
                leftValue = left.EvaluateCore(row, column, sheet, flags);
                // The flags are set again before the right operand because the left operand
                // received the same object, and nested operators or functions below it overwrite
                // the flags.
                flags.SetVisible(op.ReturnsScalar());
                flags.SetLocked(op.AcceptsReferences());
                rightValue = right.EvaluateCore(row, column, sheet, flags);
                // Errors take precedence from left to right: when both sides are errors, the left
                // error is returned.
                check = !(leftValue is ErrorValue);
                if (!check)
                {
                    result = leftValue;
                }
                else
                {
                    check = !(rightValue is ErrorValue);
                    if (!check)
                    {
                        result = rightValue;
                    }
                    else
                    {
                        BinaryOperator binaryOperator = op;
                        object[] args = new object[2];
                        args[0] = leftValue;
                        args[1] = rightValue;
                        // Apply receives the values in left, right order together with the
                        // workbook's calculation settings.
                        result = binaryOperator.Apply(args, sheet.GetWorkbook().GetCalcSettings());
                    }
                }
            }
            return result;
        }
        
        /// <summary>
        /// Writes the left operand, the operator name and the right operand with no spaces and no
        /// brackets. Grouping appears in the text only through ParenthesizedNode nodes kept in the
        /// tree. Both operands must be non-null here, because Format is called on each without a
        /// check.
        /// </summary>
        public override string Format(int row, int column, FeatureFlags flags)
        {
            TextBuilder text = new TextBuilder();
            text.Append(left.Format(row, column, flags));
            text.Append(op.FunctionName());
            text.Append(right.Format(row, column, flags));
            string result = text.Text();
            return result;
        }
        
        /// <summary>
        /// As in UnaryFunctionNode.Relocate, the relocated operands replace this node's own fields
        /// first, and then a new BinaryNode with the same operator and operands is returned.
        /// </summary>
        public override FormulaNode Relocate(int row, int column, Worksheet sheet, ExcelWorkbook workbook)
        {
            FormulaNode result;
            bool isNull = left == null;
            if (!isNull)
            {
                left = left.Relocate(row, column, sheet, workbook);
            }
            isNull = right == null;
            if (!isNull)
            {
                right = right.Relocate(row, column, sheet, workbook);
            }
            result = new BinaryNode(op, left, right);
            return result;
        }
        
        /// <summary>
        /// Forwards to both operands, so every cell reference in either subtree records the cell as
        /// a dependent. RangeNode overrides this method to register a whole rectangle instead.
        /// </summary>
        public override void AddDependent(Cell2 cell)
        {
            bool isNull = left == null;
            if (!isNull)
            {
                left.AddDependent(cell);
            }
            isNull = right == null;
            if (!isNull)
            {
                right.AddDependent(cell);
            }
        }
        
        public override void RemoveDependent(Cell2 cell)
        {
            bool isNull = left == null;
            if (!isNull)
            {
                left.RemoveDependent(cell);
            }
            isNull = right == null;
            if (!isNull)
            {
                right.RemoveDependent(cell);
            }
        }
        
        /// <summary>
        /// Clones both subtrees and shares the operator. Both operands must be non-null, because
        /// Clone is called on each.
        /// </summary>
        public override object Clone()
        {
            object result = new BinaryNode(op, ((FormulaNode)(left.Clone())), ((FormulaNode)(right.Clone())));
            return result;
        }
        
        public override void Reset()
        {
            bool isNull = left == null;
            if (!isNull)
            {
                left.Reset();
            }
            isNull = right == null;
            if (!isNull)
            {
                right.Reset();
            }
        }
    }
    
    
    /// <summary>
    /// Constant boolean node. Format uses bool.ToString, which gives "True" or "False".
    /// </summary>
    internal sealed class BoolLiteral : FormulaNode
    {
        public bool Value;
        
        internal BoolLiteral(bool value)
        {
            this.Value = value;
        }
        
        protected internal override object EvaluateCore(int row, int column, Worksheet sheet, EvaluationFlags flags)
        {
            object result = this.Value;
            return result;
        }
        
        public override string Format(int row, int column, FeatureFlags flags)
        {
            string result = this.Value.ToString();
            return result;
        }
        
        public override object Clone()
        {
            object result = new BoolLiteral(this.Value);
            return result;
        }
    }
    
    
    /// <summary>
    /// Constant node holding an ErrorValue. The Relocate methods of both reference node types
    /// return one holding ErrorValue.InvalidReference when an address becomes invalid.
    /// </summary>
    internal sealed class ErrorNode : FormulaNode
    {
        
        private ErrorValue error;
        
        public ErrorNode(ErrorValue error)
        {
            this.error = error;
        }
        
        /// <summary>
        /// Returns the stored error object, which the enclosing unary, binary and function nodes
        /// pass on as their own result.
        /// </summary>
        protected internal override object EvaluateCore(int row, int column, Worksheet sheet, EvaluationFlags flags)
        {
            object result = error;
            return result;
        }
        
        public override string Format(int row, int column, FeatureFlags flags)
        {
            string result = error.GetText();
            return result;
        }
        
        public ErrorValue GetError()
        {
            ErrorValue result = error;
            return result;
        }
        
        public override object Clone()
        {
            // The ErrorValue object is shared, not copied, so the == comparison in
            // RangeNode.IsInvalidReference still matches on clones.
            object result = new ErrorNode(error);
            return result;
        }
    }
    
    
    /// <summary>
    /// Constant double. Format uses double.ToString(), which follows the current culture, so the
    /// decimal separator in the text depends on the thread's culture settings.
    /// </summary>
    internal sealed class NumberLiteral : FormulaNode
    {
        public double Value;
        
        public NumberLiteral(double value)
        {
            this.Value = value;
        }
        
        protected internal override object EvaluateCore(int row, int column, Worksheet sheet, EvaluationFlags flags)
        {
            object result = this.Value;
            return result;
        }
        
        public override string Format(int row, int column, FeatureFlags flags)
        {
            string result = this.Value.ToString();
            return result;
        }
        
        public override object Clone()
        {
            object result = new NumberLiteral(this.Value);
            return result;
        }
    }
    
    
    /// <summary>
    /// Calls a SpreadsheetFunction with any number of argument subtrees, evaluated from left to
    /// right, and writes itself as the name followed by the comma-separated arguments in brackets.
    /// </summary>
    internal sealed class FunctionCallNode : FormulaNode
    {
        
        private SpreadsheetFunction function;
        
        /// <summary>
        /// Replaced by the array given to the constructor. That array is stored, not copied, so the
        /// caller's array and this node share elements, and Relocate writes into it.
        /// </summary>
        private FormulaNode[] arguments = new FormulaNode[0];
        
        public FunctionCallNode(SpreadsheetFunction function, FormulaNode[] arguments)
        {
            this.function = function;
            this.arguments = arguments;
        }
        
        protected internal override object EvaluateCore(int row, int column, Worksheet sheet, EvaluationFlags flags)
        {
            // The flags are set from the function before the loop and again before each argument,
            // because evaluating an argument may overwrite the shared flags object.
            flags.SetVisible(function.ReturnsScalar());
            flags.SetLocked(function.AcceptsReferences());
            object[] values = new object[arguments.Length];
            for (int i = 0; i < arguments.Length; i++)
            {
                flags.SetVisible(function.ReturnsScalar());
                flags.SetLocked(function.AcceptsReferences());
                bool check = values[i] != FormulaNode.UnsetMarker || function.AcceptsArgCount(i);
                if (!check)
                {
                    return ErrorValue.NotAvailable;
                }
                values[i] = arguments[i].EvaluateCore(row, column, sheet, flags);
                // An error argument stops the loop at once and becomes the result, so later
                // arguments are not evaluated. Functions whose ReturnsReference is true are the
                // exception: they receive error arguments like any other value.
                check = !(values[i] is ErrorValue) || function.ReturnsReference();
                if (!check)
                {
                    return values[i];
                }
            }
            object result;
            // IsCacheable decides which call is made. When it is true, the function gets only the
            // values and the calculation settings. When it is false, EvaluateInContext also passes
            // the current row, column and sheet.
            bool contextFree = !function.IsCacheable();
            if (!contextFree)
            {
                result = function.Evaluate(values, sheet.GetWorkbook().GetCalcSettings());
            }
            else
            {
                result = function.EvaluateInContext(values, row, column, sheet);
            }
            return result;
        }
        
        public override string Format(int row, int column, FeatureFlags flags)
        {
            TextBuilder text = new TextBuilder();
            text.Append(function.FunctionName());
            text.Append("(");
            // Arguments are joined with bare commas and no spaces, so a call with NumberLiteral
            // arguments 1 and 2 prints as the name followed by (1,2).
            for (int i = 0; i < arguments.Length; i++)
            {
                bool first = i <= 0;
                if (!first)
                {
                    text.Append(",");
                }
                text.Append(arguments[i].Format(row, column, flags));
            }
            text.Append(")");
            string result = text.Text();
            return result;
        }
        
        /// <summary>
        /// A call with no arguments returns itself. Otherwise each non-null argument is relocated
        /// into the same array, which this node and the returned node then share.
        /// </summary>
        public override FormulaNode Relocate(int row, int column, Worksheet sheet, ExcelWorkbook workbook)
        {
            FormulaNode result;
            bool hasArguments = arguments != null && arguments.Length != 0;
            if (!hasArguments)
            {
                result = this;
            }
            else
            {
                for (int i = 0; i < arguments.Length; i++)
                {
                    bool isNull = arguments[i] == null;
                    if (!isNull)
                    {
                        arguments[i] = arguments[i].Relocate(row, column, sheet, workbook);
                    }
                }
                result = new FunctionCallNode(function, arguments);
            }
            return result;
        }
        
        public override void AddDependent(Cell2 cell)
        {
            bool hasArguments = arguments != null && arguments.Length != 0;
            if (hasArguments)
            {
                for (int i = 0; i < arguments.Length; i++)
                {
                    bool isNull = arguments[i] == null;
                    if (!isNull)
                    {
                        arguments[i].AddDependent(cell);
                    }
                }
            }
        }
        
        public override void RemoveDependent(Cell2 cell)
        {
            bool hasArguments = arguments != null && arguments.Length != 0;
            if (hasArguments)
            {
                for (int i = 0; i < arguments.Length; i++)
                {
                    bool isNull = arguments[i] == null;
                    if (!isNull)
                    {
                        arguments[i].RemoveDependent(cell);
                    }
                }
            }
        }
        
        /// <summary>
        /// Reports the function's volatility. A missing function counts as not volatile.
        /// </summary>
        public bool IsVolatile()
        {
            bool result;
            bool isNull = function == null;
            if (!isNull)
            {
                result = function.IsVolatile();
            }
            else
            {
                result = false;
            }
            return result;
        }
        
        /// <summary>
        /// Builds a new array of cloned argument subtrees, whereas Relocate reuses the array. Every
        /// argument must be non-null, because Clone is called on each.
        /// </summary>
        public override object Clone()
        {
            FormulaNode[] copies = new FormulaNode[arguments.Length];
            for (int i = 0; i < arguments.Length; i++)
            {
                copies[i] = ((FormulaNode)(arguments[i].Clone()));
            }
            object result = new FunctionCallNode(function, copies);
            return result;
        }
        
        public override void Reset()
        {
            bool hasArguments = arguments != null && arguments.Length > 0;
            if (hasArguments)
            {
                for (int i = 0; i < arguments.Length; i++)
                {
                    bool isNull = arguments[i] == null;
                    if (!isNull)
                    {
                        arguments[i].Reset();
                    }
                }
            }
        }
    }
    
    
    /// <summary>
    /// Passes evaluation, dependencies and reset straight through to the inner node. It exists so
    /// that Format can write the brackets that BinaryNode.Format does not add.
    /// </summary>
    internal sealed class ParenthesizedNode : FormulaNode
    {
        
        private FormulaNode inner;
        
        public ParenthesizedNode(FormulaNode inner)
        {
            this.inner = inner;
        }
        
        protected internal override object EvaluateCore(int row, int column, Worksheet sheet, EvaluationFlags flags)
        {
            // Passes the same flags through unchanged, so the enclosing operator's settings reach
            // the inner node.
            object result = inner.EvaluateCore(row, column, sheet, flags);
            return result;
        }
        
        public override string Format(int row, int column, FeatureFlags flags)
        {
            TextBuilder text = new TextBuilder();
            text.Append("(");
            text.Append(inner.Format(row, column, flags));
            text.Append(")");
            string result = text.Text();
            return result;
        }
        
        /// <summary>
        /// Same pattern as the other composite nodes: the inner node is replaced in its field and
        /// then wrapped again in a new node.
        /// </summary>
        public override FormulaNode Relocate(int row, int column, Worksheet sheet, ExcelWorkbook workbook)
        {
            FormulaNode result;
            bool isNull = inner == null;
            if (!isNull)
            {
                inner = inner.Relocate(row, column, sheet, workbook);
            }
            result = new ParenthesizedNode(inner);
            return result;
        }
        
        public override void AddDependent(Cell2 cell)
        {
            bool isNull = inner == null;
            if (!isNull)
            {
                inner.AddDependent(cell);
            }
        }
        
        public override void RemoveDependent(Cell2 cell)
        {
            bool isNull = inner == null;
            if (!isNull)
            {
                inner.RemoveDependent(cell);
            }
        }
        
        public override object Clone()
        {
            object result = new ParenthesizedNode(((FormulaNode)(inner.Clone())));
            return result;
        }
        
        public override void Reset()
        {
            bool isNull = inner == null;
            if (!isNull)
            {
                inner.Reset();
            }
        }
    }
    
    
    /// <summary>
    /// A defined name pointing at another subtree. It formats as the name, evaluates through its
    /// target, and is shared rather than copied by Clone and Relocate.
    /// </summary>
    internal sealed class NamedReferenceNode : FormulaNode
    {
        
        private string name;
        
        /// <summary>
        /// May be null until SetTarget is called. While it is null, EvaluateCore gives null and the
        /// dependency and reset walks do nothing.
        /// </summary>
        private FormulaNode target;
        
        public NamedReferenceNode(string name, FormulaNode target)
        {
            this.name = name;
            this.target = target;
        }
        
        protected internal override object EvaluateCore(int row, int column, Worksheet sheet, EvaluationFlags flags)
        {
            object result;
            bool hasTarget = !(target == null);
            if (!hasTarget)
            {
                // A name with no target evaluates to null rather than to an ErrorValue.
                result = null;
            }
            else
            {
                result = target.EvaluateCore(row, column, sheet, flags);
            }
            return result;
        }
        
        /// <summary>
        /// Writes only the name and not the target, so a formula written back to text keeps the
        /// defined name.
        /// </summary>
        public override string Format(int row, int column, FeatureFlags flags)
        {
            string result = name;
            return result;
        }
        
        public string GetName()
        {
            string result = name;
            return result;
        }
        
        public FormulaNode GetTarget()
        {
            FormulaNode result = target;
            return result;
        }
        
        /// <summary>
        /// Clone and Relocate return this same instance, so changing the target here affects every
        /// tree that holds this name.
        /// </summary>
        public void SetTarget(FormulaNode target)
        {
            this.target = target;
        }
        
        /// <summary>
        /// Returns itself, so the target's references are not shifted here. RangeNode.Relocate is
        /// the one path here that changes a cell target's keys, through the shared SortKey objects.
        /// </summary>
        public override FormulaNode Relocate(int row, int column, Worksheet sheet, ExcelWorkbook workbook)
        {
            FormulaNode result = this;
            return result;
        }
        
        /// <summary>
        /// Forwarding to the target means cells read through the name are registered as dependents
        /// of the formula cell.
        /// </summary>
        public override void AddDependent(Cell2 cell)
        {
            bool isNull = target == null;
            if (!isNull)
            {
                target.AddDependent(cell);
            }
        }
        
        public override void RemoveDependent(Cell2 cell)
        {
            bool isNull = target == null;
            if (!isNull)
            {
                target.RemoveDependent(cell);
            }
        }
        
        /// <summary>
        /// Returns the same instance, so a cloned tree shares this name and its target with the
        /// tree it was cloned from.
        /// </summary>
        public override object Clone()
        {
            object result = this;
            return result;
        }
        
        public override void Reset()
        {
            bool isNull = target == null;
            if (!isNull)
            {
                target.Reset();
            }
        }
    }
    
    
    /// <summary>
    /// Colon operator over two corners. Each corner is a CellReferenceNode or a NamedReferenceNode
    /// whose target is one. Any other operand shape makes Evaluate return CellRange.Empty, and
    /// Relocate leaves it untouched.
    /// </summary>
    internal sealed class RangeNode : BinaryNode
    {
        
        public RangeNode(FormulaNode left, FormulaNode right) : 
                base(BinaryOperator.Colon, left, right)
        {
        }
        
        protected internal override object EvaluateCore(int row, int column, Worksheet sheet, EvaluationFlags flags)
        {
            // The operands are not evaluated through EvaluateCore. The corners are resolved
            // directly into a CellRange at the current position.
            CellRange range = this.Evaluate(row, column, sheet);
            object result;
            // A range that cannot be built evaluates to ErrorValue.InvalidValue. This covers
            // unsupported operand shapes, corners on two different sheets and invalid indices.
            bool check = !(range == CellRange.Empty);
            if (!check)
            {
                result = ErrorValue.InvalidValue;
            }
            else
            {
                // A range containing the evaluating cell is a circular reference, unless the
                // enclosing function set the locked flag by accepting references. In that case the
                // range is still returned as a ValueBlock.
                check = !range.Contains(sheet, row, column) || flags.IsLocked();
                if (!check)
                {
                    result = ErrorValue.CircularReference;
                }
                else
                {
                    result = new ValueBlock(range);
                }
            }
            return result;
        }
        
        /// <summary>
        /// Resolves both corners against the current row and column into one ordered rectangle on a
        /// single sheet, or returns CellRange.Empty.
        /// </summary>
        public CellRange Evaluate(int row, int column, Worksheet sheet)
        {
            CellReferenceNode first = null;
            CellReferenceNode last = null;
            int firstRow;
            int lastRow;
            int firstColumn;
            int lastColumn;
            Worksheet firstSheet;
            Worksheet lastSheet;
            Worksheet targetSheet;
            int swap;
            CellRange result;
            // Four operand shapes are accepted: cell:cell, cell:name, name:cell and name:name.
            // Each name's target must itself be a CellReferenceNode, and any other combination
            // leaves first or last null.
            bool check = !(this.LeftOperand() is CellReferenceNode) || !(this.RightOperand() is CellReferenceNode);
            if (!check)
            {
                first = ((CellReferenceNode)(this.LeftOperand()));
                last = ((CellReferenceNode)(this.RightOperand()));
            }
            else
            {
                check = !(this.LeftOperand() is CellReferenceNode) || !(this.RightOperand() is NamedReferenceNode);
                if (!check)
                {
                    check = !(((NamedReferenceNode)(this.RightOperand())).GetTarget() is CellReferenceNode);
                    if (!check)
                    {
                        first = ((CellReferenceNode)(this.LeftOperand()));
                        last = ((CellReferenceNode)(((NamedReferenceNode)(this.RightOperand())).GetTarget()));
                    }
                }
                else
                {
                    check = !(this.LeftOperand() is NamedReferenceNode) || !(this.RightOperand() is CellReferenceNode);
                    if (!check)
                    {
                        check = !(((NamedReferenceNode)(this.LeftOperand())).GetTarget() is CellReferenceNode);
                        if (!check)
                        {
                            first = ((CellReferenceNode)(((NamedReferenceNode)(this.LeftOperand())).GetTarget()));
                            last = ((CellReferenceNode)(this.RightOperand()));
                        }
                    }
                    else
                    {
                        check = !(this.LeftOperand() is NamedReferenceNode) || !(this.RightOperand() is NamedReferenceNode);
                        if (!check)
                        {
                            check = !(((NamedReferenceNode)(this.LeftOperand())).GetTarget() is CellReferenceNode) || !(((NamedReferenceNode)(this.RightOperand())).GetTarget() is CellReferenceNode);
                            if (!check)
                            {
                                first = ((CellReferenceNode)(((NamedReferenceNode)(this.LeftOperand())).GetTarget()));
                                last = ((CellReferenceNode)(((NamedReferenceNode)(this.RightOperand())).GetTarget()));
                            }
                        }
                    }
                }
            }
            check = first != null && last != null;
            if (!check)
            {
                result = CellRange.Empty;
            }
            else
            {
                firstRow = -1;
                lastRow = -1;
                firstColumn = -1;
                lastColumn = -1;
                // A corner with no sheet of its own falls back to the sheet being evaluated, so
                // only two explicit sheets that differ are rejected.
                firstSheet = first.GetSheet();
                check = !(firstSheet == null);
                if (!check)
                {
                    firstSheet = sheet;
                }
                lastSheet = last.GetSheet();
                check = !(lastSheet == null);
                if (!check)
                {
                    lastSheet = sheet;
                }
                check = firstSheet == null || lastSheet == null || firstSheet == lastSheet;
                if (!check)
                {
                    result = CellRange.Empty;
                }
                else
                {
                    // The range uses the first corner's sheet. If that is still null after the
                    // fallback, the result is Empty even when the last corner names a sheet.
                    targetSheet = firstSheet;
                    check = !(targetSheet == null);
                    if (!check)
                    {
                        result = CellRange.Empty;
                    }
                    else
                    {
                        firstRow = first.GetRowCoord().ResolveValue(row);
                        firstColumn = first.GetColCoord().ResolveValue(column);
                        lastRow = last.GetRowCoord().ResolveValue(row);
                        lastColumn = last.GetColCoord().ResolveValue(column);
                        // When both row ends resolve to -1, the range spans rows 0 to
                        // Worksheet.MaxRowIndex, and the same holds for columns below. If only one
                        // end is -1, nothing is widened and the index check below decides.
                        check = firstRow != -1 || !(lastRow == -1);
                        if (!check)
                        {
                            firstRow = 0;
                            lastRow = Worksheet.MaxRowIndex;
                        }
                        check = firstColumn != -1 || !(lastColumn == -1);
                        if (!check)
                        {
                            firstColumn = 0;
                            lastColumn = Worksheet.MaxColumnIndex;
                        }
                        // The corners are swapped into order, so corners at row 4, column 5 and
                        // row 1, column 2 give rows 1 to 4 and columns 2 to 5.
                        check = firstRow <= lastRow;
                        if (!check)
                        {
                            swap = firstRow;
                            firstRow = lastRow;
                            lastRow = swap;
                        }
                        check = firstColumn <= lastColumn;
                        if (!check)
                        {
                            swap = firstColumn;
                            firstColumn = lastColumn;
                            lastColumn = swap;
                        }
                        // Both corners must pass FormulaUtil.IsValidCellIndex after widening and
                        // swapping, or Empty is returned.
                        check = !FormulaUtil.IsValidCellIndex(firstRow, firstColumn) || !FormulaUtil.IsValidCellIndex(lastRow, lastColumn);
                        if (!check)
                        {
                            result = new CellRange(targetSheet, firstRow, firstColumn, lastRow, lastColumn);
                        }
                        else
                        {
                            result = CellRange.Empty;
                        }
                    }
                }
            }
            return result;
        }
        
        /// <summary>
        /// Two direct cell references are written as a pair of corners separated by a colon. For
        /// each axis, SortKey.Earlier picks the key written first, using the cached flag, and the
        /// other key of that axis goes second. Ranges with a named end fall back to BinaryNode
        /// formatting, which writes the names.
        /// </summary>
        public override string Format(int row, int column, FeatureFlags flags)
        {
            CellReferenceNode first;
            CellReferenceNode last;
            SortKey topRow;
            SortKey bottomRow;
            SortKey leftColumn;
            SortKey rightColumn;
            TextBuilder text;
            string result;
            bool check = !(this.LeftOperand() is CellReferenceNode) || !(this.RightOperand() is CellReferenceNode);
            if (!check)
            {
                first = ((CellReferenceNode)(this.LeftOperand()));
                last = ((CellReferenceNode)(this.RightOperand()));
                topRow = SortKey.Earlier(first.GetRowCoord(), last.GetRowCoord(), row, flags.IsCached());
                bottomRow = topRow == first.GetRowCoord() ? last.GetRowCoord() : first.GetRowCoord();
                leftColumn = SortKey.Earlier(first.GetColCoord(), last.GetColCoord(), column, flags.IsCached());
                rightColumn = leftColumn == first.GetColCoord() ? last.GetColCoord() : first.GetColCoord();
                text = new TextBuilder();
                text.Append(CellReferenceNode.FormatReference(topRow, leftColumn, row, column, first.GetSheet(), flags));
                text.Append(":");
                // Passing null as the sheet leaves the second corner without a prefix, so the
                // first reference's sheet name appears only once, before the first corner.
                text.Append(CellReferenceNode.FormatReference(bottomRow, rightColumn, row, column, null, flags));
                result = text.Text();
            }
            else
            {
                result = base.Format(row, column, flags);
            }
            return result;
        }
        
        /// <summary>
        /// Finds the range's sheet from the left operand only. It takes a cell reference's sheet, a
        /// name's cell target's sheet, or the left corner of a name's range target. When none of
        /// these gives a sheet, the sheet passed in is returned.
        /// </summary>
        public Worksheet ResolveSheet(Worksheet sheet)
        {
            Worksheet result = null;
            CellReferenceNode reference;
            FormulaNode target;
            CellReferenceNode targetReference;
            FormulaNode rangeStart;
            bool check = !(this.LeftOperand() is CellReferenceNode);
            if (!check)
            {
                reference = ((CellReferenceNode)(this.LeftOperand()));
                result = reference.GetSheet();
            }
            else
            {
                check = !(this.LeftOperand() is NamedReferenceNode);
                if (!check)
                {
                    target = ((NamedReferenceNode)(this.LeftOperand())).GetTarget();
                    check = !(target is CellReferenceNode);
                    if (!check)
                    {
                        targetReference = ((CellReferenceNode)(target));
                        result = targetReference.GetSheet();
                    }
                    else
                    {
                        check = !(target is RangeNode);
                        if (!check)
                        {
                            rangeStart = ((RangeNode)(target)).LeftOperand();
                            check = !(rangeStart is CellReferenceNode);
                            if (!check)
                            {
                                result = ((CellReferenceNode)(rangeStart)).GetSheet();
                            }
                        }
                    }
                }
            }
            check = !(result == null);
            if (!check)
            {
                result = sheet;
            }
            return result;
        }
        
        /// <summary>
        /// Adjusts the corners after the calc engine's last row or column operation. The corners
        /// are first put in order on each axis with SortKey.Earlier. They are then relocated as new
        /// CellReferenceNodes built on the same SortKey objects, so the SetValue calls inside
        /// CellReferenceNode.Relocate change the keys of this node's own operands.
        /// </summary>
        public override FormulaNode Relocate(int row, int column, Worksheet sheet, ExcelWorkbook workbook)
        {
            CellAddress operation = workbook.GetCalcEngine().GetLastOperation();
            CellReferenceNode first = null;
            CellReferenceNode last = null;
            // Here the cached flag passed to SortKey.Earlier comes from the workbook's calculation
            // settings, whereas Format takes it from the FeatureFlags it receives.
            bool cached = workbook.GetCalcSettings().IsCached();
            FormulaNode target;
            SortKey firstRow;
            SortKey firstColumn;
            SortKey lastRow;
            SortKey lastColumn;
            SortKey earlier;
            Worksheet rangeSheet;
            SortKey swap;
            FormulaNode relocatedFirst;
            FormulaNode relocatedLast;
            bool firstInvalid;
            bool lastInvalid;
            // The left corner is the left operand when it is a cell reference, or a name's cell
            // target. Anything else leaves first null and skips all adjustment.
            bool check = !(this.LeftOperand() is CellReferenceNode);
            if (!check)
            {
                first = ((CellReferenceNode)(this.LeftOperand()));
            }
            else
            {
                check = !(this.LeftOperand() is NamedReferenceNode);
                if (!check)
                {
                    target = ((NamedReferenceNode)(this.LeftOperand())).GetTarget();
                    check = !(target is CellReferenceNode);
                    if (!check)
                    {
                        first = ((CellReferenceNode)(target));
                    }
                }
            }
            check = !(this.RightOperand() is CellReferenceNode);
            if (!check)
            {
                last = ((CellReferenceNode)(this.RightOperand()));
            }
            else
            {
                check = !(this.RightOperand() is NamedReferenceNode);
                if (!check)
                {
                    target = ((NamedReferenceNode)(this.RightOperand())).GetTarget();
                    check = !(target is CellReferenceNode);
                    if (!check)
                    {
                        last = ((CellReferenceNode)(target));
                    }
                }
            }
            // Without two cell corners nothing is relocated, and a new RangeNode over the
            // unchanged operands is returned.
            check = first == null || last == null;
            if (!check)
            {
                firstRow = first.GetRowCoord();
                firstColumn = first.GetColCoord();
                lastRow = last.GetRowCoord();
                lastColumn = last.GetColCoord();
                earlier = SortKey.Earlier(firstRow, lastRow, row, cached);
                // The sheet comes from the left side only, and both rebuilt corners use it, so a
                // right corner's own sheet is replaced for the relocation calls.
                rangeSheet = this.ResolveSheet(sheet);
                // Swapping only changes which key is treated as first. The SortKey objects stay
                // attached to the operands they came from.
                check = firstRow == earlier;
                if (!check)
                {
                    swap = firstRow;
                    firstRow = lastRow;
                    lastRow = swap;
                }
                earlier = SortKey.Earlier(firstColumn, lastColumn, column, cached);
                check = firstColumn == earlier;
                if (!check)
                {
                    swap = firstColumn;
                    firstColumn = lastColumn;
                    lastColumn = swap;
                }
                first = new CellReferenceNode(firstRow, firstColumn, rangeSheet);
                last = new CellReferenceNode(lastRow, lastColumn, rangeSheet);
                relocatedFirst = first.Relocate(row, column, sheet, workbook);
                relocatedLast = last.Relocate(row, column, sheet, workbook);
                firstInvalid = this.IsInvalidReference(relocatedFirst);
                lastInvalid = this.IsInvalidReference(relocatedLast);
                // When both relocated corners are invalid-reference ErrorNodes, the first corner's
                // ErrorNode replaces the whole range.
                check = !firstInvalid || !lastInvalid;
                if (!check)
                {
                    return relocatedFirst;
                }
                // When only the first corner is invalid, its column (kind 1) or row (kind 4) is
                // set to the span start from operation.ColumnIndex(), stored as an offset from the
                // formula cell when the key is relative. Example on one sheet: absolute columns 3
                // to 6, kind 1 with start 2 and count 3. Column 3 is invalid, column 6 shifts to 3
                // and the first corner is set to 2, giving columns 2 to 3.
                check = !firstInvalid;
                if (!check)
                {
                    check = !(operation.RowIndex() == 1);
                    if (!check)
                    {
                        check = !firstColumn.IsRelative();
                        if (!check)
                        {
                            firstColumn.SetValue(operation.ColumnIndex() - column);
                        }
                        else
                        {
                            firstColumn.SetValue(operation.ColumnIndex());
                        }
                    }
                    else
                    {
                        check = !(operation.RowIndex() == 4);
                        if (!check)
                        {
                            check = !firstRow.IsRelative();
                            if (!check)
                            {
                                firstRow.SetValue(operation.ColumnIndex() - row);
                            }
                            else
                            {
                                firstRow.SetValue(operation.ColumnIndex());
                            }
                        }
                    }
                }
                else
                {
                    // When only the last corner is invalid, it is set to one before the span
                    // start. Example: absolute columns 1 to 3 with start 2 and count 3. Column 1
                    // stays, column 3 is invalid and becomes 1, giving columns 1 to 1.
                    check = !lastInvalid;
                    if (!check)
                    {
                        check = !(operation.RowIndex() == 1);
                        if (!check)
                        {
                            check = !lastColumn.IsRelative();
                            if (!check)
                            {
                                lastColumn.SetValue(operation.ColumnIndex() - 1 - column);
                            }
                            else
                            {
                                lastColumn.SetValue(operation.ColumnIndex() - 1);
                            }
                        }
                        else
                        {
                            check = !(operation.RowIndex() == 4);
                            if (!check)
                            {
                                check = !lastRow.IsRelative();
                                if (!check)
                                {
                                    lastRow.SetValue(operation.ColumnIndex() - 1 - row);
                                }
                                else
                                {
                                    lastRow.SetValue(operation.ColumnIndex() - 1);
                                }
                            }
                        }
                    }
                }
            }
            // This node's own operands are returned in a new node. Their keys already carry the
            // changes made above through the shared SortKey objects.
            FormulaNode result = new RangeNode(this.LeftOperand(), this.RightOperand());
            return result;
        }
        
        /// <summary>
        /// Tells an invalid-reference ErrorNode apart from the shifted CellReferenceNode that
        /// CellReferenceNode.Relocate returns otherwise.
        /// </summary>
        private bool IsInvalidReference(FormulaNode node)
        {
            bool result = node is ErrorNode && ((ErrorNode)(node)).GetError() == ErrorValue.InvalidReference;
            return result;
        }
        
        /// <summary>
        /// Registers the cell once, for the whole rectangle, with the calc engine's ChangedCells
        /// instead of walking each cell. The range is resolved at the dependent cell's own row and
        /// column, and an empty range registers nothing. RemoveDependent is inherited from
        /// BinaryNode, which forwards to the corner nodes rather than to ChangedCells.
        /// </summary>
        public override void AddDependent(Cell2 cell)
        {
            Worksheet rangeSheet = this.ResolveSheet(cell.GetSheet());
            CellRange range = this.Evaluate(cell.row, cell.column, cell.GetSheet());
            RecalcEngine engine;
            bool check = !(range == CellRange.Empty);
            if (check)
            {
                engine = cell.GetSheet().GetWorkbook().GetCalcEngine();
                engine.ChangedCells.Register(cell, range.GetFirstRow(), range.GetFirstColumn(), range.GetLastRow(), range.GetLastColumn());
            }
        }
        
        /// <summary>
        /// Cell corners are cloned together with their SortKeys, so relocating the clone leaves
        /// this range's keys alone. A named corner's Clone returns the same instance, so that
        /// corner and its target stay shared.
        /// </summary>
        public override object Clone()
        {
            object result = new RangeNode(((FormulaNode)(this.LeftOperand().Clone())), ((FormulaNode)(this.RightOperand().Clone())));
            return result;
        }
        
        /// <summary>
        /// Same walk as BinaryNode.Reset. A cell corner's Reset marks its keys absolute, and a
        /// named corner passes the call on to its target.
        /// </summary>
        public override void Reset()
        {
            bool isNull = this.LeftOperand() == null;
            if (!isNull)
            {
                this.LeftOperand().Reset();
            }
            isNull = this.RightOperand() == null;
            if (!isNull)
            {
                this.RightOperand().Reset();
            }
        }
    }
    
    
    /// <summary>
    /// A single cell address: a row key and a column key resolved against the formula's position,
    /// plus an optional sheet. A null sheet means the sheet the formula is evaluated or relocated
    /// on.
    /// </summary>
    internal sealed class CellReferenceNode : FormulaNode
    {
        
        private Worksheet sheet;
        
        /// <summary>
        /// SortKey objects that Relocate changes in place with SetValue. The relocated node reuses
        /// them, so only Clone produces separate keys.
        /// </summary>
        private SortKey rowCoord;
        
        private SortKey columnCoord;
        
        public CellReferenceNode(SortKey rowCoord, SortKey columnCoord, Worksheet sheet)
        {
            this.rowCoord = rowCoord;
            this.columnCoord = columnCoord;
            this.sheet = sheet;
        }
        
        /// <summary>
        /// This node's own sheet takes priority over the evaluation sheet. An address that resolves
        /// outside valid indices evaluates to ErrorValue.InvalidReference.
        /// </summary>
        protected internal override object EvaluateCore(int row, int column, Worksheet sheet, EvaluationFlags flags)
        {
            Worksheet targetSheet = this.sheet;
            CellRange range;
            Cell2 cell;
            object result;
            bool check = !(targetSheet == null);
            if (!check)
            {
                targetSheet = sheet;
            }
            range = this.Evaluate(row, column, targetSheet);
            check = !(range == CellRange.Empty);
            if (!check)
            {
                result = ErrorValue.InvalidReference;
            }
            else
            {
                // When the enclosing operator or function returns a scalar, which sets the visible
                // flag, the referenced cell's calculated value is read. Otherwise the one-cell
                // range is returned as a ValueBlock.
                check = !flags.IsVisible();
                if (!check)
                {
                    // The lookup passes false and its result is checked for null, so a cell that
                    // isn't there evaluates to null.
                    cell = targetSheet.GetRowList().GetOrCreateCellAt(range.GetFirstRow(), range.GetFirstColumn(), false);
                    check = !(cell == null);
                    if (!check)
                    {
                        result = null;
                    }
                    else
                    {
                        result = cell.GetCalculatedValue();
                    }
                }
                else
                {
                    result = new ValueBlock(range);
                }
            }
            return result;
        }
        
        /// <summary>
        /// Yields a one-cell range on the given sheet. It returns CellRange.Empty when the sheet is
        /// null or when either resolved index fails FormulaUtil.IsValidCellIndex.
        /// </summary>
        public CellRange Evaluate(int row, int column, Worksheet sheet)
        {
            int rowIndex;
            int columnIndex;
            CellRange result;
            bool check = !(sheet == null);
            if (!check)
            {
                result = CellRange.Empty;
            }
            else
            {
                rowIndex = rowCoord.ResolveValue(row);
                columnIndex = columnCoord.ResolveValue(column);
                check = FormulaUtil.IsValidCellIndex(rowIndex, columnIndex);
                if (!check)
                {
                    result = CellRange.Empty;
                }
                else
                {
                    result = new CellRange(sheet, rowIndex, columnIndex, rowIndex, columnIndex);
                }
            }
            return result;
        }
        
        public override string Format(int row, int column, FeatureFlags flags)
        {
            string result = CellReferenceNode.FormatReference(rowCoord, columnCoord, row, column, sheet, flags);
            return result;
        }
        
        public SortKey GetRowCoord()
        {
            SortKey result = rowCoord;
            return result;
        }
        
        public SortKey GetColCoord()
        {
            SortKey result = columnCoord;
            return result;
        }
        
        public Worksheet GetSheet()
        {
            Worksheet result = sheet;
            return result;
        }
        
        /// <summary>
        /// Shared with RangeNode.Format. It writes an optional sheet prefix and then the address:
        /// R1C1 style when flags.IsCached() is true, and A1 style otherwise.
        /// </summary>
        public static string FormatReference(SortKey rowCoord, SortKey columnCoord, int row, int column, Worksheet sheet, FeatureFlags flags)
        {
            TextBuilder text = new TextBuilder();
            int rowIndex = rowCoord.ResolveValue(row);
            int columnIndex = columnCoord.ResolveValue(column);
            string sheetName;
            bool plainName;
            string result;
            // Indices must be below Worksheet.MaxRowIndex and Worksheet.MaxColumnIndex. A negative
            // index is allowed only for a key equal to SortKey.Unset, and that part is then left
            // out of the text. Any other failure prints the text of ErrorValue.InvalidReference
            // instead of an address.
            bool check = (rowCoord == SortKey.Unset || rowIndex >= 0) && rowIndex < Worksheet.MaxRowIndex && (columnCoord == SortKey.Unset || columnIndex >= 0) && columnIndex < Worksheet.MaxColumnIndex;
            if (!check)
            {
                result = ErrorValue.InvalidReference.GetText();
            }
            else
            {
                check = sheet == null;
                if (!check)
                {
                    sheetName = sheet.GetSheetName();
                    plainName = true;
                    // Sheet names that FormulaUtil.IsIdentifier rejects are wrapped in single
                    // quotes before the "!" separator.
                    check = FormulaUtil.IsIdentifier(sheetName);
                    if (!check)
                    {
                        plainName = false;
                    }
                    check = plainName;
                    if (!check)
                    {
                        text.Append("\'");
                    }
                    text.Append(sheetName);
                    check = plainName;
                    if (!check)
                    {
                        text.Append("\'");
                    }
                    text.Append("!");
                }
                check = !flags.IsCached();
                if (!check)
                {
                    check = rowIndex < 0;
                    if (!check)
                    {
                        text.Append("R");
                        // A relative row prints as R followed by the key's stored value in square
                        // brackets, or as a bare R when that value is 0. An absolute row prints
                        // its one-based number. For example, a relative value of -2 gives R[-2],
                        // and absolute index 4 gives R5. Columns follow the same rule with C.
                        check = !rowCoord.IsRelative();
                        if (!check)
                        {
                            check = rowCoord.GetValue() == 0;
                            if (!check)
                            {
                                text.Append("[");
                                text.Append(rowCoord.GetValue());
                                text.Append("]");
                            }
                        }
                        else
                        {
                            text.Append((rowIndex + 1));
                        }
                    }
                    check = columnIndex < 0;
                    if (!check)
                    {
                        text.Append("C");
                        check = !columnCoord.IsRelative();
                        if (!check)
                        {
                            check = columnCoord.GetValue() == 0;
                            if (!check)
                            {
                                text.Append("[");
                                text.Append(columnCoord.GetValue());
                                text.Append("]");
                            }
                        }
                        else
                        {
                            text.Append((columnIndex + 1));
                        }
                    }
                }
                else
                {
                    // A1 style writes the column letters and then the one-based row, each preceded
                    // by "$" when its key is absolute. For example, an absolute column with a
                    // relative row at index 4 gives "$", the letters, then 5.
                    check = columnIndex < 0;
                    if (!check)
                    {
                        check = columnCoord.IsRelative();
                        if (!check)
                        {
                            text.Append("$");
                        }
                        text.Append(FormulaUtil.ColumnToLetters(columnIndex));
                    }
                    check = rowIndex < 0;
                    if (!check)
                    {
                        check = rowCoord.IsRelative();
                        if (!check)
                        {
                            text.Append("$");
                        }
                        text.Append((rowIndex + 1));
                    }
                }
                result = text.Text();
            }
            return result;
        }
        
        /// <summary>
        /// Shifts or invalidates this reference after the calc engine's last operation, whose
        /// RowIndex() value selects the case. Kinds 1 and 4 act on a span of columns or rows that
        /// starts at ColumnIndex() and covers Length() items: references inside the span on the
        /// operation's sheet become invalid, and later ones move back. Kinds 2 and 3 move columns
        /// or rows at or after ColumnIndex() forward by Length().
        /// </summary>
        public override FormulaNode Relocate(int row, int column, Worksheet sheet, ExcelWorkbook workbook)
        {
            CellAddress operation = workbook.GetCalcEngine().GetLastOperation();
            Worksheet referenceSheet;
            int rowIndex;
            int columnIndex;
            int start;
            int count;
            int low;
            int high;
            int offset;
            int insertStart;
            int insertCount;
            int rowStart;
            int lowRow;
            int highRow;
            int rowInsertStart;
            FormulaNode result;
            // A null sheet argument falls back to this node's sheet. referenceSheet is the sheet
            // the address points at, taken from this node first.
            bool check = !(sheet == null);
            if (!check)
            {
                sheet = this.sheet;
            }
            referenceSheet = this.sheet;
            check = !(referenceSheet == null);
            if (!check)
            {
                referenceSheet = sheet;
            }
            rowIndex = rowCoord.ResolveValue(row);
            columnIndex = columnCoord.ResolveValue(column);
            // An address that already resolves outside valid indices becomes an invalid-reference
            // ErrorNode, whatever the operation.
            check = FormulaUtil.IsValidCellIndex(rowIndex, columnIndex);
            if (!check)
            {
                result = new ErrorNode(ErrorValue.InvalidReference);
            }
            else
            {
                check = !(operation.RowIndex() == 1);
                if (!check)
                {
                    start = operation.ColumnIndex();
                    count = operation.Length();
                    // Only a reference that points at the operation's sheet can be invalidated.
                    // For example, start 4 and count 3 invalidate columns 4, 5 and 6.
                    check = referenceSheet != operation.Sheet() || columnIndex < start || !(columnIndex < start + count);
                    if (!check)
                    {
                        return new ErrorNode(ErrorValue.InvalidReference);
                    }
                    // Same-sheet reference. A relative key changes only when the span lies between
                    // the formula column and the target column. Example: formula at column 10,
                    // offset -8 (target 2), start 4, count 3; low 2 and high 10 straddle the span,
                    // so the offset becomes -5. An absolute key after the start drops by count, so
                    // 9 becomes 6.
                    check = !(referenceSheet == sheet);
                    if (!check)
                    {
                        check = !columnCoord.IsRelative();
                        if (!check)
                        {
                            low = System.Math.Min(columnIndex, column);
                            high = System.Math.Max(columnIndex, column);
                            check = low >= start + count || !(high > start);
                            if (!check)
                            {
                                offset = columnCoord.GetValue();
                                columnCoord.SetValue(offset >= 0 ? offset - count : offset + count);
                            }
                        }
                        else
                        {
                            check = columnIndex <= start;
                            if (!check)
                            {
                                columnCoord.SetValue(columnIndex - count);
                            }
                        }
                    }
                    else
                    {
                        // Reference to another sheet. When the operation ran on the formula's
                        // sheet, a relative offset grows by count if ColumnIndex() is left of the
                        // formula column. Otherwise the key drops by count when the target column
                        // lies after ColumnIndex().
                        check = !(sheet == operation.Sheet());
                        if (!check)
                        {
                            check = !columnCoord.IsRelative() || !(operation.ColumnIndex() < column);
                            if (!check)
                            {
                                columnCoord.SetValue(columnCoord.GetValue() + count);
                            }
                        }
                        else
                        {
                            check = operation.ColumnIndex() >= columnIndex;
                            if (!check)
                            {
                                columnCoord.SetValue(columnCoord.GetValue() - count);
                            }
                        }
                    }
                }
                else
                {
                    check = !(operation.RowIndex() == 2);
                    if (!check)
                    {
                        insertStart = operation.ColumnIndex();
                        insertCount = operation.Length();
                        // Same-sheet reference for kind 2. A relative offset grows in size by
                        // insertCount when insertStart is above low and at most high. Example:
                        // formula at column 2, offset 5 (target 7), insertStart 4, count 2 gives
                        // offset 7. An absolute key at or after insertStart moves up, so 4 becomes
                        // 6.
                        check = !(referenceSheet == sheet);
                        if (!check)
                        {
                            check = !columnCoord.IsRelative();
                            if (!check)
                            {
                                low = System.Math.Min(columnIndex, column);
                                high = System.Math.Max(columnIndex, column);
                                check = insertStart <= low || insertStart > high;
                                if (!check)
                                {
                                    offset = columnCoord.GetValue();
                                    columnCoord.SetValue(offset >= 0 ? offset + insertCount : offset - insertCount);
                                }
                            }
                            else
                            {
                                check = columnIndex < insertStart;
                                if (!check)
                                {
                                    columnCoord.SetValue(columnIndex + insertCount);
                                }
                            }
                        }
                        else
                        {
                            // Reference to another sheet. When the operation ran on the formula's
                            // sheet, a relative offset shrinks by insertCount if ColumnIndex() is
                            // at or left of the formula column. Otherwise the key grows by
                            // insertCount when the target column is at or after ColumnIndex().
                            check = !(sheet == operation.Sheet());
                            if (!check)
                            {
                                check = !columnCoord.IsRelative() || operation.ColumnIndex() > column;
                                if (!check)
                                {
                                    columnCoord.SetValue(columnCoord.GetValue() - insertCount);
                                }
                            }
                            else
                            {
                                check = operation.ColumnIndex() > columnIndex;
                                if (!check)
                                {
                                    columnCoord.SetValue(columnCoord.GetValue() + insertCount);
                                }
                            }
                        }
                    }
                    else
                    {
                        check = !(operation.RowIndex() == 4);
                        if (!check)
                        {
                            // Row counterpart of kind 1: the same bounds, sign handling and
                            // cross-sheet rules, applied to rowCoord against the formula row.
                            rowStart = operation.ColumnIndex();
                            count = operation.Length();
                            check = referenceSheet != operation.Sheet() || rowIndex < rowStart || !(rowIndex < rowStart + count);
                            if (!check)
                            {
                                return new ErrorNode(ErrorValue.InvalidReference);
                            }
                            check = !(referenceSheet == sheet);
                            if (!check)
                            {
                                check = !rowCoord.IsRelative();
                                if (!check)
                                {
                                    lowRow = System.Math.Min(rowIndex, row);
                                    highRow = System.Math.Max(rowIndex, row);
                                    check = lowRow >= rowStart + count || !(highRow > rowStart);
                                    if (!check)
                                    {
                                        offset = rowCoord.GetValue();
                                        rowCoord.SetValue(offset >= 0 ? offset - count : offset + count);
                                    }
                                }
                                else
                                {
                                    check = rowIndex <= rowStart;
                                    if (!check)
                                    {
                                        rowCoord.SetValue(rowIndex - count);
                                    }
                                }
                            }
                            else
                            {
                                check = !(sheet == operation.Sheet());
                                if (!check)
                                {
                                    check = !rowCoord.IsRelative() || !(operation.ColumnIndex() < row);
                                    if (!check)
                                    {
                                        rowCoord.SetValue(rowCoord.GetValue() + count);
                                    }
                                }
                                else
                                {
                                    check = operation.ColumnIndex() >= rowIndex;
                                    if (!check)
                                    {
                                        rowCoord.SetValue(rowCoord.GetValue() - count);
                                    }
                                }
                            }
                        }
                        else
                        {
                            check = !(operation.RowIndex() == 3);
                            if (!check)
                            {
                                // Row counterpart of kind 2: the same range test and offset
                                // growth, applied to rowCoord against the formula row.
                                rowInsertStart = operation.ColumnIndex();
                                insertCount = operation.Length();
                                check = !(referenceSheet == sheet);
                                if (!check)
                                {
                                    check = !rowCoord.IsRelative();
                                    if (!check)
                                    {
                                        lowRow = System.Math.Min(rowIndex, row);
                                        highRow = System.Math.Max(rowIndex, row);
                                        check = rowInsertStart <= lowRow || rowInsertStart > highRow;
                                        if (!check)
                                        {
                                            offset = rowCoord.GetValue();
                                            rowCoord.SetValue(offset >= 0 ? offset + insertCount : offset - insertCount);
                                        }
                                    }
                                    else
                                    {
                                        check = rowIndex < rowInsertStart;
                                        if (!check)
                                        {
                                            rowCoord.SetValue(rowIndex + insertCount);
                                        }
                                    }
                                }
                                else
                                {
                                    check = !(sheet == operation.Sheet());
                                    if (!check)
                                    {
                                        check = !rowCoord.IsRelative() || operation.ColumnIndex() > row;
                                        if (!check)
                                        {
                                            rowCoord.SetValue(rowCoord.GetValue() - insertCount);
                                        }
                                    }
                                    else
                                    {
                                        check = operation.ColumnIndex() > rowIndex;
                                        if (!check)
                                        {
                                            rowCoord.SetValue(rowCoord.GetValue() + insertCount);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Returns a new node with the same key objects, possibly changed, and this node's
                // own sheet, which may be null. Operation kinds other than 1 to 4 reach this line
                // with no change.
                result = new CellReferenceNode(rowCoord, columnCoord, this.sheet);
            }
            return result;
        }
        
        /// <summary>
        /// Records the dependent cell in the referenced cell's dependents table, creating the
        /// referenced cell and the table when needed. The address is resolved at the dependent
        /// cell's own row and column, and an invalid address is ignored.
        /// </summary>
        public override void AddDependent(Cell2 cell)
        {
            int rowIndex = rowCoord.ResolveValue(cell.row);
            int columnIndex = columnCoord.ResolveValue(cell.column);
            Worksheet targetSheet = sheet;
            Cell2 referenced;
            long key;
            bool check = !(targetSheet == null);
            if (!check)
            {
                targetSheet = cell.GetSheet();
            }
            check = !FormulaUtil.IsValidCellIndex(rowIndex, columnIndex);
            if (!check)
            {
                referenced = targetSheet.GetRowList().GetOrCreateCellAt(rowIndex, columnIndex, true);
                check = !(referenced.dependents == null);
                if (!check)
                {
                    referenced.dependents = new MelmeTro.ExcelOps.calc.MyHashtable<long, Cell2>(8);
                }
                // The key puts the dependent's sheet GetStyleIndex() value from bit 34 up, its row
                // from bit 14 and its column in the low 14 bits. For example, value 1, row 5 and
                // column 3 give 17179869184 + 81920 + 3 = 17179951107. Keys stay distinct only
                // while the column is below 16384 and the row is below 1048576.
                key = (((long)(cell.GetSheet().GetStyleIndex()) << 34) + ((long)(cell.row) << 14) + cell.column);
                // A dependent that is already present keeps its first entry, so repeated
                // AddDependent calls do not duplicate it.
                check = referenced.dependents.ContainsKey(key);
                if (!check)
                {
                    referenced.dependents.Put(key, cell);
                }
            }
        }
        
        /// <summary>
        /// Mirrors AddDependent with the same resolution and key, but creates no cells or tables,
        /// so removing from a cell that was never registered does nothing. It must run with the
        /// same position and key values as the matching AddDependent, before Relocate changes the
        /// keys; otherwise it addresses a different cell or key.
        /// </summary>
        public override void RemoveDependent(Cell2 cell)
        {
            int rowIndex = rowCoord.ResolveValue(cell.row);
            int columnIndex = columnCoord.ResolveValue(cell.column);
            Worksheet targetSheet = sheet;
            Cell2 referenced;
            long key;
            bool check = !(targetSheet == null);
            if (!check)
            {
                targetSheet = cell.GetSheet();
            }
            check = !FormulaUtil.IsValidCellIndex(rowIndex, columnIndex);
            if (!check)
            {
                referenced = targetSheet.GetRowList().GetOrCreateCellAt(rowIndex, columnIndex, false);
                check = referenced == null || referenced.dependents == null;
                if (!check)
                {
                    key = (((long)(cell.GetSheet().GetStyleIndex()) << 34) + ((long)(cell.row) << 14) + cell.column);
                    referenced.dependents.Remove(key);
                }
            }
        }
        
        /// <summary>
        /// Copies both SortKeys, which keeps Relocate's in-place SetValue calls on the clone from
        /// reaching this node. The sheet is shared.
        /// </summary>
        public override object Clone()
        {
            object result = new CellReferenceNode(((SortKey)(rowCoord.Clone())), ((SortKey)(columnCoord.Clone())), sheet);
            return result;
        }
        
        /// <summary>
        /// Calls SetRelative(false) on each non-null key, so afterwards IsRelative reports both
        /// keys as absolute.
        /// </summary>
        public override void Reset()
        {
            bool isNull = rowCoord == null;
            if (!isNull)
            {
                rowCoord.SetRelative(false);
            }
            isNull = columnCoord == null;
            if (!isNull)
            {
                columnCoord.SetRelative(false);
            }
        }
    }
}
