/*
 * Parses infix expression text into a tree of Expression nodes and evaluates that tree against an
 * array of string parameters. ParseTokens reads tokens from a Tokenizer, turns argument and
 * constant tokens into leaf nodes, and uses an operator stack ordered by numeric tier codes to
 * join them into UnaryExpression and BinaryExpression nodes. The root operator's code is stored in
 * Precedence. Evaluation is recursive and yields a double or int, or a string when flag bit 1
 * allows string operands. ErrorText is the failure marker that EvaluateText turns into a
 * ConnectorException and that decides whether a result prints as "true"/"false".
 */
using System;
using System.Net;
using System.Web;
using System.Security.Cryptography;
using System.Management;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Runtime.InteropServices;

namespace EltaFen
{
	/// <summary>
	/// Base node type plus the parser. Operator codes are grouped in tiers of ten: code / 10 gives
	/// the binding tier, so 31 to 34 share a tier and bind tighter than 41 and 42.
	/// </summary>
	internal abstract class Expression
	{
		public const string ErrorText = "#Error!";

		public const int LeftParen = 1;

		public const int RightParen = 2;

		/// <summary>
		/// Codes at or below this value (the parentheses) are never applied as operators; codes
		/// above it are.
		/// </summary>
		public const int UnaryLimit = 10;

		public const int Negate = 11;

		public const int Not = 12;

		public const int BitNot = 13;

		/// <summary>
		/// A computed limit equal to this value marks the unary/power tier, which ParseTokens swaps
		/// for UnaryLimit.
		/// </summary>
		public const int PrecedenceBase = 20;

		public const int Power = 21;

		public const int MulGroup = 30;

		public const int Multiply = 31;

		public const int Divide = 32;

		public const int Modulo = 33;

		public const int IntDivide = 34;

		public const int AddGroup = 40;

		public const int Add = 41;

		public const int Subtract = 42;

		public const int CompareGroup = 50;

		public const int LessThan = 51;

		public const int LessOrEqual = 52;

		public const int GreaterOrEqual = 53;

		public const int GreaterThan = 54;

		public const int EqualityGroup = 60;

		public const int Equal = 61;

		public const int NotEqual = 62;

		public const int RegexMatch = 63;

		public const int PatternMatch = 64;

		public const int BitGroup = 70;

		public const int BitAnd = 71;

		public const int XorGroup = 80;

		public const int BitXor = 81;

		public const int OrGroup = 90;

		public const int BitOr = 91;

		public const int LogicGroup = 100;

		public const int LogicAnd = 101;

		public const int LogicOrGroup = 110;

		public const int LogicOr = 111;

		public const int EndGroup = 120;

		/// <summary>
		/// Bottom marker for the operator stack. It is larger than every operator code, so no limit
		/// check in ParseTokens lets it through.
		/// </summary>
		public const int Sentinel = 100000;

		public const int ZeroValue = 0;

		public const int OneValue = 1;

		/// <summary>
		/// Raw token text, set only by ArgumentExpression, which parses it on each evaluation.
		/// </summary>
		internal string Text;

		/// <summary>
		/// Set only by ConstantExpression and returned unchanged as a string, so it never counts as
		/// a number.
		/// </summary>
		internal string Value;

		public abstract int GetOperator();

		protected internal abstract object Evaluate(string[] parameters);

		/// <summary>
		/// Stays -1 except on the root node returned by ParseTokens, where it holds the root
		/// operator's code, or -1 for a lone leaf.
		/// </summary>
		internal int Precedence = -1;

		/// <summary>
		/// Only bit 1 is read: it allows string operands in BinaryExpression and string output in
		/// EvaluateText.
		/// </summary>
		protected internal int Flags = 0;

		protected internal Expression(int flags)
		{
			Flags = flags;
		}

		public static Expression Parse(string text)
		{
			return ParseTokens(text, 0);
		}

		/// <summary>
		/// Returns null for text that StringHelper.EX accepts. Every node built here gets the same
		/// flags, and parse failures surface as ConnectorException.
		/// </summary>
		public static Expression ParseTokens(string text, int flags)
		{
			if (StringHelper.EX(text))
			{
				return null;
			}

			// Code of the most recently applied operator in the ")" and final passes. It ends up
			// being the root's code.
			int lastOperator = -1;
			ValueStack operands = new ValueStack();
			ValueStack operators = new ValueStack();
			operators.W(Sentinel);
			Tokenizer tokenizer = new Tokenizer(text, flags);
			int op = Sentinel;
			// Token type of the previous token, -1 at the start. Together with op it lets
			// GetOperatorIndex tell unary minus from binary minus.
			int previousType = -1;
			try
			{
				string token;
				while (!StringHelper.EX(token = tokenizer.m()))
				{
					switch (tokenizer.v())
					{
						case 2:
							operands.W(new ArgumentExpression(tokenizer.Q(), token, flags));
							break;
						case 3:
							operands.W(new ConstantExpression(tokenizer.Q(), token, flags));
							break;
						case 1:
							// op still holds the previous operator's code (Sentinel at first,
							// RightParen after a ")"), and that value is passed in as context.
							op = GetOperatorIndex(token, previousType, op);
							if (op > UnaryLimit)
							{
								// Examples: Multiply 31 gives (3+1)*10 = 40, so pending codes 11
								// to 39 (unary, power, same tier) are applied first, which makes
								// the tier left-associative. Add 41 gives 50. Power 21 and unary
								// codes 11 to 13 give 20, replaced by 10, so nothing is applied
								// and they stay right-associative.
								int limit = (op / 10 + 1) * 10;
								if (limit == PrecedenceBase)
								{
									limit = UnaryLimit;
								}
								int top;
								// The loop stops at the first code that binds more loosely, at a
								// LeftParen, or at the Sentinel.
								while ((top = PopInt(operators)) < limit && top > UnaryLimit)
								{
									ApplyOperator(operands, top, flags);
								}
								// The code that ended the loop is put back under op. For "1+2*3",
								// Add 41 is not below 40, so it stays and Multiply sits above it,
								// binding first.
								operators.W(top);
								operators.W(op);
							}
							else if (op == LeftParen)
							{
								operators.W(op);
							}
							else if (op == RightParen)
							{
								int top;
								// Applies everything back to the nearest code not above 10. That
								// stopping code, normally the matching LeftParen, is not put back,
								// so the parenthesis is consumed.
								while ((top = PopInt(operators)) > UnaryLimit)
								{
									lastOperator = top;
									ApplyOperator(operands, top, flags);
								}
							}
							break;
						default:
							// Only token types 1 (operator), 2 (argument) and 3 (constant) are
							// accepted.
							throw new ConnectorException(tokenizer.Q(), AttributeEncoder.JoinText<string, string, string>("Unknown token: ", token, ".", '̃', 853));
					}
					previousType = tokenizer.v();
				}

				// This drains all remaining operators down to the Sentinel pushed at the start.
				// This pass and the ")" handling record lastOperator, so the last operator applied,
				// the root of the tree, is the one recorded.
				while ((op = PopInt(operators)) < Sentinel)
				{
					lastOperator = op;
					ApplyOperator(operands, op, flags);
				}
			}
			catch (ConnectorException ex)
			{
				// Errors raised without a position code (-1) are given tokenizer.Q() before
				// rethrowing.
				if (ex.GetErrorCode() == -1)
				{
					ex.SetErrorCode(tokenizer.Q());
				}
				throw;
			}
			catch (System.Exception ex)
			{
				// Any other failure is wrapped so that callers see only ConnectorException.
				throw new ConnectorException(tokenizer.Q(), StringHelper.MT(ex));
			}

			// Parsing must leave a single subtree. When operands.Q() is not 1, for example after
			// two adjacent arguments, the expression is rejected with code -1.
			if (operands.Q() != 1)
			{
				throw new ConnectorException(-1, "Invalid expression");
			}
			Expression result = (Expression)operands.t();
			result.Precedence = lastOperator;
			return result;
		}

		/// <summary>
		/// Evaluates the tree and formats the result. A comparison, logical or Not root gives
		/// "true"/"false", a non-number with flag bit 1 set is formatted as is, and everything else
		/// goes through StringHelper.Ey.
		/// </summary>
		public string EvaluateText(string[] parameters)
		{
			object result = Evaluate(parameters);
			// The error code is GetOperator(), which for inner nodes resolves to the Index of the
			// leftmost leaf.
			if (RSBTemplatePanel.ObjectsEqual<object, object>(result, ErrorText, 548, 584))
			{
				throw new ConnectorException(GetOperator(), SystemHelpers.ConcatValues<object, object, object>("Unable to evaluate the expr. index: ", GetOperator(), ".", 856, 831));
			}
			if (IsFlagSet() && !IsNumber(result))
			{
				return AesCounter.FormatValue<object>(result, 773, 832);
			}

			// When flag bit 1 is clear, a non-number result becomes NaN here before formatting.
			double number = ToDouble(result);
			// Comparison and logical operators produce int 1 or 0, so "1<2" yields 1 with
			// Precedence LessThan and prints "true". Any value above 0 is true.
			bool isBoolean = IsNumber(result) && (Precedence == LessThan || Precedence == LessOrEqual || Precedence == GreaterOrEqual || Precedence == GreaterThan || Precedence == Equal || Precedence == NotEqual || Precedence == LogicAnd || Precedence == LogicOr || Precedence == Not || Precedence == RegexMatch || Precedence == PatternMatch);
			if (isBoolean)
			{
				return number > 0.0 ? "true" : "false";
			}
			return StringHelper.Ey(number);
		}

		protected internal bool IsFlagSet()
		{
			return (Flags & 1) == 1;
		}

		private static int PopInt(ValueStack stack)
		{
			return (int)stack.t();
		}

		/// <summary>
		/// Maps token text to an operator code, or throws ConnectorException with -1 for unknown
		/// text.
		/// </summary>
		private static int GetOperatorIndex(string token, int previousType, int previousOperator)
		{
			if (S3FileService.S3Location.StringEquals<string, string>(token, "(", 663, 749))
			{
				return LeftParen;
			}
			if (S3FileService.S3Location.StringEquals<string, string>(token, ")", 876, 790))
			{
				return RightParen;
			}
			if (S3FileService.S3Location.StringEquals<string, string>(token, "-", 5, 127))
			{
				// Unary and binary minus use the same symbol. The token is Subtract after an
				// argument token (type 2) or after a parenthesis, unless the token right before it
				// is an open parenthesis; otherwise it is Negate.
				return previousType == 2 || previousOperator == RightParen || (previousOperator == LeftParen && previousType != 1) ? Subtract : Negate;
			}
			if (S3FileService.S3Location.StringEquals<string, string>(token, "!", 379, 257))
			{
				return Not;
			}
			if (S3FileService.S3Location.StringEquals<string, string>(token, "~", 789, 879))
			{
				return BitNot;
			}
			if (S3FileService.S3Location.StringEquals<string, string>(token, "**", 871, 797))
			{
				return Power;
			}
			if (S3FileService.S3Location.StringEquals<string, string>(token, "*", 1014, 908))
			{
				return Multiply;
			}
			if (S3FileService.S3Location.StringEquals<string, string>(token, "/", 940, 982))
			{
				return Divide;
			}
			if (S3FileService.S3Location.StringEquals<string, string>(token, "%", 562, 584))
			{
				return Modulo;
			}
			if (S3FileService.S3Location.StringEquals<string, string>(token, "\\", 303, 341))
			{
				return IntDivide;
			}
			if (S3FileService.S3Location.StringEquals<string, string>(token, "+", 740, 670))
			{
				return Add;
			}
			if (S3FileService.S3Location.StringEquals<string, string>(token, "<", LogicOrGroup, PrecedenceBase))
			{
				return LessThan;
			}
			if (S3FileService.S3Location.StringEquals<string, string>(token, "<=", 4, 126))
			{
				return LessOrEqual;
			}
			if (S3FileService.S3Location.StringEquals<string, string>(token, ">=", 592, 554))
			{
				return GreaterOrEqual;
			}
			if (S3FileService.S3Location.StringEquals<string, string>(token, ">", 1017, 899))
			{
				return GreaterThan;
			}
			if (S3FileService.S3Location.StringEquals<string, string>(token, "==", 98, 24))
			{
				return Equal;
			}
			if (S3FileService.S3Location.StringEquals<string, string>(token, "!=", 231, 157))
			{
				return NotEqual;
			}
			if (S3FileService.S3Location.StringEquals<string, string>(token, "=~", 543, 613))
			{
				return RegexMatch;
			}
			if (S3FileService.S3Location.StringEquals<string, string>(token, "=#", 262, 380))
			{
				return PatternMatch;
			}
			if (S3FileService.S3Location.StringEquals<string, string>(token, "&", 859, 801))
			{
				return BitAnd;
			}
			if (token.Equals("^"))
			{
				return BitXor;
			}
			if (token.Equals("|"))
			{
				return BitOr;
			}
			if (token.Equals("&&"))
			{
				return LogicAnd;
			}
			if (token.Equals("||"))
			{
				return LogicOr;
			}
			throw new ConnectorException(-1, "Cannot parse operator: " + token + ".");
		}

		private static string GetOperatorText(int op)
		{
			switch (op)
			{
				case LeftParen:
					return "(";
				case RightParen:
					return ")";
				case Negate:
					return "-";
				case Not:
					return "!";
				case BitNot:
					return "~";
				case Power:
					return "**";
				case Multiply:
					return "*";
				case Divide:
					return "/";
				case Modulo:
					return "%";
				case IntDivide:
					return "\\";
				case Add:
					return "+";
				case Subtract:
					return "-";
				case LessThan:
					return "<";
				case LessOrEqual:
					return "<=";
				case GreaterOrEqual:
					return ">=";
				case GreaterThan:
					return ">";
				case Equal:
					return "==";
				case NotEqual:
					return "!=";
				case RegexMatch:
					return "=~";
				case PatternMatch:
					return "=#";
				case BitAnd:
					return "&";
				case BitXor:
					return "^";
				case BitOr:
					return "|";
				case LogicAnd:
					return "&&";
				case LogicOr:
					return "||";
				default:
					throw new ConnectorException(-1, "Unknown operator index.");
			}
		}

		/// <summary>
		/// Builds one node from the operand subtrees for op, checking operands.Q() before each read
		/// so a missing operand throws instead of failing a cast.
		/// </summary>
		private static void ApplyOperator(ValueStack operands, int op, int flags)
		{
			if (operands.Q() < 1)
			{
				throw new ConnectorException(-1, AttributeEncoder.JoinText<string, string, string>("Missing operands for ", GetOperatorText(op), ".", 'ɍ', 539));
			}
			// The first value read is the right-hand operand, because the left operand was added
			// earlier.
			Expression right = (Expression)operands.t();
			if (op == Negate || op == Not || op == BitNot)
			{
				operands.W(new UnaryExpression(op, right, flags));
			}
			else
			{
				if (operands.Q() < 1)
				{
					throw new ConnectorException(-1, AttributeEncoder.JoinText<string, string, string>("Missing operands for ", GetOperatorText(op), ".", 'Ī', 380));
				}
				Expression left = (Expression)operands.t();
				// BinaryExpression takes right before left, matching the order in which they were
				// read.
				operands.W(new BinaryExpression(op, right, left, flags));
			}
		}

		protected internal static bool IsNumber(object value)
		{
			return value is double || value is int;
		}

		/// <summary>
		/// Any non-numeric value, including ErrorText or a constant's string, gives NaN.
		/// </summary>
		protected internal static double ToDouble(object value)
		{
			if (value is double)
			{
				return (double)value;
			}
			if (value is int)
			{
				return TextConverter.ConvertToDouble<object>(value, 986, 'Ͼ');
			}
			return double.NaN;
		}

		/// <summary>
		/// Converts only when the two chars XOR to 35; otherwise it returns 0.
		/// </summary>
		internal static uint ToUInt<T0>(T0 value, char first, char second)
		{
			return (first ^ second) == 35 ? Convert.ToUInt32((object)value) : 0u;
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct KeyBlob
		{
			internal byte[] Bytes;
		}
	}

	internal sealed class ArgumentExpression : Expression
	{
		internal int Index;

		public ArgumentExpression(int index, string text, int flags) : base(flags)
		{
			Index = index;
			Text = text;
		}

		protected internal override object Evaluate(string[] parameters)
		{
			try
			{
				if (CertificateCodec2.StartsWithText<string, string>(Text, "@p", 913, 927))
				{
					string number = ByteConverter.SubstringFrom(Text, 2) as string;
					// The position is one less than the StringHelper.qj result, so if that result
					// is 1, parameters[0] is read.
					int position = StringHelper.qj(number, -1) - 1;
					if (parameters != null && parameters.Length > 0 && position > -1)
					{
						return StringHelper.qI(parameters[position], 0.0);
					}
				}
				else
				{
					return StringHelper.qI(Text, 0.0);
				}
			}
			catch (System.Exception)
			{
			}
			// Exceptions from the conversion are discarded above so that the error carries only
			// this node's Index and text.
			throw new ConnectorException(Index, AttributeEncoder.JoinText<string, string, string>("Unable to convert the value [", Text, "] to double.", '˰', 678));
		}

		public override int GetOperator()
		{
			return Index;
		}

		internal sealed class RequestState
		{
			internal HttpWebRequest Request;

			internal HttpWebResponse Response;

			internal RequestState()
			{
			}
		}
	}

	internal sealed class ConstantExpression : Expression
	{
		internal int Index;

		public ConstantExpression(int index, string text, int flags) : base(flags)
		{
			Index = index;
			Value = text;
		}

		/// <summary>
		/// Returns a string, so a constant can combine with another value only when flag bit 1 is
		/// set; otherwise BinaryExpression yields ErrorText.
		/// </summary>
		protected internal override object Evaluate(string[] parameters)
		{
			return Value;
		}

		public override int GetOperator()
		{
			return Index;
		}

		internal sealed class FileHolder
		{
			internal DefaultSelectNode Node;

			internal FileHolder()
			{
			}
		}
	}

	internal sealed class UnaryExpression : Expression
	{
		private Expression operand;

		private ExtendedCertificatesAndCertificates.Holder operatorHolder = new ExtendedCertificatesAndCertificates.Holder();

		public UnaryExpression(int op, Expression operand, int flags) : base(flags)
		{
			operatorHolder.Value = op;
			this.operand = operand;
		}

		/// <summary>
		/// A non-numeric operand or an unknown code yields ErrorText.
		/// </summary>
		protected internal override object Evaluate(string[] parameters)
		{
			object value = operand.Evaluate(parameters);
			if (IsNumber(value))
			{
				double number = ToDouble(value);
				switch (operatorHolder.Value)
				{
					case Negate:
						return 0.0 - number;
					case Not:
						// Not returns int 1 for 0, negative or NaN values and 0 for positive ones,
						// so !0.5 gives 0 and !-1 gives 1.
						return number > 0.0 ? 0 : 1;
					case BitNot:
						// The operand is truncated to int before the complement, so ~5.7 gives ~5
						// = -6.
						int bits = (int)number;
						return ~bits;
				}
			}
			return ErrorText;
		}

		/// <summary>
		/// Delegates so that error codes point to a leaf's Index.
		/// </summary>
		public override int GetOperator()
		{
			return operand.GetOperator();
		}
	}

	internal sealed class BinaryExpression : Expression
	{
		private int operatorIndex;

		private Expression rightOperand;

		private CacheElement.CacheHolder leftHolder = new CacheElement.CacheHolder();

		public BinaryExpression(int op, Expression right, Expression left, int flags) : base(flags)
		{
			rightOperand = right;
			leftHolder.W = left;
			operatorIndex = op;
		}

		protected internal override object Evaluate(string[] parameters)
		{
			// The right operand is evaluated before the left; a child's exception stops evaluation
			// of the other side.
			object right = rightOperand.Evaluate(parameters);
			object left = leftHolder.W.Evaluate(parameters);
			if (IsNumber(right) && IsNumber(left))
			{
				return EvaluateNumbers(ToDouble(right), ToDouble(left));
			}
			// With flag bit 1 clear, any non-numeric side, such as a constant, makes the whole
			// node ErrorText.
			if (!IsFlagSet())
			{
				return ErrorText;
			}
			// Numbers are first formatted with StringHelper.Ey so that both sides are compared as
			// text.
			return EvaluateStrings(IsNumber(right) ? StringHelper.Ey(ToDouble(right)) : AesCounter.FormatValue<object>(right, 468, 401), IsNumber(left) ? StringHelper.Ey(ToDouble(left)) : AesCounter.FormatValue<object>(left, 744, 685));
		}

		/// <summary>
		/// Only Add, comparisons, matching and logical operators have a string form; other
		/// operators give ErrorText.
		/// </summary>
		private object EvaluateStrings(string right, string left)
		{
			switch (operatorIndex)
			{
				case Add:
					return EventDispatcher.JoinPair<string, string>(left, right, 608, 548);
				case LessThan:
					// Only the sign of CompareValues matters: for example, LessOrEqual is 1 unless
					// the result is positive.
					return MelmeTro.FeedOps.Save.CompareValues<string, string>(left, right, 92, 'd') < 0 ? 1 : 0;
				case LessOrEqual:
					return MelmeTro.FeedOps.Save.CompareValues<string, string>(left, right, 23, '/') > 0 ? 0 : 1;
				case GreaterOrEqual:
					return MelmeTro.FeedOps.Save.CompareValues<string, string>(left, right, 535, 'ȯ') < 0 ? 0 : 1;
				case GreaterThan:
					return MelmeTro.FeedOps.Save.CompareValues<string, string>(left, right, 649, 'ʱ') > 0 ? 1 : 0;
				case Equal:
					return S3FileService.S3Location.StringEquals<string, string>(left, right, 174, 212) ? 1 : 0;
				case NotEqual:
					return S3FileService.S3Location.StringEquals<string, string>(left, right, 906, 1008) ? 0 : 1;
				case RegexMatch:
					return WildcardMatcher2.MatchCore(left, right) ? 1 : 0;
				case PatternMatch:
					// The right operand is compiled as the regex pattern and the left is the
					// input, so an invalid pattern throws from the Regex constructor.
					return CryptoApiException.IsGroupSuccessful<System.Text.RegularExpressions.Group>(RecordReader.MatchRegex<string, System.Text.RegularExpressions.Regex>(new System.Text.RegularExpressions.Regex(right), left, 404, 450), '̀', '̊') ? 1 : 0;
				case LogicAnd:
					try
					{
						// When StringHelper.qs throws for either side, the result falls back to
						// StringHelper.EX on both sides.
						return !StringHelper.qs(left, false) || !StringHelper.qs(right, false) ? 0 : 1;
					}
					catch (System.Exception)
					{
						return StringHelper.EX(left) || StringHelper.EX(right) ? 0 : 1;
					}
				case LogicOr:
					try
					{
						return !StringHelper.qs(left, false) && !StringHelper.qs(right, false) ? 0 : 1;
					}
					catch (System.Exception)
					{
						return StringHelper.EX(left) && StringHelper.EX(right) ? 0 : 1;
					}
				default:
					return ErrorText;
			}
		}

		/// <summary>
		/// Arguments are passed right first, but every operator computes left op right.
		/// </summary>
		private object EvaluateNumbers(double right, double left)
		{
			switch (operatorIndex)
			{
				case Power:
					return AtomFeedWriter3.ComputePower(left, right, 321, 379);
				case Multiply:
					return left * right;
				case Divide:
					return left / right;
				case Modulo:
					// The C# double remainder takes the sign of the left operand: -7 % 3 gives -1.
					return left % right;
				case IntDivide:
					// Truncates toward zero: 7 \ 2 gives 3 and -7 \ 2 gives -3.
					return (int)(left / right);
				case Add:
					return left + right;
				case Subtract:
					return left - right;
				case LessThan:
					return left < right ? 1 : 0;
				case LessOrEqual:
					return left <= right ? 1 : 0;
				case GreaterOrEqual:
					return left >= right ? 1 : 0;
				case GreaterThan:
					return left > right ? 1 : 0;
				case Equal:
					return left == right ? 1 : 0;
				case NotEqual:
					return left == right ? 0 : 1;
				case BitAnd:
					// Both sides are truncated to int first, so 5.9 & 3 gives 5 & 3 = 1.
					return (int)left & (int)right;
				case BitXor:
					return (int)left ^ (int)right;
				case BitOr:
					return (int)left | (int)right;
				case LogicAnd:
					// Only values above 0 count as true: -1 && 1 gives 0.
					return !(left > 0.0) || !(right > 0.0) ? 0 : 1;
				case LogicOr:
					return !(left > 0.0) && !(right > 0.0) ? 0 : 1;
				default:
					return ErrorText;
			}
		}

		/// <summary>
		/// Follows the left operand down to the leftmost leaf's Index.
		/// </summary>
		public override int GetOperator()
		{
			return leftHolder.W.GetOperator();
		}
	}
}
