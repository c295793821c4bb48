/*
 * Base for the wrappers around native structures. It keeps the raw pointer and, on the first
 * MarshaledStructure read, copies the structure into a managed TWrappedStructure, which later
 * reads reuse. CleanUpStructure drops that copy. Assigning MarshaledStructure destroys the native
 * structure's contents and detaches the pointer. Dispose does nothing here, and subclasses that
 * own native memory override it.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace GarsaLio.GalvoNix
{
	public abstract class MarshaledClassBase<TWrappedStructure>:ApiStructureBase,IDisposable
	{
		public MarshaledClassBase(IntPtr wrappedStructurePointer) 
		{
			this.wrappedStructurePointer = wrappedStructurePointer;
		}

		internal IntPtr WrappedStructurePointer 
		{
			get
			{
				return wrappedStructurePointer;
			}
		}

		public void CleanUpStructure()
		{
			// For reference-type structures the cache goes back to null, so the next
			// MarshaledStructure read copies native memory again.
			marshaledStructure = default(TWrappedStructure);
		}

		private TWrappedStructure marshaledStructure = default(TWrappedStructure);
		protected TWrappedStructure MarshaledStructure 
		{
			get
			{
				// A zero pointer yields a new default instance. If Marshal.PtrToStructure throws,
				// the error is only traced and the getter returns the still-empty cache.
				if(marshaledStructure == null)
				{
					if(wrappedStructurePointer == IntPtr.Zero)

					marshaledStructure = (TWrappedStructure)Activator.CreateInstance(typeof(TWrappedStructure));
					else
					{
						try
						{marshaledStructure = (TWrappedStructure)Marshal.PtrToStructure(wrappedStructurePointer,typeof(TWrappedStructure));}
						catch(Exception e)
						{Trace.WriteLine("Marshal.PtrToStructure failed, error: " + e.Message);}
					}
				}
				return marshaledStructure;
			}
			set
			{
				marshaledStructure = value;
                if (wrappedStructurePointer != IntPtr.Zero)
                {
                    // DestroyStructure frees memory that the structure's fields point to, not the
                    // block itself. Zeroing the pointer afterwards makes subclass Dispose methods
                    // skip their own free.
                    Marshal.DestroyStructure(wrappedStructurePointer,typeof(TWrappedStructure));
                }
                wrappedStructurePointer = IntPtr.Zero;
			}
		}	

		protected IntPtr wrappedStructurePointer = IntPtr.Zero;

		#region IDisposable Members

		public virtual void Dispose()
		{
		}

		#endregion

    }
}
