/*
 * Polls a device for its identification on a background thread and passes each successful result
 * to every subscriber. Subscribe, the Unsubscriber and the polling loop share one observer list
 * and one lock; each round, the loop copies the list and calls observers outside the lock. No
 * value flows until Start runs. Stop sets the shared abort flag and signals the wait event, and
 * Restart clears both before it starts again. An exception from the device ends the loop, mostly
 * with OnError, and when the thread exits it completes and removes the remaining subscribers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using SeltaNia.API;

namespace SeltaNia.Monitoring
{
    internal class GetDeviceIdentificationMonitor : AMonitorBase, IObservable<DeviceIdentification>
    {
        /// <summary>
        /// Every Unsubscriber handed out holds this same list, and all reads and changes happen
        /// under _lockObservers.
        /// </summary>
        private readonly List<IObserver<DeviceIdentification>> _observers;
        private readonly object _lockObservers = new object();
        private readonly ISiLADevice _device;
        private readonly string _lockId;
        private Thread _thread;
        /// <summary>
        /// Stop and any exception in the loop set this flag. While it is set, Subscribe and Start
        /// throw, and the loop ends at its next check.
        /// </summary>
        private bool _aborted;
        /// <summary>
        /// Stop signals this event to cut short the wait between polls. Restart must reset it, or
        /// every later wait would return at once and the device would be polled with no pause.
        /// </summary>
        private readonly ManualResetEvent _stopped = new ManualResetEvent(false);

        public GetDeviceIdentificationMonitor(ISiLADevice device, string lockId)
        {
            _observers = new List<IObserver<DeviceIdentification>>();
            _device = device;
            _lockId = lockId;
        }

        public IDisposable Subscribe(IObserver<DeviceIdentification> observer)
        {
            if (_aborted) throw new InvalidOperationException("Aborted.");
            // Adding the same observer again is ignored, so a single Dispose from either returned
            // object removes it. A new observer is first served at the loop's next snapshot.
            lock (_lockObservers) if (_observers.Contains(observer) == false) _observers.Add(observer);
            return new Unsubscriber(_observers, observer, _lockObservers);
        }

        public override void Start(int interval)
        {
            if (_aborted) throw new InvalidOperationException("Aborted.");
            _thread = new Thread(() =>
            {
                List<IObserver<DeviceIdentification>> observers = new List<IObserver<DeviceIdentification>>();

                _aborted = false;
                while (_aborted == false)
                {
                    // With no subscribers the device is not queried, and the loop checks again
                    // every 100 ms until the flag is set.
                    Monitor.Enter(_lockObservers);
                    if (_observers.Count == 0)
                    {
                        Monitor.Exit(_lockObservers);
                        Thread.Sleep(100);
                        continue;
                    }

                    // The snapshot lets OnNext run without holding the lock, so an observer
                    // disposed during this round can still get this round's value.
                    observers = new List<IObserver<DeviceIdentification>>(_observers);
                    Monitor.Exit(_lockObservers);

                    try
                    {
                        // A return code other than Success sends nothing and just waits. With
                        // interval 500 and a call taking 50 ms, polls come about every 550 ms.
                        var responseValue = _device.GetDeviceIdentification(_lockId, out var devId);
                        if (responseValue.ReturnCode == ReturnCode.Success)
                            foreach (var observer in observers)
                                try
                                {
                                    // Observer exceptions are swallowed, so one failing observer
                                    // neither skips the others nor ends polling.
                                    observer.OnNext(devId);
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
                        // When the inner exception is ObjectDisposedException, OnError is skipped.
                        // The flag ends the loop, and the kept snapshot gets OnCompleted instead.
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

                // Any exit from the loop sets the flag, so every observer of the last poll that
                // got no OnError receives OnCompleted.
                if (_aborted)
                    foreach (var observer in observers)
                        try
                        {
                            observer.OnCompleted();
                        }
                        catch (Exception)
                        {
                        }

                // Once the thread ends, no subscriber remains, so after Stop or Restart observers
                // must subscribe again.
                lock (_lockObservers) _observers.Clear();
                Trace.WriteLine("GetDeviceIdentificationMonitor_Thread exit.");
            }) { Name = "GetDeviceIdentificationMonitor_Thread", IsBackground = true };
            _thread.Start();
        }

        public override void Stop()
        {
            _aborted = true;
            _stopped.Set();
            // Waits up to 1000 ms for the loop to finish its current device call, and aborts the
            // thread if it is still running.
            if (_thread != null && _thread.IsAlive && _thread.Join(1000) == false) _thread.Abort();
        }
        public override void Restart(int interval)
        {
            // Stop leaves the flag set, which would make Start throw, so the flag is cleared and
            // the event reset first.
            Stop();
            _aborted = false;
            _stopped.Reset();
            Start(interval);
        }

        #region Nested type: Unsubscriber

        private class Unsubscriber : IDisposable
        {
            private readonly object _lockObservers;
            private readonly IObserver<DeviceIdentification> _observer;
            private readonly List<IObserver<DeviceIdentification>> _observers;

            public Unsubscriber(List<IObserver<DeviceIdentification>> observers, IObserver<DeviceIdentification> observer, object lockObject)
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
