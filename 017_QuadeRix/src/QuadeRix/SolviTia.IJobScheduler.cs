/*
 * Public scheduling contract with a timeout query, pause and resume, and two submit calls that
 * differ only in whether a DataResult comes back.
 */
namespace QuadeRix {
    public interface IJobScheduler {
        long GetTimeout();
        void Pause();
        void Resume();
        void ScheduleTask(string name, ListWrapper<ScriptParameter> parameters);
        DataResult ScheduleJob(string name, ListWrapper<ScriptParameter> parameters);
    }
}
