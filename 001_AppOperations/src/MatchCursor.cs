/*
 * Walks a regex match collection one match at a time, keeping the current match, its start and end
 * offsets, and the end of the previous match.
 */
using System;
using System.Text.RegularExpressions;

namespace App.Operations {
    internal sealed class MatchCursor {
        private MatchCollection matches = null;
        private int position = 0;
        private Match current = null;
        private int start = 0;
        private int end = 0;
        private int previousEnd = 0;
        private bool hasCurrent = false;
        private string line = "";

        public MatchCursor(string line, MatchCollection matches) {
            this.line = line;
            this.matches = matches;
            this.Reset();
        }
        /// <summary>
        /// Set only by Reset, from whether its first Advance found a match.
        /// </summary>
        public bool HasCurrent() {
            bool d = hasCurrent;
            return d;
        }
        /// <summary>
        /// Returns false once every match is consumed, clearing current; with a null collection it
        /// returns false and changes nothing.
        /// </summary>
        public bool Advance() {
            bool d = false;
            bool e;

            if (this.matches != null) {
                d = position < this.matches.Count;
                if (d) {
                    this.current = this.matches[position++];
                    this.previousEnd = this.end;
                    this.start = this.current.Index;
                    // End is exclusive: a match at index 4 with length 3 gives end 7.
                    this.end = this.start + this.current.Length;
                } else {
                    this.current = null;
                }
            }
            e = d;

            return e;
        }
        /// <summary>
        /// Needs a current match; after Advance returns false, current is null and this throws.
        /// </summary>
        public string GetGroupValue(int group) {
            var d = this.current.Groups[group].Value;

            return d;
        }
        public void Reset() {
            this.position = 0;
            this.current = null;
            this.start = 0;
            this.end = 0;
            // Zeroing end first makes the first match's previous end 0.
            this.previousEnd = 0;

            this.hasCurrent = this.Advance();
        }
    }
}
