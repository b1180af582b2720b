/*
 * Holds a fixed ErrorValue as a formula node. It evaluates to that error object, formats as the
 * error's jj() text, and clones into a new literal that shares the same ErrorValue instance.
 * CellReference.Shift returns one holding ErrorValue.T for a reference it cannot keep, and
 * RangeExpression checks for exactly that through Error().
 */
namespace App.Archiving
{
    internal sealed class ErrorLiteral : Expression
    {
        private ErrorValue errorConst;

        public ErrorLiteral(ErrorValue errConst)
        {
            this.errorConst = errConst;
        }

        protected internal override object EvaluateCore(int col, int row, Worksheet currentSheet, EvalOptions funcInEvalData)
        {
            object errorConst = this.errorConst;
            return errorConst;
        }

        public override string Format(int col, int row, FormulaStyle currentCtx)
        {
            string str = this.errorConst.jj();
            return str;
        }

        public ErrorValue Error()
        {
            ErrorValue errorConst = this.errorConst;
            return errorConst;
        }

        public override object Clone()
        {
            object obj2 = new ErrorLiteral(this.errorConst);
            return obj2;
        }
    }
}
