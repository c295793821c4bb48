/*
 * Wraps a native error record with its code, fatal flag, argument, remote error and message, and
 * frees it through free_rbc_error_buffer.
 */
using System;
using System.Runtime.InteropServices;

namespace GarsaLio.GalvoNix
{
	public class ErrorBuffer : MarshaledClassBase<ApiStructureBase.RBCErrorBufferWS>
	{
		[DllImport("rbtp.dll", CallingConvention=CallingConvention.Cdecl)]
        private static extern void free_rbc_error_buffer([In, Out] ref IntPtr addressOfPtr);

		public ErrorBuffer(IntPtr errorBufferPtr):base(errorBufferPtr)
		{}

		public string RemoteRerror { get { return MarshaledStructure.rbc_remote_error; } }
		public string ErrorArgument { get { return MarshaledStructure.rbc_error_arg; } }
		public string ErrorMessage
		{ 
			get
			{ 
				// Prefers the wide message and falls back to the narrow rbc_error_message when the
				// wide one is null or empty.
				if(MarshaledStructure.rbww_error_message==null||MarshaledStructure.rbww_error_message=="")
				{return MarshaledStructure.rbc_error_message;}
				else
				{return MarshaledStructure.rbww_error_message;}
			}
		}
		public int ErrorCode { get { return MarshaledStructure.rbc_error_code; } }
		public int IsFatalError { get { return MarshaledStructure.rbc_is_fatal_error; } }

		public override void Dispose()
		{
			if(wrappedStructurePointer != IntPtr.Zero)
			{
				free_rbc_error_buffer(ref wrappedStructurePointer);
			}
			// Zeroing the pointer makes a second call, such as the finalizer's after an explicit
			// Dispose, skip the free.
			wrappedStructurePointer = IntPtr.Zero;
		}

		~ErrorBuffer()
		{
			this.Dispose();
		}
	}
}
