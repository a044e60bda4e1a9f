using System.Runtime.InteropServices;

namespace SeltaNia
{
	/// <summary>
	/// The CLR's ICLRStrongName (metahost.h); only StrongNameSignatureVerificationEx is called, the
	/// gap stands for the twenty methods before it in the vtable.
	/// </summary>
	[ComImport]
	[Guid("9FD93CCF-3280-4391-B3A9-96E1CDE77C8D")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IClrStrongName
	{
		void _VtblGap1_20();

		[PreserveSig]
		int StrongNameSignatureVerificationEx([MarshalAs(UnmanagedType.LPWStr)] string wszFilePath, [MarshalAs(UnmanagedType.I1)] bool fForceVerification, [MarshalAs(UnmanagedType.I1)] out bool pfWasVerified);
	}
}
