using System;
using SeltaNia.Factory.API;

namespace SeltaNia.Factory
{
	/// <summary>
	/// The factory DeviceFactory finds in SeltaNia.dll: builds a WsdlSiLADevice from a WSDL at an
	/// HTTP or file address through the PMS (description -> client assembly, contract, operations,
	/// endpoint) and registers it with that PMS.
	/// </summary>
	public class WsdlDeviceFactory : IIDeviceFactory
	{
		public bool CanCreate(Uri wsdl)
		{
			return wsdl != null && wsdl.IsAbsoluteUri && (wsdl.IsFile || wsdl.Scheme == Uri.UriSchemeHttp);
		}

		public SiLADevice Create(PMS pms, Uri wsdl, TimeSpan extraTimeout, string customDeviceId, string lockId)
		{
			IConnect connect = pms;
			connect.Connect(wsdl, out var assembly, out var contractName, out var operations, out var endPoint);
			var device = new WsdlSiLADevice(assembly, contractName, operations, endPoint, extraTimeout, pms.PMSId, customDeviceId, lockId);
			connect.Connect(device);
			return device;
		}

		/// <summary>
		/// LabVIEW calls the same device; nothing of it differs.
		/// </summary>
		public SiLADevice CreateLabViewWrapper(PMS pms, Uri wsdl, TimeSpan extraTimeout, string customDeviceId, string lockId)
		{
			return Create(pms, wsdl, extraTimeout, customDeviceId, lockId);
		}
	}
}
