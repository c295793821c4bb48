/*
 * Wraps a native argument-vector record whose pointer is passed in from outside; this instance
 * owns the pointer and frees it through free_rbc_arg_vector in Dispose or the finalizer. Most
 * properties read fields from the managed copy that MarshaledClassBase makes on first access.
 * Aborted instead reads and writes native memory at byte offset 8 on every call. ControlSite and
 * GetProgressInfo turn the nested site and progress pointers into their own wrapper objects.
 */
using System;
using System.Runtime.InteropServices;

namespace GarsaLio.GalvoNix
{
    public class ArgVector : MarshaledClassBase<ApiStructureBase.RbcArgVector>
	{
		/// <summary>
		/// Cached ControlSite wrapper: built on the first read that finds a non-zero
		/// rbp_control_site, or replaced by the setter.
		/// </summary>
		private RBPSiteData highLevelSiteData = null;

        [DllImport("rbtp.dll", CallingConvention=CallingConvention.Cdecl)]
        protected static extern void free_rbc_arg_vector([In, Out] ref IntPtr addressOfArgVectorPtr);

		public ArgVector(IntPtr argVectorPtr):base(argVectorPtr)
		{
		}

        public int P1RunResult { get { return MarshaledStructure.p1_run_result; } }
        public long RunNumber { get { return MarshaledStructure.rbe_sync_run_no; } }
        public int P2RunResult { get { return MarshaledStructure.p2_run_result; } }
        public string TmpDirName { get { return MarshaledStructure.rbww_tmp_dir_name; } }
        public string SourcePathW { get { return MarshaledStructure.rbww_src_path; } }
		public string SourcePath { get{ return MarshaledStructure.rbc_src_path; } }

        public bool Aborted
        {
            get
            {
                // Reads rbc_status_flag at byte offset 8 directly, bypassing the cached managed
                // copy so the flag stays live while the engine runs.
                int statusFlag = Marshal.ReadInt32(IntPtr.Add(wrappedStructurePointer, 8));
                // Inverted: a stored StopAction (0) means aborted, any other value means not aborted.
                return (statusFlag == (int)RbcActionStatus.StopAction);
            }
            set
            {
                // Writing true stores StopAction (0) and false stores RunAction (1), matching the
                // read above.
                int statusFlag = value ? (int)RbcActionStatus.StopAction : (int)RbcActionStatus.RunAction;
                Marshal.WriteInt32(IntPtr.Add(wrappedStructurePointer, 8), statusFlag);
            }
        }

		/// <summary>
		/// Builds a new wrapper on every call and caches none, so each call gets a fresh copy of
		/// the progress record. Returns null while the engine has no progress record.
		/// </summary>
		public ArgVectorProgressInfo GetProgressInfo()
		{
			if(MarshaledStructure.rbc_progress_info==IntPtr.Zero) return null;
			return new ArgVectorProgressInfo(MarshaledStructure.rbc_progress_info);
		}

		public string TargetPathW { get { return MarshaledStructure.rbww_target_path; } }
		public string TargetPath { get{ return MarshaledStructure.rbc_target_path; } }
		public OperationCode OperationCode { get{ return MarshaledStructure.rbc_opcode; } }
		public string SyncID { get{ return MarshaledStructure.rbc_sync_id; } }
		public int RemoteEncoding { get{ return MarshaledStructure.rbc_remote_encoding;  } }
		public string RemoteEncodingName { get{ return MarshaledStructure.rbww_encoding_name; } }
		public long UserData { get{ return MarshaledStructure.rbc_user_data; } }

		public RBPSiteData ControlSite 
		{
			get
			{
				// While rbp_control_site is zero this returns null and leaves the cache empty, so
				// a later read can still pick up a pointer.
				if(highLevelSiteData == null)
					if(MarshaledStructure.rbp_control_site!=IntPtr.Zero)
						highLevelSiteData = new RBPSiteData(MarshaledStructure.rbp_control_site);				
				return highLevelSiteData;
			}
			// The setter changes the cached managed copy's field, not native memory, because that
			// copy comes from Marshal.PtrToStructure. Null stores a zero pointer.
			set
			{
				highLevelSiteData = value;
				if(value==null)
				{
					MarshaledStructure.rbp_control_site=IntPtr.Zero;
					return;
				}
				MarshaledStructure.rbp_control_site = value.WrappedStructurePointer;
			}
		}

        /// <summary>
        /// Frees the native vector only while the pointer is non-zero.
        /// </summary>
        public override void Dispose()
        {
            if(wrappedStructurePointer !=IntPtr.Zero) 
                free_rbc_arg_vector(ref wrappedStructurePointer);
        }
        /// <summary>
        /// Lets an instance that was never disposed still release its native vector.
        /// </summary>
        ~ArgVector()
        {
            this.Dispose();
        }
	}
}
