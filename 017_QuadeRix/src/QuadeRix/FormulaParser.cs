/*
 * Turns a formula string into an expression tree for the sheet engine using an operator-precedence
 * parse. Tokens from TokenReader go onto an operand stack and an operator list (frame.Primary),
 * and ReduceOperators folds pending operators into unary or binary expression nodes. A bit-flag
 * parseState records what kind of token came last, so misplaced operands, operators, commas and
 * parentheses become parse errors. Cell and range tokens go through ParseSheetQualified, which
 * picks R1C1 or A1 parsing from the engine's InParsePass flag. Each ParseFormula call rebuilds the
 * reader and both stacks, and SetHost supplies an optional logger that also receives every parse
 * error.
 */
using System;
using System.Collections;

namespace QuadeRix
{
	/// <summary>
	/// Keeps all per-formula state in instance fields, so one instance must not run two
	/// ParseFormula calls at the same time.
	/// </summary>
	internal sealed class FormulaParser
	{
		/// <summary>
		/// Bit flags for parseState; the parser combines them, so 9 means start plus inside an
		/// argument list and 10 means operator plus inside an argument list.
		/// </summary>
		private const int StateStart = 1;

		private const int StateOperator = 2;

		private const int StateOperand = 4;

		private const int StateArguments = 8;

		/// <summary>
		/// Holds literals, references and finished subexpressions; after a successful parse exactly
		/// one item remains, and that item is the result.
		/// </summary>
		private ElementList operandStack;

		/// <summary>
		/// Describes the last token read, tested with HasState; 0 only before the first
		/// ParseFormula call.
		/// </summary>
		private int parseState;

		private TokenReader tokenReader;

		/// <summary>
		/// Shared frame: Primary is the operator list (and scratch storage while an array constant
		/// is read), Secondary is the optional logger, Tertiary is the engine.
		/// </summary>
		private TextOrEmptyFunction.FunctionArgs frame = new TextOrEmptyFunction.FunctionArgs();

		public void Reset()
		{
		}

		/// <summary>
		/// When the logger is non-null, ParseFormula writes one start line per call and passes the
		/// logger to every parse error report.
		/// </summary>
		public void SetHost(ILogger logger)
		{
			this.frame.Secondary = logger;
		}

		/// <summary>
		/// The engine is needed for ThrowOnErrors, name, function and sheet lookups, and is handed
		/// to every expression node the parser builds.
		/// </summary>
		public FormulaParser(SheetEngine engine)
		{
			this.parseState = 0;
			this.frame.Tertiary = engine;
		}

		/// <summary>
		/// row and column go into the log line and are subtracted from relative A1 row and column
		/// numbers; a null or empty formula yields null without any error report.
		/// </summary>
		public Expression2 ParseFormula(int row, int column, string formula)
		{
			if (formula == null || EncodeStream.GetStringLength<string>(formula, 756, 707) <= 0)
			{
				return null;
			}
			// Fresh reader and stacks on every call, so nothing left by an earlier or failed parse
			// leaks into this one; parseState 1 lets the first token be an operand or prefix
			// operator.
			this.tokenReader = new TokenReader(formula);
			string token = "";
			this.operandStack = new ElementList();
			this.frame.Primary = new ElementList();
			this.parseState = 1;
			// Inverse of the engine's ThrowOnErrors; every error path returns whatever
			// ThrowParseError gives back for this flag, cast with as, so a non-expression result
			// reaches the caller as null.
			bool suppressErrors = !this.frame.Tertiary.ThrowOnErrors;
			// Log line has the shape "[row, column], Start : formula" followed by CR LF.
			if (this.frame.Secondary != null)
			{
				ILogger logger = this.frame.Secondary;
				object[] parts = new object[7];
				parts[0] = "[";
				parts[1] = row;
				parts[2] = ", ";
				parts[3] = column;
				parts[4] = "], Start : ";
				parts[5] = formula;
				parts[6] = "\r\n";
				logger.Write(MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(parts, 702, '˽'));
			}
			// Main loop: each token is matched against the branches below in order, and a branch
			// either updates the stacks and parseState or returns an error.
			while ((token = this.tokenReader.ReadToken()) != null)
			{
				if (TextHelper2.Matches<string, string>(token, "(", 597, 610))
				{
					// An opening parenthesis right after an operand, as in "1(", is rejected.
					if (this.HasState(4))
					{
						return CellValueConverter.ThrowParseError(suppressErrors, ReportState.UnexpectedOperand, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("Unexpected operand encountered. Offset: ", this.tokenReader.GetPosition(), 615, 618), formula, this.frame.Secondary) as Expression2;
					}
					// Hands BuiltinFunction.Sum and the operator list to CollectState, and resets
					// to start so the group may begin with an operand or prefix operator.
					SessionHandler.CollectState<ArrayList, object>(this.frame.Primary, BuiltinFunction.Sum, 240, 149);
					this.parseState = 1;
				}
				else if (TextHelper2.Matches<string, string>(EnumParser.TrimText<string>(token, 156, 149), "TRUE", 969, 1022) || TextHelper2.Matches<string, string>(EnumParser.TrimText<string>(token, 946, 955), "FALSE", 598, 609))
				{
					BooleanLiteral literal = new BooleanLiteral(TextHelper2.Matches<string, string>(EnumParser.TrimText<string>(token, 805, 812), "TRUE", 499, 452), this.frame.Tertiary);
					SessionHandler.CollectState<ArrayList, object>(this.operandStack, literal, 436, 465);
					this.parseState = 4;
				}
				else if (CellValueConverter.IsQuotedText(token))
				{
					string text = TransferPump.ReplaceText<string, string, string>(EncodingHelper.Substring(token, 1, EncodeStream.GetStringLength<string>(token, 977, 998) - 1), "\"\"", "\"", 'Ͽ', 'ϳ');
					Expression2 literal = new TextLiteral(text, this.frame.Tertiary);
					SessionHandler.CollectState<ArrayList, object>(this.operandStack, literal, 455, 418);
					this.parseState = 4;
				}
				else if (TextHelper2.Matches<string, string>(token, ")", 189, 138))
				{
					// In state 10 (just after a comma inside arguments), ")" means an empty last
					// argument, as in F(1,); Expression2.EvalLock is pushed as that argument's
					// operand.
					if (this.HasState(8) && this.HasState(2))
					{
						SessionHandler.CollectState<ArrayList, object>(this.operandStack, Expression2.EvalLock, 918, 1011);
						this.parseState = 4;
					}
					// An operator with nothing after it inside a group, as in (1+), is an error
					// unless the group belongs to a function.
					if (this.HasState(2) && this.frame.Primary.GetCount() > 0 && !(this.frame.Primary.GetLast() is ScalarFunction))
					{
						return CellValueConverter.ThrowParseError(suppressErrors, ReportState.UnexpectedClosingParen, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("Unexpected closing parenthesis encountered. Offset: ", this.tokenReader.GetPosition(), 645, 648), formula, this.frame.Secondary) as Expression2;
					}
					// Reduces every pending operator whose flags are at least those of
					// BuiltinFunction.Count, so the operands inside the group are complete; Count
					// itself is never pushed.
					this.PushOperator(BuiltinFunction.Count, true);
					// State 1 here means nothing was read since the opening token, so F() gets 0
					// arguments; otherwise the last argument counts as 1.
					int argumentCount = this.HasState(1) ? 0 : 1;
					// Each CommaToken left on top of the operator list is removed and adds one
					// argument; F(a,b,c) with two commas gives 3.
					while (this.frame.Primary.GetCount() > 0 && this.frame.Primary.GetLast() is CommaToken)
					{
						this.frame.Primary.RemoveAtIndex(this.frame.Primary.GetCount() - 1);
						argumentCount++;
					}
					Expression2[] arguments = new Expression2[0];
					if (argumentCount > 0)
					{
						arguments = new Expression2[argumentCount];
						int index = 0;
						// Operands are popped newest first and stored from the back, so
						// arguments[0] is the leftmost; with operands a, b, c and a count of 3, c
						// goes to index 2 and a to index 0.
						while (this.operandStack.GetCount() > 0 && index < argumentCount)
						{
							arguments[argumentCount - index - 1] = (Expression2)this.Pop(this.operandStack);
							index++;
						}
					}
					// Several arguments without a function underneath, as in (1,2), report a
					// missing function name.
					if (argumentCount > 1 && Pop3Connection.CountItems<ArrayList>(this.frame.Primary, 485, 'Ʃ') > 0 && !(this.frame.Primary.GetLast() is ScalarFunction))
					{
						return CellValueConverter.ThrowParseError(suppressErrors, ReportState.MissingFunctionName, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("Missing function name. Offset: ", this.tokenReader.GetPosition(), 27, 22), formula, this.frame.Secondary) as Expression2;
					}
					// A function on top of the operator list receives the collected arguments once
					// the count checks pass.
					if (Pop3Connection.CountItems<ArrayList>(this.frame.Primary, 375, 'Ļ') > 0 && this.frame.Primary.GetLast() is ScalarFunction)
					{
						ScalarFunction function = (ScalarFunction)this.Pop(this.frame.Primary);
						// An argument count above GetMinArgs is reported as too many, and one
						// below GetMaxArgs as missing arguments.
						if (arguments.Length > function.GetMinArgs())
						{
							return CellValueConverter.ThrowParseError(suppressErrors, ReportState.TooManyArguments, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("Too much arguments. Offset: ", this.tokenReader.GetPosition(), 488, 485), formula, this.frame.Secondary) as Expression2;
						}
						if (arguments.Length < function.GetMaxArgs())
						{
							return CellValueConverter.ThrowParseError(suppressErrors, ReportState.MissingArguments, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("Missing arguments. Offset: ", this.tokenReader.GetPosition(), 680, 677), formula, this.frame.Secondary) as Expression2;
						}
						this.operandStack.AddItem(new ListExpression(function, arguments, this.frame.Tertiary));
					}
					else
					{
						// For a plain group the top of the operator list must be an
						// OpeningParenToken and there must be an argument; only arguments[0] is
						// wrapped, so a closer with no matching opener is an error.
						if (this.frame.Primary.GetCount() == 0 || (Pop3Connection.CountItems<ArrayList>(this.frame.Primary, 460, 'ƀ') > 0 && !(this.frame.Primary.GetLast() is OpeningParenToken)) || arguments.Length == 0)
						{
							return CellValueConverter.ThrowParseError(suppressErrors, ReportState.UnexpectedClosingParen, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("Unexpected closing parentheses. Offset: ", this.tokenReader.GetPosition(), 811, 806), formula, this.frame.Secondary) as Expression2;
						}
						this.frame.Primary.RemoveAtIndex(this.frame.Primary.GetCount() - 1);
						this.operandStack.AddItem(new ParenthesizedExpression(arguments[0], this.frame.Tertiary));
					}
					// A closed group or call counts as an operand for the next token.
					this.parseState = 4;
				}
				else if (TextHelper2.Matches<string, string>(token, ",", 959, 904))
				{
					// A comma right after "(" of a call or after another comma marks an empty
					// argument, as in F(,1) or F(1,,2); EvalLock fills that slot and the state
					// becomes operand.
					if (this.HasState(8) && (this.HasState(2) || this.HasState(1)))
					{
						this.operandStack.AddItem(Expression2.EvalLock);
						this.parseState = 4;
					}
					// A comma right after an operator, as in 1+,2, is an error; state 10 never
					// reaches here because the block above has just set the state to 4.
					if (this.HasState(2))
					{
						return CellValueConverter.ThrowParseError(suppressErrors, ReportState.UnexpectedComma, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("Unexpected comma encountered. Offset: ", this.tokenReader.GetPosition(), 472, 469), formula, this.frame.Secondary) as Expression2;
					}
					// Reduces pending operators down to BuiltinFunction.Average's level and pushes
					// it; state 10 lets the next argument start and lets ")" or "," detect an
					// empty slot.
					this.PushOperator(BuiltinFunction.Average, true);
					this.parseState = 10;
				}
				else if (TextHelper2.Matches<string, string>(token, "{", 509, 458))
				{
					if (this.HasState(4))
					{
						return CellValueConverter.ThrowParseError(suppressErrors, ReportState.UnexpectedOperand, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("Unexpected operand encountered. Offset: ", this.tokenReader.GetPosition(), 141, 128), formula, this.frame.Secondary) as Expression2;
					}
					// rows counts finished rows, columns is fixed by the first row, and items
					// counts elements in the current row.
					int rows = 0;
					int columns = 0;
					int items = 0;
					while (true)
					{
						token = this.tokenReader.ReadToken();
						if (token == null)
						{
							return CellValueConverter.ThrowParseError(suppressErrors, ReportState.ArrayConstantError, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("Missing closing bracket for array constant. Offset: ", this.tokenReader.GetPosition(), 292, 297), formula, this.frame.Secondary) as Expression2;
						}
						// An element may start with a token found by the same kind-1 lookup used
						// for prefix operators; when present the value token follows it.
						BuiltinFunction sign = CellValueConverter.FindTokenByKind(token, 1);
						if (sign != null)
						{
							token = this.tokenReader.ReadToken();
							if (token == null)
							{
								return CellValueConverter.ThrowParseError(suppressErrors, ReportState.ArrayConstantError, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("Missing closing bracket for array constant. Offset: ", this.tokenReader.GetPosition(), 568, 565), formula, this.frame.Secondary) as Expression2;
							}
						}
						// Elements may be numbers, quoted text, ExcelError values, TRUE or FALSE;
						// anything else ends the parse with an array-constant error.
						if (CellValueConverter.IsFloatingPointText(token))
						{
							double[] number = new double[1];
							ExcelFormatting.TryParseDouble(token, number);
							// Element values are stored on the operator list and popped back off
							// when the matrix is built below.
							this.frame.Primary.AddItem(number[0]);
						}
						else if (CellValueConverter.IsQuotedText(token))
						{
							this.frame.Primary.AddItem(TransferPump.ReplaceText<string, string, string>(EncodingHelper.Substring(token, 1, EncodeStream.GetStringLength<string>(token, 338, 357) - 1), "\"\"", "\"", 'ΰ', 'μ'));
						}
						else
						{
							ExcelError error = ExcelError.Parse(token);
							if (error != null)
							{
								this.frame.Primary.AddItem(error);
							}
							else if (TextHelper2.Matches<string, string>(EnumParser.TrimText<string>(token, 767, 758), "TRUE", 851, 868))
							{
								this.frame.Primary.AddItem(true);
							}
							else if (TextHelper2.Matches<string, string>(EnumParser.TrimText<string>(token, 942, 935), "FALSE", 645, 690))
							{
								this.frame.Primary.AddItem(false);
							}
							else
							{
								return CellValueConverter.ThrowParseError(suppressErrors, ReportState.ArrayConstantError, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("Invalid token encountered in array constant. Offset: ", this.tokenReader.GetPosition(), 790, 795), formula, this.frame.Secondary) as Expression2;
							}
						}
						// When the leading token is the ComparisonOperator.Equal object, the
						// element just stored must be a number and is replaced by its negation;
						// other leading tokens leave it unchanged.
						if (object.ReferenceEquals(sign, ComparisonOperator.Equal))
						{
							object value = this.Pop(this.frame.Primary);
							if (!(value is double))
							{
								return CellValueConverter.ThrowParseError(suppressErrors, ReportState.ArrayConstantError, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("Invalid token encountered in array constant. Offset: ", this.tokenReader.GetPosition(), 1, 12), formula, this.frame.Secondary) as Expression2;
							}
							double negated = (double)value;
							this.frame.Primary.AddItem(negated * -1.0);
						}
						// After every element a separator must follow; running out of tokens here
						// is an error.
						token = this.tokenReader.ReadToken();
						if (token == null)
						{
							return CellValueConverter.ThrowParseError(suppressErrors, ReportState.ArrayConstantError, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("Invalid token encountered in array constant. Offset: ", this.tokenReader.GetPosition(), 685, 672), formula, this.frame.Secondary) as Expression2;
						}
						if (TextHelper2.Matches<string, string>(token, ",", 101, 82))
						{
							items++;
						}
						else if (TextHelper2.Matches<string, string>(token, ";", 217, 238))
						{
							items++;
							rows++;
							if (columns == 0)
							{
								columns = items;
							}
							else if (items != columns)
							{
								return CellValueConverter.ThrowParseError(suppressErrors, ReportState.InconsistentArrayRows, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("The number of items in the rows of the array constant are not consistent. Offset: ", this.tokenReader.GetPosition(), 718, 707), formula, this.frame.Secondary) as Expression2;
							}
							items = 0;
						}
						else if (TextHelper2.Matches<string, string>(token, "}", 869, 850))
						{
							rows++;
							items++;
							if (columns == 0)
							{
								columns = items;
							}
							else if (items != columns)
							{
								return CellValueConverter.ThrowParseError(suppressErrors, ReportState.InconsistentArrayRows, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("The number of items in the rows of the array constant are not consistent. Offset: ", this.tokenReader.GetPosition(), 670, 659), formula, this.frame.Secondary) as Expression2;
							}
							break;
						}
					}
					// The matrix is filled from the last cell backwards because the operator list
					// returns the newest value first; {1,2;3,4} pops 4 into [1][1] and finally 1
					// into [0][0].
					object[][] values = new object[rows][];
					for (int i = rows - 1; i >= 0; i--)
					{
						values[i] = new object[columns];
						for (int j = columns - 1; j >= 0; j--)
						{
							values[i][j] = this.Pop(this.frame.Primary);
						}
					}
					this.operandStack.AddItem(new ArrayLiteral(values, this.frame.Tertiary));
					this.parseState = 4;
				}
				else if (CellValueConverter.IsFloatingPointText(token))
				{
					if (this.HasState(4))
					{
						return CellValueConverter.ThrowParseError(suppressErrors, ReportState.UnexpectedOperand, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("Unexpected operand encountered. Offset: ", this.tokenReader.GetPosition(), 114, 127), formula, this.frame.Secondary) as Expression2;
					}
					// The parsed value is read from number[0] after TryParseDouble.
					double[] number = new double[1];
					ExcelFormatting.TryParseDouble(token, number);
					this.operandStack.AddItem(new DoubleLiteral(number[0], this.frame.Tertiary));
					this.parseState = 4;
				}
				else
				{
					// Remaining tokens are tried in order: error value, defined name, prefix
					// operator, kind-2 operator, kind-3 operator, cell reference, then function
					// name.
					ExcelError error = ExcelError.Parse(token);
					Expression2 named;
					BuiltinFunction op;
					if (error != null)
					{
						if (this.HasState(4))
						{
							return CellValueConverter.ThrowParseError(suppressErrors, ReportState.UnexpectedOperand, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("Unexpected operand encountered. Offset: ", this.tokenReader.GetPosition(), 432, 445), formula, this.frame.Secondary) as Expression2;
						}
						this.operandStack.AddItem(new ValueLiteral(error, this.frame.Tertiary));
						this.parseState = 4;
					}
					else if (CellValueConverter.IsIdentifier(token) && (named = this.frame.Tertiary.GetNamedValue(token)) != null)
					{
						if (this.HasState(4))
						{
							return CellValueConverter.ThrowParseError(suppressErrors, ReportState.UnexpectedOperand, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("Unexpected operand encountered. Offset: ", this.tokenReader.GetPosition(), 786, 799), formula, this.frame.Secondary) as Expression2;
						}
						this.operandStack.AddItem(named);
						this.parseState = 4;
					}
					else if (!this.HasState(4) && (op = CellValueConverter.FindTokenByKind(token, 1)) != null)
					{
						this.PushOperator(op, false);
						this.parseState = 2;
					}
					else if ((op = CellValueConverter.FindTokenByKind(token, 2)) != null)
					{
						if (!this.HasState(4))
						{
							return CellValueConverter.ThrowParseError(suppressErrors, ReportState.UnexpectedOperator, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("Unexpected operator encountered. Offset: ", this.tokenReader.GetPosition(), 779, 774), formula, this.frame.Secondary) as Expression2;
						}
						this.PushOperator(op, true);
						this.parseState = 4;
					}
					else if ((op = CellValueConverter.FindTokenByKind(token, 3)) != null)
					{
						if (!this.HasState(4))
						{
							return CellValueConverter.ThrowParseError(suppressErrors, ReportState.UnexpectedOperator, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("Unexpected operator encountered. Offset: ", this.tokenReader.GetPosition(), 903, 906), formula, this.frame.Secondary) as Expression2;
						}
						this.PushOperator(op, true);
						this.parseState = 2;
					}
					else
					{
						// The current row and column are passed as offsets for relative A1
						// references.
						Expression2 reference = this.ParseSheetQualified(token, row, column);
						if (reference != null)
						{
							if (this.HasState(4))
							{
								return CellValueConverter.ThrowParseError(suppressErrors, ReportState.UnexpectedOperand, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("Unexpected operand encountered. Offset: ", this.tokenReader.GetPosition(), 580, 585), formula, this.frame.Secondary) as Expression2;
							}
							this.operandStack.AddItem(reference);
							this.parseState = 4;
						}
						else
						{
							// Function names are looked up through the engine's GetErrorLog().H;
							// only a name immediately followed by "(" is accepted.
							ScalarFunction function = this.frame.Tertiary.GetErrorLog().H(token);
							if (function != null)
							{
								if (this.HasState(4))
								{
									return CellValueConverter.ThrowParseError(suppressErrors, ReportState.UnexpectedOperand, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("Unexpected operand encountered. Offset: ", this.tokenReader.GetPosition(), 138, 135), formula, this.frame.Secondary) as Expression2;
								}
								string next = this.tokenReader.ReadToken();
								if (TextHelper2.Matches<string, string>("(", next, 266, 317))
								{
									this.frame.Primary.AddItem(function);
									// State 9 means start plus inside arguments, so ")" right away
									// gives zero arguments and "," right away marks an empty first
									// argument.
									this.parseState = 9;
									continue;
								}
								// Without "(" the reader is reset with ResetLength and control
								// falls through to the unexpected-token error below.
								this.tokenReader.ResetLength();
								this.parseState = 4;
							}
							return CellValueConverter.ThrowParseError(suppressErrors, ReportState.UnexpectedOperator, string.Concat("Unexpected token encountered. Offset: ", this.tokenReader.GetPosition()), formula, this.frame.Secondary) as Expression2;
						}
					}
				}
			}
			// Input ending on an operator, as in 1+, is rejected.
			if (this.HasState(2))
			{
				return CellValueConverter.ThrowParseError(suppressErrors, ReportState.UnexpectedOperator, string.Concat("Unexpected operator encountered. Offset: ", this.tokenReader.GetPosition()), formula, this.frame.Secondary) as Expression2;
			}
			// Precedence 0 reduces every remaining operator whose flags are not negative.
			this.ReduceOperators(0);
			// Anything still on the operator list, for example the entry from an unmatched "(", is
			// an error.
			if (this.frame.Primary.Count > 0)
			{
				return CellValueConverter.ThrowParseError(suppressErrors, ReportState.UnexpectedOperator, string.Concat("Unexpected operator encountered. Offset: ", this.tokenReader.GetPosition()), formula, this.frame.Secondary) as Expression2;
			}
			if (this.operandStack.Count > 1)
			{
				return CellValueConverter.ThrowParseError(suppressErrors, ReportState.UnexpectedOperand, string.Concat("Unexpected operand encountered. Offset: ", this.tokenReader.GetPosition()), formula, this.frame.Secondary) as Expression2;
			}
			// A single remaining operand is the finished expression; an empty stack reports an
			// unrecognized formula.
			if (this.operandStack.Count > 0)
			{
				return (Expression2)this.Pop(this.operandStack);
			}
			return CellValueConverter.ThrowParseError(suppressErrors, ReportState.UnrecognizedFormula, "Unrecognized formula.", formula, this.frame.Secondary) as Expression2;
		}

		/// <summary>
		/// Parses an optional sheet prefix, then $col$row in A1 form; allowPartial lets a missing
		/// row or column become NumericOperand.Unset for range endpoints. Example "B3" at offsets
		/// 5, 1: row 3-1-5 = -3 relative, column index minus 1 relative.
		/// </summary>
		private Expression2 ParseA1Reference(string reference, int rowOffset, int columnOffset, bool allowPartial)
		{
			if (EncodeStream.GetStringLength<string>(reference, 271, 312) <= 0)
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
			int rowIndex = -1;
			int columnIndex = -1;
			int start = -1;
			int position = 0;
			string sheet = null;
			// The sheet part is everything before the first "!"; "Sheet1!" leaves an empty
			// reference and returns null.
			if ((position = SocketSupport.IndexOfChar<string>(reference, '!', 88, 30)) > -1)
			{
				sheet = EncodingHelper.Substring(reference, 0, position);
				reference = ((position + 1 < EncodeStream.GetStringLength<string>(reference, 137, 190)) ? EncodingHelper.SubstringFrom(reference, position + 1) : "");
			}
			if (EncodeStream.GetStringLength<string>(reference, 835, 884) <= 0)
			{
				return null;
			}
			position = 0;
			reference = EnumParser.TrimText<string>(reference, 312, 305);
			// A leading "$" marks the column as absolute.
			if (DotStuffedReader.CharAt<string>(reference, 0, 'ʿ', 687) == '$')
			{
				position++;
				absolute = true;
			}
			if (position < EncodeStream.GetStringLength<string>(reference, 459, 508) && CellValueConverter.IsLetterChar(DotStuffedReader.CharAt<string>(reference, position, '̺', 810)))
			{
				start = position;
				// The column is relative only when no "$" came before its letters.
				columnRelative = (position == 0);
				hasColumn = true;
				position++;
				while (position < EncodeStream.GetStringLength<string>(reference, 301, 282) && CellValueConverter.IsLetterChar(DotStuffedReader.CharAt<string>(reference, position, 'ö', 230)))
				{
					position++;
				}
				columnText = EncodingHelper.Substring(reference, start, position);
				// Cleared so that the "$" check before the row number applies to the row alone.
				absolute = false;
			}
			// More than three column letters is not a reference, so a name such as ABCD1 is not
			// taken as a cell.
			if (columnText != null && EncodeStream.GetStringLength<string>(columnText, 161, 150) > 3)
			{
				return null;
			}
			if (position < EncodeStream.GetStringLength<string>(reference, 515, 564) && DotStuffedReader.CharAt<string>(reference, position, 'Û', 203) == '$')
			{
				// A second "$" with nothing between, as in "$$1", is rejected.
				if (absolute)
				{
					return null;
				}
				position++;
				absolute = true;
			}
			if (position < EncodeStream.GetStringLength<string>(reference, 171, 156) && CellValueConverter.IsDigitChar(DotStuffedReader.CharAt<string>(reference, position, 'ȟ', 527)))
			{
				start = position;
				position++;
				hasRow = true;
				// In "$B$3" the row is absolute; in "$B3" and "B3" it is relative.
				rowRelative = !absolute;
				while (position < EncodeStream.GetStringLength<string>(reference, 567, 512) && CellValueConverter.IsDigitChar(DotStuffedReader.CharAt<string>(reference, position, 'z', 106)))
				{
					position++;
				}
				rowText = EncodingHelper.Substring(reference, start, position);
			}
			// Every character must be consumed; "A1B" or "A1 2" return null.
			if (position != EncodeStream.GetStringLength<string>(reference, 636, 587))
			{
				return null;
			}
			NumericOperand rowOperand;
			NumericOperand columnOperand;
			if (hasRow)
			{
				// Row numbers are 1-based in text, so "3" becomes 2, and relative rows are stored
				// as offsets from rowOffset.
				rowIndex = NumberParser.ParseIntValue<string>(rowText, 837, 788) - 1;
				if (rowRelative)
				{
					rowIndex -= rowOffset;
				}
				rowOperand = new NumericOperand(rowIndex, rowRelative);
			}
			else if (allowPartial)
			{
				rowOperand = NumericOperand.Unset;
			}
			else
			{
				return null;
			}
			if (hasColumn)
			{
				// Column letters are converted by ColumnLettersToIndex; relative columns are
				// stored as offsets from columnOffset.
				columnIndex = CellValueConverter.ColumnLettersToIndex(columnText);
				if (columnRelative)
				{
					columnIndex -= columnOffset;
				}
				columnOperand = new NumericOperand(columnIndex, columnRelative);
			}
			else if (allowPartial)
			{
				columnOperand = NumericOperand.Unset;
			}
			else
			{
				return null;
			}
			int sheetIndex = -1;
			if (sheet != null)
			{
				if (EncodeStream.GetStringLength<string>(sheet, 944, 903) <= 0)
				{
					return null;
				}
				// Quotes around a sheet name are removed before lookup, so 'My Sheet' is looked up
				// as My Sheet.
				if (sheet.StartsWith("'") && sheet.EndsWith("'"))
				{
					sheet = EncodingHelper.Substring(sheet, 1, sheet.Length - 1);
				}
				sheetIndex = this.frame.Tertiary.CellTypes.S(sheet);
				// An unknown sheet yields a ValueLiteral holding ExcelError.Reference instead of
				// null, so the formula still parses.
				if (sheetIndex == -1)
				{
					return new ValueLiteral(ExcelError.Reference, this.frame.Tertiary);
				}
			}
			// sheetIndex stays -1 when the text had no sheet prefix.
			return new CellReference(rowOperand, columnOperand, sheetIndex, this.frame.Tertiary);
		}

		/// <summary>
		/// R1C1 parse: "R[-2]C3" gives a row offset of -2 (bracketed, relative) and absolute column
		/// 2 (unbracketed, 1-based 3 minus 1).
		/// </summary>
		private Expression2 ParseR1C1Reference(string reference, bool allowPartial)
		{
			if (EncodeStream.GetStringLength<string>(reference, 157, 170) <= 0)
			{
				return null;
			}
			bool rowBracketed = false;
			bool columnBracketed = false;
			bool hasColumn = false;
			bool hasRow = false;
			bool inBracket = false;
			string columnText = null;
			string rowText = null;
			int rowIndex = -1;
			int columnIndex = -1;
			int start = -1;
			int position = 0;
			string sheet = null;
			if ((position = SocketSupport.IndexOfChar<string>(reference, '!', 802, 868)) > -1)
			{
				sheet = EncodingHelper.Substring(reference, 0, position);
				reference = ((position + 1 < EncodeStream.GetStringLength<string>(reference, 831, 776)) ? EncodingHelper.SubstringFrom(reference, position + 1) : "");
			}
			if (EncodeStream.GetStringLength<string>(reference, 825, 782) <= 0)
			{
				return null;
			}
			position = 0;
			reference = EnumParser.TrimText<string>(reference, 686, 679);
			// Row part: optional "[", an optional sign only inside brackets, then digits; rowText
			// excludes the brackets.
			if (DotStuffedReader.CharAt<string>(reference, 0, 'ȁ', 529) == 'R')
			{
				position++;
				hasRow = true;
				start = position;
				if (position < EncodeStream.GetStringLength<string>(reference, 694, 641) && DotStuffedReader.CharAt<string>(reference, position, 'ʐ', 640) == '[')
				{
					position++;
					start = position;
					rowBracketed = true;
					inBracket = true;
					if (position < EncodeStream.GetStringLength<string>(reference, 175, 152) && (DotStuffedReader.CharAt<string>(reference, position, 'Ȣ', 562) == '+' || DotStuffedReader.CharAt<string>(reference, position, 'ʫ', 699) == '-'))
					{
						position++;
					}
				}
				if (position < EncodeStream.GetStringLength<string>(reference, 776, 831) && CellValueConverter.IsDigitChar(DotStuffedReader.CharAt<string>(reference, position, '̨', 824)))
				{
					position++;
					while (position < EncodeStream.GetStringLength<string>(reference, 491, 476) && CellValueConverter.IsDigitChar(DotStuffedReader.CharAt<string>(reference, position, 'Ʉ', 596)))
					{
						position++;
					}
				}
				rowText = EncodingHelper.Substring(reference, start, position);
				if (position < EncodeStream.GetStringLength<string>(reference, 846, 889) && DotStuffedReader.CharAt<string>(reference, position, 'Ǽ', 492) == ']' && inBracket)
				{
					position++;
					inBracket = false;
				}
			}
			// Column part mirrors the row part; "[" is accepted only while no row bracket is still
			// open.
			if (position < reference.Length && DotStuffedReader.CharAt<string>(reference, position, 'ϗ', 967) == 'C')
			{
				position++;
				hasColumn = true;
				start = position;
				if (position < EncodeStream.GetStringLength<string>(reference, 730, 749) && DotStuffedReader.CharAt<string>(reference, position, 'Ϡ', 1008) == '[' && !inBracket)
				{
					position++;
					start = position;
					inBracket = true;
					columnBracketed = true;
					if (position < EncodeStream.GetStringLength<string>(reference, 666, 685) && (DotStuffedReader.CharAt<string>(reference, position, 'Ɵ', 399) == '+' || DotStuffedReader.CharAt<string>(reference, position, 'ƕ', 389) == '-'))
					{
						position++;
					}
				}
				if (position < EncodeStream.GetStringLength<string>(reference, 623, 600) && CellValueConverter.IsDigitChar(DotStuffedReader.CharAt<string>(reference, position, 'Ǳ', 481)))
				{
					position++;
					while (position < EncodeStream.GetStringLength<string>(reference, 636, 587) && CellValueConverter.IsDigitChar(DotStuffedReader.CharAt<string>(reference, position, 'â', 242)))
					{
						position++;
					}
				}
				columnText = EncodingHelper.Substring(reference, start, position);
				if (position < EncodeStream.GetStringLength<string>(reference, 627, 580) && DotStuffedReader.CharAt<string>(reference, position, 'ō', 349) == ']' && inBracket)
				{
					position++;
					inBracket = false;
				}
			}
			// Trailing characters make the text not a reference.
			if (position != EncodeStream.GetStringLength<string>(reference, 408, 431))
			{
				return null;
			}
			NumericOperand rowOperand;
			NumericOperand columnOperand;
			if (hasRow)
			{
				// Bare "R" means offset 0, that is the formula's own row; "R[]" is rejected.
				if (TextHelper2.Matches<string, string>(rowText, "", 651, 700))
				{
					if (rowBracketed)
					{
						return null;
					}
					rowOperand = new NumericOperand(0, true);
				}
				else
				{
					// Bracketed numbers are kept as signed offsets; unbracketed ones are 1-based
					// absolute and lose 1.
					rowIndex = NumberParser.ParseIntValue<string>(rowText, 269, 348);
					if (!rowBracketed)
					{
						rowIndex--;
					}
					rowOperand = new NumericOperand(rowIndex, rowBracketed);
				}
			}
			else if (allowPartial)
			{
				rowOperand = NumericOperand.Unset;
			}
			else
			{
				return null;
			}
			if (hasColumn)
			{
				if (TextHelper2.Matches<string, string>(columnText, "", 772, 819))
				{
					if (columnBracketed)
					{
						return null;
					}
					columnOperand = new NumericOperand(0, true);
				}
				else
				{
					// int.Parse throws when the digit run does not fit in an int.
					columnIndex = int.Parse(columnText);
					if (!columnBracketed)
					{
						columnIndex--;
					}
					columnOperand = new NumericOperand(columnIndex, columnBracketed);
				}
			}
			else if (allowPartial)
			{
				columnOperand = NumericOperand.Unset;
			}
			else
			{
				return null;
			}
			// Sheet prefix handling matches ParseA1Reference: quotes stripped, unknown sheet gives
			// an ExcelError.Reference literal.
			int sheetIndex = -1;
			if (sheet != null)
			{
				if (sheet.Length <= 0)
				{
					return null;
				}
				if (sheet.StartsWith("'") && sheet.EndsWith("'"))
				{
					sheet = EncodingHelper.Substring(sheet, 1, sheet.Length - 1);
				}
				sheetIndex = this.frame.Tertiary.CellTypes.S(sheet);
				if (sheetIndex == -1)
				{
					return new ValueLiteral(ExcelError.Reference, this.frame.Tertiary);
				}
			}
			return new CellReference(rowOperand, columnOperand, sheetIndex, this.frame.Tertiary);
		}

		/// <summary>
		/// Parses a single reference or a range "left:right"; returns null when the text is
		/// neither, so ParseFormula goes on to try function names.
		/// </summary>
		internal Expression2 ParseSheetQualified(string text, int rowOffset, int columnOffset)
		{
			if (EncodeStream.GetStringLength<string>(text, 215, 224) <= 0)
			{
				return null;
			}
			int colon = SocketSupport.IndexOfChar<string>(text, ':', 109, 43);
			if (colon == -1)
			{
				// InParsePass selects R1C1 syntax; otherwise A1 with the given offsets.
				return this.frame.Tertiary.InParsePass ? this.ParseR1C1Reference(text, false) : this.ParseA1Reference(text, rowOffset, columnOffset, false);
			}
			// Splits at the first colon; both sides are trimmed and must be non-empty.
			string left = EnumParser.TrimText<string>(EncodingHelper.Substring(text, 0, colon), 487, 493);
			string right = EnumParser.TrimText<string>(EncodingHelper.SubstringFrom(text, colon + 1), 275, 281);
			if (EncodeStream.GetStringLength<string>(left, 336, 359) <= 0 || EncodeStream.GetStringLength<string>(right, 156, 171) <= 0)
			{
				return null;
			}
			// Endpoints may be partial, as in "A:C" or "1:3"; an identifier that is not a
			// reference falls back to the engine's named values.
			Expression2 start = this.frame.Tertiary.InParsePass ? this.ParseR1C1Reference(left, true) : this.ParseA1Reference(left, rowOffset, columnOffset, true);
			if (start == null && CellValueConverter.IsIdentifier(left))
			{
				start = this.frame.Tertiary.GetNamedValue(left);
			}
			Expression2 end = this.frame.Tertiary.InParsePass ? this.ParseR1C1Reference(right, true) : this.ParseA1Reference(right, rowOffset, columnOffset, true);
			if (end == null && CellValueConverter.IsIdentifier(right))
			{
				end = this.frame.Tertiary.GetNamedValue(right);
			}
			if (start == null || end == null)
			{
				return null;
			}
			// An error literal from either side, such as an unknown sheet, becomes the whole
			// result.
			if (start is ValueLiteral)
			{
				return start;
			}
			if (end is ValueLiteral)
			{
				return end;
			}
			if (start is CellReference && end is CellReference)
			{
				CellReference first = (CellReference)start;
				CellReference last = (CellReference)end;
				// Both endpoints may name a sheet only if it is the same one; otherwise the range
				// yields an ExcelError.Value literal.
				if (!(first.GetSheet() == -1 || last.GetSheet() == -1 || first.GetSheet() == last.GetSheet()))
				{
					return new ValueLiteral(ExcelError.Value, this.frame.Tertiary);
				}
				NumericOperand firstRow = (NumericOperand)first.FirstAxis();
				NumericOperand firstColumn = (NumericOperand)first.SecondAxis();
				NumericOperand lastRow = (NumericOperand)last.FirstAxis();
				NumericOperand lastColumn = (NumericOperand)last.SecondAxis();
				// NumericOperand.AreSame must hold for the two rows and for the two columns,
				// otherwise the text is not treated as a range.
				if (!NumericOperand.AreSame(firstRow, lastRow) || !NumericOperand.AreSame(firstColumn, lastColumn))
				{
					return null;
				}
			}
			// Named-value endpoints skip the checks above and go straight into the RangeOperator.
			return new RangeOperator(start, end, this.frame.Tertiary);
		}

		/// <summary>
		/// True when any of the given bits is set; with state 10, HasState(2) is true and
		/// HasState(4) is false.
		/// </summary>
		private bool HasState(int flags)
		{
			return (this.parseState & flags) != 0;
		}

		/// <summary>
		/// reduce is false only for prefix operators, which must wait for their operand.
		/// </summary>
		private void PushOperator(BuiltinFunction op, bool reduce)
		{
			if (reduce)
			{
				this.ReduceOperators(op.GetFlags());
			}
			// Count serves only to trigger reduction when a group closes and is never stored.
			if (op != BuiltinFunction.Count)
			{
				this.frame.Primary.AddItem(op);
			}
		}

		/// <summary>
		/// Folds operators from the top of the list while their flags are at least precedence,
		/// stopping at the first non-operator entry such as a function or group marker.
		/// </summary>
		private void ReduceOperators(int precedence)
		{
			while (Pop3Connection.CountItems<ArrayList>(this.frame.Primary, 815, 'ͣ') > 0 && this.frame.Primary.GetLast() is BuiltinFunction && ((BuiltinFunction)this.frame.Primary.GetLast()).GetFlags() >= precedence)
			{
				// ComparisonOperator entries are built as one-operand calls on the latest operand.
				if (this.frame.Primary.GetLast() is ComparisonOperator)
				{
					ComparisonOperator unary = (ComparisonOperator)this.Pop(this.frame.Primary);
					CallExpression call = new CallExpression(unary, (Expression2)this.Pop(this.operandStack), this.frame.Tertiary);
					this.operandStack.AddItem(call);
				}
				else if (this.frame.Primary.GetLast() is BinaryOperator)
				{
					// The right operand is newest, so it is popped before the left one.
					BinaryOperator binary = (BinaryOperator)this.Pop(this.frame.Primary);
					Expression2 right = (Expression2)this.Pop(this.operandStack);
					Expression2 left = (Expression2)this.Pop(this.operandStack);
					BinaryExpression expression = new BinaryExpression(binary, left, right, this.frame.Tertiary);
					this.operandStack.AddItem(expression);
				}
				else
				{
					break;
				}
			}
		}

		/// <summary>
		/// Removes and returns the last item, or null when the list is empty.
		/// </summary>
		private object Pop(ElementList list)
		{
			object result = null;
			if (list.GetCount() > 0)
			{
				result = list.GetLast();
				list.RemoveAtIndex(list.GetCount() - 1);
			}
			return result;
		}

		/// <summary>
		/// Plain holder with a source, a position, two long values and a context; it has no
		/// behaviour of its own.
		/// </summary>
		internal sealed class ParseCursor
		{
			internal StreamWrapper source;

			internal int position;

			internal long firstValue;

			internal long secondValue;

			internal MimeMessage context;
		}
	}
}
