/*
 * Holds the settings and run state of one sync pair: endpoints, remote protocol and encoding,
 * exclusion filters, schedule jobs, logging level and stored password forms. It persists itself as
 * XML in a folder named after PairKey: Save runs UpdateInternalProperties and ExportToXml, and
 * LoadConfigFromFile runs CreateFromXml and then decodes the passwords. Retrieve definitions move
 * as a numbered field list through native wrapper buffers, and ExportRetrieveDefinition and
 * ImportRetrieveDefinition must keep the same field order. A run goes either through an in-process
 * SyncWrapper, whose non-null field marks a GUI run, or through GarsaLioRunner.exe started by the
 * scheduler. Log lines go to a lazily opened writer and, in the GUI, to an in-memory message
 * board.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Runtime.InteropServices;
using static GarsaLio.GalvoNix.ApiStructureBase;
using AAImpersonate;
using GarsaLio.GalvoNix.Properties;

using System.ServiceProcess;


namespace GarsaLio.GalvoNix
{
    /// <summary>
    /// Most setters raise PropertyChanged so bound views follow edits, and Clone copies
    /// ScheduleJobs deeply while sharing every other reference with the original.
    /// </summary>
    public class SyncConfig : ICloneable, INotifyPropertyChanged
    {
        private ApiStructureBase.RbcSSLModeType sslMode = ApiStructureBase.RbcSSLModeType.Auto;
        /// <summary>
        /// ClearRemoteSettings puts this same -1 back into UsePassive, SftpAFlag and
        /// PreservesModDate, so -1 is the reset state for these flags.
        /// </summary>
        private int usePassive = -1;
        private int ftpListCommand = -1;
        private int ftpListType = 3; // 3 is using default, user passive state
        private int sftpAFlag = -1;
        private int preservesModDate = -1;
        /// <summary>
        /// Starts at 1 for a config built in memory. LoadConfigFromFile sets it to 0, and no setter
        /// exists.
        /// </summary>
        private int isNew = 1;
        private string extensionsToExclude = String.Empty;
        /// <summary>
        /// Both passwords are XmlIgnore'd properties, so the plain text never reaches the XML. The
        /// persisted forms are UserInfoL and EncUserInfoL, built in UpdateInternalProperties.
        /// </summary>
        private string remotePassword = "";
        private string encryptPassword = "";
        private string namesToExclude = String.Empty;
        private string pathsToExclude = String.Empty;
        private AALoggingLevel loggingLevel = AALoggingLevel.Default;
        /// <summary>
        /// DefaultRemoteEncoding returns UTF-8, so a fresh config starts with code page 65001.
        /// </summary>
        private int remoteCharacterEncodingCodePage = SyncConfig.DefaultRemoteEncoding().CodePage;
        private string messageBoard = String.Empty;

        private const string RBTP_SYNC_DB_NAME_WW = "rbtp_sync_db";
        private const string RBTP_ESYNC_DB_NAME_WW = "rbtp_esync_db";
        /// <summary>
        /// GetNDBFilePath joins this file name to the config folder, and ExportRetrieveDefinition
        /// needs that file whenever ArchivesFilenames is set.
        /// </summary>
        private const string RBTP_SYNC_NDB_NAME_WW = "rbtp_sync_ndb";

        public event SynchronizationFinishedEventHandler SynchronizationFinished;
        public event ProgressReportedEventHandler ProgressReported;

        /// <summary>
        /// Static, so a single lock covers OpenLogfile for every SyncConfig in the process and not
        /// just this instance.
        /// </summary>
        static object logLock = new object();

        /// <summary>
        /// Appends a UTF-8 length-prefixed field, for example "abc" becomes the int 3 followed by 3
        /// bytes.
        /// </summary>
        static bool _addToDataBuffer(string aValue, IntPtr aDataBuf)
        {
            return _addStringToDataBuffer(aValue, Encoding.UTF8, aDataBuf, false);
        }
        /// <summary>
        /// Appends the same field as UTF-16, so "abc" becomes the int 6 followed by 6 bytes. The
        /// import reads field 7 back through this wide form.
        /// </summary>
        static bool _addUniToDataBuffer(string aValue, IntPtr aDataBuf)
        {
            return _addStringToDataBuffer(aValue, Encoding.Unicode, aDataBuf, false);
        }

        /// <summary>
        /// Writes a 4-byte int length and then that many payload bytes into the native data buffer.
        /// A null or empty value without base64 writes only a zero length, so the field still takes
        /// its slot in the sequence. In base64 mode anEncoding is not used and the native encoder
        /// supplies both the bytes and their length. The method returns true in every case.
        /// </summary>
        static bool _addStringToDataBuffer(string aValue, System.Text.Encoding anEncoding, IntPtr aDataBuf,
                                        bool needsB64Encoding)
        {
            byte[] strBytes = null;
            int lenInt = 0;
            // In base64 mode this block is skipped, so strBytes stays null and the fixed pointer
            // below is null.
            if (!needsB64Encoding && !String.IsNullOrEmpty(aValue))
            {
                strBytes = anEncoding.GetBytes(aValue);
                lenInt = strBytes.Length;
            }
            unsafe
            {
                // Pinning keeps the array from moving while its address is handed to the native
                // writer. A null array yields a null pointer.
                fixed (Byte* strBytesPtr = strBytes)
                {
                    IntPtr dataPtr = (IntPtr)strBytesPtr;
                    IntPtr b64EncPtr = IntPtr.Zero;
                    if (needsB64Encoding)
                    {
                        // The native encoder takes an ANSI copy of the string, and that copy is
                        // freed right after encoding.
                        IntPtr strPtr = Marshal.StringToHGlobalAnsi(aValue);
                        lenInt = WrapperBase.rbc_encode_string_to_base64(strPtr, ref b64EncPtr);
                        if (b64EncPtr != IntPtr.Zero)
                        {
                            dataPtr = b64EncPtr;
                        }
                        Marshal.FreeHGlobal(strPtr);
                    }

                    // The length prefix is written first, from the address of the local int, so
                    // the reader knows how many bytes follow.
                    WrapperBase.write_to_rb_data(aDataBuf, (IntPtr)((void*)&lenInt), sizeof(int), IntPtr.Zero);
                    // With a zero length no payload follows, which keeps empty fields at exactly
                    // four bytes.
                    if (lenInt > 0)
                    {
                        WrapperBase.write_to_rb_data(aDataBuf, dataPtr, lenInt, IntPtr.Zero);
                    }
                    // This call runs unconditionally, including when no base64 buffer was
                    // allocated and b64EncPtr is still IntPtr.Zero.
                    WrapperBase.rbc_free(ref b64EncPtr);
                }
            }
            return true;
        }


        /// <summary>
        /// Reads one field with the native base64 reader and moves the cursor forward. It returns
        /// the value as an ANSI string, or null when the length is zero or less. The raw pointer
        /// and length also go back to the caller, so ImportRetrieveDefinition can reinterpret the
        /// bytes in the remote encoding and must later free dataPtr with rbc_free.
        /// </summary>
        private static string ReadNextDataConfigValue(ref IntPtr configData, ref IntPtr dataPtr, ref int dataLen)
        {
            IntPtr cfgData = configData;
            IntPtr valPtr = IntPtr.Zero;
            int lenInt = 0;
            lenInt = WrapperBase.rbww_read_b64_string_config_value(ref cfgData, ref valPtr);
            configData = cfgData;
            dataLen = lenInt;
            dataPtr = valPtr;
            if (lenInt > 0)
                return Marshal.PtrToStringAnsi(valPtr);
            return null;
        }

        /// <summary>
        /// Parses the next string field as an int and returns 0 on any failure. The cursor is
        /// assigned before Int32.Parse runs, so a null value, such as fields 11 and 12, which are
        /// written as empty strings, or a non-numeric value still advances past the field and
        /// yields 0.
        /// </summary>
        private static int ReadNextIntConfigValue(ref IntPtr configData)
        {
            IntPtr cfgData = configData;
            try
            {
                string valString = ReadNextStringConfigValue(ref cfgData);
                configData = cfgData;
                return Int32.Parse(valString);
            }
            catch (Exception)
            {
            }
            return 0;
        }


        /// <summary>
        /// The native reader fills two pointers, and only the wide one is turned into the result,
        /// through PtrToStringUni. A length of zero or less gives null.
        /// </summary>
        private static string ReadNextStringConfigValue(ref IntPtr configData)
        {
            IntPtr cfgData = configData;
            IntPtr valPtr = IntPtr.Zero;
            IntPtr valPtrUtf = IntPtr.Zero;
            int lenInt = WrapperBase.rbww_read_string_config_value(ref cfgData, ref valPtr, ref valPtrUtf);
            configData = cfgData;
            if (lenInt > 0)
                return Marshal.PtrToStringUni(valPtrUtf);
            return null;
        }

        /// <summary>
        /// Builds a new config from a retrieve-definition file and saves it into its own config
        /// folder. It returns null when the file is missing, when the native reader fails or when
        /// reading or saving throws, and in the two failure cases it fills errorString. Fields are
        /// read strictly in the order ExportRetrieveDefinition writes them, and then the protocol,
        /// encoding and target path are resolved from what was read.
        /// </summary>
        public static SyncConfig ImportRetrieveDefinition(string retDefFilePath, ref string errorString)
        {
            if (!File.Exists(retDefFilePath)) return null;
            // Config root for the current user, since no user name is passed. The native reader
            // receives it together with the definition path.
            string configBaseDir = GarsaLioGlobal.GetConfigPath(null, true);

            IntPtr errBuf = WrapperBase.new_rbc_error_buffer(0);
            IntPtr cfgBuf = IntPtr.Zero;
            IntPtr tmpPtr = IntPtr.Zero;
            int resultInt = 0, cfgBufLen = 0, dllReadRetDefResult = 0;
            string retrieveFolderName = null;
            // A return of 1 means success. tmpPtr receives a folder name, cfgBuf becomes the read
            // cursor for the field list, and dllReadRetDefResult later decides whether the raw
            // external path is converted.
            resultInt = WrapperBase.rbww_read_retrieve_def(IntPtr.Zero, errBuf, retDefFilePath, configBaseDir, ref cfgBuf, ref tmpPtr, ref cfgBufLen, ref dllReadRetDefResult);
            // On native failure the message comes from the error buffer and no config is created.
            if (resultInt != 1)
            {
                ErrorBuffer myErrBuf = new ErrorBuffer(errBuf);
                errorString = myErrBuf.ErrorMessage;
                return null;
            }
            retrieveFolderName = Marshal.PtrToStringAnsi(tmpPtr);
            SyncConfig newCfg = new SyncConfig();
            string tmpCfgFilePath = Path.Combine(GetConfigFolderPathForKey(retrieveFolderName, null), retrieveFolderName + ".a3a");
            string tmpPath = null;
            string prot = null;
            int codePage = 0;
            string encoderName = null;
            IntPtr extDataPtr = IntPtr.Zero;
            int extDataLen = 0;
            try
            {
                // Every read moves cfgBuf forward, so dropping or reordering a single call shifts
                // every later field. Fields 11 and 12 are read only to keep that position.
                newCfg.ConfigFormatVersion = ReadNextIntConfigValue(ref cfgBuf); //0
                newCfg.syncConfigName = ReadNextStringConfigValue(ref cfgBuf);//1
                newCfg.UserInfoL = ReadNextStringConfigValue(ref cfgBuf);//2
                newCfg.EncUserInfoL = ReadNextStringConfigValue(ref cfgBuf);//3
                newCfg.TargetHost = ReadNextStringConfigValue(ref cfgBuf);//4
                newCfg.RemoteUser = ReadNextStringConfigValue(ref cfgBuf); ;//5
                tmpPath = ReadNextStringConfigValue(ref cfgBuf); ;//6
                newCfg.TargetPath = ReadNextStringConfigValue(ref cfgBuf); ;//7
                newCfg.ExternalTargetPath = ReadNextDataConfigValue(ref cfgBuf, ref extDataPtr, ref extDataLen);//8
                prot = ReadNextStringConfigValue(ref cfgBuf);//9
                // An unparsable port becomes 0, which the RemoteHostPort getter treats as no
                // custom port.
                newCfg.RemoteHostPort = (ushort)ReadNextIntConfigValue(ref cfgBuf); ;//10
                ReadNextIntConfigValue(ref cfgBuf);//11
                ReadNextIntConfigValue(ref cfgBuf);//12
                codePage = ReadNextIntConfigValue(ref cfgBuf);//13
                encoderName = ReadNextStringConfigValue(ref cfgBuf);//14
                newCfg.PairKey = ReadNextStringConfigValue(ref cfgBuf);//15
                newCfg.IsMirrorMode = ReadNextIntConfigValue(ref cfgBuf);//16
                newCfg.EncryptsContents = ReadNextIntConfigValue(ref cfgBuf);//17
                newCfg.ArchivesFilenames = ReadNextIntConfigValue(ref cfgBuf);//18
                // Unparsable numbers cast to the enum value 0.
                newCfg.SSLMode = (RbcSSLModeType)ReadNextIntConfigValue(ref cfgBuf);//19
                newCfg.UsePassive = ReadNextIntConfigValue(ref cfgBuf); //20
                // The LoggingLevel setter maps SyncEventsOnly to Default and SyncEventsAndCommands
                // to Verbose, so the imported level can differ from the number stored.
                newCfg.LoggingLevel = (AALoggingLevel)ReadNextIntConfigValue(ref cfgBuf); //21

                // Field 6 holds the UTF-8 copy of the target path and serves only when field 7,
                // the wide copy, came back empty.
                if (!String.IsNullOrEmpty(tmpPath) && String.IsNullOrEmpty(newCfg.TargetPath))
                {
                    newCfg.TargetPath = tmpPath;
                }

                // The export writes Protocol.ToString(), so the comparison lowercases first. Any
                // other name, such as "None", leaves RemoteProtocol at its default.
                if (prot != null)
                {
                    if (prot.ToLower().Equals("ftp"))
                    {
                        newCfg.RemoteProtocol = Protocol.FTP;
                    }
                    else if (prot.ToLower().Equals("sftp"))
                    {
                        newCfg.RemoteProtocol = Protocol.SFTP;
                    }
                }
                newCfg.IsRetrieveDefinition = 1;
                // Either of these two code page values means the encoding is looked up by the name
                // in field 14. If that lookup throws, for a null or unknown name, the UTF-8 code
                // page from the field initializer stays.
                if (codePage == -1 || codePage == 65535)
                {
                    try
                    {
                        Encoding tmpEnc = Encoding.GetEncoding(encoderName);
                        newCfg.remoteCharacterEncodingCodePage = tmpEnc.CodePage;
                    }
                    catch
                    {
                        // ignore
                    }
                }
                else
                {
                    newCfg.remoteCharacterEncodingCodePage = codePage;
                }

                // Runs only when an external path was read, no target path was set, and the native
                // reader reported 0. The raw bytes are converted from the remote encoding to
                // UTF-16. For example, 5 single-byte Latin-1 characters become a 5-character
                // string. Only the first extDataLen bytes enter the conversion, so the spare bytes
                // and the written zero do not appear in the result.
                if (newCfg.ExternalTargetPath != null && newCfg.TargetPath == null && dllReadRetDefResult == 0)
                {
                    byte[] convertByteArray = new byte[extDataLen+10];
                    Marshal.Copy(extDataPtr, convertByteArray, 0, extDataLen);
                    convertByteArray[extDataLen] = 0;
                    byte[] convertedByteArray = Encoding.Convert(newCfg.RemoteCharacterEncoding,
                                           Encoding.Unicode, convertByteArray, 0, extDataLen);
                    newCfg.TargetPath = Encoding.Unicode.GetString(convertedByteArray);
                }
                // The buffer that ReadNextDataConfigValue returned is released once its bytes have
                // been copied or skipped.
                if (extDataPtr != IntPtr.Zero)
                {
                    WrapperBase.rbc_free(ref extDataPtr);
                    extDataPtr = IntPtr.Zero;
                }
                // Save(false) keeps the imported UserInfoL and EncUserInfoL as they are, because
                // no password is regenerated. Save still assigns a PairKey through SetHashKey when
                // field 15 was empty, and creates the config folder.
                newCfg.Save(false);
            }
            catch (Exception e)
            {
                errorString = e.Message;
                resultInt = 0;
            }
            if (resultInt != 1)
            {
                ErrorBuffer myErrBuf = new ErrorBuffer(errBuf);
                errorString = myErrBuf.ErrorMessage;
            }
            else
            {
                // The error buffer is freed here only after success. After a failure it is read
                // through ErrorBuffer for the message.
                WrapperBase.free_rbc_error_buffer(ref errBuf);
            }
            if (resultInt != 1) return null;
            return newCfg;
        }


        /// <summary>
        /// Writes fields 0 to 21 into a native data buffer, and rbww_write_retrieve_def turns it
        /// into AARetrieve_Def_&lt;PairKey&gt;.aardef. The file goes into outDir, or into the
        /// config folder when outDir is empty or missing. With ArchivesFilenames set, the NDB file
        /// must already exist, otherwise the method returns 0 with the SyncExportOneRunWarning
        /// text. It returns the native result and sets exportDefPath only when that result is
        /// positive.
        /// </summary>
        public int ExportRetrieveDefinition(string outDir, ref string errorString, ref string exportDefPath)
        {
            string defFilePathDir = outDir;
            if (String.IsNullOrEmpty(defFilePathDir) || !Directory.Exists(defFilePathDir))
            {
                defFilePathDir = GetConfigFolderPath();
            }
            string cdbFilePath = null;
            if (this.ArchivesFilenames != 0)
            {
                cdbFilePath = GetNDBFilePath();
                if (!File.Exists(cdbFilePath))
                {
                    errorString = Resources.SyncExportOneRunWarning;
                    return 0;
                }
            }
            // For example, PairKey "12345" gives AARetrieve_Def_12345.aardef in the chosen folder.
            string defFilePath = Path.Combine(defFilePathDir, "AARetrieve_Def_" + this.PairKey + ".aardef");
            IntPtr errBuf, dataBuffer;
            int ret = 0;
            errBuf = WrapperBase.new_rbc_error_buffer(0);
            dataBuffer = WrapperBase.new_rbc_data_buffer(0);

            // The numbering in these trailing comments is the contract with
            // ImportRetrieveDefinition, which reads the same positions back.
            _addToDataBuffer(this.ConfigFormatVersion.ToString(), dataBuffer); //0

            _addToDataBuffer(this.syncConfigName, dataBuffer); //1
            _addToDataBuffer(this.UserInfoL, dataBuffer); //2
            _addToDataBuffer(this.EncUserInfoL, dataBuffer); //3
            _addToDataBuffer(this.TargetHost, dataBuffer); //4
            _addToDataBuffer(this.RemoteUser, dataBuffer); //5
            // The same path goes out twice, as UTF-8 in field 6 and as UTF-16 in field 7. The
            // import prefers field 7 and falls back to field 6.
            _addToDataBuffer(this.TargetPath, dataBuffer); //6
            _addUniToDataBuffer(this.TargetPath, dataBuffer); //7
            // The external path is base64-encoded natively, so the encoding argument is null.
            _addStringToDataBuffer(this.ExternalTargetPath, null, dataBuffer, true); //8
            _addToDataBuffer(this.RemoteProtocol.ToString(), dataBuffer); //9
            _addToDataBuffer(this.RemoteHostPort.ToString(), dataBuffer); //10
            // Fields 11 and 12 are empty placeholders that keep the later numbers aligned. The
            // import reads them as 0 and discards them.
            _addToDataBuffer("", dataBuffer); //11
            _addToDataBuffer("", dataBuffer); //12

            // 13: encoding code page
            _addToDataBuffer(this.RemoteCharacterEncodingCodePage.ToString(), dataBuffer);

            _addToDataBuffer(this.RemoteCharacterEncodingName, dataBuffer); //14
            _addToDataBuffer(this.PairKey, dataBuffer); //15

            _addToDataBuffer(this.IsMirrorMode.ToString(), dataBuffer); //16
            _addToDataBuffer(this.EncryptsContents.ToString(), dataBuffer); //17
            _addToDataBuffer(this.ArchivesFilenames.ToString(), dataBuffer); //18
            // Enums are written as numbers so the import can cast them straight back.
            _addToDataBuffer(((int)this.SSLMode).ToString(), dataBuffer); //19
            _addToDataBuffer(this.UsePassive.ToString(), dataBuffer); //20

            _addToDataBuffer(((int)LoggingLevel).ToString(), dataBuffer); //21
 
            string cdbFilePathArg = null;
            if (this.ArchivesFilenames != 0)
            {
                cdbFilePathArg = GetNDBFilePath();
            }
            // The PairKey length is passed alongside the key. The NDB path is passed only in
            // archive mode and is null otherwise.
            ret = WrapperBase.rbww_write_retrieve_def(IntPtr.Zero, errBuf, this.PairKey, this.PairKey.Length, dataBuffer,
                    cdbFilePathArg, defFilePath);
            if (ret > 0) exportDefPath = defFilePath;
            // Both native buffers are freed whatever the writer returned.
            WrapperBase.free_rbc_error_buffer(ref errBuf);
            WrapperBase.free_rbc_data_buffer(ref dataBuffer);
            return ret;
        }

        /// <summary>
        /// SkipUpdateMembers keeps UpdateMembers from copying this field from another instance.
        /// </summary>
        [SkipUpdateMembers]
        private string lastLogPath;
        /// <summary>
        /// ResetLastLogPath stores a path relative to the config folder. When the stored path does
        /// not exist as given, the getter joins it to the config folder, so "Logs\x\12345_r7.log"
        /// becomes "&lt;root&gt;\12345\Logs\x\12345_r7.log". A stored path that exists as given is
        /// returned unchanged.
        /// </summary>
        public string LastLogPath
        {
            get
            {
                if (lastLogPath == null) return null;
                if (!File.Exists(lastLogPath))
                {
                    string confRoot = GetConfigFolderPath();
                    string absLogPath = Path.Combine(confRoot, lastLogPath);
                    return absLogPath;
                }
                return lastLogPath;
            }
            set
            {
                lastLogPath = value;
                OnPropertyChanged(new PropertyChangedEventArgs("LastLogPath"));
            }
        }

        /// <summary>
        /// True when at least one handler is subscribed to SynchronizationFinished.
        /// </summary>
        public bool hasSynchronizationFinished()
        {
            return this.SynchronizationFinished != null;
        }

        /// <summary>
        /// Builds "&lt;log dir&gt;\&lt;PairKey&gt;_r&lt;RunNumber&gt;.log" and cuts off the config
        /// folder prefix and one leading separator, so the stored value is relative. If the config
        /// folder is "C:\cfg\123", the result starts with "Logs\". The cut relies on GetLogDir
        /// returning a path that starts with the config folder path. The field is written directly,
        /// so no PropertyChanged is raised. Nothing changes while logging is None.
        /// </summary>
        public void ResetLastLogPath()
        {
            if (LoggingLevel == AALoggingLevel.None) return;
            string todaysLogDir = GetLogDir();
            string pathNow = todaysLogDir + "\\" + PairKey + "_r" + RunNumber + ".log";
            string cfgFolderPath = GetConfigFolderPath();
            int cfgPathLen = cfgFolderPath.Length;
            lastLogPath = pathNow.Substring(cfgPathLen);
            if (lastLogPath.StartsWith("\\") || lastLogPath.StartsWith("/"))
                lastLogPath = lastLogPath.Substring(1);
        }
        private string syncWillRunBefore;
        /// <summary>
        /// XmlIgnore, so this value is not saved, while SyncWillRunAfter below is serialized.
        /// </summary>
        [XmlIgnore]
        public string SyncWillRunBefore
        {
            get { return this.syncWillRunBefore; }
            set { syncWillRunBefore = value; }
        }
        private string syncWillRunAfter;
        public string SyncWillRunAfter
        {
            get { return this.syncWillRunAfter; }
            set { syncWillRunAfter = value;
                OnPropertyChanged(new PropertyChangedEventArgs("SyncWillRunAfter"));
            }
        }

        /// <summary>
        /// Defaults to the process user on first read. Because XmlSerializer reads this getter, a
        /// config saved without a value stores that user's name.
        /// </summary>
        private string _runAsUser;
        public string RunAsUser
        {
            get
            {
                if (_runAsUser == null)
                {
                    _runAsUser = Environment.UserName;
                }
                return _runAsUser;
            }
            set
            {
                _runAsUser = value;
                OnPropertyChanged(new PropertyChangedEventArgs("RunAsUser"));
            }
        }

        /// <summary>
        /// Defaults to the process user's domain on first read, in the same way as RunAsUser.
        /// </summary>
        private string _runAsDomain;
        public string RunAsDomain
        {
            get
            {
                if (_runAsDomain == null)
                {
                    _runAsDomain = Environment.UserDomainName;
                }
                return _runAsDomain;
            }
            set
            {
                _runAsDomain = value;
                OnPropertyChanged(new PropertyChangedEventArgs("RunAsDomain"));
            }
        }

        string remoteHome;
        public string RemoteHome
        {
            get { return this.remoteHome; }
            set { 
                remoteHome = value;
                OnPropertyChanged(new PropertyChangedEventArgs("RemoteHome"));
            }
        }


        public String SourceURLDisplayString()
        {
            if (SourceHost == null)
            {
                return SourcePath;
            }
            else
            {
                return string.Format("{0}://{1}{2}", ProtocolName(RemoteProtocol), SourceHost, SourcePath);
            }
        }

        /// <summary>
        /// Returns a URL in the same form as SourceURLDisplayString, or the bare path when
        /// TargetHost is null.
        /// </summary>
        public String TargetURLDisplayString()
        {
            if (IsLocalTarget())
            {
                return TargetPath;
            }
            if (TargetHost == null)
            {
                return TargetPath;
            }
            else
            {
                return string.Format("{0}://{1}{2}", ProtocolName(RemoteProtocol), TargetHost, TargetPath);
            }
        }

        private string sourcePath;
        public string SourcePath
        {
            get { return this.sourcePath; }
            set { 
                sourcePath = value;
                OnPropertyChanged(new PropertyChangedEventArgs("SourcePath"));
            }
        }

        private string targetPath;
        public string TargetPath
        {
            get { return this.targetPath; }
            set { 
                targetPath = value;
                OnPropertyChanged(new PropertyChangedEventArgs("TargetPath"));
            }
        }

        private string externalSourcePath;
        public string ExternalSourcePath
        {
            get { return this.externalSourcePath; }
            set
            {
                externalSourcePath = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ExternalSourcePath"));
            }
        }

        private string externalTargetPath;
        public string ExternalTargetPath
        {
            get { return this.externalTargetPath; }
            set
            {
                externalTargetPath = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ExternalTargetPath"));
            }
        }

        private string sourceHost;
        public string SourceHost
        {
            get { return this.sourceHost; }
            set { 
                sourceHost = value;
                OnPropertyChanged(new PropertyChangedEventArgs("SourceHost"));
            }
        }

        private string targetHost;
        public string TargetHost
        {
            get { return this.targetHost; }
            set { 
                targetHost = value;
                OnPropertyChanged(new PropertyChangedEventArgs("TargetHost"));
            }
        }

        /// <summary>
        /// True only for port 21 with FTP or 22 with SFTP. Every other protocol counts as
        /// non-default.
        /// </summary>
        bool IsDefaultPort()
        {
            switch (remoteProtocol)
            {
                case Protocol.FTP:
                    return (remoteHostPort == 21);
                case Protocol.SFTP:
                    return (remoteHostPort == 22);
            }
            return false;
        }

        private ushort remoteHostPort;
        /// <summary>
        /// The getter reports 0 for the protocol's default port, so the XML and the exported field
        /// 10 store 0 in that case. SFTP with 22 reads as 0, while SFTP with 2222 reads as 2222.
        /// The check uses the current protocol, so a stored 22 reads as 22 again after a switch to
        /// FTP.
        /// </summary>
        public ushort RemoteHostPort
        {
            get {
                if (remoteHostPort == 0)
                    return 0;

                if (IsDefaultPort())
                    return 0;

                return this.remoteHostPort; 
            }
            set { 
                remoteHostPort = value;
                OnPropertyChanged(new PropertyChangedEventArgs("RemoteHostPort"));
            }
        }

        private string userInfoL;
        public string UserInfoL
        {
            get { return this.userInfoL; }
            set { 
                userInfoL = value;
                OnPropertyChanged(new PropertyChangedEventArgs("UserInfoL"));
            }
        }

        private string userInfo;
        public string UserInfo
        {
            get { return this.userInfo; }
            set
            {
                userInfo = value;
                OnPropertyChanged(new PropertyChangedEventArgs("UserInfo"));
            }
        }

        private string encUserInfoL;
        public string EncUserInfoL
        {
            get { return this.encUserInfoL; }
            set
            {
                encUserInfoL = value;
                OnPropertyChanged(new PropertyChangedEventArgs("EncUserInfoL"));
            }
        }

        private string encUserInfo;
        public string EncUserInfo
        {
            get { return this.encUserInfo; }
            set
            {
                encUserInfo = value;
            }
        }

        /// <summary>
        /// An empty value or the literal "default" makes GetRetrieveFolderPath use "&lt;config
        /// folder&gt;\Retrieve".
        /// </summary>
        private string retrieveFolder;
        public string RetrieveFolder
        {
            get { return this.retrieveFolder; }
            set
            {
                retrieveFolder = value;
                OnPropertyChanged(new PropertyChangedEventArgs("RetrieveFolder"));
            }
        }

        public ApiStructureBase.RbcSSLModeType SSLMode
        {
            get { return sslMode; }
            set { 
                sslMode = value;
                OnPropertyChanged(new PropertyChangedEventArgs("SSLMode"));
            }
        }

        private int sendLogMail;
        public int SendLogMail
        {
            get { return this.sendLogMail; }
            set {
                sendLogMail = value;
                OnPropertyChanged(new PropertyChangedEventArgs("SendLogMail"));
            }
        }



        public int UsePassive
        {
            get { return this.usePassive; }
            set
            {
                usePassive = value;
                OnPropertyChanged(new PropertyChangedEventArgs("UsePassive"));
            }
        }


        /// <summary>
        /// After a GUI run, syncWrapper_SynchronizationFinished sets this from the wrapper's
        /// ArgVector.P1RunResult, and HasP2Completed from P2RunResult.
        /// </summary>
        private int hasP1Completed;
        public int HasP1Completed
        {
            get { return this.hasP1Completed; }
            set
            {
                hasP1Completed = value;
                OnPropertyChanged(new PropertyChangedEventArgs("HasP1Completed"));
            }
        }

        private int hasP2Completed;
        public int HasP2Completed
        {
            get { return this.hasP2Completed; }
            set
            {
                hasP2Completed = value;
                OnPropertyChanged(new PropertyChangedEventArgs("HasP2Completed"));
            }
        }

        public int FtpListCommand
        {
            get { return this.ftpListCommand; }
            set
            {
                ftpListCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs("FtpListCommand"));
            }
        }

        public int FtpListType
        {
            get { return this.ftpListType; }
            set
            {
                ftpListType = value;
                OnPropertyChanged(new PropertyChangedEventArgs("FtpListType"));
            }
        }

        public int SftpAFlag
        {
            get { return this.sftpAFlag; }
            set
            {
                sftpAFlag = value;
                OnPropertyChanged(new PropertyChangedEventArgs("SftpAFlag"));
            }
        }

        public int PreservesModDate
        {
            get { return this.preservesModDate; }
            set
            {
                preservesModDate = value;
                OnPropertyChanged(new PropertyChangedEventArgs("PreservesModDate"));
            }
        }

        private AANextAction nextActionTag;

        public AANextAction NextActionTag
        {
            get { return this.nextActionTag; }
            set
            {
                nextActionTag = value;
                OnPropertyChanged(new PropertyChangedEventArgs("NextActionTag"));
            }
        }

        private Protocol remoteProtocol;
        public Protocol RemoteProtocol
        {
            get { return this.remoteProtocol; }
            set { 
                remoteProtocol = value;
                OnPropertyChanged(new PropertyChangedEventArgs("RemoteProtocol"));
            }
        }

        /// <summary>
        /// Turns the pair back into a local-only config. The code page becomes that of
        /// Encoding.GetEncoding(0), the platform default, and the list, passive, flag and mod-date
        /// settings return to their initial values. sslMode is written through the field, so no
        /// PropertyChanged is raised for SSLMode.
        /// </summary>
        public void ClearRemoteSettings()
        {
            this.ExternalSourcePath = null;
            this.ExternalTargetPath = null;
            this.RemoteProtocol = GalvoNix.Protocol.None;
            this.RemotePassword = null;
            this.RemoteUser = null;
            this.SourceHost = null;
            this.TargetHost = null;
            this.RemoteCharacterEncodingCodePage = Encoding.GetEncoding(0).CodePage;
            this.RemoteHome = null;
            this.RemoteProtocol = Protocol.None;
            this.FtpListCommand = -1;
            this.FtpListType = 3;
            this.sslMode = ApiStructureBase.RbcSSLModeType.Auto;
            this.UsePassive = -1;
            this.SftpAFlag = -1;
            this.PreservesModDate = -1;
        }

        /// <summary>
        /// A stored 0 is replaced by the current AppVersion on the first read.
        /// UpdateInternalProperties also overwrites it on each save, so a saved config always
        /// carries the writing app's version.
        /// </summary>
        private int configFormatVersion;
        public int ConfigFormatVersion
        {
            get
            {
                if (configFormatVersion == 0)
                {
                    configFormatVersion = GarsaLioGlobal.AppVersion();
                }
                return this.configFormatVersion;
            }
            set
            {
                configFormatVersion = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ConfigFormatVersion"));
            }
        }

        /// <summary>
        /// UpdateInternalProperties increments the field directly, once per Save, so that increment
        /// raises no PropertyChanged.
        /// </summary>
        private int changeCount;
        public int ChangeCount
        {
            get { return this.changeCount; }
            set {
                changeCount = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ChangeCount"));
            }
        }

        [XmlIgnore]
        public int IsNew
        {
            get { return isNew; }
        }

        /// <summary>
        /// Runtime-only state: XmlIgnore keeps it out of the file and SkipUpdateMembers keeps
        /// UpdateMembers from copying it.
        /// </summary>
        [SkipUpdateMembers]
        private int isCurrentConfig;
        [XmlIgnore]
        public int IsCurrentConfig
        {
            get { return this.isCurrentConfig; }
            set { this.isCurrentConfig = value; }
        }

        [SkipUpdateMembers]
        private int previewOnly;
        [XmlIgnore]
        public int PreviewOnly
        {
            get { return this.previewOnly; }
            set { this.previewOnly = value; }
        }

        /// <summary>
        /// StartSync sets this to "tmp_&lt;ticks&gt;" for a GUI run. While the folder exists, Save
        /// writes the config there instead of into the config root.
        /// </summary>
        [SkipUpdateMembers]
        private string _tmpFolderName;
        
        [XmlIgnore]
        public string TmpFolderName
        {
            get { return this._tmpFolderName; }
            set { this._tmpFolderName = value; }
        }

        /// <summary>
        /// AbortSync sets it to 1 when it aborts an in-process wrapper, and CloseSynchronization
        /// resets it to 0.
        /// </summary>
        [SkipUpdateMembers]
        private int aborting;
        public int Aborting
        {
            get { return this.aborting; }
        }

        /// <summary>
        /// Raises no PropertyChanged. The equality check only skips assigning a value that is
        /// already set.
        /// </summary>
        private SyncRunResult lastRunResult;
        public SyncRunResult LastRunResult
        {
            get { return lastRunResult; }
            set
            {
                if (lastRunResult != value)
                {
                    lastRunResult = value;
                }
            }
        }

        /// <summary>
        /// Part of the log file name built in ResetLastLogPath, so each run number gets its own
        /// log.
        /// </summary>
        private long runNumber;
        public long RunNumber
        {
            get { return runNumber; }
            set { 
                runNumber = value;
                OnPropertyChanged(new PropertyChangedEventArgs("RunNumber"));
            }
        }

        private int excludeDotFiles;
        public int ExcludeDotFiles
        {
            get { return this.excludeDotFiles; }
            set { this.excludeDotFiles = value;
                  OnPropertyChanged(new PropertyChangedEventArgs("ExcludeDotFiles"));
            }
        }


        private int checkSyncDestination;
        public int CheckSyncDestination
        {
            get { return this.checkSyncDestination; }
            set { 
                this.checkSyncDestination = value;
                OnPropertyChanged(new PropertyChangedEventArgs("CheckSyncDestination"));
            }
        }

        public string ExtensionsToExclude
        {
            get { return this.extensionsToExclude; }
            set { 
                this.extensionsToExclude = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ExtensionsToExclude"));
            }
        }

        /// <summary>
        /// Never serialized. The saved form is UserInfoL, which Save(true) derives from this value
        /// and LoadConfigFromFile decodes back into it.
        /// </summary>
        [XmlIgnore]
        public string RemotePassword
        {
            get { return this.remotePassword; }
            set { 
                this.remotePassword = value;
                OnPropertyChanged(new PropertyChangedEventArgs("RemotePassword"));
            }
        }


        [XmlIgnore]
        public string EncryptPassword
        {
            get { return this.encryptPassword; }
            set
            {
                this.encryptPassword = value;
                OnPropertyChanged(new PropertyChangedEventArgs("EncryptPassword"));
            }
        }

        public string NamesToExclude
        {
            get { return this.namesToExclude; }
            set { this.namesToExclude = value;
                  OnPropertyChanged(new PropertyChangedEventArgs("NamesToExclude"));
            }
        }

        public string PathsToExclude
        {
            get { return this.pathsToExclude; }
            set { this.pathsToExclude = value;
                OnPropertyChanged(new PropertyChangedEventArgs("PathsToExclude"));
            }
        }

        private int useSchedule;

        public int UseSchedule
        {
            get { return this.useSchedule; }
            set { 
                this.useSchedule = value;
                OnPropertyChanged(new PropertyChangedEventArgs("UseSchedule"));
            }
        }

        private string syncConfigName;

        /// <summary>
        /// An empty name is derived once and then cached in the field. With PairKey "123456789",
        /// SourcePath "C:\Data\Photos", TargetPath "/backup/pics/" and TargetHost "srv", the name
        /// is "srv_Photos_pics_1234". An empty Source or Target yields the PairKey itself. PairKey
        /// must be at least four characters long, because Substring(0, 4) runs before any other
        /// check.
        /// </summary>
        public string SyncConfigName
        {
            get {
                if (string.IsNullOrEmpty(syncConfigName) && !string.IsNullOrEmpty(pairKey))
                {
                    String p = this.PairKey.Substring(0, 4);
                    if (String.IsNullOrEmpty(this.Source) || String.IsNullOrEmpty(this.Target))
                    {
                        this.syncConfigName = this.PairKey;
                    }
                    else
                    {
                        // The source host wins over the target host, and with no host at all the
                        // name has no host prefix.
                        string sh = (sourceHost != null) ? sourceHost : (targetHost != null) ? targetHost :  null;
                        if (!String.IsNullOrEmpty(sh))
                        {
                            this.syncConfigName = sh + "_" + this.Source + "_" + this.Target + "_" + p;
                        }
                        else
                        {
                            this.syncConfigName = this.Source + "_" + this.Target + "_" + p;
                        }
                    }
                }
                return this.syncConfigName; 
            }
            set
            {   syncConfigName = value;
                OnPropertyChanged(new PropertyChangedEventArgs("SyncConfigName"));
            }
        }

        private string pairKey;
        
        public string PairKey
        {
            get { return this.pairKey; }
            set { this.pairKey = value;
            OnPropertyChanged(new PropertyChangedEventArgs("PairKey"));
            }
        }

        /// <summary>
        /// Two levels are folded into others, SyncEventsOnly to Default and SyncEventsAndCommands
        /// to Verbose, so reading the property back can return a different value than was set.
        /// </summary>
        public AALoggingLevel LoggingLevel
        {
            get { return this.loggingLevel; }
            set
            {
                if (value == AALoggingLevel.SyncEventsOnly)
                {
                    value = AALoggingLevel.Default;
                }
                if (value == AALoggingLevel.SyncEventsAndCommands)
                {
                    value = AALoggingLevel.Verbose;
                }
                this.loggingLevel = value;
                OnPropertyChanged(new PropertyChangedEventArgs("LoggingLevel"));
            }
        }

        public static Encoding DefaultRemoteEncoding()
        {
            return Encoding.UTF8;
        }

        public int RemoteCharacterEncodingCodePage
        {
            get { return this.remoteCharacterEncodingCodePage; }
            set { this.remoteCharacterEncodingCodePage = value;
                OnPropertyChanged(new PropertyChangedEventArgs("RemoteCharacterEncodingCodePage"));
            }
        }

        private int isMirrorMode;
        public int IsMirrorMode
        {
            get { return this.isMirrorMode; }
            set { this.isMirrorMode = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsMirrorMode"));
            }
        }

        
        private int isRetrieveDefinition;
        public int IsRetrieveDefinition
        {
            get { return this.isRetrieveDefinition; }
            set
            {
                this.isRetrieveDefinition = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsRetrieveDefinition"));
            }
        }

        private int archivesFilenames;
        public int ArchivesFilenames
        {
            get { return this.archivesFilenames; }
            set { this.archivesFilenames = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ArchivesFilenames"));
            }

        }

        /// <summary>
        /// An alias for ArchivesFilenames. Its setter goes through that property, so only
        /// "ArchivesFilenames" is announced. Both names are serialized and both write the same
        /// field.
        /// </summary>
        public int EncodesFilenames
        {
            get { return this.archivesFilenames; }
            set { this.ArchivesFilenames = value; }

        }

        private int encryptsContents;
        public int EncryptsContents
        {
            get { return this.encryptsContents; }
            set { this.encryptsContents = value;
                  OnPropertyChanged(new PropertyChangedEventArgs("EncryptsContents"));
            }
        }

        /// <summary>
        /// Returns the encoding's BodyName, such as "utf-8" for code page 65001, or null for code
        /// page 0. The setter discards its input, so loading XML never changes the encoding through
        /// this property. The import resolves field 14 by name itself.
        /// </summary>
        public string RemoteCharacterEncodingName
        {
            get
            {
                if (RemoteCharacterEncodingCodePage == 0) return null;
                return RemoteCharacterEncoding.BodyName;
            }
            set
            {
                /* ignore , only used to write configs for now*/
            }
        }

        /// <summary>
        /// The getter falls back to UTF-8 when the stored code page cannot be resolved. The setter
        /// rejects null and raises change notifications for both the code page and this property.
        /// </summary>
        [XmlIgnore]
        public Encoding RemoteCharacterEncoding
        {
            get {
                try
                {
                    return Encoding.GetEncoding(RemoteCharacterEncodingCodePage);
                }
                catch
                {
                    // in case we deleted or cannot install that, it should not matter since the dll
                    // will fall back on whatever is available
                    return Encoding.UTF8;
                }
            }
            set {
                if (value == null)
                    throw new NullReferenceException();
                this.RemoteCharacterEncodingCodePage = value.CodePage;
                OnPropertyChanged(new PropertyChangedEventArgs("RemoteCharacterEncoding"));
            }
        }

        private string remoteUser;
        public string RemoteUser
        {
            get { return this.remoteUser; }
            set { 
                this.remoteUser = value;
                OnPropertyChanged(new PropertyChangedEventArgs("RemoteUser"));
            }
        }


        /// <summary>
        /// Created on first read, so the getter never returns null.
        /// </summary>
        private ScheduleJobCollection scheduleJobs;
        public ScheduleJobCollection ScheduleJobs
        {
            get
            {
                if (scheduleJobs == null)
                    scheduleJobs = new ScheduleJobCollection();
                return this.scheduleJobs;
            }
            set { 
                this.scheduleJobs = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ScheduleJobs"));
            }
        }

        /// <summary>
        /// Returns null without a PairKey. Otherwise it returns "&lt;config folder&gt;\Logs"
        /// extended by GarsaLioGlobal.GetDateBasedFolders.
        /// </summary>
        public String GetLogDir()
        {
            String cfgPath = GetConfigFolderPath();
            if (String.IsNullOrEmpty(cfgPath)) return null;
            String logDir = Path.Combine(cfgPath, "Logs");
            logDir = GarsaLioGlobal.GetDateBasedFolders(logDir);
            return logDir;
        }

        public String GetCacheDir()
        {
            // With an empty PairKey, GetConfigFolderPath returns null and Path.Combine throws
            // ArgumentNullException. GetNDBFilePath and GetConfigFilePath behave the same way.
            String cacheDir = Path.Combine(GetConfigFolderPath(), "_Encrypted_File_Cache");
            return cacheDir;
        }

        public String GetConfigFolderPath()
        {
            if (String.IsNullOrEmpty(PairKey)) return null;
            // The config root depends on RunAsUser, so changing that user moves the folder this
            // method reports.
            return Path.Combine(GarsaLioGlobal.GetConfigPath(RunAsUser, true), PairKey);
        }

        public String GetNDBFilePath()
        {
            return Path.Combine(GetConfigFolderPath(), RBTP_SYNC_NDB_NAME_WW);
        }

        public static String GetConfigFilenameForKey(string aPairKey)
        {
            // For example, "12345" gives "12345.a3a". The _cpy form names the temporary copy made
            // before a scheduled run.
            return aPairKey + ".a3a";
        }

        public static String GetConfigCpyFilenameForKey(string aPairKey)
        {
            return aPairKey + ".a3a_cpy";
        }

        public String GetConfigFilename()
        {
            return PairKey + ".a3a";
        }

        public String GetConfigCpyFilename()
        {
            return PairKey + ".a3a_cpy";
        }


        public String GetConfigFilePath()
        {
            return Path.Combine(GetConfigFolderPath(), GetConfigFilename());
        }


        /// <summary>
        /// Joins with a literal backslash and returns null when either the root or the key is
        /// empty. A null username selects the root that GetConfigPath returns for null.
        /// </summary>
        public static String GetConfigFolderPathForKey(string aPairKey, string username)
        {
            string path = GarsaLioGlobal.GetConfigPath(username, true);
            if (!string.IsNullOrEmpty(path) && !String.IsNullOrEmpty(aPairKey))
            {
                return path + "\\" + aPairKey;
            }
            return null;
        }

        [SkipUpdateMembers]
        private string _pidPath;

        [SkipUpdateMembers]
        private string _abortFilePath;

        /// <summary>
        /// The service run's marker file, which IsRunning also checks from the GUI with a 30-second
        /// window.
        /// </summary>
        public String GetServiceSyncPidPath()
        {
            return this.ConfigFolderPath + "\\" + PairKey + ".servpid";
        }

        public String GetGuiSyncPidPath()
        {
            return this.ConfigFolderPath + "\\" + PairKey + ".pid";
        }

        /// <summary>
        /// Picks the GUI or service path once and caches it. InitSettings clears the cache.
        /// </summary>
        public String GetSyncPidFilePath()
        {
            if (_pidPath == null)
            {
                if (GarsaLioGlobal.ISGuiApp())
                {
                    _pidPath = GetGuiSyncPidPath();
                }
                else
                {
                    _pidPath = GetServiceSyncPidPath();
                }
            }
            return _pidPath;
        }

        public String GetAbortFilePath()
        {
            if (_abortFilePath == null)
            {
                // Cached on first use. AbortSyncByPid creates this file and DeleteAbortFile
                // removes it.
                _abortFilePath = this.ConfigFolderPath + "\\" + PairKey + ".abort";
            }
            return _abortFilePath;
        }

        private string configFilePath;
        [XmlIgnore]
        public String ConfigFilePath
        {
            get
            {
                // LoadConfigFromFile sets this to the file actually read, so a config loaded from
                // elsewhere saves back to that same place.
                if (String.IsNullOrEmpty(configFilePath))
                {
                    configFilePath = GetConfigFilePath();
                }
                return configFilePath;
            }
            set
            {
                configFilePath = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ConfigFilePath"));
            }
        }

        private string configFolderPath;
        [XmlIgnore]
        public String ConfigFolderPath
        {
            get
            {
                if (String.IsNullOrEmpty(configFolderPath))
                {
                    configFolderPath = GetConfigFolderPath();
                }
                return configFolderPath;
            }
            set
            {
                configFolderPath = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ConfigFolderPath"));
            }
        }

        /// <summary>
        /// With shouldCreate, the folder is created when missing, and null is returned if it still
        /// does not exist afterwards.
        /// </summary>
        public String GetRetrieveFolderPath(bool shouldCreate)
        {
            String rf = this.RetrieveFolder;

            if (rf != null && rf.Equals("default"))
                rf = null;

            if (String.IsNullOrEmpty(rf))
            {
                rf = Path.Combine(this.ConfigFolderPath, "Retrieve");
            }

            if (shouldCreate)
            {
                if (!Directory.Exists(rf))
                {
                    GarsaLioGlobal.CreateLocalFolder(rf);
                }
                if (!Directory.Exists(rf))
                {
                    return null;
                }
            }
            return rf;
        }

        /// <summary>
        /// Serialized, since it has no XmlIgnore, but UpdateMembers does not copy it.
        /// </summary>
        [SkipUpdateMembers]
        private DateTime lastSyncTime;
        
        public DateTime LastSyncTime
        {
            get { return this.lastSyncTime; }
            set { this.lastSyncTime = value; }
        }

        private UInt64 _hashKey;
        /// <summary>
        /// Cached after the first non-zero result. The int hash is widened to long before negation,
        /// so -2147483648 becomes 2147483648 without overflow. A hash of 0 is never cached and
        /// gives 0 on every call.
        /// </summary>
        public UInt64 HashKey()
        {
            if (_hashKey < 1 && !string.IsNullOrEmpty(pairKey))
            {
                long hash = pairKey.GetHashCode();
                if (hash < 0)
                {
                    hash = hash * (-1);
                }
                _hashKey = (ulong)hash;
            }
            return _hashKey;
        }

        /// <summary>
        /// Assigns a PairKey only when none exists, from the hash of SourcePath plus TargetPath
        /// plus the current second, 0 to 59. For example, a hash of -1000 at second 30 gives -970
        /// and then "970". The sum and the negation use unchecked int arithmetic and wrap on
        /// overflow.
        /// </summary>
        public void SetHashKey()
        {
            if (String.IsNullOrEmpty(this.pairKey))
            {
                DateTime now = DateTime.Now;
                String tmpStr = this.SourcePath + this.TargetPath;
                int pkHash = tmpStr.GetHashCode() + now.Second;
                if (pkHash < 0)
                {
                    pkHash = pkHash * (-1);
                }
                this.PairKey = pkHash.ToString();
            }
        }


        public void UpdateInternalProperties(bool resetPasswords)
        {
            GarsaLioGlobal.IsSimpleMode();

            // SetHashKey runs first so the PairKey checks below see a key even on the first save.
            SetHashKey();
            this.changeCount++;
            this.configFormatVersion = GarsaLioGlobal.AppVersion();
            
            // With resetPasswords, the stored forms are rebuilt from the current plain passwords,
            // and an empty password or missing key clears its stored form. Without it, UserInfoL
            // and EncUserInfoL stay untouched.
            if (resetPasswords)
            {
                if (!string.IsNullOrEmpty(this.RemotePassword) && !String.IsNullOrEmpty(PairKey))
                {
                    this.UserInfoL = DataProtector.CreateUserInfoString(this.RemotePassword);
                }
                else
                {
                    this.UserInfoL = null;
                }

                if (!string.IsNullOrEmpty(this.EncryptPassword) && !String.IsNullOrEmpty(PairKey))
                {
                    this.EncUserInfoL = DataProtector.CreateUserInfoString(this.EncryptPassword);
                }
                else
                {
                    this.EncUserInfoL = null;
                }
            }

        }

        /// <summary>
        /// XmlSerializer writes the public read/write properties and public fields and skips
        /// members marked XmlIgnore.
        /// </summary>
        public String ExportToXml()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(SyncConfig));
            TextWriter w = new StringWriter();
            serializer.Serialize(w, this);
            return w.ToString();
        }

        /// <summary>
        /// The first match wins: mirror "M", then "ENC", then "ECRYPT". Only the value 1 counts for
        /// each flag, and no match gives "".
        /// </summary>
        public String ModeText
        {
            get
            {
                string modeText = "";
                if (this.IsMirrorMode == 1)
                {
                    return "M";
                }

                if (ArchivesFilenames == 1)
                {
                    return "ENC";
                }

                if (EncryptsContents == 1)
                {
                    return "ECRYPT";
                }
                return modeText;
            }
        }

        public String Source
        {
            get { return this.GetDeepestDirectoryName(this.SourcePath); }
        }

        public String Target
        {
            get { return this.GetDeepestDirectoryName(this.TargetPath); }
        }

        // works for ftp://, /, and C:
        String GetDeepestDirectoryName(string path)
        {
            if (path == null) path = string.Empty;
            path = path.Replace('/', '\\');
            char[] charSeparators = new char[] { '\\' };
            String[] tokens = path.Split(charSeparators);
            String retToken = null;
            // the last Tokens are empty, in case the path ends with a '/'
            for (int i = (tokens.Length - 1); i >= 0; i--)
            {
                if (!String.IsNullOrEmpty(tokens[i]) && tokens[i].Trim() != "")
                {
                    retToken = tokens[i];
                    break;
                }
            }
            return retToken;
        }

        public Boolean IsLocalSource()
        {
            // Only null counts as local, so an empty host string is treated as remote.
            return (sourceHost == null);
        }

        public Boolean IsLocalTarget()
        {
            return (targetHost == null);
        }

        /// <summary>
        /// The comparison is case-sensitive, so "SFTP" returns None, unlike the import, which
        /// lowercases first.
        /// </summary>
        public Protocol ProtocolForString(string str)
        {
            if (String.Compare(str, "sftp") == 0)
            {
                return Protocol.SFTP;
            }
            else if (String.Compare(str, "ftp") == 0)
            {
                return Protocol.FTP;
            }
            return Protocol.None;
        }


        /// <summary>
        /// Every protocol other than FTP and SFTP, None included, displays as "file".
        /// </summary>
        public String ProtocolName(Protocol proto)
        {
            switch (proto)
            {
                case Protocol.FTP:
                    return "ftp";
                case Protocol.SFTP:
                    return "sftp";
                default:
                    return "file";
            }
        }


        /// <summary>
        /// Determines whether [is exisiting local folder] [the specified folder name].
        /// </summary>
        /// <param name="folderName">Name of the folder.</param>
        /// <returns>
        /// 	<c>true</c> if [is exisiting local folder] [the specified folder name]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsExistingLocalFolder(string folderName)
        {
            if (string.IsNullOrEmpty(folderName))
            {
                return false;
            }
            return System.IO.Directory.Exists(folderName);
        }

        /// <summary>
        /// Clears the PairKey so the next Save assigns a new key through SetHashKey. It also resets
        /// counters, cached paths, schedule use and last sync time. FtpListType and FtpListCommand
        /// become 0 here, which differs from the 3 and -1 that ClearRemoteSettings and the field
        /// initializers use.
        /// </summary>
        public void InitSettings()
        {
            this.pairKey = null;

            this.SftpAFlag = -1;
            this.RemoteHome = null;

            this.PreservesModDate = -1;
            this.LastSyncTime = DateTime.MinValue;
            this.FtpListType = 0;
            this.usePassive = -1;
            this.FtpListCommand = 0;
            this._bckgdLogModTime = DateTime.MinValue;
            this._displayedLogCount = 0;
            this._flushedLogCount = 0;
            this._guiLogCount = 0;
            this._hashKey = 0;
            this._logCount = 0;
            this.changeCount = 0;
            this.messageBoard = null;
            this.configFilePath = null;
            this.configFolderPath = null;

            this.retrieveFolder = null;
            this.useSchedule = 0;
            this._abortFilePath = null;
            this._pidPath = null;
        }

        /// <summary>
        /// Determines whether [is remote folder] [the specified folder name].
        /// </summary>
        /// <param name="folderName">Name of the folder.</param>
        /// <returns>
        /// 	<c>true</c> if [is remote folder] [the specified folder name]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsRemoteFolder(string folderName)
        {
            if (folderName == null)
                return false;
            return folderName.ToLower().StartsWith("ftp://") || folderName.ToLower().StartsWith("sftp://");
        }


        /// <summary>
        /// Every deserialization error is caught and traced, so the caller receives null instead of
        /// an exception.
        /// </summary>
        public static SyncConfig CreateFromXml(string xml)
        {
            SyncConfig sc = null;
            try
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(SyncConfig));
                TextReader reader = new StringReader(xml);
                sc = (SyncConfig)deserializer.Deserialize(reader);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
            }
            return sc;
        }

        public bool Save(bool resetPasswords)
        {
            String savedConfigFilePath = null;
            return this.Save(resetPasswords, ref savedConfigFilePath);
        }

        /// <summary>
        /// In the GUI the current user and domain are stamped first. After that the passwords,
        /// version and change count are updated and the XML is produced. The config folder is
        /// created if needed. It returns false when the folder cannot be created or writing throws.
        /// savedConfigFilePath is set only after a successful write.
        /// </summary>
        public bool Save(bool resetPasswords, ref String savedConfigFilePath)
        {
            bool errorSaving = false;
            if (GarsaLioGlobal.ISGuiApp())
            {
                this.RunAsUser = Environment.UserName;
                this.RunAsDomain = Environment.UserDomainName;
            }
            this.UpdateInternalProperties(resetPasswords);
            this.configFormatVersion = GarsaLioGlobal.AppVersion();
            String xml = this.ExportToXml();
            String folderPath = this.ConfigFolderPath;
            try
            {
                if (!Directory.Exists(folderPath))
                {
                    GarsaLioGlobal.CreateLocalFolder(folderPath);
                    if (!Directory.Exists(folderPath))
                    {
                        GarsaLioGlobal.WriteAppLogMessage("Failed to create " + folderPath + "saving sync to " + GetConfigFilename() + " aborted!",false);
                        return false;
                    }
                }

                String filePath = ConfigFilePath;
                // Redirects into the run's temporary folder only if the name is longer than two
                // characters and the folder exists. Otherwise the config root file is overwritten.
                if (!String.IsNullOrEmpty(this._tmpFolderName) && this._tmpFolderName.Length > 2)
                {
                    String tmpFolderPath = Path.Combine(folderPath, TmpFolderName);
                    if (Directory.Exists(tmpFolderPath))
                    {
                        filePath = Path.Combine(tmpFolderPath, GetConfigFilename());
                        GarsaLioGlobal.WriteAppLogMessage("Saving sync into " + filePath, false);
                    }
                }
                // CreateText overwrites any existing file completely with the new XML.
                using (StreamWriter w = File.CreateText(filePath))
                {
                    w.Write(xml);
                }
                savedConfigFilePath = filePath;
            }
            catch (Exception e)
            {
                GarsaLioGlobal.WriteAppLogMessage("Failed to save the configuration: " + e.ToString(),false);
                errorSaving = true;
            }

            return !errorSaving;
        }
        

        public static SyncConfig LoadConfig(String configDirPath)
        {
            if (!Path.IsPathRooted(configDirPath))
            {
                Console.WriteLine("Sync Config Dir {0} must be a qualified path, cannot open syncconfig!", configDirPath);
                return null;
            }

            return LoadConfigWithExtension(configDirPath, ".a3a");
        }
        

        public static SyncConfig LoadConfigWithExtension(String configDirPath, String fileNameExtension)
        {
            if (!Path.IsPathRooted(configDirPath))
            {
                Console.WriteLine("Sync Config Dir {0} must be a qualified path, cannot open syncconfig!", configDirPath);
                return null;
            }

            // "C:\cfg\12345" becomes "C:\cfg\12345\12345.a3a". A path ending in a separator has an
            // empty file name and gives "C:\cfg\12345\\.a3a".
            String configFilePath = configDirPath + @"\" + Path.GetFileName(configDirPath) + fileNameExtension;
            return LoadConfigFromFile(configFilePath);
        }

        /// <summary>
        /// Read failures go to the app log in the service and to the console in the GUI, and give
        /// null. After parsing, the file and folder paths are pinned to where the file was found,
        /// the passwords are decoded, and isNew becomes 0.
        /// </summary>
        public static SyncConfig LoadConfigFromFile(String configFilePath)
        {
            String configXml = null;
            SyncConfig sc = null;
            try
            {
                configXml = File.ReadAllText(configFilePath);

            }
            catch (Exception e)
            {
                if (!GarsaLioGlobal.ISGuiApp())
                {
                    GarsaLioGlobal.WriteAppLogMessage("Cannot open config file " + configFilePath + " : " + e.Message, false);
                }
                else
                {
                    Console.WriteLine("Cannot open config file: " + e.Message);
                }
                return null;
            }

            try
            {
                sc = CreateFromXml(configXml);
            }
            catch (Exception Ex)
            {
                if (!GarsaLioGlobal.ISGuiApp())
                {
                    GarsaLioGlobal.WriteAppLogMessage("Exception in CreateFromXml for " + configFilePath + " : " + Ex.Message, false);
                }
                else
                {
                    Console.WriteLine("Exception in CreateFromXml for " + configFilePath + " : " + Ex.Message);
                }
                return null;
            }
            if (sc == null)
            {
                Console.WriteLine("Cannot parse config file: " + configFilePath);
                return null;
            }


            sc.ConfigFilePath = configFilePath;
            // The field is set directly, so ConfigFolderPath no longer derives from PairKey for
            // this instance.
            sc.configFolderPath = Path.GetDirectoryName(configFilePath);

            // UserInfoL wins and is decoded by DecodeUserInfoString. UserInfo is decrypted with
            // the PairKey only when UserInfoL is empty. The encrypt password follows the same
            // rule.
            if (!string.IsNullOrEmpty(sc.UserInfoL))
            {
                sc.RemotePassword = DataProtector.DecodeUserInfoString(sc.UserInfoL);
                if (string.IsNullOrEmpty(sc.RemotePassword))
                    Trace.WriteLine("Could not decipher password from " + configFilePath);
            }
            else if (!string.IsNullOrEmpty(sc.UserInfo))
                sc.RemotePassword = DataProtector.Decrypt(sc.UserInfo, sc.PairKey);

            if (!string.IsNullOrEmpty(sc.EncUserInfoL))
            {
                sc.EncryptPassword = DataProtector.DecodeUserInfoString(sc.EncUserInfoL);
                if (string.IsNullOrEmpty(sc.EncryptPassword))
                    Trace.WriteLine("Could not decipher encrypt password from " + configFilePath);
            }
            else if (!string.IsNullOrEmpty(sc.EncUserInfo))
                sc.EncryptPassword = DataProtector.Decrypt(sc.EncUserInfo, sc.PairKey);

            sc.isNew = 0;
            return sc;
        }


        /// <summary>
        /// Deletes the config.
        /// </summary>
        public void Delete()
        {
            try
            {
                Directory.Delete(this.configFolderPath, true);
                if (Directory.Exists(this.configFolderPath))
                {
                    Console.WriteLine("Could not delete config {0}", this.configFolderPath);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error in deleting config folder path {0}: {1}",
                    this.configFolderPath, e.ToString());
            }
            this.configFilePath = null;
            this.configFolderPath = null;
        }

        public SyncConfig Clone()
        {
            // MemberwiseClone shares event subscribers, syncWrapper, logWriter and
            // startedScheduleJob with the original. Only the schedule jobs are copied one by one
            // with ScheduleJob.Clone.
            SyncConfig aClone = (SyncConfig)this.MemberwiseClone();
            aClone.ScheduleJobs = new ScheduleJobCollection();
            foreach (ScheduleJob job in this.ScheduleJobs)
            {
                aClone.ScheduleJobs.Add(job.Clone());
            }
            return aClone;
        }

        /// <summary>
        /// Copies, through reflection, every instance field of the clone that lacks
        /// SkipUpdateMembers, event backing fields included. No PropertyChanged is raised for the
        /// copied values. A null clone changes nothing.
        /// </summary>
        public void UpdateMembers(SyncConfig clone)
        {
            if (clone == null)
                return;

            FieldInfo[] fields = GetType().GetFields(BindingFlags.FlattenHierarchy |
                                    BindingFlags.Public | BindingFlags.NonPublic |
                                    BindingFlags.Instance);
            foreach (FieldInfo field in fields)
            {
                const bool inherit = true;
                Object[] attrs = field.GetCustomAttributes(typeof(SkipUpdateMembersAttribute), inherit);
                if (attrs.Length == 0)
                {
                    Object val = field.GetValue(clone);
                    field.SetValue(this, val);
                }
            }
        }


        #region ICloneable Members
        Object ICloneable.Clone()
        {
            return this.Clone();
        }
        #endregion

        private void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, e);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void DeleteAbortFile()
        {
            // Only the GUI process removes the abort file, and errors are ignored.
            if (GarsaLioGlobal.ISGuiApp())
            {
                String abortPath = GetAbortFilePath();
                try
                {
                    if (File.Exists(abortPath))
                    {
                        File.Delete(abortPath);
                    }
                }
                catch { } 
            }
        }

        SyncWrapper syncWrapper;
        
        /// <summary>
        /// Starts the synchronize.
        /// </summary>
        public void StartSync(int isScheduled, int isRetrieve, Dictionary<string, List<string>> retrieveArgsDict, 
                                WrapperBase.WrapperMessageEventHandler DebugMessageHandler
                              )
        {
            if (GarsaLioGlobal.ISGuiApp())
            {
                String tmpFolderName = "tmp_" + DateTime.Now.Ticks;
                String tmpFolderPath = null;
                TmpFolderName = null;
                try
                {
                    // Uses the configFolderPath field. When it is null, Path.Combine throws, the
                    // exception is swallowed and TmpFolderName stays null.
                    tmpFolderPath = Path.Combine(this.configFolderPath, tmpFolderName);
                    GarsaLioGlobal.CreateLocalFolder(tmpFolderPath);
                    GarsaLioGlobal.WriteAppLogMessage("Created tmp folder " + tmpFolderPath, false);
                    TmpFolderName = tmpFolderName;
                }
                catch { }
                
            }

            DeleteAbortFile();

            if (this.syncWrapper == null)
            {
                syncWrapper = new SyncWrapper();
                syncWrapper.Config = this;
                syncWrapper.MessageReceived +=
                    new WrapperBase.WrapperMessageEventHandler(syncWrapper_MessageReceived);
                
                // Progress is forwarded only when GarsaLioGlobal asks for it. Otherwise the
                // wrapper's progress events are never subscribed.
                if (GarsaLioGlobal.NeedsProgressReporting())
                {
                    syncWrapper.ProgressReported +=
                        new ProgressReportedEventHandler(syncWrapper_ProgressReported);
                }

                syncWrapper.SynchronizationStarted +=
                    new EventHandler(syncWrapper_SynchronizationStarted);

                syncWrapper.SynchronizationFinished +=
                    new SynchronizationFinishedEventHandler(syncWrapper_SynchronizationFinished);

                syncWrapper.Synchronize(isScheduled, isRetrieve, retrieveArgsDict);
            }
        }


        /// <summary>
        /// The event is raised again with this config as sender, so subscribers do not depend on
        /// the wrapper.
        /// </summary>
        private void syncWrapper_ProgressReported(object sender, SyncProgressInfoEventArgs e)
        {
            if (this.ProgressReported != null)
                this.ProgressReported(this, e);
        }

        /// <summary>
        /// Without NeedsRunResult, the event is only forwarded. Otherwise LastRunResult is set: a
        /// non-zero ExitCode first gives Aborted, then, when no abort was requested, ErrorCode 0
        /// gives Completed and any other value gives Failed. For example, aborting 0, ExitCode 3
        /// and ErrorCode 0 end as Completed. The wrapper is then closed and the config saved.
        /// </summary>
        private void syncWrapper_SynchronizationFinished(object sender, SynchronizationFinishedEventArgs e)
        {
            if (!GarsaLioGlobal.NeedsRunResult())
            {
                this.OnSynchronizationFinished(e);
                return;
            }
            RBPSiteData siteData = ((SyncWrapper)sender).RBPSiteData;
            // Read from the sender before CloseSynchronization clears syncWrapper.
            ArgVector argVector = ((SyncWrapper)sender).ArgVector;

            // this is the minumum requirement for abort
            if ( aborting == 1 || e.Result.ExitCode != 0)
            {
                LastRunResult = SyncRunResult.Aborted;
            }

            // An aborted run stays Aborted; otherwise the ErrorCode decides between Completed and
            // Failed.
            if (aborting == 0 && e != null && e.Result != null)
            {
                if (e.Result.ErrorCode == 0)
                {
                    LastRunResult = SyncRunResult.Completed;
                }
                else
                {
                    if (e.Result.IsFatalError > 0)
                    {
                        LastRunResult = SyncRunResult.Failed;
                    }
                    else
                    {
                        LastRunResult = SyncRunResult.Failed;
                    }
                    this.aborting = 0;
                }
            }

            // Drops the wrapper, resets aborting and closes the log once the result is recorded.
            CloseSynchronization();
            HasP1Completed = argVector.P1RunResult;
            HasP2Completed = argVector.P2RunResult;

            String cfgFile = null;
            // Save(true) rebuilds the stored passwords and bumps ChangeCount. While TmpFolderName
            // is set the file lands in the temporary folder and is moved to the config root below.
            this.Save(true, ref cfgFile);
            if (!string.IsNullOrEmpty(cfgFile)
                && File.Exists(cfgFile)
                && !string.IsNullOrEmpty(this.TmpFolderName) && this.TmpFolderName.Length > 2)
            {
                String cfgFileFolder = null;
                try
                {
                    try
                    {
                        cfgFileFolder = Path.GetDirectoryName(cfgFile);
                        // The root file is deleted first because File.Move does not overwrite. The
                        // temporary folder is then removed together with its contents.
                        String fileInCfgRoot = this.ConfigFilePath;
                        File.Delete(fileInCfgRoot);
                        File.Move(cfgFile, fileInCfgRoot);
                        if (Directory.Exists(cfgFileFolder))
                        {
                            Directory.Delete(cfgFileFolder, true);
                        }
                    }
                    catch (Exception Ex)
                    {
                        Console.WriteLine("Failed to remove tmp folder :" + Ex.Message);
                    }

                }
                catch { }
                // Cleared even when the move failed, so later saves go to the root again.
                this.TmpFolderName = null;
            }            
            // Subscribers are notified last, after the saved config is back in the root.
            this.OnSynchronizationFinished(e);
        }

        public void OnSynchronizationFinished(SynchronizationFinishedEventArgs e)
        {
            if (this.SynchronizationFinished != null)
                this.SynchronizationFinished(this, e);
        }


        /// <summary>
        /// Once syncWrapper is null, IsNotRunningInGUI becomes true in the GUI and the next
        /// StartSync builds a new wrapper. The log writer is closed here, so the next run opens its
        /// file again.
        /// </summary>
        private void CloseSynchronization()
        {
            syncWrapper = null;
            aborting = 0;
            if (logWriter != null)
            {
                logWriter.Close();
                logWriter = null;
            }
        }

        private void syncWrapper_SynchronizationStarted(object sender, EventArgs e)
        {
            // Each new run starts with an empty message board.
            ClearMessageBoard();
        }

        /// <summary>
        /// Handles the MessageReceived event of the sync wrapper.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The message event data.</param>
        private void syncWrapper_MessageReceived(object sender, WrapperBase.RbtpMessageReceivedEventArgs e)
        {
            this.OnMessageReceived(e);
        }

        [XmlIgnore]
        public String LastSyncTimeString
        {
            // Seconds since the Unix epoch, taken as local midnight of 1 Jan 1970 converted from
            // UTC, and truncated to long. DateTime.MinValue yields "0", because 0.001 truncates to
            // 0.
            get
            {
                DateTime lastSyncTime = this.LastSyncTime;
                Double totalSeconds = 0.001;
                if (lastSyncTime != System.DateTime.MinValue)
                {
                    TimeSpan startSpan = lastSyncTime
                                       - (new DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime());
                    totalSeconds = startSpan.TotalSeconds;
                }
                return ((long)totalSeconds).ToString();
            }
        }

        [XmlIgnore]
        public String NextSyncTimeString
        {
            // Same computation as LastSyncTimeString, but not truncated, so MinValue yields
            // "0.001" and other times may show fractional seconds in the current culture's format.
            get
            {
                DateTime nextSyncTime = this.NextRunningTime();
                Double totalSeconds = 0.001;
                if (nextSyncTime != System.DateTime.MinValue)
                {
                    TimeSpan startSpan = nextSyncTime
                                       - (new DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime());
                    totalSeconds = startSpan.TotalSeconds;
                }
                return totalSeconds.ToString();
            }
        }

        /// <summary>
        /// A pid file counts as alive when it was modified within the last 10 seconds. The GUI also
        /// checks the service's pid file with a 30-second window. A GUI pid file 12 seconds old
        /// fails the first check, and a service pid file 12 seconds old then returns true.
        /// </summary>
        public bool IsRunning()
        {
            bool isRunningResult = false;
            String pidPath = GetSyncPidFilePath();
            if (String.IsNullOrEmpty(pidPath))
                return false;
            DateTime modTime;
            TimeSpan modTimeSpan;
            if (File.Exists(pidPath))
            {
                modTime = File.GetLastWriteTime(pidPath);
                DateTime currTime = DateTime.Now;
                modTimeSpan = currTime.Subtract(modTime);
                if (modTimeSpan.TotalSeconds < 10)
                {
                    isRunningResult = true;
                    return isRunningResult;
                }
            }
            if (GarsaLioGlobal.ISGuiApp())
            {
                pidPath = this.GetServiceSyncPidPath();
                if (File.Exists(pidPath))
                {
                    modTime = File.GetLastWriteTime(pidPath);
                    modTimeSpan = DateTime.Now.Subtract(modTime);
                    if (modTimeSpan.TotalSeconds < 30)
                    {
                        isRunningResult = true;
                    }
                }
            }
            return isRunningResult;
        }



        private void EvaluateRunningJob(ScheduleJob job)
        {
            // A job with no further run time is removed only if DeleteTaskAtFinish is set.
            // Otherwise it stays in the collection.
            if (job.ScheduleSettings.NextRunning(LastSyncTime) == DateTime.MinValue)
            {
                if (job.DeleteTaskAtFinish)
                {
                    this.ScheduleJobs.Remove(job);
                }
            }
            return;
        }

        public void AbortSyncByPid()
        {
            try
            {
                // Appending creates the abort file if it is missing. Errors are ignored.
                String abortPath = GetAbortFilePath();
                StreamWriter fs = File.AppendText(abortPath);
                fs.WriteLine(" ");
                fs.Close();
            }
            catch { }
        }

        /// <summary>
        /// Stops the synchronize.
        /// </summary>
        public void AbortSync()
        {
            // Any leftover abort file is cleared first, in the GUI only. An in-process run is
            // aborted through its wrapper and marked with aborting = 1. Otherwise the abort file
            // is written.
            DeleteAbortFile();
            if (syncWrapper != null)
            {
                aborting = 1;
                syncWrapper.Abort();
            }
            else
            {
                AbortSyncByPid();
            }
        }
        
        public DateTime NextRunningTime()
        {
            // Returns DateTime.MinValue when scheduling is off, no job is due, or the job has no
            // further run time.
            if (this.UseSchedule == 1)
            {
                ScheduleJob job = this.ScheduleJobs.NextRunningJob(LastSyncTime);
                if (job != null)
                {
                    DateTime jobRunningTime = job.ScheduleSettings.NextRunning(LastSyncTime);
                    if (jobRunningTime != DateTime.MinValue)
                    {
                        return jobRunningTime;
                    }
                    else
                    {
                        job = null;
                    }
                }
            }
            return DateTime.MinValue;
        }

        [SkipUpdateMembers]
        private StartedScheduleJob startedScheduleJob;
        /// <summary>
        /// Any running schedule is stopped first, so each config has at most one started job. The
        /// delay is the whole number of seconds until the next run, for example 90 for a run 90.7
        /// seconds away. It is negative when that time has already passed.
        /// </summary>
        public void StartSchedule()
        {
            if (startedScheduleJob != null)
            {
                StopSchedule();
            }
            if (UseSchedule == 1)
            {
                ScheduleJob job = this.ScheduleJobs.NextRunningJob(LastSyncTime);
                long launchDelay = 0;
                if (job != null)
                {
                    DateTime jobRunningTime = job.ScheduleSettings.NextRunning(LastSyncTime);
                    if (jobRunningTime != DateTime.MinValue)
                    {
                        launchDelay = (long)jobRunningTime.Subtract(DateTime.Now).TotalSeconds;
                    }
                    else
                    {
                        job = null;
                    }
                }
                if (job != null)
                {
                    this.startedScheduleJob = new StartedScheduleJob(job);
                    startedScheduleJob.LaunchDelay = launchDelay;
                    startedScheduleJob.StartSync +=
                    new StartSyncEventHandler(startedScheduleJob_StartSync);

                    startedScheduleJob.AbortSync +=
                        new EventHandler(startedScheduleJob_AbortSync);
                    startedScheduleJob.Start(this.PairKey);
                }
            }
            return;
        }


        void startedScheduleJob_AbortSync(object sender, EventArgs e)
        {
            this.AbortSync();
        }

        /// <summary>
        /// Wraps the value in quotes and escapes inner quotes with a backslash, so a"b becomes
        /// "a\"b". Null becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (value == null) value = String.Empty;
            return "\"" + value.Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// Acts only in the service app. A scheduled trigger, with a non-null e, first settles the
        /// current job and stops the schedule. It then copies the config to .a3a_cpy and starts
        /// GarsaLioRunner.exe as RunAsUser with the stored logon data. The copy is deleted
        /// afterwards, and SynchronizationFinished is raised with the resulting code.
        /// </summary>
        public void startedScheduleJob_StartSync(object sender, StartSyncEventArgs e)
        {
            if (GarsaLioGlobal.CurrentGarsaLioApp() != GarsaLioAppName.GarsaLioService)
                return;

            if (e != null)
            {
                if (startedScheduleJob != null)
                {
                    EvaluateRunningJob(startedScheduleJob.RunningJob);
                }
                StopSchedule();
            }
            bool exitFlag = false;
            int syncErrorCode = 0;
            string tmpFolderName = null;
            string tmpFolderPath = null;
            String configFilePathCpy = null;
            String configFilePathOrig = null;

            try
            {
                tmpFolderName = "tmp_" + DateTime.Now.Ticks;
                // These paths use the configFolderPath field. If it is null, Path.Combine throws
                // into the catch, configFilePathCpy stays null, and File.Exists(null) below
                // returns false.
                tmpFolderPath = Path.Combine(this.configFolderPath, tmpFolderName);
                configFilePathCpy = Path.Combine(this.configFolderPath, GetConfigCpyFilename());
                configFilePathOrig = Path.Combine(this.configFolderPath, GetConfigFilename());
                GarsaLioGlobal.CreateLocalFolder(tmpFolderPath);                
                GarsaLioGlobal.WriteAppLogMessage("Created tmp folder " + tmpFolderPath, false);
                File.Copy(configFilePathOrig, configFilePathCpy, true);

                StringBuilder stdOut = null;
                // Without stored logon data the impersonated start is skipped, exitFlag stays
                // false, and the plain Process fallback below runs.
                String passInf3 =  GarsaLioGlobal.Inf3(RunAsUser ?? Environment.UserName);
                if (String.IsNullOrEmpty(passInf3))
                {
                    GarsaLioGlobal.WriteAppLogMessage("Cannot find logon password for user " 
                            + RunAsUser + "!" , true);
                }
                else
                {
                    // The command line is GarsaLioRunner.exe "<PairKey>" "<RunAsUser>"
                    // tmp_<ticks>. The folder name is left unquoted because it contains only
                    // "tmp_" and digits.
                    syncErrorCode = AAImpersonate1.AACreateProcessAsUser("GarsaLioRunner.exe " + QuoteArgument(this.PairKey) + " " + QuoteArgument(this.RunAsUser) +
                                  " " + tmpFolderName, this.RunAsUser,
                                   this.RunAsDomain,
                                  GarsaLioGlobal.Inf3(this.RunAsUser), out stdOut);
                    // Any return value other than 1 skips the fallback and becomes the reported
                    // exit code. A return of exactly 1 leads into the fallback below.
                    if (syncErrorCode != 1)
                    {
                        exitFlag = true;
                    }
                }

                if (!exitFlag)
                {
                    if (stdOut != null)
                        GarsaLioGlobal.WriteAppLogMessage(stdOut.ToString(),false);
                    GarsaLioGlobal.WriteAppLogMessage("Unable to start ASyncRunner as user " 
                        + this.RunAsUser
                         + " sync " + this.PairKey + " will run as " + Environment.UserName, true);
 
                    // when all of this fails
                    Process aaRunner = new Process();
                    aaRunner.StartInfo.UseShellExecute = false;
                    aaRunner.StartInfo.RedirectStandardOutput = false;
                    aaRunner.StartInfo.RedirectStandardError = false;
                    aaRunner.StartInfo.CreateNoWindow = true;
                    aaRunner.StartInfo.FileName = "GarsaLioRunner.exe";
                    aaRunner.StartInfo.Arguments = QuoteArgument(this.PairKey) + " " + QuoteArgument(this.RunAsUser) + " "
                                     + tmpFolderName;
                    aaRunner.Start();
                    aaRunner.WaitForExit(60 * 24 * 60 * 1000 * 2); // at most 2 days
                    // If the runner is still running when the wait ends, reading ExitCode throws
                    // into the catch, and syncErrorCode keeps its earlier value.
                    syncErrorCode = aaRunner.ExitCode;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                GarsaLioGlobal.WriteAppLogMessage("Unable to start ASyncRunner: " + ex.Message, true);
            }

            if (File.Exists(configFilePathCpy))
            {
                File.Delete(configFilePathCpy);
            }
            // The runner's code is wrapped without an ArgVector. The second argument of the event
            // args is 1.
            SyncResult syncResult = new SyncResult(null, syncErrorCode);
            GarsaLioGlobal.WriteAppLogMessage("GarsaLioRunner finished, exit code: " + syncErrorCode, true);
            if (this.SynchronizationFinished != null)
                this.SynchronizationFinished(this, new SynchronizationFinishedEventArgs(syncResult, 1, null));
           
            return;
        }



        public void StopSchedule()
        {
            if (startedScheduleJob != null)
            {
                // The started job is stopped, disposed and released, so StartSchedule can create a
                // new one.
                startedScheduleJob.Stop();
                startedScheduleJob.Dispose();
                startedScheduleJob = null;
            }
        }

        public void ClearMessageBoard()
        {
            this.messageBoard = null;
        }

        /// <summary>
        /// Outside the GUI this and IsNotRunningInGUI both return false, so the two are not
        /// opposites there.
        /// </summary>
        public bool IsRunningInGUI()
        {
            if (!GarsaLioGlobal.ISGuiApp())
                return false;
            return !(syncWrapper == null);
        }

        public bool IsNotRunningInGUI()
        {
            if (!GarsaLioGlobal.ISGuiApp())
                return false;
            return (syncWrapper == null);
        }
        
        private DateTime _bckgdLogModTime = DateTime.MinValue;
        
        /// <summary>
        /// For a background run seen from the GUI, each log modification more than 1 second after
        /// the last one seen raises _guiLogCount. The first poll, starting from MinValue, always
        /// counts. It returns true while the displayed count lags behind, and AddToMessageBoard
        /// raises the same counter for in-process runs.
        /// </summary>
        public bool NeedsDisplay()
        {
            if (IsNotRunningInGUI())
            {
                String lp = this.LastLogPath;
                if (String.IsNullOrEmpty(lp)) 
                    return false;
                if (File.Exists(lp))
                {
                    DateTime currLogModTime = File.GetLastWriteTime(lp);
                    TimeSpan timeSpan = currLogModTime.Subtract(_bckgdLogModTime);
                    
                    if (timeSpan.TotalSeconds > 1)
                    {
                        _guiLogCount++;
                    }
                    _bckgdLogModTime = currLogModTime;
                }
            }
            return _displayedLogCount < _guiLogCount;
        }
        
        /// <summary>
        /// Marks everything counted so far as shown, so NeedsDisplay returns false until new output
        /// arrives.
        /// </summary>
        public void DidDisplay()
        {
            _displayedLogCount = _guiLogCount;
        }

        /// <summary>
        /// _logCount counts lines written to the log file, and _flushedLogCount records that count
        /// at the last flush.
        /// </summary>
        private long _logCount;
        private long _guiLogCount;
        private long _displayedLogCount;
        private long _flushedLogCount;
        
        public bool NeedsLogFlush()
        {
              return (_flushedLogCount < _logCount);
        }

        /// <summary>
        /// Flush errors are ignored, yet the counts are still marked as flushed.
        /// </summary>
        public void FlushLog()
        {
            if (this.logWriter == null)
                return;
            try
            {
                logWriter.Flush();
            }
            catch { }
            _flushedLogCount = _logCount;
        }

        [XmlIgnore]
        private TextWriter logWriter;
        
        /// <summary>
        /// Opens the log for appending under the static lock, clearing a read-only attribute first.
        /// Any failure, including a null LastLogPath, is only traced and leaves logWriter null.
        /// </summary>
        public void OpenLogfile()
        {
            lock (logLock)
            {
                try
                {
                    if (this.logWriter == null)
                    {
                        if (File.Exists(LastLogPath))
                        {
                            FileAttributes attsBefore = File.GetAttributes(LastLogPath);
                            bool readOnly = ((File.GetAttributes(LastLogPath) & FileAttributes.ReadOnly)
                                                == FileAttributes.ReadOnly);
                            if (readOnly)
                            {
                                File.SetAttributes(LastLogPath, attsBefore & ~FileAttributes.ReadOnly);
                            }
                        }

                        logWriter = File.AppendText(LastLogPath);
                    }
                }
                catch (Exception)
                {
                    Trace.WriteLine("Log open failed: " + LastLogPath);
                }
            }
        }

        /// <summary>
        /// WMessage is preferred over Message, and an empty text is only marked handled. Debug
        /// messages go to the debug log only. Other messages go to the log file unless the logging
        /// level is None. Outside the GUI processing stops there. Dialog-level messages from
        /// modules other than Sync are not shown, and everything else is appended to the message
        /// board.
        /// </summary>
        public void OnMessageReceived(WrapperBase.RbtpMessageReceivedEventArgs e)
        {
            if (e == null)
                return;
            // use the internally wrapped string if that is there
            string message = e.WMessage;
            if (message == null)
                message = e.Message;
            if (String.IsNullOrEmpty(message))
            {
                e.Handled = true;
                return;
            }
            // Both sides are compared as long values of the native log-level enum.
            long severity = (long)e.LogSeverity;
            long debugCode = (long)ApiStructureBase.RbcLogLevel.Debug;
            long aaDialogCode = (long)ApiStructureBase.RbcLogLevel.AADialog;
            if (severity == debugCode)
            {
                e.Handled = true;
                try
                {
                    GarsaLioGlobal.AddToDebugLog(message);
                }
                catch (Exception)
                {
                    Trace.WriteLine("Log write failed: " + LastLogPath);
                }
                return;
            }
            if (LoggingLevel != AALoggingLevel.None)
            {
                try
                {
                    if (this.logWriter == null)
                    {
                        OpenLogfile();
                    }
                    // When OpenLogfile failed, logWriter is still null. The resulting exception is
                    // caught and only traced.
                    logWriter.WriteLine(message);
                    _logCount++;
                }
                catch (Exception)
                {
                    Trace.WriteLine("Log write failed: " + LastLogPath);
                }
            }

            // no console output for now. can be added if needed.

            if (!GarsaLioGlobal.ISGuiApp())
            {
                e.Handled = true;
                return;
            }
            if ((severity == aaDialogCode)
                && (e.LogModule != ApiStructureBase.RbcLogModule.Sync))
            {
                e.Handled = true;
                return;
            }
            AddToMessageBoard(message);
            e.Handled = true;
            return;


        }

        /// <summary>
        /// Same file path as OnMessageReceived, but without the debug, GUI or board handling. Empty
        /// messages and the None level write nothing.
        /// </summary>
        public void AddToLog(String message)
        {
            if (String.IsNullOrEmpty(message))
                return;
            if (this.loggingLevel == AALoggingLevel.None)
                return;
            try
            {
                if (this.logWriter == null)
                {
                    OpenLogfile();
                }
                this.logWriter.WriteLine(message);
                _logCount++;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("AddToLog failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Once the board exceeds 100000 characters it is emptied completely before the new text is
        /// added, followed by a forced collection. Messages are joined without separators, and each
        /// call raises _guiLogCount.
        /// </summary>
        public void AddToMessageBoard(String msg)
        {
            if (String.IsNullOrEmpty(msg))
                return;

            if (messageBoard != null && messageBoard.Length > 100000)
            {
                // keep memory footprint small
                ClearMessageBoard();
                GC.Collect();
            }
            try
            {
                this.messageBoard += msg;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("AddToMessageBoard failed: " + ex.Message);
            }
            _guiLogCount++;
        }

        /// <summary>
        /// For a background run seen from the GUI, the board is rebuilt from the log file. The
        /// first non-empty lines up to the one containing "Encoding:" form the header, and the rest
        /// is cut to its last 100000 characters behind a "&lt;snip&gt;" line. A 250000-character
        /// rest keeps only its last 100000. A file with no such line ends up entirely in the
        /// header. Otherwise the in-memory board is returned.
        /// </summary>
        public string ReadMessageBoard()
        {
            if (IsNotRunningInGUI())
            {
                String logFile = LastLogPath;
                if (String.IsNullOrEmpty(logFile))
                    return String.Empty;
                if (File.Exists(logFile))
                {
                    TextReader sr = null;
                    try
                    {
                        sr = File.OpenText(logFile);
                    }
                    catch { }
                    if (sr == null)
                    {
                        // When the log cannot be opened, the text shown is the config name
                        // followed by the SyncRunningInBackground resource text.
                        return this.SyncConfigName + Resources.SyncRunningInBackground;
                    }
                    try
                    {
                        String header = "";
                        String line;
                        while (!header.Contains("Encoding:"))
                        {
                            if (sr.Peek() < 0)
                                break;
                            line = sr.ReadLine();
                            if (line.Length >= 1)
                            {
                                header += line + Environment.NewLine;
                            }
                        }
                        String txt = sr.ReadToEnd();
                        if (txt.Length > 100000)
                        {
                            header += Environment.NewLine + "<snip>" + Environment.NewLine;
                            txt = txt.Substring(txt.Length - 100000, 100000);
                        }
                        this.messageBoard = header + txt;
                    }
                    catch
                    { }
                    // The reader is closed after the read attempt, whether or not parsing threw.
                    sr.Close();
                }
            }
            return this.messageBoard;
        }



    }
}
