using System;

namespace Formattersu {
    public abstract class ExpressionNode {

        internal int rank;

        internal ExpressionNode left;

        internal ExpressionNode right;

        internal ExpressionNode operand;

        public abstract int GetPosition();

        /// <summary>
        /// Subclasses compute their value from p. Compute treats the string "#Error!" as a failure
        /// and boxed int or double results as numbers.
        /// </summary>
        protected internal abstract object Evaluate(string[] p);

        /// <summary>
        /// ParseAt sets this on the root node only, and -1 means no operator was recorded. Compute
        /// reads it to decide whether to print a boolean.
        /// </summary>
        internal int opCode = -1;

        /// <summary>
        /// Bit value 1 is the flag tested by HasValueFlag.
        /// </summary>
        protected internal int flags = 0;

        protected internal ExpressionNode(int flags) { this.flags = flags; }

        public static ExpressionNode Parse(string b) {
            object x = ParseAt(b, 0);
            return (ExpressionNode)x;
        }

        /// <summary>
        /// Returns null for a null or empty b. The value c is handed unchanged to the parser and to
        /// every node constructor.
        /// </summary>
        public static ExpressionNode ParseAt(string b, int c) {
            ExpressionNode result;
            if (FormatterUtil.IsNullOrEmpty(b)) {
                result = null;
            }
            else {
                int lastOp = -1;
                ResultStack operands = new ResultStack();
                ResultStack operators = new ResultStack();
                // 100000 is a bottom sentinel that is larger than every operator code, so the
                // precedence loops stop at it and the final drain ends when it is popped.
                operators.Push(100000);
                ExpressionParser parser = new ExpressionParser(b, c);
                // op keeps its value across operand tokens and is passed back to GetOperatorCode
                // as the previous operator code.
                int op = 100000;
                // previous holds the parser state of the prior token and is -1 before the first
                // token.
                int previous = -1;
                try {
                    string token;
                    while (!FormatterUtil.IsNullOrEmpty(token = parser.Tokenize())) {
                        // Tokens in states 2 and 3 are operands, and state 1 is an operator or a
                        // parenthesis; any other state is rejected.
                        switch (parser.CurrentState()) {
                        case 2:
                            operands.Push(new ToDoubleNode(parser.CurrentPosition(), token, c));
                            break;
                        case 3:
                            operands.Push(new ConstantNode(parser.CurrentPosition(), token, c));
                            break;
                        case 1: {
                            int top;
                            op = GetOperatorCode(token, previous, op);
                            if (op > 10) {
                                // Pops every stacked operator whose code is below the next tens
                                // boundary, meaning the same or tighter precedence, which makes
                                // binary operators left-associative. Example: "+" is 41 and gives
                                // limit 50, so stacked "*" (31), "+" (41) and binary "-" (42) are
                                // reduced first. A stacked "<" (51), "(" (1) or the sentinel stops
                                // the loop.
                                int limit = (op / 10 + 1) * 10;
                                // Unary codes 11–13 give limit 20, which is lowered to 10 so that
                                // nothing is popped: a prefix operator must not reduce anything
                                // before its own operand exists.
                                if (limit == 20) {
                                    limit = 10;
                                }
                                while ((top = PopInt(operators)) < limit && top > 10) {
                                    ReduceOperator(operands, top, c);
                                }
                                // The item that ended the loop was popped as well, so it must go
                                // back before the new operator is pushed.
                                operators.Push(top);
                                operators.Push(op);
                            }
                            else if (op == 1) {
                                operators.Push(op);
                            }
                            else if (op == 2) {
                                // Reduces down to the matching "(" (code 1), which ends the loop
                                // and is dropped rather than pushed back.
                                while ((top = PopInt(operators)) > 10) {
                                    lastOp = top;
                                    ReduceOperator(operands, top, c);
                                }
                            }
                            break;
                        }
                        default:
                            throw new ExpressionException(parser.CurrentPosition(), "Unknown token: " + token + ".");
                        }
                        previous = parser.CurrentState();
                    }
                    // After the last token, every operator left above the sentinel is reduced.
                    while ((op = PopInt(operators)) < 100000) {
                        lastOp = op;
                        ReduceOperator(operands, op, c);
                    }
                } catch (ExpressionException ex) {
                    // Errors raised with position -1 receive the parser's current position before
                    // being rethrown. Any other exception is wrapped as an ExpressionException at
                    // that position.
                    if (ex.GetErrorPosition() == -1) {
                        ex.SetErrorPosition(parser.CurrentPosition());
                    }
                    throw ex;
                } catch (Exception ex) {
                    throw new ExpressionException(parser.CurrentPosition(), FormatterUtil.ExceptionMessage(ex));
                }
                // A valid expression reduces to exactly one tree. Leftover operands, such as two
                // adjacent operands, leave a depth above 1 and fail here.
                if (operands.GetDepth() != 1) {
                    throw new ExpressionException(-1, "Invalid expression");
                }
                result = (ExpressionNode)operands.Pop();
                // Stores the operator that a closing parenthesis or the final drain reduced last;
                // Compute uses it to choose boolean output.
                result.opCode = lastOp;
            }
            return result;
        }

        public string Compute(string[] b) {
            object value = Evaluate(b);
            // "#Error!" is the evaluation failure marker, and the reported index is this node's
            // GetPosition.
            if (MelmeTro.Formatters.@and.AreEqualObjects<object, object>(value, "#Error!", '\u03A2', 981)) {
                throw new ExpressionException(GetPosition(), "Unable to evaluate the expr. Index: " + GetPosition() + ".");
            }
            object text;
            if (HasValueFlag() && !IsNumber(value)) {
                text = ExpressionParser.ToStringValue<object>(value, '\u0363', '\u033A');
            }
            else {
                double number = ToDouble(value);
                bool isBoolean = IsNumber(value) && (opCode == 51 || opCode == 52 || opCode == 53 || opCode == 54 || opCode == 61 || opCode == 62 || opCode == 101 || opCode == 111 || opCode == 12 || opCode == 63 || opCode == 64);
                if (isBoolean) {
                    text = (number > 0 ? "true" : "false");
                }
                else {
                    text = FormatterUtil.FormatDouble(number);
                }
            }
            return text as string;
        }

        protected internal bool HasValueFlag() {
            bool x = (flags & 1) == 1;
            return x;
        }

        static int PopInt(ResultStack b) {
            int x = (int)b.Pop();
            return x;
        }

        /// <summary>
        /// Maps an operator token to its code. c is the previous token's parser state and e is the
        /// previous operator code; both are read only for "-". Unrecognized tokens throw.
        /// </summary>
        static int GetOperatorCode(string b, int c, int e) {
            int f;
            if (b.Equals("(")) {
                f = 1;
            }
            else if (b.Equals(")")) {
                f = 2;
            }
            else if (b.Equals("-")) {
                // Binary minus (42) follows a number, or comes after a parenthesis unless the
                // token right before it is the open parenthesis. Otherwise it is unary negation (11).
                f = c == 2 || e == 2 || (e == 1 && c != 1) ? 42 : 11;
            }
            else if (b.Equals("!")) {
                f = 12;
            }
            else if (b.Equals("~")) {
                f = 13;
            }
            else if (b.Equals("**")) {
                f = 21;
            }
            else if (b.Equals("*")) {
                f = 31;
            }
            else if (b.Equals("/")) {
                f = 32;
            }
            else if (b.Equals("%")) {
                f = 33;
            }
            else if (b.Equals("\\")) {
                f = 34;
            }
            else if (b.Equals("+")) {
                f = 41;
            }
            else if (b.Equals("<")) {
                f = 51;
            }
            else if (b.Equals("<=")) {
                f = 52;
            }
            else if (b.Equals(">=")) {
                f = 53;
            }
            else if (b.Equals(">")) {
                f = 54;
            }
            else if (b.Equals("==")) {
                f = 61;
            }
            else if (b.Equals("!=")) {
                f = 62;
            }
            else if (b.Equals("=~")) {
                f = 63;
            }
            else if (b.Equals("=#")) {
                f = 64;
            }
            else if (b.Equals("&")) {
                f = 71;
            }
            else if (b.Equals("^")) {
                f = 81;
            }
            else if (b.Equals("|")) {
                f = 91;
            }
            else if (b.Equals("&&")) {
                f = 101;
            }
            else if (b.Equals("||")) {
                f = 111;
            }
            else {
                throw new ExpressionException(-1, "Cannot parse operator: " + b + ".");
            }
            return f;
        }

        /// <summary>
        /// Inverse of GetOperatorCode, used only to build error messages; codes 11 and 42 both
        /// print "-".
        /// </summary>
        static string GetOperatorText(int b) {
            string c;
            switch (b) {
            case 1:
                c = "(";
                break;
            case 2:
                c = ")";
                break;
            case 11:
                c = "-";
                break;
            case 12:
                c = "!";
                break;
            case 13:
                c = "~";
                break;
            case 21:
                c = "**";
                break;
            case 31:
                c = "*";
                break;
            case 32:
                c = "/";
                break;
            case 33:
                c = "%";
                break;
            case 34:
                c = "\\";
                break;
            case 41:
                c = "+";
                break;
            case 42:
                c = "-";
                break;
            case 51:
                c = "<";
                break;
            case 52:
                c = "<=";
                break;
            case 53:
                c = ">=";
                break;
            case 54:
                c = ">";
                break;
            case 61:
                c = "==";
                break;
            case 62:
                c = "!=";
                break;
            case 63:
                c = "=~";
                break;
            case 64:
                c = "=#";
                break;
            case 71:
                c = "&";
                break;
            case 81:
                c = "^";
                break;
            case 91:
                c = "|";
                break;
            case 101:
                c = "&&";
                break;
            case 111:
                c = "||";
                break;
            default:
                throw new ExpressionException(-1, "Unknown operator index.");
            }
            return c;
        }

        /// <summary>
        /// The first pop takes the most recently pushed operand, which is the right-hand side, and
        /// it is passed to BinaryNode before the left-hand one. Each missing operand raises
        /// "Missing operands" with position -1, which ParseAt later replaces with the parser
        /// position.
        /// </summary>
        static void ReduceOperator(ResultStack b, int c, int e) {
            if (b.GetDepth() < 1) {
                throw new ExpressionException(-1, "Missing operands for " + GetOperatorText(c) + ".");
            }
            ExpressionNode first = (ExpressionNode)b.Pop();
            if (c == 11 || c == 12 || c == 13) {
                b.Push(new UnaryNode(c, first, e));
            }
            else {
                if (b.GetDepth() < 1) {
                    throw new ExpressionException(-1, "Missing operands for " + GetOperatorText(c) + ".");
                }
                ExpressionNode second = (ExpressionNode)b.Pop();
                b.Push(new BinaryNode(c, first, second, e));
            }
        }

        /// <summary>
        /// Only boxed double and int count as numbers; other numeric types such as long do not.
        /// </summary>
        protected internal static bool IsNumber(object b) {
            bool x = b is double || b is int;
            return x;
        }

        /// <summary>
        /// Non-numeric values, including null and strings, become NaN.
        /// </summary>
        protected internal static double ToDouble(object b) {
            double value;
            if (b is double) {
                value = (double)b;
            }
            else if (b is int) {
                value = MelmeTro.FeedFormatters.googlelinechart.ToDoubleValue<object>(b, '\u00E0', 138);
            }
            else {
                value = double.NaN;
            }
            return value;
        }

        internal static int MixValues(int value, int key, int check)
        {
            return value;
        }
    }
}
