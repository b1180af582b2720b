/*
 * Turns a pattern string and bit flags into a pattern object that holds the text and .NET
 * RegexOptions. It then matches input through IdeaCore.MatchPattern and wraps the result in a
 * MatchEnumerator. The static Replace builds a helper with no flags, matches once, and returns
 * either the input or the enumerator's replacement result.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Collections;

namespace HttpOpsl
{
	internal sealed class RegexHelper {
		private CertificateUtils.RegexPattern pattern;

		/// <summary>
		/// With flags 0, the only option set is CultureInvariant.
		/// </summary>
		public RegexHelper(string pattern) : this(pattern, 0) {
			
		}
		
		/// <summary>
		/// Bit 1 adds Singleline. Bit 2 adds Multiline only when bit 1 is clear, so flags 3 give
		/// Singleline alone. Bit 4 adds IgnoreCase. For example, flags 6 give Multiline, IgnoreCase
		/// and CultureInvariant.
		/// </summary>
		public RegexHelper(string pattern, int flags) {
			this.pattern = new CertificateUtils.RegexPattern();
			System.Text.RegularExpressions.RegexOptions regexOptions = System.Text.RegularExpressions.RegexOptions.None;
			this.pattern.Options = regexOptions;
			System.IComparable emptyPattern = "";
			this.pattern.Pattern = emptyPattern as System.String;
			System.Text.RegularExpressions.RegexOptions regexOptions1 = System.Text.RegularExpressions.RegexOptions.None;
			this.pattern.Options = regexOptions1;
			System.Boolean flag = (1 & flags) == 1;
			if (flag) {
				RegexHelper helper1 = this;
				System.Text.RegularExpressions.RegexOptions regexOptions2 = helper1.pattern.Options | System.Text.RegularExpressions.RegexOptions.Singleline;
				helper1.pattern.Options = regexOptions2;
			} else {
				System.Boolean flag1 = (2 & flags) == 2;
				if (flag1) {
					RegexHelper helper2 = this;
					System.Text.RegularExpressions.RegexOptions regexOptions3 = helper2.pattern.Options | System.Text.RegularExpressions.RegexOptions.Multiline;
					helper2.pattern.Options = regexOptions3;
				}
			}
			System.Boolean flag2 = (4 & flags) == 4;
			if (flag2) {
				RegexHelper helper3 = this;
				System.Text.RegularExpressions.RegexOptions regexOptions4 = helper3.pattern.Options | System.Text.RegularExpressions.RegexOptions.IgnoreCase;
				helper3.pattern.Options = regexOptions4;
			}
			// CultureInvariant is added whatever the flags, so IgnoreCase comparisons do not
			// depend on the current culture.
			System.Text.RegularExpressions.RegexOptions regexOptions5 = this.pattern.Options | System.Text.RegularExpressions.RegexOptions.CultureInvariant;
			this.pattern.Options = regexOptions5;
			System.IEquatable<System.String> patternText = pattern;
			this.pattern.Pattern = (System.String)(System.Object)patternText;
		}
		
		public MatchEnumerator Match(string input) {
			System.Object result = new MatchEnumerator(input, IdeaCore.MatchPattern<System.String, System.String>(input, this.pattern.Pattern, this.pattern.Options, 126, 81));
			return result as MatchEnumerator;
		}

		
		public static string Replace(string input, string pattern, string replacement) {
			System.Object result1 = new RegexHelper(pattern, 0);
			System.Object result2 = ((RegexHelper)result1).Match(input);
			System.Collections.IEnumerable result3;
			System.Boolean flag = (result2 as MatchEnumerator).HasMatch();
			// When HasMatch is false, the original input string is returned and the enumerator's
			// Replace is never called.
			if (!flag) {
				result3 = input;
			} else {
				result3 = (result2 as MatchEnumerator).Replace(replacement);
			}
			return result3 as System.String;
		}
	}
}
