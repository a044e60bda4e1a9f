using SeltaNia.Response;
using System;

namespace SeltaNia.API {
    /// <summary>
    /// Contains functions that are invoked when sending commands asynchronously.
    /// </summary>
    public interface IAsyncCommands {
        /// <summary>
        /// Completes an asynchronous call and also yields the id of its command.
        /// </summary>
        ResponseValue AsyncCommandEndInvoke(IAsyncResult ar, out string commandId);
    }
}
