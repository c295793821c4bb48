/*
 * Runs one sync job through the native engine. Synchronize builds a site record (only for remote
 * targets), an engine arg vector with the exclusions and log settings, and an error buffer, then
 * starts a BackgroundWorker that calls the engine's sync or retrieve entry point. While the engine
 * runs, a 500 ms timer rewrites the pid file, watches for the abort file and, when progress
 * reporting is on, posts progress through the worker. On completion the retrieve list is freed,
 * the native structures are cleaned up, SynchronizationFinished carries a SyncResult, and the
 * connection is closed. A static callback answers the engine's requests for shadow-copy paths of
 * source files.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace GarsaLio.GalvoNix
{
    /// <summary>
    /// Runs one sync job, or a retrieve from its target, through the engine on a background
    /// worker. Events are raised on the thread that called Synchronize.
    /// </summary>
    public class SyncWrapper : WrapperBase
    {
        /// <summary>
        /// The job whose settings feed the arg vector and whose pid and abort file paths the watch
        /// timer uses; it must be set before Synchronize or HashKey is called.
        /// </summary>
        private SyncConfig config;
        private BackgroundWorker syncWorker;
        /// <summary>
        /// Created on the worker thread and set back to null in DoWork's finally block; WatchRun
        /// checks it under the same lock, so a tick that arrives after the run has ended writes
        /// nothing.
        /// </summary>
        private Timer watchTimer;
        /// <summary>
        /// Native linked list of retrieve items, built in CreateArgVector and freed when the worker
        /// completes; it stays IntPtr.Zero for syncs and for retrieves of everything.
        /// </summary>
        private IntPtr retrieveList = IntPtr.Zero;
        /// <summary>
        /// Not read during the run; it is handed back unchanged in
        /// SynchronizationFinishedEventArgs.
        /// </summary>
        private int isScheduledRun;
        /// <summary>
        /// Refreshed by every MessageReceived; DoWork keeps waiting until 300 ms pass without a
        /// message.
        /// </summary>
        private DateTime lastMessageTime;

        public event EventHandler SynchronizationStarted;
        public event SynchronizationFinishedEventHandler SynchronizationFinished;
        public event ProgressReportedEventHandler ProgressReported;

        /// <summary>
        /// Held for the life of the process: the engine keeps only the function pointer.
        /// </summary>
        private static RBGetShadowCopyPathDelegate shadowCopyCallback = null;
        /// <summary>
        /// Only paths shorter than this are written back, so the path and its terminating null fit
        /// in this many chars: a 4095-char path copies 4096 chars.
        /// </summary>
        private const int ShadowCopyPathChars = 4096;

        public SyncWrapper()
        {
            // Only the first instance registers the callback; later instances share it because the
            // field is static.
            if (shadowCopyCallback == null)
            {
                shadowCopyCallback = new RBGetShadowCopyPathDelegate(GetShadowCopyPath);
                rbc_set_shadow_copy_func(shadowCopyCallback);
            }
        }

        public SyncConfig Config
        {
            get { return config; }
            set { config = value; }
        }

        public override UInt64 HashKey()
        {
            return config.HashKey();
        }

        /// <summary>
        /// Builds the site and the arg vector from the job, then runs the sync (or, with
        /// isRetrieve 1, the retrieve of the dictionary's items) off this thread.
        /// </summary>
        public void Synchronize(int isScheduled, int isRetrieve, Dictionary<string, List<string>> retrieveArgsDict)
        {
            // Read once per run; it decides both whether the worker may report progress and
            // whether WatchRun polls the engine for progress.
            needsProgressReporting = GarsaLioGlobal.NeedsProgressReporting();
            isScheduledRun = isScheduled;
            lastMessageTime = DateTime.UtcNow;
            MessageReceived += delegate { lastMessageTime = DateTime.UtcNow; };
            // An arg vector left over from an earlier call is reused as it is, so the arguments of
            // a later call do not rebuild it.
            if (this.ArgVector == null)
            {
                CreateArgVector(isScheduled, isRetrieve, retrieveArgsDict);
            }
            // Fires on the calling thread before the worker exists.
            if (SynchronizationStarted != null)
            {
                SynchronizationStarted(this, EventArgs.Empty);
            }

            syncWorker = new BackgroundWorker();
            syncWorker.WorkerReportsProgress = needsProgressReporting;
            syncWorker.DoWork += new DoWorkEventHandler(syncWorker_DoWork);
            syncWorker.ProgressChanged += new ProgressChangedEventHandler(syncWorker_ProgressChanged);
            syncWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(syncWorker_RunWorkerCompleted);
            // isRetrieve becomes e.Argument in DoWork, where 1 selects the retrieve entry point
            // and any other value selects the sync.
            syncWorker.RunWorkerAsync(isRetrieve);
        }

        /// <summary>
        /// Stops the engine's run; it ends at the next file or block.
        /// </summary>
        public void Abort()
        {
            // With no arg vector no run has been prepared, so there is nothing to cancel;
            // otherwise the Aborted flag is set before the engine is asked to cancel the batch.
            if (argVector != null)
            {
                argVector.Aborted = true;
                rbp_cancel_batch_op(argVector.WrappedStructurePointer);
            }
        }

        private void CreateArgVector(int isScheduled, int isRetrieve, Dictionary<string, List<string>> retrieveArgsDict)
        {
            GlobalSettings gs = GlobalSettings.LoadSettings(null);
            IntPtr site = IntPtr.Zero;
            if (!config.IsLocalTarget())
            {
                // Any remote protocol other than FTP is passed to the engine as SFTP.
                Protocol prot = (config.RemoteProtocol == Protocol.FTP) ? Protocol.FTP : Protocol.SFTP;
                site = new_rbp_site_data_w(config.TargetHost, (int)prot, config.RemoteHostPort,
                    config.RemoteUser, config.RemotePassword, config.RemoteHome, config.UsePassive,
                    (int)config.SSLMode, (int)gs.FirewallType, gs.ProxyServer, gs.ProxyUser,
                    gs.ProxyPassword, gs.ProxyPort);
                // Local targets leave site as IntPtr.Zero, and that is what the engine receives as
                // its site.
                rbpSiteData = new RBPSiteData(site);
            }

            string sourcePath = config.SourcePath;
            // The operation follows the target kind; a retrieve replaces it below.
            OperationCode op = config.IsLocalTarget() ? OperationCode.SyncLTL : OperationCode.SyncLTR;
            if (isRetrieve == 1)
            {
                // A retrieve copies from the target into the job's retrieve folder; the list
                // holds each parent folder followed by the names in it, and no list means all.
                op = OperationCode.Retrieve;
                sourcePath = config.GetRetrieveFolderPath(true);
                if (retrieveArgsDict != null)
                {
                    foreach (KeyValuePair<string, List<string>> entry in retrieveArgsDict)
                    {
                        // Items go in order, folder first: {"/docs": ["a.txt", "b.txt"]} adds
                        // "/docs", "a.txt", "b.txt".
                        rbww_add_string(ref retrieveList, entry.Key, entry.Key);
                        foreach (string name in entry.Value)
                        {
                            rbww_add_string(ref retrieveList, name, name);
                        }
                    }
                }
            }

            Encoding encoding = config.RemoteCharacterEncoding;
            // For a retrieve, both source slots hold the retrieve folder path; the remote encoding
            // supplies both its BodyName and its CodePage.
            IntPtr args = new_rbc_arg_vector_v3_w(op, (int)config.LoggingLevel, (int)RbcLogModule.All, 1,
                config.SyncConfigName, encoding.BodyName, config.ConfigFolderPath, config.TmpFolderName,
                config.GetCacheDir(), sourcePath, config.TargetPath, sourcePath, config.TargetPath,
                retrieveList, config.PairKey, config.EncryptPassword, HashKey(), config.RunNumber,
                IntPtr.Zero, site, encoding.CodePage, config.IsMirrorMode, config.EncodesFilenames,
                config.EncryptsContents, config.CheckSyncDestination, config.ExcludeDotFiles,
                isScheduled, config.PreviewOnly, gs.UseShadowCopyService);

            foreach (string name in SplitList(config.NamesToExclude))
            {
                rbc_add_to_names_to_exclude(args, name, name);
            }
            foreach (string extension in SplitList(config.ExtensionsToExclude))
            {
                rbc_add_to_extensions_to_exclude(args, extension, extension);
            }
            foreach (string path in SplitList(config.PathsToExclude))
            {
                rbc_add_to_paths_to_exclude(args, path, path);
            }
            // Verbose logs info, warnings and errors, and every other level logs warnings and
            // errors; None then overrides this to no severity at all.
            RbcLogSeverity severity = (config.LoggingLevel == AALoggingLevel.Verbose)
                ? (RbcLogSeverity.Info | RbcLogSeverity.Warning | RbcLogSeverity.Error)
                : (RbcLogSeverity.Warning | RbcLogSeverity.Error);
            rbc_set_log_attributes(args, RbcLogModule.All, (config.LoggingLevel == AALoggingLevel.None) ? RbcLogSeverity.None : severity);
            argVector = new ArgVector(args);
            // A fresh error buffer goes with each new arg vector; SyncResult later reads its
            // contents.
            errorBuffer = new ErrorBuffer(new_rbc_error_buffer(0));
        }

        /// <summary>
        /// Splits on semicolons, commas and line breaks and drops empty pieces, so
        /// "a.tmp,,b.log\r\nc" yields a.tmp, b.log and c; spaces around items are kept, and null or
        /// empty input yields no items.
        /// </summary>
        private static string[] SplitList(string list)
        {
            if (String.IsNullOrEmpty(list))
            {
                return new string[0];
            }
            return list.Split(new char[] { ';', ',', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        void syncWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The pid file is kept fresh while the engine runs, and the abort file stops it.
            watchTimer = new Timer(new TimerCallback(WatchRun), null, 0, 500);
            // The timer has ticked once at time zero and then ticks every 500 ms until the finally
            // block disposes it.
            try
            {
                IntPtr args = argVector.WrappedStructurePointer;
                IntPtr errBuf = errorBuffer.WrappedStructurePointer;
                // The call blocks this worker thread until the engine returns; its int result
                // becomes the exit code.
                e.Result = ((int)e.Argument == 1) ? rbwwe_retrieve_folder(args, errBuf) : rbwwe_sync_folder(args, errBuf);
                // The engine's messages are delivered on other threads when this one has no
                // synchronization context: the run ends once they have all been handed on.
                for (int i = 0; i < 50 && DateTime.UtcNow.Subtract(lastMessageTime).TotalMilliseconds < 300; i++)
                {
                    // At most 50 waits of 100 ms, so the run ends within about 5 s even if
                    // messages keep arriving.
                    Thread.Sleep(100);
                }
            }
            finally
            {
                // The timer is nulled before the lock is taken, so a callback waiting on the lock
                // returns without rewriting the pid file that is deleted next.
                watchTimer.Dispose();
                watchTimer = null;
                lock (this)
                {
                    try
                    {
                        // Any failure to delete the pid file is ignored.
                        File.Delete(config.GetSyncPidFilePath());
                    }
                    catch { }
                }
            }
        }

        private void WatchRun(object state)
        {
            lock (this)
            {
                if (watchTimer == null)
                {
                    return;
                }
                try
                {
                    // The pid file holds this process's id and is rewritten on every tick.
                    File.WriteAllText(config.GetSyncPidFilePath(), Process.GetCurrentProcess().Id.ToString());
                    if (File.Exists(config.GetAbortFilePath()))
                    {
                        // The abort file is deleted before AbortSync so it stops the run only
                        // once.
                        File.Delete(config.GetAbortFilePath());
                        config.AbortSync();
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Sync watch failed: " + ex.Message);
                }
            }
            // Progress polling runs outside the lock and only while the worker is busy.
            if (needsProgressReporting && syncWorker.IsBusy)
            {
                ArgVectorProgressInfo info = argVector.GetProgressInfo();
                if (info != null)
                {
                    // The current file's percent, cast to int, is the worker's percent; the full
                    // details travel in UserState.
                    syncWorker.ReportProgress((int)info.CurrentFilePercent, new SyncProgressInfoEventArgs(
                        info.ProgressMessage, info.SyncMessage, info.CurrentFileName, info.CurrentFilePercent,
                        info.ProgressMessageCount, info.ProgressNameCount, info.SyncMessageCount,
                        info.CurrentFileSize, info.TotalBytesTransferred));
                }
            }
        }

        void syncWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (ProgressReported != null)
            {
                // UserState is the SyncProgressInfoEventArgs built in WatchRun.
                ProgressReported(this, (SyncProgressInfoEventArgs)e.UserState);
            }
        }

        void syncWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (retrieveList != IntPtr.Zero)
            {
                free_rbc_linked_string_buf(ref retrieveList);
            }
            // An exception thrown in DoWork gives exit code -1; otherwise the engine's return
            // value is used.
            int exitCode = (e.Error == null) ? (int)e.Result : -1;
            // The run results are read from the engine's arg vector as it is now.
            argVector.CleanUpStructure();
            errorBuffer.CleanUpStructure();
            SyncResult result = new SyncResult(errorBuffer, exitCode);
            if (SynchronizationFinished != null)
            {
                SynchronizationFinished(this, new SynchronizationFinishedEventArgs(result, isScheduledRun, null));
            }
            // The connection is closed only after the SynchronizationFinished handlers have
            // returned.
            CloseConnection();
        }

        /// <summary>
        /// The engine asks for each source file's shadow copy path; an empty answer reads the
        /// file itself.
        /// </summary>
        private static void GetShadowCopyPath(UInt64 syncID, string wOrigPath, IntPtr wNewPath)
        {
            try
            {
                string newPath = null;
                string error = null;
                if (VSSCopy.GetShadowCopyPathFor(wOrigPath, ref newPath, ref error) && !String.IsNullOrEmpty(newPath)
                    && newPath.Length < ShadowCopyPathChars)
                {
                    // Writes the path and a terminating null into the engine's buffer as UTF-16
                    // chars; if the lookup fails, gives an empty path or is too long, the buffer
                    // is left untouched.
                    char[] chars = (newPath + "\0").ToCharArray();
                    Marshal.Copy(chars, 0, wNewPath, chars.Length);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are traced and swallowed so none escapes into the engine's callback.
                Trace.WriteLine("Shadow copy lookup failed: " + ex.Message);
            }
        }
    }
}
