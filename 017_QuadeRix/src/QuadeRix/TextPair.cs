using System;
namespace QuadeRix
{
	internal sealed class TextPair : EdiNodeBase
	{
		private string name;
		private string value;
		/// <summary>
		/// Both texts start empty rather than null.
		/// </summary>
		public TextPair()
		{
			this.name = "";
			this.value = "";
		}
		public TextPair(string name, string value)
		{
			this.name = name;
			this.value = value;
		}
		public string GetFirst()
		{
			return (this.name as IComparable) as string;
		}
		public void SetFirst(string name)
		{
			this.name = name;
		}
		public string GetSecond()
		{
			return (this.value as ICloneable) as string;
		}
		public void SetSecond(string value)
		{
			this.value = value;
		}
		/// <summary>
		/// A state machine that only exits at state 11; the next state often comes from table
		/// entries, so the path depends on their contents.
		/// </summary>
		internal static int ComputeCode(ref DateTime rt, char c1, char c2)
		{
			int result = 0;
			int repeatcounter = 0;
			int[] counterTable = DecryptingStream2.CounterTable;
			byte[] parseTable = KeywordParser.parseTable;
			byte[] lookup = ByteTables.Lookup;
			byte[] defaults = DefaultBagAttributes.Defaults;
			byte[] resourceBytes = MelmeTro.src.switchPort_rst.ResourceBytes;
			int state = 2;
			while (true)
			{
				switch (state)
				{
				case 0:
					state = (((c2 ^ c1) - 18 ^ repeatcounter) == 0) ? lookup[108] / 2 : 5;
					break;
				case 2:
					repeatcounter = 0;
					state = parseTable[55] - parseTable[38];
					break;
				case 3:
				// The result becomes the minute of rt, 0 to 59, unless a later state overwrites
				// it.
				case 4:
					result = rt.Minute;
					state = defaults[209] / 7;
					break;
				// From here the result is 7, then state 8 bumps repeatcounter and state 11
				// returns.
				case 5:
					result = 7;
					state = 8;
					break;
				case 7:
					state = 0;
					break;
				case 8:
					repeatcounter++;
					state = 11;
					break;
				case 9:
					state = resourceBytes[455] - 89;
					break;
				case 10:
					state = 8;
					break;
				case 11:
					return result;
				default:
					state = counterTable[167] - 58048;
					break;
				}
			}
		}
	}
}
