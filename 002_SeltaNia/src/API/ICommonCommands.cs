/*
 * Declares the configuration and parameter commands, each as a short overload and a longer one
 * that adds a nullable request id, a lock id and a response timeout; every overload returns a
 * ResponseValue.
 */
using SeltaNia.Response;

namespace SeltaNia.API {
	public interface ICommonCommands {
		ResponseValue GetConfiguration(int? configLevel, string password);
		ResponseValue GetConfiguration(int? requestId, string lockId, int? configLevel, string password, int responseTimeout);
		ResponseValue SetConfiguration(int? configLevel, string password, string configXML);
		ResponseValue SetConfiguration(int? requestId, string lockId, int? configLevel, string password, string configXML, int responseTimeout);
		ResponseValue GetParameters();
		ResponseValue GetParameters(int? requestId, string lockId, int responseTimeout);
		ResponseValue SetParameters(string paramsXML);
		ResponseValue SetParameters(int? requestId, string lockId, string paramsXML, int responseTimeout);
	}
}
