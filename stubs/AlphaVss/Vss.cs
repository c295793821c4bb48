// Stand-in for the AlphaVSS library (Alphaleonis.Win32.Vss), which wraps Windows' Volume Shadow
// Copy service. Neither is available on this platform: this holds only the members VSSCopy uses,
// and the implementation reports that no shadow copy service is present.
using System;

namespace Alphaleonis.Win32.Vss
{
    public enum VssBackupType
    {
        Full = 1
    }

    public class VssSnapshotProperties
    {
        public string SnapshotDeviceObject { get; set; }
    }

    public interface IVssAsync
    {
        void Wait();
    }

    public interface IVssBackupComponents : IDisposable
    {
        void InitializeForBackup(string bcDocument);
        void SetBackupState(bool selectComponents, bool backupBootableSystemState, VssBackupType backupType, bool partialFileSupport);
        IVssAsync GatherWriterMetadata();
        Guid StartSnapshotSet();
        Guid AddToSnapshotSet(string volumeName, Guid providerId);
        IVssAsync PrepareForBackup();
        IVssAsync DoSnapshotSet();
        VssSnapshotProperties GetSnapshotProperties(Guid snapshotId);
        void AbortBackup();
    }

    public interface IVssImplementation
    {
        IVssBackupComponents CreateVssBackupComponents();
    }

    public static class VssUtils
    {
        public static IVssImplementation LoadImplementation()
        {
            return new NoVssImplementation();
        }

        private class NoVssImplementation : IVssImplementation
        {
            public IVssBackupComponents CreateVssBackupComponents()
            {
                throw new NotSupportedException("No shadow copy service is present on this system.");
            }
        }
    }
}
