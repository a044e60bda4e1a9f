/*
 * Wraps a failed SiLA service reply as an exception that carries the request ID, the command ID,
 * the reply's return value and a return code category. The public constructor sorts the raw
 * numeric code into that category. GetObjectData writes the four values under fixed keys, and the
 * protected constructor reads them back under the same keys, so both must change together.
 */
namespace SeltaNia
{
    using System;
    using System.CodeDom.Compiler;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.Web.Services;
    using System.Xml.Serialization;

    /// <summary>
    /// Exceptions from the service
    /// </summary>
    [Serializable()]
    [SuppressMessage("Microsoft.Usage", "CA2240:ImplementISerializableCorrectly")]
    [SuppressMessage("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors")]
    public class SiLARequestException : Exception
    {
        /// <summary>
        /// The return value reported by the service.
        /// </summary>
        public SiLAReturnValue ReturnValue { get; protected set; }
        /// <summary>
        /// The ID of the command.
        /// </summary>
        public string CommandId { get; protected set; }
        /// <summary>
        /// The ID of the request.
        /// </summary>
        public int RequestId { get; protected set; }

        /// <summary>
        /// Calculated return code,
        /// </summary>
        public SiLAReturnCode ReturnCode { get; protected set; }

        /// <summary>
        /// Private, so outside code can build this exception only through the return-value
        /// constructor or deserialization, both of which set all four properties.
        /// </summary>
        private SiLARequestException() { }
        private SiLARequestException(string message) : base(message) { }
        private SiLARequestException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="requestId"></param>
        /// <param name="commandId"></param>
        /// <param name="returnValue"></param>
        public SiLARequestException(int requestId, string commandId, SiLAReturnValue returnValue) : base(returnValue?.Message)
        {
            this.RequestId = requestId;
            this.CommandId = commandId;
            // The base call already ran with a null-conditional message, so a null return value
            // reaches this ArgumentNullException rather than failing earlier with a null
            // reference.
            this.ReturnValue = returnValue ?? throw new ArgumentNullException(nameof(returnValue));
            
            // Codes 1 to 13 map one-to-one onto SiLAReturnCode values; for example 5 becomes
            // (SiLAReturnCode)5.
            if (returnValue.ReturnCode >= 1 && returnValue.ReturnCode <= 13)
            {
                this.ReturnCode = (SiLAReturnCode)returnValue.ReturnCode;
            }
            else if(returnValue.ReturnCode >= 14 && returnValue.ReturnCode <= 99)
            {
                // For example, 42 falls in this range.
                ReturnCode = SiLAReturnCode.PreDefinedMandatory;
            }
            else if(returnValue.ReturnCode >= 100 && returnValue.ReturnCode <= 999)
            {
                // For example, 250 becomes PreDefinedCommon.
                ReturnCode = SiLAReturnCode.PreDefinedCommon;
            }
            else if (returnValue.ReturnCode >= 1000)
            {
                // Any code of 1000 or more, such as 1500, lands here, with no upper bound.
                ReturnCode = SiLAReturnCode.PreDefinedDeviceManufacturer;
            }
            else
            {
                // Zero and negative codes end up here.
                ReturnCode = SiLAReturnCode.InvalidReturnCode;
            }
        }

        /// <summary>
        /// Also needed for Serilizable
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected SiLARequestException(global::System.Runtime.Serialization.SerializationInfo info,
            global::System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            // Keys and types must match those written in GetObjectData, or deserialization fails
            // on the missing entry.
            this.ReturnValue = (SiLAReturnValue)info.GetValue("ReturnValue", typeof(SiLAReturnValue));
            this.CommandId = info.GetString("CommandId");
            this.RequestId = info.GetInt32("RequestId");
            this.ReturnCode = (SiLAReturnCode)info.GetValue("ReturnCode", typeof(SiLAReturnCode));
        }

        /// <summary>
        /// Provides the serialization data of the exception.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        [global::System.Security.Permissions.SecurityPermissionAttribute(global::System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(global::System.Runtime.Serialization.SerializationInfo info,
            global::System.Runtime.Serialization.StreamingContext context)
        {
            // Checked before the base call so the caller gets an ArgumentNullException naming
            // info.
            if (info == null)
                throw new global::System.ArgumentNullException(nameof(info));

            // The base class stores the message and inner exception data before the four values
            // below are added.
            base.GetObjectData(info, context);

            info.AddValue("ReturnValue", this.ReturnValue);
            info.AddValue("CommandId", this.CommandId);
            info.AddValue("RequestId", this.RequestId);
            info.AddValue("ReturnCode", this.ReturnCode);
        }
    }
}
