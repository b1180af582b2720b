/*
 * Turns a formula string into an expression tree using two FormulaStack fields: operands for built
 * expressions, and operators for pending operators, groups, functions and array items. Parse reads
 * tokens from a FormulaTokenReader and keeps a bit-flag state that decides whether an operand or
 * an operator may come next. It folds pending operators by rank through PushOperator and
 * ReduceOperators. Cell references and ranges go through ParseReferenceOrRange, which picks the A1
 * or R1C1 parser from the workbook settings. Each error case returns the result of StringUtil.q
 * with an operation code and an offset message instead of a tree.
 */
using System;
using System.Globalization;
using MelmeTro.ExcelOps.calc;

namespace App.Metadata
{
	sealed class FormulaParser
	{
		/// <summary>
		/// Both stacks, and the reader, are replaced at the start of each non-empty Parse call, so
		/// nothing carries over from one formula to the next.
		/// </summary>
		private FormulaStack operands;
		private FormulaStack operators;
		private CalcOptions logger;
		private ExcelWorkbook workbook;
		/// <summary>
		/// Bit flags describing what was read last. 1 means just after an opening token or at the
		/// formula start, 2 means after an operator that needs an operand, and 4 means after a
		/// complete operand. 8 marks a spot where an empty argument may stand. 9 follows a
		/// function's '(' and 10 follows a comma.
		/// </summary>
		private int state;
		private FormulaTokenReader reader;

		public void Reset()
		{
		}

		/// <summary>
		/// Log 
		/// </summary>
		public void SetLogger(CalcOptions logger)
		{
			this.logger = logger;
		}

		public FormulaParser(ExcelWorkbook workbook)
		{
			state = 0;
			this.workbook = workbook;
		}


		/// <summary>
		/// Parses a formula into an expression tree.
		/// </summary>
		/// <param name="formula">Formula string</param>
		/// <returns>The parsed expression, or null for an empty formula.</returns>
		/// 
		public Formula2 Parse(int row, int col, ExcelWorkbook book, string formula)
		{
			String token = "";
			Function op;
			ErrorValue error;
			Formula2 expr;
			bool strict;
			BoolLiteral boolLiteral;
			String text;
			StringLiteral stringLiteral;
			int argCount;
			Formula2[] args;
			int i;
			ArgFunction function;
			FunctionCall call;
			int rowCount, colCount, itemCount;
			Function sign;
			ErrorValue errorItem;
			var number = 0.0;
			Object item;
			Object[][] items;
			int rowIndex, colIndex;
			double numberValue;
			string next;
			// A null or empty formula returns null before the reader, stacks and state are
			// replaced.
			if (!(((formula != null) && (formula.Length > 0))))
			{
				return null;
			}
			reader = new FormulaTokenReader(formula);
			token = "";
			operands = new FormulaStack();
			operators = new FormulaStack();
			// Starting in state 1 makes the start of the formula behave like the spot just after
			// '(': an operand or a prefix operator may come first, but a binary operator cannot.
			state = 1;
			op = null;
			error = null;
			expr = null;
			strict = !book.GetSettings().Ne();
			if (logger != null)
			{
				logger.Log("[" + row + ", " + col + "], Start : " + formula + "\r\n");
			}
			while ((token = reader.ReadToken()) != null)
			{
				if (token.Equals("("))
				{
					// An opening parenthesis directly after an operand, as in 1(2), is rejected.
					if (this.HasState(4))
					{
						return StringUtil.q(strict, CalcEngine.OperationCode106, "Unexpected operand encountered. Offset: " + reader.GetPosition(), formula, logger);
					}
					operators.uk(Function.Primary);
					state = 1;
				}
				else if (token.ToUpper().Equals("TRUE") || token.ToUpper().Equals("FALSE"))
				{
					// TRUE and FALSE match in any letter case.
					boolLiteral = new BoolLiteral(token.ToUpper().Equals("TRUE"));
					operands.uk(boolLiteral);
					state = 4;
				}
				else if (StringUtil.uM(token))
				{
					// The first and last characters are cut off and each doubled quote becomes
					// one, so the token "a""b" yields a"b.
					text = StringHelper.L(token, 1, token.Length - 1).Replace("\"\"", "\"");
					stringLiteral = new StringLiteral(text);
					operands.uk(stringLiteral);
					state = 4;
				}
				else if (token.Equals(")"))
				{
					// An empty argument just before ')', as in F(1,), gets Formula2.Sentinel as
					// its operand: the comma left state 10, which carries flags 8 and 2.
					if (this.HasState(8) && this.HasState(2))
					{
						operands.uk(Formula2.Sentinel);
						state = 4;
					}
					// Any other ')' directly after an operator is an error unless Nq() on
					// operators gives an ArgFunction.
					if (this.HasState(2) && operators.uZ() > 0 && !(operators.Nq() is ArgFunction))
					{
						return StringUtil.q(strict, CalcEngine.OperationCode111, "Unexpected closing parenthesis encountered. Offset: " + reader.GetPosition(), formula, logger);
					}
					// Function.Secondary folds every pending operator of at least its rank, so the
					// last argument is complete before counting. PushOperator never stores
					// Secondary itself.
					this.PushOperator(Function.Secondary, true);
					// argCount starts at 0 directly after an opening token, as in F(), and at 1
					// otherwise. It then grows by one for each pass of the loop that finds an
					// OpenGroupToken on operators.
					argCount = this.HasState(1) ? 0 : 1;
					while (operators.uZ() > 0 && (operators.Nq() is OpenGroupToken))
					{
						operators.ux();
						argCount++;
					}
					// Slots are filled from the last index down, so the operand taken first
					// becomes the last argument.
					args = new Formula2[0];
					if (argCount > 0)
					{
						args = new Formula2[argCount];
						for (i = 0; operands.uZ() > 0 && i < argCount;
							i++)
						{
							args[argCount - i - 1] = (Formula2) operands.ux();
						}
					}
					// Several arguments with no ArgFunction waiting, as in (1,2), mean a list
					// without a function name.
					if (argCount > 1 && operators.uZ() > 0 && !(operators.Nq() is ArgFunction))
					{
						return StringUtil.q(strict, CalcEngine.OperationCode112, "Missing function name. Offset: " + reader.GetPosition(), formula, logger);
					}
					if (operators.uZ() > 0 && (operators.Nq() is ArgFunction))
					{
						function = (ArgFunction) operators.ux();
						if (args.Length > function.GetMinArgs())
						{
							return StringUtil.q(strict, CalcEngine.OperationCode102, "Too much arguments. Offset: " + reader.GetPosition(), formula, logger);
						}
						if (args.Length < function.GetMaxArgs())
						{
							return StringUtil.q(strict, CalcEngine.OperationCode103, "Missing arguments. Offset: " + reader.GetPosition(), formula, logger);
						}
						call = new FunctionCall(function, args);
						operands.uk(call);
					}
					else if (operators.uZ() == 0 || ((operators.uZ() > 0) && !(operators.Nq() is OpenParenthesisToken)) || args.Length == 0)
					{
						return StringUtil.q(strict, CalcEngine.OperationCode111, "Unexpected closing parentheses. Offset: " + reader.GetPosition(), formula, logger);
					}
					else
					{
						operators.ux();
						// The single argument is wrapped in ParenthesizedExpression, which keeps
						// the grouping in the tree.
						operands.uk(new ParenthesizedExpression(args[0]));
					}
					state = 4;
				}
				else if (token.Equals(","))
				{
					// A comma right after a function's '(' or after another comma, as in F(,1) or
					// F(1,,2), first stores Formula2.Sentinel as the empty argument. State 9 or 10
					// supplies flag 8 together with 1 or 2.
					if (this.HasState(8) && (this.HasState(2) || this.HasState(1)))
					{
						operands.uk(Formula2.Sentinel);
						state = 4;
					}
					// A comma directly after an operator is an error.
					if (this.HasState(2))
					{
						return StringUtil.q(strict, CalcEngine.OperationCode113, "Unexpected comma encountered. Offset: " + reader.GetPosition(), formula, logger);
					}
					// Tertiary folds pending operators first, so the finished argument sits on
					// operands. State 10 then allows an operand or another empty argument.
					this.PushOperator(Function.Tertiary, true);
					state = 10;
				}
				else if (token.Equals("{"))
				{
					// An array constant directly after an operand is rejected. Otherwise its items
					// are read in this inner loop straight from the reader, and each value is held
					// on operators until the closing '}'.
					if (this.HasState(4))
					{
						return StringUtil.q(strict, CalcEngine.OperationCode106, "Unexpected operand encountered. Offset: " + reader.GetPosition(), formula, logger);
					}
					// rowCount counts finished rows, itemCount counts items in the current row,
					// and colCount holds the width set by the first row.
					rowCount = 0;
					colCount = 0;
					itemCount = 0;
					while (true)
					{
						if ((token = reader.ReadToken()) == null)
						{
							return StringUtil.q(strict, CalcEngine.OperationCode101, "Missing closing bracket for array constant. Offset: " + reader.GetPosition(), formula, logger);
						}
						// A sign token before an item is kept in sign, and the next token is read
						// as the item. Running out of tokens here means the bracket is never
						// closed.
						if ((sign = StringUtil.ut(token, 1)) != null)
						{
							if ((token = reader.ReadToken()) == null)
							{
								return StringUtil.q(strict, CalcEngine.OperationCode101, "Missing closing bracket for array constant. Offset: " + reader.GetPosition(), formula, logger);
							}
						}
						// Items may be numbers, quoted strings with doubled quotes collapsed,
						// error values, or TRUE/FALSE in any case. Anything else, such as a cell
						// reference, is an error.
						if (StringUtil.uS(token))
						{
							number = double.Parse(token, CultureInfo.InvariantCulture);
							operators.uk(number);
						}
						else if (StringUtil.uM(token))
						{
							operators.uk(StringHelper.L(token, 1, token.Length - 1).Replace("\"\"", "\""));
						}
						else if ((errorItem = ErrorValue.uv(token)) != null)
						{
							operators.uk(errorItem);
						}
						else if (token.ToUpper().Equals("TRUE"))
						{
							operators.uk(true);
						}
						else if (token.ToUpper().Equals("FALSE"))
						{
							operators.uk(false);
						}
						else
						{
							return StringUtil.q(strict, CalcEngine.OperationCode101, "Invalid token encountered in array constant. Offset: " + reader.GetPosition(), formula, logger);
						}
						// Only when sign is NegationOperator.q must the item be a number, which is
						// then negated. So {-"a"} is an error.
						if (sign == NegationOperator.q)
						{
							item = operators.ux();
							if (!(item is double))
							{
								return StringUtil.q(strict, CalcEngine.OperationCode101, "Invalid token encountered in array constant. Offset: " + reader.GetPosition(), formula, logger);
							}
							number = (double) item;
							operators.uk(number * -1);
						}
						if ((token = reader.ReadToken()) == null)
						{
							return StringUtil.q(strict, CalcEngine.OperationCode101, "Invalid token encountered in array constant. Offset: " + reader.GetPosition(), formula, logger);
						}
						// For {1,2;3,4}: items 1 and 2 give itemCount 2 at ';', which sets
						// colCount to 2. Items 3 and 4 give 2 again at '}', which matches, and
						// rowCount ends at 2.
						if (token.Equals(","))
						{
							itemCount++;
						}
						else if (token.Equals(";"))
						{
							itemCount++;
							rowCount++;
							if (colCount == 0)
							{
								colCount = itemCount;
							}
							else
							{
								// A row of another width, as in {1,2;3}, reaches '}' with
								// itemCount 1 against colCount 2 and fails with OperationCode117.
								if (itemCount != colCount)
								{
									return StringUtil.q(strict, CalcEngine.OperationCode117, "The number of items in the rows of the array constant are not consistent. Offset: " + reader.GetPosition(), formula, logger);
								}
							}
							itemCount = 0;
						}
						else if (token.Equals("}"))
						{
							rowCount++;
							itemCount++;
							if (colCount == 0)
							{
								colCount = itemCount;
							}
							else
							{
								if (itemCount != colCount)
								{
									return StringUtil.q(strict, CalcEngine.OperationCode117, "The number of items in the rows of the array constant are not consistent. Offset: " + reader.GetPosition(), formula, logger);
								}
							}
							break;
						}
					}
					// Values are taken from operators starting at the last row and column and
					// moving backwards, so items[rowCount-1][colCount-1] receives the first value
					// taken.
					items = new object[rowCount][];
					for (rowIndex = rowCount - 1; rowIndex >= 0;
						rowIndex--)
					{
						items[rowIndex] = new object[colCount];
						for (colIndex = colCount - 1; colIndex >= 0;
							colIndex--)
						{
							items[rowIndex][colIndex] = operators.ux();
						}
					}
					operands.uk(new ArrayLiteral(items));
					state = 4;
				}
				else if (StringUtil.uS(token))
				{
					if (this.HasState(4))
					{
						return StringUtil.q(strict, CalcEngine.OperationCode106, "Unexpected operand encountered. Offset: " + reader.GetPosition(), formula, logger);
					}
					// The invariant culture makes 1.5 parse the same whatever the machine's
					// regional settings.
					numberValue = double.Parse(token, CultureInfo.InvariantCulture);
					operands.uk(new NumberLiteral(numberValue));
					state = 4;
				}
				else if ((error = ErrorValue.uv(token)) != null)
				{
					if (this.HasState(4))
					{
						return StringUtil.q(strict, CalcEngine.OperationCode106, "Unexpected operand encountered. Offset: " + reader.GetPosition(), formula, logger);
					}
					operands.uk(new ErrorLiteral(error));
					state = 4;
				}
				else if (StringUtil.ur(token) && ((expr = workbook.FindDefinedName(token)) != null))
				{
					if (this.HasState(4))
					{
						return StringUtil.q(strict, CalcEngine.OperationCode106, "Unexpected operand encountered. Offset: " + reader.GetPosition(), formula, logger);
					}
					operands.uk(expr);
					state = 4;
				}
				else if (StringUtil.uM(token))
				{
					if (this.HasState(4))
					{
						return StringUtil.q(strict, CalcEngine.OperationCode106, "Unexpected operand encountered. Offset: " + reader.GetPosition(), formula, logger);
					}
					text = token.Replace("\"\"", "\"");
					operands.uk(new StringLiteral(text));
					state = 4;
				}
				else if (this.HasState(4) || (op = StringUtil.ut(token, 1)) == null)
				{
					// Kind-2 operators need an operand before them and leave state 4, so another
					// operator may follow.
					if ((op = StringUtil.ut(token, 2)) != null)
					{
						if (!this.HasState(4))
						{
							return StringUtil.q(strict, CalcEngine.OperationCode107, "Unexpected operator encountered. Offset: " + reader.GetPosition(), formula, logger);
						}
						this.PushOperator(op, true);
						state = 4;
					}
					else if ((op = StringUtil.ut(token, 3)) != null)
					{
						// Kind-3 operators also need an operand before them, but set state 2, so
						// an operand must follow.
						if (!this.HasState(4))
						{
							return StringUtil.q(strict, CalcEngine.OperationCode107, "Unexpected operator encountered. Offset: " + reader.GetPosition(), formula, logger);
						}
						this.PushOperator(op, true);
						state = 2;
					}
					else
					{
						// A known function name counts as a call only when '(' comes next; it then
						// waits on operators in state 9. Otherwise reader.ClearLength is called
						// and the token is tried as a reference.
						if ((op = workbook.GetCalcEngine().GetChainState().uM(token)) != null)
						{
							if (this.HasState(4))
							{
								return StringUtil.q(strict, CalcEngine.OperationCode106, "Unexpected operand encountered. Offset: " + reader.GetPosition(), formula, logger);
							}
							if ("(".Equals(next = reader.ReadToken()))
							{
								operators.uk(op);
								state = 9;
								continue;
							}
							reader.ClearLength();
						}
						// ParseReferenceOrRange may return an ErrorLiteral for an unknown sheet,
						// which is kept as the operand. A null result means the token is not
						// recognised.
						if ((expr = this.ParseReferenceOrRange(token, row, col, book)) != null)
						{
							if (this.HasState(4))
							{
								return StringUtil.q(strict, CalcEngine.OperationCode106, "Unexpected operand encountered. Offset: " + reader.GetPosition(), formula, logger);
							}
							operands.uk(expr);
							state = 4;
						}
						else
						{
							return StringUtil.q(strict, CalcEngine.OperationCode107, "Unexpected token encountered. Offset: " + reader.GetPosition(), formula, logger);
						}
					}
				}
				else
				{
					// Prefix operators are stored without folding, since nothing to their left
					// belongs to them. State 2 then requires an operand, so a chain of prefix
					// operators stays pending until that operand arrives.
					this.PushOperator(op, false);
					state = 2;
				}
			}
			// A formula that ends while an operand is still expected fails here.
			if (this.HasState(2))
			{
				return StringUtil.q(strict, CalcEngine.OperationCode107, "Unexpected operator encountered. Offset: " + reader.GetPosition(), formula, logger);
			}
			// Rank 0 folds every pending operator of non-negative rank. Anything still on
			// operators afterwards, such as an unclosed '(', is an error.
			this.ReduceOperators(0);
			if (operators.uZ() > 0)
			{
				return StringUtil.q(strict, CalcEngine.OperationCode107, "Unexpected operator encountered. Offset: " + reader.GetPosition(), formula, logger);
			}
			// Exactly one operand must remain and becomes the whole tree. None remaining means no
			// token built an expression.
			if (operands.uZ() > 1)
			{
				return StringUtil.q(strict, CalcEngine.OperationCode106, "Unexpected operand encountered. Offset: " + reader.GetPosition(), formula, logger);
			}
			if (operands.uZ() > 0)
			{
				expr = (Formula2) operands.ux();
				return expr;
			}
			else
			{
				return StringUtil.q(strict, CalcEngine.OperationCode109, "Unrecognized formula.", formula, logger);
			}
		}
		/// <summary>
		/// Parses an A1 style cell reference (eg. B2, $A$1 etc.), optionally prefixed by a sheet name.
		/// A missing row or column is accepted as unbounded when allowOpen is set, as used for
		/// the ends of column ranges (eg. $A:$A) and row ranges (eg. 1:1, $2:$2 etc.).
		/// Relative references are stored relative to the given row and column.
		/// </summary>
		/// <param name="text">Reference String</param>
		/// <param name="row">Row Index From Zero, for relative references</param>
		/// <param name="col">Column Index From Zero, for relative references</param>
		/// <param name="book">Workbook used to resolve the sheet name</param>
		/// <returns></returns>
		private Formula2 ParseA1Reference(string text, int row, int col, ExcelWorkbook book, bool allowOpen)
		{
			if (text.Length <= 0)
			{
				return null;
			}
			bool rowRelative, colRelative, dollar, hasColumn, hasRow;
			dollar = hasColumn = hasRow = rowRelative = colRelative = false;
			string colText, rowText;
			colText = rowText = null;
			int rowIndex, colIndex, start, pos;
			rowIndex = colIndex = start = -1;
			RangeBound rowBound, colBound;
			string sheetName;
			sheetName = null;
			// Text before the first '!' is the sheet name. A reference such as Sheet1! with
			// nothing after it gives null.
			if ((pos = text.IndexOf('!')) > -1)
			{
				sheetName = StringHelper.L(text, 0, pos);
				text = (pos + 1 < text.Length) ? StringHelper.uS(text, pos + 1) : "";
			}
			if (text.Length <= 0)
			{
				return null;
			}
			pos = 0;
			// Upper-casing lets a1 and $a$1 parse like A1 and $A$1.
			text = text.ToUpper();
			if (text[0] == '$')
			{
				pos++;
				dollar = true;
			}
			if (pos < text.Length && StringUtil.up(text[pos]))
			{
				start = pos;
				// The column is relative only when it starts the text, with no '$' before it.
				// dollar is then cleared, so a '$' before the column never marks the row.
				colRelative = pos == 0;
				hasColumn = true;
				while (++pos < text.Length && StringUtil.up(text[pos]))
				{
				}
				colText = StringHelper.L(text, start, pos);
				dollar = false;
			}
			// More than three column letters, as in ABCD1, is not a reference.
			if (colText != null && colText.Length > 3)
			{
				return null;
			}
			if (pos < text.Length && text[pos] == '$')
			{
				// Two '$' with no column between them, as in $$1, are rejected.
				if (dollar)
				{
					return null;
				}
				pos++;
				dollar = true;
			}
			if (pos < text.Length && StringUtil.uY(text[pos]))
			{
				start = pos;
				hasRow = true;
				while (++pos < text.Length && StringUtil.uY(text[pos]))
				{
				}
				rowText = StringHelper.L(text, start, pos);
				// A '$' directly before the digits makes the row absolute. $A$1 and A$1 have
				// absolute rows, while $A1 and A1 have relative ones.
				rowRelative = !dollar;
			}
			// Any leftover character, as in A1B, means the text is not a reference.
			if (pos != text.Length)
			{
				return null;
			}
			rowBound = null;
			colBound = null;
			if (hasRow)
			{
				// Rows become zero-based, and relative rows become offsets from row. A7 read for
				// row 4 gives index 6 and stores offset 2, while A$7 keeps 6.
				rowIndex = int.Parse(rowText) - 1;
				if (rowRelative)
				{
					rowIndex -= row;
				}
				rowBound = new RangeBound(rowIndex, rowRelative);
			}
			else
			{
				// A missing row is allowed only for range ends, as in A:A. On its own, A is not a
				// reference.
				if (allowOpen)
				{
					rowBound = RangeBound.Unbounded;
				}
				else
				{
					return null;
				}
			}
			if (hasColumn)
			{
				// Relative columns are likewise stored as offsets from col.
				colIndex = StringUtil.uG(colText);
				if (colRelative)
				{
					colIndex -= col;
				}
				colBound = new RangeBound(colIndex, colRelative);
			}
			else
			{
				if (allowOpen)
				{
					colBound = RangeBound.Unbounded;
				}
				else
				{
					return null;
				}
			}
			Worksheet sheet = null;
			if (sheetName != null)
			{
				// An empty sheet name, as in !A1, is rejected.
				if (sheetName.Length <= 0)
				{
					return null;
				}
				// Surrounding quotes are stripped, so 'My Sheet'!A1 looks up My Sheet.
				if (sheetName.StartsWith("'") && sheetName.EndsWith("'"))
				{
					sheetName = StringHelper.L(sheetName, 1, sheetName.Length - 1);
				}
				sheet = book.FindSheet(sheetName);
				// An unknown sheet yields an ErrorLiteral holding ErrorValue.J instead of null, so
				// the caller keeps it as a result.
				if (sheet == null)
				{
					return new ErrorLiteral(ErrorValue.J);
				}
			}
			var target = sheet;
			var reference = new CellReference(rowBound, colBound, target);
			return reference;
		}
		/// <summary>
		/// Parses an R1C1 style cell reference (eg. R2C3, R[-1]C[2], RC etc.), optionally prefixed by a sheet name.
		/// A missing row or column is accepted as unbounded when allowOpen is set.
		/// </summary>
		/// <param name="text">Reference String</param>
		/// <param name="book">Workbook used to resolve the sheet name</param>
		/// <returns></returns>
		private Formula2 ParseR1C1Reference(string text, ExcelWorkbook book, bool allowOpen)
		{
			if (text.Length <= 0)
			{
				return null;
			}
			bool rowRelative, colRelative, hasColumn, hasRow, inBracket;
			hasColumn = hasRow = inBracket = rowRelative = colRelative = false;
			string colText, rowText;
			colText = rowText = null;
			int rowIndex, colIndex, start, pos;
			rowIndex = colIndex = start = -1;
			RangeBound rowBound, colBound;
			string sheetName;
			sheetName = null;
			if ((pos = text.IndexOf('!')) > -1)
			{
				sheetName = StringHelper.L(text, 0, pos);
				text = (pos + 1 < text.Length) ? StringHelper.uS(text, pos + 1) : "";
			}
			if (text.Length <= 0)
			{
				return null;
			}
			pos = 0;
			// Upper-casing first lets r2c3 parse like R2C3.
			text = text.ToUpper();
			if (text[0] == 'R')
			{
				pos++;
				hasRow = true;
				start = pos;
				// A '[' after R marks a relative row offset with an optional sign, as in R[-1].
				// The brackets are excluded from rowText, which here is -1.
				if (pos < text.Length && text[pos] == '[')
				{
					pos++;
					start = pos;
					rowRelative = true;
					inBracket = true;
					if (pos < text.Length && (text[pos] == '+' || text[pos] == '-'))
					{
						pos++;
					}
				}
				if (pos < text.Length && StringUtil.uY(text[pos]))
				{
					while (++pos < text.Length && StringUtil.uY(text[pos]))
					{
					}
				}
				rowText = StringHelper.L(text, start, pos);
				// A ']' is consumed only to close an open bracket. If it is missing, inBracket
				// stays set, the column's '[' is not taken, and the leftover text gives null.
				if (pos < text.Length && text[pos] == ']' && inBracket)
				{
					pos++;
					inBracket = false;
				}
			}
			if (pos < text.Length && text[pos] == 'C')
			{
				pos++;
				hasColumn = true;
				start = pos;
				if (pos < text.Length && text[pos] == '[' && !inBracket)
				{
					pos++;
					start = pos;
					inBracket = true;
					colRelative = true;
					if (pos < text.Length && (text[pos] == '+' || text[pos] == '-'))
					{
						pos++;
					}
				}
				if (pos < text.Length && StringUtil.uY(text[pos]))
				{
					while (++pos < text.Length && StringUtil.uY(text[pos]))
					{
					}
				}
				colText = StringHelper.L(text, start, pos);
				if (pos < text.Length && text[pos] == ']' && inBracket)
				{
					pos++;
					inBracket = false;
				}
			}
			if (pos != text.Length)
			{
				return null;
			}
			rowBound = null;
			colBound = null;
			if (hasRow)
			{
				// A bare R means the current row, stored as a relative offset of 0, so RC points
				// at the formula's own cell. An empty bracket such as R[] is rejected.
				if (rowText.Equals(""))
				{
					if (!rowRelative)
					{
						rowBound = new RangeBound(0, true);
					}
					else
					{
						return null;
					}
				}
				else
				{
					// Absolute numbers become zero-based, while bracket offsets stay as written.
					// R2C3 gives 1 and 2, and R[-1]C[2] gives -1 and 2.
					rowIndex = int.Parse(rowText);
					if (!rowRelative)
					{
						rowIndex--;
					}
					rowBound = new RangeBound(rowIndex, rowRelative);
				}
			}
			else
			{
				if (allowOpen)
				{
					rowBound = RangeBound.Unbounded;
				}
				else
				{
					return null;
				}
			}
			if (hasColumn)
			{
				if (colText.Equals(""))
				{
					if (!colRelative)
					{
						colBound = new RangeBound(0, true);
					}
					else
					{
						return null;
					}
				}
				else
				{
					colIndex = int.Parse(colText);
					if (!colRelative)
					{
						colIndex--;
					}
					colBound = new RangeBound(colIndex, colRelative);
				}
			}
			else
			{
				if (allowOpen)
				{
					colBound = RangeBound.Unbounded;
				}
				else
				{
					return null;
				}
			}
			Worksheet sheet = null;
			if (sheetName != null)
			{
				if (sheetName.Length <= 0)
				{
					return null;
				}
				if (sheetName.StartsWith("'") && sheetName.EndsWith("'"))
				{
					sheetName = StringHelper.L(sheetName, 1, sheetName.Length - 1);
				}
				sheet = book.FindSheet(sheetName);
				if (sheet == null)
				{
					return new ErrorLiteral(ErrorValue.J);
				}
			}
			var target = sheet;
			var reference = new CellReference(rowBound, colBound, target);
			return reference;
		}


		/// <summary>
		/// Reads one reference, or a left:right range whose ends may also be defined names. The A1
		/// or R1C1 parser is chosen by book.GetSettings().Np(), and row and col are used only for
		/// A1 relative references.
		/// </summary>
		internal Formula2 ParseReferenceOrRange(string text, int row, int col, ExcelWorkbook book)
		{
			if (text.Length <= 0)
			{
				return null;
			}
			int separator = -1;
			if ((separator = text.IndexOf(':')) == -1)
			{
				// Without a colon, the whole text must be a complete reference, so open forms such
				// as A alone are refused.
				return book.GetSettings().Np() ? this.ParseR1C1Reference(text, book, false) : this.ParseA1Reference(text, row, col, book, false);
			}
			else
			{
				var left = StringHelper.L(text, 0, separator).Trim();
				var right = StringHelper.uS(text, separator + 1).Trim();
				// A side that is empty after trimming, as in "A1: ", gives null.
				if (left.Length <= 0 || right.Length <= 0)
				{
					return null;
				}
				Formula2 first, second;
				// Ends may be open, as in A:A or 1:1. An end that is not a reference but passes
				// StringUtil.ur is looked up among the defined names.
				first = book.GetSettings().Np() ? this.ParseR1C1Reference(left, book, true) : this.ParseA1Reference(left, row, col, book, true);
				if (first == null && StringUtil.ur(left))
				{
					first = book.FindDefinedName(left);
				}
				second = book.GetSettings().Np() ? this.ParseR1C1Reference(right, book, true) : this.ParseA1Reference(right, row, col, book, true);
				if (second == null && StringUtil.ur(right))
				{
					second = book.FindDefinedName(right);
				}
				if (first == null || second == null)
				{
					return null;
				}
				// An unknown sheet on either end is passed back as its ErrorLiteral, with the left
				// end checked first.
				if (first is ErrorLiteral)
				{
					return first;
				}
				if (second is ErrorLiteral)
				{
					return second;
				}
				CellReference firstRef, secondRef;
				if ((first is CellReference) && (second is CellReference))
				{
					firstRef = (CellReference) first;
					secondRef = (CellReference) second;
					// Two ends naming different sheets give ErrorValue.k. An end without a sheet
					// does not trigger this check.
					if (firstRef.GetSheet() != null && secondRef.GetSheet() != null && firstRef.GetSheet() != secondRef.GetSheet())
					{
						return new ErrorLiteral(ErrorValue.k);
					}
					RangeBound firstRow, firstCol, secondRow, secondCol;
					firstRow = firstRef.GetFirst();
					firstCol = firstRef.GetSecond();
					secondRow = secondRef.GetFirst();
					secondCol = secondRef.GetSecond();
					// Ends whose row bounds or column bounds fail RangeBound.SameBound give null
					// instead of a range.
					if (!((RangeBound.SameBound(firstRow, secondRow) && RangeBound.SameBound(firstCol, secondCol))))
					{
						return null;
					}
				}
				// Ends that came from defined names skip the sheet and bound checks and are joined
				// as they are.
				return new RangeOperation(first, second);
			}
		}
		/// <summary>
		/// True when any bit of flag is set, so HasState(2) holds for state 2 and also for state
		/// 10.
		/// </summary>
		private bool HasState(int flag)
		{
			return !((state & flag) == 0);
		}
		/// <summary>
		/// reduce is false only for prefix operators. Function.Secondary is never stored; it only
		/// triggers the folding.
		/// </summary>
		private void PushOperator(Function op, bool reduce)
		{
			if (reduce)
			{
				ReduceOperators(op.GetRank());
			}
			if (op != Function.Secondary)
			{
				operators.uk(op);
			}
		}
		/// <summary>
		/// Folds pending operators into operands while the waiting one has a rank of at least rank,
		/// so operators of equal rank fold leftmost first. The loop stops at anything that is not a
		/// Function, and at any Function that is neither a negation nor a binary operator.
		/// </summary>
		private void ReduceOperators(int rank)
		{
			while (operators.uZ() > 0 && operators.Nq() is Function && ((Function) operators.Nq()).GetRank() >= rank)
			{
				NegationOperator negation;
				UnaryOperation unary;
				BinaryOperator binaryOperator;
				Formula2 right, left;
				// A negation takes one operand. A binary operator takes the right operand first
				// and then the left, so BinaryOperation keeps the source order.
				if (operators.Nq() is NegationOperator)
				{
					negation = (NegationOperator) operators.ux();
					unary = new UnaryOperation(negation, (Formula2) operands.ux());
					operands.uk(unary);
				}
				else if (operators.Nq() is BinaryOperator)
				{
					binaryOperator = (BinaryOperator) operators.ux();
					right = (Formula2) operands.ux();
					left = (Formula2) operands.ux();
					BinaryOperation binary;
					binary = new BinaryOperation(binaryOperator, left, right);
					operands.uk(binary);
				}
				else
				{
					break;
				}
			}
		}
	}
}
