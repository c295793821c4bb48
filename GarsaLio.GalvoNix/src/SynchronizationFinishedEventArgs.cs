/*
 * Passes a finished run's SyncResult to SynchronizationFinished handlers, with an int scheduling
 * flag and a local folder path. All three values are stored unchanged, are read-only, and may be
 * null or zero as the caller supplies them.
 */
using System;

namespace GarsaLio.GalvoNix
{
	/// <summary>
	/// The SynchronizationFinishedEventArgs class provides data for the SynchronizationFinished event.
	/// </summary>
	public class SynchronizationFinishedEventArgs : EventArgs
	{
		private int isScheduled;
		private SyncResult result;
		private string localFolderToOpen;

		public SynchronizationFinishedEventArgs(SyncResult syncResult,int isScheduled,string localFolderToOpen)
		{
			this.result = syncResult;
			this.isScheduled = isScheduled;
			this.localFolderToOpen = localFolderToOpen;
		}
		public string LocalFolderToOpen
		{
			get {return localFolderToOpen;}
		}
		public SyncResult Result
		{
			get {return result;}
		}
		public int IsScheduled
		{
			get {return isScheduled;}
		}
	}
}
