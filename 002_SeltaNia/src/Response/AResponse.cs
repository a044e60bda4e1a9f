/*
 * Base for the response types that adds a schema-location attribute to their serialized XML and
 * keeps per-command timing outside the XML. The timing object is created lazily on first read of
 * CommandTrace.
 */
namespace SeltaNia.Response
{
    using System;
    using System.Xml.Serialization;

    public abstract class AResponse
    {
        /// <summary>
        /// Serialized as xsi:noNamespaceSchemaLocation; subclasses set it to null so the attribute
        /// is omitted.
        /// </summary>
        private string location = "ResponseType_1.2.xsd";

        private readonly Lazy<AResponse.Trace> trace = new Lazy<AResponse.Trace>();

        [XmlIgnore]
        internal AResponse.Trace CommandTrace
        {
            get => this.trace.Value;

            // Copies both durations into the existing lazy instance rather than replacing it; a
            // null value leaves the trace unchanged.
            private protected set
            {
                if (value != null)
                {
                    this.trace.Value.AsynchronousResponseDuration = value.AsynchronousResponseDuration;
                    this.trace.Value.SynchronousRequestRTT = value.SynchronousRequestRTT;
                }
            }
        }

        [XmlAttribute(AttributeName = "noNamespaceSchemaLocation", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
        public string NoNameSpaceSchemaLocation
        {
            get => this.location;
            set => this.location = value;
        }

        internal class Trace
        {
            public TimeSpan SynchronousRequestRTT { get; set; }

            public TimeSpan AsynchronousResponseDuration { get; set; }
        }
    }
}
