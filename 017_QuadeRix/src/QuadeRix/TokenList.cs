/*
 * Groups tokens in order as one token whose own text is empty and whose kind is State2, so a list
 * can stand where a single token is expected; ToString writes the items as a parenthesized,
 * comma-separated list.
 */
using System;
using System.Collections.Generic;

namespace QuadeRix {
    internal class TokenList : Token
    {
        private ListWrapper<Token> tokens;
        public TokenList() : base("", ConnectionState2.State2) {
            tokens = new ListWrapper<Token>();
        }

        /// <summary>
        /// Each entry is rebuilt as a new Token from the source entry's text, quoted flag and kind,
        /// so setting fields on a copied entry leaves the other list's entries unchanged.
        /// </summary>
        public TokenList(TokenList other) : base("", ConnectionState2.State2) {
            tokens = new ListWrapper<Token>();
            for (int i = 0; i < other.Count(); i++) {
                Token src = other.GetToken(i);
                tokens.Add(new Token(src.Text, src.Quoted, src.Kind));
            }
        }

        public void Append(Token tk) {
            tokens.Add(tk);
        }

        public void RemoveToken(Token tk) {
            tokens.Remove(tk);
        }

        public int Count() {
            int result = tokens.GetItemCount();
            return result;
        }
        public Token GetToken(int index) {
            object result = tokens.GetAt(index) as Token;
            return (Token) result;
        }

        /// <summary>
        /// Unquoted items are written as their raw text, so the items 1 and 2 give "(1,2)"; an
        /// empty list gives "()".
        /// </summary>
        public override string ToString() {
            object builder = new TextBuilder();
            (builder as TextBuilder).Append("(");
            for (int i = 0; i < tokens.GetItemCount(); i++) {
                object tk = tokens.GetAt(i) as Token;
                if (i > 0)
                    ((TextBuilder) builder).Append(",");
                // Quoted tokens go through the token formatting, so strings are escaped in single
                // quotes and identifiers are quoted as identifiers.
                if ((tk as Token).Quoted)
                    ((TextBuilder) builder).Append(SqlParser.TokenToText((Token) tk));
                else
                    ((TextBuilder) builder).Append((tk as Token).Text);
            }
            (builder as TextBuilder).Append(")");
            object result = EdiHelpers.FormatAsString<object>((TextBuilder) builder, 'ȹ', 639);
            return (string) result;
        }
    }
}
