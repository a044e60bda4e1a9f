/*
 * Declares an internal monitoring subscription that returns an IDisposable handle.
 */
using SeltaNia.Response;
using System;

namespace SeltaNia.API {
	interface IIMonitoring {
		IDisposable SubsribeMonitoring(IObserver<ResponseData> observer, int interval, string lockId, string commandId, object[] parameter);
	}
}
