using System;
using System.Text;
using System.IO;
using Alphaleonis.Win32.Vss;

namespace GarsaLio.GalvoNix
{
    /// <summary>
    /// All snapshot state is static, so every caller shares a single snapshot until DisposeVss
    /// resets it.
    /// </summary>
    public class VSSCopy
    {
        static IVssImplementation oVSSImpl = null;
        static IVssBackupComponents oVSS = null;

        static Guid gSnapshot = Guid.Empty;
        static Guid gSnapshotSet = Guid.Empty;
        static VssSnapshotProperties oProps = null;
        static string snapshotDriveName = null;
        static string snapshotOfDrive = null;

        /// <summary>
        /// Get a shadow copy path for a given file path.
        /// </summary>
        /// <param name="origFilePath">Original Filename</param>
        /// <param name="newFilePath">Reference to hold the resulting filename</param>
        /// <param name="error">Reference to hold the resulting error message</param>
        /// <returns>Bool result indicating success/failure for the attempt</returns>
        public static bool GetShadowCopyPathFor(string origFilePath, ref string newFilePath, ref string error)
        {
            bool retval = false;
            string drive = null;

            drive = System.IO.Path.GetPathRoot(origFilePath);
            if (drive == null)
                return retval;
            if (string.IsNullOrEmpty(drive))
                return retval;

            try
            {
                // Failures are swallowed here. Success is judged only by whether snapshotDriveName
                // was set.
                initVSS(drive, ref error);
            }
            catch { }

            // Only files on the snapshotted drive have a shadow copy path.
            if (snapshotDriveName == null || !drive.Equals(snapshotOfDrive, StringComparison.OrdinalIgnoreCase))
                return retval;

            newFilePath = origFilePath.Replace(drive, snapshotDriveName + @"\");
            retval = true;
            return retval;
        }

        /// <summary>
        /// Setup and Create a ShadowCopy of a Drive.
        /// </summary>
        /// <param name="drivename">Drive to Shadow Copy</param>
        private static void initVSS(string drivename, ref string error)
        {
            StringBuilder errormsg = new StringBuilder();
            if (oVSSImpl == null)
            {
                oVSSImpl = VssUtils.LoadImplementation();
                GC.KeepAlive(oVSSImpl);
            }
            // Only the first call builds a snapshot. Later calls, whatever the drive, keep the
            // existing one until DisposeVss clears oVSS.
            if (oVSS == null)
            {
                try
                {
                    oVSS = oVSSImpl.CreateVssBackupComponents();

                    oVSS.InitializeForBackup(null);

                    oVSS.SetBackupState(false, true, VssBackupType.Full, false);

                    // Gather writer metadata
                    IVssAsync oAsync = oVSS.GatherWriterMetadata();
                    // Each Wait blocks until its step finishes. The set is started only after
                    // metadata is gathered, and it is snapshotted only after PrepareForBackup.
                    oAsync.Wait();

                    // Start shadow-copy set
                    gSnapshotSet = oVSS.StartSnapshotSet();

                    // Add the drive to the shadow-copy set.
                    gSnapshot = oVSS.AddToSnapshotSet(drivename, Guid.Empty);

                    //Prepare for backup and do snapshots
                    oAsync = oVSS.PrepareForBackup();
                    oAsync.Wait();

                    oAsync = oVSS.DoSnapshotSet();
                    oAsync.Wait();

                    // Retrieve the shadow-copy properties for 'drivename'
                    oProps = oVSS.GetSnapshotProperties(gSnapshot);

                    // contains the snapshot device path used for backing up original data
                    snapshotDriveName = oProps.SnapshotDeviceObject;
                    snapshotOfDrive = drivename;


                }
                catch (Exception e)
                {
                    errormsg.AppendFormat("initVSS({0} Failed:{1}", drivename, e.Message);
                    return;
                }
                finally
                {
                    // The return inside catch still runs this block. An empty device path means no
                    // snapshot, so the backup is aborted and the state is reset so the next call
                    // can retry.
                    if (String.IsNullOrEmpty(snapshotDriveName))
                    {
                        System.Diagnostics.Trace.WriteLine("VSS Cleanup");
                        try
                        {
                            if (oVSS != null)
                                oVSS.AbortBackup();
                        }
                        finally
                        {
                            DisposeVss();
                        }
                    }
                    // error is overwritten only when a message was built.
                    if (errormsg.Length > 0)
                        error = errormsg.ToString();
                }
            }
        }
        /// <summary>
        /// This does nothing when no snapshot exists. Otherwise it clears every static field, so
        /// the next initVSS creates a new snapshot.
        /// </summary>
        public static void DisposeVss()
        {
            if (oVSS != null)
            {
                oVSS.Dispose();
                snapshotDriveName = null;
                snapshotOfDrive = null;
                gSnapshotSet = Guid.Empty;
                gSnapshot = Guid.Empty;
                oProps = null;
                oVSS = null;
            }
        }
    }
}
