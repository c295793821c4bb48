/*
 * Lists folders on a local path or on a remote FTP or SFTP host through native rbc, rbp and rbww
 * calls, and can create a remote folder. Callers first fill the public _tmp fields, then
 * getArgVector turns them into native site data and an argument vector that later calls reuse.
 * InitRemoteHome loads the home folder and, if asked, the root folder on the caller's thread.
 * EnumFolders instead runs one listing on a BackgroundWorker whose DoWork holds waitMutex, copies
 * the native entries into managed lists and hands them to EnumFoldersFinished on completion.
 * Native error buffers are freed on success and kept in the inherited errorBuffer wrapper on
 * failure.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.ComponentModel;
using System.Collections.Generic;


namespace GarsaLio.GalvoNix
{
    public class RemoteBrowsing : WrapperBase
    {
        private const int undef = -2;
        /// <summary>
        /// Passed unchanged into the native argument vector built by getArgVector.
        /// </summary>
        public ulong _tmpHashKey;
        public Protocol _tmpProtocol;
        public string _tmpHost;
		public UInt16 _tmpPort;
        public string _tmpUser;
        public string _tmpPass;
        /// <summary>
        /// Passed as an int to the native site data; only getArgVector reads it, so changes after
        /// that call have no effect on the existing vector.
        /// </summary>
        public ApiStructureBase.RbcSSLModeType _tmpSSLMode = ApiStructureBase.RbcSSLModeType.Auto;
        /// <summary>
        /// Passed as is to the native site data, so -1 reaches the library when the caller never
        /// sets it.
        /// </summary>
        public int _tmpUsePassive = -1;
        /// <summary>
        /// Path for the next load. A null value is replaced by AADefines.AATargetRootFolderName.
        /// DoWork rewrites it in place by trimming trailing slashes and, for local paths, turning
        /// slashes into backslashes, so after a run it holds the normalized form.
        /// </summary>
        public string rawPathToLoad;
        public string displayPath;
        /// <summary>
        /// Filled from the site data's home folder by InitRemoteHome only while it is null or
        /// empty, so a value set by the caller wins.
        /// </summary>
        public string remoteHomeDir;

        /// <summary>
        /// Native site data and argument vector pointers created by getArgVector; args is what
        /// DoWork passes to the load calls.
        /// </summary>
        private IntPtr site = IntPtr.Zero;
        private IntPtr args = IntPtr.Zero;

        private bool _isRetrieveMode;

        /// <summary>
        /// Created on the first EnumFolders call and held by DoWork for the whole of one load, so
        /// two workers cannot run a listing at the same time.
        /// </summary>
        private Mutex waitMutex;

        // To use the RemoteBrowsing class with multiple threads, created a Mutex object and acquire/release mutex.
	    public RemoteBrowsing(bool isRetrieveMode)
        {
            // No native structure is made here; getArgVector builds them on first use.
            _isRetrieveMode = isRetrieveMode;
        }

        /// <summary>
        /// A null host is the local case; InitRemoteHome and DoWork use the same test to pick rbp_
        /// calls for remote hosts and rbww_ calls for local ones.
        /// </summary>
        public bool  isLocal()
        {
            
            return (_tmpHost == null);
        }

		private void ProcessDebugMessage(Object sender, RbtpMessageReceivedEventArgs e)
		{
			GarsaLioGlobal.AddToDebugLog(e.Message);
		}

        /// <summary>
        /// Returns the native status, where nonzero means success, and passes out the home path and
        /// the raw native listings. The home folder is loaded only for a remote host, so for a
        /// local target status stays 0 there and the buffer is kept in errorBuffer. With
        /// browseEntireHost false it returns right after setting actualHomePath; otherwise it may
        /// also load rawPathToLoad into rootFolderContents.
        /// </summary>
        public int InitRemoteHome(bool browseEntireHost, ref string actualHomePath, ref IntPtr homeFolderContents, ref IntPtr rootFolderContents)
        {
            IntPtr tmpFolder = IntPtr.Zero;
            IntPtr tmpHomeFolder = IntPtr.Zero;
            IntPtr tmpArgVector = IntPtr.Zero;
            int status = 0;
            IntPtr tmpErrorBuffer;

            // Reuses the existing args pointer once an argument vector exists, so connection
            // fields changed later are not picked up.
            if (this.ArgVector == null)
            {
                tmpArgVector = getArgVector();

            }
            else
            {
                tmpArgVector = args;
            }
            tmpErrorBuffer = new_rbc_error_buffer(0);

            if (_tmpHost != null)
            {
                // get remote home folder

                try
                {
                    // An empty path asks the remote side for its starting folder, whose listing
                    // becomes homeFolderContents only when status is positive.
                    status = rbp_load_dir(tmpArgVector, tmpErrorBuffer, ref tmpHomeFolder, "", 0);
                    if (status > 0)
                    {
                        homeFolderContents = tmpHomeFolder;

                    }
                }
                    catch (Exception ex)
                {
                    // An exception counts as failure, so the error buffer below goes to
                    // errorBuffer instead of being freed.
                    status = 0;
                    System.Console.WriteLine("HOME FOLDER LOAD failed:" + ex.Message);
                }
            }
            if (status == 0)
            {
                errorBuffer = new ErrorBuffer(tmpErrorBuffer);
            }
            else
            {
                free_rbc_error_buffer(ref tmpErrorBuffer);
            }

            // Refreshes the managed copies of the site data so the HomeFolder read below reflects
            // what the load just reported.
            rbpSiteData.CleanUpStructure();
            rbpSiteData.RBCSiteData.CleanUpStructure();
            rbpSiteData.RBCSiteData.CommonSiteData.CleanUpStructure();


            // on some ftp sites, the root folder is different from
            // the home folder.  This may effect retrieving the subfolders
            // for "Add Folder" and "Browse" buttons, so we need to get
            // the contents of the root folder and home folders in case we
            // need to choose them from the Common Folders list.
            if (String.IsNullOrEmpty(remoteHomeDir))
            {
                remoteHomeDir = rbpSiteData.RBCSiteData.CommonSiteData.HomeFolder;
            }
            // actualHomePath is always set, even when browseEntireHost is false and the method
            // returns next.
            actualHomePath = remoteHomeDir;

            if (!browseEntireHost)
            {
                return status;
            }
            if ((rawPathToLoad == null) && (!String.IsNullOrEmpty(AADefines.AATargetRootFolderName)))
            {
                rawPathToLoad = AADefines.AATargetRootFolderName;  // usually "/"
            }
            // The root is loaded only when it differs from the home path: with home "/home/user"
            // and the default "/", both listings are fetched; with home "/" the second load is
            // skipped and rootFolderContents keeps its old value.
            if (rawPathToLoad != null && !(rawPathToLoad.Equals(actualHomePath)))
            {
                // A fresh buffer is needed because the first one was freed or handed to
                // errorBuffer above.
                tmpErrorBuffer = new_rbc_error_buffer(0);
                if (tmpErrorBuffer == IntPtr.Zero)
                {
                    throw new System.Exception("No error buffer created");
                }

                try
                {
                    if (_tmpHost != null)
                    {
                        status = rbp_load_dir(tmpArgVector, tmpErrorBuffer, ref tmpFolder, rawPathToLoad, 0);

                    }
                    else
                    {
                        status = rbww_load_dir_data(tmpArgVector, tmpErrorBuffer, ref tmpFolder, IntPtr.Zero, rawPathToLoad, (int)ApiStructureBase.RbcLoadDirMode.DirLoadNamesOnly);
                    }
                    rootFolderContents = tmpFolder;

                }
                catch (Exception ex)
                {
                    status = 0;
                    System.Console.WriteLine("Browsing failed:" + ex.Message);
                }
                if (status == 0)
                {
                    errorBuffer = new ErrorBuffer(tmpErrorBuffer);
                }
                else
                {
                    free_rbc_error_buffer(ref tmpErrorBuffer);
                }
            }  

            return status;
        }

        /// <summary>
        /// Builds native site data from the _tmp fields and the loaded global proxy and firewall
        /// settings, then an argument vector for directory listing that refers to that site. It
        /// stores both pointers and their wrappers in rbpSiteData and argVector, and returns the
        /// vector pointer.
        /// </summary>
        IntPtr getArgVector()
        {
            GlobalSettings gs = GlobalSettings.LoadSettings(null);
            Protocol prot = _tmpProtocol;
            ushort tmpPort = _tmpPort;
            // With no remote encoding set, code page 0 and an empty body name are passed.
            int tmpEncoding = _remoteEncoding != null ? _remoteEncoding.CodePage : 0;
            string tmpEncodingBodyName = _remoteEncoding != null ? _remoteEncoding.BodyName : "";
            // Any protocol other than FTP is sent as SFTP, so only these two reach the native
            // layer.
            if (prot != Protocol.FTP)
            {
                prot = Protocol.SFTP;
            }
            site =
                new_rbp_site_data_w(_tmpHost,
                (int)prot, tmpPort, _tmpUser,
                _tmpPass, null, _tmpUsePassive,
                (int)_tmpSSLMode, (int)gs.FirewallType,
                gs.ProxyServer,
                gs.ProxyUser, gs.ProxyPassword, gs.ProxyPort);
                
            rbpSiteData = new RBPSiteData(site);
            int tmpLogLevel = 8;
            int tmpLogModules = 0;
            // Log level and module values switch from 8 and 0 to 1 and 119 only when a debug log
            // exists.
            if (GarsaLioGlobal.HasDebugLog())
            {
                tmpLogLevel = 1;
                tmpLogModules = 119;
            }
            args =
                    new_rbc_arg_vector_v3_w(OperationCode.ListDirectory,
                    tmpLogLevel,
                    tmpLogModules,
                    0, "", tmpEncodingBodyName,
                    null, null, null, null, null, null,
                    null, IntPtr.Zero, null, null,
                    _tmpHashKey, 0, site,
                    IntPtr.Zero, tmpEncoding,
                    0,
                    0, 0, 0, 0, 0, 0, gs.UseShadowCopyService);

            // Log attributes are set both on this argument vector and on IntPtr.Zero, matching the
            // same debug-log choice.
            if (GarsaLioGlobal.HasDebugLog())
            {
                rbc_set_log_attributes(args, ApiStructureBase.RbcLogModule.All, ApiStructureBase.RbcLogSeverity.Debug);
                rbc_set_log_attributes(IntPtr.Zero, ApiStructureBase.RbcLogModule.All, ApiStructureBase.RbcLogSeverity.Debug);
            }
            else
            {
                rbc_set_log_attributes(args, ApiStructureBase.RbcLogModule.None, ApiStructureBase.RbcLogSeverity.None);
                rbc_set_log_attributes(IntPtr.Zero, ApiStructureBase.RbcLogModule.None, ApiStructureBase.RbcLogSeverity.None);
            }
            argVector = new ArgVector(args);
            return args;
        }

        private System.ComponentModel.BackgroundWorker enumFolderWorker;
        /// <summary>
        /// Returns at once after starting the worker; the result arrives later through
        /// EnumFoldersFinished. If an earlier worker is still running, the calling thread blocks,
        /// checking once a second, until DoWork clears enumFolderWorker.
        /// </summary>
        public void EnumFolders()
        {
            
            // can only execute one thread at a time
            if (waitMutex == null)
            {
                waitMutex = new Mutex();
            }
            while (enumFolderWorker != null) // wait until other running thread is closed
            {
                Thread.Sleep(1000);
            }

            enumFolderWorker = new BackgroundWorker();
            enumFolderWorker.WorkerReportsProgress = false;
            // Cancellation support lets AbortEnumFolder stop the DoWork loop through
            // CancellationPending.
            enumFolderWorker.WorkerSupportsCancellation = true;
            enumFolderWorker.DoWork += new DoWorkEventHandler(enumFolderWorker_DoWork);
            enumFolderWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(enumFolderWorker_RunWorkerCompleted);
            enumFolderWorker.RunWorkerAsync();
            
        }

        /// <summary>
        /// Asks the worker to stop and also cancels the running native operation through the
        /// argument vector, since CancelAsync alone is only seen between loop passes. It then
        /// sleeps two seconds so the blocking native call can return.
        /// </summary>
        public void AbortEnumFolder()
        {
            // The worker clears the field when it ends, so it is read once.
            BackgroundWorker worker = enumFolderWorker;
            if (worker != null)
            {
                if (worker.IsBusy)
                {
                    worker.CancelAsync();
                }
                rbp_cancel_batch_op(this.ArgVector.WrappedStructurePointer);
                Thread.Sleep(2000);
            }
        }

        public event EnumFoldersFinishedEventHandler EnumFoldersFinished;

        /// <summary>
        /// Uses this.ArgVector, so InitRemoteHome or EnumFolders must have built the argument
        /// vector first. Returns true on nonzero status; on failure the native error stays in
        /// errorBuffer for the caller.
        /// </summary>
        public bool CreateFolder(string fullPath)
        {
            IntPtr tmpErrorBuffer;
            int status = 0;

            tmpErrorBuffer = new_rbc_error_buffer(0);
            if (tmpErrorBuffer == IntPtr.Zero)
            {
                throw new System.Exception("No error buffer created");
            }
            status = rbp_newfile(this.ArgVector.WrappedStructurePointer,
                tmpErrorBuffer,
                fullPath, ApiStructureBase.RbcFileType.Directory, IntPtr.Zero);
            if (status == 0)
            {
                errorBuffer = new ErrorBuffer(tmpErrorBuffer);
                return false;
            }
            free_rbc_error_buffer(ref tmpErrorBuffer);
            return true;
        }


        private void OnEnumFoldersFinished(EnumFoldersFinishedEventArgs e)
        {
            if (EnumFoldersFinished != null)
                EnumFoldersFinished(this, e);
        }



        /// <summary>
        /// Loops until cancellation is requested or a result is set, trying waitMutex for 10 ms
        /// each pass; when the lock is not free the loop just tries again. One successful pass
        /// loads, copies and sorts a listing, sets e.Result and releases the mutex, which ends the
        /// loop.
        /// </summary>
        void enumFolderWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
           
            while ((!worker.CancellationPending))
            {
                if (e.Result != null)
                {
                    break;
                }
                if (waitMutex.WaitOne(10, false))
                {
                    
                    bool parseSucceeded = false;
                    List<object> dirLines = new List<object>();
                    List<object> allLines = new List<object>();
                    IntPtr folderContents = IntPtr.Zero;
                    ApiStructureBase.RbcFileInfo[] parsedFiles = null;
                    IntPtr tmpErrorBuffer;
                    if ((rawPathToLoad == null) && (!String.IsNullOrEmpty(AADefines.AATargetRootFolderName)))
                    {
                        rawPathToLoad = AADefines.AATargetRootFolderName;  // usually "/"
                    }
                    int length = rawPathToLoad.Length;
                    // Trailing slashes are trimmed only past two characters, so "/" is kept while
                    // "/home/user/" becomes "/home/user".
                    if (length > 2)
                    {
                        rawPathToLoad = rawPathToLoad.TrimEnd('/');
                    }
                    if (this.ArgVector == null)
                    {
                        getArgVector();

                    }
                    tmpErrorBuffer = new_rbc_error_buffer(0);

                    if (tmpErrorBuffer == IntPtr.Zero)
                    {
                        throw new System.Exception("No error buffer created");
                    }

                    try
                    {
                        int status = 0;

                        if (_tmpHost != null)
                        {

                            status = rbp_load_dir(args, tmpErrorBuffer, ref folderContents, rawPathToLoad, 0);


                        }
                        else
                        {
                            // Local paths use backslashes: "C:/Data/" becomes "C:/Data" above and
                            // "C:\Data" here.
                            rawPathToLoad = rawPathToLoad.Replace('/', '\\');
                            rawPathToLoad = rawPathToLoad.TrimEnd('\\');
                            status = rbww_load_dir_data(args, tmpErrorBuffer, ref folderContents, IntPtr.Zero, rawPathToLoad, (int)ApiStructureBase.RbcLoadDirMode.DirLoadNamesOnly);
                        }

                        // Any nonzero status marks success even if no entries are copied, so a
                        // listing with 0 lines, or with 32,768 or more, still ends as a success
                        // with empty lists.
                        if (status != 0)
                        {
                            parseSucceeded = true;
                            if (folderContents != IntPtr.Zero)
                            {
                                ApiStructureBase.RbcParsedDirBuffer parsedDirBuffer = (ApiStructureBase.RbcParsedDirBuffer)
                                    Marshal.PtrToStructure(folderContents, typeof(ApiStructureBase.RbcParsedDirBuffer));

                                // max folders allowed: 32,768
                                if (parsedDirBuffer.rbc_number_of_lines > 0
                                    && parsedDirBuffer.rbc_number_of_lines < 32768)
                                {
                                    parsedFiles = new ApiStructureBase.RbcFileInfo[parsedDirBuffer.rbc_number_of_lines];

                                    // Entries lie back to back from rbc_line_bufs; entry i starts
                                    // i * structSize bytes in, so with a 40-byte struct entry 3
                                    // starts at byte 120.
                                    long outBuf = parsedDirBuffer.rbc_line_bufs.ToInt64();
                                    int structSize = Marshal.SizeOf(typeof(ApiStructureBase.RbcFileInfo));
                                    for (int i = 0; i < parsedDirBuffer.rbc_number_of_lines; i++)
                                    {
                                        IntPtr lineBufPtr = new IntPtr(outBuf + i * structSize);
                                        parsedFiles[i] = (ApiStructureBase.RbcFileInfo)Marshal.PtrToStructure(
                                            lineBufPtr, typeof(ApiStructureBase.RbcFileInfo));
                                    }
                                }

                            }
                            // The native listing is freed right after copying, so only the managed
                            // parsedFiles copies are used from here on.
                            if (folderContents != IntPtr.Zero)
                            {
                                free_rbc_parsed_dir_buffer(ref folderContents);
                            }
                        }
                     


                    }
                    catch (Exception ex)
                    {
                        // A listing that could not be read is a failed one.
                        parseSucceeded = false;
                        if (folderContents != IntPtr.Zero)
                        {
                            free_rbc_parsed_dir_buffer(ref folderContents);
                        }
                        System.Console.WriteLine("Browsing failed:" + ex.Message);
                    }
                    if (parsedFiles != null)
                    {
                        if (!worker.CancellationPending)
                        {
                            if (parseSucceeded == true)
                            {

                                foreach (ApiStructureBase.RbcFileInfo fi in parsedFiles)
                                {


                                    // allLines keeps every entry including "." and ".."; dirLines
                                    // keeps only directories other than those two.
                                    allLines.Add(fi);
                                    if (!(fi.rbc_file_name == "." || fi.rbc_file_name == ".."))
                                    {
                                        if (fi.rbc_filetype == ApiStructureBase.RbcFileType.Directory)
                                        {
                                            dirLines.Add(fi);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (!worker.CancellationPending)
                    {
                        if (parseSucceeded == true)
                        {
                            // On success the error buffer is freed; on failure it is moved into
                            // errorBuffer and its code and message become a
                            // RemoteCommunicationException inside the result.
                            free_rbc_error_buffer(ref tmpErrorBuffer);
                            e.Result = new EnumFoldersFinishedEventArgs(this.rawPathToLoad, dirLines, allLines);
                        }
                        else if (!parseSucceeded)
                        {
                            errorBuffer = new ErrorBuffer(tmpErrorBuffer);
                            e.Result = new EnumFoldersFinishedEventArgs(this.rawPathToLoad, new RemoteCommunicationException(this.ErrorBuffer.ErrorCode,
                                    this.ErrorBuffer.ErrorMessage));
                        }
                    }
                    else
                    {
                        // cancelling
                        free_rbc_error_buffer(ref tmpErrorBuffer);

                    }


                    waitMutex.ReleaseMutex();

                }
            }

            // Clearing enumFolderWorker here lets a waiting EnumFolders start a new worker, which
            // can happen before RunWorkerCompleted runs for this one.
            e.Cancel = worker.CancellationPending;
            enumFolderWorker = null;
        }

        void enumFolderWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Reading e.Result on a cancelled run throws InvalidOperationException, so the event
            // fires only for runs that were not cancelled.
            if (!e.Cancelled)
                OnEnumFoldersFinished((EnumFoldersFinishedEventArgs)e.Result);
        }
    }
}
