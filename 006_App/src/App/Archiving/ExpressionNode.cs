/*
 * Parses an infix expression into a tree of operand, unary and binary nodes, and evaluates that
 * tree to a string. Parse takes tokens from a Tokenizer, pushes operands on one stack and operator
 * codes on a second. It calls Reduce to combine nodes whenever an operator's precedence lets
 * pending operators finish. The tens digit of each operator code is its precedence level, and
 * lower levels bind tighter; codes 1 and 2 mark parentheses. The root keeps the code of the last
 * operator reduced, so EvaluateToString can print logical results as true or false.
 */
using System;

namespace App.Archiving
{
	/// <summary>
	/// Expression interface.
	/// Usage:
	/// ExpressionNode expr = ExpressionNode.Parse(expression);
	/// string value = expr.EvaluateToString(null);
	/// or combine the last two lines:
	/// string value = ExpressionNode.Parse(expression).EvaluateToString(null);
	/// </summary>
	internal abstract class ExpressionNode  {
		/// <summary>
		/// Evaluate returns this in place of a value. It is not numeric, so every parent node
		/// passes it on, and EvaluateToString recognises it by reference.
		/// </summary>
		public static String ErrorValue = "#Error!";
		
		/// <summary>
		/// Set only on the root node that Parse returns; every other node keeps -1.
		/// </summary>
		internal int OperatorCode = -1;

		protected internal ExpressionNode() {
		}

		/**
		 * Parse a string expression.
		 * @param expression The string expression.
		 * @return	The ExpressionNode object that can be evaluated, or null for an empty expression.
		 * @exception ExpressionException The invalid expression.
		 */

		public static ExpressionNode Parse(string expression) {
			if (ExpressionUtil.IsEmpty(expression)) {
				return null;
			}

			// Stays -1 when nothing is reduced, so a lone operand prints as a number.
			int expIndex = -1;
			ValueStack stack = new ValueStack();
			ValueStack priority = new ValueStack();
			// 100000 sits at the bottom of the stack and is above every limit, so the per-operator
			// reduce loop stops on it, and the final loop ends when it resurfaces.
			priority.Push(100000);

			Tokenizer tokenizer = new Tokenizer(expression);
			// prePriority keeps the previous operator's code and preTokenType the previous token's
			// state; GetPriority needs both to tell unary minus from binary minus.
			int prePriority = 100000, preTokenType = -1;
			int limit, top;

			string token;
			try {
				while (!ExpressionUtil.IsEmpty(token = tokenizer.NextToken())) {
						switch (tokenizer.GetState()) {
							case 2:
							// The node stores the tokenizer position just past the operand and
							// uses it later for error positions.
							stack.Push(new OperandNode(tokenizer.GetPosition(), token));
							break;
	
							case 1:
							prePriority = GetPriority(token, preTokenType, prePriority);
							if (prePriority > 10) {
								// limit is the first code of the next precedence level, so pending
								// operators on the same or a tighter level are reduced first,
								// which makes binary operators left-associative. For "8-3-1", the
								// second '-' (42, limit 50) reduces 8-3 before it is pushed,
								// giving 4.
								limit = (prePriority/10 + 1) * 10;
								// Unary codes 11 to 13 get limit 10. No pending code above 10 is
								// below that, so a prefix operator never reduces earlier ones and
								// simply stacks until its operand arrives.
								if (limit == 20) limit = 10;
								while ((top = PopInt(priority)) < limit && top > 10) {
									Reduce(stack, top);
								}
								
								// The value that stopped the loop goes back beneath the new
								// operator.
								priority.Push(top);
								priority.Push(prePriority);
							} else if (prePriority == 1) {
								priority.Push(prePriority);
							} else if (prePriority == 2) {
								// A closing parenthesis reduces everything back to the nearest '('
								// (code 1), which is popped and dropped.
								while ((top = PopInt(priority)) > 10) {
									expIndex = top;
									Reduce(stack, top);
								}
							}
							break;
	
							default:
							throw new ExpressionException(tokenizer.GetPosition(), "Unknow token: " + token + ".");
						}
						preTokenType = tokenizer.GetState();
				}
				// At end of input every pending operator is reduced, and the last one reduced
				// becomes the tree's root.
				while ((prePriority = PopInt(priority)) < 100000) {
					expIndex = prePriority;
					Reduce(stack, prePriority);
				}
			}
			catch  (ExpressionException e)  {
				// Errors raised with position -1, from Reduce or GetPriority, take the tokenizer's
				// current position.
				if (e.GetPosition() == -1) {
					e.SetPosition(tokenizer.GetPosition());
				}
				throw e;
			}
			catch  (Exception e) {
				// Any other failure becomes an ExpressionException at the current position.
				throw new ExpressionException(tokenizer.GetPosition(), ExpressionUtil.GetMessage(e));
			}
			// Operands left over, as in "(1)(2)", leave more than one node here.
			if (stack.Count() != 1) {
				throw new ExpressionException(-1, "Invalid expression");
			}

			ExpressionNode expr = (ExpressionNode)stack.Pop();
			expr.OperatorCode = expIndex;
			return expr;
		}

		/**
		 * The main method exposed by ExpressionNode class.
		 * Evaluate the expression and return the result.
		 * @param parameters The parameters for the expression. Parameter name is index to this array and parameter value is the element.
		 * @return The expression result.
		 * @exception ExpressionException The exception occurred while evaluating the expression.
		 */
		public string EvaluateToString(string[] parameters) {
			object result = this.Evaluate(parameters);
			// The check compares by reference with the shared marker, which nodes hand up
			// unchanged.
			if (result == (object)ErrorValue) {
				throw new ExpressionException(this.GetIndex(), "Unable to evaluate the expr. Index: "+this.GetIndex()+".");
			}
			
			double im = ToDouble(result);
			// Only a root whose code is a comparison, &&, || or '!' prints as true or false, with
			// any value above zero counting as true. So "1<2" evaluates to 1 and prints "true",
			// while "(1<2)+1" has root '+' and prints as a number.
			if (IsNumeric(result) && (OperatorCode == 51 || OperatorCode == 52 || OperatorCode == 53 || OperatorCode == 54 || OperatorCode == 61 || OperatorCode == 62 || OperatorCode == 101 || OperatorCode == 111 || OperatorCode == 12)) {
				return im > 0 ? "true" : "false";
			} else {
				return ExpressionUtil.FormatNumber(im);
			}
		}

		private static int PopInt(ValueStack stack) {
			return (int)stack.Pop();
		}

		/// <summary>
		/// Maps an operator token to its code. The code divided by 10 is the precedence level, so
		/// '*' (31) binds tighter than '+' (41), and '**' (21) binds tighter than both.
		/// </summary>
		private static int GetPriority(string token, int preTokenType, int prePriority) {
			if (token.Equals("(")) {
				return 1;
			}
			if (token.Equals(")")) {
				return 2;
			}
			if (token.Equals("-")) {
				// A '-' is binary only right after an operand or ')'. At the start or after
				// another operator it is unary, so "-1--1" reads as -1 - (-1) = 0.
				return (preTokenType == 2 || prePriority == 2) ? 42 : 11;
			}
			if (token.Equals("!")) {
				return 12;
			}
			if (token.Equals("~")) {
				return 13;
			}
			if (token.Equals("**")) {
				return 21;
			}
			if (token.Equals("*")) {
				return 31;
			}
			if (token.Equals("/")) {
				return 32;
			}
			if (token.Equals("%")) {
				return 33;
			}
			if (token.Equals("+")) {
				return 41;
			}
			if (token.Equals("<")) {
				return 51;
			}
			if (token.Equals("<=")) {
				return 52;
			}
			if (token.Equals(">=")) {
				return 53;
			}
			if (token.Equals(">")) {
				return 54;
			}
			if (token.Equals("==")) {
				return 61;
			}
			if (token.Equals("!=")) {
				return 62;
			}
			if (token.Equals("&")) {
				return 71;
			}
			if (token.Equals("^")) {
				return 81;
			}
			if (token.Equals("|")) {
				return 91;
			}
			if (token.Equals("&&")) {
				return 101;
			}
			if (token.Equals("||")) {
				return 111;
			}
			throw new ExpressionException(-1,
			  "Cannot parse operator: " + token + ".");
		}

		/// <summary>
		/// Reverses GetPriority for error messages; both minus codes print as "-".
		/// </summary>
		private static string OperatorText(int op) {
			switch (op) {
				case 1:
				return "(";
				case 2:
				return ")";
				case 11:
				return "-";
				case 12:
				return "!";
				case 13:
				return "~";
				case 21:
				return "**";
				case 31:
				return "*";
				case 32:
				return "/";
				case 33:
				return "%";
				case 41:
				return "+";
				case 42:
				return "-";
				case 51:
				return "<";
				case 52:
				return "<=";
				case 53:
				return ">=";
				case 54:
				return ">";
				case 61:
				return "==";
				case 62:
				return "!=";
				case 71:
				return "&";
				case 81:
				return "^";
				case 91:
				return "|";
				case 101:
				return "&&";
				case 111:
				return "||";
			}
			throw new ExpressionException(-1, "Unknown operator index.");
		}

		/// <summary>
		/// Pops the top node as the right-hand operand, or as the only operand of a unary code. For
		/// a binary code it then pops the left-hand operand and pushes the combined node.
		/// </summary>
		private static void Reduce(ValueStack stack, int op) {
			if (stack.Count() < 1) {
				throw new ExpressionException(-1, "Missing operands for " + OperatorText(op) + ".");
			}
			ExpressionNode op1 = (ExpressionNode)stack.Pop();
			if (op == 11 || op == 12 || op == 13) {
				stack.Push(new UnaryNode(op, op1));
				return;
			}
			if (stack.Count() < 1) {
				throw new ExpressionException(-1, "Missing operands for " + OperatorText(op) + ".");
			}
			ExpressionNode op2 = (ExpressionNode)stack.Pop();
			stack.Push(new BinaryNode(op, op1, op2));
		}

		public abstract int GetIndex();

		protected internal abstract object Evaluate(string[] parameters);

		/// <summary>
		/// Only boxed double and int count, because arithmetic yields double and comparisons and
		/// bitwise operators yield int.
		/// </summary>
		protected internal static bool IsNumeric(object value) {
			return (value is double || value is int);
		}

		protected internal static double ToDouble(object value) {
			if (value is double)
				return (double)value;
			if (value is int) {
				return System.Convert.ToDouble(value);
			}
			return Double.NaN;
		}
	}
}
