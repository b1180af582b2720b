/*
 * Represents two criteria joined by AND or OR, written out as parenthesized SQL or evaluated with
 * partial simplification. Evaluate always evaluates Left first. It returns a plain boolean when
 * one side settles the result, and the other side's result when the known side is neutral.
 * Otherwise it returns a new CompoundCriteria built from both results.
 */
using System.Collections;

namespace SqliteOpsx {
	/// <summary>
	/// Combines two criteria with AND or OR.
	/// Has 3 data members:
	/// 1. Left - Left side of the equation.
	/// 2. Operator - AND, OR.
	/// 3. Right - Right side of the equation.
	/// </summary>
	public class CompoundCriteria : Criteria {

		public CriteriaOperator Operator;
		/// <summary>
		/// Left side of the expression.
		/// </summary>
		public Criteria Left;

		public Criteria Right;

		public CompoundCriteria () {}

		public CompoundCriteria(CriteriaOperator p_Operant,
			Criteria p_leftSide,
			Criteria p_rightSide) {

			this.Operator = p_Operant;
			this.Left = p_leftSide;
			Right = p_rightSide;
		}

		public override bool IsConstant() {
			return false;
		}

		public override Criteria Clone() {
			// Both sides are cloned, so Left and Right must be set.
			return new CompoundCriteria(this.Operator, this.Left.Clone(), this.Right.Clone());
		}

		/// <summary>
		/// Writes (L AND R) or (L OR R), with each side written by its own AppendSql.
		/// </summary>
		public override void AppendSql(SqlBuilder sqlb, SqlParameterFormatter ttarget) {
			sqlb.Append("(");
			Left.AppendSql(sqlb, ttarget);
			sqlb.Append(" ");

			switch (Operator) {
				case CriteriaOperator.And: {
					sqlb.Append("AND ");
					break;
				}
				case CriteriaOperator.Or: {
					sqlb.Append("OR ");
					break;
				}
			} // switch
			Right.AppendSql(sqlb, ttarget);
			sqlb.Append(")");
		}

		public override object Evaluate(EvalContext context) {
			object result1 = Left.Evaluate(context);
			object retval=null;

			switch (Operator) {
				case CriteriaOperator.And: {
					if (DriverDescriptor.EqualsWithMask(result1, false, 982, 976)) {
						return false;
					} else if (DriverDescriptor.EqualsWithMask(result1, true, 37, 35)) {
						return Right.Evaluate(context);
					}
					// Left is neither true nor false here, so Right decides: false settles AND,
					// and true leaves Left's result as the answer, so an unresolved X AND true
					// returns X.
					retval = Right.Evaluate(context);
					if (DriverDescriptor.EqualsWithMask(retval, false, 208, 214)) {
						return false;
					} else if (DriverDescriptor.EqualsWithMask(retval, true, 642, 644)) {
						return result1;
					}
					break;
				}
				case CriteriaOperator.Or: {
					if (DriverDescriptor.EqualsWithMask(result1, true, 513, 519)) {
						return true;
					} else if (DriverDescriptor.EqualsWithMask(result1, false, 381, 379)) {
						return Right.Evaluate(context);
					}
					retval = Right.Evaluate(context);
					if (DriverDescriptor.EqualsWithMask(retval, true, 488, 494)) {
						return true;
					} else if (DriverDescriptor.EqualsWithMask(retval, false, 960, 966)) {
						return result1;
					}
					break;
				}
				default: {
					retval = Right.Evaluate(context);
					break;
				}
			} // switch (expression)

			// Reached when neither side settled the result; both results are cast to Criteria
			// here, so each must be a Criteria or null.
			var retx = new CompoundCriteria(this.Operator, (Criteria)result1, (Criteria)retval);
			return retx;
		}

		internal static object LookupValue(Hashtable table, object key, int t0, int t1) {
			return table[key];
		}
	} // class CompoundCriteria
} 
