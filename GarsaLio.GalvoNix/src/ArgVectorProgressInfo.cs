/*
 * Exposes the counters, message strings, current file name, percent and sizes of a native progress
 * record that ArgVector.GetProgressInfo wraps. Values come from the structure copy the base class
 * caches. It keeps the inherited empty Dispose, so it frees nothing.
 */
using System;

namespace GarsaLio.GalvoNix
{
	public class ArgVectorProgressInfo:MarshaledClassBase<ApiStructureBase.RbcProgressInfo>
	{
		public ArgVectorProgressInfo(IntPtr wrappedPointer):base(wrappedPointer)
		{}

		/// <summary>
		/// The counts and message pairs mirror narrow (rbc_) and wide (rbww_) native fields and are
		/// returned as stored.
		/// </summary>
		public ulong ProgressMessageCount { get { return MarshaledStructure.rbc_progress_message_count; } }
		public ulong ProgressMessageCountW { get { return MarshaledStructure.rbww_progress_message_count; } }
		public ulong ProgressNameCount { get { return MarshaledStructure.rbc_progress_name_count; } }
		public ulong SyncMessageCount { get { return MarshaledStructure.rbc_sync_message_count; } }

		public string ProgressMessage { get { return MarshaledStructure.rbc_progress_message; } }
		public string ProgressMessageW { get { return MarshaledStructure.rbww_progress_message_ptr; } }
		public string SyncMessage { get { return MarshaledStructure.rbc_sync_message; } }
		public string CurrentFileName { get { return MarshaledStructure.rbc_current_file_name_ptr; } }
		public ulong CurrentFilePercent { get { return MarshaledStructure.rbc_current_progress_percent; } }
		public ulong CurrentFileSize { get { return MarshaledStructure.rbc_current_file_size; } }
		public ulong TotalBytesTransferred { get { return MarshaledStructure.rbc_total_bytes_transferred; } }
	}
}
