namespace GarsaLio {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal class Options {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Options() {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("GarsaLio.Options", typeof(Options).Assembly);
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

        internal static string AccountLoginBoxTitle {
            get {
                return ResourceManager.GetString("AccountLoginBoxTitle", resourceCulture);
            }
        }

        internal static string AccountLoginMessage {
            get {
                return ResourceManager.GetString("AccountLoginMessage", resourceCulture);
            }
        }

        internal static string AccountLoginPassword {
            get {
                return ResourceManager.GetString("AccountLoginPassword", resourceCulture);
            }
        }

        internal static string AccountLoginTabTitle {
            get {
                return ResourceManager.GetString("AccountLoginTabTitle", resourceCulture);
            }
        }

        internal static string AccountLoginUsername {
            get {
                return ResourceManager.GetString("AccountLoginUsername", resourceCulture);
            }
        }

        internal static string Caption {
            get {
                return ResourceManager.GetString("Caption", resourceCulture);
            }
        }

        internal static string ConnectingTo {
            get {
                return ResourceManager.GetString("ConnectingTo", resourceCulture);
            }
        }

        internal static string DateFormat {
            get {
                return ResourceManager.GetString("DateFormat", resourceCulture);
            }
        }

        internal static string Firewall_Option_None {
            get {
                return ResourceManager.GetString("Firewall_Option_None", resourceCulture);
            }
        }

        internal static string Firewall_Option_OpenWithLogon {
            get {
                return ResourceManager.GetString("Firewall_Option_OpenWithLogon", resourceCulture);
            }
        }

        internal static string Firewall_Option_OpenWithNoLogon {
            get {
                return ResourceManager.GetString("Firewall_Option_OpenWithNoLogon", resourceCulture);
            }
        }

        internal static string Firewall_Option_SiteHostname {
            get {
                return ResourceManager.GetString("Firewall_Option_SiteHostname", resourceCulture);
            }
        }

        internal static string Firewall_Option_Socks {
            get {
                return ResourceManager.GetString("Firewall_Option_Socks", resourceCulture);
            }
        }

        internal static string Firewall_Option_Transparent {
            get {
                return ResourceManager.GetString("Firewall_Option_Transparent", resourceCulture);
            }
        }

        internal static string Firewall_Option_User1 {
            get {
                return ResourceManager.GetString("Firewall_Option_User1", resourceCulture);
            }
        }

        internal static string Firewall_Option_User2 {
            get {
                return ResourceManager.GetString("Firewall_Option_User2", resourceCulture);
            }
        }

        internal static string Firewall_Option_User3 {
            get {
                return ResourceManager.GetString("Firewall_Option_User3", resourceCulture);
            }
        }

        internal static string Firewall_Option_UserAfterLogon {
            get {
                return ResourceManager.GetString("Firewall_Option_UserAfterLogon", resourceCulture);
            }
        }

        internal static string Firewall_Option_UserWithNoLogon {
            get {
                return ResourceManager.GetString("Firewall_Option_UserWithNoLogon", resourceCulture);
            }
        }

        internal static string FromAddress {
            get {
                return ResourceManager.GetString("FromAddress", resourceCulture);
            }
        }

        internal static string GlobalOptionsWarning {
            get {
                return ResourceManager.GetString("GlobalOptionsWarning", resourceCulture);
            }
        }

        internal static string MailSettings {
            get {
                return ResourceManager.GetString("MailSettings", resourceCulture);
            }
        }

        internal static string MailSettingsWarning {
            get {
                return ResourceManager.GetString("MailSettingsWarning", resourceCulture);
            }
        }

        internal static string Option_Panel_Global_Title {
            get {
                return ResourceManager.GetString("Option_Panel_Global_Title", resourceCulture);
            }
        }

        internal static string Options_EmailWarning {
            get {
                return ResourceManager.GetString("Options_EmailWarning", resourceCulture);
            }
        }

        internal static string Options_TABGlobalOptions {
            get {
                return ResourceManager.GetString("Options_TABGlobalOptions", resourceCulture);
            }
        }

        internal static string SMTPPasswd {
            get {
                return ResourceManager.GetString("SMTPPasswd", resourceCulture);
            }
        }

        internal static string SMTPServer {
            get {
                return ResourceManager.GetString("SMTPServer", resourceCulture);
            }
        }

        internal static string SMTPServerPort {
            get {
                return ResourceManager.GetString("SMTPServerPort", resourceCulture);
            }
        }

        internal static string SMTPSettings {
            get {
                return ResourceManager.GetString("SMTPSettings", resourceCulture);
            }
        }

        internal static string SMTPUseDefaultNetworkCredentials {
            get {
                return ResourceManager.GetString("SMTPUseDefaultNetworkCredentials", resourceCulture);
            }
        }

        internal static string SMTPUseSSL {
            get {
                return ResourceManager.GetString("SMTPUseSSL", resourceCulture);
            }
        }

        internal static string SMTPUser {
            get {
                return ResourceManager.GetString("SMTPUser", resourceCulture);
            }
        }

        internal static string ShowErrors {
            get {
                return ResourceManager.GetString("ShowErrors", resourceCulture);
            }
        }

        internal static string ToAddress {
            get {
                return ResourceManager.GetString("ToAddress", resourceCulture);
            }
        }

        internal static string UseShadowCopy {
            get {
                return ResourceManager.GetString("UseShadowCopy", resourceCulture);
            }
        }

        internal static string btnApply {
            get {
                return ResourceManager.GetString("btnApply", resourceCulture);
            }
        }

        internal static string btnCancel {
            get {
                return ResourceManager.GetString("btnCancel", resourceCulture);
            }
        }

        internal static string btnClose {
            get {
                return ResourceManager.GetString("btnClose", resourceCulture);
            }
        }

        internal static string btnOk {
            get {
                return ResourceManager.GetString("btnOk", resourceCulture);
            }
        }

        internal static string btnSave {
            get {
                return ResourceManager.GetString("btnSave", resourceCulture);
            }
        }

        internal static string btnTestMailTitle {
            get {
                return ResourceManager.GetString("btnTestMailTitle", resourceCulture);
            }
        }

        internal static string gbFirewallSettings {
            get {
                return ResourceManager.GetString("gbFirewallSettings", resourceCulture);
            }
        }

        internal static string lblFirewallType {
            get {
                return ResourceManager.GetString("lblFirewallType", resourceCulture);
            }
        }

        internal static string lblPassword {
            get {
                return ResourceManager.GetString("lblPassword", resourceCulture);
            }
        }

        internal static string lblProxyPort {
            get {
                return ResourceManager.GetString("lblProxyPort", resourceCulture);
            }
        }

        internal static string lblProxyServer {
            get {
                return ResourceManager.GetString("lblProxyServer", resourceCulture);
            }
        }

        internal static string lblUserName {
            get {
                return ResourceManager.GetString("lblUserName", resourceCulture);
            }
        }
    }
}
