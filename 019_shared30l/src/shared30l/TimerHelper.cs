using System;
using System.Text;
using System.IO;

namespace shared30l {
internal sealed class TimerHelper{
	public static void SetTimer(String url, int interval, int timeout, String certMode, int runCount, String enginePath, String engineConfig)
	{
		SetTimerFull(url, interval, timeout, certMode, runCount, null, enginePath, engineConfig);
	}

	public static void SetTimerFull(String url, int interval, int timeout, String certMode, int runCount, String logFile, String enginePath, String engineConfig)
	{
        if (runCount == 0) return;

		TimerEntry timer = null;

        if (timers.ContainsKey(url))
        {
            timer = ((TimerEntry)timers.nq(url));

            timer.SetTimeout(timeout);
            timer.SetCertMode(certMode);
            timer.SetRunCount(runCount);
            timer.SetLogFile(logFile);

            if (timer.GetInterval() != interval)
            {
                timer.SetInterval(interval);
            }
        }
        else
        {
            timer = new TimerEntry(url, interval, timeout, certMode, runCount, logFile, enginePath, engineConfig);
            lock (timers)
            {
                timers.MK(url, timer);
            }
            
            TimerEntry.StartTimer(timer);
        }
	}

	public static void RemoveTimer(String url)
	{
        if (timers.ContainsKey(url))
        {
            TimerEntry timer = ((TimerEntry)timers.nq(url));
            TimerEntry.StopTimer(timer);

            lock (timers)
            {
                timers.nt(url);
            }
        }
	}

	public static TimerEntry FindTimer(String url)
	{
		TimerEntry timer = ((TimerEntry)timers.nq(url));
		return timer; 
	}

	public static StringList GetAllTimers()
	{
        AttributeEnumerator entries = timers.nB();

		StringList list = new StringList();

		while(entries.nl())
		{
			string key = (String)entries.nU();
            list.Add(timers.nq(key));
		}

		return list; 
	}

	public static int MinutesToMilliseconds(double minutes)
	{
		return (int)(minutes * 60000.0);
	}

	public static double MillisecondsToMinutes(int milliseconds)
	{
		return milliseconds / (60000.0);
	}

    public static bool IsNullOrEmpty(string text)
    {
        return (text == null || text.Length <= 0);
    }

    public static string BoolToString(bool value)
    {
        return value ? "True" : "False";
    }

    public static double ParseDoubleOrDefault(string text, double defaultValue)
    {
        double d = 0;
        if (IsNullOrEmpty(text)) return defaultValue;

        if (!MelmeTro.FeedOps.Common.TryParseDouble(text, ref d, 636, 515))
            throw new MelmeTro.RSBException("timer", "Error parsing double value [" + text + "].");

        return d;
    }


    public static int ParseIntOrDefault(string text, int defaultValue)
    {
        int i;
        if (IsNullOrEmpty(text)) return defaultValue;

        if (!int.TryParse(text, out i))
            throw new MelmeTro.RSBException("timer", "Error parsing int value [" + text + "].");

        return i;
    }

    public static string DefaultIfEmpty(string text, string defaultValue)
    {
        return IsNullOrEmpty(text) ? defaultValue : text;
    }

    public static bool IsValidUrl(string path)
    {
        try
        {
            return new IndexFinder(path).y();
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static byte[] EncodeUtf8(string text)
    {
        return EncodeWithCharset(text, Utf8EncodingName);
    }

    public static byte[] EncodeWithCharset(string text, string charset)
    {
        if (text == null) return null;

        try
        {
            return MelmeTro.FeedOps.Union.TextComparer.Y(System.Text.Encoding.GetEncoding(charset), text, 140, 139);
        }
        catch (Exception e)
        {
            throw new MelmeTro.RSBException("timer", e.Message);
        }
    }

    public static void AppendToFile(string text, string path)
    {
        TextWriter writer = null;
        try
        {
            writer = new StreamWriter(path, true);
            writer.WriteLine(text);
        }
        catch (Exception e)
        {
            throw new MelmeTro.RSBException("timer", e.Message);
        }
        finally
        {
            if (writer != null)
            {
                writer.Close();
            }
        }
    }

    public static DateTime CurrentTime()
    {
        DateTime now = DateTime.Now;
        return now;
    }

    public TimerHelper(){}

    public static string NamespaceDeclaration = "<ns prefix=timer name=http://www.melmetro.com/ns?TimerOps/v1/>";
    public static string TrustedMode = "TRUSTED";
    public static string AcceptAllCerts = "*";
    public static string AsciiEncodingName = "US-ASCII";
    public static string Utf8EncodingName = "utf-8";
    private static AttributeMap timers = new AttributeMap();
}//class
}//ns
