/*
 * Mirrors a native engine's enums and data blocks for interop marshalling. The enums cover action
 * status, file types, directory-load modes, logging, message kinds, protocols, progress display,
 * transfer policy and SSL mode. The classes and structs use sequential layout, so their field
 * order is their memory order. Most blocks open with _magick and close with __magick, and they
 * hold addresses of other memory as raw IntPtr fields, while RbcArgVector also embeds
 * RbcSyncOptions by value. Text crosses either as ANSI (LPStr, or ByValTStr under CharSet.Ansi) or
 * as UTF-16 (LPWStr), by pointer or in fixed inline buffers. There are no methods, so a change
 * must keep the type, size and order of each field.
 */
using System;
using System.Runtime.InteropServices;

namespace GarsaLio.GalvoNix
{
    /// <summary>
    /// Holds only nested types and no fields or methods, so it carries no state. Because it is
    /// public and not sealed, a derived class can name these types without the ApiStructureBase
    /// prefix.
    /// </summary>
    public class ApiStructureBase
    {
        #region Enums

        /// <summary>
        /// StopAction is 0, and a newly constructed RbcArgVector starts with all fields at zero, so
        /// rbc_status_flag holds StopAction until a caller stores RunAction.
        /// </summary>
        public enum RbcActionStatus
        {
            StopAction = 0,	/* clear out/disconnect files befor e return from operation */
            RunAction  = 1		/* continue current operation	    */
        };

        /// <summary>
        /// Numbering starts at 1, so 0 has no name: a default RbcFileInfo reports rbc_filetype as
        /// 0, not RegularFile. A C# enum field accepts any int, so a code outside 1 to 13 read from
        /// native memory arrives as a bare number rather than failing.
        /// </summary>
        public enum RbcFileType
        {
            RegularFile       = 1,
            Directory         = 2,
            SymbolicLink      = 3,
            BlockSpecial      = 4,
            CharacterSpecial  = 5,
            SocketSpecial     = 6,
            PipeSpecial       = 7,
            WhiteOutSpecial   = 8,
            DoorSpecial       = 9,
            HiddenDirSpecial  = 10,
            NetworkSpecial    = 11,
            SharedMemorySpecial = 12,
            OtherSpecial      = 13
        };

        /// <summary>
        /// Each member is a separate bit, so they combine with |, e.g. Resolve | Checksum | Inode =
        /// 0x7. The enum has no [Flags] attribute, so ToString on such a combination prints "7"
        /// instead of the member names.
        /// </summary>
        public enum RbcLoadDirMode
        {
            Resolve =      0x00000001,	/* Resolve file info		   */
            Checksum =     0x00000002,	/* Create checksums		   */
            Inode =        0x00000004,	/* Create inode info		   */
            AllData =      0x00000008,	/* Create inode and list info	   */
            DirLoadNamesOnly = 0x00000010
        };

        /// <summary>
        /// Named bits run from 0x1 to 0x8, yet All is 0x7F, the low seven bits, so it also sets
        /// 0x10, 0x20 and 0x40, which have no member. A test such as (mask &amp; RbcLogModule.Sync)
        /// != 0 is true for All, and None, being 0, passes no such test.
        /// </summary>
        public enum RbcLogModule
        {
            None          = 0x00000000,
            Login         = 0x00000001,
            Setup         = 0x00000002,
            OP            = 0x00000004,
            Sync          = 0x00000008,

            All           = 0x0000007F
        };


        /// <summary>
        /// One bit per severity, so a mask can select several at once: Warning | Error gives 0xC,
        /// and None (0) selects none.
        /// </summary>
        public enum RbcLogSeverity
        {
            None    = 0x00000000,
            Debug   = 0x00000001,
            Info    = 0x00000002,
            Warning = 0x00000004,
            Error   = 0x00000008
        };

        /// <summary>
        /// The levels the engine marks a message with; Debug matches RbcLogSeverity.Debug, and
        /// AADialog marks a message meant for the user's dialog.
        /// </summary>
        public enum RbcLogLevel
        {
            Debug    = 0x00000001,
            /// <summary>
            /// 0x10 lies above every RbcLogSeverity bit, the highest of which is 0x08, so this
            /// value can share a mask with those bits without overlapping any of them.
            /// </summary>
            AADialog = 0x00000010
        };

        /// <summary>
        /// Each named value is a distinct bit, so several message kinds fit in one mask, e.g.
        /// CommandOut | CommandReturn = 0x3; None is 0.
        /// </summary>
        public enum RbcMessageType
        {
            None         =   0x00000000,
            CommandOut   =   0x00000001,
            CommandReturn =  0x00000002,
            GeneralInfo =    0x00000004,
            ServiceInfo =    0x00000008,
        };

        /// <summary>
        /// Only 2 and 8 are named and there is no zero member, so the default value of this type is
        /// 0, which matches neither protocol.
        /// </summary>
        public enum RbcProtocolType
        {
            ProtocolFTP    = 2,
            ProtocolSFTP   = 8,
        };

        /// <summary>
        /// Values run 0 to 4 in sequence rather than as bits, so a display type is compared with ==
        /// and not tested with masks; None is the zero default.
        /// </summary>
        public enum RbcProgressDisplayType
        {
            None         = 0,
            MesgOnly    = 1,
            MesgPercent = 2,
            TransferSingle     = 3,
            TransferMutiple    = 4,
        };

        public enum RbcRtrPolicy
        {
            TryDirectAuto = 0,   	/* Default policy: To direct is to have good network conditions*/
                                    //  but also for network that can only do direct transfer
            TryDirectAlways =1, 	/* Always try to direct transfer(for watching network )        */
            TryDirectNever = 2 	/* Always try indirect transfer   */
        };

        public enum RbcRtrRecoveryPolicy
        {
            TryIndirectAlways = 0,/* Default retransfer policy */
            TryIndirectAsk = 1,   /* Always ask user for retransfer */
            TryIndirectNever = 2 /* NEVER be Between SOURCE and DESTINATION*/
        };

        /// <summary>
        /// Starts at 1, so the zero that a new RbcArgVector holds in rbc_rtr_transfer_type matches
        /// neither TypeDirect nor TypeIndirect until it is set.
        /// </summary>
        public enum RbcRtrType
        {
            TypeDirect = 1,
            TypeIndirect = 2
        };

        /// <summary>
        /// A plain sequence from 0 to 3 rather than bits; None is 0 and so is the default of any
        /// field of this type.
        /// </summary>
        public enum RbcSSLModeType
        {
            None =   0,
            Auto =	 1,
            Explicit = 2,
            Implicit = 3
        };

        #endregion



        #region Structures
        /// <summary>
        /// Sequential layout makes the marshalled block follow declaration order, and every field
        /// counts, private ones included. Adding, removing, moving or retyping any field shifts the
        /// offset of each field after it. Being a class, an instance passed as a P/Invoke argument
        /// goes to native code by reference, as a pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class RbcArgVector
        {		  	/* base structure for RBC data exchange   */
            /// <summary>
            /// Together with __magick at the end this brackets the block. Of the 14 layouts
            /// declared here, 11 follow the same pattern, so new fields belong between the two.
            /// </summary>
            public UInt64  	                    _magick;


            /* OPERATION-FLAGS */
            public RbcActionStatus      rbc_status_flag;		/* TRUE: stop current operation    */
            /// <summary>
            /// An IntPtr is marshalled as the bare address; nothing here reads or frees what it
            /// points to, so whoever stores an address must keep that memory valid for as long as
            /// native code uses it.
            /// </summary>
            public IntPtr               rbc_status_flagptr;		/* TRUE: stop current operation    */

            /* WS-FILE(S) */
            [MarshalAs(UnmanagedType.LPWStr)]
            public string               rbww_sync_name;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string               rbww_encoding_name;

            /* DATABASE-PATH-FILE */
            [MarshalAs(UnmanagedType.LPWStr)]
            public string               rbww_db_path;

            /* SOURCE(S) */
            [MarshalAs(UnmanagedType.LPWStr)]
            public string               rbww_src_path;

            /* TARGET(S) */
            [MarshalAs(UnmanagedType.LPWStr)]
            public string               rbww_target_path;

            /* LOG-PATH-FILE */
            [MarshalAs(UnmanagedType.LPWStr)]
            public string               rbww_log_path;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string               rbww_tmp_dir_name;

            public OperationCode        rbc_opcode;
            /// <summary>
            /// The source path exists twice: rbww_src_path as a UTF-16 pointer and this one as an
            /// ANSI pointer. Characters outside the current ANSI code page can only be carried by
            /// the wide field, and a null string goes across as a null pointer.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string               rbc_src_path;
            [MarshalAs(UnmanagedType.LPStr)]
            public string               rbc_target_path;
            /// <summary>
            /// C# long is always 64 bits, so this field takes 8 bytes on every platform, unlike the
            /// IntPtr after it, which is 4 bytes in a 32-bit process.
            /// </summary>
            public long                 rbc_num_files;
            public IntPtr               rbc_files;
            public int                  rbc_log_level;
            public int                  rbc_log_modules;
            public int                  rbc_need_init;

            /* SOURCE PROPERTIES */
            public int                  rbc_remote_encoding;
            [MarshalAs(UnmanagedType.LPStr)]
            public string               rbc_encoding_name;
            [MarshalAs(UnmanagedType.LPStr)]
            public string          	rbc_remote_error_file;
            [MarshalAs(UnmanagedType.LPStr)]
            public string          	rbc_local_error_file;
            public int                  rbc_uses_compress;
            [MarshalAs(UnmanagedType.LPStr)]
            public string               rbc_encrypt_key;
            /// <summary>
            /// 140 bytes are laid out inline here, not a pointer, so changing SizeConst moves every
            /// later field by the difference.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 140)]
            public Byte[]           rbc_crypt_context;
            /// <summary>
            /// Without an access modifier these two fields are private, but sequential layout still
            /// marshals them. They keep two pointer-sized slots between rbc_crypt_context and
            /// rbc_is_recursive and cannot be dropped without shifting the rest.
            /// </summary>
            IntPtr                  rbf_ssl_data_conn;
            IntPtr                  rbc_sync_period_name;
            public int	            rbc_is_recursive;	/* Follow Folders recursively		      */
            public int		        rbc_maintain_symbolic_links; /* Preserved symbolic links	      */
            public int		        rbc_should_report_progress; /* set to true by TCL GUI	      */
            public int	       	 	rbc_perm_changed_mask;	/* Octal change for unmasked bits     */
            public int	       	 	rbc_new_permissions;	/* If perm_changed_mask, use instead  */
            public int            	rbc_max_error_count;
            public int	            rbc_num_retries;	/* Retries after connection failures  */
            public int		        rbc_is_new_empty;	/* Assume new target in DB is Empty   */
            /// <summary>
            /// Enum-typed fields marshal as their underlying int, 4 bytes each, so these three take
            /// the same space as the int flags above them.
            /// </summary>
            public RbcRtrType           rbc_rtr_transfer_type;
            public RbcRtrPolicy         rbc_rtr_transfer_policy;
            public RbcRtrRecoveryPolicy rbc_rtr_transfer_recovery_policy;

            /* OPERATION OPTIONS*/
            public	int			        rbp_checksum_policy;	/* CheckSum Evaluation Policy	      */
            /// <summary>
            /// RbcSyncOptions is a layout class, and marked as Struct it is embedded here by value:
            /// 3 pointers and 12 ints, which comes to 24 + 48 = 72 bytes in a 64-bit process. Any
            /// field added to RbcSyncOptions therefore moves rbc_sync_id and everything after it.
            /// </summary>
            [MarshalAs(UnmanagedType.Struct)]
            public RbcSyncOptions       rbp_sync_options;
            /* OUTPUT FILE */
            [MarshalAs(UnmanagedType.LPStr)]
            public string               rbc_sync_id;
            public  IntPtr              rbc_arguments_buf;

            public  Int64               rbc_user_data;
            public  int                 rbww_shadow_copy_enabled;
            [MarshalAs(UnmanagedType.LPWStr)]
            public  string              rbww_local_op_cache_dir;

            /// <summary>
            /// volatile only orders reads and writes of these fields by managed threads; it adds no
            /// bytes and does not change where the fields sit in the marshalled block.
            /// </summary>
            public volatile IntPtr	rbp_control_site;
            public volatile IntPtr	rbp_target_site;
            public  long        	rbc_op_start;
            public volatile IntPtr	rbc_progress_info;
            public volatile int         is_progress_info_inherited;
            public IntPtr               rbc_progress_reader;
            public IntPtr               rbc_log_fp;
            public volatile int         is_log_fp_inherited;
            public volatile int         is_scheduled_sync;
            public volatile int         p1_run_result;
            public volatile int         p2_run_result;
            public Int64                rbe_last_p2_run_no;
            public Int64                rbe_last_p2_run_time;
            public Int64                rbe_sync_run_no;
            public IntPtr	        rbp_name_hash_list;
            public UInt64               __magick;
        };

        /// <summary>
        /// Unlike most blocks here it has no magick pair, so it is just three string pointers and
        /// an int. rbc_orig_file_size is a signed 32-bit int, so it holds at most 2,147,483,647.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class RbcNameMapping {
            [MarshalAs(UnmanagedType.LPStr)]
            public string       rbc_archived_name;
            [MarshalAs(UnmanagedType.LPStr)]
            public string       rbc_file_name;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string       rbww_file_name;
            public int         rbc_orig_file_size;
        };

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class RbcNameMappings {
	  /* set to RBB_NAME_MAPPINGS_MAGICK */
            public UInt64		    _magick;
            /// <summary>
            /// Six UInt64 values, 48 bytes, are stored inline rather than behind a pointer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public UInt64[]               db_hash_array;
            public UInt64		    rbc_number_of_mappings;/* Total number of entries	   */
            public UInt64		    rbc_time_stamp;    /* Count for unused files       */
            /// <summary>
            /// Private yet still marshalled, so this pointer keeps its slot between rbc_time_stamp
            /// and _unused.
            /// </summary>
            private IntPtr 		    rbc_mappings_array;
             /// <summary>
             /// Occupies 8 bytes of the layout; removing it would move __magick.
             /// </summary>
             public UInt64                      _unused;
            public UInt64                      __magick;
        };

        /// <summary>
        /// Bracketed by the magick pair, with the name in both ANSI and UTF-16. In a 64-bit process
        /// with default packing, the int rbp_parent_dir_hash is followed by 4 bytes of padding
        /// before the first string pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class RbcPathExclusionData {
            public UInt64 _magick;
            public int rbp_parent_dir_hash;
            [MarshalAs(UnmanagedType.LPStr)]
            public string rbc_file_name;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string rbww_file_name;
            public UInt64 __magick;
            }

        /// <summary>
        /// Has no magick pair and is embedded by value in RbcArgVector.rbp_sync_options, so its
        /// field list is part of RbcArgVector's layout too. The three exclusion fields are raw
        /// addresses that the marshaler passes without reading.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class RbcSyncOptions {
            public IntPtr rbp_paths_to_exclude;
            public IntPtr rbp_names_to_exclude;
            public IntPtr rbp_extensions_to_exclude;
            public int rbp_exclude_binary_files;
            public int rbp_exclude_dot_files;
            public int rbp_use_scheduled_sync;
            public int rbp_is_preview_sync;
            public int rbp_sync_check_destination;
            public int rbp_sync_mirror_mode;
            public int rbp_sync_archives_filenames;
            public int rbp_sync_encrypt_contents;
            public int rbp_sync_schedule_day;
            public int rbp_sync_schedule_hour;
            public int rbp_sync_schedule_minute;
            public int rbc_sync_flag;
        };

        /// <summary>
        /// With CharSet.Ansi each ByValTStr is an inline run of one-byte characters, so the block
        /// is 4 + 2048 + 2048 + 1024 = 5124 bytes. Each buffer holds one character fewer than its
        /// SizeConst because of the terminating null, and a longer managed string is cut short when
        /// marshalled.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class RbcKrmReturn {
          public int  krm_status_code;
          [MarshalAs(UnmanagedType.ByValTStr, SizeConst=2048)]
          public string krm_username_w;
          [MarshalAs(UnmanagedType.ByValTStr, SizeConst=2048)]
          public string krm_license_w;
          [MarshalAs(UnmanagedType.ByValTStr, SizeConst=1024)]
          public string krm_status_text;
        };

        /// <summary>
        /// seconds is a 64-bit long on all platforms, and timer_handles is 8 inline bytes, not a
        /// pointer. The block therefore changes size between 32-bit and 64-bit processes only
        /// through its pointer fields: 48 bytes versus 64.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class RbwwTimerArgs {
            public UInt64		        _magick;
            public IntPtr		       	args;
            public IntPtr		        error_buf;
            public long			        seconds;
            [MarshalAs(UnmanagedType.LPStr)]
            public string               timer_name;
            public IntPtr               timer_thread;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Byte[]           timer_handles;	/* 8 is for max number of itmer   */
            public UInt64                   __magick;
        };


        /// <summary>
        /// Carries one error in several forms: a wide message, an ANSI message, a remote error text
        /// and an argument, each as a pointer, followed by three ints. A new instance has null
        /// strings, which marshal as null pointers, and zero in rbc_error_code, rbc_is_fatal_error
        /// and rbc_error_count.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class RBCErrorBufferWS
        {
        	       /* object magick */
	            public UInt64              _magick;

	           /* EXTENDED CHARACTER DATA */
	           [MarshalAs(UnmanagedType.LPWStr)]
	           public string          rbww_error_message;
	           [MarshalAs(UnmanagedType.LPStr)]
	           public string          rbc_error_message;
	           [MarshalAs(UnmanagedType.LPStr)]
	           public string          rbc_remote_error;
	           [MarshalAs(UnmanagedType.LPStr)]
	           public string          rbc_error_arg;

	          /* ERROR DATA */
	          public int                 rbc_error_code;
	          public int                 rbc_is_fatal_error;
	          public int                 rbc_error_count;

	          /* OBJECT MAGICK */
	          public UInt64              __magick;
        };

        /// <summary>
        /// Refers to other memory only by address: rbc and the three handle arrays are IntPtr
        /// values, so no nested structure is marshalled along with this block.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class RBPSiteDataWS
        {
            /* object magick */
            public UInt64          _magick;

            /* EXTENDED CHARACTER DATA		*/
            public IntPtr          rbc;		/* (RbcArgVector *) save connection */
            public int             rbp_handle_policy;
            public IntPtr          rbt_handles;		/* array of telnet handles */
            public IntPtr          rbs_handles;		/* array of sshell handles */
            public IntPtr          rbf_handles;		/* array of ftp handles    */
            public int             sftp_status;
            public int             ssh_status;
            public int             ftp_status;

            /* DATA CALCULATED VALUES */
            public volatile int      rbp_max_persistent_handles;
            public volatile int      rbp_max_handles;
            public volatile int      rbp_op_count;
            public volatile int      rbp_has_data_loaded;

            /* OBJECT MAGICK */
            public UInt64        __magick;
        }


        /// <summary>
        /// Almost every text field here is an LPStr, so each costs one pointer in the block however
        /// long its text is. The ints between the strings keep their declared positions, so
        /// inserting a string shifts every int after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class RBCSiteDataWS
        {
            /* object magick */
            public UInt64  _magick;

            /* EXTENDED CHARACTER DATA		*/

            /* CROSS-LINKAGES of STRUCTURES */
            public IntPtr csd;
            public IntPtr unp;

            /* UNIX-TYPE FLAGS  */
            public int   rbu_has_mac_ls;
            public int   rbu_remote_os_type;

            /* UNIX-TYPE: FUNCTION DATA */
            [MarshalAs(UnmanagedType.LPStr)]
            public string    rbu_remote_shell_path;
            [MarshalAs(UnmanagedType.LPStr)]
            public string    rbu_remote_shell_options;
            [MarshalAs(UnmanagedType.LPStr)]
            public string    rbu_remote_uuencode_path;
            [MarshalAs(UnmanagedType.LPStr)]
            public string rbu_remote_uudecode_path;
            public int          rbu_remote_cp_type;
            [MarshalAs(UnmanagedType.LPStr)]
            public string rbu_remote_tar_path;
            [MarshalAs(UnmanagedType.LPStr)]
            public string rbu_remote_ls_path;
            [MarshalAs(UnmanagedType.LPStr)]
            public string rbu_remote_chgrp_path;
            [MarshalAs(UnmanagedType.LPStr)]
            public string rbu_remote_chown_path;
            [MarshalAs(UnmanagedType.LPStr)]
            public string rbu_remote_chmod_path;
            [MarshalAs(UnmanagedType.LPStr)]
            public string rbu_remote_df_command;
            [MarshalAs(UnmanagedType.LPStr)]
            public string rbu_remote_df_type_flag;
            [MarshalAs(UnmanagedType.LPStr)]
            public string rbu_remote_shell_search_path;
            [MarshalAs(UnmanagedType.LPStr)]
            public string rbu_remote_su_passwd;
            [MarshalAs(UnmanagedType.LPStr)]
            public string rbu_remote_su_user_name;
            [MarshalAs(UnmanagedType.LPStr)]
            public string rbu_remote_archiver_path;
            [MarshalAs(UnmanagedType.LPStr)]
            public string rbu_remote_unarchiver_path;
            public int   rbu_remote_archiver_type;
            [MarshalAs(UnmanagedType.LPStr)]
            public string rbu_remote_archive_flags;
            [MarshalAs(UnmanagedType.LPStr)]
            public string rbu_remote_unarchive_flags;
            [MarshalAs(UnmanagedType.LPStr)]
            public string rbu_remote_compress_path;
            [MarshalAs(UnmanagedType.LPStr)]
            public string rbu_remote_uncompress_path;
            [MarshalAs(UnmanagedType.LPStr)]
            public string rbu_remote_ls_flags;
            [MarshalAs(UnmanagedType.LPStr)]
            public string rbu_remote_shell_init_seq;
            public int   rbu_has_ls_T;
            public int   rbu_remove_cache_dir;

            /* COMMUNICATIONS MODE TYPES */
            public int          rbf_ssl_mode;

            /* OPERATION OPTIONS (FTP: for LIST command) */
            public int	        rbf_list_command;
            public int	        rbf_list_type;		/* LocalFileList used for non-ASCII*/
            public int	        rbf_line_ending;
            public int		    rbf_is_passive;
            public int		    rbf_ftp_transfer_mode;
            [MarshalAs(UnmanagedType.LPStr)]
            public string		rbf_ftp_account_name;
            public int          rbf_encrypt_data_conn;

            /* SSH OPTIONS */		/* OUTPUTS */
            public int          rbs_ssh_client;
            public int          rbs_ssh_proxy_host_port;
            public int          rbs_use_ssh_proxy;
            public int          rbs_has_sftp_a_flag;
            public int		    rbe_sync_list_protocol;
            public int		    rbe_sync_transfer_protocol;

            /* TRANSFER OPTIONS */
            public int                  rbs_upload_preserves_mod_date;

            /* SCP OPTIONS */
            public int          rbs_ssh_mode;
            public int          rbs_remote_transfer_tool_type;
            [MarshalAs(UnmanagedType.LPStr)]
            public string rbs_remote_transfer_tool_path;
            [MarshalAs(UnmanagedType.LPStr)]
            public string		rbs_ssh_proxy_host;
            [MarshalAs(UnmanagedType.LPStr)]
            public string		rbs_ssh_proxy_user;
            [MarshalAs(UnmanagedType.LPStr)]
            public string           rbs_ssh_proxy_pass;
            [MarshalAs(UnmanagedType.LPStr)]
            public string		rbs_scp_pass;
            [MarshalAs(UnmanagedType.LPStr)]
            public string		rbs_scp_passphrase;
            [MarshalAs(UnmanagedType.LPStr)]
            public string          rbs_known_host_file;

            public UInt64              __magick;
        }


        /// <summary>
        /// Mixes ints, ANSI string pointers and two IntPtr addresses, rbg and rvc, which are passed
        /// without being read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class RBCCommonSiteDataWS
        {
              /* object magick */
            public UInt64       _magick;

             /* COMMUNICATIONS TYPES */
             public int      rbc_persistent_conn_timeout;

             /* GENERAL INFORMATION */
             public int  rbc_is_anonymous;
             public int  rbc_is_root;
             public int  rbc_remote_host_port;
             public int  rbc_remote_path_separator;

             /* EXTENDED CHARACTER DATA		*/
             [MarshalAs(UnmanagedType.LPStr)]
             public string    rbc_remote_host_name;
             [MarshalAs(UnmanagedType.LPStr)]
             public string    rbc_remote_user_name;
             [MarshalAs(UnmanagedType.LPStr)]
             public string    rbc_remote_password;
             [MarshalAs(UnmanagedType.LPStr)]
             public string    rbc_local_archive_flags;
             [MarshalAs(UnmanagedType.LPStr)]
             public string    rbc_local_unarchive_flags;
             [MarshalAs(UnmanagedType.LPStr)]
             public string   rbc_site_id;

             public Protocol rbc_remote_protocol;

             /* PATH TO LOCAL TOOLS */
             [MarshalAs(UnmanagedType.LPStr)]
             public string rbc_local_compress_path;
             [MarshalAs(UnmanagedType.LPStr)]
             public string rbc_local_uncompress_path;
             [MarshalAs(UnmanagedType.LPStr)]
             public string rbc_local_ssh_path;
             [MarshalAs(UnmanagedType.LPStr)]
             public string rbc_local_transfer_tool_path;
             [MarshalAs(UnmanagedType.LPStr)]
             public string rbc_local_sftp_path;
             [MarshalAs(UnmanagedType.LPStr)]
             public string rbc_local_scp_path;
             [MarshalAs(UnmanagedType.LPStr)]
             public string rbc_local_archiver_path;
             [MarshalAs(UnmanagedType.LPStr)]
             public string rbc_local_unarchiver_path;
             [MarshalAs(UnmanagedType.LPStr)]
             public string rbc_remote_home_path;

             /* CROSS-LINKAGES of STRUCTURES */
             public IntPtr rbg;
             public IntPtr rvc;

             /// <summary>
             /// This int sits between a pointer and the closing UInt64, so with default packing in
             /// a 64-bit process 4 bytes of padding follow it.
             /// </summary>
             public int	 rbc_local_archiver_type;
             public UInt64          __magick;
        }


        /// <summary>
        /// The three constants are compile-time values, not instance fields, so they add nothing to
        /// the layout. The inline text buffers alone take 3 × 4096 + 2 × 32768 + 65536 = 143360
        /// bytes, so the marshalled block exceeds 140 KB.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class RbcProgressInfo
        {
            const int  MAX_PATH_LEN			= 4096;
            const int  MAX_BUF_LEN			= 8192;
            const int  MAX_LONG_BUF			= 32768;
            /* object magick */
            public UInt64 _magick;
            public UInt64       rbc_current_bytes_transferred;
            public UInt64       rbc_total_bytes_transferred;
            public UInt64       rbc_current_file_size;
            public UInt64       rbc_total_transfer_size;
            public UInt64       rbc_current_progress_percent;
            public UInt64       rbc_total_progress_percent;
            public UInt64       rbc_current_transfer_avg;
            public UInt64       rbc_total_transfer_avg;
            public UInt64       rbc_current_ETA;
            public UInt64       rbc_total_ETA;
            public UInt64       rbc_current_transfer_start;/* in seconds */
            public UInt64       rbc_total_transfer_start;/* in seconds */

            public UInt64       rbc_current_time_lapsed;/* in seconds */
            public UInt64       rbc_total_time_lapsed;/* in seconds */
            public UInt64       rbc_last_report_time;/* in seconds */
            public UInt64       rbc_last_read_time;/* in seconds */
            public UInt64       rbc_last_write_time;/* in seconds */
            public UInt64       rbc_total_transfer_ended;/* in seconds */
            public UInt64       rbc_progress_message_count;
            public UInt64           rbc_sync_message_count;

            public volatile IntPtr			rbc_current_handle; /* Add for efficiency */
            public UInt64                       rbc_remote_dir_loads;
            /// <summary>
            /// The progress message and current file name appear both as pointers here and as
            /// inline buffers further down (rbc_progress_message, rbc_current_file_name). Each
            /// pointer form costs one pointer, while each inline form costs a fixed byte count.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string rbc_progress_message_ptr;
            [MarshalAs(UnmanagedType.LPStr)]
            public string rbc_current_file_name_ptr;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string rbww_progress_message_ptr;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string rbc_local_db_file;

             /* PROGRESS buffers: SIZES IN BYTES NOT STRLEN */
            public UInt64  rbww_progress_message_count;
            /// <summary>
            /// The wide progress message: 32768 * 2 = 65536 bytes inline, as the comment above
            /// about sizes in bytes says. It holds UTF-16 text, so it is kept as bytes and read
            /// with Encoding.Unicode; an ANSI string would end at the first zero byte.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_LONG_BUF * 2)]
            public byte[] rbww_progress_message;

            /* SYNCHRONIZATION VALUES */
            public UInt64       rbc_sync_runner_pid;/* Process ID of sync) */
            public UInt64       rbc_tot_matches;
            public UInt64       rbc_tot_src_files;
            public UInt64       rbc_total_file_ops;
            public UInt64       rbc_total_files_renamed;
            public UInt64       rbc_total_files_transferred;
            public UInt64       rbc_total_files_deleted;
            public UInt64       rbc_total_changed_folders;
            public UInt64       rbc_total_src_size;
            public UInt64       rbc_total_dest_loaded_size;
            public UInt64       rbc_total_files_encrypted;
            public UInt64       rbc_total_files_with_error;
            public UInt64       rbc_tot_src_loads;
            public UInt64       rbc_tot_target_loads;
            /// <summary>
            /// An enum field is a 4-byte int, so with default packing 4 bytes of padding follow it
            /// and rbp_system_wake_time starts on an 8-byte boundary.
            /// </summary>
            public RbcProgressDisplayType rbc_display_type;

            /* SCALED TIMER Data Types*/
            public UInt64       rbp_system_wake_time;	/* Assume either Unix 32 or 64 bit wake*/

             /* PROGRESS BAR PATH STRINGS */
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH_LEN)]
            public string rbc_current_file_name;
            /// <summary>
            /// Each MAX_PATH_LEN buffer is 4096 inline bytes of ANSI text, holding at most 4095
            /// characters plus the null; longer text is truncated when marshalled to native memory.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH_LEN)]
            public	string rbc_current_eta_string;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH_LEN)]
            public string rbc_total_eta_string;


            /// <summary>
            /// MAX_LONG_BUF gives 32768 inline bytes per buffer, room for 32767 ANSI characters.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LONG_BUF)]
            public		string rbc_progress_message;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LONG_BUF)]
            public		string rbc_sync_message;
            public UInt64       rbc_progress_name_count;

            /* OBJECT MAGICK */
            public UInt64 __magick;
        };
        #endregion

        /// <summary>
        /// A struct, not a class: assignment copies it, and it is passed to native code by value
        /// unless declared ref or out. default(RbcFileInfo) has null strings, zero numbers and
        /// rbc_filetype 0, which names no RbcFileType.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct RbcFileInfo
        {
            public UInt64  _magick;
            [MarshalAs(UnmanagedType.LPStr)]
            public string rbc_file_name;
            [MarshalAs(UnmanagedType.LPStr)]
            public string rbc_remote_file_name;
            [MarshalAs(UnmanagedType.LPStr)]
            public string rbc_new_file_name;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string rbww_file_name;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string rbww_new_file_name;
            [MarshalAs(UnmanagedType.LPStr)]
            public string rbc_links;
            [MarshalAs(UnmanagedType.LPStr)]
            public string rbc_owner;
            [MarshalAs(UnmanagedType.LPStr)]
            public string rbc_group;
            /// <summary>
            /// Size and the two dates are carried as ANSI text, so arithmetic on them needs parsing
            /// first; rbc_mod_time and rbc_collective_size hold numeric values directly.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string rbc_size;
            [MarshalAs(UnmanagedType.LPStr)]
            public string rbc_creation_date;
            [MarshalAs(UnmanagedType.LPStr)]
            public string rbc_modify_date;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string rbww_link_to;
            [MarshalAs(UnmanagedType.LPStr)]
            public string rbc_link_to;

            public RbcFileType rbc_filetype;	 /* RBC CODE FILE TYPE    	    */
            public int rbc_permissions;
            public int rbc_has_time_of_day;		/* in file operations		    */
            public UInt64 rbc_sum;
            public UInt64 rbc_mod_time;
            public UInt64 rbc_inode;

            [MarshalAs(UnmanagedType.LPStr)]
            public string rbc_link_target_path;
            public int rbc_link_target_perms;
            public RbcFileType rbc_link_target_filetype;
            public UInt64 rbc_collective_size;
            public UInt64 rbc_user_flags;
            public IntPtr rbc_user_data;
            public UInt64 rbc_name_hash;
            public IntPtr rbc_normalize_offsets;
            public UInt64 __magick;
	};
        /// <summary>
        /// Also a struct, so it copies on assignment. rbc_line_bufs and rbc_dir_contents_buf are
        /// raw addresses, and nothing here ties the int counts beside them to those buffers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	    public struct RbcParsedDirBuffer
        {
                /* OBJECT MAGICK */
	   	    public UInt64 _magick;

                /* ADDRESS DIRECTORY  DATA */
	   	    public UInt64 rbc_dir_inode;
	   	    public UInt64 rbc_buf_time_stamp;
            [MarshalAs(UnmanagedType.LPStr)]
            public string rbc_full_path;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string rbww_full_path;

                /* ADDRESS and commonly used DATA */
	   	    public volatile IntPtr rbc_line_bufs;
	   	    public IntPtr rbc_dir_contents_buf;
	   	    public int rbc_number_of_lines;
	   	    public int rbc_number_of_links;
	   	    public int rbc_number_of_folders;
	   	    public int rbc_number_of_files;
	   	    public UInt64 rbc_collective_size;
	   	    public UInt64 rbc_changed_in_run_no;
            /// <summary>
            /// Same six-element, 48-byte inline shape as db_hash_array in RbcNameMappings.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public UInt64[] db_hash_array;
	   	    /// <summary>
	   	    /// This int and unused_1 together fill exactly 8 bytes, so __magick follows them on an
	   	    /// 8-byte boundary with no padding.
	   	    /// </summary>
	   	    public	int rbww_is_win_buffer; /* TRUE if Windows */
	        public int unused_1;

                /* OBJECT MAGICK */
	        public UInt64 __magick;
        }
    }
}
