/*
 * Stores a value, a fragment, a separator and a count, and renders value and fragment as a quoted
 * name followed by the fragment in angle brackets. Equality and hashing look only at fragment and
 * count.
 */
#region

using System;
using MelmeTro;

#endregion

namespace QuadeRix
{
	internal sealed class DisplayText : EdiNodeBase
	{
		/// <summary>
		/// The shorter constructors chain into the four-argument one, so missing strings default to
		/// "" and the count to 0.
		/// </summary>
		public DisplayText() : this("", "", "", 0)
		{
		}



		public DisplayText(string eventId) : this("", eventId, "", 0)
		{
		}



		public DisplayText(string eventId, int logCount) : this("", eventId, "", logCount)
		{
		}



		public DisplayText(string id, string eventId, string eventInfo, int logCount)
		{
			this.value = id;
			this.fragment = eventId;
			this.separator = eventInfo;
			this.count = logCount;
		}



		public string GetValue()
		{
			return this.value;
		}



		public string GetFragment()
		{
			return this.fragment;
		}



		public string GetSeparator()
		{
			return this.separator;
		}



		public int GetCount()
		{
			return this.count;
		}



		public void SetValue(string v)
		{
			this.value = v;
		}



		public void SetFragment(string v)
		{
			this.fragment = v;
		}



		public void SetSeparator(string v)
		{
			this.separator = v;
		}



		public void SetCount(int v)
		{
			this.count = v;
		}



		/// <summary>
		/// The value must be non-null because its Length is read. For value Ann and fragment x the
		/// result is "Ann" &lt;x&gt;, with the quotes included; an empty value yields just x.
		/// </summary>
		public string BuildDisplay()
		{
			string result;
			if (this.value.Length > 0)
			{
				result = String.Concat(new object[]
				{
					"\"",
					this.value,
					"\" <",
					this.fragment,
					">"
				});
			}
			else
			{
				result = this.fragment;
			}
			return result;
		}



		/// <summary>
		/// Fragment is compared with culture-sensitive CompareTo, together with count. Value and
		/// separator are ignored, so texts that differ only in display value are equal.
		/// </summary>
		public override bool Equals(object v)
		{
			bool result2;
			if (v is DisplayText)
			{
				DisplayText other = (DisplayText)v;
				result2 = (this.fragment.CompareTo(other.GetFragment()) == 0 && this.count == other.GetCount());
			}
			else
			{
				result2 = false;
			}
			return result2;
		}



		/// <summary>
		/// Hashing the fragment with the current-culture comparer matches the comparison Equals
		/// uses; count is then XORed in, and a null fragment contributes 0.
		/// </summary>
		public override int GetHashCode()
		{
			return (this.fragment == null ? 0 : StringComparer.CurrentCulture.GetHashCode(this.fragment)) ^ this.count;
		}



		public override object Clone()
		{
			return MemberwiseClone();
		}

		private string value = "";

		private string fragment = "";

		private string separator = "";

		private int count = 0;

		public const int KindNone = 0;

		public const int KindSingle = 1;

		public const int KindPair = 2;
	}
}
