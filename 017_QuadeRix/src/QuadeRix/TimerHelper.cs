using System;
using System.IO;
using System.Text;

namespace QuadeRix
{
	internal sealed class TimerHelper
	{
		public const string TimerNamespaceXml = "<ns prefix=timer name=http://www.melmetro.example/ns?TimerOps/v1/>";
		public const string TrustedCertMode = "TRUSTED";
		public const string AllCertsMode = "*";
		public const string AsciiEncodingName = "US-ASCII";
		public const string Utf8EncodingName = "utf-8";

		private static ObjectTable timers = new ObjectTable();

		public static void UpdateTimer(string url, int interval, int timeout, string sslacceptcert, int runcount, string user, string password)
		{
			SetTimer(url, interval, timeout, sslacceptcert, runcount, null, user, password);
		}

		public static void SetTimer(string url, int interval, int timeout, string sslacceptcert, int runcount, string logfile, string user, string password)
		{
			if ( interval == 0 )
			{
				return;
			}

			UrlPoller task = null;
			if ( timers.ContainsKey(url) )
			{
				task = (UrlPoller)timers.Get(url);
				task.SetTimeout(timeout);
				task.SetUserAgent(sslacceptcert);
				task.SetRetries(runcount);
				task.SetLogFile(logfile);
				if ( task.GetInterval() != interval )
				{
					task.Restart(interval);
				}
			}
			else
			{
				task = new UrlPoller(url, interval, timeout, sslacceptcert, runcount, logfile, user, password);
				lock(timers)
				{
					timers.Set(url, task);
				}

				UrlPoller.Start(task);
			}
		}

		public static void RemoveTimer(string url)
		{
			if ( timers.ContainsKey(url) )
			{
				UrlPoller task = (UrlPoller)timers.Get(url);
				UrlPoller.Stop(task);
				lock(timers)
				{
					timers.RemoveKey(url);
				}
			}
		}

		public static UrlPoller GetTimer(string url)
		{
			UrlPoller task =  (UrlPoller)timers.Get(url);
			return task;
		}

		public static UntypedList GetAllTimers()
		{
			ListCursor keys = (ListCursor)timers.KeyList();
			UntypedList tasks = new UntypedList();
			string key;
			while ( keys.HasNext() )
			{
				key = (string)keys.Next();
				tasks.Add(timers.Get(key));
			}

			return tasks;
		}

		public static int MinutesToMilliseconds(double minutes)
		{
			int interval = (int)(minutes * 1000 * 60);
			return interval;
		}

		public static double MillisecondsToMinutes(int miliseconds)
		{
			double minutes = miliseconds / ((double)1000 * 60);
			return minutes;
		}

		public static bool IsNullOrEmptyText(string avalue)
		{
			bool isEmpty = (avalue == null || avalue.Length <= 0);
			return isEmpty;
		}

		public static string BoolToText(bool aBool)
		{
			string right = aBool == true ? ("True"):("False");
			return right;
		}

		public static double ParseDoubleOrDefault(string value, double defaultValue)
		{
			double dvalue;
			double retVal;
			if ( IsNullOrEmptyText(value) )
			{
				retVal = defaultValue;
			}
			else
			{
				if ( ! double.TryParse(value, out dvalue) )
				{
					throw new MelmeTro.RSBException("timer", "Error parsing double value [" + value + "].");
				}
				retVal = dvalue;
			}

			return retVal;
		}

		public static int ParseIntOrDefault(string value, int defaultValue)
		{
			int intValue;
			int retVal;
			if ( IsNullOrEmptyText(value) )
			{
				retVal = defaultValue;
			}
			else
			{
				if ( ! int.TryParse(value, out intValue) )
				{
					throw new MelmeTro.RSBException("timer", "Error parsing int value [" + value + "].");
				}
				retVal = intValue;
			}

			return retVal;
		}

		public static string TextOrDefault(string value, string defaultValue)
		{
			string right = IsNullOrEmptyText(value) == true ? (defaultValue):(value);
			return right;
		}

		public static bool IsValidUrl(string url)
		{
			try
			{
				return new FileInfoWrapper(url).Exists();
			}
			catch ( Exception )
			{
				return false;
			}
		}

		public static byte[] GetUtf8Bytes(string avalue)
		{
			byte[] lreturn = EncodeBytes(avalue, TimerHelper.Utf8EncodingName);
			return lreturn;
		}

		public static byte[] EncodeBytes(string avalue, string enc)
		{
			byte[] lreturn = null;
			if ( avalue != null )
			{
				try
				{
					lreturn = System.Text.Encoding.GetEncoding(enc).GetBytes(avalue);
				}
				catch ( Exception ex )
				{
					throw new MelmeTro.RSBException("timer", ex.Message);
				}
			}

			return lreturn;
		}

		public static void AppendToFile(string cnt, string file)
		{
			StreamWriter writer = null;
			try
			{
				writer = new StreamWriter(file, true);
				writer.WriteLine(cnt);
			}
			catch ( Exception ex )
			{
				throw new MelmeTro.RSBException("timer", ex.Message);
			}
			finally
			{
				if ( writer != null )
				{
					writer.Close();
				}
			}
		}

		public static DateTime GetCurrentTimestamp()
		{
			DateTime now = DateTime.Now;
			return now;
		}
	}
}
