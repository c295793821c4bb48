/*
 * Wraps a native timer argument record, exposes its name from the cached structure copy, and frees
 * the record through rbww_free_timer_args.
 */
using System;
using System.Runtime.InteropServices;

namespace GarsaLio.GalvoNix
{
	public class TimerArgs:MarshaledClassBase<ApiStructureBase.RbwwTimerArgs>
	{
		[DllImport("rbtp.dll", CallingConvention=CallingConvention.Cdecl)]
        private static extern void rbww_free_timer_args([In, Out] ref IntPtr addressOfPtr);

		public TimerArgs(IntPtr timerArgsPtr):base(timerArgsPtr)
		{}

		public string TimerName { get{return MarshaledStructure.timer_name;} }

        public override void Dispose()
        {
            // Frees only while the pointer is non-zero, whether Dispose is called directly or from
            // the finalizer.
            if(wrappedStructurePointer != IntPtr.Zero)
            {
                rbww_free_timer_args(ref wrappedStructurePointer);
            }
        }

        ~TimerArgs()
        {
            this.Dispose();
        }
	}
}
