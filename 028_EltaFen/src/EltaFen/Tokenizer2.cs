/*
 * Splits an input string into operator, literal and quoted tokens one call at a time, keeping a
 * cursor into the text between calls. NextToken scans from the cursor, picks the token type from
 * the first character it keeps, and leaves the cursor on the first character of the next token.
 * MatchKeyword and TryAppend look ahead and move that same cursor. Tokenize drives NextToken in a
 * loop and logs each token, or the ConnectorException that stops it.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;

namespace EltaFen {
	internal sealed class Tokenizer2 {
		public const int StateNone = -1;
		
		public const int StateOperator = 1;
		
		public const int StateLiteral = 2;
		
		public const int StateQuoted = 3;
		
		/// <summary>
		/// Quote states are used only while bit 1 of settings is set; the two escape states mean
		/// the previous character inside the quotes was a backslash.
		/// </summary>
		private const int QuoteNone = 0;
		
		private const int QuoteSingle = 1;
		
		private const int QuoteDouble = 2;
		
		private const int QuoteSingleEscape = 3;
		
		private const int QuoteDoubleEscape = 4;
		
		/// <summary>
		/// Holds one of the State constants and is reset to StateNone at the start of each
		/// NextToken call.
		/// </summary>
		private int tokenType;
		
		/// <summary>
		/// Bit flags; only bit 1, which turns on quote handling, is read.
		/// </summary>
		private int settings = 0;
		
		/// <summary>
		/// Label holds the input text and Position the scan index; every instance method shares
		/// this cursor.
		/// </summary>
		private AttributeRegexBuilder.Slot cursor = new AttributeRegexBuilder.Slot();
		
		[StructLayout(LayoutKind.Auto)]
		internal struct ParseContext {
			
			internal ValueStack Data;
			
			internal SolviTiaor Scope;
			
			internal ValueStack Head;
			
			internal ValueStack Tail;
			
			internal ArgumentTable Flags;
		}
		
		/// <summary>
		///		Initialize based on a string of input text.
		/// </summary>
		/// <param name="input">The text to lex.</param>
		public Tokenizer2(string input) : this(input, 0) {	}
		
		/// <summary>
		///		Initialize based on a string of input text, with user-specified settings.
		/// </summary>
		/// <param name="input">The text to lex.</param>
		/// <param name="settings">The settings to lex with.</param>
		public Tokenizer2(string input, int settings) {
			this.cursor.Label    = input;
			this.cursor.Position = 0;
			this.tokenType       = -1;
			this.settings        = settings;
		}
		
		/// <summary>
		/// returns the lexer to it's initialized state.
		/// be sure you've set the input text first.
		/// </summary>
		public void Reset() {
			// Only the cursor is rewound; the input, the settings and the last token type stay as
			// they were.
			this.cursor.Position = 0;
		}
		
		/// <summary>
		///		Returns the current cursor position in the input buffer.
		/// </summary>
		/// <returns>The cursor position as an integer.</returns>
		public int Position() {
			int result = this.cursor.Position;
			return result;
		}
		
		/// <summary>
		///		Returns the type of token.
		/// </summary>
		public int GetState() {
			int result = this.tokenType;
			return result;
		}
		
		/// <summary>
		///		Advances the cursor to the next token.
		///		Returns an empty string when all tokens are consumed.
		/// </summary>
		public string NextToken() {
			// When LogSettings.EX accepts the input, the input itself is returned and no scanning
			// happens.
			if (LogSettings.EX(this.cursor.Label)) {
				return this.cursor.Label;
			}
			this.tokenType = -1;
			TextBuffer token = new TextBuffer();
			int quoteState = QuoteNone;
			
			for (; this.cursor.Position < this.cursor.Label.Length; this.cursor.Position++) {
				char c = this.cursor.Label[this.cursor.Position];
				
				if ((this.settings & 1) != 0) {
					// An opening quote is consumed without being added to the token.
					if (quoteState == QuoteNone) {
						if (c == '\'') {
							quoteState = QuoteSingle;
						} else if (c == '"') {
							quoteState = QuoteDouble;
						}
						if (quoteState != QuoteNone) {
							continue;
						}
					} else {
						// A backslash is dropped and makes the next character literal, so 'a\'b'
						// yields a'b; a backslash right after another one is kept as text.
						if (c == '\\' && quoteState != QuoteSingleEscape && quoteState != QuoteDoubleEscape) {
							quoteState = (quoteState == QuoteSingle) ? QuoteSingleEscape : QuoteDoubleEscape;
						} else if (
							(quoteState == QuoteSingle && c == '\'') || 
							(quoteState == QuoteDouble && c == '"')
						) {
							// Consumes the closing quote and returns the text between the quotes;
							// tokenType becomes StateQuoted only if no literal had already
							// started.
							this.cursor.Position++;
							if (this.tokenType == -1) {
								this.tokenType = StateQuoted;
							}
							return token.ToString();
						} else {
							if (quoteState == QuoteSingleEscape) {
								quoteState = QuoteSingle;
							}
							if (quoteState == QuoteDoubleEscape) {
								quoteState = QuoteDouble;
							}
							token.Append(c);
						}
						continue;
					}
				}
				
				// Characters this check accepts are skipped without ending or extending the token.
				if (LockHolder.IsWordChar(c, 'ǩ', 436)) {
					continue;
				}
				
				if (HuffmanNode.IsDigitChar(c, 'ʂ', 739) || c == '.' || c == '@') {
					if (this.tokenType == -1)
						this.tokenType = StateLiteral;

					if (this.tokenType == StateLiteral) {
						// A leading dot gets a zero in front, so .5 comes out as 0.5.
						if (c == '.' && token.Length == 0)
							token.Append('0');

						token.Append(c);
					} else if (this.tokenType == StateOperator) {
						return token.ToString();
					}
				} else if (LockHolder.IsWordChar(c, '̋', 853)) {
					if (this.tokenType == -1)
						this.tokenType = StateLiteral;

					// Keywords are tested only at the start of a token. MatchKeyword compares
					// without regard to case and moves the cursor past the word, so TRUE returns 1
					// with the cursor on the next character.
					if (token.Length > 0) {
						token.Append(c);
					} else if (this.MatchKeyword("true")) {
						return "1";
					} else if (this.MatchKeyword("false")) {
						return "0";
					} else {
						token.Append(c);
					}
				} else {
					if (this.tokenType == -1)
						this.tokenType = StateOperator;

					// Two-character forms such as **, <=, >=, ==, =~, =#, !=, && and || are joined
					// by TryAppend, then the cursor steps past the last character used.
					if (this.tokenType == StateOperator) {
						token.Append(c);
						switch (c) {
						case '*':
							this.TryAppend(token, '*');
							break;
						case '<':
							this.TryAppend(token, '=');
							break;
						case '>':
							this.TryAppend(token, '=');
							break;
						case '=':
							if (!this.TryAppend(token, '=') && !this.TryAppend(token, '~') && !this.TryAppend(token, '#')) {
								// A lone = is rejected; for a=b the reported position is 2, the
								// one-based index of the =.
								throw new ConnectorException(this.cursor.Position + 1, "Unknown operator.");
							}
							break;
						case '!':
							this.TryAppend(token, '=');
							break;
						case '&':
							this.TryAppend(token, '&');
							break;
						case '|':
							this.TryAppend(token, '|');
							break;
						}

						this.cursor.Position++;
						return token.ToString();
					}
					// An operator character ends a literal without being consumed, so the next
					// call returns it.
					if (this.tokenType == StateLiteral) {
						return token.ToString();
					}
				}
			}
			// Reached at the end of input, returning what was collected; an unclosed quote returns
			// its text so far.
			return token.ToString();
		}
		
		/// <summary>
		/// Returns false when fewer than keyword.Length characters remain; on a match the cursor
		/// advances past the keyword.
		/// </summary>
		private bool MatchKeyword(string keyword) {
			int length = keyword.Length;
			bool result;
			if (this.cursor.Label.Length < this.cursor.Position + length) {
				result = false;
			} else if (ByteConverter.SubstringRange(this.cursor.Label, this.cursor.Position, this.cursor.Position + length).ToLower() == keyword.ToLower()) {
				this.cursor.Position += length;
				result = true;
			} else {
				result = false;
			}
			return result;
		}
		
		/// <summary>
		/// Looks only at the character right after the cursor; on a match it appends that character
		/// and moves onto it, leaving the final step to the caller.
		/// </summary>
		private bool TryAppend(TextBuffer token, char next) {
			bool result;
			if (this.cursor.Position + 1 >= this.cursor.Label.Length || this.cursor.Label[this.cursor.Position + 1] != next) {
				result = false;
				return result;
			}
			
			token.Append(next);
			this.cursor.Position++;
			result = true;
			return result;
		}
		
		/// <summary>
		///	Parses a string into tokens.
		/// </summary>
		/// <param name="text">The string to parse.</param>
		public static void Tokenize(string text) {
			// Stops when LogSettings.EX accepts a returned token; a ConnectorException ends the
			// loop and is logged, not rethrown.
			Tokenizer2 tokenizer = new Tokenizer2(text);
			try {
				string token = tokenizer.NextToken();
				while (!LogSettings.EX(token)) {
					CachedFeedSource.DebugLog<string>(token, 262, 375);
					token = tokenizer.NextToken();
				}
			} catch (ConnectorException ex) {
				CachedFeedSource.DebugLog<string>(LogSettings.MT(ex), 839, 822);
			}
		}
		
		internal static DateTime ReadTimestamp(int value, char marker) {
			// Returns the current UTC time, whatever the arguments are.
			return DateTime.UtcNow;
		}
		
		internal static nsoftware.Sys.Internal.Public.SecHandle AcquireCredentials<T0, T1, T2>(int flags, bool inbound, bool outbound, bool useDefault, int protocol, T0 package, T2 principal, IntPtr authData, T1 handle, short x, char y) where T0 : class where T1 : nsoftware.Sys.Internal.Public.SecHandle where T2 : class {
			// package and principal go through an as string cast, so objects that are not strings
			// arrive as null.
			return nsoftware.Sys.Internal.Public.CertLib.AcquireCredentials(flags, inbound, outbound, useDefault, protocol, package as string, principal as string, authData, handle);
		}
		
		internal static void BeginDataLoad<T0>(T0 data, short x, int num) where T0 : DataTable {
			// BeginLoadData suspends notifications, index maintenance and constraints on the table
			// until EndLoadData is called.
			data.BeginLoadData();
		}
	}
}
