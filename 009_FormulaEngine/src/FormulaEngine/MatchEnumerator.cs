using System;
using System.Text.RegularExpressions;

namespace FormulaEngine
{

	/// <summary>This class implements regex matchers.
	/// 
	/// </summary>
    sealed class MatchEnumerator
    {

        /// <summary> Constructs a matcher.
        /// 
        /// </summary>
        /// <param name="input">the sequence to match according to the pattern.
        /// 
        /// </param>
        /// <param name="matches">
        /// 
        /// </param>
        public MatchEnumerator(string input, System.Text.RegularExpressions.MatchCollection matches)
        {
            // holds the input string
            this.input = input;

            // holds the matcher
            this.matches = matches;

            // call the matcher
            this.Reset();
        }

        // Holds the Matches of the Regex. 
        private System.Text.RegularExpressions.MatchCollection matches = null;

        // Holds the iterator counter
        private int matchIndex = 0;

        // Holds the extracted Match  
        private System.Text.RegularExpressions.Match currentMatch = null;

        // Holds the extracted Match start 
        private int matchStart = 0;

        // Holds the extracted Match end
        private int matchEnd = 0;

        // Holds the previously extracted Match end
        private int previousMatchEnd = 0;

        // Holds the found flag
        private bool found = false;

        // Holds the input string
        private string input = "";


        /// <summary> Returns whether the input sequence contained a match.
        /// 
        /// </summary>
        /// <returns> 
        /// </returns>
        public bool IsSuccess()
        {
            bool result = this.found;
            return result;
        }


        /// <summary>Attempts to find the next subsequence of the input sequence that matches the pattern.
        /// 
        /// </summary>
        /// <returns> 
        /// </returns>
        public bool MoveNext()
        {
            bool hasNext = false;
            if (this.matches != null)
            {
                hasNext = (this.matchIndex < this.matches.Count);
                if (hasNext)
                {
                    // The index advances before the position fields change, and previousMatchEnd
                    // keeps the end of the match before this one.
                    currentMatch = this.matches[this.matchIndex++];
                    this.previousMatchEnd = this.matchEnd;
                    this.matchStart = this.currentMatch.Index;
                    this.matchEnd = this.matchStart + this.currentMatch.Length;
                }
                else
                {
                    currentMatch = null;
                }
            }

            bool Returnvalue = hasNext;
            return Returnvalue;
        }


        /// <summary> Returns the input subsequence captured by the given group.
        /// 
        /// </summary>
        /// <param name="group">the index of the group.
        /// 
        /// </param>
        public string GetGroupValue(int group)
        {
            // This throws NullReferenceException after the last match or when nothing matched,
            // because currentMatch is null then.
            string value = this.currentMatch.Groups[group].Value;
            return value;
        }


        /// <summary> Find the regex.
        /// 
        /// </summary>
        public void Reset()
        {

            matchIndex = 0;
            currentMatch = null;
            this.matchStart = 0;
            this.matchEnd = 0;
            previousMatchEnd = 0;

            // Reset moves onto the first match at once, so found records whether any match exists,
            // and the first MoveNext call returns the second match.
            found = this.MoveNext();
        }
    }
}
