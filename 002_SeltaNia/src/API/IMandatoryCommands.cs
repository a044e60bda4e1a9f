/*
 * Declares the device control commands, each offered as a parameterless overload and a fuller one
 * that adds a nullable request id, a lock id and a response timeout; LockDevice also has a middle
 * overload without those three.
 */
using SeltaNia.Response;
using System;

namespace SeltaNia.API {
	public interface IMandatoryCommands {
		ResponseValue Reset();
		/// <summary>
		/// Only Reset also takes the device id, event receiver URI, PMS id, error-handling timeout
		/// and a simulation flag.
		/// </summary>
		ResponseValue Reset(int? requestId, string lockId, string deviceId, string eventReceiverURI, string pmsId, TimeSpan? errorHandlingTimeout, bool simulationMode, int responseTimeout);
		ResponseValue Initialize();
		ResponseValue Initialize(int? requestId, string lockId, int responseTimeout);
		ResponseValue Abort();
		ResponseValue Abort(int? requestId, string lockId, int responseTimeout);
		ResponseValue DoContinue();
		ResponseValue DoContinue(int? requestId, string lockId, int responseTimeout);
		ResponseValue LockDevice();
		ResponseValue LockDevice(TimeSpan? lockTimeout, string eventReceiverURI, string PMSId);
		ResponseValue LockDevice(int? requestId, string lockId, TimeSpan? lockTimeout, string eventReceiverURI, string PMSId, int responseTimeout);
		ResponseValue Pause();
		ResponseValue Pause(int? requestId, string lockId, int responseTimeout);
		ResponseValue UnlockDevice();
		ResponseValue UnlockDevice(int? requestId, string lockId, int responseTimeout);
	}
}
