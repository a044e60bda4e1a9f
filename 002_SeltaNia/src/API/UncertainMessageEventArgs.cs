/*
 * Payloads with public get/set properties and no constructors, filled by object initializers;
 * request ids use RequestID here, not RequestId.
 */
using SeltaNia.Response;

namespace SeltaNia.API
{
    public class UncertainDataEventArgs : System.EventArgs
    {
        public int RequestID { get; set; }
        public ResponseData DavaValue { get; set; }
    }

    public class UncertainResponseEventArgs : System.EventArgs
    {
        public int RequestID { get; set; }
        public SiLAReturnValue ReturnValue { get; set; }
        public ResponseData ResponseData { get; set; }
    }

    public class UncertainStatusEventArgs : System.EventArgs
    {
        public string DeviceId { get; set; }
        public SiLAReturnValue ReturnValue { get; set; }
        public EventDescription EventDescription { get; set; }
    }

    /// <summary>
    /// Carries only a free-text message, with no request id or device reference.
    /// </summary>
    public class GetStatusIdDeviationEventArgs : System.EventArgs
    {
        public string Message { get; set; }
    }
}
