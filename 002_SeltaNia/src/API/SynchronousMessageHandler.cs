/*
 * Event payloads for command results, data and device status notifications. The two command
 * argument types are filled through internal constructors and expose get-only values, except where
 * setters are declared. The data and status types have internal setters, so only this assembly
 * fills them, and handlers just read them.
 */
using SeltaNia.Response;
using System;

namespace SeltaNia.API
{
    public class SynchronousCommandEventArgs : EventArgs
    {
        public int RequestId { get; }
        public string CommandId { get; }
        public object[] CommandParameter { get; }
        public TimeSpan Duration { get; }
        public SiLAReturnValue ReturnValue { get; }

        /// <summary>
        /// Internal, so only code in this assembly can create it, and every property is fixed once
        /// the constructor returns.
        /// </summary>
        internal SynchronousCommandEventArgs(int requestId, string commandId, object[] commandParameter,
            TimeSpan duration, SiLAReturnValue returnValue)
        {
            RequestId = requestId;
            CommandId = commandId;
            CommandParameter = commandParameter;
            Duration = duration;
            ReturnValue = returnValue;
        }
    }

    public class AsynchronousCommandEventArgs : EventArgs
    {
        public int RequestId { get; }
        /// <summary>
        /// Unlike RequestId, CommandId and Response have public setters, so a handler can still
        /// change them after construction.
        /// </summary>
        public string CommandId { get; set; }
        public ResponseValue Response { get; set; }

        internal AsynchronousCommandEventArgs(
            int requestId, string commandId, ResponseValue response)
        {
            RequestId = requestId;
            CommandId = commandId;
            Response = response;
        }
    }

    public class DataEventArgs : EventArgs
    {
        public ISiLADevice Device { get; internal set; }
        public int RequestId { get; internal set; }
        public string CommandId { get; internal set; }
        public ResponseData DataValue { get; internal set; }

        /// <summary>
        /// Each access builds a new instance with all properties unset (null Device, RequestId 0),
        /// so comparing an argument to Empty by reference is never true.
        /// </summary>
        public static DataEventArgs Empty
        {
            get
            {
                return new DataEventArgs();
            }
        }
    }

    public class StatusEventArgs : EventArgs
    {
        public ISiLADevice Device { get; internal set; }
        public SiLAReturnValue ReturnValue { get; internal set; }
        public EventDescription EventDescription { get; internal set; }

        /// <summary>
        /// Same as DataEventArgs.Empty: a fresh instance on every access, with null Device,
        /// ReturnValue and EventDescription.
        /// </summary>
        public static StatusEventArgs Empty
        {
            get
            {
                return new StatusEventArgs();
            }
        }
        public override string ToString()
        {
            // When EventDescription is null, the null-conditional yields null, and the
            // concatenation returns just "\n".
            return EventDescription?.StatusMessage + "\n";
        }

    }
}
