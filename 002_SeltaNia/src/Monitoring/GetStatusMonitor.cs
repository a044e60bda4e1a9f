/*
 * Polls a device for its status on a background thread and passes each successful reading to every
 * subscriber. Subscribe, the Unsubscriber and the loop share one observer list guarded by one
 * lock, and the loop works on a copy of that list each round. Stop and Restart control the loop
 * through a shared abort flag and an event that wakes the wait between polls. The first exception
 * from the device ends polling, and when the thread exits it completes and removes any remaining
 * subscribers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using SeltaNia.API;

namespace SeltaNia.Monitoring
{
    internal class GetStatusMonitor : AMonitorBase, IObservable<Status>
    {
        /// <summary>
        /// The same list object is held by every Unsubscriber, so removal and the loop's snapshot
        /// both go through _lockObservers.
        /// </summary>
        private readonly List<IObserver<Status>> _observers;
        private readonly object _lockObservers = new object();
        private readonly ISiLADevice _device;
        private Thread _thread;
        /// <summary>
        /// While this flag is set, Subscribe and Start throw. Stop sets it, as does any exception
        /// caught in the loop, and Restart clears it.
        /// </summary>
        private bool _aborted;
        /// <summary>
        /// Without the Reset in Restart, this event would stay signaled after a Stop and every
        /// later wait would return immediately.
        /// </summary>
        private readonly ManualResetEvent _stopped = new ManualResetEvent(false);

        public GetStatusMonitor(ISiLADevice device)
        {
            _observers = new List<IObserver<Status>>();
            _device = device;
        }

        public IDisposable Subscribe(IObserver<Status> observer)
        {
            if (_aborted) throw new InvalidOperationException("Aborted.");
            // A repeated Subscribe with the same observer adds nothing, so either returned
            // disposable removes that single entry.
            lock (_lockObservers) if (_observers.Contains(observer) == false) _observers.Add(observer);
            return new Unsubscriber(_observers, observer, _lockObservers);
        }

        public override void Start(int interval)
        {
            if (_aborted) throw new InvalidOperationException("Aborted.");
            _thread = new Thread(() =>
            {
                List<IObserver<Status>> observers = new List<IObserver<Status>>();

                while (!_aborted)
                {
                    Monitor.Enter(_lockObservers);
                    // Nothing is sent to the device while nobody listens, and the list is checked
                    // again every 100 ms.
                    if (_observers.Count == 0)
                    {
                        Monitor.Exit(_lockObservers);
                        Thread.Sleep(100);
                        continue;
                    }

                    // Callbacks run on this copy outside the lock, so a Subscribe or Dispose
                    // during a round takes effect from the next round.
                    observers = new List<IObserver<Status>>(_observers);
                    Monitor.Exit(_lockObservers);

                    try
                    {
                        // Only a Success return code reaches observers; any other code is skipped
                        // without notice. For example, interval 1000 gives a poll roughly every
                        // second plus the call's own time.
                        var responseValue = _device.GetStatus(out var status);
                        if (responseValue.ReturnCode == ReturnCode.Success)
                            foreach (var observer in observers)
                                try
                                {
                                    // An exception from an observer is swallowed, so the others
                                    // still get the value and polling goes on.
                                    observer.OnNext(status);
                                }
                                catch (Exception)
                                {
                                }

                        // Stop wakes the wait, so the thread ends without waiting a full interval.
                        if (_aborted == false) _stopped.WaitOne(interval);
                    }
                    catch (CommandException e)
                    {
                        _aborted = true;
                        // A disposed inner object gets no OnError. The loop ends on the flag, and
                        // this round's observers get OnCompleted.
                        if (e.InnerException is ObjectDisposedException) continue;
                        foreach (var observer in observers)
                            try
                            {
                                observer.OnError(e);
                            }
                            catch (Exception)
                            {
                            }
                        // OnError ends the sequence, so these observers get no OnCompleted.
                        observers.Clear();
                    }
                    catch (Exception e)
                    {
                        _aborted = true;
                        foreach (var observer in observers)
                            try
                            {
                                observer.OnError(e);
                            }
                            catch (Exception)
                            {
                            }
                        observers.Clear();
                    }
                }

                // Every exit sets the flag, so observers of the last poll get OnCompleted unless
                // they got OnError.
                if (_aborted)
                    foreach (var observer in observers)
                        try
                        {
                            observer.OnCompleted();
                        }
                        catch (Exception)
                        {
                        }

                // Clearing here means no subscription survives the thread, and observers must
                // subscribe again after Stop or Restart.
                lock (_lockObservers) _observers.Clear();
                Trace.WriteLine("GetStatusMonitor_Thread exit.");
            }) { Name = "GetStatusMonitor_Thread", IsBackground = true };
            _thread.Start();
        }

        public override void Stop()
        {
            _aborted = true;
            _stopped.Set();
            // Gives the loop up to 1000 ms to finish its current GetStatus call before the thread
            // is aborted.
            if (_thread != null && _thread.IsAlive && _thread.Join(1000) == false) _thread.Abort();
        }
        public override void Restart(int interval)
        {
            // Start throws while the flag is set, so after Stop the flag is cleared and the event
            // reset before a new thread begins.
            Stop();
            _aborted = false;
            _stopped.Reset();
            Start(interval);
        }

        #region Nested type: Unsubscriber

        private class Unsubscriber : IDisposable
        {
            private readonly object _lockObservers;
            private readonly IObserver<Status> _observer;
            private readonly List<IObserver<Status>> _observers;

            public Unsubscriber(List<IObserver<Status>> observers, IObserver<Status> observer,
                object lockObject)
            {
                _observers = observers;
                _observer = observer;
                _lockObservers = lockObject;
            }

            public void Dispose()
            {
                lock (_lockObservers) _observers?.Remove(_observer);
            }
        }

        #endregion
    }
}
