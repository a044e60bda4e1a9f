/*
 * Polls one device command on a background thread and passes each result to IObserver subscribers.
 * Subscribe and Unsubscriber change a shared observer list under its lock, while the thread copies
 * the list each round. Stop sets _aborted and _stopped to end the loop, and Restart clears both
 * before starting a new thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SeltaNia.Response;

namespace SeltaNia.Monitoring
{
	/// <summary>
	/// Runs one command of the device again and again (interval ms apart) and pushes the response
	/// data of each run to every subscriber; a failed run ends the monitor with OnError, a stop with
	/// OnCompleted.
	/// </summary>
	internal class AnyCommandMonitor : AMonitorBase, IObservable<ResponseData>
	{
		private readonly List<IObserver<ResponseData>> _observers = new List<IObserver<ResponseData>>();
		private readonly SiLADevice _device;
		private readonly string _commandId;
		private readonly string _lockId;
		private readonly object[] _parameter;
		private Thread _thread;
		/// <summary>
		/// Set by Stop and by a failed run and read by the poll thread; volatile so the thread sees
		/// the change.
		/// </summary>
		private volatile bool _aborted;
		/// <summary>
		/// Waited on between runs, so Stop ends the interval at once instead of after interval ms.
		/// </summary>
		private readonly ManualResetEvent _stopped = new ManualResetEvent(false);

		public AnyCommandMonitor(SiLADevice device, string commandId, string lockId, object[] parameter)
		{
			_device = device ?? throw new ArgumentNullException(nameof(device));
			_commandId = commandId ?? throw new ArgumentNullException(nameof(commandId));
			_lockId = lockId;
			_parameter = parameter;
		}

		public IDisposable Subscribe(IObserver<ResponseData> observer)
		{
			if (_aborted) throw new InvalidOperationException("Aborted.");
			lock (_observers) if (_observers.Contains(observer) == false) _observers.Add(observer);
			return new Unsubscriber(_observers, observer);
		}

		public override void Start(int interval)
		{
			if (_aborted) throw new InvalidOperationException("Aborted.");
			_thread = new Thread(() =>
			{
				List<IObserver<ResponseData>> observers = new List<IObserver<ResponseData>>();
				while (!_aborted)
				{
					// Works on a copy, so observers can subscribe or unsubscribe while a command
					// runs. With no observers, no command is sent and the loop sleeps 100 ms.
					lock (_observers) observers = new List<IObserver<ResponseData>>(_observers);
					if (observers.Count == 0)
					{
						Thread.Sleep(100);
						continue;
					}

					try
					{
						// A null requestId is passed on to Execute, and the device's
						// ResponseTimeout bounds the wait.
						var response = ((ISiLACommand)_device).Execute(_commandId, null, _lockId, _parameter, _device.ResponseTimeout);
						foreach (var observer in observers)
							try
							{
								observer.OnNext(response.ResponseData);
							}
							catch (Exception)
							{
							}

						if (_aborted == false) _stopped.WaitOne(interval);
					}
					catch (Exception e)
					{
						_aborted = true;
						// A failure caused by a disposed device skips OnError, so observers get
						// OnCompleted below instead.
						if (e is CommandException && e.InnerException is ObjectDisposedException) continue;
						foreach (var observer in observers)
							try
							{
								observer.OnError(e);
							}
							catch (Exception)
							{
							}
						// Cleared so that observers already told OnError get no OnCompleted.
						observers.Clear();
					}
				}

				foreach (var observer in observers)
					try
					{
						observer.OnCompleted();
					}
					catch (Exception)
					{
					}

				// Empties the shared list, so after a Restart the loop idles until someone
				// subscribes again.
				lock (_observers) _observers.Clear();
			}) { Name = "AnyCommandMonitor_Thread", IsBackground = true };
			_thread.Start();
		}

		public override void Stop()
		{
			_aborted = true;
			_stopped.Set();
			// Waits up to 1 s for the loop to end, then calls Thread.Abort.
			if (_thread != null && _thread.IsAlive && _thread.Join(1000) == false) _thread.Abort();
		}

		public override void Restart(int interval)
		{
			Stop();
			_aborted = false;
			// Without Reset, the event stays set and every WaitOne would return at once, ignoring
			// the interval.
			_stopped.Reset();
			Start(interval);
		}

		private class Unsubscriber : IDisposable
		{
			private readonly List<IObserver<ResponseData>> _observers;
			private readonly IObserver<ResponseData> _observer;

			public Unsubscriber(List<IObserver<ResponseData>> observers, IObserver<ResponseData> observer)
			{
				_observers = observers;
				_observer = observer;
			}

			public void Dispose()
			{
				lock (_observers) _observers.Remove(_observer);
			}
		}
	}
}
