/*
 * Wraps a native site record, lazily exposes its nested RBC site data, and frees the record
 * through free_rbp_site_data. Both CloseSite and Dispose zero the pointer after freeing, so
 * whichever runs first does the release and the other, or the finalizer, skips it.
 */
using System;
using System.Runtime.InteropServices;

namespace GarsaLio.GalvoNix
{
	public class RBPSiteData:MarshaledClassBase<ApiStructureBase.RBPSiteDataWS>
	{
		private RBCSiteData rbcSiteData = null;
		[DllImport("rbtp.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern void free_rbp_site_data(IntPtr args, [In, Out] ref IntPtr ptr);
		[DllImport("rbtp.dll", CallingConvention=CallingConvention.Cdecl)]
        protected static extern void rbp_close_site(IntPtr args, IntPtr site_data);

		public RBPSiteData(IntPtr rbpSiteDataPtr):base(rbpSiteDataPtr)
		{}

		public RBCSiteData RBCSiteData
		{
			get
			{
				// While rbc is zero the result is null, and the wrapper is built on a later read.
				if(rbcSiteData==null)
					if(MarshaledStructure.rbc!=IntPtr.Zero)
						rbcSiteData = new RBCSiteData(MarshaledStructure.rbc);
				return rbcSiteData;
			}
		}

		/// <summary>
		/// Closes the site against the given argument vector and then frees the record with a zero
		/// args pointer. Both steps happen only while the record is still attached.
		/// </summary>
		public void CloseSite(IntPtr args)
		{
			if(wrappedStructurePointer!=IntPtr.Zero) 
			{
				rbp_close_site(args,wrappedStructurePointer);
                free_rbp_site_data(IntPtr.Zero, ref wrappedStructurePointer);
                wrappedStructurePointer = IntPtr.Zero;
			}
		}

        public override void Dispose()
        {
            // The base Dispose is empty, so only the free below releases anything.
            base.Dispose ();
            if(wrappedStructurePointer !=IntPtr.Zero) 
                free_rbp_site_data(IntPtr.Zero, ref wrappedStructurePointer);
            this.wrappedStructurePointer = IntPtr.Zero;
        }

        ~RBPSiteData()
        {
            if(this.wrappedStructurePointer != IntPtr.Zero)
            {
                this.Dispose();
            }
        }
    }
}
