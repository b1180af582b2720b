/*
 * Tracks a Win32 service through a start or stop request and raises Started or Stopped once the
 * outcome is known. TryStart and TryStop record the target status and the request time, then
 * enable a 100 ms timer. Each tick in elapsed polls ServiceHelper for the live status. A tick that
 * sees the status change to the target raises the matching event and disables the timer, while a
 * tick more than 10000 ms after the request disables it and still raises an event. IsRunning reads
 * the status directly and does not depend on the timer.
 */
namespace SyleNia
{
    using FenreNix;
    using System;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.ServiceProcess;
    using System.Timers;

    internal sealed class Win32ServiceMonitor : IStreamEvents
    {
        private const int Timeout = 0x2710;
        /// <summary>
        /// Status the current request is waiting for; elapsed reports a change only when it reaches
        /// this value.
        /// </summary>
        private ServiceControllerStatus _targetStatus;
        private IndexOfCharFrom.MonitorState _data;

        /// <summary>
        /// A System.Timers.Timer starts disabled, so polling runs only after TryStart or TryStop
        /// enables it.
        /// </summary>
        public Win32ServiceMonitor()
        {
            this._data.v = new System.Timers.Timer(100.0);
            this._data.v.Elapsed += new ElapsedEventHandler(this.elapsed);
        }

        public event EventHandler<EventArgs> Started
        {
            // Synchronized accessors lock the instance, so concurrent subscribers cannot lose each
            // other's handlers between the combine and the store.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this._data.i = (EventHandler<EventArgs>) Delegate.Combine(this._data.i, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this._data.i = (EventHandler<EventArgs>) Delegate.Remove(this._data.i, value);
            }
        }

        public event EventHandler<EventArgs> Stopped
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this._data.o = (EventHandler<EventArgs>) Delegate.Combine(this._data.o, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this._data.o = (EventHandler<EventArgs>) Delegate.Remove(this._data.o, value);
            }
        }

        public bool IsRunning =>
            (ServiceHelper.GetServiceStatus() == ServiceControllerStatus.Running);

        public bool TryStart()
        {
            bool flag;
            try
            {
                this.log("Starting Win32 Service...");
                this._targetStatus = ServiceControllerStatus.Running;
                // Records the status before the start so elapsed can tell a real change from the
                // prior state; a service already Running shows no change, so only the 10000 ms
                // timeout ends the polling.
                this._data.k = ServiceHelper.GetServiceStatus();
                ServiceHelper.StartService();
                // The request time is set before the timer is enabled, so the first tick measures
                // its timeout from this start.
                this._data.a = DateTime.Now;
                this._data.v.Enabled = true;
                flag = true;
            }
            catch (Exception exception1)
            {
                Exception exception = exception1;
                Logger.V("Failed to start Win32 Service.", exception);
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// Behaves exactly like TryStart.
        /// </summary>
        public bool Start2() => 
            this.TryStart();

        public bool TryStop()
        {
            bool flag;
            try
            {
                this._targetStatus = ServiceControllerStatus.Stopped;
                this._data.a = DateTime.Now;
                // The timer is enabled before the stop call, so polling may already be under way
                // while StopService runs.
                this._data.v.Enabled = true;
                ServiceHelper.StopService();
                flag = true;
            }
            catch (Exception exception)
            {
                Logger.V("Failed to stop Win32 Service.", exception);
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// Runs on each 100 ms tick on a thread-pool thread, since no SynchronizingObject is set,
        /// so Started and Stopped handlers are called off any UI thread.
        /// </summary>
        private void elapsed(object sender, ElapsedEventArgs e)
        {
            ServiceControllerStatus status = ServiceHelper.GetServiceStatus();
            // Both tests are needed: the status must differ from the last recorded one and equal
            // the target, so intermediate states such as StartPending keep the timer polling.
            if ((status != this._data.k) && (status == this._targetStatus))
            {
                this._data.k = status;
                switch (this._data.k)
                {
                    case ServiceControllerStatus.Running:
                        if (this._data.i != null)
                        {
                            this._data.i(this, EventArgs.Empty);
                        }
                        break;

                    case ServiceControllerStatus.Stopped:
                        if (this._data.o != null)
                        {
                            this._data.o(this, EventArgs.Empty);
                        }
                        this.log("Win32 Service stopped");
                        break;

                    default:
                        break;
                }
                this._data.v.Enabled = false;
            }
            else if ((DateTime.Now - this._data.a).TotalMilliseconds > 10000.0)
            {
                // Reached when no matching change came within 10000 ms of the request, e.g. on a
                // tick 10100 ms after TryStart; the timer stops and one of the two events is still
                // raised.
                this._data.v.Enabled = false;
                RsaPublicKeySpec.o("Win32 status did not change within the expected time interval", '\u03DB', 982);
                if (this._targetStatus == ServiceControllerStatus.Stopped)
                {
                    if (this._data.i != null)
                    {
                        this._data.i(this, EventArgs.Empty);
                    }
                    return;
                }
                if (this._data.o != null)
                {
                    this._data.o(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Writes to the Trace listeners that Program sets up, not through Logger.
        /// </summary>
        private void log(string txt)
        {
            Trace.WriteLine(txt);
        }
    }
}
