/*
 * Defines a tree of SQL conditions. The abstract Condition base declares four operations: cloning,
 * writing SQL text, evaluating against an IStatementFormatter, and binding parameters.
 * BinaryCondition joins two child conditions with an operator and recurses into Left and Right for
 * each of these operations. Evaluate short-circuits on constant operand results, and otherwise
 * rebuilds a new node from the evaluated operands. Condition also holds internal static helpers
 * that each pass one library call through: string formatting and concatenation, Int32 conversion,
 * DataRow creation, ArrayList counting and member names.
 */
namespace DbOperations
{
	using System;
	using System.Data;
	using System.Data.Common;
	using System.Globalization;
	using System.Collections;
	using System.Management;
	using System.Reflection;

    public abstract class Condition
    {
        internal static DateTimeFormatInfo GetInvariantFormat(int key, char salt)
        {
            return DateTimeFormatInfo.InvariantInfo;
        }
        internal static int CountItems<T0>(T0 list, int key, char salt)
            where T0 : ArrayList
        {
            return list.Count;
        }
        internal static string FormatText<T0, T1>(T1 format, T0 arg, int key, short salt)
            where T1 : class
        {
            // The format is cast through object to string, so a T1 other than string throws
            // InvalidCastException; arg fills the single placeholder, so "{0}" with arg 5 gives
            // "5".
            return string.Format((string)(object)format, (object)arg);
        }
        internal static string ConcatValues(object[] values, int key, char salt)
        {
            // string.Concat writes null elements as empty text, so { "a", null, 3 } gives "a3".
            return string.Concat(values);
        }
        internal static DataRow NewDataRow<T0>(T0 table, int key, char salt)
            where T0 : DataTable
        {
            // NewRow gives a row shaped by the table's columns, but the row is not in table.Rows
            // until the caller adds it.
            return table.NewRow();
        }
        internal static int ParseIntFromString<T0>(T0 text, short key, char salt)
            where T0 : class
        {
            // The text is cast through object to string; a null string converts to 0, and
            // non-numeric text throws FormatException.
            return Convert.ToInt32((string)(object)text);
        }
        internal static int ConvertToInt<T0>(T0 value, int key, short salt)
        {
            // The value is boxed and Convert picks the conversion; null gives 0, and a value
            // outside the Int32 range throws OverflowException.
            return Convert.ToInt32((object)value);
        }
        internal static string GetMemberName<T0>(T0 member, int key, int salt)
            where T0 : MemberInfo
        {
            return member.Name;
        }

        /// <summary>
        /// Abstract node constructor
        /// </summary>
        protected Condition()
        {
        }

        public abstract bool IsEmpty();

        /// <summary>
        /// Create a clone of this expression
        /// </summary>
        /// <returns></returns>
        public abstract Condition CloneNode();

        /// <summary>
        ///  Serializes a query expression to string
        /// </summary>
        public abstract void WriteSql(TextBuffer p0, QuoteStyle p1);

        /// <summary>
        /// Returns an object that is the result of evaluating the current node
        /// </summary>
        public abstract object Evaluate(IStatementFormatter p0);

        public abstract void BindParameters(IStatementFormatter p0);

    }

    public class BinaryCondition : Condition
    {
        internal static bool ReadRecords<T0>(T0 reader, char key, char salt)
            where T0 : DbDataReader
        {
            // The reader call is chosen from key XOR salt minus 13: a result of 13 calls Read to
            // advance a row, 14 calls NextResult to move to the next result set, and any other
            // value returns true without touching the reader; for example key 5 and salt 8 give
            // 13, so Read runs.
            switch ((key ^ salt) - 13)
            {
                case 0:
                    return reader.Read();
                case 1:
                    return reader.NextResult();
                default:
                    return true;
            }
        }
        internal static object GetManagementProperty<T0, T1>(T1 source, T0 propertyName, short key, char salt)
            where T0 : class
            where T1 : ManagementBaseObject
        {
            // A null property value yields null; otherwise the property is looked up a second time
            // and that value is returned.
            if (source[(string)(object)propertyName] == null)
            {
                return default(object);
            }
            return source[(string)(object)propertyName];
        }
        /// <summary>
        /// This field selects the keyword that WriteSql writes and the short-circuit rules that
        /// Evaluate uses; only And and Or have their own handling.
        /// </summary>
        public ConditionOperator Operator;
        /// <summary>
        /// CloneNode, WriteSql and Evaluate dereference both operands without null checks, so both
        /// must be set before those calls.
        /// </summary>
        public Condition Left;
        public Condition Right;

        /// <summary>
        /// This constructor leaves Operator at its default and both operands null, so the fields
        /// must be assigned before the node is cloned, written or evaluated.
        /// </summary>
        public BinaryCondition()
        {
        }

        public BinaryCondition(ConditionOperator operation, Condition left, Condition right)
        {
            this.Operator = operation;
            this.Left = left;
            this.Right = right;
        }

        /// <summary>
        /// Checks is the current query expression represents a literal value (constant)
        /// </summary>
        /// <returns>Returns always false</returns>
        public override bool IsEmpty()
        {
            return false;
        }

        /// <summary>
        /// Creates a copy of the current expression.
        /// </summary>
        /// <returns></returns>
        public override Condition CloneNode()
        {
            object result;
            // Each child is copied through its own CloneNode, so the copy is as deep as each
            // child's clone.
            result = new BinaryCondition(this.Operator, this.Left.CloneNode(), this.Right.CloneNode());
            return (Condition)result;
        }

        /// <summary>
        /// Creates a string repeasentation of the current expression.
        /// </summary>
        /// <param name="buffer">The stream where the text will be written</param>
        public override void WriteSql(TextBuffer buffer, QuoteStyle style)
        {
            // The parentheses keep grouping when nodes nest: And over "a = 1" and "b = 2" writes
            // "(a = 1 AND b = 2)". The style passes unchanged to both children.
            buffer.Append("(");
            this.Left.WriteSql(buffer, style);
            buffer.Append(" ");
            // Any other operator writes no keyword, which leaves "(left right)".
            switch (this.Operator)
            {
                case ConditionOperator.And:
                    buffer.Append("AND ");
                    break;
                case ConditionOperator.Or:
                    buffer.Append("OR ");
                    break;
            }
            this.Right.WriteSql(buffer, style);
            buffer.Append(")");
        }

        /// <summary>
        /// Evaluates the current expression and returns the result
        /// </summary>
        public override object Evaluate(IStatementFormatter formatter)
        {
            // The left operand is always evaluated first, and the right one is skipped when the
            // left result settles the outcome.
            object left = this.Left.Evaluate(formatter);
            object right = null;
            switch (this.Operator)
            {
                case ConditionOperator.And:
                    // For And, when DateFormat.q with false returns true for the left result,
                    // false is returned without evaluating the right side; when it returns true
                    // with true, the right side's result is returned.
                    if (left != null)
                    {
                        if (DateFormat.q<object, object>(left, (object)false, 329, 299))
                        {
                            return false;
                        }
                        else
                        {
                            if (DateFormat.q<object, object>(left, (object)true, 644, 742))
                            {
                                return this.Right.Evaluate(formatter);
                            }
                        }
                    }
                    // This is reached when left is null or passed neither test. The right result
                    // is then tested the same way, and if it passes with true, left is returned
                    // unchanged.
                    right = this.Right.Evaluate(formatter);
                    if (right != null)
                    {
                        if (DateFormat.q<object, object>(right, (object)false, 392, 490))
                        {
                            return false;
                        }
                        else
                        {
                            if (DateFormat.q<object, object>(right, (object)true, 128, 226))
                            {
                                return left;
                            }
                        }
                    }
                    break;
                case ConditionOperator.Or:
                    // Or mirrors And with the constants swapped: a left passing with true returns
                    // true, and a left passing with false returns the right side's result.
                    if (left != null)
                    {
                        if (DateFormat.q<object, object>(left, (object)true, 912, 1010))
                        {
                            return true;
                        }
                        else
                        {
                            if (DateFormat.q<object, object>(left, (object)false, 108, 14))
                            {
                                return this.Right.Evaluate(formatter);
                            }
                        }
                    }
                    // As with And, a right result passing with true ends with true, and one
                    // passing with false hands back the left result.
                    right = this.Right.Evaluate(formatter);
                    if (right != null)
                    {
                        if (DateFormat.q<object, object>(right, (object)true, 223, 189))
                        {
                            return true;
                        }
                        else
                        {
                            if (DateFormat.q<object, object>(right, (object)false, 14, 108))
                            {
                                return left;
                            }
                        }
                    }
                    break;
                default:
                    // Operators other than And and Or evaluate both sides with no short-circuit.
                    right = this.Right.Evaluate(formatter);
                    break;
            }
            // Without a deciding constant, the evaluated operands are cast back to Condition and
            // wrapped in a new node with the same operator; a non-null result that is not a
            // Condition throws InvalidCastException.
            return new BinaryCondition(this.Operator, (Condition)left, (Condition)right);
        }

        public override void BindParameters(IStatementFormatter formatter)
        {
            // Unlike the other overrides, this one skips null operands, and binding visits the
            // left side before the right.
            if (this.Left != null)
            {
                this.Left.BindParameters(formatter);
            }
            if (this.Right != null)
            {
                this.Right.BindParameters(formatter);
            }
        }
    }
}
