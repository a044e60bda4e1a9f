using System;

namespace SeltaNia.Response
{
    /// <summary>
    /// discribes parameters of the device responses to a certain asynchronous command
    /// </summary>
    /// <typeparam name="T">A type that inherits the ResponseData class</typeparam>
    public class ResponseValue<T> where T : ResponseData
    {
        /// <summary>
        /// Initializes a new instance of the ResponseValue&lt;T&gt; class
        /// </summary>
        internal ResponseValue(SiLAReturnValue returnValue, T responseData)
        {
            // Null response data is rejected, so ResponseData is never null.
            ResponseData = responseData ?? throw new ArgumentNullException(nameof(responseData));
            ReturnValue = returnValue;
        }

        /// <summary>
        /// ID of the request causing the task
        /// </summary>
        public int RequestId { get; internal set; }

        /// <summary>
        /// Gets the type and description of the error ocurring while the response is written.
        /// </summary>
        public SiLAReturnValue ReturnValue { get; }

        /// <summary>
        /// Gets a data structure that contains SiLA2-specific data by the execution of an asynchronous command.
        /// </summary>
        public T ResponseData { get; }

        /// <summary>
        /// response value indicates if the corresponding task was aborted by an error
        /// </summary>
        public bool Aborted { get; internal set; }

        /// <summary>
        /// estimation of the duration that is needed to perform the corresponding task. It's zero, when information not available.
        /// </summary>
        public TimeSpan ExpectedDuration { get; internal set; }

        /// <summary>
        /// duration of the execution of a command that is performed as synchronous task
        /// </summary>
        public TimeSpan SynchronousDuration { get; internal set; }

        /// <summary>
        /// estimation of the duration that is needed to perform the response
        /// </summary>
        public TimeSpan ResponseDuration { get; internal set; } = TimeSpan.Zero;

        /// <summary>
        /// Creates a non-generic ResponseValue with the same return value and response data.
        /// </summary>
        internal ResponseValue ToResponseValue()
        {
            // Copies only the return value and data; RequestId, Aborted and the durations keep
            // their defaults in the copy.
            return new ResponseValue(ReturnValue, ResponseData);
        }
    }

    /// <summary>
    /// discribes parameters of the device responses to a certain asynchronous command
    /// </summary>
    public class ResponseValue : ResponseValue<ResponseData>
    {
        /// <summary>
        /// Initializes a new instance of the ResponseValue class
        /// </summary>
        internal ResponseValue(SiLAReturnValue returnValue, ResponseData responseData) : base(returnValue, responseData)
        { }
    }
}
