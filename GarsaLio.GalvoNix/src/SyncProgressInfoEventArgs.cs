/*
 * Carries one progress update from a sync run to SyncProgressInfo event handlers: the sync and
 * progress texts, the current file with its size and percent, three message counters and the total
 * bytes transferred. Every value is set once in the constructor and exposed read-only.
 */
using System;

namespace GarsaLio.GalvoNix
{
	/// <summary>
	/// The SyncProgressInfoEventArgs class provides data for the SyncProgressInfo event.
	/// </summary>
	public class SyncProgressInfoEventArgs : EventArgs
	{
		private string syncMessage;
		private string progressMessage;
		private string currentFileName;
		private ulong currentFilePercent;
		private ulong progressMessageCount;
		private ulong progressNameCount;
		private ulong syncMessageCount;
		private ulong totalBytesTransferred;
		private ulong currentFileSize;


		/// <summary>
		/// Argument order differs from field order: pMesg fills ProgressMessage and sMesg fills
		/// SyncMessage, and fSize comes before tBytes. A swapped call compiles without error,
		/// because both pairs share a type.
		/// </summary>
		public SyncProgressInfoEventArgs(string pMesg,string sMesg,string curFName,ulong curFPercent,ulong pMesgCount,ulong pNameCount,ulong sMesgCount,ulong fSize, ulong tBytes)

		{
			this.progressMessage = pMesg;
			this.syncMessage = sMesg;
			this.currentFileName = curFName;
			this.currentFilePercent = curFPercent;
			this.progressMessageCount = pMesgCount;
			this.progressNameCount = pNameCount;
			this.syncMessageCount = sMesgCount;
			this.totalBytesTransferred = tBytes;
			this.currentFileSize = fSize;
		}

		public string SyncMessage 
		{
			get {return syncMessage;}
		}
		public string ProgressMessage 
		{
			get {return progressMessage;}
		}
		public string CurrentFileName
		{
			get {return currentFileName;}
		}
		public ulong CurrentFilePercent
		{
			get {return currentFilePercent;}
		}
		public ulong ProgressMessageCount
		{
			get {return progressMessageCount;}
		}
		public ulong ProgressNameCount
		{
			get {return progressNameCount;}
		}
		public ulong SyncMessageCount
		{
			get {return syncMessageCount;}
		}
		public ulong TotalBytesTransferred
		{
			get {return totalBytesTransferred;}
		}
		public ulong CurrentFileSize
		{
			get {return currentFileSize;}
		}

	}
}
