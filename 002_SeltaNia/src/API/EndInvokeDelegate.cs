using SeltaNia.Response;
using System;

namespace SeltaNia.API {
	/// <summary>
	/// Used to pass in the corresponding <c>End*Command</c> function to the <c>SynchronousCommand</c>.
	/// </summary>
	/// <typeparam name="TX">The response type for that command.</typeparam>
	public delegate ResponseValue<TX> EndInvokeDelegate<TX>(IAsyncResult ar) where TX : ResponseData;
}
