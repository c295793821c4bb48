/*
 * Exposes the user name, license string, status text and status code of a native record, each read
 * from the base class's cached structure copy.
 */
using System;
using System.Runtime.InteropServices;

namespace GarsaLio.GalvoNix
{
	public class KrmReturn:MarshaledClassBase<ApiStructureBase.RbcKrmReturn>
	{
		[DllImport("rbtp.dll", CallingConvention=CallingConvention.Cdecl)]
        private static extern void free_krm_return([In, Out] ref IntPtr addressOfPtr);

		public KrmReturn(IntPtr krmReturnPtr):base(krmReturnPtr)
		{}
		
		public string UserName { get { return MarshaledStructure.krm_username_w; } }
		public string LicenseString { get { return MarshaledStructure.krm_license_w; } }
		public string StatusText { get { return MarshaledStructure.krm_status_text; } }
		public int StatusCode { get { return MarshaledStructure.krm_status_code; } }
	}
}
