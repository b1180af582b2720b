// The task commands' names (RunTasksCommand.cs) joined to 017's task classes (tasks.cs,
// TransferHelper.cs): ConnectorTask holds 017's TransferHelper, whose LoadItemMap reads the tasks;
// ScheduleConfig is 017's ScheduledTask2 (czyoazpbsxp10uz_sftp_context.cs is its other version and
// stays out), read into the PropertyTable these callers walk; DateHelper, the time they keep, is
// 017's FlexibleDateTime. The members these callers name differently are one-line aliases.
using System.Collections;
using MelmeTro;

namespace SFTPConnector10U
{
	public class ConnectorTask
	{
		private readonly QuadeRix.TransferHelper helper = new QuadeRix.TransferHelper();
		public string TasksName { get { return helper.TasksFolder; } set { helper.TasksFolder = value; } }
		public void SetWarning(RSBContext context, string warning) { helper.SetWarningOutput(context, warning); }

		public static PropertyTable BuildSettings(RSBContext context, string root, string fileName)
		{
			PropertyTable tasks = new PropertyTable();
			foreach (DictionaryEntry entry in QuadeRix.TransferHelper.LoadItemMap(context, root, fileName))
			{
				tasks[entry.Key] = new ScheduleConfig((QuadeRix.ScheduledTask2)entry.Value);
			}
			return tasks;
		}
	}

	internal class ScheduleConfig : QuadeRix.ScheduledTask2
	{
		internal ScheduleConfig(QuadeRix.ScheduledTask2 task) : base(task.Name, task.LastRunTime, task.IntervalTicks)
		{
			Script = task.Script;
			Xml = task.Xml;
			Inputs = task.Inputs;
		}

		public DateHelper Document { get { return new DateHelper(LastRunTime.GetTicks()); } set { LastRunTime = value; } }
		public long RunInterval { get { return IntervalTicks; } }
		public string GetRunInterval() { return GetIntervalText(); }
		public string GetLastRun() { return GetLastRunString(); }

		public PropertyTable GetScriptInputs()
		{
			return StringHelper.ToPropertyTable(Inputs);
		}
	}

	internal class DateHelper : QuadeRix.FlexibleDateTime
	{
		public DateHelper() { }
		public DateHelper(long ticks) : base(ticks) { }
		public static new DateHelper Now() { return new DateHelper(); }
		public long GetTime() { return GetTicks(); }
		public void AddSeconds(int seconds) { SetSecond(seconds); }
		public int Compare(DateHelper other) { return CompareValue(other); }
	}
}
