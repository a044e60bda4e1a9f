using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.ServiceModel.Description;
using SeltaNia.Response;

namespace SeltaNia
{
	/// <summary>
	/// The device a WSDL describes, called through the client the library generates from it.
	/// Execute takes string parameters and converts each to the type the command table
	/// (GetCommands) gives for it.
	/// </summary>
	public class WsdlSiLADevice : SiLADevice
	{
		internal WsdlSiLADevice(Assembly device, string contractName, OperationDescriptionCollection operations, ServiceEndpoint endPoint, TimeSpan extraTimeout, string pmsId, string customDeviceId, string lockId)
			: base(device, contractName, operations, endPoint, extraTimeout, pmsId, customDeviceId, lockId)
		{
		}

		public override ResponseValue Execute(string commandId, string[] parameter)
		{
			return Execute(commandId, null, LockId, parameter, ResponseTimeout);
		}

		public override ResponseValue Execute(string commandId, int? requestId, string lockId, string[] parameter, int responseTimeout)
		{
			return ((ISiLACommand)this).Execute(commandId, requestId, lockId, ToTypes(commandId, parameter), responseTimeout);
		}

		public override IAsyncResult ExecuteBeginInvoke(string commandId, int? requestId, string lockId, string[] parameters, AsyncCallback callback, int responseTimeout)
		{
			return ((ISiLACommand)this).ExecuteBeginInvoke(commandId, requestId, lockId, ToTypes(commandId, parameters), callback, responseTimeout);
		}

		/// <summary>
		/// The command's parameters after requestId and lockId, each converted from its invariant
		/// string form; null stays null, an unknown command keeps the strings.
		/// </summary>
		object[] ToTypes(string commandId, string[] parameter)
		{
			if (parameter == null)
			{
				return null;
			}

			var types = GetCommands().FirstOrDefault(x => string.Equals(x.Key.CommandId, commandId, StringComparison.OrdinalIgnoreCase)).Value?.Skip(2).ToList();
			return parameter.Select((p, i) => p == null || types == null || i >= types.Count ? p : TypeDescriptor.GetConverter(types[i].type).ConvertFromInvariantString(p)).ToArray();
		}
	}
}
