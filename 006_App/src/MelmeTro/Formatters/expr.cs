/*
 * Formatter that parses and evaluates its first parameter as an arithmetic, comparison and logical
 * expression and ignores the attribute value. Parse or evaluation errors become a syntax exception
 * that shows the expression with a caret under the error position. Main is a console self-test
 * that runs sample expressions and reports whether each formatted result matches.
 */
using System;
using MelmeTro;

namespace MelmeTro.Formatters {
	/// <summary>
	/// [rss:attr | expr(expression)] Evaluate mathematical expression.
	/// </summary>
	public class expr : SingleValueFormatter, RSBFormatter {

		public string Info()
		{
			return @"<mirorel:info title='[rss:attr | "+this.GetType().Name+@"(expression)]' desc='Evaluate mathematical expression.'>"+
			Core.FSTRINGNS+
			@"<input name='expression' desc='The expression'/>"+
			@"<output desc='The value of expression.'/></mirorel:info>";
		}

		public override string Format( string aval, string[] param )
		{
			if ( param.Length < 1 ) {
				throw new RSBException(this.GetType().Name, "Formatter accepts single valued parameter.");
			}

			string s = param[0];
			// An empty expression is returned unchanged, which also keeps Parse from returning
			// null.
			if (App.Archiving.ExpressionUtil.IsEmpty(s)) return s;

			string result;
			try {
				App.Archiving.ExpressionNode expr = App.Archiving.ExpressionNode.Parse(s);
				// No parameters are passed, so any @p reference in the expression fails as an
				// unconvertible operand.
				result = expr.EvaluateToString(null);
			} catch (App.Archiving.ExpressionException e) {
				string detail = "Invalid expression syntax.";
				// Positions are 1-based columns, so GetPosition()-1 spaces put the caret under
				// that column. A position of 0 or -1 gives only the message.
				if (e.GetPosition() > 0) {
					detail += App.Archiving.ExpressionUtil.NewLine + s + App.Archiving.ExpressionUtil.NewLine;
					for (int i = 0; i < e.GetPosition() - 1; i++) {
						detail += " ";
					}
					detail += "^";
				}
				throw new App.Archiving.ExpressionSyntaxException(detail);
			}
			return result;
		}

		public static void Main(String[] args) {
			Run("12+34+56+78+90", "270");
			Run("-15*2+3*(1+2)", "-21");
			Run("1+((2-3)*4/5%(6+7)-8)*9", "-78.2");
			
			Run("-1--1", "0");
			Run("1.1+2.2-3.3*4.4/5.5%6.6", "0.6600000000000001");
			
			// ~1 is -2. & binds tightest (2&3 = 2), then ^ (2^4 = 6), then |, and -2|6 is -2.
			Run("~1|2&3^4", "-2");
			Run("true || true && false", "true");
			Run("1>=2 || 3!=4 && 5<=5", "true");
			Run("1+2-3* 4/5 >=6<=7", "true");
			Run("1+2-3* 4/5 >=6<=7>8 <9&&10||11& 12|13**14%15^(16+17)", "true");

			Run("!!!!true+~~~~~2", "-2");
			// ** binds tighter than *, so this is 27*2.
			Run("3**3*2", "54");
		}

		private static void Run(string expression, string expResult) {
			try {
				App.Archiving.ExpressionNode expr = App.Archiving.ExpressionNode.Parse(expression);
				string result = expr.EvaluateToString(null);
				if (result.Equals(expResult)) {
					System.Console.WriteLine("Passed...");
				} else {
					System.Console.WriteLine("Failed:[calc:" + expression + ", expected:" + expResult + ", result:" + result + "]...");
				}
			} catch (App.Archiving.ExpressionException e) {
				System.Console.WriteLine("Failed:" + App.Archiving.ExpressionUtil.GetMessage(e));
			}
		}
	}
}
