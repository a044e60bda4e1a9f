using System;

namespace SeltaNia.Factory.API
{
	/// <summary>
	/// A factory DeviceFactory finds in the DLLs beside SeltaNia.dll: it tells whether it can build
	/// the device a WSDL describes and builds it.
	/// </summary>
	public interface IIDeviceFactory
	{
		bool CanCreate(Uri wsdl);

		SiLADevice Create(PMS pms, Uri wsdl, TimeSpan extraTimeout, string customDeviceId, string lockId);

		SiLADevice CreateLabViewWrapper(PMS pms, Uri wsdl, TimeSpan extraTimeout, string customDeviceId, string lockId);
	}
}
