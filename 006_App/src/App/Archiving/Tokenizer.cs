/*
 * Splits the expression text into operand and operator tokens, one per call. After an operand
 * GetState is 2, after an operator it is 1, and GetPosition points just past the token read.
 * Operands are runs of digits, '.', '@' and letters, and true and false read as 1 and 0. Operators
 * are single characters or one of the pairs **, <=, >=, ==, !=, && and ||. An empty string marks
 * the end of input.
 */
using System;

namespace App.Archiving {
	internal sealed class Tokenizer {

		public Tokenizer(string expression) {
			this.expression = expression;
			position = 0;
			this.state = -1;
		}

		public string NextToken() {
			if (ExpressionUtil.IsEmpty(this.expression)) {
				return this.expression;
			}
			// Each call starts with no state, and the first significant character chooses between
			// operand and operator.
			this.state = -1;
			App.Data.Sql.TextBuilder buf = new App.Data.Sql.TextBuilder();
			for (;position < this.expression.Length; ) {
				char c = this.expression[position];
				// Whitespace is skipped without ending a token, so "1 2" reads as the single
				// operand 12.
				if (Char.IsWhiteSpace(c)) {
				}
				else if (Char.IsDigit(c) || c=='.' || c=='@') {
					if (this.state == -1) {
						this.state = 2;
					}
					if (this.state == 2){
						// A leading '.' gets a 0 in front, so ".5" becomes "0.5".
						if (c == '.' && buf.GetLength() == 0) {
							buf.AppendChar('0');
						}
						buf.AppendChar(c);
					} else if (this.state == 1) {
						return buf.ToText();
					}
				}
				else if (Char.IsLetter(c)){
					if (this.state == -1) {
						this.state = 2;
					}
					if (buf.GetLength() > 0) {
						buf.AppendChar(c);
					} else {
						// true and false match case-insensitively, and only at the start of a
						// token, so "TRUE" yields "1".
						if (this.Match("true")) {
							return "1";
						}
						if (this.Match("false")) {
							return "0";
						}
						buf.AppendChar(c);
					}
				}
				else {
					if (this.state == -1) {
						this.state = 1;
					}
					if (this.state == 1) {
						buf.AppendChar(c);

						switch (c) {
							case '*':
							this.TryAppend(buf, '*');
							break;

							case '<':
							this.TryAppend(buf, '=');
							break;

							case '>':
							this.TryAppend(buf, '=');
							break;

							case '=':
							// '=' is valid only when doubled; the position thrown is one past its
							// index.
							if (!this.TryAppend(buf, '=')) {
								throw new ExpressionException(position+1, "Unknown operator.");
							}
							break;

							case '!':
							this.TryAppend(buf, '=');
							break;

							case '&':
							this.TryAppend(buf, '&');
							break;

							case '|':
							this.TryAppend(buf, '|');
							break;
						}
						position++;
						return buf.ToText();
					}
					if (this.state == 2) {
						// The operator character ends the operand and stays unread for the next
						// call.
						return buf.ToText();
					}
				}
				position++;
			}
			return buf.ToText();
		}

		public int GetPosition() {
			return position;
		}

		public int GetState() {
			return this.state;
		}

		private bool Match(string word) {
			int len = word.Length;
			int end = position + len;
			if (this.expression.Length >= end) {
				if (App.Data.Sql.EncodingHelper.SubstringRange(this.expression, position, end).ToLower().Equals(word.ToLower())) {
					position = end;
					return true;
				}
			}
			return false;
		}

		private bool TryAppend(App.Data.Sql.TextBuilder buf, char next) {
			// Consumes the following character only when it is the expected second half.
			if (position + 1 < this.expression.Length && this.expression[position+1] == next){
				buf.AppendChar(next);
				position++;
				return true;
			}
			return false;
		}

		private string expression;

		private int position;

		private int state;
	}
}
