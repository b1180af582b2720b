/*
 * Defines an assembly-level attribute whose Text and Caption are kept as the Key and Value of one
 * internal KeyValue entry. It also holds static helpers. Each helper does one operation only when
 * the XOR of two key arguments matches a set constant, and otherwise returns a fixed fallback.
 */
namespace Formattersu
{
	using System;

    [AttributeUsage(AttributeTargets.Assembly)]
	public class AssemblyTextAttribute : Attribute
	{
		private string label;
		private MelmeTro.Formatters.implode.KeyValue entry;

		/// <summary>
		/// Both properties start as empty strings rather than null, so reading them before
		/// assignment gives "".
		/// </summary>
		public AssemblyTextAttribute()
		{
			entry = new MelmeTro.Formatters.implode.KeyValue();
			entry.Key = "";
			label = "";
			entry.Value = "";
		}

		public string Text
		{
			get
			{
				return (string)entry.Key;
			}
			set
			{
				entry.Key = value;
			}
		}

		public string Caption
		{
			get
			{
				return (string)entry.Value;
			}
			set
			{
				entry.Value = value;
			}
		}

        /// <summary>
        /// Returns sFont.Width only when cr XOR nl equals 99; any other key pair returns the
        /// constant 0.35707316f.
        /// </summary>
        internal static float ComputeWidthRatio(ref System.Drawing.SizeF sFont, char nl, short cr)
		{
			float num;
            switch ((cr ^ nl) - 99)
			{
				case 0:
					num = sFont.Width;
					break;

				default:
					num = 0.35707316f;
					break;
			}
			return num;
		}

		internal static DateTime AddOffset(ref DateTime dateNow, double amount, short shorts, char nl)
		{
			DateTime datetrans;
            // A XOR of 16 adds hours and 17 adds days; for example, keys whose XOR is 17 go to
            // case 1 and call AddDays. Any other pair returns default(DateTime), not dateNow.
            switch ((nl ^ shorts) - 16)
			{
				case 0:
					datetrans = dateNow.AddHours(amount);
					break;

				case 1:
					datetrans = dateNow.AddDays(amount);
					break;

				default:
					datetrans = new DateTime();
					break;
			}
			return datetrans;
		}

		internal static DateTime GetTimestamp(short first, int second)
		{
			DateTime ret;
			// The current local time is returned only when second XOR first equals 31; otherwise
			// the result is default(DateTime).
			switch ((second ^ first) - 31)
			{
				case 0:
					ret = DateTime.Now;
					break;

                default:
					ret = new DateTime();
                    break;
			}
			return ret;
		}
	}
}
