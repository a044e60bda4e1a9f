/*
 * Attaches the SOAP logging inspectors to an endpoint: a client inspector when a client uses the
 * endpoint, and a dispatch inspector when a service hosts it.
 */
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace SeltaNia.Logging
{
    internal class LoggingBehaviour : IEndpointBehavior
    {
        #region IEndpointBehavior Members

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
            
        }

        /// <summary>
        /// A new inspector is added for each endpoint, but all of them share their on/off state,
        /// path and lock through LoggerSettings.Instance.
        /// </summary>
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            var inspector = new LoggingClientMessageInspector();
            clientRuntime.MessageInspectors.Add(inspector);
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            var inspector = new LoggingDispatchMessageInspector();
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(inspector);
        }

        public void Validate(ServiceEndpoint endpoint)
        {
            return;
        }
        #endregion
    }
}
