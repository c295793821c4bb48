/*
 * Runs the launch countdown for one scheduled job. A managed timer raises StartSync after
 * LaunchDelay seconds. An optional second timer raises AbortSync once the job's StopTaskAfter span
 * has passed. A native wake timer in rbtp.dll is armed two minutes before launch. Both timer
 * callbacks are posted through an AsyncOperation created in the constructor, so handlers run on
 * the synchronization context that was current then, not on the timer thread. Set LaunchDelay
 * before Start; InstallTimeOutTimer arms the abort countdown separately; Dispose cancels the
 * native timer and frees the native argument vector.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace GarsaLio.GalvoNix
{
    class StartedScheduleJob : IDisposable
    {
        [DllImport("rbtp.dll", EntryPoint = "new_rbc_error_buffer", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr new_rbc_error_buffer(int err);

        [DllImport("rbtp.dll", EntryPoint = "free_rbc_error_buffer", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void free_rbc_error_buffer(ref IntPtr addressOfPtr);

        [DllImport("rbtp.dll", EntryPoint = "new_rbc_arg_vector", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr new_rbc_arg_vector(IntPtr control_site, IntPtr target_site, IntPtr src_vector, OperationCode op);

        [DllImport("rbtp.dll", EntryPoint = "free_rbc_arg_vector", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void free_rbc_arg_vector(ref IntPtr addressOfArgVectorPtr);

        [DllImport("rbtp.dll", EntryPoint = "rbww_free_timer_args", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void rbww_free_timer_args(ref IntPtr timer_args);

        [DllImport("rbtp.dll", EntryPoint = "rbww_set_waketimer", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr rbww_set_waketimer(IntPtr args, IntPtr error_buf, [MarshalAs(UnmanagedType.LPStr)] string timer_name, long seconds_from_now);

        [DllImport("rbtp.dll", EntryPoint = "rbww_cancel_wake_timer", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void rbww_cancel_wake_timer(IntPtr timer_args);


        public event StartSyncEventHandler StartSync;
        public event EventHandler AbortSync;

        private AsyncOperation asyncOperation;
        private SendOrPostCallback startSyncNotifier;
        private SendOrPostCallback abortSyncNotifier;
        private Timer timer;
        private Timer abortTimer;
        /// <summary>
        /// Seconds until StartSync, -1 until set. Values below 120 make Start return without arming
        /// anything, since launchDelay - 120 would be negative.
        /// </summary>
        private long launchDelay = -1;
        /// <summary>
        /// Native wake-timer handle set by Start; Stop cancels it and resets it to zero.
        /// </summary>
        private volatile IntPtr timer_args = IntPtr.Zero;
        /// <summary>
        /// Built once with zero sites and NotSpecified, then reused by every Start until Dispose
        /// frees it.
        /// </summary>
        private volatile IntPtr timer_arg_vector = IntPtr.Zero;

        private ScheduleJob runningJob;

        /// <summary>
        /// True from Start until Stop, which lets the LaunchDelay setter re-arm a countdown that is
        /// already running.
        /// </summary>
        private bool started;

        internal StartedScheduleJob(ScheduleJob runningJob)
        {
            // Created disabled; nothing fires until Start or the LaunchDelay setter calls Change.
            timer = new Timer(new TimerCallback(Timer_Elapsed), null, Timeout.Infinite, Timeout.Infinite);

            asyncOperation = AsyncOperationManager.CreateOperation(null);
            startSyncNotifier = new SendOrPostCallback(OnStartSyncAsyncCall);
            abortSyncNotifier = new SendOrPostCallback(OnAbortSyncAsyncCall);

            this.runningJob = runningJob;
        }

        public void InstallTimeOutTimer()
        {
            //
            // stopTaskAfter == 00:00:00 -> no time out
            //
            if (runningJob != null)
            {
                TimeSpan stopTaskAfter = runningJob.StopTaskAfter;
                // A zero or negative span leaves abortTimer null, so AbortSync never fires.
                if (stopTaskAfter.Ticks > 0)
                {
                    // One-shot timer with no period; for example, 1:30:00 gives a due time of
                    // 5,400,000 ms.
                    abortTimer = new Timer(new TimerCallback(AbortTimer_Tick), null, (int)runningJob.StopTaskAfter.TotalMilliseconds, Timeout.Infinite);
                }
            }
        }

        public ScheduleJob RunningJob
        {
            get { return runningJob; }
        }

        public long LaunchDelay
        {
            get { return launchDelay; }
            set
            {
                launchDelay = value;
                if (started)
                {
                    // Restarts the countdown from now; for example, 600 fires StartSync 600,000 ms
                    // later, while the native wake timer keeps its earlier time.
                    timer.Change(launchDelay * 1000, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// The native wake timer's handle, whole on a 64-bit process too.
        /// </summary>
        public IntPtr TimerArgs()
        {
            return timer_args;
        }

        public void Start(string syncConfigKey)
        {
            // Set before the early return, so with a short delay the managed timer stays disabled,
            // yet a later LaunchDelay assignment will arm it.
            started = true;
            if (launchDelay < 120)
            {
                return;
            }
            try
            {

                // Example: launchDelay 300 fires StartSync after 300,000 ms, and the wake timer
                // below is set 180 seconds ahead.
                timer.Change(launchDelay * 1000, Timeout.Infinite);
                IntPtr error_buf = new_rbc_error_buffer(0);

                if (timer_arg_vector == IntPtr.Zero)
                {
                    timer_arg_vector = new_rbc_arg_vector(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, OperationCode.NotSpecified);
                }
                if (error_buf == IntPtr.Zero)
                {
                    // Lands in the catch below; the wake timer is not set, but the managed timer
                    // is already armed.
                    throw new Exception("No error buffer created  in Start()");
                }

                //
                // the wake timer is set 2 minutes in advance
                //
                timer_args = rbww_set_waketimer(timer_arg_vector, error_buf, syncConfigKey, launchDelay - 120);

                free_rbc_error_buffer(ref error_buf);
            }
            catch(Exception ex)
            {
                // Failures are only traced, so the caller cannot tell that the wake timer was not
                // set.
                Trace.WriteLine(String.Format("Exception occured: {0}", ex.Message));
            }
        }

        public void Stop()
        {
            if (started)
            {
                started = false;
                timer.Change(Timeout.Infinite, Timeout.Infinite);
            }

            // Stop before Start, or a repeated Stop, finds zero here and skips the native cancel.
            if (timer_args != IntPtr.Zero)
            {
                TimerArgs timerArgs = new TimerArgs(timer_args);
                rbww_cancel_wake_timer(timer_args);
                timer_args = IntPtr.Zero;
            }
        }

        private void Timer_Elapsed(object data)
        {
            // Runs on a timer thread; Post hands the call to the captured context instead of
            // raising StartSync here.
            asyncOperation.Post(startSyncNotifier, data);
        }

        private void OnStartSyncAsyncCall(object data)
        {
            // Each raise gets fresh args with all three flags false.
            StartSyncEventArgs args = new StartSyncEventArgs();
            if (StartSync != null)
            {
                StartSync(this, args);
            }
        }

        private void AbortTimer_Tick(object data)
        {
            asyncOperation.Post(abortSyncNotifier, data);
        }

        private void OnAbortSyncAsyncCall(object data)
        {
            if (AbortSync != null)
            {
                AbortSync(this, EventArgs.Empty);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Stop();
            timer.Dispose();
            if (abortTimer != null)
            {
                abortTimer.Dispose();
            }
            // The field is cleared before freeing, so a second Dispose finds zero and does not
            // free the vector again.
            IntPtr argVector = timer_arg_vector;
            timer_arg_vector = IntPtr.Zero;
            if (argVector != IntPtr.Zero)
            {
                free_rbc_arg_vector(ref argVector);
            }
        }

        #endregion
    }

    public class StartSyncEventArgs : EventArgs
    {
        public StartSyncEventArgs()
        { }

        private bool syncStarted;

        public bool SyncStarted
        {
            get { return syncStarted; }
            set { syncStarted = value; }
        }

        private bool syncStartedByService;

        public bool SyncStartedByService
        {
            get { return syncStartedByService; }
            set { syncStartedByService = value; }
        }

        private bool needPidCheck;

        public bool NeedPidCheck
        {
            get { return needPidCheck; }
            set { needPidCheck = value; }
        }
    }
}
