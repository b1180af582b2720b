namespace FormulaEngine
{
	/// <summary> This class represent a single configuration option.
	/// 
	/// </summary>
	sealed class ConfigEntry
	{
		
		/// <summary> Returns whether the entry consists of a key without a value.
		/// 
		/// </summary>
		/// <returns> <b> true </b> if the entry has no value, <b> false </b> otherwise.
		/// </returns>
		public bool IsKeyOnly()
		{
			bool result = this.keyOnly;
			return result;
		}
		
		
		/// <summary> Asks if a given key matches this entry.
		/// 
		/// </summary>
		/// <param name="otherKey">Key to test.
		/// </param>
		/// <returns> <b> true </b> if they match, <b> false </b> otherwise.
		/// </returns>
		public bool MatchesKey(string otherKey)
		{
			return TextConverter.EqualsIgnoreCase(this.key, otherKey);
		}
		
		
		/// <summary>Returns the key of this option.
		/// 
		/// </summary>
		public string GetKey()
		{
			string result = this.key;
            return result;
		}
		
		

		/// <summary> Returns the value as a string.
		/// 
		/// </summary>
		public string GetValue()
		{
			string result = this.value;
            return result;
        }
		
		

		/// <summary> Returns the value as a string.
		/// 
		/// </summary>
		public string GetStringValue()
		{
			string result = this.value;
			return result;
		}
		
		
		/// <summary> Returns the value as a boolean.
		/// 
		/// </summary>
		/// <seealso cref="CodedException" />
		public bool GetBool()
		{

			// Matching ignores case and surrounding white space. Only 1, yes, true and 0, no,
			// false are accepted; anything else throws code 202.
			string text = this.value.ToLower().Trim();

			if (text.Equals("1") || text.Equals("yes") || text.Equals("true"))
				return true;
			
			if (text.Equals("0") || text.Equals("no") || text.Equals("false"))
				return false;
			
			throw new CodedException(202,  "Error parsing boolean value \"" + this.key + "\": [" + value + "]");
		}
		
		
		/// <summary> Returns the value as an 32-bit signed integer.
		/// 
		/// </summary>
		/// <seealso cref="CodedException" />
		public int GetInt()
		{
			
			string text = this.value.ToLower().Trim();
			
			try
			{
				// A 0x prefix selects hex parsing. Any parse failure, including overflow, becomes
				// code 202.
				if (text.StartsWith("0x"))
					return (int) TextConverter.ParseHexInt(text.Substring(2));
				else
					return int.Parse(text);
			}
			catch (System.Exception)
			{
				throw new CodedException(202,  "Error parsing integer value \"" + this.key + "\": [" + value + "]");
			}
		}
		
		
		/// <summary> Returns the value as a 64-bit long integer.
		/// 
		/// </summary>
		/// <seealso cref="CodedException" />
		public long GetLong()
		{
			string text = this.value.ToLower().Trim();
			
			try
			{
				if (text.StartsWith("0x"))
					return TextConverter.ParseHexLong(text.Substring(2));
				else
					return long.Parse(text);
			}
			catch (System.Exception)
			{
				throw new CodedException(202,  "Error parsing long value \"" + this.key + "\": [" + value + "]");
			}
		}
		
		
		// configuration option key
		private string key = "";
		
		// configuration option value
		private string value = "";
		
		// if true any query is true, used for no-argument entries
		private bool keyOnly = false;
		
		// indice
		private int index = - 1;
		
		
		/// <param name="text">String to parse.
		/// </param>
		public ConfigEntry(string text)
		{
			if (text == null || text.Length == 0)
				return ;

			// The split happens at the first '=', so later '=' characters stay in the value.
			// "a=b=c" gives the key "a" and the value "b=c".
			int x = text.IndexOf(("=").ToCharArray()[0]);
			if (x == - 1)
			{
				keyOnly = true;
				this.key = text.Trim();
			}
			else
			{
				this.key = text.Substring(0, (x) - (0)).Trim();

				// A trailing '=' with nothing after it leaves the value empty.
				if (x < text.Length - 1)
					this.value = text.Substring(x + 1).Trim();

				if (this.value.StartsWith("\""))
				{
					int l = this.value.Length;
					// One pair of surrounding quotes is stripped. A missing closing quote only
					// drops the opening one, e.g. "\"abc" gives "abc".
					if (l > 1 && this.value[l - 1] == '"')
						l--;
					this.value = this.value.Substring(1, (l) - (1));
				}
			}
			
			// Check if entry is an array
			x = this.key.IndexOf(("[").ToCharArray()[0]);
			// An indexed key such as "name[3]" becomes the key "name" with index 3. Text after ']'
			// is appended back onto the key.
			if (x != - 1)
			{
				int y = this.key.IndexOf(("]").ToCharArray()[0], x);
				if (y < 0)
					y = this.key.Length;
				// "[]" parses an empty string and throws FormatException, because y == x + 1, not
				// x.
				if (y != x)
					index = int.Parse(this.key.Substring(x + 1, (y) - (x + 1))); ;
				this.key = this.key.Substring(0, (x) - (0)) + ((y == this.key.Length) ? "" : this.key.Substring(y + 1));
			}
		}
	}
}
