namespace GarsaLio.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("GarsaLio.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string AlertBoxTitle {
            get {
                return ResourceManager.GetString("AlertBoxTitle", resourceCulture);
            }
        }

        internal static string ApplicationTitle {
            get {
                return ResourceManager.GetString("ApplicationTitle", resourceCulture);
            }
        }

        internal static string Button_Cancel {
            get {
                return ResourceManager.GetString("Button_Cancel", resourceCulture);
            }
        }

        internal static string Button_Ok {
            get {
                return ResourceManager.GetString("Button_Ok", resourceCulture);
            }
        }

        internal static string ChangeRetrieveFolder {
            get {
                return ResourceManager.GetString("ChangeRetrieveFolder", resourceCulture);
            }
        }

        internal static string CloseConnectionToText {
            get {
                return ResourceManager.GetString("CloseConnectionToText", resourceCulture);
            }
        }

        internal static string Destination {
            get {
                return ResourceManager.GetString("Destination", resourceCulture);
            }
        }

        internal static string DestinationRootFolder {
            get {
                return ResourceManager.GetString("DestinationRootFolder", resourceCulture);
            }
        }

        internal static string GlobalSyncOwnerBoxTitle {
            get {
                return ResourceManager.GetString("GlobalSyncOwnerBoxTitle", resourceCulture);
            }
        }

        internal static string GlobalSyncOwnerPasswordLabel {
            get {
                return ResourceManager.GetString("GlobalSyncOwnerPasswordLabel", resourceCulture);
            }
        }

        internal static string GlobalSyncOwnerPasswordMessage {
            get {
                return ResourceManager.GetString("GlobalSyncOwnerPasswordMessage", resourceCulture);
            }
        }

        internal static string LicActivate {
            get {
                return ResourceManager.GetString("LicActivate", resourceCulture);
            }
        }

        internal static string LicenseActivateLabelEmail1 {
            get {
                return ResourceManager.GetString("LicenseActivateLabelEmail1", resourceCulture);
            }
        }

        internal static string LicenseActivateLabelEmail2 {
            get {
                return ResourceManager.GetString("LicenseActivateLabelEmail2", resourceCulture);
            }
        }

        internal static string LicenseActivateLabelEmailMessage {
            get {
                return ResourceManager.GetString("LicenseActivateLabelEmailMessage", resourceCulture);
            }
        }

        internal static string LicenseActivateLabelPasswd1 {
            get {
                return ResourceManager.GetString("LicenseActivateLabelPasswd1", resourceCulture);
            }
        }

        internal static string LicenseActivateLabelPasswd2 {
            get {
                return ResourceManager.GetString("LicenseActivateLabelPasswd2", resourceCulture);
            }
        }

        internal static string LicenseActivateLabelPasswdMessage {
            get {
                return ResourceManager.GetString("LicenseActivateLabelPasswdMessage", resourceCulture);
            }
        }

        internal static string LicensingWarningEmailNoMatch {
            get {
                return ResourceManager.GetString("LicensingWarningEmailNoMatch", resourceCulture);
            }
        }

        internal static string LicensingWarningNoEmail {
            get {
                return ResourceManager.GetString("LicensingWarningNoEmail", resourceCulture);
            }
        }

        internal static string LicensingWarningNoPassword {
            get {
                return ResourceManager.GetString("LicensingWarningNoPassword", resourceCulture);
            }
        }

        internal static string LicensingWarningPasswordNoMatch {
            get {
                return ResourceManager.GetString("LicensingWarningPasswordNoMatch", resourceCulture);
            }
        }

        internal static string Logo {
            get {
                return ResourceManager.GetString("Logo", resourceCulture);
            }
        }

        internal static string MessageNotSavedEntity {
            get {
                return ResourceManager.GetString("MessageNotSavedEntity", resourceCulture);
            }
        }

        internal static string RemoteBrowse_UncheckAll {
            get {
                return ResourceManager.GetString("RemoteBrowse_UncheckAll", resourceCulture);
            }
        }

        internal static string RemoteFolderBrowse_Description {
            get {
                return ResourceManager.GetString("RemoteFolderBrowse_Description", resourceCulture);
            }
        }

        internal static string RemoteFolderBrowse_NewFolder {
            get {
                return ResourceManager.GetString("RemoteFolderBrowse_NewFolder", resourceCulture);
            }
        }

        internal static string RemoteFolderBrowse_Retrieve {
            get {
                return ResourceManager.GetString("RemoteFolderBrowse_Retrieve", resourceCulture);
            }
        }

        internal static string RemoteFolderBrowse_Retrieve_Warning {
            get {
                return ResourceManager.GetString("RemoteFolderBrowse_Retrieve_Warning", resourceCulture);
            }
        }

        internal static string RemoteFolderBrowse_Retrieve_all {
            get {
                return ResourceManager.GetString("RemoteFolderBrowse_Retrieve_all", resourceCulture);
            }
        }

        internal static string RemoteFolderBrowse_Title {
            get {
                return ResourceManager.GetString("RemoteFolderBrowse_Title", resourceCulture);
            }
        }

        internal static string RemoteLogin_Exception {
            get {
                return ResourceManager.GetString("RemoteLogin_Exception", resourceCulture);
            }
        }

        internal static string RetrieveNoFilesChecked {
            get {
                return ResourceManager.GetString("RetrieveNoFilesChecked", resourceCulture);
            }
        }

        internal static string RetrieveingTo {
            get {
                return ResourceManager.GetString("RetrieveingTo", resourceCulture);
            }
        }

        internal static string Source {
            get {
                return ResourceManager.GetString("Source", resourceCulture);
            }
        }

        internal static string SourceRootFolderWarning {
            get {
                return ResourceManager.GetString("SourceRootFolderWarning", resourceCulture);
            }
        }

        internal static string WarningTitle {
            get {
                return ResourceManager.GetString("WarningTitle", resourceCulture);
            }
        }

        internal static global::System.Drawing.Bitmap SEARCH_00 {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("SEARCH_00", resourceCulture)));
            }
        }
    }
}
