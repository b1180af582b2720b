/*
 * Updates an existing scheduled task from operation inputs. The task is found in TaskRegistry by
 * the name input, or by the url input when name is empty. Each non-empty input is then passed to
 * the matching ScheduledTask setter, so inputs that are left out keep their current values. The
 * result output and a pushed item are written whether or not an exception escapes, and any
 * exception still reaches the caller.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows.Forms;
using QuadeRix;

namespace MelmeTro.SchedulerOps
{
	/// <summary>
	/// Operation to update a task.
	/// </summary>
	public class Update : RSBOperation
	{
		#region Methods

		/// <summary>
		/// Gets the info of this operation.
		/// </summary>
		/// <returns>Info of this operation.</returns>
		public string Info()
		{
			// Returns a fixed descriptor of the inputs Exec reads and its single result output;
			// the special input's listed values include @runnow, which Exec keeps from reaching
			// ApplyCron.
			return "<rsb:info  desc='Update the task.'><ns prefix=scheduler name=http://www.melmetro.com/ns?SchedulerOps/v1/><input   name='name'                desc='The name of the task.' /><input   name='url'                 desc='The url to be requested when the date time match to the cron expression.' /><input   name='special'             desc='These special cron string to instead of other cron inputs like: minutes, hours, etc. If this input be specified other cron inputs will be ignored. @reboot: run at boot and reboot only, @monthly: run at midnight on the first day of each month, @weekly: run at midnight each Sunday, @daily: run at midnight each day, @hourly: run on the first second of every hour.' values='None,@reboot,@monthly,@weekly,@daily,@hourly,@runnow' /><input   name='minutes'             desc='Minutes of cron expression.' /><input   name='hours'               desc='Hours of cron expression.' /><input   name='daysofmonth'         desc='Days of month of the cron expression.' /><input   name='months'              desc='Months of the cron expression.' /><input   name='daysofweek'          desc='Days of week of the cron expression.' /><input   name='runcount'            desc='The task will stop automatically if run count. -1 means unlimited.' /><input   name='logfile'             desc='Logging task running messages to this file.' /><input   name='description'         desc='The description of this timer task.' /><output  name='result'              desc='True if start task successfully. Otherwise, false.' /></rsb:info>";
		}

		/// <summary>
		/// Executes this operation.
		/// </summary>
		/// <param name="context">Operation context.</param>
		public void Exec(RSBContext context)
		{
			// Stays false unless every step below completes, so the finally block reports false
			// for any exception.
			bool flag = false;
			string name = null;
			try
			{
				name = context.GetInput("name");
				if (FileUtils.IsNullOrEmpty(name))
				{
					name = context.GetInput("url");
				}

				// When neither name nor url is given, the lookup key is null or empty and the
				// not-found branch throws.
				ScheduledTask task = TaskRegistry.Find(name);
				if (task == null)
				{
					throw new BusException("The url or name must be specified.");
				}

				string url = context.GetInput("url");
				if (!FileUtils.IsNullOrEmpty(url))
				{
					// The url input replaces the value that GetName returns, so later lookups by
					// the old name may not find this task.
					task.SetName(url);
				}

				string special = context.GetInput("special");
				// ApplyCron runs only when special is non-empty, passes the Matches test against
				// "@", and its EncodeValue form fails the Matches test against "@runnow". Field
				// inputs below are still stored, but ScheduledTask.Run checks a set special value
				// before the fields.
				if (!(FileUtils.IsNullOrEmpty(special) || !TextHelper2.Matches(special, "@", 360, 336) || TextHelper2.Matches(TransferEventsBase.EncodeValue(special, '˵', 750), "@runnow", 941, 922)))
				{
					task.ApplyCron(special);
				}

				string minutes = context.GetInput("minutes");
				if (!FileUtils.IsNullOrEmpty(minutes))
				{
					task.SetMinutes(minutes);
				}

				string hours = context.GetInput("hours");
				if (!FileUtils.IsNullOrEmpty(hours))
				{
					task.SetHours(hours);
				}

				string daysOfMonth = context.GetInput("daysofmonth");
				if (!FileUtils.IsNullOrEmpty(daysOfMonth))
				{
					task.SetDaysOfMonth(daysOfMonth);
				}

				string months = context.GetInput("months");
				if (!FileUtils.IsNullOrEmpty(months))
				{
					task.SetMonths(months);
				}

				string daysOfWeek = context.GetInput("daysofweek");
				if (!FileUtils.IsNullOrEmpty(daysOfWeek))
				{
					task.SetDaysOfWeek(daysOfWeek);
				}

				string runCount = context.GetInput("runcount");
				if (!FileUtils.IsNullOrEmpty(runCount))
				{
					// -1 is the fallback value, which Info describes as unlimited runs.
					task.SetRunCount(FileUtils.ParseIntOrDefault(runCount, -1));
				}

				string logFile = context.GetInput("logfile");
				if (!FileUtils.IsNullOrEmpty(logFile))
				{
					task.SetLogFile(logFile);
				}

				string description = context.GetInput("description");
				if (!FileUtils.IsNullOrEmpty(description))
				{
					// Description shares the field that ScheduledTask.Run fills with error text,
					// so a later failure can overwrite it.
					task.SetLastError(description);
				}

				flag = true;
			}
			finally
			{
				context.SetOutput("result", FileUtils.BoolToString(flag));
				// Pushed even when the lookup failed, in which case name may be null or empty.
				context.PushItem("Update Task", name);
			}
		}

		public Update()
		{
		}

		internal static int GetKeySize<T0>(T0 algorithm, char first, char second) where T0 : SymmetricAlgorithm
		{
			return algorithm.KeySize;
		}

		internal static string GetCodeBase<T0>(T0 assembly, int first, int second) where T0 : Assembly
		{
			return assembly.CodeBase;
		}

		internal static string GetFileName<T0>(T0 dialog, int first, int second) where T0 : FileDialog
		{
			return dialog.FileName;
		}

		internal static byte[] ToBytes(ushort value, char first, int second)
		{
			// Yields two bytes in machine byte order, for example 0x0102 becomes {0x02, 0x01} on a
			// little-endian machine.
			return BitConverter.GetBytes(value);
		}
		
		#endregion Methods 

		#region Nested classes 

		internal sealed class ScratchState
		{
			internal StringList Items = new StringList();
			internal bool InEncryptedKey;

			internal ScratchState()
			{
			}
		}

		#endregion Nested classes 
	}
}
