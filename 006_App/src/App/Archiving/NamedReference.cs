/*
 * Stands for a name in a formula, holding the name text and the expression it refers to.
 * Evaluation, Subscribe, Unsubscribe and Reset go to that target, and a missing target evaluates
 * to null. Format writes only the name. Shift returns the node untouched and Clone returns the
 * same instance, so copies share one node and a SetTarget call changes what all of them see.
 */
namespace App.Archiving
{
    internal sealed class NamedReference : Expression
    {
        private string name;
        private Expression name2Ref;

        public NamedReference(string name, Expression name2Ref)
        {
            this.name = name;
            this.name2Ref = name2Ref;
        }

        protected internal override object EvaluateCore(int col, int row, Worksheet currentSheet, EvalOptions funcInEvalData)
        {
            object obj2;
            if (this.name2Ref == null)
            {
                // With no target set, the name evaluates to null rather than to an error value.
                obj2 = null;
            }
            else
            {
                obj2 = this.name2Ref.EvaluateCore(col, row, currentSheet, funcInEvalData);
            }
            return obj2;
        }

        public override string Format(int col, int row, FormulaStyle currentCtx)
        {
            string name = this.name;
            return name;
        }

        public string ReferenceName()
        {
            string name = this.name;
            return name;
        }

        public Expression GetTarget()
        {
            Expression name2Ref = this.name2Ref;
            return name2Ref;
        }

        public void SetTarget(Expression op)
        {
            this.name2Ref = op;
        }

        /// <summary>
        /// The target is not shifted along with the formula, so the name keeps pointing where it
        /// did.
        /// </summary>
        public override Expression Shift(int startCol, int startRow, Worksheet currentSheet, ShiftContext calcPhase)
        {
            Expression du = this;
            return du;
        }

        public override void Subscribe(DependencyCell updatedCol)
        {
            if (this.name2Ref != null)
            {
                this.name2Ref.Subscribe(updatedCol);
            }
        }

        public override void Unsubscribe(DependencyCell updatedCol)
        {
            if (this.name2Ref != null)
            {
                this.name2Ref.Unsubscribe(updatedCol);
            }
        }

        public override object Clone()
        {
            // Returns this same instance instead of a copy; RangeExpression and FunctionCall
            // clones therefore keep sharing any name node they contain.
            object obj2 = this;
            return obj2;
        }

        public override void Reset()
        {
            if (this.name2Ref != null)
            {
                this.name2Ref.Reset();
            }
        }
    }
}
