using System;
using System.Threading;
using System.Timers;
using MelmeTro;
using Timer = System.Timers.Timer;

namespace QuadeRix 
{
	/// <summary>
	/// A task that requests a url on a cron schedule.
	/// </summary>
	internal sealed class ScheduledTask  
	{
		internal sealed class TaskFlags {
			internal bool headerWritten;
			internal ChannelInfo baseItem;
		}
		#region Fields

		/// <summary>
		/// Fixed at construction. GetUrl returns it, and SetName does not update it.
		/// </summary>
		private string specialOrUrl = null;
		private string url = null;
		private string minutes = "*";
		private string hours = "*";
		private string daysOfMonth = "*";
		private string months = "*";
		private string daysOfWeek = "?";
		private string special = "";
		private string cronText = "";
		private string resultsetName = ".";
		private string establishment = ".";
		/// <summary>
		/// -1 means unlimited. A positive count falls by one per run, and at 0 Run stops the task.
		/// </summary>
		private int runCount = -1;
		private string logFile = null;
		private string status = "";
		private string lastError = "";
		private bool enabled = false;
		private FlexibleDateTime lastRun = null;
		private Timer timer = null;
		private Thread worker = null;
		private RSBEngine engine = null;
		private bool started = false;
		private bool runNow = false;

		#endregion Fields 

		#region Constructors (3) 

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="special">Special schedule: @reboot, @monthly, @weekly, @daily, @hourly, @runnow.</param>
		/// <param name="url">The url to request.</param>
		/// <param name="resultsetName">Passed to the engine that runs the task.</param>
		/// <param name="establishment">Passed to the engine that runs the task.</param>
		/// <param name="runCount">Number of runs left. -1 means unlimited.</param>
		/// <param name="logFile">The log file for this task.</param>
		/// <param name="description">The description of this task.</param>
		public ScheduledTask(string special, string url, string resultsetName, string establishment, int runCount, string logFile, string description) 
		{
			bool flag = FileUtils.IsNullOrEmpty(url);
			if (flag)
			{
				throw new BusException("The Url of this task can not be empty or null.");
			}

			flag = !FileUtils.IsNullOrEmpty(special);
			if (flag)
			{
				specialOrUrl = special;
			}
			else
			{
				specialOrUrl = url;
			}

			this.url = url;
			this.resultsetName = resultsetName;
			this.establishment = establishment;
			this.runCount = runCount;
			this.logFile = logFile;
			lastError = description;
			engine = new RSBEngine(this.resultsetName, this.establishment);
			timer = new Timer();
			// Ticks come every 60000 ms, so schedules are checked once a minute. The timer already
			// runs before Start, but ticks do nothing unless runNow is set, because enabled is
			// still false.
			timer.Interval = 60000;
			timer.Enabled = true;

			timer.Elapsed += new ElapsedEventHandler(OnTimerElapsed);
		}
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="special">Special schedule: @reboot, @monthly, @weekly, @daily, @hourly, @runnow.</param>
		/// <param name="url">The url to request.</param>
		/// <param name="info">The cron expression as: MINUTES HOURS DAYSOFMONTH MONTHS DAYSOFWEEK.</param>
		/// <param name="logFile">The log file for this task.</param>
		public ScheduledTask(string special, string url, string info, string resultsetName, string establishment, int runCount, string logFile, string description) 
			: this(special, url, resultsetName, establishment, runCount, logFile, description)
		{
			ApplyCron(info);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="special">Special schedule: @reboot, @monthly, @weekly, @daily, @hourly, @runnow.</param>
		/// <param name="url">The url to request.</param>
		/// <param name="minutes">Minutes.</param>
		/// <param name="hours">Hours.</param>
		/// <param name="daysOfMonth">Days of month.</param>
		/// <param name="months">Months.</param>
		/// <param name="daysOfWeek">Days of week.</param>
		/// <param name="logFile">The log file for this task.</param>
		public ScheduledTask(string special, string url, string minutes, string hours, string daysOfMonth, string months, string daysOfWeek,
		              string resultsetName, string establishment, int runCount, string logFile, string description) 
			:  this(special, url, resultsetName, establishment, runCount, logFile, description)
		{
			// ApplyCron needs five space-separated fields, e.g. "0 12 * * ?" gives minutes 0 and
			// hours 12.
			string info = minutes + " " + hours + " " + daysOfMonth
			            + " " + months + " " + daysOfWeek;

			ApplyCron(info);
		}

		#endregion Constructors 

		#region Methods

		/// <summary>
		/// Start timer to run task.
		/// </summary>
		public void Start() 
		{
			if (timer == null)
			{
				return;
			}
			
			// For special pattern "@runnow".
			if (runNow)
			{
				worker = new Thread(new ThreadStart(Run));
				worker.Start();
			}
			else
			{
				lock (this)
				{
					enabled = true;
					
					if (started)
					{
						// Already started once.
						return;
					}
					
					timer.Enabled = true;

					status = "Started";
	
					started = true;
				}
			}			
		}

		/// <summary>
		/// Stop the timer running task.
		/// </summary>
		public void Stop() 
		{
			if (timer == null)
			{
				return ;
			}
			
			lock (this)
			{
				enabled = false;
				
				timer.Enabled = false;

				status = "Stopped";
			}
		}

		/// <summary>
		/// Destroy.
		/// </summary>
		public void Dispose()
		{
			if (timer == null)
			{
				return;
			}
			
			lock (this)
			{
				// Stop takes the same lock; C# locks are reentrant, so this nesting does not
				// block.
				Stop();

				timer.Dispose();
				
				// A null timer turns Start, Stop and Dispose into no-ops from here on.
				timer = null;
			}
		}
		
		/// <summary>
		/// Triggered by system timer, runs the task.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Triggered arguments.</param>
		public void OnTimerElapsed(object sender, ElapsedEventArgs e) 
		{
			Run();
		}

		private void Run() 
		{
			// Runs when run-now is pending, or when enabled with runs left (-1 counts as left).
			// Otherwise the task is disabled, and "Success" or "Scheduled" becomes "Done".
			bool flag = runNow || runCount != 0 && enabled;
			if (!flag)
			{
				enabled = false;
				if (TextHelper2.Matches(status, "Success", 605, 618) || TextHelper2.Matches(status, "Scheduled", 195, 244))
				{
					status = "Done";
				}
			}
			else if (!TextHelper2.Matches(status, "Running...", 295, 272))
			{
				FlexibleDateTime now = FlexibleDateTime.Create();
				if (!TextHelper2.Matches(TransferEventsBase.EncodeValue(status, '͘', 835), "Error", 1008, 967))
				{
					status = "Scheduled";
				}
				
				try
				{
					if (runNow)
					{
						lastRun = now;
						status = "Running...";
					}
					else
					{
						// A special other than "@runnow" replaces the five fields for the due
						// check.
						bool due = !FileUtils.IsNullOrEmpty(special) && !TextHelper2.Matches(special, "@runnow", 240, 199)
							? CronScheduler.Matches(now.GetDateTime(), special)
							: CronScheduler.MatchesFields(now.GetDateTime(), minutes, hours, daysOfMonth, months, daysOfWeek);
						if (!due)
						{
							return;
						}

						// -1 is never decremented. With 3, the task runs three times, reaches 0,
						// and the next tick stops it.
						if (runCount > 0)
						{
							runCount--;
						}
						
						lastRun = now;
						status = "Running...";
					}
				}
				catch (Exception ex)
				{
					try
					{
						if (!FileUtils.IsNullOrEmpty(logFile))
						{
							FileUtils.AppendText(EdiHelpers.FormatAsString<object>(now, 'ũ', 303) + "  " + url + "\t\t" + ExceptionMessageReader.GetExceptionMessage(ex, 284, 335), logFile);
						}
						
						engine.LogException(ExceptionMessageReader.GetExceptionMessage(ex, 850, 769), ex);
					}
					catch (Exception)
					{
					}
					
					enabled = false;
					status = "Error";
					lastError = "Task Error: " + ExceptionMessageReader.GetExceptionMessage(ex, 907, 984);
					return ;
				}
				
				// The log line is written in the finally block whether the call succeeded or
				// failed.
				string line = "";
				try
				{
					try
					{
						engine.LogMessage(url, "info", "Executing scheduled task: " + url);
						engine.Call(url);
						line = EdiHelpers.FormatAsString<object>(now, 'Ί', 972) + "  " + url + "\t\tSuccess";
						status = "Success";
					}
					catch (Exception ex)
					{
						line = EdiHelpers.FormatAsString<object>(now, '\u008E', 200) + "  " + url + "\t\t" + ExceptionMessageReader.GetExceptionMessage(ex, 64, 19);
						status = "Error";
						// Only an empty lastError is replaced, so a non-empty description keeps
						// the call's error text out.
						if (!(lastError != null && lastError.Length != 0))
						{
							lastError = "Task Error: " + ExceptionMessageReader.GetExceptionMessage(ex, 549, 630);
						}
					}
				}
				finally
				{
					try
					{
						if (!FileUtils.IsNullOrEmpty(logFile))
						{
							// The header is written only when the log file does not exist yet.
							if (!FileUtils.FileExists(logFile))
							{
								FileUtils.AppendText("\t\tData time\t\t\t\tUrl\t\t\t\tHttpMethod\t\tHttpStatus", logFile);
							}
							
							FileUtils.AppendText(line, logFile);
						}
					}
					catch (Exception)
					{
					}
				}
			}

			// Clearing this makes "@runnow" fire once; later passes depend on enabled and
			// runCount.
			runNow = false;
		}

		/// <summary>
		/// Wait for the task finish.
		/// </summary>
		public void WaitForWorker() 
		{
			try
			{
				// Worker is assigned only by Start in run-now mode. Otherwise the null-reference
				// failure is wrapped in RSBException.
				worker.Join();
			}
			catch (Exception ex)
			{
				throw new RSBException("RSBTimerTask", FileUtils.ExceptionMessage(ex));
			}
		}

		/// <summary>
		/// Gets the special schedule, or the url if none was given.
		/// </summary>
		public string GetUrl() 
		{
			return specialOrUrl;
		}

		/// <summary>
		/// Gets the url.
		/// </summary>
		public string GetName() 
		{
			return url;
		}

		/// <summary>
		/// Sets the url.
		/// </summary>
		public void SetName(string value) 
		{
			url = value;
		}

		/// <summary>
		/// Gets the log file.
		/// </summary>
		public string GetLogFile() 
		{
			return logFile;
		}
		
		/// <summary>
		/// Sets the log file.
		/// </summary>
		public void SetLogFile(string value) 
		{
			// While a run-now is pending, the log file and run count are frozen.
			if (runNow)
			{
				return;
			}

			logFile = value;
		}
	
		/// <summary>
		/// Gets the run count.
		/// </summary>
		public int GetRunCount() 
		{
			return runCount;
		}

		/// <summary>
		/// Sets the run count.
		/// </summary>
		public void SetRunCount(int value) 
		{
			if (runNow)
			{
				return;
			}
			
			runCount = value;
		}

		/// <summary>
		/// Gets the cron expression.
		/// </summary>
		public string GetCronExpression() 
		{
			return cronText;
		}
		
		/// <summary>
		/// Gets minutes.
		/// </summary>
		public string GetMinutes() 
		{
			return minutes;
		}

		/// <summary>
		/// Sets minutes.
		/// </summary>
		public void SetMinutes(string value) 
		{
			minutes = value;
		}

		/// <summary>
		/// Gets hours.
		/// </summary>
		public string GetHours() 
		{
			return hours;
		}

		/// <summary>
		/// Sets hours.
		/// </summary>
		public void SetHours(string value) 
		{
			hours = value;
		}
		
		/// <summary>
		/// Gets days of month.
		/// </summary>
		public string GetDaysOfMonth() 
		{
			return daysOfMonth;
		}

		/// <summary>
		/// Sets days of month.
		/// </summary>
		public void SetDaysOfMonth(string value) 
		{
			daysOfMonth = value;
		}

		/// <summary>
		/// Gets months.
		/// </summary>
		public string GetMonths() 
		{
			return months;
		}

		/// <summary>
		/// Sets months.
		/// </summary>
		public void SetMonths(string value) 
		{
			months = value;
		}

		/// <summary>
		/// Gets days of week.
		/// </summary>
		public string GetDaysOfWeek() 
		{
			return daysOfWeek;
		}

		/// <summary>
		/// Sets days of week.
		/// </summary>
		public void SetDaysOfWeek(string value) 
		{
			daysOfWeek = value;
		}

		/// <summary>
		/// Gets the special schedule.
		/// </summary>
		public string GetSpecial() 
		{
			return special;
		}

		/// <summary>
		/// Applies a cron expression or a special schedule.
		/// </summary>
		public void ApplyCron(string expression) 
		{
			bool flag = FileUtils.IsNullOrEmpty(expression);
			if (flag)
			{
				throw new BusException("The cron expression must be specified.");
			}
	
			// Special pattern "@xxx".
			flag = TextHelper2.Matches(expression, "@", 970, 1010);
			// An expression passing the "@" test becomes the special and leaves the five fields as
			// they were.
			if (flag)
			{
				special = expression;
			
				flag = TextHelper2.Matches(expression, "@runnow", 376, 335);
				if (flag)
				{
					runNow = true;
				}
			}
			else
			{
				string[] fields = (string[])FileUtils.SplitByChar(expression, true, ' ');
				
				// Fields after the fifth are ignored.
				flag = fields.Length >= 5;
				if (!flag)
				{
					throw new BusException("The cron expression missed some required fields, please check and try it again.");
				}
				
				minutes = fields[0];
				hours = fields[1];
				daysOfMonth = fields[2];
				months = fields[3];
				daysOfWeek = fields[4];
				// Clearing the special makes Run check the fields again.
				special = "";
			}

			// With run-now set, an already stored expression is kept; otherwise the new one is
			// stored.
			flag = !FileUtils.IsNullOrEmpty(cronText) && runNow;
			if (!flag)
			{
				cronText = expression;
			}
		}

		/// <summary>
		/// If the task is enabled.
		/// </summary>
		public bool IsActive() 
		{
			return enabled;
		}

		/// <summary>
		/// Gets the time of the last execution.
		/// </summary>
		public FlexibleDateTime GetCurrentTask() 
		{
			return lastRun;
		}

		/// <summary>
		/// Gets the next time the task can be executed.
		/// </summary>
		public FlexibleDateTime GetNextRunTime() 
		{
			// Disabled or run-now tasks report no next run.
			if (!enabled || runNow)
			{
				return null;
			}
			else
			{
				try
				{
					DateTime value = CronScheduler.NextOccurrenceFromFields(minutes, hours, daysOfMonth, months, daysOfWeek);
					FlexibleDateTime next = new FlexibleDateTime(value);
					// A result of 1970-01-01 00:00:00 means no occurrence and is returned as null.
					return next.CompareValue(new FlexibleDateTime(1970, 1, 1, 0, 0, 0)) == 0 ? null : next;
				}
				catch (Exception ex)
				{
					// A schedule that cannot be evaluated disables the task.
					enabled = false;
					status = "Error";
					lastError = "Task Error: " + ExceptionMessageReader.GetExceptionMessage(ex, 355, 304);
					return null;
				}
			}
		}
	
		/// <summary>
		/// Gets task status.
		/// </summary>
		public string GetStatus() 
		{
			return status;
		}

		/// <summary>
		/// Gets the description, or the error text if the task failed.
		/// </summary>
		public string GetLastError() 
		{
			return lastError;
		}

		/// <summary>
		/// Sets the description or error text.
		/// </summary>
		public void SetLastError(string value) 
		{
			lastError = value;
		}

		#endregion Methods 
	}
}
