/*
 * Walks a regex MatchCollection over its source text and rebuilds that text with each match
 * replaced. MoveNext advances through the matches while tracking where the previous match ended
 * and where the current one starts and ends; GetSegment and GetRemainder use these to slice the
 * text between and after matches. AppendReplaced drives Reset, MoveNext and these slices in order,
 * and Replace runs it into a new TextBuilder.
 */
namespace SmtpOpsu
{
	using System.Text.RegularExpressions;

	internal sealed class MatchEnumerator
	{
		private MatchCollection matches;
		private Match current;
		private int matchEnd;
		private int previousEnd;
		/// <summary>
		/// Tag is the index of the next match, Length the start index of the current match,
		/// IsPrimitive whether Reset found a first match, and Description the source text.
		/// </summary>
		private FlagField.MatchState state;

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct BitBuffer
		{
			internal long[] words;
			internal int count;
		}

		public MatchEnumerator(string text, MatchCollection matchCollection)
		{
			this.matches = null;
            this.state.Tag = 0;
			this.current = null;
            this.state.Length = 0;
			this.matchEnd = 0;
			this.previousEnd = 0;
            this.state.IsPrimitive = false;
            this.state.Description = (string)"";

            this.state.Description = (string)text;
            this.matches = matchCollection;
            this.Reset();
		}

		public bool HasMatch()
		{
            return this.state.IsPrimitive;
		}

		/// <summary>
		/// Past the last match only current is cleared; previousEnd and matchEnd stay, so
		/// GetRemainder still returns the text after the final match.
		/// </summary>
		public bool MoveNext()
		{
            bool found = false;

			if( this.matches != null ) {
				found = ( this.state.Tag < SmtpOpsException.CountMatches<MatchCollection>(this.matches, '\u026F', 576) );

				if( found ) {
                    this.current = ExtendedCertificatesAndCertificates.GetMatchAt<MatchCollection>(this.matches, this.state.Tag++, '\u0372', 823);
					this.previousEnd = this.matchEnd;
                    this.state.Length = TaggedStringValue.GetCaptureIndex<Capture>(this.current, '\u02E6', '\u0297');
					this.matchEnd = this.state.Length + RsaParametersKey.GetCaptureLength<Capture>(this.current, 93, 47);
				}
				else {
					this.current = null;
				}
			}

			return found;
		}

		public string GetGroupValue(int index)
		{
			object value = GroupLookup.GetGroup<GroupCollection>(ElGamalParameters.GetMatchGroups<Match>(this.current, 869, 792), index, 885, '\u0336').Value;
			return value as string;
		}

		public void Reset()
		{
            this.state.Tag = 0;
			this.current = null;
            this.state.Length = 0;
			this.matchEnd = 0;
			this.previousEnd = 0;
            this.state.IsPrimitive = this.MoveNext();
		}

		public string GetSegment()
		{
			return CertificateCodec.SubstringRange(this.state.Description, this.previousEnd, this.state.Length) as string;
		}

		public void AppendMatch(TextBuilder builder, string replacement)
		{
			builder.Append(HmacSha256.GetMatchResult<string, Match>(this.current, replacement, '\u010B', 319));
		}

		public string GetRemainder()
		{
			return CertificateCodec.SubstringFrom(this.state.Description, this.matchEnd) as string;
		}

        /// <summary>
        /// Example: text a1b2c with matches 1 and 2 gives a, the first match result, b, the second
        /// match result, then c. With no matches the segment is empty and the remainder is the
        /// whole text. The closing Reset leaves the enumerator at its first match again.
        /// </summary>
        public void AppendReplaced(TextBuilder builder, string replacement)
        {
            this.Reset();
            builder.Append(this.GetSegment());

            // The text before the first match is copied above; text between later matches is
            // appended before each of them.
            if( this.HasMatch() ) {
                do {
                    if( this.state.Tag > 1 ) builder.Append(this.GetSegment());
                    this.AppendMatch(builder, replacement);
                } while( this.MoveNext() );
            }

            builder.Append(this.GetRemainder());
            this.Reset();
        }

		public string Replace(string replacement)
		{
			object builder = new TextBuilder();
			this.AppendReplaced((TextBuilder)builder, replacement);
			return (builder as TextBuilder).ToString() as string;
		}
	}
}
