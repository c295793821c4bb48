/*
 * Operation codes stored as int and passed to native rbtp.dll calls such as new_rbc_arg_vector, so
 * each member's number must stay fixed.
 */
namespace GarsaLio.GalvoNix
{
    /// <summary>
    /// The values are explicit and skip 33, 34 and 36; renumbering would change what native code
    /// receives.
    /// </summary>
    public enum OperationCode : int
    {
        /// <summary>
        /// StartedScheduleJob passes this value when it builds its wake-timer argument vector.
        /// </summary>
        NotSpecified = 0,
        MoveFile = 1,
        CopyFile = 2,
        LinkFile = 3,
        DeleteFile = 4,
        SetGroup = 5, //  gid
        SetOwner = 6, //  uid
        NewFile = 7,
        TransferRTL = 8,
        TransferLTR = 9,
        TransferRTR = 10,
        ChangeName = 11,
        CompressFile = 12,
        UncompressFile = 13,
        ArchiveFile = 14,
        SingleArchiveFile = 15,
        UnarchiveFile = 16,
        ListDirectory = 17,
        CD = 18,
        LCD = 19,
        PWD = 20,
        RemoteTest = 21,
        SetPermissions = 22,
        GetSize = 23,
        TransferRTLRestart = 24,
        TransferLTRRestart = 25,
        MoveFileToTrash = 26,
        AvailSpace = 27,
        SyncLTR = 28,
        SyncRTL = 29,
        SyncRTR = 30,
        SyncLTL = 31,
        ResolveLink = 32,
        ChangeAttributes = 35,
        Retrieve = 37
    };
}
