/*
 * Splits formula text into tokens, one per call. ReadToken picks the token kind from the first
 * character: a one-character delimiter, a function name or operator found by CellValueConverter, a
 * number or number-led reference, double- or single-quoted text, or a plain word scanned by
 * ScanWord. The reader keeps the start of the last token in position and its size in tokenLength.
 * Each call first steps past the previous token, so tokens come out in order.
 */
using System.Runtime.CompilerServices;

namespace QuadeRix
{
	internal sealed partial class TokenReader
	{
		public TokenReader() : this("")
		{
		}

		public TokenReader(string text)
		{
			this.i = new BlockCipherTransform.Sentinel();
			this.SetText(text);
		}

		public void SetText(string data)
		{
			this.text = data;
			this.position = 0;
			this.tokenLength = 0;
		}

		/// <summary>
		/// With tokenLength at zero, the next ReadToken starts at the same position and returns the
		/// same token again.
		/// </summary>
		public void ResetLength()
		{
			this.tokenLength = 0;
		}

		public int GetPosition()
		{
			int result = this.position;
			return result;
		}

		/// <summary>
		/// Returns null once only whitespace remains. Every branch yields a length of at least one,
		/// so repeated calls always move forward.
		/// </summary>
		public string ReadToken()
		{
			this.i.G = '\0';
			this.position += this.tokenLength;
			while (this.position < this.text.Length && CellValueConverter.IsWhitespaceChar(this.text[this.position]))
			{
				this.position++;
			}
			if (this.position >= this.text.Length)
			{
				return null;
			}
			this.tokenLength = 0;
			if (this.IsDelimiter(this.text[this.position]))
			{
				this.tokenLength = 1;
			}
			else
			{
				// Function names are tried before operators, and the first nonempty match sets the
				// token length.
				string match = CellValueConverter.MatchFunctionName(EncodingHelper.SubstringFrom(this.text, this.position));
				if (match.Length <= 0)
				{
					match = CellValueConverter.MatchOperatorToken(EncodingHelper.SubstringFrom(this.text, this.position));
				}
				if (match.Length > 0)
				{
					this.tokenLength = match.Length;
				}
				else
				{
					this.i.G = this.text[this.position];
					// Numbers take digits with an optional dot, then, after a colon, the rest of a
					// range up to a delimiter or function name, then an optional exponent.
					// Example: 1.5E+3 takes 1, the dot, 5, E, the sign and 3, six characters in
					// all.
					if (this.i.G == '.' || CellValueConverter.IsDigitChar(this.i.G))
					{
						this.tokenLength++;
						while (this.position + this.tokenLength < this.text.Length && CellValueConverter.IsDigitChar(this.text[this.position + this.tokenLength]))
						{
							this.tokenLength++;
						}
						if (this.position + this.tokenLength < this.text.Length && this.text[this.position + this.tokenLength] == '.')
						{
							this.tokenLength++;
						}
						if (this.position + this.tokenLength < this.text.Length && this.text[this.position + this.tokenLength] == ':')
						{
							this.tokenLength++;
							while (this.position + this.tokenLength < this.text.Length && CellValueConverter.MatchFunctionName(EncodingHelper.SubstringFrom(this.text, this.position + this.tokenLength)).Length <= 0 && !this.IsDelimiter(this.text[this.position + this.tokenLength]))
							{
								this.tokenLength++;
								if (this.position + this.tokenLength < this.text.Length && this.text[this.position + this.tokenLength] == '[')
								{
									this.tokenLength++;
									if (this.position + this.tokenLength < this.text.Length)
									{
										this.i.G = this.text[this.position + this.tokenLength];
										if (this.i.G == '+' || this.i.G == '-')
										{
											this.tokenLength++;
										}
									}
								}
							}
						}
						while (this.position + this.tokenLength < this.text.Length && CellValueConverter.IsDigitChar(this.text[this.position + this.tokenLength]))
						{
							this.tokenLength++;
						}
						if (this.position + this.tokenLength < this.text.Length && this.text[this.position + this.tokenLength] == 'E')
						{
							this.tokenLength++;
							if (this.position + this.tokenLength < this.text.Length && (this.text[this.position + this.tokenLength] == '+' || this.text[this.position + this.tokenLength] == '-'))
							{
								this.tokenLength++;
							}
						}
						while (this.position + this.tokenLength < this.text.Length && CellValueConverter.IsDigitChar(this.text[this.position + this.tokenLength]))
						{
							this.tokenLength++;
						}
					}
					else if (this.text[this.position] == '"')
					{
						this.tokenLength++;
						// A doubled quote inside the text is stepped over as a pair when at least
						// one more character follows it, so the string does not end there.
						// Example: "a""b" is read as one six-character token.
						while (this.position + this.tokenLength < this.text.Length && (this.text[this.position + this.tokenLength] != '"' || (this.position + this.tokenLength + 2 < this.text.Length && this.text[this.position + this.tokenLength + 1] == '"')))
						{
							this.tokenLength += ((this.text[this.position + this.tokenLength] != '"') ? 1 : 2);
						}
						// An unterminated string runs to the end of the text.
						if (this.position + this.tokenLength < this.text.Length && this.text[this.position + this.tokenLength] == '"')
						{
							this.tokenLength++;
						}
					}
					else if (this.text[this.position] == '\'')
					{
						this.tokenLength++;
						while (this.position + this.tokenLength < this.text.Length && (this.text[this.position + this.tokenLength] != '\'' || (this.position + this.tokenLength + 2 < this.text.Length && this.text[this.position + this.tokenLength + 1] == '\'')))
						{
							this.tokenLength += ((this.text[this.position + this.tokenLength] != '\'') ? 1 : 2);
						}
						if (this.position + this.tokenLength < this.text.Length && this.text[this.position + this.tokenLength] == '\'')
						{
							this.tokenLength++;
						}
						// After a single-quoted name, characters that IsPunctuationChar accepts
						// are taken in. A following '!' hands over to ScanWord, so the reference
						// after it joins the same token.
						while (this.position + this.tokenLength < this.text.Length && CellValueConverter.MatchFunctionName(EncodingHelper.SubstringFrom(this.text, this.position + this.tokenLength)).Length <= 0 && CellValueConverter.IsPunctuationChar(this.text[this.position + this.tokenLength]) && !this.IsDelimiter(this.text[this.position + this.tokenLength]))
						{
							this.tokenLength++;
							if (this.position + this.tokenLength < this.text.Length && this.text[this.position + this.tokenLength] == '[')
							{
								this.tokenLength++;
								if (this.position + this.tokenLength < this.text.Length)
								{
									this.i.G = this.text[this.position + this.tokenLength];
									if (this.i.G == '+' || this.i.G == '-')
									{
										this.tokenLength++;
									}
								}
							}
						}
						if (this.position + this.tokenLength < this.text.Length && this.text[this.position + this.tokenLength] == '!')
						{
							this.ScanWord();
						}
					}
					else
					{
						this.ScanWord();
					}
				}
			}
			object result = EncodingHelper.Substring(this.text, this.position, this.position + this.tokenLength);
			return (string)result;
		}

		/// <summary>
		/// Extends the token up to a delimiter or to a point where a function name matches. A '+'
		/// or '-' right after '[' is taken into the token without that check.
		/// </summary>
		private void ScanWord()
		{
			while (this.position + this.tokenLength < this.text.Length && CellValueConverter.MatchFunctionName(EncodingHelper.SubstringFrom(this.text, this.position + this.tokenLength)).Length <= 0 && !this.IsDelimiter(this.text[this.position + this.tokenLength]))
			{
				this.tokenLength++;
				if (this.position + this.tokenLength < this.text.Length && this.text[this.position + this.tokenLength] == '[')
				{
					this.tokenLength++;
					if (this.position + this.tokenLength < this.text.Length)
					{
						this.i.G = this.text[this.position + this.tokenLength];
						if (this.i.G == '+' || this.i.G == '-')
						{
							this.tokenLength++;
						}
					}
				}
			}
		}

		/// <summary>
		/// Delimiters are ( ) { } ; , and space, and each forms a one-character token.
		/// </summary>
		private bool IsDelimiter(char c)
		{
			bool result;
			if (c != '(' && c != ')' && c != '{' && c != '}' && c != ';' && c != ',' && c != ' ')
			{
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}

		private BlockCipherTransform.Sentinel i;

		private string text;

		/// <summary>
		/// Start of the most recent token; GetPosition returns it.
		/// </summary>
		private int position;

		private int tokenLength;
	}
}
