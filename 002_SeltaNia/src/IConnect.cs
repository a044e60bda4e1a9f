/*
 * Declares internal connection entry points taking an existing device, a WSDL URI or a
 * DeviceFinder result; the latter two return an ISiLADevice.
 */
using SeltaNia.API;
using System;
using System.Reflection;
using System.ServiceModel.Description;

namespace SeltaNia {
	internal interface IConnect {
		void Connect(ISiLADevice device);

		ISiLADevice Connect(Uri wsdlUri, string customDeviceId = null, string lockId = null);
		ISiLADevice Connect(Uri wsdlUri, TimeSpan extraTimeout, string customDeviceId = null, string lockId = null);
		ISiLADevice Connect(DeviceFinder.FinderResult finderResult, TimeSpan extraTimeout, string customDeviceId = null, string lockId = null);

		/// <summary>
		/// Returns no device, only the assembly, contract name, operations and endpoint through out
		/// parameters.
		/// </summary>
		void Connect(Uri wsdlUri, out Assembly assembly, out string contractName, out OperationDescriptionCollection operations, out ServiceEndpoint endPoint);
	}
}
