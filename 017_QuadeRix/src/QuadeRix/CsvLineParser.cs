using System;
using System.Collections;
using System.Security;
using System.Threading;
using System.Web;
using MelmeTro;

namespace QuadeRix
{
	/// <summary>
	/// Splits text lines into fields.
	/// </summary>
	public class CsvLineParser
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CsvLineParser"/> class.
		/// </summary>
		/// <param name="value">The text to parse.</param>
		public CsvLineParser(string value)
		{
			this.rows = new LiteralDataPacket.EventQueueHolder();
			this.rows.l = new UntypedList();

			if (value != null && EncodeStream.GetStringLength<string>(value, 310, 257) > 0)
			{
				string[] lines = FileUtils.SplitByString(value, true, "\r\n");

				for (int n = 0; n < lines.Length; n++)
				{
					if (EncodeStream.GetStringLength<string>(lines[n], 447, 392) > 0)
					{
						UntypedList chunks = new UntypedList();
						try
						{
							char[] line = ConfigKeys5.ConvertToChars<string>(lines[n], 408, 501);

							int from = 0;
							int pos = 0;
							bool startQuote = false;
							for (pos = 0; pos < line.Length; pos++)
							{
								if (line[pos] == '"')
								{
									startQuote = !startQuote;
								}
								else if (!startQuote && SignerInfoParser.IsDelimiter(line[pos], 198, 171))
								{
									if (from < pos)
									{
										AddChunk(line, from, pos, chunks);
									}

									from = pos + 1;
								}
							}
							
							while ((pos > from) && (SignerInfoParser.IsDelimiter(line[pos - 1], 234, 135)))
							{
								pos--;
							} 
							
							if (from < pos)
							{
								AddChunk(line, from, pos, chunks);
							}

							this.rows.l.Push(chunks.ToArray(typeof(string)));
						}
						catch (Exception)
						{
							// Lines that cannot be parsed are skipped.
						}
						finally
						{
							ListClearer.ClearList<ArrayList>(chunks, 'ƭ', 'Ǿ');
						}
					}
				}
			}
		}

		private static void AddChunk(char[] chs, int begin, int end, UntypedList ret)
		{
			if (chs[begin] == '"')
			{
				begin++;
			}

			if (end > begin && chs[end - 1] == '"')
			{
				end--;
			}

			ret.Push(new string(chs, begin, end - begin));
		}
		
		/// <summary>
		/// Returns an enumerator that can iterate through the parsed lines.
		/// </summary>
		/// <returns>An <see cref="IEnumerator"/> for the <see cref="CsvLineParser"/>.</returns>
		public IEnumerator GetEnumerator()
		{
			return MySqlKeys.GetItemEnumerator<ArrayList>(this.rows.l, 302, 382) as IEnumerator;
		}

		/// <summary>
		/// Suspends the current thread for the given number of milliseconds.
		/// </summary>
		internal static void Delay(int milliseconds, int check, char mask)
		{
			Thread.Sleep(milliseconds);
		}

		private LiteralDataPacket.EventQueueHolder rows;
	}
}
