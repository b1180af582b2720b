/*
 * Evaluates an infix expression string of numbers, arithmetic, comparison, bitwise and logical
 * operators, returning a number or "true"/"false" as a string. Eval pulls tokens from
 * CalcTokenizer and runs a two-stack precedence algorithm: values go in one stack, integer
 * operator codes (held as doubles) in the other. Each code's tens digit names its precedence
 * group, so comparing codes with a group bound decides which pending operators to apply first.
 * CalcOp pops operands and applies one operator, and every failure surfaces as a CalcException
 * carrying an input position.
 */
using System;
using System.Collections.Generic;


namespace MelmeTro.Formatters
{
    class Calc
    {
        // 计算操作符的优先级
        private const int OP1_BRACKET_L = 1;    // (
        private const int OP1_BRACKET_R = 2;    // )
        /// <summary>
        /// Groups are ten codes wide: OP1 works out to 10 because integer division makes 1/10*10
        /// zero, and each bound adds 10, so code / 10 gives the group, e.g. OP5_ADD 41 / 10 = 4;
        /// lower codes bind tighter.
        /// </summary>
        private const int OP1 = OP1_BRACKET_L / 10 * 10 + 10;

        private const int OP2_NEG = OP1 + 1;    // -n
        private const int OP2_NOT = OP1 + 2;    // !n
        private const int OP2_INVERT = OP1 + 3; // ~n
        private const int OP2 = OP1 + 10;

        private const int OP3_POW = OP2 + 1;    // n**n
        private const int OP3 = OP2 + 10;

        private const int OP4_MUL = OP3 + 1;    // n*n
        private const int OP4_DIV = OP3 + 2;    // n/n
        private const int OP4_MOD = OP3 + 3;    // n%n
        private const int OP4 = OP3 + 10;

        private const int OP5_ADD = OP4 + 1;    // n+n
        private const int OP5_SUB = OP4 + 2;    // n-n
        private const int OP5 = OP4 + 10;

        private const int OP6_LT = OP5 + 1;     // n<n
        private const int OP6_LE = OP5 + 2;     // n<=n
        private const int OP6_GE = OP5 + 3;     // n>=n
        private const int OP6_GT = OP5 + 4;     // n>n
        private const int OP6 = OP5 + 10;

        private const int OP7_EQ = OP6 + 1;     // ==
        private const int OP7_NE = OP6 + 2;     // !=
        private const int OP7 = OP6 + 10;

        private const int OP8_B_AND = OP7 + 1;  // &
        private const int OP8 = OP7 + 10;

        private const int OP9_B_XOR = OP8 + 1;  // ^
        private const int OP9 = OP8 + 10;

        private const int OP10_B_OR = OP9 + 1;  // |
        private const int OP10 = OP9 + 10;

        private const int OP11_AND = OP10 + 1;  // &&
        private const int OP11 = OP10 + 10;

        private const int OP12_OR = OP11 + 1;   // ||
        private const int OP12 = OP11 + 10;

        /// <summary>
        /// Bottom-of-stack sentinel, larger than every real code, so the precedence loops stop on
        /// it and the final loop in Eval ends when it is popped.
        /// </summary>
        private const int OP_END = 100000;



        // 表达式求值
        public static string Eval(string expr)
        {
            if ((expr == null) || (expr.Length == 0)) return expr;

            Stack<double> vals = new Stack<double>();
            // Operator codes share the double stack type and are read back through PopInt.
            Stack<double> ops = new Stack<double>();

            // 防止操作符栈为空
            ops.Push(OP_END);

            // 当前计算完最终值的操作符
            int op;
            // lastOp is the last operator applied in the final unwinding loop and decides boolean
            // output; it stays OP_END when nothing is left to unwind, so "(1<2)", whose comparison
            // ran at ")", returns "1".
            int lastOp;
            op = OP_END;
            lastOp = op;

            CalcTokenizer tokenizer = new CalcTokenizer(expr);
            try
            {
                int opStack;
                int opLevel;
                string token;
                // State of the previous token, -1 before the first; together with the previous op
                // it lets ToOp tell subtraction from negation.
                int preState = -1;
                while ((token = tokenizer.Next()).Length > 0)
                {
                    switch (tokenizer.GetState())
                    {
                        case CalcTokenizer.ARG:
                            // Parsed with the invariant culture, so '.' is the decimal separator;
                            // a malformed number such as "1.2.3" throws here and is wrapped by the
                            // general catch.
                            vals.Push(Convert.ToDouble(token, System.Globalization.CultureInfo.InvariantCulture));
                            break;

                        case CalcTokenizer.OP:
                            op = ToOp(token, preState, op);
                            if (op > OP1)
                            {
                                // 下一级操作符
                                opLevel = ((op / OP1) + 1) * OP1;
                                // opLevel is the next group's bound, e.g. + (41) gives (4+1)*10 =
                                // 50, so every pending operator below 50 runs first and binary
                                // operators are left-associative: 2-3-4 is (2-3)-4. Prefix
                                // operators would get 20 but are lowered to 10, so nothing runs
                                // before them and "--5" nests.
                                if (opLevel == OP2)
                                    opLevel = OP1;
                                // Stops at a left bracket (1) or OP_END. Since ** gets bound 30,
                                // pending prefixes and ** run first: -2**2 is (-2)**2 = 4 and
                                // 2**3**2 is (2**3)**2 = 64.
                                while (((opStack = PopInt(ops)) < opLevel) && (opStack > OP1))
                                {
                                    vals.Push(CalcOp(vals, opStack));
                                }
                                // The operator that ended the loop was already popped by its
                                // condition, so it is restored beneath the new one.
                                ops.Push(opStack);
                                ops.Push(op);
                            }
                            else if (op == OP1_BRACKET_L)
                            {
                                ops.Push(op);
                            }
                            else if (op == OP1_BRACKET_R)
                            {
                                // Applies everything back to the nearest left bracket, whose code
                                // (1) ends the loop and is dropped rather than pushed back.
                                while ((opStack = PopInt(ops)) > OP1)
                                {
                                    vals.Push(CalcOp(vals, opStack));
                                }
                            }
                            break;

                        default:
                            throw new CalcException(tokenizer.GetIndex(), "Unknow token: " + token + ".");
                    }
                    preState = tokenizer.GetState();
                }

                // Applies what remains down to the sentinel; the last one applied sits lowest,
                // e.g. in 1+2<4 the + ran earlier and < runs last, so the result prints as "true".
                while ((op = PopInt(ops)) < OP_END)
                {
                    lastOp = op;
                    vals.Push(CalcOp(vals, op));
                }

            }
            catch (CalcException ce)
            {
                // Errors from ToOp, CalcOp and ToOPStr carry -1 and get the position of the next
                // unread character at the time of failure.
                if (ce.GetIndex() == -1)
                {
                    ce.SetIndex(tokenizer.GetIndex());
                }
                throw ce;
            }
            catch (Exception e)
            {
                // Any other failure, such as a malformed number, becomes a CalcException at the
                // current position.
                throw new CalcException(tokenizer.GetIndex(), e.ToString());
            }

            // 只剩结果值
            if (vals.Count != 1) throw new CalcException(-1, "Invalid expression");

            // Boolean表达式值，返回为true或false
            double res = PopDouble(vals);
            // Comparisons and logical operators yield 1 or 0 and print as "true"/"false" with ">
            // 0" as true. A leftover value fails the count check above with index -1, e.g.
            // "(1)(2)" leaves two values.
            if ((lastOp == OP6_LT) || (lastOp == OP6_LE) || (lastOp == OP6_GE) || (lastOp == OP6_GT) ||
                (lastOp == OP7_EQ) || (lastOp == OP7_NE) || (lastOp == OP11_AND) || (lastOp == OP12_OR) || (lastOp == OP2_NOT))
            {
                return res > 0 ? "true" : "false";
            }
            // Convert.ToString uses the current culture, unlike the invariant parsing above.
            return Convert.ToString(res);
        }

        private static void Push(Stack<double> stack, double val)
        {
            stack.Push(val);
        }

        private static double PopDouble(Stack<double> stack)
        {
            return (Double)stack.Pop();
        }

        private static int PopInt(Stack<double> stack)
        {
            return Convert.ToInt32(PopDouble(stack));
        }

        /// <summary>
        /// Returns the operator's code. "-" is subtraction after a number or after ")" as in
        /// "(1)-2", otherwise negation, as at the start or in "2*-3". Unlisted symbols such as "#"
        /// throw with index -1.
        /// </summary>
        private static int ToOp(string op, int preState, int preOp)
        {
            if (op.Equals("(")) return OP1_BRACKET_L;
            if (op.Equals(")")) return OP1_BRACKET_R;
            if (op.Equals("-"))
            {
                return (preState == CalcTokenizer.ARG) || (preOp == OP1_BRACKET_R) ? OP5_SUB : OP2_NEG;
            }
            if (op.Equals("!")) return OP2_NOT;
            if (op.Equals("~")) return OP2_INVERT;
            if (op.Equals("**")) return OP3_POW;
            if (op.Equals("*")) return OP4_MUL;
            if (op.Equals("/")) return OP4_DIV;
            if (op.Equals("%")) return OP4_MOD;
            if (op.Equals("+")) return OP5_ADD;
            if (op.Equals("<")) return OP6_LT;
            if (op.Equals("<=")) return OP6_LE;
            if (op.Equals(">=")) return OP6_GE;
            if (op.Equals(">")) return OP6_GT;
            if (op.Equals("==")) return OP7_EQ;
            if (op.Equals("!=")) return OP7_NE;
            if (op.Equals("&")) return OP8_B_AND;
            if (op.Equals("^")) return OP9_B_XOR;
            if (op.Equals("|")) return OP10_B_OR;
            if (op.Equals("&&")) return OP11_AND;
            if (op.Equals("||")) return OP12_OR;
            throw new CalcException(-1, "Cannot parse operator: " + op + ".");
        }

        /// <summary>
        /// Gives a code's symbol for error messages; codes without one, such as OP_END, throw
        /// instead.
        /// </summary>
        private static string ToOPStr(int op)
        {
            switch (op)
            {
                case OP1_BRACKET_L: return "(";
                case OP1_BRACKET_R: return ")";

                case OP2_NEG: return "-";
                case OP2_NOT: return "!";
                case OP2_INVERT: return "~";

                case OP3_POW: return "**";

                case OP4_MUL: return "*";
                case OP4_DIV: return "/";
                case OP4_MOD: return "%";

                case OP5_ADD: return "+";
                case OP5_SUB: return "-";

                case OP6_LT: return "<";
                case OP6_LE: return "<=";
                case OP6_GE: return ">=";
                case OP6_GT: return ">";

                case OP7_EQ: return "==";
                case OP7_NE: return "!=";

                case OP8_B_AND: return "&";

                case OP9_B_XOR: return "^";

                case OP10_B_OR: return "|";

                case OP11_AND: return "&&";

                case OP12_OR: return "||";
            }
            throw new CalcException(-1, "Unknown operator index.");
        }

        /// <summary>
        /// 计算操作符
        /// </summary>
        private static double CalcOp(Stack<double> stack, int op)
        {
            // 检查一元操作符
            double val = 0;
            // The top value is popped first and is the right operand (val), the next is the left
            // (val2), so 7-2 pops 2 then 7. Unary operators return after one pop, binary ones
            // reach the second switch.
            double val2 = 0;

            if (stack.Count >= 1)
            {
                try
                {
                    val = PopDouble(stack);
                    switch (op)
                    {
                        case OP2_NEG: return 0 - val;
                        case OP2_NOT: return val > 0 ? 0 : 1;
                        // Inversion truncates first: ~2.7 is ~2 = -3.
                        case OP2_INVERT: return ~(int)val;
                    }
                }
                catch (Exception e)
                {
                    throw new CalcException(-1, "Cannot calc operator: " + ToOPStr(op) + "; arguments:" + val + ". \nException: " + e.ToString());
                }
            }
            else
            {
                // A prefix operator with no value, as in "-", ends here.
                throw new CalcException(-1, "No enough arguments to calc " + ToOPStr(op) + ".");
            }

            // 检查二元操作符
            if (stack.Count >= 1)
            {
                try
                {
                    val2 = PopDouble(stack);
                    switch (op)
                    {
                        case OP3_POW: return Math.Pow(val2, val);
                        case OP4_MUL: return val2 * val;
                        // Floating-point division, so a zero divisor gives infinity or NaN rather
                        // than an exception.
                        case OP4_DIV: return val2 / val;
                        case OP4_MOD: return val2 % val;
                        case OP5_ADD: return val2 + val;
                        case OP5_SUB: return val2 - val;
                        case OP6_LT: return val2 < val ? 1 : 0;
                        case OP6_LE: return val2 <= val ? 1 : 0;
                        case OP6_GE: return val2 >= val ? 1 : 0;
                        case OP6_GT: return val2 > val ? 1 : 0;
                        case OP7_EQ: return val2 == val ? 1 : 0;
                        case OP7_NE: return val2 == val ? 0 : 1;
                        // Bitwise operators truncate both operands to int, e.g. 6.9 & 3 is 6 & 3 =
                        // 2.
                        case OP8_B_AND: return (int)val2 & (int)val;
                        case OP9_B_XOR: return (int)val2 ^ (int)val;
                        case OP10_B_OR: return (int)val2 | (int)val;
                        case OP11_AND: return ((val2 > 0) && (val > 0)) ? 1 : 0;
                        case OP12_OR: return ((val2 > 0) || (val > 0)) ? 1 : 0;
                    }
                }
                catch (Exception e)
                {
                    throw new CalcException(-1, "Cannot calc operator: " + ToOPStr(op) + "; arguments:" + val2 + "," + val + ". \nException: " + e.ToString());
                }
            }
            else
            {
                // A binary operator with one value, as in "3+", ends here.
                throw new CalcException(-1, "No enough arguments to calc " + ToOPStr(op) + ".");
            }

            // A code matched by neither switch, such as an unclosed "(" left on the stack, still
            // consumes up to two values before failing here or at the argument check above.
            throw new CalcException(-1, "Cannot calc operator: " + ToOPStr(op) + ".");
        }

    }
}
