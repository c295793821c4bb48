/*
 * Static helper that holds process-wide state and builds the program's local folders, log files
 * and OS checks. SetCurrentGarsaLioApp should run first, because the chosen app decides the
 * progress and run-result flags, the app log file name, where the app data folder is, and whether
 * messages go to the console or to a file. Every per-user path is built under
 * CommonApplicationData\GarsaLio by GetAppDataFolder, and each folder it makes is created through
 * CreateLocalFolder, which resets the folder's access rules. Failures there are logged through
 * WriteAppLogMessage. That method resolves its own folder through the same path code, so a
 * per-thread flag stops it from calling itself again. The class also reads and writes the OEM
 * credential file and converts version 2 sync configs into SyncConfig objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml;

namespace GarsaLio.GalvoNix
{
    /// <summary>
    /// All members are static, so every caller in the process shares the same app identity, flags,
    /// debug writer and cached log paths.
    /// </summary>
    public class GarsaLioGlobal
    {
        // GarsaLio custom config file extention
        public const String GARSALIO_CONFIG_FILE_EXTENSION = ".a3a";
        public const String GARSALIO_CONFIG_FILE_EXTENSION_CPY = ".a3a_cpy";
        public const String GARSALIO_CONFIG_FOLDER_EXTENSION = ".aaf";
        public const String GARSALIO_DB_FILE_EXTENSION = ".aadb";
        public const String RBTP_ESYNC_DIRFILE_EXT = ".aad";
        public const String GARSALIO_NDB_FILE_NAME = "rbtp_sync_ndb";
        public const String GARSALIO_REGKEY = "Software\\GarsaLio";
        public const String GARSALIO_REGKEY_CONFIG = "Software\\GarsaLio\\Configurations";

        // sys info constants
        // wProductType
        private const Int32 VER_NT_WORKSTATION = 1;
        private const Int32 VER_NT_DOMAIN_CONTROLLER = 2;
        private const Int32 VER_NT_SERVER = 3;
        // wSuiteMask
        private const Int32 VER_SUITE_SMALLBUSINESS = 1;
        private const Int32 VER_SUITE_ENTERPRISE = 2;
        private const Int32 VER_SUITE_TERMINAL = 16;
        private const Int32 VER_SUITE_DATACENTER = 128;
        private const Int32 VER_SUITE_SINGLEUSERTS = 256;
        private const Int32 VER_SUITE_PERSONAL = 512;
        private const Int32 VER_SUITE_BLADE = 1024;

        /// <summary>
        /// Holds whatever the most recent GetAppDataFolder call produced; each call overwrites it,
        /// including with null after a failure, so it is not a stable per-user value.
        /// </summary>
        private static String appDataFolder = null;
        /// <summary>
        /// Managed mirror of the native OSVERSIONINFOEX; the field order and sizes must match the
        /// native layout exactly, because GetVersionEx fills it by position.
        /// </summary>
        public struct OSVERSIONINFOEX
        {
            public Int32 dwOSVersionInfoSize;
            public Int32 dwMajorVersion;
            public Int32 dwMinorVersion;
            public Int32 dwBuildNumber;
            public Int32 dwPlatformId;
            /// <summary>
            /// The service pack text is marshalled as an inline fixed buffer of 128 characters,
            /// matching the native array rather than a pointer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public String szCSDVersion;
            public Int16 wServicePackMajor;
            public Int16 wServicePackMinor;
            public Int16 wSuiteMask;
            public Byte wProductType;
            public Byte wReserved;
        }

        /// <summary>
        /// The caller must set dwOSVersionInfoSize to the marshalled struct size before the call;
        /// every helper below does this and treats a false return as unknown version.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetVersionEx")]
        public static extern Boolean GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);


        /// <summary>
        /// Defaults to the GUI app until SetCurrentGarsaLioApp is called, so path and logging
        /// choices made earlier behave as GUI.
        /// </summary>
        private static GarsaLioAppName _currentApp = GarsaLioAppName.GarsaLioGuiApp;
        private static String _currentAppName = "GarsaLio";

        /// <summary>
        /// Records which program is running and sets the two reporting flags and the display name
        /// used in app log lines. Only the GUI gets progress reporting; all three known apps need a
        /// run result. Because it overwrites both flags, call it before SetNeedsProgressReporting
        /// or SetNeedsRunResult.
        /// </summary>
        public static void SetCurrentGarsaLioApp(GarsaLioAppName anApp)
        {
            // The assignment happens before the switch, so an unknown enum value is still stored
            // in _currentApp even though the default branch applies the GUI settings.
            switch (_currentApp = anApp)
            {
                // An unrecognised value falls into the GUI settings, yet ISGuiApp still returns
                // false for it because _currentApp keeps the unrecognised value.
                default:
                case GarsaLioAppName.GarsaLioGuiApp:
                    _needsProgressReporting = true;
                    _needsRunResult = true;
                    _currentAppName = "GarsaLio";
                    break;
                case GarsaLioAppName.GarsaLioRunner:
                    _needsProgressReporting = false;
                    _needsRunResult = true;
                    _currentAppName = "GarsaLioRunner";
                    break;
                case GarsaLioAppName.GarsaLioService:
                    _needsProgressReporting = false;
                    _needsRunResult = true;
                    _currentAppName = "GarsaLioService";
                    break;
            }
        }

        public static GarsaLioAppName CurrentGarsaLioApp()
        {
            return _currentApp;
        }

        /// <summary>
        /// Starts false but is replaced by SetCurrentGarsaLioApp; a later explicit setter call is
        /// the only way to override the app default.
        /// </summary>
        private static bool _needsProgressReporting = false;

        public static void SetNeedsProgressReporting(Boolean flag)
        {
            _needsProgressReporting = flag;
        }

        public static Boolean NeedsProgressReporting()
        {
            return _needsProgressReporting;
        }

        private static Boolean _needsRunResult = false;

        public static void SetNeedsRunResult(Boolean flag)
        {
            _needsRunResult = flag;
        }
        public static Boolean NeedsRunResult()
        {
            return _needsRunResult;
        }

        #region debug and log

        // debug event and methods
        private static event WrapperBase.WrapperMessageEventHandler _debugMessageReceived;
        /// <summary>
        /// Returns the single registered handler, or null when none is set, so callers must check
        /// for null before invoking it.
        /// </summary>
        public static WrapperBase.WrapperMessageEventHandler DebugMessageReceived()
        {
            return (_debugMessageReceived);
        }

        /// <summary>
        /// Allows only one debug handler at a time: a null handler is ignored, and a second
        /// registration prints an error to the console and leaves the first handler in place.
        /// </summary>
        public static void AddDebugHandler(WrapperBase.WrapperMessageEventHandler aHandler)
        {
            if (aHandler == null)
            {
                return;
            }
            if (_debugMessageReceived != null)
            {
                System.Console.WriteLine("DEBUG HANDLER ERROR!");
                return;
            }
            _debugMessageReceived += aHandler;
        }

        /// <summary>
        /// Removing a handler that is not registered leaves the event unchanged, after which
        /// AddDebugHandler accepts a new one.
        /// </summary>
        public static void DeleteDebugHandler(WrapperBase.WrapperMessageEventHandler aHandler)
        {
            if (aHandler == null)
            {
                return;
            }
            _debugMessageReceived -= aHandler;
        }

        /// <summary>
        /// debugLogWriter is the open text log file; debugLogMessageBoard is a separate in-memory
        /// string that grows with each AddToMessageBoard call and is never cleared in this class.
        /// </summary>
        private static TextWriter debugLogWriter = null;
        private static String debugLogMessageBoard = null;

        /// <summary>
        /// Counts messages added to the message board, not lines written to the file;
        /// OpenDebugLogfile and CloseDebugLogFile reset it to zero.
        /// </summary>
        private static Int64 _debugLogCount = 0;
        public static Int64 DebugLogCount()
        {
            return _debugLogCount;
        }

        public static Boolean HasDebugLog()
        {
            return (debugLogWriter == null ? false : true);
        }

        public static String DebugLogText()
        {
            return debugLogMessageBoard;
        }
        /// <summary>
        /// The log opens empty: an existing text log is truncated in place and the RTF log is
        /// deleted. A writer still open from an earlier call is closed first, so the file can be
        /// truncated and is written anew.
        /// </summary>
        public static void OpenDebugLogfile()
        {
            CloseDebugLogFile();
            _debugLogCount = 0;
            String debugLogPath = GetDebugLogPath(null);
            String rtfLogPath = GetRTFDebugLogPath(null);
            try
            {
                // FileMode.Truncate throws when the file does not exist, hence the existence check
                // before emptying it.
                if (File.Exists(debugLogPath))
                {
                    FileInfo aFileInfo = new FileInfo(debugLogPath);
                    FileStream aFileStream = aFileInfo.Open(FileMode.Truncate, FileAccess.Write);
                    aFileStream.Close();
                }
                if (File.Exists(rtfLogPath))
                {
                    File.Delete(rtfLogPath);
                }
                // After CloseDebugLogFile the writer is always null here; File.CreateText creates
                // the file or overwrites it.
                if (debugLogWriter == null)
                {
                    debugLogWriter = File.CreateText(debugLogPath);
                }
            }
            catch (Exception aException)
            {
                // On any failure the writer stays null, so HasDebugLog returns false and
                // AddToDebugLog silently does nothing.
                Trace.WriteLine("Log open failed: " + debugLogPath + " " + aException.Message);
            }
        }

        public static void AppWillTerminate()
        {
            CloseDebugLogFile();
        }

        public static void CloseDebugLogFile()
        {
            if (debugLogWriter == null)
            {
                return;
            }

            // Closing flushes buffered lines to disk; the writer is then nulled so later writes
            // become no-ops instead of failing on a closed stream.
            debugLogWriter.Close();
            debugLogWriter = null;
            _debugLogCount = 0;
        }


        /// <summary>
        /// Null or empty messages are ignored and not counted; otherwise the text is appended with
        /// no separator, so callers supply their own line breaks.
        /// </summary>
        public static void AddToMessageBoard(String msg)
        {
            if (String.IsNullOrEmpty(msg))
            {
                return;
            }

            try
            {
                // Concatenation onto a null board yields just msg, so the first message needs no
                // initialisation.
                debugLogMessageBoard += msg;
                _debugLogCount++;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Debug Log write failed! ");
            }
        }

        /// <summary>
        /// Writes one line per call only when a log is open; write errors are reported to Trace and
        /// swallowed.
        /// </summary>
        public static void AddToDebugLog(String message)
        {
            if (debugLogWriter == null)
            {
                return;
            }

            try
            {
                debugLogWriter.WriteLine(message);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Debug Log write failed! ");
            }
        }


        #endregion


        #region App Info

        /// <summary>
        /// Always false in this class, so any simple-mode branch elsewhere is never taken.
        /// </summary>
        public static Boolean IsSimpleMode()
        {
            return false;
        }

        /// <summary>
        /// Folder holding the executing assembly, used to find sibling executables such as the
        /// service binary.
        /// </summary>
        public static String AppFolderPath()
        {
            String binaryPath = Assembly.GetExecutingAssembly().Location;
            return Path.GetDirectoryName(binaryPath);
        }

        // Return a string with the service version.
        //
        public static String ServiceVersionString()
        {
            try
            {
                // The service binary is expected next to this assembly; a missing file or any
                // other error yields an empty string, not null.
                String garsalioServicePath = Path.Combine(AppFolderPath(), "GarsaLioService.exe");
                FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(garsalioServicePath);
                return fileVersionInfo.FileVersion;
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// True only for the GUI value itself, so an unknown app value set through the default case
        /// counts as not GUI.
        /// </summary>
        public static Boolean ISGuiApp()
        {
            return (_currentApp == GarsaLioAppName.GarsaLioGuiApp);
        }

        public static Int32 AppVersion()
        {
            Int32 major_int = Assembly.GetExecutingAssembly().GetName().Version.Major;
            Int32 minor_int = Assembly.GetExecutingAssembly().GetName().Version.Minor;
            Int32 build_int = Assembly.GetExecutingAssembly().GetName().Version.Build;
            // MinorRevision is the low 16 bits of Revision, so for a revision below 65536 it
            // equals Revision.
            Int32 rev_int = Assembly.GetExecutingAssembly().GetName().Version.MinorRevision;

            return major_int * 1000 + minor_int * 100 + build_int * 10 + rev_int;
        }

        public static String VersionString()
        {
            return (Assembly.GetExecutingAssembly().GetName().Version.ToString());
        }

        /// <summary>
        /// Makes the current Windows user the owner of the file at aPath. Setting the owner usually
        /// needs the take-ownership privilege; any failure is printed to the console and returns
        /// false.
        /// </summary>
        public static Boolean ResetFileOwner(String aPath)
        {
            try
            {
                FileSecurity rightsControl = File.GetAccessControl(aPath);
                NTAccount targetAccount = new NTAccount(Environment.UserDomainName, Environment.UserName);
                rightsControl.SetOwner(targetAccount);
                File.SetAccessControl(aPath, rightsControl);
            }
            catch (Exception aException)
            {
                Console.WriteLine("You cannot take ownership to " + Environment.UserName + " :" + aException.Message);
                return (false);
            }
            return (true);
        }

        /// <summary>
        /// Detects a 64-bit Windows even from a 32-bit process by reading both architecture
        /// variables.
        /// </summary>
        public static Boolean is64BitOS()
        {
            //in a 32-bit process in a 64-bit system, this variable will be "x86"
            String arch1 = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");

            //in a 32-bit process in a 64-bit system, 
            //this variable will be "AMD64" while in a 
            //32-bit process on a 32-bit system, this variable is null.
            String arch2 = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432");

            // Only the pair x86 with no PROCESSOR_ARCHITEW6432 means a 32-bit OS; every other
            // combination, including AMD64 in a native process, counts as 64-bit.
            if (arch1.Equals("x86") && arch2 == null)
            {
                // Not WOW64, therefore this can't be 64-bit
                return (false);
            }
            else
            {
                return (true);
            }
        }

        /// <summary>
        /// Reports the bitness of this process, not of the OS: pointers are 8 bytes only in a
        /// 64-bit process.
        /// </summary>
        public static Boolean is64BitProcess()
        {
            return IntPtr.Size == 8;
        }


        /// <summary>
        /// True only for OS version 6.0 on a workstation product; a failed GetVersionEx call
        /// returns false.
        /// </summary>
        public static Boolean IsOnVista()
        {
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
            // GetVersionEx reads this size to learn which structure version it was given, so it
            // must be set before the call.
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));

            if (GetVersionEx(ref osVersionInfo) == false)
            {
                return false;
            }
            else
            {
                if ((osVersionInfo.dwMajorVersion == 6) && (osVersionInfo.dwMinorVersion == 0) && (osVersionInfo.wProductType == VER_NT_WORKSTATION))
                {
                    return (true);
                }
                else
                {
                    return (false);
                }
            }
        }

        /// <summary>
        /// Writes major and minor into the ref arguments and returns them joined by a dot, for
        /// example 6 and 1 give "6.1". On failure it returns null and leaves both ref arguments
        /// unchanged.
        /// </summary>
        public static String GetVersionIdentifier(ref String major, ref String minor)
        {
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));

            if (GetVersionEx(ref osVersionInfo) == false)
            {
                return null;
            }
            else
            {
                major = osVersionInfo.dwMajorVersion.ToString();
                minor = osVersionInfo.dwMinorVersion.ToString();
                return (major + "." + minor);
            }
        }

        /// <summary>
        /// Any major version below 6 counts; a failed GetVersionEx call returns false rather than
        /// guessing.
        /// </summary>
        public static Boolean IsOnXPOrLess()
        {
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));

            if (GetVersionEx(ref osVersionInfo) == false)
            {
                return false;
            }
            else
            {
                return osVersionInfo.dwMajorVersion < 6;
            }
        }

        /// <summary>
        /// Same test as IsOnVista but for version 6.1 on a workstation product.
        /// </summary>
        public static Boolean IsOnWindows7()
        {
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));

            if (GetVersionEx(ref osVersionInfo) == false)
            {
                return false;
            }
            else
            {
                if ((osVersionInfo.dwMajorVersion == 6) && (osVersionInfo.dwMinorVersion == 1) && (osVersionInfo.wProductType == VER_NT_WORKSTATION))
                {
                    return (true);
                }
                else
                {
                    return (false);
                }
            }
        }

        /// <summary>
        /// Returns the service pack text with a leading space so it can be appended straight after
        /// an OS name; on failure it returns an empty string.
        /// </summary>
        public static String GetOSServicePack()
        {
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));

            if (GetVersionEx(ref osVersionInfo) == false)
            {
                return ("");
            }
            else
            {
                return (" " + osVersionInfo.szCSDVersion);
            }
        }

        /// <summary>
        /// Return true if running on Windows NT 5.0 or later
        /// </summary>
        /// <returns></returns>
        public static Boolean CanRunOnThisOS()
        {
            OperatingSystem osInfo = Environment.OSVersion;
            PlatformID ID = osInfo.Platform;

            if ((ID == PlatformID.Win32NT) && osInfo.Version.Major >= 5)
            {
                return (true);
            }
            else
            {
                return (false);
            }
            
        }

        /// <summary>
        /// These properties read Environment.OSVersion, a different source from the
        /// GetVersionEx-based helpers above.
        /// </summary>
        public static String OSVersion
        {
            get
            {
                return (Environment.OSVersion.Version.ToString());
            }
        }

        public static Int32 OSMajorVersion
        {
            get
            {
                return (Environment.OSVersion.Version.Major);
            }
        }

        public static Int32 OSMinorVersion
        {
            get
            {
                return (Environment.OSVersion.Version.Minor);
            }
        }

        public static Int32 OSBuildVersion
        {
            get
            {
                return (Environment.OSVersion.Version.Build);
            }
        }

        public static Int32 OSRevisionVersion
        {
            get
            {
                return (Environment.OSVersion.Version.Revision);
            }
        }

        #endregion


        /// <summary>
        /// Loads the stored settings for username and decrypts their Inf3 value with the key
        /// GlobalSettings derives for that same user.
        /// </summary>
        public static String Inf3(String username)
        {
            GlobalSettings settings = GlobalSettings.LoadSettings(username);
            return (DataProtector.Decrypt(settings.Inf3, GlobalSettings.Inf3key(username)));
        }

        /// <summary>
        /// Get "Z:" for drive letter or return null
        /// </summary>
        /// <returns></returns>
        public static String GetDriveLetter()
        {
            // Builds the candidate letters, removes every letter already used by a drive, and
            // returns the first remaining one with a colon.
            StringCollection availableLetters = new StringCollection();

            Int32 start = Convert.ToInt16('f');
            // Candidates are lowercase f up to y; the loop bound j is exclusive, so the upper
            // letter itself is never added.
            for (Int32 i = start, j = Convert.ToInt16('z'); i < j; i++)
            {
                Char v = (Char)i;
                availableLetters.Add(v.ToString());
            }

            DriveInfo[] allDrives = DriveInfo.GetDrives();
            foreach (DriveInfo d in allDrives)
            {
                // Drive names start with their letter, for example "C:\", and are lowercased so
                // they match the lowercase candidates.
                availableLetters.Remove(d.Name.Substring(0, 1).ToLower());
            }

            if (availableLetters.Count > 0)
            {
                // Letters stay in ascending order, so the lowest free letter wins; for example
                // with f and g in use the result is "h:".
                return (availableLetters[0] + ":");
            }
            else
            {
                return (null);
            }
        }


        /// <summary>
        /// Both debug log paths sit in the app data folder for username; null selects the folder
        /// GetAppDataFolderPath chooses for the current app.
        /// </summary>
        public static String GetDebugLogPath(String username)
        {
            return (GetAppDataFolder(username) + "\\garsalio_debug_log.dblog");
        }

        public static String GetRTFDebugLogPath(String username)
        {
            return (GetAppDataFolder(username) + "\\garsalio_debug_log.rtf");
        }

        /// <summary>
        /// Reads the OEM credentials from the XML file in the app data folder and decrypts them.
        /// The ref arguments are set only when the file exists, both nodes are present and
        /// non-empty, and both values decrypt to non-empty text; every other case returns false and
        /// leaves them unchanged.
        /// </summary>
        public static Boolean GetOEMInfo(ref String username, ref String pass)
        {
            String oemFilePath = null;
            try
            {
                // If building the path throws, the error is printed and oemFilePath stays null;
                // the Load call below then fails and that failure is caught too.
                oemFilePath = GetOEMConfigPath(null);

                if (!File.Exists(oemFilePath))
                {
                    return (false);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }


            String user = null;
            String passwd = null;
            try
            {
                XmlDocument oemDoc = new XmlDocument();
                // With no resolver, external entities and DTDs referenced by the file are not
                // fetched while loading.
                oemDoc.XmlResolver = null;
                oemDoc.Load(oemFilePath);
                // A missing OEMInfo, _inf1 or _inf2 node causes a NullReferenceException that the
                // catch swallows, leaving user or passwd null and ending in a false return.
                XmlNode rootNode = oemDoc.SelectSingleNode("OEMInfo");
                user = rootNode.SelectSingleNode("_inf1").InnerText;
                passwd = rootNode.SelectSingleNode("_inf2").InnerText;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            if (String.IsNullOrEmpty(user))
            {
                return (false);
            }
            if (String.IsNullOrEmpty(passwd))
            {
                return (false);
            }

            // The user name decrypts with the fixed file-name key, matching how SaveOEMInfo
            // encrypts it.
            String username_d = DataProtector.Decrypt(user, "aa_oem_config.xml");
            if (String.IsNullOrEmpty(username_d))
            {
                Console.WriteLine("Failed to decrypt OEM username " + user);
                return (false);
            }

            // The password key is the still-encrypted user text as read from the file, not the
            // decrypted name.
            String password_d = DataProtector.Decrypt(passwd, user);
            if (String.IsNullOrEmpty(password_d))
            {
                Console.WriteLine("Failed to decrypt OEM password " + user);
                return (false);
            }

            pass = password_d;
            username = username_d;

            return (true);
        }
        /// <summary>
        /// Writes a new OEM file holding an OEMInfo root with _inf1 and _inf2 children, replacing
        /// any existing file; returns false if the path cannot be built or any step throws.
        /// </summary>
        public static Boolean SaveOEMInfo(String user, String pass)
        {
            String oemFilePath = null;
            try
            {
                oemFilePath = GetOEMConfigPath(null);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            // A path failure leaves oemFilePath null, and this check turns that into a false
            // return before anything is written.
            if (String.IsNullOrEmpty(oemFilePath))
            {
                return (false);
            }

            Boolean writeSuccess = true;

            try
            {
                XmlDocument doc = new XmlDocument();
                // The declaration is appended first so it precedes the root element, as XML
                // requires.
                XmlNode declNode = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
                doc.AppendChild(declNode);

                // Create oemInfoNode and set it as documentElement
                XmlNode oemInfoNode = doc.CreateElement("OEMInfo");
                doc.AppendChild(oemInfoNode);

                XmlNode userNode = doc.CreateElement("_inf1");
                // The user name is encrypted with a fixed key and the password with the encrypted
                // user name, the form that GetOEMInfo later passes to DataProtector.Decrypt.
                String encryptedUser = DataProtector.Encrypt(user, "aa_oem_config.xml");
                userNode.AppendChild(doc.CreateTextNode(encryptedUser));
                oemInfoNode.AppendChild(userNode);

                XmlNode passwordNode = doc.CreateElement("_inf2");
                passwordNode.AppendChild(doc.CreateTextNode(DataProtector.Encrypt(pass, encryptedUser)));
                oemInfoNode.AppendChild(passwordNode);

                // Any exception while encrypting or saving is printed and reported as false.
                doc.Save(oemFilePath);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                writeSuccess = false;
            }

            return (writeSuccess);
        }


        /// <summary>
        /// Get path to the OEM config file
        /// </summary>
        /// <param name="username"></param>
        /// <returns></returns>
        public static String GetOEMConfigPath(String username)
        {
            // A null username selects the app data folder for the current app, as in
            // GetAppDataFolderPath.
            String aPath;
            String installFolder = GetAppDataFolder(username);

            String oemFilePath = Path.Combine(installFolder, "aa_oem_config.xml");
            aPath = oemFilePath;
            return (aPath);
        }

        /// <summary>
        /// Returns CommonApplicationData\GarsaLio. With shouldCreate true a missing folder is
        /// created through CreateLocalFolder, and a creation failure returns null; with false the
        /// path is returned whether or not it exists.
        /// </summary>
        public static String GetCommonAppDataFolder(Boolean shouldCreate )
        {
            // commonAppDataFolder = Windows 7 "C:\ProgramData"
            String commonAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            String aPath = Path.Combine(commonAppDataFolder, "GarsaLio");

            if (shouldCreate && !Directory.Exists(aPath))
            {
                Boolean shouldContinue = CreateLocalFolder(aPath);
                if (!shouldContinue)
                {
                    return (null);
                }
            }

            return (aPath);
        }

        /// <summary>
        /// Returns the License folder under the common GarsaLio folder, creating both when missing.
        /// The result of creating the License folder is ignored, so the returned path may not
        /// exist.
        /// </summary>
        public static String GetLicensePath()
        {
            String licenseFolder = Path.Combine(GetCommonAppDataFolder(true), "License");
            if (!Directory.Exists(licenseFolder))
            {
                CreateLocalFolder(licenseFolder);
            }
            return (licenseFolder);
        }

        /// <summary>
        /// Computes, without creating it, the per-user folder under the common GarsaLio folder. A
        /// null or empty username means the service folder for the service app and the logged-on
        /// user's name for every other app.
        /// </summary>
        public static String GetAppDataFolderPath(String username)
        {
            // for two different users on the same machine, we need to know their app data separately. Therefore when
            // creating the folder, we need to pass the username to identify them. When trying to load the user info
            // such as configs in app data folder, we need to identify whose username.

            // D2012-03-04 added system username for service
            String folderUserName = username;

            if (string.IsNullOrEmpty(username))
            {
                if (_currentApp == GarsaLioAppName.GarsaLioService)
                {
                    // The service path is built without creating the common GarsaLio folder (false
                    // is passed), unlike the per-user branch below.
                    return (Path.Combine(GetCommonAppDataFolder(false), "GARSALIO_CRON_SERVICE"));
                }
                else
                {
                    folderUserName = Environment.UserName;
                }
            }

            // Passing true here means that computing a per-user path can create the common
            // GarsaLio parent folder as a side effect.
            String aPath = Path.Combine(GetCommonAppDataFolder(true), folderUserName); 

            return (aPath);
        }

        /// <summary>
        /// Returns the app data folder for username, creating it when missing. A freshly created
        /// folder is checked by creating and deleting a test file. A folder that already exists is
        /// returned without that check.
        /// </summary>
        public static String GetAppDataFolder(String username)
        {
            try
            {
                appDataFolder = GetAppDataFolderPath(username);

                // Folder creation goes through CreateLocalFolder so the new folder gets the access
                // rules from SetConfigFolderPermissions.
                if (!Directory.Exists(appDataFolder))
                {
                    Boolean shouldContinue = GarsaLioGlobal.CreateLocalFolder(appDataFolder);
                    if (!shouldContinue)
                    {
                        return (null);
                    }

                    // Proves that the new folder accepts writes; if File.Create throws, the catch
                    // below returns null.
                    String tmp = appDataFolder + "\\" + "testfile";
                    FileStream writer_fs = File.Create(tmp);
                    if (writer_fs != null)
                    {
                        writer_fs.Close();
                        File.Delete(tmp);
                        return appDataFolder;
                    }
                }
            }
            catch (Exception aFileException)
            {
                Console.WriteLine("Failed to get/create AppDataFolder: " + aFileException.Message);
                // Any failure, including the write probe, clears the cached value and returns
                // null.
                appDataFolder = null;
            }

            return appDataFolder;
        }

        /// <summary>
        /// Replaces every space with '&lt;', for example "my docs" becomes "my&lt;docs".
        /// </summary>
        public static String GetEscapedPath(String source)
        {
            return source.Replace(" ", "<");
        }

        /// <summary>
        /// PID file in the current user's app data folder whose last write time IsGUIAppRunning
        /// checks for freshness.
        /// </summary>
        public static String GetGuiPidFilePath(String username)
        {
            return GetAppDataFolder(username) + "\\garsalio.pid";
        }

        /// <summary>
        /// Treats the GUI as running only while its PID file was written within the last 10
        /// seconds; an older file is deleted and counts as not running.
        /// </summary>
        public static Boolean IsGUIAppRunning()
        {
            String pidFile = GetGuiPidFilePath(null);
            if (File.Exists(pidFile))
            {
                DateTime lastTimeWrite = File.GetLastWriteTime(pidFile);
                TimeSpan delta = DateTime.Now.Subtract(lastTimeWrite);
                // For example a file last written 4 seconds ago returns true, one written 12
                // seconds ago is deleted and returns false.
                if (delta.TotalSeconds > 10)
                {
                    File.Delete(pidFile);
                    return (false);
                }
                else
                {
                    return (true);
                }
            }
            else
            {
                return (false);
            }
        }


        /// <summary>
        /// Convert the version 2 sync configs of a user into version 3 configs.
        /// </summary>
        /// <param name="username"></param>
        /// <returns>number of converted configs</returns>
        public static Int32 ConvertV2DefsToV3(String username)
        {
            // Each successfully saved config counts once; a folder that fails at any step is
            // traced and skipped without stopping the loop.
            Int32 count = 0;

            String v2ConfigPath = GetV2ConfigPath(username);
            // Called with create true, so the V3 folder is made even when there is nothing to
            // convert.
            String v3ConfigPath = GetConfigPath(username, true);

            // GetV2ConfigPath returns null when the folder is missing: there is nothing to convert.
            if (v2ConfigPath == null)
            {
                return count;
            }
            // Each top-level subfolder of the V2 folder is one config; nested folders are not
            // examined.
            String[] dirs = Directory.GetDirectories(v2ConfigPath, "*", SearchOption.TopDirectoryOnly);

            foreach (String aDir in dirs)
            {
                try
                {
                    // The config file is expected inside its folder with the folder's own name,
                    // for example folder "Photos" holds "Photos\Photos.aac".
                    String path = aDir + "\\" + Path.GetFileName(aDir) + ".aac";
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(path);

                    if (doc == null)
                    {
                        continue;
                    }

                    // SourcePath, TargetPath, SyncConfigName and SyncMode are required: a missing
                    // node throws and the whole config is skipped by the outer catch.
                    XmlNode root = doc.SelectSingleNode("SyncConfig");
                    // always fetch the root page no exception
                    if (!root.HasChildNodes)
                    {
                        continue;
                    }

                    // Both paths must parse as absolute URIs; a relative path makes the Uri
                    // constructor throw and skips the config.
                    String sourcePath = root.SelectSingleNode("SourcePath").InnerText;
                    Uri sourceUrl = new Uri(sourcePath);
                    String targetPath = root.SelectSingleNode("TargetPath").InnerText;
                    Uri targetUrl = new Uri(targetPath);
                    String syncConfigName = root.SelectSingleNode("SyncConfigName").InnerText;
                    String syncMode = root.SelectSingleNode("SyncMode").InnerText;

                    String charset=null;
                    String remoteUser = null;
                    String userinfo = null;
                    String externalPath =null;
                    String encKey=null;

                    // The optional nodes below are each read in their own try so a missing node
                    // leaves its variable null without skipping the config.
                    try
                    {
                        String scheduleStr = root.SelectSingleNode("UseSchedule").InnerText;
                    }
                    catch
                    {
                    }

                    try
                    {
                        remoteUser = root.SelectSingleNode("RemoteUser").InnerText;
                    }
                    catch
                    {
                    }

                    try
                    {
                        userinfo = root.SelectSingleNode("UserInfo").InnerText;
                    }
                    catch
                    {
                    }

                    try
                    {
                        charset = root.SelectSingleNode("RemoteCharacterEncodingCodePage").InnerText;
                    }
                    catch
                    {
                    }

                    try
                    {
                        externalPath = root.SelectSingleNode("RemoteExternalPath").InnerText;
                    }
                    catch
                    {
                    }

                    try
                    {
                        encKey= root.SelectSingleNode("PairKey").InnerText;
                    }
                    catch
                    {
                    }

                    SyncConfig config = new SyncConfig();

                    // name
                    config.SyncConfigName=syncConfigName;

                    // host
                    if (sourceUrl.Host != null && sourceUrl.Host.Length > 1)
                    {
                        // A host longer than one character marks the source as remote; for a
                        // remote source the URI is split into host, port, path and protocol, and a
                        // local source keeps the raw SourcePath text.
                        config.SourceHost=sourceUrl.Host;

                        config.RemoteUser=remoteUser;
                        config.ExternalSourcePath=externalPath;

                        config.RemoteHostPort = sourceUrl.Port < 0 ? (UInt16)0 : (UInt16)sourceUrl.Port;
                        config.SourcePath = sourceUrl.AbsolutePath;
                        // Any scheme other than ftp, compared case-insensitively, is treated as
                        // SFTP.
                        config.RemoteProtocol = sourceUrl.Scheme.ToLower().Equals("ftp") ? Protocol.FTP : Protocol.SFTP;

                        if (!string.IsNullOrEmpty(charset))
                            config.RemoteCharacterEncodingCodePage=Convert.ToInt32(charset);
                    }
                    else
                    {
                        config.SourcePath=sourcePath;
                    }

                    // Handled the same way as the source; when both sides are remote, the target's
                    // port, protocol and code page overwrite the source's values because this
                    // block runs second.
                    if (targetUrl.Host != null && targetUrl.Host.Length > 1) {
                        config.TargetHost = targetUrl.Host;

                        config.RemoteUser = remoteUser;
                        config.ExternalTargetPath = externalPath;
                        config.UserInfo = userinfo;
                        
                        // The password is decrypted only when both UserInfo and PairKey are
                        // present; a failed decryption is traced but the config is still saved.
                        if (!String.IsNullOrEmpty(userinfo) && !string.IsNullOrEmpty(encKey))
                        {
                            config.RemotePassword = DataProtector.Decrypt(userinfo, encKey);
                            if (string.IsNullOrEmpty(config.RemotePassword))
                            {
                                Trace.WriteLine("Could not decipher password for config " + syncConfigName);
                            }
                        }

                        config.RemoteHostPort = targetUrl.Port < 0 ? (UInt16)0 : (UInt16)targetUrl.Port;
                        config.TargetPath = targetUrl.AbsolutePath;
                        config.RemoteProtocol = targetUrl.Scheme.ToLower().Equals("ftp") ? Protocol.FTP : Protocol.SFTP;

                        if (!string.IsNullOrEmpty(charset))
                            config.RemoteCharacterEncodingCodePage=Convert.ToInt32(charset);
                    }
                    else
                    {
                        config.TargetPath=targetPath;
                    }

                    // Converted configs always get these fixed defaults for archiving, encryption
                    // and destination checking.
                    config.ArchivesFilenames=0;
                    config.EncryptsContents=0;
                    config.CheckSyncDestination=1;
                    // Only the exact, case-sensitive text "Mirror" enables mirror mode; any other
                    // SyncMode value gives 0.
                    config.IsMirrorMode=syncMode.Equals("Mirror") ? 1 : 0;

                    config.Save(true);
                    count++;
                }
                catch (Exception e1)
                {
                    Trace.WriteLine(e1.Message);
                }
            }


            return count;
        }

        /// <summary>
        /// Returns the version 2 SyncConfig folder, or null when it does not exist; unlike
        /// GetConfigPath it never creates the folder.
        /// </summary>
        public static String GetV2ConfigPath(String username)
        {
            String configPath = "";
            configPath = GetAppDataFolder(username) + "\\" + "SyncConfig";
            if (!System.IO.Directory.Exists(configPath))
            {
                return(null);
            }
            return configPath;
        }
        /// <summary>
        /// Get path to config files directory; optionally create if not exists
        /// </summary>
        /// <param name="username"></param>
        /// <param name="create"></param>
        /// <returns></returns>
        public static String GetConfigPath(String username, Boolean create)
        {

            String configPath = "";
            configPath = GetAppDataFolder(username) + "\\" + "SyncConfigV3";
            // With create false the path is returned without checking that it exists; with create
            // true a creation failure returns null.
            if (create)
            {
                if (!Directory.Exists(configPath))
                {
                    Boolean shouldContinue = CreateLocalFolder(configPath);
                    if (!shouldContinue)
                    {
                        return(null);
                    }
                }
            }

            return configPath;
        }

        /// <summary>
        /// Ensures and returns a folder for today below parentFolder, shaped
        /// parent\y&lt;year&gt;\m&lt;month&gt;\d&lt;day&gt;. Month and day are not zero-padded, so
        /// month 3 and day 7 give m3 and d7. A null or empty parent returns an empty string.
        /// </summary>
        public static String GetDateBasedFolders(String parentFolder)
        {
            String todayLogFolder = null;
            if (String.IsNullOrEmpty(parentFolder))
            {
                return ("");
            }

            if (!Directory.Exists(parentFolder))
            {
                GarsaLioGlobal.CreateLocalFolder(parentFolder);
            }

            // Each level is created only if missing, and creation results are ignored, so the path
            // is returned even if a level could not be made.
            todayLogFolder = System.IO.Path.Combine(parentFolder , "y" + DateTime.Now.Year.ToString());
            if (!Directory.Exists(todayLogFolder))
            {
                GarsaLioGlobal.CreateLocalFolder(todayLogFolder);
            }

            todayLogFolder = System.IO.Path.Combine(todayLogFolder , "m" + DateTime.Now.Month.ToString());
            if (!Directory.Exists(todayLogFolder))
            {
                GarsaLioGlobal.CreateLocalFolder(todayLogFolder);
            }

            todayLogFolder = System.IO.Path.Combine(todayLogFolder , "d" + DateTime.Now.Day.ToString());
            if (!Directory.Exists(todayLogFolder))
            {
                GarsaLioGlobal.CreateLocalFolder(todayLogFolder);
            }

            return (todayLogFolder);
        }

        /// <summary>
        /// Daily log folder under the user's Logs folder, created as needed by GetDateBasedFolders.
        /// </summary>
        public static String GetGlobalLogDir(String username)
        {
            String todayLogFolder = "";
            todayLogFolder = GetAppDataFolder(username) + "\\" + "Logs";
            todayLogFolder = GetDateBasedFolders(todayLogFolder);
            return (todayLogFolder);
        }

        /// <summary>
        /// Returns an empty Caches folder: an existing one is deleted with all its contents on
        /// every call and then recreated.
        /// </summary>
        public static String GetGlobalCacheDir(String username)
        {
            String cacheDir = "";
            cacheDir = GetAppDataFolder(username) + "\\" + "Caches";

            try
            {
                // since we are not using these folder, clean them up every time
                if (Directory.Exists(cacheDir))
                {
                    // Deletion errors, such as a file held open, are swallowed, and creation then
                    // runs on whatever is left.
                    Directory.Delete(cacheDir, true);
                }
            }
            catch { }

            // already created for the parent folder with new permission
            CreateLocalFolder(cacheDir);
            return (cacheDir);
        }

        /// <summary>
        /// Set folder permission; the Terminal Service and stuff like Active Directory Login make this a real pain, since user has different context per login
        /// </summary>
        /// <param name="folderPath"></param>
        /// <returns></returns>
        public static Boolean SetConfigFolderPermissions(String folderPath)
        {
            // Writes a new access control list built from scratch, so explicit entries already on
            // the folder are replaced by these rules.
            try
            {
                // Need "Local Service" for runner to write into the folder, and Users for user to see the folder
                SecurityIdentifier localService = new SecurityIdentifier(WellKnownSidType.LocalServiceSid, null);

                DirectoryInfo con = new DirectoryInfo(folderPath);
                // Each account gets two rules: one for the folder itself with no inheritance, and
                // one inherit-only rule that applies to child folders and files but not the
                // folder.
                DirectorySecurity ds = new DirectorySecurity();

                // Add the current account, at the folder and all children, with inherit
                ds.AddAccessRule(new FileSystemAccessRule(Environment.UserName, FileSystemRights.FullControl, InheritanceFlags.None, PropagationFlags.None, AccessControlType.Allow));
                ds.AddAccessRule(new FileSystemAccessRule(Environment.UserName, FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));


                // Add the local service account, at the folder and all children, with inherit
                if (GarsaLioGlobal.CurrentGarsaLioApp() != GarsaLioAppName.GarsaLioService)
                {
                    // Non-service apps also grant Local Service full control so the service can
                    // write into folders that a user process created.
                    ds.AddAccessRule(new FileSystemAccessRule(localService, FileSystemRights.FullControl, InheritanceFlags.None, PropagationFlags.None, AccessControlType.Allow));
                    ds.AddAccessRule(new FileSystemAccessRule(localService, FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                }

                // This removes a matching deny rule for the current user from the new rule set
                // before it is applied.
                ds.RemoveAccessRule(new FileSystemAccessRule(Environment.UserName, FileSystemRights.FullControl, AccessControlType.Deny));

                // Applying the rules can throw when the caller lacks rights to change the folder's
                // security; that is logged and returns false.
                con.SetAccessControl(ds);
            }
            catch (Exception aException)
            {
                // This log call can reach CreateLocalFolder again through WriteAppLogMessage,
                // which is why that method guards against re-entry.
                GarsaLioGlobal.WriteAppLogMessage("Failed to reset permissions on " + folderPath + " : " + aException.ToString());
                 return(false);
            }
            return(true);
        }

        /// <summary>
        /// Creates folderPath including any missing parent folders, then applies the folder rules.
        /// Returns false only when creation throws; a failure to set permissions is logged but
        /// still returns true.
        /// </summary>
        public static Boolean CreateLocalFolder(String folderPath)
        {

            try
            {
                System.IO.Directory.CreateDirectory(folderPath);
                // The boolean result is ignored, so a folder whose permissions could not be set
                // still counts as created.
                SetConfigFolderPermissions(folderPath);
            }
            catch (Exception aException)
            {
                GarsaLioGlobal.WriteAppLogMessage("Failed to create " + folderPath + " : " + aException.ToString());

                return(false);
            }

            return(true);
        }

        /// <summary>
        /// Returns true when the folder's access control list can be read. Only
        /// UnauthorizedAccessException maps to false; any other exception, such as a missing
        /// folder, propagates to the caller.
        /// </summary>
        public static Boolean IsLocalFolderWritable(String folderPath)
        {
            try
            {
                Directory.GetAccessControl(folderPath);
                return (true);
            }
            catch (System.UnauthorizedAccessException)
            {
                return (false);
            }
        }


        /// <summary>
        /// Readable means the folder's files can be listed; any exception, including a missing
        /// folder, gives false.
        /// </summary>
        public static Boolean IsLocalFolderReadable(String aPath)
        {
            if (String.IsNullOrEmpty(aPath)) { return (false); }

            DirectoryInfo directory = null;

            Boolean readable = false;

            try
            {
                directory = new DirectoryInfo(aPath);
                FileInfo[] files = directory.GetFiles();
                readable = true;
            }
            catch { }

            return (readable);

        }
    
        /// <summary>
        /// Logs without forcing the log path to be recomputed, reusing the cached path when there
        /// is one.
        /// </summary>
        public static void WriteAppLogMessage(String aMessage)
        {
            WriteAppLogMessage(aMessage, false);
        }

        // this is the log file we use when we want to tell something from the service
        public static void WriteAppLogMessage(String aMessage, Boolean needsTurning)
        {
            // Writes one line prefixed by the app name. The GUI prints to the console instead.
            // Other apps append to <app>_<user>.log in the daily log folder of the
            // GARSALIO_CRON_SERVICE folder. needsTurning forces that path to be recomputed, so a
            // long-running process can move to a new day's folder.
            StreamWriter aWriter = null;

            // Only the GUI app writes to the console here; the runner, the service and any unknown
            // app value write to the file.
            if (ISGuiApp())
            {
                Console.WriteLine(aMessage);
                return;
            }

            if (needsTurning || appLogPath == null || appLogDirPath == null)
            {
                // Finding the folder may create it, and a failure there is logged again: that
                // message goes to the console instead of looking the folder up once more.
                if (resolvingAppLogDir)
                {
                    Console.WriteLine(_currentAppName + ": " + aMessage);
                    return;
                }
                // Set before resolving the folder so that a nested log call made during folder
                // creation takes the console branch above.
                resolvingAppLogDir = true;
                try
                {
                    // The fixed name is passed as a username, so for every app it resolves to the
                    // GARSALIO_CRON_SERVICE subfolder under the common folder, with creation
                    // enabled.
                    appLogDirPath = GetGlobalLogDir("GARSALIO_CRON_SERVICE");
                }
                finally
                {
                    resolvingAppLogDir = false;
                }

                if (appLogDirPath == null)
                {
                    return;
                }

                // The file name combines the app display name and the Windows user, for example
                // GarsaLioRunner_alice.log.
                appLogPath = Path.Combine(appLogDirPath, _currentAppName + "_" + Environment.UserName + ".log");
            }

            try
            {
                // Recreates the folder if it was removed after its path was cached.
                if (!Directory.Exists(appLogDirPath))
                {
                    CreateLocalFolder(appLogDirPath);
                }

                // The file is opened, appended and closed on every call, so no handle stays open
                // between messages.
                aWriter = File.AppendText(appLogPath);
                aWriter.WriteLine(_currentAppName + ": " + aMessage);
                aWriter.Flush();
            }
            catch (Exception aException)
            {
                // A write failure falls back to the console; the message itself is not retried.
                Console.WriteLine(_currentAppName + ": " + "WriteLogMessage to " + appLogPath + "failed, error: " + aException.Message );
            }
            finally
            {
                if (aWriter != null)
                {
                    aWriter.Close();
                }
            }
        }

        /// <summary>
        /// Cached app log file and folder paths, filled on the first file write and replaced
        /// whenever needsTurning is true.
        /// </summary>
        private static String appLogPath = null;
        private static String appLogDirPath = null;
        /// <summary>
        /// ThreadStatic gives each thread its own re-entry flag, so one thread resolving the folder
        /// does not push other threads' messages to the console.
        /// </summary>
        [ThreadStatic]
        private static bool resolvingAppLogDir;

        // given a username load all defined synchronization configs
        public static String[] LoadSavedSyncConfigs(String username)
        {
            // Only the GUI creates the config folder when it is missing; other apps get null if it
            // does not exist.
            Boolean create = ISGuiApp();
            String syncConfigDir = GetConfigPath(username, create);

            // non gui, we will not create folder
            // gui will always create
            if (!Directory.Exists(syncConfigDir) && !create)
            {
                return (null);
            }

            // Returns one entry per top-level config folder, and an empty array when the folder
            // exists but holds none.
            String[] dirs = Directory.GetDirectories(syncConfigDir, "*", SearchOption.TopDirectoryOnly);
            return (dirs);
        }

        /// <summary> 
        /// Recursively copy a directory to another folder, 
        /// source: http://msdn.microsoft.com/en-us/library/system.io.file.copy.aspx 
        /// </summary> 
        /// <param name="Src"></param> 
        /// <param name="Dst"></param> 
        public static Boolean CopyDirectory(String Src, String Dst)
        {
            // Copies Src into Dst recursively, creating Dst and overwriting files that already
            // exist. Any exception stops the copy at that point and returns false, leaving already
            // copied items in place.
            String[] Files;
            Boolean success = true;
            try
            {

                // A trailing separator lets child names be appended with plain concatenation
                // below; an empty Dst throws here and returns false.
                if (Dst[Dst.Length - 1] != Path.DirectorySeparatorChar)
                {
                    // Dir must be '/' terminated 
                    Dst += Path.DirectorySeparatorChar;
                }
                if (!Directory.Exists(Dst))
                {
                    Directory.CreateDirectory(Dst);
                }
                Files = Directory.GetFileSystemEntries(Src);
                foreach (String Element in Files)
                {
                    // Subfolders are copied by recursion into a folder of the same name under Dst.
                    if (Directory.Exists(Element))
                    {
                        CopyDirectory(Element, Dst + Path.GetFileName(Element));
                    }
                    else
                    {
                        // Files in directory 
                        File.Copy(Element, Dst + Path.GetFileName(Element), true);
                    }

                }
            }
            catch
            {
                success = false;
            }
            return success;
        }


        /// <summary>
        /// Splits aPath at its last separator into a parent part and a last part. A ref argument is
        /// written only if it is non-null on entry, so the caller passes "" for each part it wants
        /// and null for parts to skip.
        /// </summary>
        public static void SeparatePath(String aPath, Char separator, ref String parent, ref String last)
        {
            String separatorStr = separator.ToString();
            // remove the last "\\"
            if (aPath.EndsWith(separatorStr))
            {
                // Only one trailing separator is removed, so "a\b\\" keeps an empty last part.
                aPath = aPath.Substring(0, aPath.Length - 1);
            }

            String[] allTmpStrings = aPath.Split(separator);
            Int32 len = allTmpStrings.Length;
            // A path with no separator leaves both ref arguments unchanged.
            if (len < 2)
            {
                return;
            }

            // final string
            if (last != null)
            {
                // For "C:\data\photos\" with '\\' the parts are "C:", "data", "photos", so last
                // becomes "photos".
                last = allTmpStrings[len - 1];
            }

            if (parent != null)
            {
                // Rejoins every part except the last with the separator; the example above gives
                // parent "C:\data".
                String pathTmp = null;
                len--;
                for (Int32 i = 0; i < len; i++)
                {
                    if (i == 0)
                    {
                        pathTmp = allTmpStrings[0];
                    }
                    else
                    {
                        pathTmp = pathTmp + separatorStr + allTmpStrings[i];

                    }
                }
                parent = pathTmp;
            }
        }
    }
}
