/*
 * Turns a formula string into a tree of FormulaNode objects using two stacks: operands (literals,
 * references and built subtrees) and operators (functions, operators and parenthesis markers).
 * Parse takes tokens from a FormulaTokenizer and pushes operands. When an operator or closing
 * parenthesis arrives, PushOperator and ReduceOperators collapse the pending operators into nodes.
 * A bit field in state records what the last token was and decides which tokens may come next.
 * Anything that is not a literal, name, operator or function goes through ParseQualifiedReference,
 * which picks A1 or R1C1 parsing from the workbook's calc settings.
 */
using System;
using System.Globalization;
using MelmeTro.ExcelOps.calc;
namespace FormulaEngine
{
	internal sealed class FormulaParser
	{
		/// <summary>
		/// Both stacks are replaced at the start of every Parse call, so no partial tree carries
		/// over between formulas; while an array constant is read, the operator stack also holds
		/// raw element values.
		/// </summary>
		private ObjectStack operandStack;
		private ObjectStack operatorStack;
		private Logger logger;
		/// <summary>
		/// Used for named-range and function lookups, while the workbook passed to Parse supplies
		/// settings and sheet names.
		/// </summary>
		private ExcelWorkbook ownerWorkbook;
		/// <summary>
		/// Bit flags read by IsStateSet: 4 after an operand, 2 after an operator that still needs
		/// an operand, 1 at the start or right after an opening parenthesis, and 8 added after a
		/// comma (10) or after a function name with its parenthesis (9).
		/// </summary>
		private int state;
		private FormulaTokenizer tokenizer;
		public void Reset()
		{
		}
		public void SetLogger(Logger value)
		{
			logger = value;
		}
		public FormulaParser(ExcelWorkbook workbook)
		{
			state = 0;
			ownerWorkbook = workbook;
		}
		/// <summary>
		/// Returns null for a null or empty formula; otherwise it returns the single remaining
		/// operand node or an error result. The row and column are subtracted from A1 coordinates
		/// to make relative references.
		/// </summary>
		public FormulaNode Parse(int row, int column, ExcelWorkbook workbook, string formula)
		{
			if (formula == null || formula.Length <= 0)
			{
				return null;
			}
			tokenizer = new FormulaTokenizer(formula);
			string token = "";
			operandStack = new ObjectStack();
			operatorStack = new ObjectStack();
			state = 1;
			FunctionBase function = null;
			ErrorValue errorValue = null;
			FormulaNode node = null;
			// The lock state of the calc settings decides the mode handed to every
			// ReportParseError call below.
			bool errorMode = !workbook.GetCalcSettings().IsLocked();
			if (logger != null)
			{
				logger.Log("[" + row + ", " + column + "], Start : " + formula + "\r\n");
			}
			while ((token = tokenizer.ReadToken()) != null)
			{
				if (token.Equals("("))
				{
					if (IsStateSet(4))
					{
						return FormulaUtil.ReportParseError(errorMode, RecalcEngine.OpReference, "Unexpected operand encountered. Offset: " + tokenizer.GetPosition(), formula, logger);
					}
					// This marker stays under any operators inside the parentheses until the
					// matching ')' pops it.
					operatorStack.Push(FunctionBase.DefaultFunction);
					state = 1;
				}
				else if (token.ToUpper().Equals("TRUE") || token.ToUpper().Equals("FALSE"))
				{
					BoolLiteral literal = new BoolLiteral(token.ToUpper().Equals("TRUE"));
					operandStack.Push(literal);
					state = 4;
				}
				else if (FormulaUtil.IsStringLiteral(token))
				{
					// The quotes are cut off and doubled quotes collapse to one, so the literal
					// "a""b" yields a"b.
					string value = TextHelper.Slice(token, 1, token.Length - 1).Replace("\"\"", "\"");
					TextOperand operand = new TextOperand(value);
					operandStack.Push(operand);
					state = 4;
				}
				else if (token.Equals(")"))
				{
					// A ')' straight after a comma (state 10) means an empty last argument, as in
					// F(1,); an unset marker fills its slot and the state becomes 4.
					if (IsStateSet(8) && IsStateSet(2))
					{
						operandStack.Push(FormulaNode.UnsetMarker);
						state = 4;
					}
					if (IsStateSet(2) && operatorStack.GetCount() > 0 && !(operatorStack.Peek() is SpreadsheetFunction))
					{
						return FormulaUtil.ReportParseError(errorMode, RecalcEngine.OpMissing, "Unexpected closing parenthesis encountered. Offset: " + tokenizer.GetPosition(), formula, logger);
					}
					// ArrayFunction is never pushed, so this call only reduces the pending
					// operators whose Kind is at least that of ArrayFunction.
					PushOperator(FunctionBase.ArrayFunction, true);
					// With bit 1 set, as in F() where state is 9, there are no arguments;
					// otherwise each separator adds one, so F(1,2,3) pops two separators and gets
					// 3.
					int argCount = IsStateSet(1) ? 0 : 1;
					while (operatorStack.GetCount() > 0 && operatorStack.Peek() is ArgumentSeparator)
					{
						operatorStack.Pop();
						argCount++;
					}
					FormulaNode[] arguments = new FormulaNode[0];
					if (argCount > 0)
					{
						arguments = new FormulaNode[argCount];
						int j = 0;
						while (operandStack.GetCount() > 0 && j < argCount)
						{
							// Operands come off in reverse, so they fill the array from its end to
							// restore source order.
							arguments[argCount - j - 1] = (FormulaNode)operandStack.Pop();
							j++;
						}
					}
					// Several comma-separated values are only allowed as function arguments, so
					// (1,2) without a function name fails here.
					if (argCount > 1 && operatorStack.GetCount() > 0 && !(operatorStack.Peek() is SpreadsheetFunction))
					{
						return FormulaUtil.ReportParseError(errorMode, RecalcEngine.OpStructure, "Missing function name. Offset: " + tokenizer.GetPosition(), formula, logger);
					}
					if (operatorStack.GetCount() > 0 && operatorStack.Peek() is SpreadsheetFunction)
					{
						SpreadsheetFunction callee = (SpreadsheetFunction)operatorStack.Pop();
						// The argument count must fall within the callee's MinArgs and MaxArgs
						// bounds before a call node is built.
						if (arguments.Length > callee.MaxArgs())
						{
							return FormulaUtil.ReportParseError(errorMode, RecalcEngine.OpText, "Too much arguments. Offset: " + tokenizer.GetPosition(), formula, logger);
						}
						if (arguments.Length < callee.MinArgs())
						{
							return FormulaUtil.ReportParseError(errorMode, RecalcEngine.OpBoolean, "Missing arguments. Offset: " + tokenizer.GetPosition(), formula, logger);
						}
						FunctionCallNode call = new FunctionCallNode(callee, arguments);
						operandStack.Push(call);
					}
					else if (!(operatorStack.GetCount() != 0 && (operatorStack.GetCount() <= 0 || operatorStack.Peek() is OpenParenToken) && arguments.Length != 0))
					{
						return FormulaUtil.ReportParseError(errorMode, RecalcEngine.OpMissing, "Unexpected closing parentheses. Offset: " + tokenizer.GetPosition(), formula, logger);
					}
					else
					{
						operatorStack.Pop();
						operandStack.Push(new ParenthesizedNode(arguments[0]));
					}
					state = 4;
				}
				else if (token.Equals(","))
				{
					// A comma right after another comma or after F( pushes an unset marker, so
					// F(,1) and F(1,,2) keep an empty argument slot.
					if (IsStateSet(8) && (IsStateSet(2) || IsStateSet(1)))
					{
						operandStack.Push(FormulaNode.UnsetMarker);
						state = 4;
					}
					if (IsStateSet(2))
					{
						return FormulaUtil.ReportParseError(errorMode, RecalcEngine.OpLambda, "Unexpected comma encountered. Offset: " + tokenizer.GetPosition(), formula, logger);
					}
					// This reduces the finished argument before the separator goes on the stack;
					// state 10 then lets an empty argument follow.
					PushOperator(FunctionBase.ReferenceFunction, true);
					state = 10;
				}
				else if (token.Equals("{"))
				{
					if (IsStateSet(4))
					{
						return FormulaUtil.ReportParseError(errorMode, RecalcEngine.OpReference, "Unexpected operand encountered. Offset: " + tokenizer.GetPosition(), formula, logger);
					}
					// Array elements are read here directly and pushed as raw values onto the
					// operator stack; items counts the elements of the current row, and columns is
					// fixed by the first row.
					int rows = 0;
					int columns = 0;
					int items = 0;
					while (true)
					{
						if ((token = tokenizer.ReadToken()) == null)
						{
							return FormulaUtil.ReportParseError(errorMode, RecalcEngine.OpNumber, "Missing closing bracket for array constant. Offset: " + tokenizer.GetPosition(), formula, logger);
						}
						FunctionBase sign;
						// A leading prefix token is consumed before the element; only unary minus
						// has any effect below, and only on numbers.
						if ((sign = FormulaUtil.FindToken(token, 1)) != null && (token = tokenizer.ReadToken()) == null)
						{
							return FormulaUtil.ReportParseError(errorMode, RecalcEngine.OpNumber, "Missing closing bracket for array constant. Offset: " + tokenizer.GetPosition(), formula, logger);
						}
						if (FormulaUtil.IsNumericText(token))
						{
							double number = double.Parse(token, CultureInfo.InvariantCulture);
							operatorStack.Push(number);
						}
						else if (FormulaUtil.IsStringLiteral(token))
						{
							string text = TextHelper.Slice(token, 1, token.Length - 1).Replace("\"\"", "\"");
							operatorStack.Push(text);
						}
						else if ((errorValue = ErrorValue.Parse(token)) != null)
						{
							operatorStack.Push(errorValue);
						}
						else if (token.ToUpper().Equals("TRUE"))
						{
							operatorStack.Push(true);
						}
						else if (token.ToUpper().Equals("FALSE"))
						{
							operatorStack.Push(false);
						}
						else
						{
							return FormulaUtil.ReportParseError(errorMode, RecalcEngine.OpNumber, "Invalid token encountered in array constant. Offset: " + tokenizer.GetPosition(), formula, logger);
						}
						if (sign == ScalarFunction.UnaryMinus)
						{
							object item = operatorStack.Pop();
							if (!(item is double))
							{
								return FormulaUtil.ReportParseError(errorMode, RecalcEngine.OpNumber, "Invalid token encountered in array constant. Offset: " + tokenizer.GetPosition(), formula, logger);
							}
							double number = (double)item;
							operatorStack.Push(number * -1.0);
						}
						if ((token = tokenizer.ReadToken()) == null)
						{
							return FormulaUtil.ReportParseError(errorMode, RecalcEngine.OpNumber, "Invalid token encountered in array constant. Offset: " + tokenizer.GetPosition(), formula, logger);
						}
						// For {1,2;3,4}, ',' makes items 1 and ';' makes items 2, so rows becomes
						// 1 and columns 2; then ',' and '}' give a second row of 2, which matches.
						if (token.Equals(","))
						{
							items++;
						}
						else if (token.Equals(";"))
						{
							items++;
							rows++;
							if (columns == 0)
							{
								columns = items;
							}
							else if (items != columns)
							{
								return FormulaUtil.ReportParseError(errorMode, RecalcEngine.OpDynamic, "The number of items in the rows of the array constant are not consistent. Offset: " + tokenizer.GetPosition(), formula, logger);
							}
							items = 0;
						}
						else if (token.Equals("}"))
						{
							rows++;
							items++;
							if (columns == 0)
							{
								columns = items;
							}
							else if (items != columns)
							{
								return FormulaUtil.ReportParseError(errorMode, RecalcEngine.OpDynamic, "The number of items in the rows of the array constant are not consistent. Offset: " + tokenizer.GetPosition(), formula, logger);
							}
							break;
						}
					}
					// Exactly rows*columns values were pushed, so popping backwards fills the grid
					// from the last cell and restores row-major order.
					object[][] values = new object[rows][];
					int rowIndex;
					for (rowIndex = rows - 1; rowIndex >= 0; rowIndex--)
					{
						values[rowIndex] = new object[columns];
						int columnIndex;
						for (columnIndex = columns - 1; columnIndex >= 0; columnIndex--)
						{
							values[rowIndex][columnIndex] = operatorStack.Pop();
						}
					}
					operandStack.Push(new ArrayConstant(values));
					state = 4;
				}
				else if (FormulaUtil.IsNumericText(token))
				{
					if (IsStateSet(4))
					{
						return FormulaUtil.ReportParseError(errorMode, RecalcEngine.OpReference, "Unexpected operand encountered. Offset: " + tokenizer.GetPosition(), formula, logger);
					}
					double number = double.Parse(token, CultureInfo.InvariantCulture);
					operandStack.Push(new NumberLiteral(number));
					state = 4;
				}
				else if ((errorValue = ErrorValue.Parse(token)) != null)
				{
					if (IsStateSet(4))
					{
						return FormulaUtil.ReportParseError(errorMode, RecalcEngine.OpReference, "Unexpected operand encountered. Offset: " + tokenizer.GetPosition(), formula, logger);
					}
					operandStack.Push(new ErrorNode(errorValue));
					state = 4;
				}
				else if (FormulaUtil.IsIdentifier(token) && (node = ownerWorkbook.FindNamedRange(token)) != null)
				{
					if (IsStateSet(4))
					{
						return FormulaUtil.ReportParseError(errorMode, RecalcEngine.OpReference, "Unexpected operand encountered. Offset: " + tokenizer.GetPosition(), formula, logger);
					}
					operandStack.Push(node);
					state = 4;
				}
				else if (FormulaUtil.IsStringLiteral(token))
				{
					if (IsStateSet(4))
					{
						return FormulaUtil.ReportParseError(errorMode, RecalcEngine.OpReference, "Unexpected operand encountered. Offset: " + tokenizer.GetPosition(), formula, logger);
					}
					string value = token.Replace("\"\"", "\"");
					operandStack.Push(new TextOperand(value));
					state = 4;
				}
				else if (IsStateSet(4) || (function = FormulaUtil.FindToken(token, 1)) == null)
				{
					// Kind-2 operators need an operand before them and leave the state at 4, so
					// another operator or the end may follow; kind-3 operators set state 2, so an
					// operand must follow.
					if ((function = FormulaUtil.FindToken(token, 2)) != null)
					{
						if (!IsStateSet(4))
						{
							return FormulaUtil.ReportParseError(errorMode, RecalcEngine.OpArray, "Unexpected operator encountered. Offset: " + tokenizer.GetPosition(), formula, logger);
						}
						PushOperator(function, true);
						state = 4;
					}
					else if ((function = FormulaUtil.FindToken(token, 3)) != null)
					{
						if (!IsStateSet(4))
						{
							return FormulaUtil.ReportParseError(errorMode, RecalcEngine.OpArray, "Unexpected operator encountered. Offset: " + tokenizer.GetPosition(), formula, logger);
						}
						PushOperator(function, true);
						state = 2;
					}
					else
					{
						// A known function name only counts as a call when '(' follows directly;
						// otherwise the look-ahead token is put back and the name is tried as a
						// reference.
						if ((function = ownerWorkbook.GetCalcEngine().GetEvaluator().Find(token)) != null)
						{
							if (IsStateSet(4))
							{
								return FormulaUtil.ReportParseError(errorMode, RecalcEngine.OpReference, "Unexpected operand encountered. Offset: " + tokenizer.GetPosition(), formula, logger);
							}
							string nextToken = tokenizer.ReadToken();
							if ("(".Equals(nextToken))
							{
								operatorStack.Push(function);
								state = 9;
								continue;
							}
							tokenizer.ResetToken();
						}
						if ((node = ParseQualifiedReference(token, row, column, workbook)) != null)
						{
							if (IsStateSet(4))
							{
								return FormulaUtil.ReportParseError(errorMode, RecalcEngine.OpReference, "Unexpected operand encountered. Offset: " + tokenizer.GetPosition(), formula, logger);
							}
							operandStack.Push(node);
							state = 4;
						}
						else
						{
							return FormulaUtil.ReportParseError(errorMode, RecalcEngine.OpArray, "Unexpected token encountered. Offset: " + tokenizer.GetPosition(), formula, logger);
						}
					}
				}
				else
				{
					// Prefix operators are pushed without reducing, so they stay above their
					// operand until a later reduction.
					PushOperator(function, false);
					state = 2;
				}
			}

			// A trailing operator, as in 1+, is rejected before the final reduction.
			if (IsStateSet(2))
			{
				return FormulaUtil.ReportParseError(errorMode, RecalcEngine.OpArray, "Unexpected operator encountered. Offset: " + tokenizer.GetPosition(), formula, logger);
			}
			// Precedence 0 reduces every operator of Kind 0 or higher; anything left, such as an
			// unclosed '(', is an error.
			ReduceOperators(0);
			if (operatorStack.GetCount() > 0)
			{
				return FormulaUtil.ReportParseError(errorMode, RecalcEngine.OpArray, "Unexpected operator encountered. Offset: " + tokenizer.GetPosition(), formula, logger);
			}
			// More than one operand means two values stood side by side with no operator between
			// them.
			if (operandStack.GetCount() > 1)
			{
				return FormulaUtil.ReportParseError(errorMode, RecalcEngine.OpReference, "Unexpected operand encountered. Offset: " + tokenizer.GetPosition(), formula, logger);
			}
			if (operandStack.GetCount() > 0)
			{
				node = (FormulaNode)operandStack.Pop();
				return node;
			}

			return FormulaUtil.ReportParseError(errorMode, RecalcEngine.OpFunction, "Unrecognized formula.", formula, logger);
		}

		/// <summary>
		/// Accepts an optional sheet prefix before '!', then an optional '$' and up to three
		/// letters, then an optional '$' and digits; the whole text must be consumed or null is
		/// returned. Relative parts are stored as offsets: with a host row of 4, A3 gives 3-1-4 =
		/// -2, while $3 keeps 2 as an absolute index.
		/// </summary>
		private FormulaNode ParseA1Reference(string reference, int row, int column, ExcelWorkbook workbook, bool allowPartial)
		{
			if (reference.Length <= 0)
			{
				return null;
			}
			bool rowRelative = false;
			bool columnRelative = false;
			bool dollarSeen = false;
			bool hasColumn = false;
			bool hasRow = false;
			string columnText = null;
			string rowText = null;
			int rowIndex = -1;
			int columnIndex = -1;
			int start = -1;
			int bang = 0;
			string sheetName = null;
			if ((bang = reference.IndexOf('!')) > -1)
			{
				sheetName = TextHelper.Slice(reference, 0, bang);
				reference = ((bang + 1 >= reference.Length) ? "" : TextHelper.Tail(reference, bang + 1));
			}
			if (reference.Length <= 0)
			{
				return null;
			}
			int i = 0;
			reference = reference.ToUpper();
			if (reference[0] == '$')
			{
				i++;
				dollarSeen = true;
			}
			if (i < reference.Length && FormulaUtil.IsLetter(reference[i]))
			{
				start = i;
				// The column is relative only when no '$' came before the letters.
				columnRelative = (i == 0);
				hasColumn = true;
				for (i++; i < reference.Length && FormulaUtil.IsLetter(reference[i]); i++)
				{
				}
				columnText = TextHelper.Slice(reference, start, i);
				// Clearing the flag lets a '$' before the digits mark the row absolute, while a
				// second '$' straight after a leading one, as in $$3, is rejected.
				dollarSeen = false;
			}
			if (columnText != null && columnText.Length > 3)
			{
				return null;
			}
			if (i < reference.Length && reference[i] == '$')
			{
				if (dollarSeen)
				{
					return null;
				}
				i++;
				dollarSeen = true;
			}
			if (i < reference.Length && FormulaUtil.IsDigit(reference[i]))
			{
				start = i;
				for (i++; i < reference.Length && FormulaUtil.IsDigit(reference[i]); i++)
				{
				}
				rowText = TextHelper.Slice(reference, start, i);
				hasRow = true;
				rowRelative = !dollarSeen;
			}
			if (i != reference.Length)
			{
				return null;
			}
			SortKey rowKey = null;
			SortKey columnKey = null;
			if (hasRow)
			{
				rowIndex = int.Parse(rowText) - 1;
				if (rowRelative)
				{
					rowIndex -= row;
				}
				rowKey = new SortKey(rowIndex, rowRelative);
			}
			else if (allowPartial)
			{
				rowKey = SortKey.Unset;
			}
			else
			{
				return null;
			}
			if (hasColumn)
			{
				columnIndex = FormulaUtil.LettersToColumn(columnText);
				if (columnRelative)
				{
					columnIndex -= column;
				}
				columnKey = new SortKey(columnIndex, columnRelative);
			}
			else if (allowPartial)
			{
				columnKey = SortKey.Unset;
			}
			else
			{
				return null;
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
					sheetName = TextHelper.Slice(sheetName, 1, sheetName.Length - 1);
				}
				sheet = workbook.GetSheetByName(sheetName);
				if (sheet == null)
				{
					// An unknown sheet name yields an invalid-reference error node rather than
					// null, so Parse pushes it as an operand instead of reporting an unexpected
					// token.
					return new ErrorNode(ErrorValue.InvalidReference);
				}
			}
			return new CellReferenceNode(rowKey, columnKey, sheet);
		}

		/// <summary>
		/// A bracketed number, possibly signed, is a relative offset kept as written; a plain
		/// number is a 1-based absolute index reduced by one. For R[-1]C2, the row key is -1
		/// relative and the column key is 1 absolute. A sheet prefix and partial references follow
		/// the same rules as the A1 parser.
		/// </summary>
		private FormulaNode ParseR1C1Reference(string reference, ExcelWorkbook workbook, bool allowPartial)
		{
			if (reference.Length <= 0)
			{
				return null;
			}
			bool rowRelative = false;
			bool columnRelative = false;
			bool hasColumn = false;
			bool hasRow = false;
			bool inBracket = false;
			string rowText = null;
			string columnText = null;
			int columnIndex = -1;
			int rowIndex = -1;
			int start = -1;
			int bang = 0;
			string sheetName = null;
			if ((bang = reference.IndexOf('!')) > -1)
			{
				sheetName = TextHelper.Slice(reference, 0, bang);
				reference = ((bang + 1 >= reference.Length) ? "" : TextHelper.Tail(reference, bang + 1));
			}
			if (reference.Length <= 0)
			{
				return null;
			}
			int i = 0;
			reference = reference.ToUpper();
			if (reference[0] == 'R')
			{
				i++;
				hasRow = true;
				start = i;
				if (i < reference.Length && reference[i] == '[')
				{
					i++;
					start = i;
					rowRelative = true;
					inBracket = true;
					if (i < reference.Length && (reference[i] == '+' || reference[i] == '-'))
					{
						i++;
					}
				}
				if (i < reference.Length && FormulaUtil.IsDigit(reference[i]))
				{
					for (i++; i < reference.Length && FormulaUtil.IsDigit(reference[i]); i++)
					{
					}
				}
				rowText = TextHelper.Slice(reference, start, i);
				if (i < reference.Length && reference[i] == ']' && inBracket)
				{
					i++;
					inBracket = false;
				}
			}
			if (i < reference.Length && reference[i] == 'C')
			{
				i++;
				hasColumn = true;
				start = i;
				// A column bracket is only opened once the row's bracket has been closed.
				if (i < reference.Length && reference[i] == '[' && !inBracket)
				{
					i++;
					start = i;
					inBracket = true;
					columnRelative = true;
					if (i < reference.Length && (reference[i] == '+' || reference[i] == '-'))
					{
						i++;
					}
				}
				if (i < reference.Length && FormulaUtil.IsDigit(reference[i]))
				{
					for (i++; i < reference.Length && FormulaUtil.IsDigit(reference[i]); i++)
					{
					}
				}
				columnText = TextHelper.Slice(reference, start, i);
				if (i < reference.Length && reference[i] == ']' && inBracket)
				{
					i++;
					inBracket = false;
				}
			}
			if (i != reference.Length)
			{
				return null;
			}
			SortKey rowKey = null;
			SortKey columnKey = null;
			if (hasRow)
			{
				// A bare R or C means the host's own row or column, stored as relative offset 0,
				// while an empty bracket such as R[] is rejected.
				if (rowText.Equals(""))
				{
					if (!rowRelative)
					{
						rowKey = new SortKey(0, true);
					}
					else
					{
						return null;
					}
				}
				else
				{
					rowIndex = int.Parse(rowText);
					if (!rowRelative)
					{
						rowIndex--;
					}
					rowKey = new SortKey(rowIndex, rowRelative);
				}
			}
			else
			{
				if (!allowPartial)
				{
					return null;
				}
				rowKey = SortKey.Unset;
			}
			if (hasColumn)
			{
				if (columnText.Equals(""))
				{
					if (!columnRelative)
					{
						columnKey = new SortKey(0, true);
					}
					else
					{
						return null;
					}
				}
				else
				{
					columnIndex = int.Parse(columnText);
					if (!columnRelative)
					{
						columnIndex--;
					}
					columnKey = new SortKey(columnIndex, columnRelative);
				}
			}
			else
			{
				if (!allowPartial)
				{
					return null;
				}
				columnKey = SortKey.Unset;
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
					sheetName = TextHelper.Slice(sheetName, 1, sheetName.Length - 1);
				}
				sheet = workbook.GetSheetByName(sheetName);
				if (sheet == null)
				{
					return new ErrorNode(ErrorValue.InvalidReference);
				}
			}
			return new CellReferenceNode(rowKey, columnKey, sheet);
		}

		/// <summary>
		/// Without a colon, the text must be one complete reference. With a colon, each side is
		/// parsed with partial coordinates allowed, and a side that is not a reference may still be
		/// a named range. IsCached selects R1C1 parsing, otherwise A1.
		/// </summary>
		internal FormulaNode ParseQualifiedReference(string reference, int row, int column, ExcelWorkbook workbook)
		{
			if (reference.Length <= 0)
			{
				return null;
			}
			int colon = -1;
			if ((colon = reference.IndexOf(':')) == -1)
			{
				return (!workbook.GetCalcSettings().IsCached()) ? this.ParseA1Reference(reference, row, column, workbook, false) : this.ParseR1C1Reference(reference, workbook, false);
			}
			string left = TextHelper.Slice(reference, 0, colon).Trim();
			string right = TextHelper.Tail(reference, colon + 1).Trim();
			if (left.Length <= 0 || right.Length <= 0)
			{
				return null;
			}
			FormulaNode start = (!workbook.GetCalcSettings().IsCached()) ? this.ParseA1Reference(left, row, column, workbook, true) : this.ParseR1C1Reference(left, workbook, true);
			if (start == null && FormulaUtil.IsIdentifier(left))
			{
				start = workbook.FindNamedRange(left);
			}
			FormulaNode end = (!workbook.GetCalcSettings().IsCached()) ? this.ParseA1Reference(right, row, column, workbook, true) : this.ParseR1C1Reference(right, workbook, true);
			if (end == null && FormulaUtil.IsIdentifier(right))
			{
				end = workbook.FindNamedRange(right);
			}
			if (start == null || end == null)
			{
				return null;
			}
			// An error node from either side, such as one for an unknown sheet, becomes the whole
			// result.
			if (start is ErrorNode)
			{
				return start;
			}
			if (end is ErrorNode)
			{
				return end;
			}
			if (start is CellReferenceNode && end is CellReferenceNode)
			{
				CellReferenceNode startRef = (CellReferenceNode)start;
				CellReferenceNode endRef = (CellReferenceNode)end;
				// Two explicit sheets must be the same; a mismatch gives an invalid-value error
				// node.
				if (startRef.GetSheet() != null && endRef.GetSheet() != null && startRef.GetSheet() != endRef.GetSheet())
				{
					return new ErrorNode(ErrorValue.InvalidValue);
				}
				SortKey startRow = startRef.GetRowCoord();
				SortKey startColumn = startRef.GetColCoord();
				SortKey endRow = endRef.GetRowCoord();
				SortKey endColumn = endRef.GetColCoord();
				// The row keys and column keys must each pair up under SortKey.Matches, or the
				// text is not treated as a range.
				if (!SortKey.Matches(startRow, endRow) || !SortKey.Matches(startColumn, endColumn))
				{
					return null;
				}
			}
			return new RangeNode(start, end);
		}

		private bool IsStateSet(int flags)
		{
			return (state & flags) != 0;
		}

		/// <summary>
		/// Prefix operators call this with reduce false; every other caller reduces first.
		/// </summary>
		private void PushOperator(FunctionBase op, bool reduce)
		{
			if (reduce)
			{
				this.ReduceOperators(op.Kind());
			}
			if (op != FunctionBase.ArrayFunction)
			{
				operatorStack.Push(op);
			}
		}

		/// <summary>
		/// Collapses operators from the top of the stack while their Kind is at least the given
		/// precedence. Because equal Kinds also reduce, an operator of equal Kind already on the
		/// stack is folded before the new one is pushed, which gives left-to-right grouping. A
		/// FunctionBase that is neither ScalarFunction nor BinaryOperator stops the loop.
		/// </summary>
		private void ReduceOperators(int precedence)
		{
			while (operatorStack.GetCount() > 0 && operatorStack.Peek() is FunctionBase)
			{
				if (((FunctionBase)operatorStack.Peek()).Kind() < precedence)
				{
					break;
				}
				if (operatorStack.Peek() is ScalarFunction)
				{
					ScalarFunction unary = (ScalarFunction)operatorStack.Pop();
					UnaryFunctionNode unaryNode = new UnaryFunctionNode(unary, (FormulaNode)operandStack.Pop());
					operandStack.Push(unaryNode);
				}
				else
				{
					if (!(operatorStack.Peek() is BinaryOperator))
					{
						break;
					}
					BinaryOperator binary = (BinaryOperator)operatorStack.Pop();
					// The right operand is on top, so it is popped before the left; the colon
					// operator builds a RangeNode instead of a BinaryNode.
					FormulaNode right = (FormulaNode)operandStack.Pop();
					FormulaNode left = (FormulaNode)operandStack.Pop();
					BinaryNode binaryNode = binary == BinaryOperator.Colon ? new RangeNode(left, right) : new BinaryNode(binary, left, right);
					operandStack.Push(binaryNode);
				}
			}
		}
	}
}
