using System;

namespace FenreNix
{
	internal static class NumberFormatter
	{
		internal static DateTime Y(ref DateTime time, long ticks, int key1, char key2) {
			return time.AddTicks(ticks);
		}

		/// <summary>
		/// The name and the flag of a configuration entry or an XML attribute; D and U are other
		/// names of Name and IsFlag.
		/// </summary>
		internal sealed class ParseState
		{
			internal string Name;
			internal bool IsFlag;

			internal string D {
				get { return Name; }
				set { Name = value; }
			}

			internal bool U {
				get { return IsFlag; }
				set { IsFlag = value; }
			}
		}
	}
}
