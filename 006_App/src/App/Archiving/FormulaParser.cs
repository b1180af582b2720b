/*
 * Turns formula text into an Expression tree using two ValueStack fields: operands holds finished
 * expressions, and operators holds pending operators, function and parenthesis entries and, while
 * an array constant is read, that constant's raw items. ParseFormula reads tokens one by one and
 * uses the state bit field to decide what may follow. PushOperator and ReduceOperators fold
 * operators into expression nodes by precedence. Bare cell and range tokens go to ParseOperand,
 * which picks the A1 or R1C1 reader from the context. The stacks, the reader and the state are
 * fields replaced on each call, so one instance must not parse two formulas at the same time.
 */
using System;
using System.Globalization;
using MelmeTro.ExcelOps.calc;
namespace App.Archiving
{
	internal sealed class FormulaParser
	{
		private ValueStack operands;

		private ValueStack operators;

		private ILogSink log;

		private ShiftContext context;

		/// <summary>
		/// Bit field: 1 after an opening or at the start, 2 after an operator, 4 after an operand,
		/// and 8 inside an argument list where an empty argument may occur. The values 9 and 10
		/// combine 8 with 1 and with 2.
		/// </summary>
		private int state;

		private TokenReader tokens;

		/// <summary>
		/// Does nothing, because ParseFormula sets up its own stacks and state on each call.
		/// </summary>
		public void Reset()
		{
		}

		public void SetLogContext(ILogSink logSink)
		{
			log = logSink;
		}

		public FormulaParser(ShiftContext formulaContext)
		{
			state = 0;
			context = formulaContext;
		}

		/// <summary>
		/// Returns null for null or empty text. Every parse error ends the parse at once and
		/// returns what ReferenceUtil.Q yields for the strict flag, the error code, the message,
		/// the formula and the log.
		/// </summary>
		public Expression ParseFormula(int row, int column, ShiftContext shiftContext, string formula)
		{
			Expression result;
			if (formula == null || formula.Length <= 0)
			{
				result = null;
			}
			else
			{
				tokens = new TokenReader(formula);
				string token = "";
				operands = new ValueStack();
				operators = new ValueStack();
				state = 1;
				Operator op = null;
				ErrorValue error = null;
				Expression operand = null;
				// strict is the negation of shiftContext.jh().jR() and is passed to every error
				// result.
				bool strict = !shiftContext.jh().jR();
				if (log != null)
				{
					ILogSink logSink = log;
					string[] parts = new string[7]
					{
						"[",
						string.Empty + row,
						", ",
						string.Empty + column,
						"], Start : ",
						formula,
						"\r\n"
					};
					logSink.Log(string.Concat(parts));
				}
				// Each branch below handles one kind of token and sets state to describe what the
				// next token may be.
				while ((token = tokens.jR()) != null)
				{
					if (token.Equals("("))
					{
						// An opening parenthesis right after an operand is rejected; otherwise an
						// Operator.Range entry marks where the group starts.
						if (HasState(4))
						{
							return ReferenceUtil.Q(strict, DependencyTracker.T, "Unexpected operand encountered. Offset: " + tokens.jO(), formula, log);
						}
						operators.mA(Operator.Range);
						state = 1;
					}
					else if (token.ToUpper().Equals("TRUE") || token.ToUpper().Equals("FALSE"))
					{
						BooleanLiteral literal = new BooleanLiteral(token.ToUpper().Equals("TRUE"));
						operands.mA(literal);
						state = 4;
					}
					else if (ReferenceUtil.mh(token))
					{
						string text = StringUtil.l(token, 1, token.Length - 1).Replace("\"\"", "\"");
						TextLiteral textLiteral = new TextLiteral(text);
						operands.mA(textLiteral);
						state = 4;
					}
					else if (token.Equals(")"))
					{
						// With bits 8 and 2 both set, a comma came just before, so the empty last
						// argument is filled with Expression.PendingArgument.
						if (HasState(8) && HasState(2))
						{
							operands.mA(Expression.PendingArgument);
							state = 4;
						}
						if (HasState(2) && operators.mz() > 0 && !(operators.jQ() is SheetFunction))
						{
							return ReferenceUtil.Q(strict, DependencyTracker.l, "Unexpected closing parenthesis encountered. Offset: " + tokens.jO(), formula, log);
						}
						// Union is never stored. Passing it only folds pending operators down to
						// Union's precedence, which turns the group's contents into single
						// expressions.
						PushOperator(Operator.Union, true);
						// The count starts at 0 for an empty group (bit 1 still set) and at 1
						// otherwise, and each ArrayStartMarker entry on top adds one. For example,
						// one such marker above a non-empty group gives two arguments.
						int argumentCount = (!HasState(1)) ? 1 : 0;
						while (operators.mz() > 0 && operators.jQ() is ArrayStartMarker)
						{
							operators.mv();
							argumentCount++;
						}
						Expression[] arguments = new Expression[0];
						if (argumentCount > 0)
						{
							arguments = new Expression[argumentCount];
							int index = 0;
							// Filled from the end so that the first argument lands at index 0.
							while (operands.mz() > 0 && index < argumentCount)
							{
								arguments[argumentCount - index - 1] = (Expression)operands.mv();
								index++;
							}
						}
						// More than one argument requires a SheetFunction beneath them; a plain
						// parenthesis group may hold only one.
						if (argumentCount > 1 && operators.mz() > 0 && !(operators.jQ() is SheetFunction))
						{
							return ReferenceUtil.Q(strict, DependencyTracker.csh, "Missing function name. Offset: " + tokens.jO(), formula, log);
						}
						if (operators.mz() > 0 && operators.jQ() is SheetFunction)
						{
							SheetFunction function = (SheetFunction)operators.mv();
							if (arguments.Length > function.MinArgs())
							{
								return ReferenceUtil.Q(strict, DependencyTracker.m, "Too much arguments. Offset: " + tokens.jO(), formula, log);
							}
							if (arguments.Length < function.MaxArgs())
							{
								return ReferenceUtil.Q(strict, DependencyTracker.j, "Missing arguments. Offset: " + tokens.jO(), formula, log);
							}
							FunctionCall call = new FunctionCall(function, arguments);
							operands.mA(call);
						}
						else
						{
							// Without a function, the entry below must be a ParenthesisMarker and
							// at least one argument must exist. The group then becomes a
							// ParenthesizedExpression around the first argument.
							if (!(operators.mz() != 0 && (operators.mz() <= 0 || operators.jQ() is ParenthesisMarker) && arguments.Length != 0))
							{
								return ReferenceUtil.Q(strict, DependencyTracker.l, "Unexpected closing parentheses. Offset: " + tokens.jO(), formula, log);
							}
							operators.mv();
							operands.mA(new ParenthesizedExpression(arguments[0]));
						}
						state = 4;
					}
					else if (token.Equals(","))
					{
						// Inside an argument list, a comma right after an opening or after another
						// comma first records an empty argument as Expression.PendingArgument.
						if (HasState(8) && (HasState(2) || HasState(1)))
						{
							operands.mA(Expression.PendingArgument);
							state = 4;
						}
						// Outside that case, a comma right after an operator is an error.
						if (HasState(2))
						{
							return ReferenceUtil.Q(strict, DependencyTracker.csi, "Unexpected comma encountered. Offset: " + tokens.jO(), formula, log);
						}
						// Folds pending operators down to Intersect's precedence before storing it
						// as a separator. State 10 then allows the next argument to be empty.
						PushOperator(Operator.Intersect, true);
						state = 10;
					}
					else if (token.Equals("{"))
					{
						if (HasState(4))
						{
							return ReferenceUtil.Q(strict, DependencyTracker.T, "Unexpected operand encountered. Offset: " + tokens.jO(), formula, log);
						}
						// Items are read up to '}' and parked on the operators stack; ','
						// separates items and ';' ends a row.
						int rowCount = 0;
						int columnCount = 0;
						int itemCount = 0;
						while (true)
						{
							if ((token = tokens.jR()) == null)
							{
								return ReferenceUtil.Q(strict, DependencyTracker.Q, "Missing closing bracket for array constant. Offset: " + tokens.jO(), formula, log);
							}
							Operator sign;
							// When ReferenceUtil.mF(token, 1) returns an operator, that operator
							// is kept in sign and the following token is read as the item.
							if ((sign = ReferenceUtil.mF(token, 1)) != null && (token = tokens.jR()) == null)
							{
								return ReferenceUtil.Q(strict, DependencyTracker.Q, "Missing closing bracket for array constant. Offset: " + tokens.jO(), formula, log);
							}
							if (ReferenceUtil.mD(token))
							{
								double number = double.Parse(token);
								operators.mA(number);
							}
							else if (ReferenceUtil.mh(token))
							{
								operators.mA(StringUtil.l(token, 1, token.Length - 1).Replace("\"\"", "\""));
							}
							else
							{
								ErrorValue itemError = ErrorValue.mY(token);
								if (itemError != null)
								{
									operators.mA(itemError);
								}
								else if (token.ToUpper().Equals("TRUE"))
								{
									operators.mA(true);
								}
								else if (token.ToUpper().Equals("FALSE"))
								{
									operators.mA(false);
								}
								else
								{
									return ReferenceUtil.Q(strict, DependencyTracker.Q, "Invalid token encountered in array constant. Offset: " + tokens.jO(), formula, log);
								}
							}
							// Only a sign equal to Operator2.Q changes the value. The item must
							// then be a double and is multiplied by -1; any other sign is dropped.
							if (object.ReferenceEquals(sign, Operator2.Q))
							{
								object value = operators.mv();
								if (!(value is double))
								{
									return ReferenceUtil.Q(strict, DependencyTracker.Q, "Invalid token encountered in array constant. Offset: " + tokens.jO(), formula, log);
								}
								double number = (double)value;
								operators.mA(number * -1.0);
							}
							if ((token = tokens.jR()) == null)
							{
								return ReferenceUtil.Q(strict, DependencyTracker.Q, "Invalid token encountered in array constant. Offset: " + tokens.jO(), formula, log);
							}
							// For {1,2;3,4}, reading 2 and ';' gives itemCount 2, which sets
							// columnCount to 2. Reading 4 and '}' gives itemCount 2 again and
							// rowCount 2, so the array is 2 by 2.
							if (token.Equals(","))
							{
								itemCount++;
							}
							else if (token.Equals(";"))
							{
								itemCount++;
								rowCount++;
								// The first completed row fixes the column count, and every later
								// row must match it.
								if (columnCount == 0)
								{
									columnCount = itemCount;
								}
								else if (itemCount != columnCount)
								{
									return ReferenceUtil.Q(strict, DependencyTracker.csk, "The number of items in the rows of the array constant are not consistent. Offset: " + tokens.jO(), formula, log);
								}
								itemCount = 0;
							}
							else if (token.Equals("}"))
							{
								rowCount++;
								itemCount++;
								if (columnCount == 0)
								{
									columnCount = itemCount;
								}
								else if (itemCount != columnCount)
								{
									return ReferenceUtil.Q(strict, DependencyTracker.csk, "The number of items in the rows of the array constant are not consistent. Offset: " + tokens.jO(), formula, log);
								}
								break;
							}
						}
						object[][] values = new object[rowCount][];
						// The items come back last one first, so filling from the bottom-right
						// cell restores the order in which they were written.
						for (int rowIndex = rowCount - 1; rowIndex >= 0; rowIndex--)
						{
							values[rowIndex] = new object[columnCount];
							for (int columnIndex = columnCount - 1; columnIndex >= 0; columnIndex--)
							{
								values[rowIndex][columnIndex] = operators.mv();
							}
						}
						operands.mA(new ArrayLiteral(values));
						state = 4;
					}
					else if (ReferenceUtil.mD(token))
					{
						if (HasState(4))
						{
							return ReferenceUtil.Q(strict, DependencyTracker.T, "Unexpected operand encountered. Offset: " + tokens.jO(), formula, log);
						}
						// Numbers outside array constants are parsed with the invariant culture.
						double number = double.Parse(token, CultureInfo.InvariantCulture);
						operands.mA(new NumberLiteral(number));
						state = 4;
					}
					else if ((error = ErrorValue.mY(token)) != null)
					{
						if (HasState(4))
						{
							return ReferenceUtil.Q(strict, DependencyTracker.T, "Unexpected operand encountered. Offset: " + tokens.jO(), formula, log);
						}
						operands.mA(new ErrorLiteral(error));
						state = 4;
					}
					else if (!ReferenceUtil.ms(token) || (operand = context.ju(token)) == null)
					{
						if (ReferenceUtil.mh(token))
						{
							if (HasState(4))
							{
								return ReferenceUtil.Q(strict, DependencyTracker.T, "Unexpected operand encountered. Offset: " + tokens.jO(), formula, log);
							}
							string text = token.Replace("\"\"", "\"");
							operands.mA(new TextLiteral(text));
							state = 4;
						}
						else if (!HasState(4) && (op = ReferenceUtil.mF(token, 1)) != null)
						{
							PushOperator(op, false);
							state = 2;
						}
						else if ((op = ReferenceUtil.mF(token, 2)) != null)
						{
							if (!HasState(4))
							{
								return ReferenceUtil.Q(strict, DependencyTracker.A, "Unexpected operator encountered. Offset: " + tokens.jO(), formula, log);
							}
							PushOperator(op, true);
							state = 4;
						}
						else if ((op = ReferenceUtil.mF(token, 3)) != null)
						{
							if (!HasState(4))
							{
								return ReferenceUtil.Q(strict, DependencyTracker.A, "Unexpected operator encountered. Offset: " + tokens.jO(), formula, log);
							}
							PushOperator(op, true);
							state = 2;
						}
						else
						{
							// Any other token is first looked up as a sheet function. Only a name
							// followed by '(' becomes a function entry, and state 9 lets a
							// following ')' or ',' mark an empty argument.
							SheetFunction function = context.jE().jK().mh(token);
							op = function;
							if (function != null)
							{
								if (HasState(4))
								{
									return ReferenceUtil.Q(strict, DependencyTracker.T, "Unexpected operand encountered. Offset: " + tokens.jO(), formula, log);
								}
								string next = tokens.jR();
								if ("(".Equals(next))
								{
									operators.mA(op);
									state = 9;
									continue;
								}
								// Without a following '(', tokens.jX() is called before the name
								// is tried as a cell or range through ParseOperand.
								tokens.jX();
							}
							if ((operand = ParseOperand(token, row, column, shiftContext)) != null)
							{
								if (HasState(4))
								{
									return ReferenceUtil.Q(strict, DependencyTracker.T, "Unexpected operand encountered. Offset: " + tokens.jO(), formula, log);
								}
								operands.mA(operand);
								state = 4;
							}
							else
							{
								return ReferenceUtil.Q(strict, DependencyTracker.A, "Unexpected token encountered. Offset: " + tokens.jO(), formula, log);
							}
						}
					}
					else
					{
						if (HasState(4))
						{
							return ReferenceUtil.Q(strict, DependencyTracker.T, "Unexpected operand encountered. Offset: " + tokens.jO(), formula, log);
						}
						operands.mA(operand);
						state = 4;
					}
				}
				// Ending on an operator is an error. Otherwise, folding with precedence 0 must
				// leave no operators and exactly one operand, which becomes the result.
				if (HasState(2))
				{
					result = ReferenceUtil.Q(strict, DependencyTracker.A, "Unexpected operator encountered. Offset: " + tokens.jO(), formula, log);
				}
				else
				{
					ReduceOperators(0);
					if (operators.mz() > 0)
					{
						result = ReferenceUtil.Q(strict, DependencyTracker.A, "Unexpected operator encountered. Offset: " + tokens.jO(), formula, log);
					}
					else if (operands.mz() > 1)
					{
						result = ReferenceUtil.Q(strict, DependencyTracker.T, "Unexpected operand encountered. Offset: " + tokens.jO(), formula, log);
					}
					else if (operands.mz() > 0)
					{
						operand = (Expression)operands.mv();
						result = operand;
					}
					else
					{
						result = ReferenceUtil.Q(strict, DependencyTracker.I, "Unrecognized formula.", formula, log);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Takes an optional sheet prefix before '!', then an optional '$', up to three
		/// ReferenceUtil.mO characters for the column, an optional '$', and ReferenceUtil.mX
		/// characters for the row. Returns null unless the whole text is consumed. A missing row or
		/// column becomes ReferenceAxis.csf only when allowWholeAxis is set.
		/// </summary>
		private Expression ParseA1Reference(string text, int row, int column, ShiftContext shiftContext, bool allowWholeAxis)
		{
			if (text.Length <= 0)
			{
				return null;
			}
			bool rowRelative = false;
			bool columnRelative = false;
			bool absolute = false;
			bool hasColumn = false;
			bool hasRow = false;
			string columnText = null;
			string rowText = null;
			int start = -1;
			int pos = 0;
			string sheetName = null;
			if ((pos = text.IndexOf('!')) > -1)
			{
				sheetName = StringUtil.l(text, 0, pos);
				text = ((pos + 1 >= text.Length) ? "" : StringUtil.mD(text, pos + 1));
			}
			if (text.Length <= 0)
			{
				return null;
			}
			pos = 0;
			text = text.ToUpper();
			// A leading '$' marks the column absolute and is cleared once column characters
			// follow. So in '$A1' only the column is absolute, while in '$1' the row is absolute.
			if (text[0] == '$')
			{
				pos++;
				absolute = true;
			}
			if (pos < text.Length && ReferenceUtil.mO(text[pos]))
			{
				start = pos;
				columnRelative = (pos == 0);
				hasColumn = true;
				pos++;
				while (pos < text.Length && ReferenceUtil.mO(text[pos]))
				{
					pos++;
				}
				columnText = StringUtil.l(text, start, pos);
				absolute = false;
			}
			if (columnText != null && columnText.Length > 3)
			{
				return null;
			}
			if (pos < text.Length && text[pos] == '$')
			{
				// A second '$' with no column characters in between, as in '$$1', yields null.
				if (absolute)
				{
					return null;
				}
				pos++;
				absolute = true;
			}
			if (pos < text.Length && ReferenceUtil.mX(text[pos]))
			{
				start = pos;
				pos++;
				hasRow = true;
				rowRelative = !absolute;
				while (pos < text.Length && ReferenceUtil.mX(text[pos]))
				{
					pos++;
				}
				rowText = StringUtil.l(text, start, pos);
			}
			if (pos != text.Length)
			{
				return null;
			}
			ReferenceAxis rowAxis = null;
			ReferenceAxis columnAxis = null;
			if (hasRow)
			{
				// The row number is one-based in the text. For '3' read at row 1, the relative row
				// is 3 - 1 - 1 = 1.
				int rowIndex = int.Parse(rowText) - 1;
				if (rowRelative)
				{
					rowIndex -= row;
				}
				rowAxis = new ReferenceAxis(rowIndex, rowRelative);
			}
			else
			{
				if (!allowWholeAxis)
				{
					return null;
				}
				rowAxis = ReferenceAxis.csf;
			}
			if (hasColumn)
			{
				int columnIndex = ReferenceUtil.mp(columnText);
				if (columnRelative)
				{
					columnIndex -= column;
				}
				columnAxis = new ReferenceAxis(columnIndex, columnRelative);
			}
			else
			{
				if (!allowWholeAxis)
				{
					return null;
				}
				columnAxis = ReferenceAxis.csf;
			}
			Worksheet sheet = null;
			if (sheetName != null)
			{
				if (sheetName.Length <= 0)
				{
					return null;
				}
				// Quotes around the sheet name are stripped before the lookup. An unknown sheet
				// yields ErrorLiteral(ErrorValue.T) instead of null.
				if (sheetName.StartsWith("'") && sheetName.EndsWith("'"))
				{
					sheetName = StringUtil.l(sheetName, 1, sheetName.Length - 1);
				}
				sheet = shiftContext.jj(sheetName);
				if (sheet == null)
				{
					return new ErrorLiteral(ErrorValue.T);
				}
			}
			return new CellReference(rowAxis, columnAxis, sheet);
		}

		/// <summary>
		/// Reads an R part and a C part. Each is a bracketed signed offset (relative), a plain
		/// number (absolute, stored minus one), or nothing (relative offset 0). For 'R[-2]C3' the
		/// row axis is -2 relative and the column axis is 2 absolute; 'RC' is an offset of 0 on
		/// both axes. Empty brackets yield null.
		/// </summary>
		private Expression ParseR1C1Reference(string text, ShiftContext shiftContext, bool allowWholeAxis)
		{
			if (text.Length <= 0)
			{
				return null;
			}
			bool rowRelative = false;
			bool columnRelative = false;
			bool hasColumn = false;
			bool hasRow = false;
			bool inBracket = false;
			string columnText = null;
			string rowText = null;
			int start = -1;
			int pos = 0;
			string sheetName = null;
			if ((pos = text.IndexOf('!')) > -1)
			{
				sheetName = StringUtil.l(text, 0, pos);
				text = ((pos + 1 >= text.Length) ? "" : StringUtil.mD(text, pos + 1));
			}
			if (text.Length <= 0)
			{
				return null;
			}
			pos = 0;
			text = text.ToUpper();
			if (text[0] == 'R')
			{
				pos++;
				hasRow = true;
				start = pos;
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
				if (pos < text.Length && ReferenceUtil.mX(text[pos]))
				{
					pos++;
					while (pos < text.Length && ReferenceUtil.mX(text[pos]))
					{
						pos++;
					}
				}
				rowText = StringUtil.l(text, start, pos);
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
				// A '[' for the column is taken only after the row bracket has closed. Otherwise
				// it stays unread, and the length check returns null.
				if (pos < text.Length && text[pos] == '[' && !inBracket)
				{
					pos++;
					start = pos;
					inBracket = true;
					columnRelative = true;
					if (pos < text.Length && (text[pos] == '+' || text[pos] == '-'))
					{
						pos++;
					}
				}
				if (pos < text.Length && ReferenceUtil.mX(text[pos]))
				{
					pos++;
					while (pos < text.Length && ReferenceUtil.mX(text[pos]))
					{
						pos++;
					}
				}
				columnText = StringUtil.l(text, start, pos);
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
			ReferenceAxis rowAxis = null;
			ReferenceAxis columnAxis = null;
			if (hasRow)
			{
				if (rowText.Equals(""))
				{
					if (rowRelative)
					{
						return null;
					}
					rowAxis = new ReferenceAxis(0, true);
				}
				else
				{
					int rowIndex = int.Parse(rowText);
					if (!rowRelative)
					{
						rowIndex--;
					}
					rowAxis = new ReferenceAxis(rowIndex, rowRelative);
				}
			}
			else
			{
				if (!allowWholeAxis)
				{
					return null;
				}
				rowAxis = ReferenceAxis.csf;
			}
			if (hasColumn)
			{
				if (columnText.Equals(""))
				{
					if (columnRelative)
					{
						return null;
					}
					columnAxis = new ReferenceAxis(0, true);
				}
				else
				{
					int columnIndex = int.Parse(columnText);
					if (!columnRelative)
					{
						columnIndex--;
					}
					columnAxis = new ReferenceAxis(columnIndex, columnRelative);
				}
			}
			else
			{
				if (!allowWholeAxis)
				{
					return null;
				}
				columnAxis = ReferenceAxis.csf;
			}
			Worksheet sheet = null;
			// Unlike in the A1 reader, the sheet name is looked up without stripping quotes.
			if (sheetName != null)
			{
				if (sheetName.Length <= 0)
				{
					return null;
				}
				sheet = shiftContext.jj(sheetName);
				if (sheet == null)
				{
					return new ErrorLiteral(ErrorValue.T);
				}
			}
			return new CellReference(rowAxis, columnAxis, sheet);
		}

		/// <summary>
		/// Text without ':' is a single reference in which whole rows or columns are not allowed.
		/// shiftContext.jh().jO() being true selects the R1C1 reader.
		/// </summary>
		internal Expression ParseOperand(string text, int row, int column, ShiftContext shiftContext)
		{
			if (text.Length <= 0)
			{
				return null;
			}
			int colon = -1;
			if ((colon = text.IndexOf(':')) == -1)
			{
				return (!shiftContext.jh().jO()) ? ParseA1Reference(text, row, column, shiftContext, false) : ParseR1C1Reference(text, shiftContext, false);
			}
			string first = StringUtil.l(text, 0, colon).Trim();
			string second = StringUtil.mD(text, colon + 1).Trim();
			if (first.Length <= 0 || second.Length <= 0)
			{
				return null;
			}
			// Each end of a range may be a whole row or column. If an end is not a reference, it
			// falls back to shiftContext.ju when ReferenceUtil.ms accepts it.
			Expression start = (!shiftContext.jh().jO()) ? ParseA1Reference(first, row, column, shiftContext, true) : ParseR1C1Reference(first, shiftContext, true);
			if (start == null && ReferenceUtil.ms(first))
			{
				start = shiftContext.ju(first);
			}
			Expression end = (!shiftContext.jh().jO()) ? ParseA1Reference(second, row, column, shiftContext, true) : ParseR1C1Reference(second, shiftContext, true);
			if (end == null && ReferenceUtil.ms(second))
			{
				end = shiftContext.ju(second);
			}
			if (start == null || end == null)
			{
				return null;
			}
			// An error from either end, such as an unknown sheet, is returned in place of the
			// range.
			if (start is ErrorLiteral)
			{
				return start;
			}
			if (end is ErrorLiteral)
			{
				return end;
			}
			if (start is CellReference && end is CellReference)
			{
				CellReference startReference = (CellReference)start;
				CellReference endReference = (CellReference)end;
				// Two ends on different known sheets give ErrorLiteral(ErrorValue.A). Ends whose
				// axes fail ReferenceAxis.mF give null.
				if (startReference.Sheet() != null && endReference.Sheet() != null && startReference.Sheet() != endReference.Sheet())
				{
					return new ErrorLiteral(ErrorValue.A);
				}
				ReferenceAxis startRow = startReference.RowAxis();
				ReferenceAxis startColumn = startReference.ColumnAxis();
				ReferenceAxis endRow = endReference.RowAxis();
				ReferenceAxis endColumn = endReference.ColumnAxis();
				if (!ReferenceAxis.mF(startRow, endRow) || !ReferenceAxis.mF(startColumn, endColumn))
				{
					return null;
				}
			}
			return new RangeExpression(start, end);
		}

		private bool HasState(int mask)
		{
			return (state & mask) != 0;
		}

		/// <summary>
		/// When reduce is set, pending operators whose precedence is not below op's are folded
		/// first.
		/// </summary>
		private void PushOperator(Operator op, bool reduce)
		{
			if (reduce)
			{
				ReduceOperators(op.Precedence());
			}
			if (op != Operator.Union)
			{
				operators.mA(op);
			}
		}

		/// <summary>
		/// Folds while the top entry is an Operator whose precedence is not below the given value.
		/// A unary Operator2 takes one operand, and a BinaryOperator takes the right operand and
		/// then the left. Any other Operator, such as a SheetFunction, stops the loop.
		/// </summary>
		private void ReduceOperators(int precedence)
		{
			while (operators.mz() > 0 && operators.jQ() is Operator && !(((Operator)operators.jQ()).Precedence() < precedence))
			{
				if (operators.jQ() is Operator2)
				{
					Operator2 unary = (Operator2)operators.mv();
					UnaryExpression unaryExpression = new UnaryExpression(unary, (Expression)operands.mv());
					operands.mA(unaryExpression);
				}
				else
				{
					if (!(operators.jQ() is BinaryOperator))
					{
						break;
					}
					BinaryOperator binary = (BinaryOperator)operators.mv();
					Expression right = (Expression)operands.mv();
					Expression left = (Expression)operands.mv();
					BinaryExpression binaryExpression = new BinaryExpression(binary, left, right);
					operands.mA(binaryExpression);
				}
			}
		}
	}
}
