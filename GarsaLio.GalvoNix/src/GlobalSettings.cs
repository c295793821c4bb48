/*
 * Holds per-user options (update check, log mail, SMTP, proxy, firewall, sort order, error panel)
 * as plain read/write properties and persists the whole object as XML. SaveSettings serializes it
 * with XmlSerializer to the config file resolved with a null user name, while LoadSettings reads
 * the file for a given user name and returns a fresh default instance whenever reading fails, so
 * callers always get an object back. The field initializers are those defaults. XmlSerializer only
 * round-trips public read/write properties, so a new setting needs a field and a public get/set
 * property to be saved.
 */
using System;

using System.IO;
using System.Xml.Serialization;

namespace GarsaLio.GalvoNix
{
	/// <summary>
	/// Handle the access to user psecific configs
	/// </summary>
	public class GlobalSettings
	{
		/// <summary>
		/// Static, so XmlSerializer does not write it; it serves only as the prefix that Inf3key
		/// builds on.
		/// </summary>
		public static		string	smtpPTKey = "__GarsaLio__";
		private				bool	checkNewVersion = true;
		private				string	_inf1			= "";
		private				string	_inf2			= "";
		private				string	_inf3			= "";
		private				string	logMailAddress	= "";
		private				string	logMailFrom		= "";
		/// <summary>
		/// -1 marks the value as unset; the UseShadowCopyService getter turns it into 1 on first
		/// read.
		/// </summary>
		private				int		useShadowCopyService = -1;
		private				bool	smtpUseSSL;
		private				string	smtpServer		= "";
		private				string	smtpUser		= "";
		private				string	smtpPass		= "";
		private				bool	didUserConfigsPermissionsUpdate;
		private				bool	smtpUseDNC;
		private				int		mainSortOrder;
		private				int		mainSortColumn;
		private				string	proxyServer		= "";
		private				string	proxyUser		= "";
		private				string	proxyPassword	= "";
		private				int		smtpPort;
		private				bool	showErrorPanel  = true;
		/// <summary>
		/// Declared as ushort, so a proxy port is limited to 0–65535.
		/// </summary>
		private				ushort	proxyPort;
		private				FirewallType	firewallType;

        /// <summary>
        /// Builds the prefix, an underscore and the given user name, or the current Windows user
        /// when null, e.g. "__GarsaLio___bob".
        /// </summary>
        public static		string	Inf3key(string username)
		{
            return smtpPTKey + "_" + ((username != null) ? username : Environment.UserName);
		}

		public	bool	CheckNewVersion
		{
			get {  return checkNewVersion;	}
			set {	checkNewVersion = value;	}
		}
		public	string	Inf1
		{
			get { return _inf1;	}
			set { _inf1 = value;	}
		}
		public	string	Inf2
		{
			get { return _inf2;	}
			set { _inf2 = value;	}
		}
		public	string	Inf3
		{
			get { return _inf3;	}
			set { _inf3 = value;	}
		}
		public	string	LogMailAddress
		{
			get {  return logMailAddress;	}
			set {	logMailAddress = value;	}
		}
		public	string	LogMailFrom
		{
			get {  return logMailFrom;	}
			set {	logMailFrom = value;	}
		}
		public	int		UseShadowCopyService
		{
			get {
				// An unset value, such as from a fresh instance or a config file without this
				// element, becomes 1 and stays 1 from then on; an explicit 0 is kept.
				if (useShadowCopyService < 0) {
					useShadowCopyService = 1;
				}
				return useShadowCopyService;
			}
			set {
				useShadowCopyService = value;
			}
		}
		public	bool	SmtpUseSSL
		{
			get {  return smtpUseSSL;	}
			set {	smtpUseSSL = value;	}
		}
		public	bool	DidUserConfigsPermissionsUpdate
		{
			get {  return didUserConfigsPermissionsUpdate;	}
			set {	didUserConfigsPermissionsUpdate = value;	}
		}
		public	bool	SmtpUseDNC
		{
			get {  return smtpUseDNC;	}
			set {	smtpUseDNC = value;	}
		}
		public	int		MainSortOrder
		{
			get {  return mainSortOrder;	}
			set {	mainSortOrder = value;	}
		}
		public	int		MainSortColumn
		{
			get {  return mainSortColumn;	}
			set {	mainSortColumn = value;	}
		}
		public	string	SmtpServer
		{
			get {  return smtpServer;	}
			set {	smtpServer = value;	}
		}
		public	string	SmtpUser
		{
			get {  return smtpUser;	}
			set {	smtpUser = value;	}
		}
		public	string	SmtpPass
		{
			get {  return smtpPass;	}
			set {	smtpPass = value;	}
		}
		public	int		SmtpPort
		{
			get {  return smtpPort;	}
			set {	smtpPort = value;	}
		}
		public	string	ProxyServer
		{
			get {  return proxyServer;	}
			set {	proxyServer = value;	}
		}
		public	string	ProxyUser
		{
			get {  return proxyUser;	}
			set {	proxyUser = value;	}
		}
		public	string	ProxyPassword
		{
			get {  return proxyPassword;	}
			set {	proxyPassword = value;	}
		}
		public	ushort	ProxyPort
		{
			get {  return proxyPort;	}
			set {	proxyPort = value;	}
		}
		public	bool	ShowErrorPanel
		{
			get {  return showErrorPanel;	}
			set {	showErrorPanel = value;	}
		}
		public	FirewallType	FirewallType
		{
			get {  return firewallType;	}
			set {	firewallType = value;	}
		}

		public void SaveSettings()
		{
			try {
				XmlSerializer serializer = new XmlSerializer(typeof(GlobalSettings));
				// CreateText replaces any existing file. Because null is passed, the target path
				// does not depend on which user name was used to load these settings.
				using (StreamWriter file = System.IO.File.CreateText(GetConfigFileName(null)))
				{
					serializer.Serialize(file, this);
				}
			} catch (Exception e) {
				// Failures are only printed to the console; nothing is thrown, so a caller cannot
				// tell that the save failed.
				Console.WriteLine("GlobalSettings SaveSettingsd exception: " + e.Message);
			}
		}

		public static GlobalSettings LoadSettings(string username)
		{
			GlobalSettings settings = null;
			try {
				XmlSerializer serializer = null;
				try {
					// If building the serializer fails, it stays null and the Deserialize call
					// below throws, which also ends in defaults.
					serializer = new XmlSerializer (typeof(GlobalSettings));
				} catch (Exception e) {
					WrapperBase.DumpException (e);
				}

				// Unlike SaveSettings, the file is resolved with the caller's user name.
				using (StreamReader file = File.OpenText(GetConfigFileName(username)))
				{
					settings = (GlobalSettings) serializer.Deserialize(file);
				}
			} catch (FileNotFoundException) {
				// A missing config file is normal on first run and silently yields the defaults.
				settings = new GlobalSettings();
			} catch (Exception e) {
				// Any other failure, such as malformed XML or a null serializer, prints the
				// message and also yields defaults, so a damaged file is overwritten by the next
				// save.
				Console.WriteLine(e.Message);
				settings = new GlobalSettings();
			}
			return settings;
		}

		/// <summary>
		/// Appends the fixed file name to the folder from GarsaLioGlobal.GetConfigPath for the given
		/// user.
		/// </summary>
		private static string GetConfigFileName(string username)
		{
			string userPath = GarsaLioGlobal.GetConfigPath (username, true);
			// A backslash and the file name are appended, e.g. a folder "C:\cfg" becomes
			// "C:\cfg\garsalio.config".
			userPath += "\\garsalio.config";
			return userPath;
		}
    }
}
