using System;
using System.IO;

namespace GarsaLio.GalvoNix
{
	/// <summary>
	/// This structure defines the configuration for the app.
	/// </summary>
	public static class AADefines
	{
		/// <summary>
		/// AAAppName and AAConfigFolderName hold the same text but are separate constants, so
		/// changing one leaves the other as it is.
		/// </summary>
		public const string AAAppName = "GarsaLio";
		public const string AAConfigFolderName = "GarsaLio";
		public const string AAServiceFolderName = "GARSALIO_CRON_SERVICE";
		public const Boolean AAIsOEM = false;              // True if this is OEM not consumer
		public const string AAFeedbackAddress = "feedback@syncvendor.example";
		/// <summary>
		/// The SIMPLE_MODE switches are int flags holding 0 or 1, not bools.
		/// </summary>
		public const int SIMPLE_MODE_Forced = 0;                  // client only wants simple mode
		public const int SIMPLE_MODE_Has_Local_Target = 1;        // client only has local destinations
		public const int SIMPLE_MODE_HideSyncModesTab = 0;        // if 0 Sync Modes tab is unshaded else shaded
		public const int SIMPLE_MODE_HideGeneralTab = 0;          // if 1 General tab is unshaded else shaded
		public const int SIMPLE_MODE_HideExclusionsTab = 1;       // if 1 Exclusions tab is unshaded else shaded
		public const int SIMPLE_MODE_EncryptedSync = 0;           // set to 1 for all encrypted syncs,else 0
		public const int SIMPLE_MODE_ArchivedSync = 0;            // set to 1 for all archived syncs,else 0
		public const int SIMPLE_MODE_Show_Shadow_Option = 1;      // set to 1 optional shadowed copy
		public const int SIMPLE_MODE_Use_Shadow_Copy_Default=1;      // set to 1 default shadowed copy

        public const string AAAppCreditString = "GarsaLio";
        public const string AAAppCreditURL = "http://www.syncvendor.example/";

        public const string AADownloadPageURL = "http://www.syncvendor.example/download.html";

        public const string AAAppIconName = ""; 
			// Replace this resource file with icon representing this app.
			// File may by in .jpg or .gif format.
        public const string AABigAppIconName = ""; 
			// Replace this resource file with icon for splash screen
			// File may by in .jpg or .gif format.

        public static string OEMHostname(string username)
        {
            // This always returns null, whatever username is passed.
            return null;
        }
        public const string AAOEMRemoteHost = "";
        public const string AAOEMServiceName = "";
        public const int AAOEMRemoteProtocol = 2;
        public const int AAOEMRemotePort = 0;
        public const int AAOEMRemoteEncoding = 0;
        public const int AAOEMPassiveFTP = 1;
        public const int AAOEMFTPSSL = 0;
        public const string AAOEMConfigFile = "aa_oem_config.xml";
        public const string AAOEMSourceBoxTitle = "Local/Remote Source Folder";
        public const string AAOEMDestinationBoxTitle = "Local/Remote Destination Folder";
        /// <summary>
        /// RemoteBrowsing loads this path when rawPathToLoad is null, and only when this value is
        /// non-empty.
        /// </summary>
        public const string AATargetRootFolderName = "/"; // root directory for checking FilePaths
        public const int AAOEMAutoCreateDestinationFolder = 0;

        public const string AAHelpDefault = "http://www.syncvendor.example/help/docs.html";
        public const string AAOEMHelpLogin = "http://www.syncvendor.example/help/docs.html";
        public const string AAOEMCurrentVersionURL = "";
        public const string AAOEMDefaultScheduleType = "Daily";
        public const int AAOEMDefaultSchedulePeriod = 0;
        public const int AAOEMSetDefaultSchedule = 0;
	}

}
