/*
 * Holds a parsed SQL function call as an Assignment whose Arguments mix nested
 * FunctionExpressions, Assignments and Tokens. ToSql renders the call back to text, with a
 * separate layout for CAST. ExtractExpressions hands the column-like arguments to name
 * qualification, and BuildKey turns the call into an identifier-safe key.
 */
using System;
using System.Collections;

// Class that represents the parsed version of functions in SQL.
namespace App.Data.Sql
{
	// A parsed version of a SQL function.
	internal class FunctionExpression:Assignment
	{
		/// <summary>
		/// Entries are FunctionExpression, Assignment or Token objects; ToSql casts anything else
		/// to Token.
		/// </summary>
		public ObjectList Arguments = new ObjectList();

		/// <summary>
		/// Reused by every ToSql call on this instance and cleared first; nested calls use their
		/// own instance's builder.
		/// </summary>
		TextBuilder builder = new TextBuilder();

		public FunctionExpression(string name):base(name)
		{
			base.Kind = ItemKind.FUNCTION;
		}

		public override Assignment Clone()
		{
			FunctionExpression FunctionCopy = new FunctionExpression("");

			FunctionCopy.Owner = Owner;
			FunctionCopy.Name = Name;
			FunctionCopy.Alias = this.Alias;
			FunctionCopy.Value = Value;

			// A new list is built from the current arguments, so adding or removing arguments on
			// the copy leaves the original's list alone.
			FunctionCopy.Arguments = new ObjectList((ICollection)Arguments);

			FunctionCopy.Kind = ItemKind.FUNCTION;	// Make sure this is a FUNCTION!

			Assignment copy = FunctionCopy;

			return copy;
		}

		// Returns the original value in query
		public string ToSql()
		{
			builder.Truncate(0);

			builder.AppendText(Name);
			builder.AppendText("(");

			// CAST uses three fixed slots: the expression, the type, and a length that is "-1"
			// when absent. E.g. the slots (Price, DECIMAL, 10) render "CAST(Price AS
			// DECIMAL(10))", and with "-1" they render "CAST(Price AS DECIMAL)".
			bool castStatement = EncodingHelper.EqualsIgnoreCase(Name,"CAST");
			if(castStatement)
			{
				Assignment storedDataTypeObj = (Assignment)Arguments.GetItem(0);
				
				if(storedDataTypeObj is FunctionExpression)
				{
					builder.AppendText(((FunctionExpression)storedDataTypeObj).ToSql());
				}
				else
				{
					builder.AppendText(storedDataTypeObj.Name);
				}


				builder.AppendText(" AS ").AppendObject(Arguments.GetItem(1));

				if(!Arguments.GetItem(2).Equals("-1"))
				{
					builder.AppendText("(").AppendObject(Arguments.GetItem(2)).AppendText(")");
				}
			}
			else
			{
				// Arguments are joined with "," and no space. Literal tokens get single quotes,
				// numbers stay bare, and other quoted tokens get double quotes.
				for(int ip = 0 ; ip < Arguments.GetCount(); ip++)
				{
					if(ip > 0)
						builder.AppendText(",");

					object argObj = Arguments.GetItem(ip);

					if(argObj is FunctionExpression)
					{
						FunctionExpression argFunction = (FunctionExpression)argObj;
						builder.AppendText(argFunction.ToSql());
					}
					else if(argObj is Assignment)
					{
						Assignment argItem = (Assignment)argObj;
						builder.AppendText(argItem.Name);
					}
					else // Otherwise a token, convert it to a string
					{
						Token argToken = (Token)argObj;
						if(argToken.Kind == SqlValueKind.LITERAL)
						{
							builder.AppendText("'" + argToken.Text + "'");
						}
						else if(argToken.Kind == SqlValueKind.NUMBER)
						{
							builder.AppendText(argToken.Text);
						}
						else
						{
							if(argToken.IsQuoted)
							{
								builder.AppendText("\"" + argToken.Text + "\"");
							}
							else
							{
								builder.AppendText(argToken.Text);
							}
						}
					}
				}
			}

			builder.AppendText(")");

			string Query = builder.ToText();

			return Query;
		}

		// Returns the arguments that are expressions
		public ListWrapper<Assignment> ExtractExpressions()
		{
			// Token arguments such as literals and numbers are dropped; nested functions are kept
			// because they are Assignments.
			ListWrapper<Assignment> expressions = new ListWrapper<Assignment>();

			foreach(object argument in Arguments)
			{
				if(argument is Assignment)
				{
					expressions.Add((Assignment)argument);
				}
			}

			return expressions;
		}

		// Returns the original value in query
		public static string BuildKey(FunctionExpression function)
		{
			// Joins the name with each expression argument using "_", recursing into nested calls.
			// E.g. SUM(o.Price) first gives "SUM_o.Price" and then "SUM_o_Price".
			TextBuilder expressionStringBuilder  = new TextBuilder();

			expressionStringBuilder.AppendText(function.Name);

			for(int i = 0;i<function.Arguments.GetCount();i++)
			{
				Object tempObject	= function.Arguments.GetItem(i);
				if(tempObject is FunctionExpression)
				{
					FunctionExpression temp		= (FunctionExpression)tempObject;
					expressionStringBuilder.AppendText("_" + FunctionExpression.BuildKey(temp));
				}
				else if(tempObject is Assignment)
				{
					Assignment temp		= (Assignment)tempObject;
					expressionStringBuilder.AppendText("_" + temp.Name);
				}
			}

			string r = ToIdentifier(expressionStringBuilder.ToText());
			
			return r;
		}

		// Casting the given string into a .NET friendly format.
		private static string ToIdentifier(string s)
		{
			if((s == null)||(s.Length == 0))
			{
				return s;
			}

			TextBuilder r = new TextBuilder();

			// Escape all but a-z, A-Z, and 0-9
			for(int i = 0; i<s.Length ; i++)
			{
				char c = s[i];
				if(((c >= 'a')&&(c <= 'z'))||
					((c >= 'A')&&(c <= 'Z'))||
					((c >= '0')&&(c <= '9')))
				{
					r.AppendChar(c);
				}
				else if((r.GetLength() > 0)&&(r.GetCharAt(r.GetLength()-1) == '_'))
				{
					// Skip
				}
				else
				{
					// Each run of characters outside a-z, A-Z and 0-9, including '_', becomes a
					// single '_'; "MAX__a.b" becomes "MAX_a_b".
					r.AppendText("_");
				}				
			}
			return r.ToText();
		}
	}
}
