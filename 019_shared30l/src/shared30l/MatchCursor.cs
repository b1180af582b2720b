using System;
using System.Text.RegularExpressions;

namespace shared30l
{
	/// <summary>
	/// Walks through the matches of a regex over a text and provides simple
	/// replacement of the matched strings using a regex result pattern.
	/// </summary>
	internal sealed class MatchCursor
	{
		private MatchCollection _matches = null;
		private int _currentMatch = 0;
		private Match _match = null;
		private int _matchIndex = 0;
		private int _nextIndex = 0;
		private int _priorIndex = 0;
		private bool _isdone = false;
		private string _text = "";

		public MatchCursor(string text, MatchCollection matches)
		{
			_text  = text;
			_matches = matches;
			
			Reset();
		}

		/// <summary>
		/// return true if the text had a match
		/// when the cursor was last reset.
		/// </summary>
		/// <returns></returns>
		public bool IsMatching()
		{
			return _isdone;
		}
		
		/// <summary>
		/// moves to the next match and returns true
		/// if there is one.
		/// </summary>
		/// <returns></returns>
		public bool MoveNext()
		{
			bool haveNext = false;
			
			if (_matches != null)
			{
				haveNext = (_currentMatch < _matches.Count);

				if(haveNext)
				{
					_match = _matches[_currentMatch++];
					// The gap runs from the end of the previous match, so for "a1b22c" with
					// matches "1" and "22" the text preceding "22" is "b".
					_priorIndex = _nextIndex;
					_matchIndex = _match.Index;
					_nextIndex = _matchIndex + _match.Length;
				}
				else
				{
					_match = null;
				}
			}

			return haveNext;
		}

		public bool IsMatchPending()
		{
			return _isdone;
		}
		
		public bool IsCaptureEmpty(int i)
		{
			string s = GetGroupValue(i);
			return ((s == null) || (s.Length == 0));
		}
		
		public String GetGroupValue(int i)
		{
			// This needs a current match; _match is null before any match and after the last one.
			string ret = _match.Groups[i].Value;
			return ret;
		}


		public void Reset()
		{
			_currentMatch = 0;
			_match = null;
			_matchIndex = 0;
			_nextIndex = 0;
			_priorIndex = 0;
			// MoveNext already positions the cursor on the first match, so _isdone records whether
			// the text has any match at all.
			_isdone = MoveNext();
		}

		public string GetPrecedingText()
		{
			string ret = _text.Substring(_priorIndex, _matchIndex - _priorIndex);
			return ret;
		}

		public void AppendMatchReplacement(System.Text.StringBuilder sb, String pattern)
		{
			sb.Append(_match.Result(pattern));
		}

		public string RenderCurrent(string pattern)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			this.AppendMatchReplacement(sb, pattern);
			return sb.ToString();
		}

		public String GetRemainingText()
		{
			// _nextIndex keeps the end of the last match after MoveNext returns false, so this
			// yields the tail after it, or the whole text when nothing matched.
			string ret = _text.Substring(_nextIndex, _text.Length - _nextIndex);
			return ret;
		}

		public void AppendAllMatches(System.Text.StringBuilder sb, string pattern)
		{			
			this.Reset();
			
			if (_isdone)
			{
				// A do-while is used because Reset has already moved onto the first match.
				do
				{
					sb.Append(this.GetPrecedingText());
					this.AppendMatchReplacement(sb, pattern);
				}
				while (MoveNext());
			}
			
			sb.Append(this.GetRemainingText());
			
			// The cursor is left back on the first match.
			this.Reset(); // for more convenience for the users.
		}
		
		public string ReplaceAll(string pattern)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			AppendAllMatches(sb, pattern);
			return sb.ToString();
		}
		
	}
}
