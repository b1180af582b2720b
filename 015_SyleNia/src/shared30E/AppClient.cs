using System;
using System.Collections;
using System.Data.Common;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

using nsoftware.Sys.Internal.Public;

namespace shared30E
{
    /// <summary>
    /// Converts a literal or a positional parameter (@pN) to a double
    /// </summary>
    internal sealed class ToDoubleFunction : FunctionBase
    {
        /// <summary>
        /// Source text as given at construction; it is both what gets resolved and what the failure
        /// message reports.
        /// </summary>
        private String _text;
        /// <summary>
        /// Position returned by GetIndex and carried in the CodedException thrown when resolving
        /// fails.
        /// </summary>
        internal int Index;
        public ToDoubleFunction(int index, String text, int priority) : base(priority)
        {
            Index = index;
            _text = text;
        }

        /// <summary>
        /// Every path that does not return, including an exception from any call inside the try,
        /// reaches the CodedException at the end; the catch discards the original exception.
        /// </summary>
        protected internal override object Evaluate(String[] list)
        {
            try
            {
                if (TextChecker.k<string, string>(_text, "@p", 237, 'è'))
                {
                    string number = StringSlicer.Sw(_text, 2);
                    // The number is taken as one-based: if ValueUtils.be returns 3, position is 2
                    // and list[2] is read, while a result of 0 or -1 gives -1 or -2, which the
                    // check below rejects.
                    int position = ValueUtils.be(number, -1) - 1;
                    // A null or empty list skips straight to the CodedException, and a position
                    // past the end makes list[position] throw IndexOutOfRangeException, which the
                    // catch turns into the same CodedException.
                    if (list != null && list.Length > 0 && position > -1)
                    {
                        return ValueUtils.bf(list[position], 0d);
                    }
                }
                else
                {
                    return ValueUtils.bf(_text, 0d);
                }
            }
            catch (Exception)
            {
            }

            throw new CodedException(Index, MessageFormatter.h<string, string, string>("Unable to convert the value [", _text, "] to double.", 186, 165));
        }

        public override int GetIndex()
        {
            return Index;
        }

        /// <summary>
        /// The cast goes through object to string, so any T0 other than string throws
        /// InvalidCastException before File.OpenRead runs; the returned stream is the caller's to
        /// dispose.
        /// </summary>
        internal static FileStream OpenFileStream<T0>(T0 path, int key1, int key2) where T0 : class
        {
            return File.OpenRead((string)(object)path);
        }

        internal static IntPtr GetCertificateChain(IntPtr handle, short key1, int key2)
        {
            return CertMgrLib.GetChainContext(handle);
        }

        internal static AssemblyName GetAssemblyName<T0>(T0 assembly, int key1, short key2) where T0 : Assembly
        {
            return assembly.GetName();
        }

        /// <summary>
        /// Hashtable.Values is a live view of the table, not a copy, so later changes to the table
        /// show through it.
        /// </summary>
        internal static ICollection GetValues<T0>(T0 table, short key1, short key2) where T0 : Hashtable
        {
            return table.Values;
        }
    }

    /// <summary>
    /// String literal
    /// </summary>
    internal sealed class StringFunction : FunctionBase
    {
        internal int Position;
        /// <summary>
        /// j receives the constructor's value and Evaluate hands it back as is.
        /// </summary>
        private Sa.ValueHolder _newData = new Sa.ValueHolder();
        public StringFunction(int position, string value, int priority) : base(priority)
        {
            Position = position;
            _newData.j = value;
        }

        /// <summary>
        /// The list is ignored, so the same value comes back on every evaluation whatever the
        /// parameters.
        /// </summary>
        protected internal override object Evaluate(string[] list)
        {
            object value = _newData.j;
            return value;
        }

        public override int GetIndex()
        {
            return Position;
        }

        internal static IEnumerator GetControlEnumerator<T0>(T0 controls, short key1, short key2) where T0 : System.Web.UI.ControlCollection
        {
            return controls.GetEnumerator();
        }

        /// <summary>
        /// Holds one SourceNode and one TargetNode as plain fields; nothing in this class fills
        /// them.
        /// </summary>
        internal sealed class ArgumentPair
        {
            internal SourceNode Source;
            internal TargetNode Target;
            internal ArgumentPair()
            {
            }
        }
    }

    /// <summary>
    /// Arithmetic, comparison, logical and text operation on two operands
    /// </summary>
    internal sealed class BinaryOperation : FunctionBase
    {
        /// <summary>
        /// Code selecting the operation; both switches use the same values, but the text switch
        /// handles only 41, 51 to 54, 61 to 64, 101 and 111.
        /// </summary>
        private int _operator;
        private ZD.OperandHolder _left = new ZD.OperandHolder();
        /// <summary>
        /// Arguments come right first, then left; right goes to the inherited V and left into
        /// _left.w, and Evaluate calls both without a null check, so both must be set.
        /// </summary>
        public BinaryOperation(int op, FunctionBase right, FunctionBase left, int priority) : base(priority)
        {
            V = right;
            _left.w = left;
            _operator = op;
        }

        protected internal override object Evaluate(string[] list)
        {
            // Right is evaluated before left, so any side effects of the children happen in that
            // order.
            object right = V.Evaluate(list);
            object left = _left.w.Evaluate(list);
            object result;
            if (FunctionBase.s(right) && FunctionBase.s(left))
            {
                result = CalculateNumbers(FunctionBase.p(right), FunctionBase.p(left));
            }
            else if (!this.s())
            {
                result = "#Error!";
            }
            else
            {
                // Operands that pass FunctionBase.s are turned back into text through
                // ValueUtils.WO, so CalculateText always receives two strings even when only one
                // operand is non-numeric.
                result = CalculateText(
                    FunctionBase.s(right) ? ValueUtils.WO(FunctionBase.p(right)) : ObjectFormatter.y<object>(right, 296, 'ŏ'),
                    FunctionBase.s(left) ? ValueUtils.WO(FunctionBase.p(left)) : ObjectFormatter.y<object>(left, 94, '9'));
            }

            return result;
        }

        /// <summary>
        /// Arithmetic codes 21, 31 to 34 and 42 and bitwise codes 71, 81 and 91 have no case here,
        /// so with a non-numeric operand they fall to the default and give "#Error!".
        /// </summary>
        private object CalculateText(string right, string left)
        {
            object result;
            switch (_operator)
            {
                case 41:
                    result = StringAppender.k<string, string>(left, right, 938, 913);
                    break;
                case 51:
                    // The sign tests for 51 to 54 follow the numeric operators: 1 when comparing
                    // left to right gives a negative result, a result that is not positive, one
                    // that is not negative, and a positive one, respectively.
                    result = NumericComparer.L<string, string>(left, right, 'ǩ', 'ƶ') < 0 ? 1 : 0;
                    break;
                case 52:
                    result = NumericComparer.L<string, string>(left, right, '\u000B', 'T') > 0 ? 0 : 1;
                    break;
                case 53:
                    result = NumericComparer.L<string, string>(left, right, '5', 'j') < 0 ? 0 : 1;
                    break;
                case 54:
                    result = NumericComparer.L<string, string>(left, right, '˫', 'ʴ') > 0 ? 1 : 0;
                    break;
                case 61:
                    result = ValueMatcher.y<string, string>(left, right, 464, 'Ɛ') ? 1 : 0;
                    break;
                case 62:
                    result = ValueMatcher.y<string, string>(left, right, 371, 'ĳ') ? 0 : 1;
                    break;
                case 63:
                    result = PatternMatcher.x(left, right) ? 1 : 0;
                    break;
                case 64:
                    // A new Regex is built from right on every evaluation; an invalid pattern
                    // makes the Regex constructor throw ArgumentException, which this method does
                    // not catch.
                    result = MatchChecker.S<Group>(RegexFactory.b<string, Regex>(new Regex(right), left, 476, 'Ƒ'), 103, 11) ? 1 : 0;
                    break;
                case 101:
                    try
                    {
                        // Because of &&, right reaches ValueUtils.bv only when left gave true; if
                        // either call throws, the catch yields 0 when ValueUtils.Wk holds for
                        // either side and 1 otherwise.
                        result = ValueUtils.bv(left, false) && ValueUtils.bv(right, false) ? 1 : 0;
                    }
                    catch (Exception)
                    {
                        result = ValueUtils.Wk(left) || ValueUtils.Wk(right) ? 0 : 1;
                    }
                    break;
                case 111:
                    try
                    {
                        // If ValueUtils.bv throws here, the catch yields 0 only when ValueUtils.Wk
                        // holds for both operands; one side passing it still gives 1.
                        result = ValueUtils.bv(left, false) || ValueUtils.bv(right, false) ? 1 : 0;
                    }
                    catch (Exception)
                    {
                        result = ValueUtils.Wk(left) && ValueUtils.Wk(right) ? 0 : 1;
                    }
                    break;
                default:
                    result = "#Error!";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Comparison and logical codes return the int 1 or 0 and arithmetic codes return a double;
        /// bitwise codes cast both operands to int first, dropping any fraction, so 5.9 &amp; 3
        /// becomes 5 &amp; 3 = 1.
        /// </summary>
        private object CalculateNumbers(double right, double left)
        {
            switch (_operator)
            {
                case 21:
                    return IntegerMath.L(left, right, 'ƭ', 'ǩ');
                case 31:
                    return left * right;
                case 32:
                    return left / right;
                case 33:
                    // The remainder keeps the sign of left, as C# % does for doubles: -7 % 2 is
                    // -1.
                    return left % right;
                case 34:
                    // The int cast truncates the quotient toward zero: 7 / 2 gives 3 and -7 / 2
                    // gives -3.
                    return (int)(left / right);
                case 41:
                    return left + right;
                case 42:
                    return left - right;
                case 51:
                    return left < right ? 1 : 0;
                case 52:
                    return left <= right ? 1 : 0;
                case 53:
                    return left >= right ? 1 : 0;
                case 54:
                    return left > right ? 1 : 0;
                case 61:
                    return left == right ? 1 : 0;
                case 62:
                    return left == right ? 0 : 1;
                case 71:
                    return (int)left & (int)right;
                case 81:
                    return (int)left ^ (int)right;
                case 91:
                    return (int)left | (int)right;
                case 101:
                    // Only values above zero count as true, so -1 is false here.
                    return left > 0d && right > 0d ? 1 : 0;
                case 111:
                    return left > 0d || right > 0d ? 1 : 0;
                default:
                    return "#Error!";
            }
        }

        /// <summary>
        /// Reports the left operand's index; when left is itself a BinaryOperation this recurses
        /// down its left side.
        /// </summary>
        public override int GetIndex()
        {
            return _left.w.GetIndex();
        }

        /// <summary>
        /// CommandTimeout is measured in seconds.
        /// </summary>
        internal static void SetCommandTimeout<T0>(T0 command, int timeout, short key1, short key2) where T0 : DbCommand
        {
            command.CommandTimeout = timeout;
        }
    }
}
