using System;
using System.Threading;
using System.Timers;

namespace shared30l {
internal sealed class TimerEntry: TaskBase, ICommandSink, ISinkHandler
{
    private string url = null;
    private string logFile = null;
    private int interval = 60 * 1000;
    private int timeout = 60;
    private string certMode = shared30l.TimerHelper.AcceptAllCerts;
    private int runCount = -1;
    private string enginePath = "";
    private string engineConfig = "";
    private System.Timers.Timer timer = null;

    public string GetUrl()
    {
        return this.url;
    }

    public int GetInterval()
    {
        return interval;
    }

    public void SetInterval(int value)
    {
        this.interval = value;

        if (timer == null)
            return;

        timer.Enabled = false;
        timer.Interval = interval;
        timer.Enabled = true;
    }

    public string GetLogFile()
    {
        return logFile;
    }

    public void SetLogFile(string value)
    {
        logFile = value;
    }

    public int GetTimeout()
    {
        return timeout;
    }
    public void SetTimeout(int value)
    {
        timeout = value;
    }
    public string GetCertMode()
    {
        return certMode;
    }
    public void SetCertMode(string value)
    {
        this.certMode = value;
    }
    public int GetRunCount()
    {
        return runCount;
    }

    public void SetRunCount(int value)
    {
        runCount = value;
    }	
	
    internal TimerEntry(string url, string enginePath, string engineConfig) 
        : this(url, 100, 60, shared30l.TimerHelper.AcceptAllCerts, -1, enginePath, engineConfig)
	{
	}

    internal TimerEntry(String url, int interval, int timeout, String certMode, int runCount, String enginePath, String engineConfig) 
        : this(url, interval, timeout, certMode, runCount, null, enginePath, engineConfig)
    {
    }

    internal TimerEntry(String url, int interval, int timeout, String certMode, int runCount, String logFile, String enginePath, String engineConfig) 
    {
        if( shared30l.TimerHelper.IsNullOrEmpty(url))
            throw new MelmeTro.RSBException("timer", "Url should not be empty or null.");
        if (interval <= 0)
            throw new MelmeTro.RSBException("timer", "Interval should be greater than zero.");
        if (timeout <= 0)
            throw new MelmeTro.RSBException("timer", "Timeout should be greater than zero.");

        this.url = url;
        this.interval = interval;
        this.timeout = timeout;
        this.certMode = shared30l.TimerHelper.IsNullOrEmpty(certMode) ? shared30l.TimerHelper.AcceptAllCerts : certMode;
        this.runCount = runCount;
        this.logFile = logFile;
        this.enginePath = enginePath;
        this.engineConfig = engineConfig;
    }


    public static void StartTimer(TimerEntry entry)
    {
		if( entry == null )
			return;

        lock (entry)
        {
            if (entry.timer != null)
                return;

            entry.timer = new System.Timers.Timer();

            entry.timer.Interval = entry.interval;
            entry.timer.Enabled = true;
            entry.timer.Elapsed += new ElapsedEventHandler(entry.OnElapsed);
        }
    }

    public static void StopTimer(TimerEntry entry)
    {
        if (entry == null)
            return;

        lock (entry)
        {
            if (entry.timer == null)
                return;

            entry.timer.Enabled = false;
            entry.timer.Dispose();
            entry.timer = null;

        }
    }

    public void OnElapsed(object sender, System.Timers.ElapsedEventArgs args)
    {
        if( this.runCount == 0 )
        {
            TimerHelper.RemoveTimer(this.url);
        }
        else
        {
            if (this.runCount > 0)
                this.runCount--;

            string msg = "";
            try
            {
                MelmeTro.RSBEngine c = new MelmeTro.RSBEngine(this.enginePath, this.engineConfig);
                c.SaveResult(true);
                c.Call(this.url);
                MelmeTro.RSBItem[] items = c.GetLastResult();

                msg = TimerHelper.CurrentTime() + "  " + this.url + "\t\tSuccess";
            }
            catch (Exception e)
            {
                msg = TimerHelper.CurrentTime() + "  " + this.url + "\t\t" + e.Message;
            }
            finally
            {
                try
                {
                    if (!TimerHelper.IsNullOrEmpty(this.logFile))
                    {
                        if (!TimerHelper.IsValidUrl(this.logFile))
                        {
                            shared30l.TimerHelper.AppendToFile("\t\tDatetime\t\t\t\tUrl\t\t\tStatus", this.logFile);
                        }

                        shared30l.TimerHelper.AppendToFile(msg, this.logFile);
                    }
                }
                catch (Exception) { }
            }
        }
    }

	public void WriteTag(int code, string text) 
	{
	}
	public void WriteAttribute(String name, int code, String value) 
	{
	}
	public void WriteByte(int code, string text) 
	{
	}
	public void WriteEnd(int code) 
	{ 
	}
	public void WriteValue(int code, string value) 
	{
	}
	public void WriteName(string name, string value) 
	{
	}
	public void WriteFlags(string name, bool[] flags) 
	{
	}
	public void WriteRecord(string first, string second, string third, string fourth, string fifth, bool flag) 
	{ 
	}
	public void Emit(byte[] certificate, string subject, string issuer, string status, bool[] accept) 
	{
        if (!shared30l.TimerHelper.IsNullOrEmpty(this.certMode) && shared30l.TimerHelper.AcceptAllCerts.Equals(this.certMode))
			accept[0] = true;
	}
	public void Begin(string text) 
	{ 
	}
	public void WriteClose(int code) 
	{
	}
	public void WriteHeader(string name, int code, string value) 
	{ 
	}
	public void WriteBlock(int code, long position, int length, byte[] data) 
	{ 
	}
}//class
}//ns
