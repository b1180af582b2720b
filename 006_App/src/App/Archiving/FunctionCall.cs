/*
 * Represents a call of a SheetFunction with a list of argument expressions. Evaluation runs the
 * arguments left to right and stops at the first ErrorValue unless the function returns a
 * reference. The function is then called either context-free with the sheet's jO().jh() value, or
 * with the formula position and sheet. Format writes name(arg,arg,...), and the other operations
 * recurse into each non-null argument; Shift rewrites the argument array in place.
 */
namespace App.Archiving
{
    using System;

    internal sealed class FunctionCall : Expression
    {
        private SheetFunction theFunc;
        /// <summary>
        /// The constructor replaces this empty array with the caller's array as it is, so the
        /// caller and this node hold the same array.
        /// </summary>
        private Expression[] args = new Expression[0];

        public FunctionCall(SheetFunction f, Expression[] args)
        {
            this.theFunc = f;
            this.args = args;
        }

        protected internal override object EvaluateCore(int col, int row, Worksheet currentSheet, EvalOptions funcInEvalData)
        {
            // Holds the evaluated values; positions after an early return stay null.
            object[] args = new object[this.args.Length];
            for (int a = 0; a < this.args.Length; a++)
            {
                // The flags are set again before each argument, since a nested call changes them.
                funcInEvalData.SetPreserveErrors(this.theFunc.IsLeftAssociative());
                funcInEvalData.SetIgnoreBlanks(this.theFunc.IsPrefix());
                // The argument expression itself is tested here, before it is evaluated.
                if ((this.args[a] == Expression.PendingArgument) && !this.theFunc.IsRawArgument(a))
                {
                    // The marker in a position the function does not take raw makes the whole call
                    // ErrorValue.m, and later arguments are not evaluated.
                    return ErrorValue.m;
                }
                args[a] = this.args[a].EvaluateCore(col, row, currentSheet, funcInEvalData);
                // An error argument ends evaluation at once. For example, with three arguments and
                // an error in the second, the third is never evaluated. A function with
                // ReturnsReference true receives error values as ordinary arguments instead.
                if ((args[a] is ErrorValue) && !this.theFunc.ReturnsReference())
                {
                    return args[a];
                }
            }
            // A context-free function sees only the argument values; otherwise EvaluateInContext
            // also gets the formula's col, row and sheet.
            if (this.theFunc.IsContextFree())
            {
                return this.theFunc.Evaluate(args, currentSheet.jO().jh());
            }
            return this.theFunc.EvaluateInContext(args, col, row, currentSheet);
        }

        public override string Format(int col, int row, FormulaStyle currentCtx)
        {
            TextBuilder builder = new TextBuilder();
            builder.mA(this.theFunc.Name());
            builder.mA("(");
            // Arguments are separated by commas with no spaces, and a call with no arguments is
            // written as name().
            for (int a = 0; a < this.args.Length; a++)
            {
                if (a > 0)
                {
                    builder.mA(",");
                }
                builder.mA(this.args[a].Format(col, row, currentCtx));
            }
            builder.mA(")");
            string str = builder.jQ();
            return str;
        }

        public override Expression Shift(int startCol, int startRow, Worksheet currentSheet, ShiftContext calcPhase)
        {
            Expression du;
            // With no arguments, the node itself is returned. Otherwise, the array is updated in
            // place and shared by this node and the new one.
            if ((this.args == null) || (this.args.Length == 0))
            {
                return this;
            }
            for (int a = 0; a < this.args.Length; a++)
            {
                if (this.args[a] != null)
                {
                    this.args[a] = this.args[a].Shift(startCol, startRow, currentSheet, calcPhase);
                }
            }
            du = new FunctionCall(this.theFunc, this.args);
            return du;
        }

        public override void Subscribe(DependencyCell updatedCol)
        {
            if ((this.args != null) && (this.args.Length != 0))
            {
                for (int a = 0; a < this.args.Length; a++)
                {
                    if (this.args[a] != null)
                    {
                        this.args[a].Subscribe(updatedCol);
                    }
                }
            }
        }

        public override void Unsubscribe(DependencyCell updatedCol)
        {
            if ((this.args != null) && (this.args.Length != 0))
            {
                for (int a = 0; a < this.args.Length; a++)
                {
                    if (this.args[a] != null)
                    {
                        this.args[a].Unsubscribe(updatedCol);
                    }
                }
            }
        }

        /// <summary>
        /// Reports theFunc.IsVolatile(), and false when no function is set.
        /// </summary>
        public bool IsDefined()
        {
            bool flag;
            if (this.theFunc != null)
            {
                flag = this.theFunc.IsVolatile();
            }
            else
            {
                flag = false;
            }
            return flag;
        }

        public override object Clone()
        {
            // Each argument is cloned into a new array, so the copy's Shift cannot change this
            // node's arguments; every element must be non-null here.
            Expression[] duArray = new Expression[this.args.Length];
            for (int a = 0; a < this.args.Length; a++)
            {
                duArray[a] = (Expression) this.args[a].Clone();
            }
            object obj2 = new FunctionCall(this.theFunc, duArray);
            return obj2;
        }

        public override void Reset()
        {
            if ((this.args != null) && (this.args.Length > 0))
            {
                for (int a = 0; a < this.args.Length; a++)
                {
                    if (this.args[a] != null)
                    {
                        this.args[a].Reset();
                    }
                }
            }
        }
    }
}
