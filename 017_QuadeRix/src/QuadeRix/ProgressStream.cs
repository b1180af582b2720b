/*
 * Wraps a StreamWrapper, counts the bytes read through it and reports progress to a MimeMessage as
 * a value scaled from begin toward end. A report goes out only after a step-sized batch of bytes.
 * The counters live in a FormulaParser.ParseCursor: firstValue is bytes seen, secondValue the
 * count at the last report, and its position field holds end.
 */
#region


#endregion

namespace QuadeRix
{
	internal sealed class ProgressStream : StreamWrapper
	{
		internal ProgressStream(StreamWrapper read_stream, long amount, int begin, int end, MimeMessage reporter, object paramList)
		{
			this.progress = new FormulaParser.ParseCursor();
			this.progress.firstValue = 0L;
			this.progress.secondValue = 0L;
			this.progress.source = read_stream;
			this.amount = amount;
			this.begin = begin;
			this.progress.position = end;
			this.progress.context = reporter;
			this.state = paramList;
			// With amount 1000, begin 10 and end 20 the step is 100 bytes per report; when end is
			// not above begin the step is 1000000.
			this.position = ((end > begin) ? (this.amount / (end - begin)) : 1000000L);
		}



		/// <summary>
		/// Continuing the example, after 250 bytes with the last report at 0 the gap exceeds 100,
		/// so 10 + 250*10/1000 = 12 is reported under a lock on the shared state object. An amount
		/// of 0 skips the report but still resets the baseline.
		/// </summary>
		private void ReportProgress(int count)
		{
			this.progress.firstValue += count;
			if (this.progress.firstValue - this.progress.secondValue > this.position)
			{
				lock (this.state)
				{
					if (this.amount != 0L)
					{
						this.progress.context.OnPartProgress(this.begin + (int)(this.progress.firstValue * (long)(this.progress.position - this.begin) / this.amount));
					}
					this.progress.secondValue = this.progress.firstValue;
				}
			}
		}



		public override int ReadByte()
		{
			int result = this.progress.source.ReadByte();
			this.ReportProgress(1);
			return result;
		}



		public override int Read(byte[] v)
		{
			int result = this.progress.source.Read(v);
			this.ReportProgress(result);
			return result;
		}



		public override int ReadBlock(byte[] v, int offset, int count)
		{
			int result = this.progress.source.ReadBlock(v, offset, count);
			this.ReportProgress(result);
			return result;
		}



		/// <summary>
		/// Seeking adds v to the count but reports nothing until the next read.
		/// </summary>
		public override long SeekTo(long v)
		{
			long result = base.SeekTo(v);
			this.progress.firstValue += v;
			return result;
		}



		public override void Flush()
		{
			this.progress.source.Flush();
		}

		private long amount;

		private int begin;

		private FormulaParser.ParseCursor progress;
	}
}
