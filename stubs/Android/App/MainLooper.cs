// Stand-in for Android's main thread (android.os.Looper.getMainLooper and its message queue) with the
// SynchronizationContext Xamarin.Android installs on it (Application.SynchronizationContext): one thread per launch
// that runs posted work one piece at a time, in order. An await started on it resumes on it; an exception that
// escapes a piece of work (e.g. from an async void method started on it) is handed to the device (Device.Crashes)
// and the loop goes on, where Android would crash the app. Quit runs what is already queued and a last piece, then
// stops the thread; work posted to a stopped looper is dropped, as nothing of a dead process runs.
// The device keeps here what belongs to the thread: the lifecycle work queued behind the step in hand (Pending).
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Android.App
{
    internal sealed class MainLooper : SynchronizationContext
    {
        private readonly object _gate = new object();
        private readonly Queue<Action> _queue = new Queue<Action>();
        private readonly ManualResetEventSlim _exited = new ManualResetEventSlim();
        private readonly Action<Exception> _onCrash;
        private readonly Thread _thread;
        private bool _stopped;

        public MainLooper(Action<Exception> onCrash)
        {
            _onCrash = onCrash;
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == _thread;

        // Lifecycle work queued during a lifecycle step, run right after it (see Device.Run); touched on this thread only.
        internal Queue<Action> Pending { get; } = new Queue<Action>();

        internal bool InStep { get; set; }

        public override void Post(SendOrPostCallback callback, object state) => Enqueue(() => callback(state));

        public override void Send(SendOrPostCallback callback, object state) => Invoke(() => callback(state), Timeout.InfiniteTimeSpan);

        public override SynchronizationContext CreateCopy() => this;

        // Queues the work; false (work dropped) once the looper has stopped.
        public bool Enqueue(Action work)
        {
            lock (_gate)
            {
                if (_stopped)
                {
                    return false;
                }

                _queue.Enqueue(work);
                Monitor.PulseAll(_gate);
                return true;
            }
        }

        // Runs the work on the looper and waits for it (inline when called on the looper); its exception reaches the
        // caller. False when the looper stopped before running it.
        public bool Invoke(Action work, TimeSpan timeout)
        {
            if (IsCurrent)
            {
                work();
                return true;
            }

            var done = new ManualResetEventSlim();
            ExceptionDispatchInfo error = null;
            var queued = Enqueue(() =>
            {
                try
                {
                    work();
                }
                catch (Exception ex)
                {
                    error = ExceptionDispatchInfo.Capture(ex);
                }
                finally
                {
                    done.Set();
                }
            });
            if (!queued)
            {
                return false;
            }

            if (WaitHandle.WaitAny(new[] { done.WaitHandle, _exited.WaitHandle }, timeout) == WaitHandle.WaitTimeout)
            {
                throw new TimeoutException($"The main thread did not run the work within {timeout.TotalSeconds} s.");
            }

            if (!done.IsSet)
            {
                return false;
            }

            error?.Throw();
            return true;
        }

        // Runs what is queued, then the last work, then stops; what is posted after the last work is dropped. A looper
        // that does not get there in time (stuck in some work) is stopped where it is.
        public void Quit(Action last, TimeSpan timeout)
        {
            void LastThenStop()
            {
                try
                {
                    last();
                }
                finally
                {
                    Stop();
                }
            }

            if (IsCurrent)
            {
                LastThenStop();
                return;
            }

            if (!Enqueue(LastThenStop) || !_exited.Wait(timeout))
            {
                Stop();
            }
        }

        private void Stop()
        {
            lock (_gate)
            {
                _stopped = true;
                _queue.Clear();
                Monitor.PulseAll(_gate);
            }
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            try
            {
                while (true)
                {
                    Action work;
                    lock (_gate)
                    {
                        while (_queue.Count == 0 && !_stopped)
                        {
                            Monitor.Wait(_gate);
                        }

                        if (_stopped)
                        {
                            return;
                        }

                        work = _queue.Dequeue();
                    }

                    try
                    {
                        work();
                    }
                    catch (Exception ex)
                    {
                        _onCrash(ex);
                    }
                }
            }
            finally
            {
                _exited.Set();
            }
        }
    }
}
