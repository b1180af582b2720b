/*
 * Steps through a regex MatchCollection one match at a time, tracking the current match, its start
 * and end, and the previous match's end. The constructor calls Reset, which already advances onto
 * the first match, so callers read that match before calling MoveNext.
 */
namespace FormulaEngine {
    using System;
    using System.Text.RegularExpressions;
    
    
    internal sealed class MatchCursor {
        
        private MatchCollection matches = null;
        
        private int position = 0;
        
        private Match current = null;
        
        private int matchStart = 0;
        
        private int matchEnd = 0;
        
        /// <summary>
        /// End of the match before the current one; with matches at 3 (length 2) then 7 (length 4),
        /// the second step gives previousEnd 5, matchStart 7, matchEnd 11.
        /// </summary>
        private int previousEnd = 0;
        
        /// <summary>
        /// Set only by Reset, so it tells whether a first match existed, not whether the cursor
        /// still sits on one.
        /// </summary>
        private bool hasMatch = false;
        
        private string input = "";
        public MatchCursor(string input, MatchCollection matches) {
            this.input = input;
            this.matches = matches;
            this.Reset();
        }
        
        public bool HasMatch() {
            bool b = hasMatch;
            return b;
        }
        
        /// <summary>
        /// With a null collection this returns false and leaves current as it was; stepping past
        /// the last match sets current to null.
        /// </summary>
        public bool MoveNext() {
            bool b = false;
            if ((this.matches != null)) {
                b = (position < this.matches.Count);
                if (b) {
                    this.current = this.matches[position++];
                    this.previousEnd = this.matchEnd;
                    this.matchStart = current.Index;
                    this.matchEnd = (this.matchStart + current.Length);
                }
                else {
                    this.current = null;
                }
            }
            return b;
        }
        
        /// <summary>
        /// Needs a current match; after the matches run out current is null and this throws.
        /// </summary>
        public string GetGroupValue(int group) {
            string b = this.current.Groups[group].Value;
            return b;
        }
        
        public void Reset() {
            this.position = 0;
            this.current = null;
            this.matchStart = 0;
            this.matchEnd = 0;
            this.previousEnd = 0;
            this.hasMatch = this.MoveNext();
        }
    }
}
