/*
 * Splits an expression string into number and operator tokens, one per call to Next, tracking the
 * read position and the kind of the last token. Digits and dots form numbers, the words true and
 * false become "1" and "0", and operator symbols come one at a time, joined with a following
 * character into two-character operators. An empty token marks the end of input.
 */
using System;
using System.Text;


namespace MelmeTro.Formatters
{
    class CalcTokenizer
    {
        /// <summary>
        /// 未知类型的表达式
        /// </summary>
        public const int UNKNOWN = -1;
        /// <summary>
        /// 操作符类型的表达式
        /// </summary>
        public const int OP = 1;
        /// <summary>
        /// 参数类型的表达式
        /// </summary>
        public const int ARG = 2;

        private String expr;
        /// <summary>
        /// index is the next unread character; state is the kind of the token being read or last
        /// returned.
        /// </summary>
        private int index;
        private int state;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="expr">要计算的表达式</param>
        public CalcTokenizer(String expr)
        {
            this.expr = expr;
            index = 0;
            state = UNKNOWN;
        }

        /// <summary>
        /// 读下一个表达式
        /// </summary>
        /// <returns>下一个表达式，空串为结束</returns>
        public String Next()
        {
            // An empty string here is what callers take as the end of input.
            if ((expr == null) || (expr.Length == 0))
                return expr;

            state = UNKNOWN;
            StringBuilder buffer = new StringBuilder();

            while (index < expr.Length)
            {
                char c = expr[index];
                // Whitespace is skipped without ending a token, so "1 2" reads as the single
                // number 12.
                if (char.IsWhiteSpace(c))
                {
                    index++;
                    continue;
                }

                if (char.IsDigit(c) || (c == '.'))
                {
                    if (state == UNKNOWN) state = ARG;

                    if (state == ARG)
                    {
                        // A leading dot gets a zero, so ".5" becomes "0.5".
                        if ((c == '.') && (buffer.Length <= 0))
                        {
                            buffer.Append('0');
                        }
                        buffer.Append(c);
                    }
                    else if (state == OP)
                    {
                        // 操作符已经完整，不添加当前数正在到操作符
                        return buffer.ToString();
                    }
                }
                else if (char.IsLetter(c))
                {
                    if (state == UNKNOWN) state = ARG;

                    // 按单词匹配TRUE和FALSE，不区分大小写
                    if (SmartWord("true")) return "1";
                    if (SmartWord("false")) return "0";

                    throw new CalcException(index + 1, "Unknown character: " + c + ".");
                }
                else
                {
                    if (state == UNKNOWN) state = OP;

                    if (state == OP)
                    {
                        // Operator tokens always return from this branch, so symbols merge only in
                        // the listed pairs: "+-" reads as "+" then "-".
                        buffer.Append(c);

                        // Looks one character ahead to form **, <=, >=, ==, != , && and ||; a lone
                        // = throws.
                        switch (c)
                        {
                            case '*':
                                SmartAppend(buffer, '*');
                                break;

                            case '<':
                                SmartAppend(buffer, '=');
                                break;

                            case '>':
                                SmartAppend(buffer, '=');
                                break;

                            case '=':
                                if (!SmartAppend(buffer, '='))
                                {
                                    throw new CalcException(index + 1, "Unknown operator.");
                                }
                                break;

                            case '!':
                                SmartAppend(buffer, '=');
                                break;

                            case '&':
                                SmartAppend(buffer, '&');
                                break;

                            case '|':
                                SmartAppend(buffer, '|');
                                break;
                        }

                        // Steps past the operator's last character, which SmartAppend may already
                        // have moved onto.
                        index++;
                        return buffer.ToString();
                    }
                    else if (state == ARG)
                    {
                        // 参数已经完整，先返回参数
                        return buffer.ToString();
                    }
                }
                index++;
            }
            // 最后一个表达式
            return buffer.ToString();
        }

        /// <summary>
        /// 重置并清空结果
        /// </summary>
        public void Reset()
        {
            // Rewinds to the start; state is reset by the next call to Next.
            index = 0;
        }

        /// <summary>
        /// 得到当前表达式索引
        /// </summary>
        public int GetIndex()
        {
            // Position of the next unread character, which Eval reports for errors.
            return index;
        }

        /// <summary>
        /// 得到当前表达式类型
        /// </summary>
        public int GetState()
        {
            return state;
        }

        private bool SmartWord(String word)
        {
            int len = word.Length;
            // Compares the next characters lower-cased and on a match advances past the word
            // without checking what follows, so "trueX" yields "1" before X fails.
            if (expr.Length >= index + len)
            {
                if (expr.Substring(index, len).ToLower().Equals(word.ToLower()))
                {
                    index += len;
                    return true;
                }
            }
            return false;
        }

        private bool SmartAppend(StringBuilder buffer, char c)
        {
            // index is on the character already appended; on a match it moves onto the second one,
            // which Next's index++ then passes.
            if ((index + 1 < expr.Length) && (expr[index + 1] == c))
            {
                buffer.Append(c);
                index++;
                return true;
            }
            return false;
        }

        /// <summary>
        /// 测试方法
        /// </summary>
        public static void Test(String expr)
        {
            String token;
            CalcTokenizer tokenizer = new CalcTokenizer(expr);
            try
            {
                // Prints each token on its own line until the empty end token, or the exception
                // text.
                while ((token = tokenizer.Next()).Length > 0)
                {
                    System.Console.WriteLine(token);
                }
            }
            catch (CalcException e)
            {
                System.Console.WriteLine(e.ToString());
            }
        }

    }
}
