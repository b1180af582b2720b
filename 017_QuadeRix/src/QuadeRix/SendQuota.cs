/*
 * Holds the three send-quota figures from a GetSendQuota reply as text: the 24-hour limit, the
 * send rate and the count sent in the last 24 hours. The client resets and refills one instance
 * per call and hands it out by reference, and Clone copies the current texts into a new instance.
 */
using System;

namespace QuadeRix
{
	internal sealed class SendQuota : ICloneable
	{
		private TextBuffer2 max24HourSend = new TextBuffer2();
		private TextBuffer2 maxSendRate = new TextBuffer2();
		private TextBuffer2 sentLast24Hours = new TextBuffer2();

		/// <summary>
		/// The argument order is send rate, then the 24-hour limit, then the sent count; Clone
		/// passes its values in that same order.
		/// </summary>
		public SendQuota(string p_maxSendRate, string p_max24HourSend, string p_sentLast24Hours)
		{
			this.max24HourSend.Set(p_max24HourSend);
			this.maxSendRate.Set(p_maxSendRate);
			this.sentLast24Hours.Set(p_sentLast24Hours);
		}

		public SendQuota()
		{
			this.Reset();
		}

		public void Reset()
		{
			max24HourSend.Reset();
			maxSendRate.Reset();
			sentLast24Hours.Reset();
		}

		public string GetMax24HourSend()
		{
			return max24HourSend.GetText();
		}

		public string GetMaxSendRate()
		{
			return maxSendRate.GetText();
		}

		public string GetSentLast24Hours()
		{
			return sentLast24Hours.GetText();
		}

		public void SetMax24HourSend(string p_value)
		{
			max24HourSend.Set(p_value);
		}

		public void SetMaxSendRate(string p_value)
		{
			maxSendRate.Set(p_value);
		}

		public void SetSentLast24Hours(string p_value)
		{
			sentLast24Hours.Set(p_value);
		}

		public object Clone()
		{
			return (new SendQuota(this.maxSendRate.GetText(), max24HourSend.GetText(), this.sentLast24Hours.GetText()));
		}
	}
}
