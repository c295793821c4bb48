/*
 * Wraps the native rbtp.dll engine for managed callers: it declares the P/Invoke entry points and
 * callback delegate types, registers process-wide callbacks for log messages, text translation and
 * a client id, and routes each native message to the matching instance. Native log callbacks fan
 * out under handlerLock to every subscribed instance, and each instance posts the message through
 * the AsyncOperation it captured when constructed, so MessageReceived is raised on the creating
 * thread's synchronization context. CanRun must return a positive value, kept in __r, before
 * ArgVector or ErrorBuffer can be read. Reading ArgVector subscribes the instance, and
 * CloseConnection or Dispose unsubscribes it and releases its site and error buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.ComponentModel;
using System.Collections;
using System.Text;
using System.Threading;
using GarsaLio.GalvoNix;
using Microsoft.Win32;
using System.Diagnostics;

namespace GarsaLio.GalvoNix
{
    /// <summary>
    /// The public fields argVector, errorBuffer and rbpSiteData are set from outside this class and
    /// used here; HashKey is virtual so a subclass decides which sync id's messages it receives,
    /// and IDisposable ends the message subscription.
    /// </summary>
    public class WrapperBase: ApiStructureBase, IDisposable
    {
        // Delegate declarations
        //New info function for win2000
        protected delegate void WInfoFuncDelegate(UInt64 syncID, RbcMessageType messageType, RbcLogModule logModule, RbcLogSeverity logSeverity, [MarshalAs(UnmanagedType.LPWStr)] String message, Int32 messageLength);
        /// <summary>
        /// Same shape as WInfoFuncDelegate except that the message is marshalled as a narrow LPStr
        /// string instead of LPWStr; RbtpInfoMessageCallback is bound to it and registered through
        /// rbc_set_info_func.
        /// </summary>
        protected delegate void InfoFuncDelegate(UInt64 syncID, RbcMessageType messageType, RbcLogModule logModule, RbcLogSeverity logSeverity, [MarshalAs(UnmanagedType.LPStr)] String message, Int32 messageLength);
        /// <summary>
        /// Receives a raw native buffer to fill; CheckClient is bound to it and handed to
        /// rbc_set_win_id_func by CanRun.
        /// </summary>
        protected delegate void RBTPClientDelegate(IntPtr outUniBuf);
        /// <summary>
        /// Shape of a native callback that deletes a path and reports a text error through its ref
        /// string; errorString is marshalled back as LPWStr.
        /// </summary>
        protected delegate bool RBDeleteDirPathDelegate([MarshalAs(UnmanagedType.LPWStr), In] String aWPath, [MarshalAs(UnmanagedType.LPWStr)] ref String errorString);
        /// <summary>
        /// Shape of a callback that gets a sync id and an original path and writes a replacement
        /// path into the native buffer wNewPath.
        /// </summary>
        protected delegate void RBGetShadowCopyPathDelegate(UInt64 syncID, [MarshalAs(UnmanagedType.LPWStr), In] String wOrigPath, IntPtr wNewPath);

        /// <summary>
        /// Registers the narrow-string log callback; the delegate passed in must stay referenced on
        /// the managed side while the engine may call it, which is why it is kept in a static
        /// field.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbc_set_info_func", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void rbc_set_info_func(InfoFuncDelegate func);

        /// <summary>
        /// Registers the wide-string log callback, the counterpart of rbc_set_info_func for UTF-16
        /// messages.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbww_set_info_func", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void rbww_set_info_func(WInfoFuncDelegate func);

        /// <summary>
        /// Shape of the translation callback: srcLen counts characters, wsrc and src are the wide
        /// and narrow inputs, outWcharBuf and outUniBuf the outputs, remoteEncoding a code page
        /// number and isRtl picks the direction, as TranslateFunction reads them.
        /// </summary>
        protected delegate void RbTranslateFunctionDelegate(Int32 srcLen, IntPtr wsrc, IntPtr src, Int32 destLen, IntPtr outWcharBuf, IntPtr outUniBuf, IntPtr userData, Int32 remoteEncoding, Int32 isRtl);

        /// <summary>
        /// Registers TranslateFunction; the constructor does this once per process.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbc_set_win_translate_func", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void rbc_set_win_translate_func(RbTranslateFunctionDelegate func);

        [DllImport("rbtp.dll", EntryPoint = "rbc_set_shadow_copy_func", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void rbc_set_shadow_copy_func(RBGetShadowCopyPathDelegate func);


        /// <summary>
        /// Passes the program folder to the engine; GetRL calls it only when rbtp_app_dir is not
        /// null.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "set_rbtp_app_dir", CallingConvention = CallingConvention.Cdecl)]
        public static extern void set_rbtp_app_dir(
        [MarshalAs(UnmanagedType.LPStr)] 
        String adir
        );

        /// <summary>
        /// The engine's true, as its calls return it.
        /// </summary>
        public const int AASTRUE = 1;

        /// <summary>
        /// The program's folder; GetRL hands it on to the engine when it is set.
        /// </summary>
        public static string rbtp_app_dir = null;

        /// <summary>
        /// Registers a delete-path callback of type RBDeleteDirPathDelegate.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbc_set_delete_path_func", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void rbc_set_delete_path_func(RBDeleteDirPathDelegate func);

        /// <summary>
        /// Registers the client id callback; CanRun installs CheckClient here before calling
        /// rbc_can_run.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbc_set_win_id_func", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void rbc_set_win_id_func(RBTPClientDelegate func);

        /// <summary>
        /// Allocates a native error buffer; GetRL and CanRun wrap the pointer in ErrorBuffer to
        /// read its fields and then dispose it.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "new_rbc_error_buffer", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr /*rbc_error_buffer_ptr*/ new_rbc_error_buffer(Int32 err);

        [DllImport("rbtp.dll", EntryPoint = "rbc_do_id_func", CallingConvention = CallingConvention.Cdecl)]
		protected static extern Int32 rbc_do_id_func(IntPtr /*rbc_error_buffer_ptr*/ error_buf);

        /// <summary>
        /// Both paths are marshalled as narrow LPStr strings.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbc_is_parent_path", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 rbc_is_parent_path(
        [MarshalAs(UnmanagedType.LPStr)] 
        String parent,
        [MarshalAs(UnmanagedType.LPStr)] 
        String child
        ); // return !=0 if parent is truly the parent of child

        /// <summary>
        /// Writes a retrieve definition; sync_key_string_len is passed separately from the string,
        /// so the caller must keep the two in step.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbww_write_retrieve_def", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 rbww_write_retrieve_def(
        IntPtr /*rbc_arg_vector_ptr*/ args,
        IntPtr /*rbc_error_buffer_ptr*/ error_buf,
        [MarshalAs(UnmanagedType.LPStr)] 
        String sync_key_string,
        Int32 sync_key_string_len,
        IntPtr /*rbc_data_buffer_ptr*/ dict_data,
        [MarshalAs(UnmanagedType.LPWStr)] 
        String wndb_path,
        [MarshalAs(UnmanagedType.LPWStr)] 
        String woutput_path
        );

        /// <summary>
        /// Reads a retrieve definition; the ref parameters are outputs that the native call fills
        /// with buffers, a key pointer and two integers.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbww_read_retrieve_def", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 rbww_read_retrieve_def(IntPtr /*rbc_arg_vector_ptr*/ args,
        IntPtr /*rbc_error_buffer_ptr*/ error_buf,
        [MarshalAs(UnmanagedType.LPWStr)] 
        String wdef_input_path,
        [MarshalAs(UnmanagedType.LPWStr)] 
        String wsyncdef_root_path,
        ref IntPtr /*rbc_data_buffer_ptr*/ config_data,
        ref IntPtr /*byte **/ wsyncdef_key,
        ref Int32 def_version,
        ref Int32 host_type);

        /// <summary>
        /// Writes one line to the engine's log for the given arg vector; AddToSyncLog is the
        /// managed entry point and passes format as the whole message.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbww_log", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void rbww_log(IntPtr /*rbc_arg_vector_ptr*/ args,
        Int32 message_type,
        Int32 module,
        Int32 level,
        [MarshalAs(UnmanagedType.LPWStr)] String format);

        /// <summary>
        /// Opens a log file for the engine at the given path and returns a native handle pointer.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbww_logfile_fp", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr rbww_logfile_fp([MarshalAs(UnmanagedType.LPWStr)] String logfilePath);

        [DllImport("rbtp.dll", EntryPoint = "rbww_close_logfile", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void rbww_close_logfile();

        /// <summary>
        /// Takes the address of the caller's pointer variable, so the native call gets the variable
        /// and not just its value.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "free_rbc_error_buffer", CallingConvention = CallingConvention.Cdecl)]
        public static extern void free_rbc_error_buffer(ref IntPtr /*rbc_error_buffer_ptr **/ addressOfPtr);

        /// <summary>
        /// Builds native site data from a narrow site name and a Protocol value.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "new_rbp_site_data", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr /*rbp_site_data_ptr*/ new_rbp_site_data(
        [MarshalAs(UnmanagedType.LPStr)] 
        String siteName, Protocol proto
        );

        /// <summary>
        /// Deletes a folder by wide path; DeleteFolder turns its nonzero result into true.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbww_delete_folder", CallingConvention = CallingConvention.Cdecl)]
        protected static extern Int32 rbww_delete_folder([MarshalAs(UnmanagedType.LPWStr)] String folderPath);

        [DllImport("rbtp.dll", EntryPoint = "rbww_delete_path", CallingConvention = CallingConvention.Cdecl)]
        protected static extern Int32 rbww_delete_path([MarshalAs(UnmanagedType.LPWStr)] String folderPath);

        [DllImport("rbtp.dll", EntryPoint = "rbww_set_name_hash_list", CallingConvention = CallingConvention.Cdecl)]
        protected static extern Int32 rbww_set_name_hash_list(IntPtr /*rbc_arg_vector_ptr*/ args, IntPtr /*rbc_error_buffer_ptr*/ error_buf);

        /// <summary>
        /// Creates a path on the remote site behind handle; created_path is an output pointer that
        /// the native call fills.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbp_create_available_path_with_handle", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 rbp_create_available_path_with_handle(
        IntPtr /*rbc_arg_vector_ptr*/ args,
        IntPtr /*rbp_remote_available_site_data_ptr*/ handle, 
        IntPtr /*rbc_error_buffer_ptr*/ error_buf,
        [MarshalAs(UnmanagedType.LPStr), Out]
        String new_base_path,
        ref IntPtr /* char ** */ created_path);

        /// <summary>
        /// Tests a login with the given credentials and proxy settings; the three leading ref
        /// pointers can be filled or replaced by the native call, and every string goes out as
        /// narrow LPStr.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rba_test_login", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 rba_test_login(
        ref IntPtr /*rbp_site_data_ptr **/ handle_ptr,
        ref IntPtr /*rbc_arg_vector_ptr **/ args_ptr,
        ref IntPtr /*rbc_error_buffer_ptr **/ error_buf_ptr,
        [MarshalAs(UnmanagedType.LPStr), Out]
        String username,
        [MarshalAs(UnmanagedType.LPStr), Out]
        String pass,
        [MarshalAs(UnmanagedType.LPStr), Out]
        String host_name,
        [MarshalAs(UnmanagedType.LPStr), Out]
        String proxy_host,
        [MarshalAs(UnmanagedType.LPStr), Out]
        String proxy_user,
        [MarshalAs(UnmanagedType.LPStr), Out]
        String proxy_pass,
        [MarshalAs(UnmanagedType.LPStr), Out]
        String local_tmp_dir,
        Int32 proxy_type,
        Int32 proxy_port,
        Int32 remote_port,
        Int32 use_passive,
        Int32 use_ssl,
        Int32 remote_protocol,
        Int32 verbose);


        /// <summary>
        /// Builds the main native argument vector; the parameter order and types must match the
        /// native signature exactly, since marshalling is purely positional, and the integer flags
        /// are passed as 0 or 1 values.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "new_rbc_arg_vector_v3_w", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr /* rbc_arg_vector_ptr */ new_rbc_arg_vector_v3_w(
        OperationCode op,
        Int32 log_level,
        Int32 log_modules,
        Int32 need_init,
        [MarshalAs(UnmanagedType.LPWStr), Out]
        String wsync_name,
        [MarshalAs(UnmanagedType.LPWStr), Out]
        String wencoding_name,
        [MarshalAs(UnmanagedType.LPWStr), Out]
        String wdb_path,
        [MarshalAs(UnmanagedType.LPWStr), Out]
        String rbww_tmp_dir_name,
        [MarshalAs(UnmanagedType.LPWStr), Out]
        String wop_cache_path,
        [MarshalAs(UnmanagedType.LPWStr), Out]
        String wsrc_path,
        [MarshalAs(UnmanagedType.LPWStr), Out]
        String wtarget_path,
        [MarshalAs(UnmanagedType.LPStr), Out]
        String src_path,
        [MarshalAs(UnmanagedType.LPStr), Out]
        String target_path,
        IntPtr /*rbc_linked_string_buf_ptr */ argsArray,
        [MarshalAs(UnmanagedType.LPStr), Out]
        String sync_id,
        [MarshalAs(UnmanagedType.LPStr), Out]
        String encrypt_key,
        UInt64 user_data,
        Int64 sync_run_no,
        IntPtr /* rbp_control_site_data_ptr */ control_site,
        IntPtr /* rbp_site_data_ptr */ target_site,
        Int32 remote_encoding,
        Int32 is_mirror_mode,
        Int32 encodes_filenames,
        Int32 encrypts_contents,
        Int32 check_sync_destination,
        Int32 exclude_dot_files,
        Int32 is_scheduled_sync,
        Int32 is_preview_sync,
        Int32 shadow_copy_enabled
        );

        /// <summary>
        /// Looks up the real name of an archived entry in a name-mapping buffer; real_name,
        /// real_w_name and orig_size are outputs.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbe_find_name_mapping_in_buf", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 rbe_find_name_mapping_in_buf(
        IntPtr /*rbc_arg_vector_ptr*/ args,
        IntPtr /*rbc_name_mappings_ptr*/ nmap,
        [MarshalAs(UnmanagedType.LPStr), Out]
        String archived_name,
        ref IntPtr /*char **/ real_name,
        ref IntPtr /*(char16_t ***/ real_w_name,
        ref UInt64 orig_size
        );

        /// <summary>
        /// Loads the name mappings for a local and remote path pair into nmapping, using an open
        /// database handle and its table of contents.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbwwe_get_name_mappings_for_path", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 rbwwe_get_name_mappings_for_path(
        IntPtr /*rbc_arg_vector_ptr*/ rbcArgVector,
        [MarshalAs(UnmanagedType.LPWStr), Out]
        String local_full_path,
        [MarshalAs(UnmanagedType.LPStr), Out]
        String remote_full_path,
        IntPtr /*rbc_data_buffer_ptr*/ toc_data,
        UInt32 ndb_hdnl,
        Int32 version,
        ref IntPtr /*rbc_name_mappings_ptr */ nmapping
        );

        /// <summary>
        /// Creates every missing level of a path on the remote site and returns the result as a
        /// managed bool.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbp_create_recursive_path_with_handle", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool rbp_create_recursive_path_with_handle(IntPtr /*rbc_arg_vector_ptr*/ rbcArgVector, IntPtr /*rbp_remote_available_site_data_ptr*/ handle, IntPtr /*rbc_error_buffer_ptr*/ error_buf,
                [MarshalAs(UnmanagedType.LPStr), Out]
                String path
        );


        /// <summary>
        /// Frees a name-mapping buffer through the address of the caller's pointer.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "free_rbc_name_mappings", CallingConvention = CallingConvention.Cdecl)]
        public static extern void free_rbc_name_mappings(ref IntPtr /*(rbc_name_mappings_ptr)**/ buf);

        [DllImport("rbtp.dll", EntryPoint = "rbww_close_file", CallingConvention = CallingConvention.Cdecl)]
        public static extern void rbww_close_file(UInt32 /*WinHandle*/ fileHandle);

        /// <summary>
        /// Opens a database file; on return hdnl, vers and toc carry the handle, version and table
        /// of contents, and minVersion sets the lowest version the caller accepts.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbww_open_db_file", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool rbww_open_db_file(
        IntPtr /*rbc_arg_vector_ptr*/ rbcArgVector,
        [MarshalAs(UnmanagedType.LPWStr), Out]
        String db_path,
        Int32 needs_write,
        ref UInt32 /*WinHandle*/ hdnl,
        ref Int32 vers,
        ref IntPtr /*rbc_data_buffer_ptr*/ toc,
        Int32 minVersion);

        /// <summary>
        /// Each exclusion call takes the same entry as both a wide and a narrow string, so callers
        /// pass both forms of one value.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbc_add_to_names_to_exclude", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool rbc_add_to_names_to_exclude(IntPtr /*rbc_arg_vector_ptr*/ rbcArgVector,
        [MarshalAs(UnmanagedType.LPWStr), Out]
        String wstr,
        [MarshalAs(UnmanagedType.LPStr), Out]
        String str
        );

        [DllImport("rbtp.dll", EntryPoint = "rbc_add_to_extensions_to_exclude", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool rbc_add_to_extensions_to_exclude(IntPtr /*rbc_arg_vector_ptr*/ rbcArgVector,
        [MarshalAs(UnmanagedType.LPWStr), Out]
        String wstr,
        [MarshalAs(UnmanagedType.LPStr), Out]
        String str
        );
        [DllImport("rbtp.dll", EntryPoint = "rbc_add_to_paths_to_exclude", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool rbc_add_to_paths_to_exclude(IntPtr /*rbc_arg_vector_ptr*/ rbcArgVector,
        [MarshalAs(UnmanagedType.LPWStr), Out]
        String wstr,
        [MarshalAs(UnmanagedType.LPStr), Out]
        String str
        );

        /// <summary>
        /// Returns the data length of a native data buffer as a 64-bit count.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbc_data_buf_data_length", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int64 rbc_data_buf_data_length(IntPtr /* rbc_data_buffer_ptr */ dat);

        [DllImport("rbtp.dll", EntryPoint = "new_rbc_data_buffer", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr /*rbc_data_buffer_ptr*/ new_rbc_data_buffer(Int64 init_size);

        /// <summary>
        /// Decodes base64 input of in_data_len bytes into a buffer returned through out_buf_ret;
        /// the Int32 result comes straight from the native call.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbc_decode_base64", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 rbc_decode_base64(IntPtr /*byte **/ in_data, Int32 in_data_len, ref IntPtr /*byte **/ out_buf_ret);

        [DllImport("rbtp.dll", EntryPoint = "rbc_encode_string_to_base64", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 rbc_encode_string_to_base64(IntPtr
        /* base64_pass_word */ in_data, ref IntPtr /*byte **/ out_buf_ret);

        /// <summary>
        /// Encodes in_data_len bytes as base64 into a buffer returned through out_buf_ret.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbc_encode_base64", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 rbc_encode_base64(IntPtr /*byte **/ in_data, Int32 in_data_len, ref IntPtr
        /* char ** */ out_buf_ret);

        /// <summary>
        /// Reads a wide string value from the config data; config_data is passed by ref so the
        /// native call can move it along the buffer.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbww_read_wstring_config_value", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 rbww_read_wstring_config_value(
        ref IntPtr /*rbc_data_buffer_ptr*/ config_data, 
        [MarshalAs(UnmanagedType.LPWStr)]
        ref StringBuilder wret_val);

        /// <summary>
        /// Reads a config string in both narrow and wide forms through two output pointers.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbww_read_string_config_value", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 rbww_read_string_config_value(
        ref IntPtr /*rbc_data_buffer_ptr*/ config_data, 
        ref IntPtr /* char ** */ ret_val, 
        ref IntPtr /*char16_t ** */ wret_val);

        [DllImport("rbtp.dll", EntryPoint = "rbww_read_b64_string_config_value", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 rbww_read_b64_string_config_value(ref IntPtr /*rbc_data_buffer_ptr*/ config_data, ref IntPtr /* char ** */ ret_val);

        /// <summary>
        /// Appends in_buf_len bytes from in_buf to a native data buffer.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "write_to_rb_data", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 write_to_rb_data(IntPtr /*rbc_data_buffer_ptr*/ dat, IntPtr /*byte **/ in_buf, Int32 in_buf_len, IntPtr /*void **/ ptr);

        [DllImport("rbtp.dll", EntryPoint = "new_rbc_site_data", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr /*rbc_site_data_ptr*/ new_rbc_site_data(
        [MarshalAs(UnmanagedType.LPStr), Out]
        String host_name, Int32 proto);

        [DllImport("rbtp.dll", EntryPoint = "new_rbc_site_data_w1", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr /*rbc_site_data_ptr*/ new_rbc_site_data_w1(
        [MarshalAs(UnmanagedType.LPStr), Out]
        String host_name, Int32 proto);

        /// <summary>
        /// Frees memory through the address of the pointer; rbc_alloc is its allocating
        /// counterpart.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbc_free", CallingConvention = CallingConvention.Cdecl)]
        public static extern void rbc_free(ref IntPtr /*void **/ buf);

        [DllImport("rbtp.dll", EntryPoint = "rbc_alloc", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr /*void **/ rbc_alloc(Int32 size);

        /// <summary>
        /// Builds full remote site data including login, passive and SSL mode, and proxy details;
        /// all strings are narrow LPStr.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "new_rbp_site_data_w", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr /*rbp_site_data_ptr*/ new_rbp_site_data_w(
        [MarshalAs(UnmanagedType.LPStr), Out]
        String host_name, Int32 proto, Int32 rbc_remote_host_port,
        [MarshalAs(UnmanagedType.LPStr), Out]
        String user_name,
        [MarshalAs(UnmanagedType.LPStr), Out]
        String password,
        [MarshalAs(UnmanagedType.LPStr), Out]
        String home_path, Int32 is_passive, Int32 ssl_mode, Int32 proxy_type,
        [MarshalAs(UnmanagedType.LPStr), Out]
        String proxy_server,
        [MarshalAs(UnmanagedType.LPStr), Out]
        String proxy_user,
        [MarshalAs(UnmanagedType.LPStr), Out]
        String proxy_password, Int32 proxy_port);

        /// <summary>
        /// The trailing params array is marshalled as an array of narrow string pointers, and the
        /// two directory names as ANSI BSTRs rather than plain char pointers.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "new_rbc_arg_vector_from_args", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr /* rbc_arg_vector_ptr */ new_rbc_arg_vector_from_args(IntPtr /*rbp_control_site_data_ptr*/ control_site, IntPtr /*rbp_site_data_ptr*/ target_site, IntPtr /*rbc_linked_string_buf_ptr*/ src_vector, OperationCode op,
                [MarshalAs(UnmanagedType.AnsiBStr)]
        String src_dir, 
                [MarshalAs(UnmanagedType.AnsiBStr)]
        String target_dir, 
                        [MarshalAs(UnmanagedType.LPArray,
                                ArraySubType = UnmanagedType.LPStr
                            )]
				params String[] fileNames);

        /// <summary>
        /// Short form of the arg vector constructor without directories or file names.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "new_rbc_arg_vector", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr /* rbc_arg_vector_ptr */ new_rbc_arg_vector(IntPtr /*rbp_control_site_data_ptr*/ control_site, IntPtr /*rbp_site_data_ptr*/ target_site, IntPtr /*rbc_linked_string_buf_ptr*/ src_vector, OperationCode op);

        [DllImport("rbtp.dll", EntryPoint = "rbc_new_stack_array_for_linked_lists", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr /*(void *)[]*/ rbc_new_stack_array_for_linked_lists();

        /// <summary>
        /// Inserts obj into the native array and reports through pos where it went; the Int32
        /// result is used as a boolean.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbc_insert_object", CallingConvention = CallingConvention.Cdecl)]
        protected static extern Int32 /*boolean*/ rbc_insert_object(IntPtr /*void ** */ arr, IntPtr /*void **/ obj, ref UInt64 /* guint64 * */ pos);

        /// <summary>
        /// Appends one narrow string to a linked string list; base_list is by ref so the native
        /// call can replace the list head.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbc_add_string", CallingConvention = CallingConvention.Cdecl)]
        protected static extern Int32 rbc_add_string(ref IntPtr /*rbc_linked_string_buf_ptr* */ base_list , 
                        [MarshalAs(UnmanagedType.LPStr), Out]
        String add);

        /// <summary>
        /// Wide and narrow versions of the same entry are added together.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbww_add_string", CallingConvention = CallingConvention.Cdecl)]
        protected static extern Int32 rbww_add_string(ref IntPtr /*rbc_linked_string_buf_ptr* */ base_list , 
            [MarshalAs(UnmanagedType.LPWStr), Out]
            String wadd, 
            [MarshalAs(UnmanagedType.LPStr), Out]
            String add);

        /// <summary>
        /// Sets which log modules and which severity level apply to one arg vector.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbc_set_log_attributes", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void rbc_set_log_attributes(IntPtr /*rbc_arg_vector_ptr*/ rbcArgVector, RbcLogModule modules, RbcLogSeverity level);

        /// <summary>
        /// Loads directory data into return_buf; dirmode selects how the directory is read.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbww_load_dir_data", CallingConvention = CallingConvention.Cdecl)]
        protected static extern Int32 rbww_load_dir_data(IntPtr /*rbc_arg_vector_ptr*/ args, IntPtr /*rbc_error_buffer_ptr*/ error_buf, ref IntPtr /*(rbc_data_buffer_ptr)* */ return_buf, IntPtr /*rbc_data_buffer_ptr*/ return_data,
                [MarshalAs(UnmanagedType.LPWStr), Out]
        String dir_path, Int32 dirmode);

        /// <summary>
        /// Runs a folder sync for a prepared arg vector and reports errors into errorBuf.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbwwe_sync_folder", CallingConvention = CallingConvention.Cdecl)]
        protected static extern Int32 rbwwe_sync_folder(IntPtr /*rbc_arg_vector_ptr*/ rbcArgVector, IntPtr /*rbc_error_buffer_ptr*/ errorBuf);

        /// <summary>
        /// Runs a folder retrieve, the counterpart of rbwwe_sync_folder, with the same inputs.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbwwe_retrieve_folder", CallingConvention = CallingConvention.Cdecl)]
        protected static extern Int32 rbwwe_retrieve_folder(IntPtr /*rbc_arg_vector_ptr*/ rbcArgVector, IntPtr /*rbc_error_buffer_ptr*/ errorBuf);

        [DllImport("rbtp.dll", EntryPoint = "free_rbc_arg_vector", CallingConvention = CallingConvention.Cdecl)]
        public static extern void free_rbc_arg_vector(ref IntPtr /*rbc_arg_vector_ptr **/ addressOfArgVectorPtr);

        /// <summary>
        /// Frees a remote handle; the arg vector goes along with the handle pointer's address.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "free_rbc_handle", CallingConvention = CallingConvention.Cdecl)]
        public static extern void free_rbc_handle(IntPtr /*rbc_arg_vector_ptr*/ args, ref IntPtr /*(rbp_remote_available_site_data_ptr **) */ addressOfHandlePtr);

        [DllImport("rbtp.dll", EntryPoint = "free_rbc_data_buffer", CallingConvention = CallingConvention.Cdecl)]
        public static extern void free_rbc_data_buffer(ref IntPtr /*rbc_data_buffer_ptr **/ dat);

        [DllImport("rbtp.dll", EntryPoint = "new_rbc_linked_string_buf", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr /*rbc_linked_string_buf_ptr* */ new_rbc_linked_string_buf(IntPtr /*char **/ add);

        [DllImport("rbtp.dll", EntryPoint = "free_rbc_linked_string_buf", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void free_rbc_linked_string_buf(ref IntPtr /* rbc_linked_string_buf_ptr** */ rbc_linked_string_buf);

        /// <summary>
        /// Lists a remote directory into a parsed-dir buffer returned through targetPtr, which is
        /// later released with free_rbc_parsed_dir_buffer.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbp_load_dir", CallingConvention = CallingConvention.Cdecl)]
        protected static extern Int32 rbp_load_dir(IntPtr /*rbc_arg_vector_ptr */ argVectorPtr, IntPtr /*rbc_error_buffer_ptr */ errorBuffer, ref IntPtr /*rbc_parsed_dir_buffer_ptr**/ targetPtr,
                [MarshalAs(UnmanagedType.LPStr)]
        				String dir_path, RbcLoadDirMode mode);

        [DllImport("rbtp.dll", EntryPoint = "rbp_newfile", CallingConvention = CallingConvention.Cdecl)]
        protected static extern Int32 rbp_newfile(IntPtr /*rbc_arg_vector_ptr */ args, IntPtr /*rbc_error_buffer_ptr*/ error_buf,
                [MarshalAs(UnmanagedType.LPStr)]
						String target_path, RbcFileType ftype, IntPtr /*(rbp_remote_available_site_data_ptr **) src_file_info */ src_file_info);

        [DllImport("rbtp.dll", EntryPoint = "free_rbc_parsed_dir_buffer", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void free_rbc_parsed_dir_buffer(ref IntPtr /* rbc_parsed_dir_buffer_ptr**  */ ptr);

        /// <summary>
        /// Asks the engine to cancel the batch operation tied to the given arg vector.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbp_cancel_batch_op", CallingConvention = CallingConvention.Cdecl)]
        protected static extern Int32 rbp_cancel_batch_op(IntPtr /*rbc_arg_vector_ptr */ ptr);

        /// <summary>
        /// Run check used by CanRun; its result becomes __r, and the error buffer also carries the
        /// strings that CanRun copies out.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbc_can_run", CallingConvention = CallingConvention.Cdecl)]
        protected static extern Int32 rbc_can_run(IntPtr /*rbc_error_buffer_ptr*/ error_buf);

        /// <summary>
        /// Used by GetRL; its result becomes __rl, and its error buffer gives either the expiry
        /// text or the error details.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbc__ll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 rbc__ll(
        IntPtr /*rbc_error_buffer_ptr*/ error_buf
        );

        /// <summary>
        /// GetRL sets the license path and the local cache path before calling rbc__ll.
        /// </summary>
        [DllImport("rbtp.dll", EntryPoint = "rbc_set_license_path", CallingConvention = CallingConvention.Cdecl)]
        protected static extern Int32 rbc_set_license_path([MarshalAs(UnmanagedType.LPStr)] String licPath);

         [DllImport("rbtp.dll", EntryPoint = "rbl_set_local_cache_path", CallingConvention = CallingConvention.Cdecl)]
        protected static extern Int32 rbl_set_local_cache_path([MarshalAs(UnmanagedType.LPWStr)] String cachePath);


        #region class RbtpMessageReceivedEventArgs
        /// <summary>
        /// Carries one engine log message from the native callbacks to subscribers; exactly one of
        /// bMessage and wMessage is filled, depending on whether the narrow or wide callback
        /// produced it.
        /// </summary>
        public class RbtpMessageReceivedEventArgs : EventArgs
        {
            private UInt64 syncId;
            private RbcMessageType messageType;
            private RbcLogSeverity logSeverity;
            private RbcLogModule logModule;
            /// <summary>
            /// Text from the narrow callback; null when the message came through the wide callback.
            /// </summary>
            private string bMessage;
            /// <summary>
            /// Text from the wide callback; null when the message came through the narrow callback.
            /// </summary>
            private string wMessage;
            /// <summary>
            /// Set by a subscriber; nothing in this class reads it.
            /// </summary>
            private bool handled;

            public RbtpMessageReceivedEventArgs(UInt64 aSyncId, RbcMessageType messageType, RbcLogModule logModule,
                RbcLogSeverity logSeverity, string message, string wmessage)
            {
                this.syncId = aSyncId;
                this.messageType = messageType;
                this.logModule = logModule;
                this.logSeverity = logSeverity;
                this.bMessage = message;
                this.wMessage = wmessage;
            }

            public UInt64 SyncId
            {
                get
                {
                    return syncId;
                }
            }

            public RbcMessageType MessageType
            {
                get
                {
                    return messageType;
                }
            }

            public RbcLogSeverity LogSeverity
            {
                get
                {
                    return logSeverity;
                }
            }

            public RbcLogModule LogModule
            {
                get
                {
                    return logModule;
                }
            }

            public string BMessage
            {
                get
                {
                    return bMessage;
                }
            }

            /// <summary>
            /// Prefers the wide text and falls back to the narrow one, so a message from either
            /// callback is readable here: a narrow callback gives wMessage null, so Message returns
            /// bMessage.
            /// </summary>
            public string Message
            {
                get
                {
                    if (wMessage == null)
                    {
                        return bMessage;
                    }
                    else
                    {
                        return wMessage;
                    }
                }
            }

            // Unicode message
            public string WMessage
            {
                get
                {
                    return wMessage;
                }
            }

            /// <summary>
            /// Writable so a subscriber can flag the message; the flag lives on this one args
            /// object.
            /// </summary>
            public bool Handled
            {
                get { return handled; }
                set { handled = value; }
            }
        }
        #endregion

        // Define our delegate/callback
        public delegate void RbtpMessageReceivedEventHandler(RbtpMessageReceivedEventArgs e);

        /// <summary>
        /// Instance-level handler shape; PostRbtpMessage raises MessageReceived with the wrapper as
        /// sender.
        /// </summary>
        public delegate void WrapperMessageEventHandler(object sender, RbtpMessageReceivedEventArgs e);

        /// <summary>
        /// Raised on the synchronization context captured by the constructor, and only for messages
        /// whose SyncId equals HashKey() and whose severity is not Debug.
        /// </summary>
        public event WrapperMessageEventHandler MessageReceived;

        /// <summary>
        /// Custom event backed by the static globalMessageReceivedHandlers list, so every instance
        /// that opened a connection shares it; add and remove take handlerLock, the same lock the
        /// native callbacks hold while they walk the list, so a change waits for any delivery in
        /// progress.
        /// </summary>
        private static event RbtpMessageReceivedEventHandler GlobalMessageReceived
        {
            add
            {
                lock (handlerLock)
                {
                    // The list is created lazily on the first subscription, so the callbacks treat
                    // null as having no subscribers.
                    if (globalMessageReceivedHandlers == null)
                    {
                        globalMessageReceivedHandlers = new ArrayList();
                    }

                    globalMessageReceivedHandlers.Add(value);
                }
            }
            remove
            {
                lock (handlerLock)
                {
                    globalMessageReceivedHandlers.Remove(value);
                }
            }
        }

        // The unmanaged DLL will call back to this static method in globalMessageReceivedHandlers
        // is not guaranteed to be thread safe
        private static InfoFuncDelegate infoMessageCallback = null;
        /// <summary>
        /// These static fields hold the delegates given to the native library; the reference keeps
        /// the garbage collector from collecting a delegate whose pointer the engine still holds,
        /// and a non-null value marks the callback as already registered.
        /// </summary>
        private static WInfoFuncDelegate winfoMessageCallback = null;
        private static RbTranslateFunctionDelegate translateFunctionCallback = null;
        private static RBTPClientDelegate clientCallback = null;

        /// <summary>
        /// Must run on the thread whose synchronization context should receive MessageReceived,
        /// because CreateOperation captures the current context here and every later Post goes
        /// there.
        /// </summary>
        public WrapperBase()
        {
            // These instance variables have to be set here.
            syncAsyncOperation = AsyncOperationManager.CreateOperation(null);
            // Both SendOrPostCallback delegates are bound to this instance, so posted messages
            // come back to this wrapper's own handlers.
            syncMessageCallback = new SendOrPostCallback(this.PostRbtpMessage);
            debugMessageCallback = new SendOrPostCallback(this.PostDebugMessage);

            // The three native callbacks are process-wide: the first instance registers them and
            // later instances find the fields non-null and skip registration.
            if (translateFunctionCallback == null)
            {
                translateFunctionCallback = new RbTranslateFunctionDelegate(TranslateFunction);
                rbc_set_win_translate_func(translateFunctionCallback);
            }

            if (infoMessageCallback == null)
            {
                infoMessageCallback = new InfoFuncDelegate(RbtpInfoMessageCallback);
                rbc_set_info_func(infoMessageCallback);
            }

            if (winfoMessageCallback == null)
            {
                winfoMessageCallback = new WInfoFuncDelegate(RbtpWInfoMessageCallback);
                rbww_set_info_func(winfoMessageCallback);
            }
        }

        /// <summary>
        /// Guards globalMessageReceivedHandlers for both subscription changes and callback delivery
        /// across all instances.
        /// </summary>
        private static Object handlerLock = new Object();

        /// <summary>
        /// Filled by GetRL when rbc__ll succeeds, and by CanRun from the run check's error buffer.
        /// </summary>
        private static string expiryString = null;
        /// <summary>
        /// Filled by CanRun from the error buffer's ErrorMessage.
        /// </summary>
        private static string timeBombString = null;
        /// <summary>
        /// Filled by CanRun from the error buffer's ErrorArgument.
        /// </summary>
        private static string dllVersionString = null;

        public static string ExpiryString
        {
            get
            {
                return expiryString;
            }
        }
        public static string TimeBombString
        {
            get
            {
                return timeBombString;
            }
        }
        public static string DLLVersionString
        {
            get
            {
                return dllVersionString;
            }
        }
        /// <summary>
        /// Re-reads a string's UTF-16 bytes under another encoding; for example, "AB" gives the
        /// bytes 41 00 42 00, which ASCII turns into four characters with NULs between the letters.
        /// Null input gives an empty string.
        /// </summary>
        private static string ConvertFromAnsiString(string ansiString, Encoding enc)
        {
            if (ansiString != null)
            {
                // Get ArrayList of single bytes corresponding to each UTF-16 'char'
                byte[] utf16Bytes = Encoding.Unicode.GetBytes(ansiString);
                string outStr = enc.GetString(utf16Bytes);
                return outStr;
            }
            else
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Sends a message to the engine's sync log for this instance's arg vector at the given
        /// severity, under the GeneralInfo type and Sync module.
        /// </summary>
        public void AddToSyncLog(RbcLogSeverity sev, string aMessage)
        {
            // Goes through the ArgVector property, so this throws while __r is not positive, and
            // reading it also opens this instance's message connection.
            if (this.ArgVector == null)
            {
                System.Diagnostics.Trace.WriteLine("Null arg vector4");
                return;
            }
            // Null or empty messages are dropped before reaching the native log.
            if (string.IsNullOrEmpty(aMessage))
            {
                return;
            }
            rbww_log(ArgVector.WrappedStructurePointer, (Int32) RbcMessageType.GeneralInfo, 
                (Int32) RbcLogModule.Sync,
                (Int32) sev,  aMessage);
        }

        //
        // This is the static message received method that will be called back from the rbtp.dll
        // Method is not guaranteed to be threadsafe
        //
        private static void RbtpInfoMessageCallback(UInt64 syncId, RbcMessageType messageType, RbcLogModule logModule,
            RbcLogSeverity logSeverity, String message, Int32 messageLength)
        {
            // Handlers run synchronously on the engine's calling thread while handlerLock is held;
            // each one only posts onward, so the lock is held briefly.
            lock (handlerLock)
            {
                if (globalMessageReceivedHandlers != null)
                {
                    foreach (RbtpMessageReceivedEventHandler ehand in globalMessageReceivedHandlers)
                    {
                        // A new args object is built for each handler, so one subscriber setting
                        // Handled does not affect what another receives.
                        ehand(new RbtpMessageReceivedEventArgs(syncId, messageType, logModule, logSeverity, message, null));
                    }
                }
            }
        }

        //
        // This is the static message received method that will be called back from the rbtp.dll
        // to provide Unicode messages
        // Method is not guaranteed to be threadsafe
        //
        private static void RbtpWInfoMessageCallback(UInt64 syncId, RbcMessageType messageType, RbcLogModule logModule,
            RbcLogSeverity logSeverity, String wmessage, Int32 wCharLen)
        {
            // Same fan-out as RbtpInfoMessageCallback, but the text goes into the wide slot and
            // the narrow slot is null.
            lock (handlerLock)
            {
                if (globalMessageReceivedHandlers != null)
                {
                    foreach (RbtpMessageReceivedEventHandler ehand in globalMessageReceivedHandlers)
                    {
                        ehand(new RbtpMessageReceivedEventArgs(syncId, messageType, logModule, logSeverity, null, wmessage));
                    }
                }
            }
        }

        // This method is guaranteed to be thread-safe
        private void PostRbtpMessage(object messageData)
        {
            // Runs on the captured context through syncAsyncOperation.Post and raises
            // MessageReceived only when someone is subscribed.
            if (MessageReceived != null)
            {
                MessageReceived(this, (RbtpMessageReceivedEventArgs)messageData);
            }
        }
        // This method is guaranteed to be thread-safe
        private void PostDebugMessage(object messageData)
        {
            // Runs on the captured context; the global debug handler is fetched from
            // GarsaLioGlobal and invoked only when it is non-null.
            if (GarsaLioGlobal.DebugMessageReceived() != null)
            {
                GarsaLioGlobal.DebugMessageReceived()(this, (RbtpMessageReceivedEventArgs)messageData);
            }
        }

        /// <summary>
        /// True between OpenConnection and CloseConnection, while this instance's handler is in the
        /// global list.
        /// </summary>
        private bool connectionOpen;
        public bool needsProgressReporting = false;
        public bool needsRunResult = false;
        public Encoding _remoteEncoding;
        /// <summary>
        /// Read-only view of whether this instance currently receives engine messages.
        /// </summary>
        public bool ConnectionOpen
        {
            get
            {
                return connectionOpen;
            }
        }

        public RBPSiteData RBPSiteData
        {
            get
            {
                return rbpSiteData;
            }
        }

        /// <summary>
        /// Created once in the constructor and used for every Post this instance makes.
        /// </summary>
        private AsyncOperation syncAsyncOperation;
        private SendOrPostCallback syncMessageCallback;

        private SendOrPostCallback debugMessageCallback;

        /// <summary>
        /// Static, so CloseConnection calls on all instances are serialized against one another.
        /// </summary>
        private static object connectionLock = new Object();

        /// <summary>
        /// Subscribes this instance to the global message list; a second call while open returns at
        /// once, so the handler is never added twice.
        /// </summary>
        private void OpenConnection()
        {
            if (connectionOpen)
            {
                return;
            }

            // The handler is stored so CloseConnection can remove the same delegate instance
            // later.
            messageReceivedEventHandler = new RbtpMessageReceivedEventHandler(StaticMessageReceived);
            GlobalMessageReceived += messageReceivedEventHandler;
            connectionOpen = true;
        }

        /// <summary>
        /// Returns the sync id this instance accepts messages for; the base value 0 means a plain
        /// WrapperBase only receives messages with SyncId 0 unless a subclass overrides it.
        /// </summary>
        public virtual UInt64 HashKey()
        {
            return 0;
        }
        /// <summary>
        /// Called on the native thread for every engine message while this instance is subscribed,
        /// and decides whether to forward it to the debug log, to this instance's MessageReceived,
        /// or nowhere.
        /// </summary>
        private void StaticMessageReceived(RbtpMessageReceivedEventArgs e)
        {
            // Debug forwarding happens before any severity or sync id check, so the debug log sees
            // every message, including those for other syncs.
            if ((debugMessageCallback != null) && (GarsaLioGlobal.HasDebugLog()))
            {
                    syncAsyncOperation.Post(debugMessageCallback, e);
            }

            // Debug-severity messages stop after the debug log and never reach MessageReceived.
            if (e.LogSeverity == RbcLogSeverity.Debug)
            {
                return;
            }

            if (connectionOpen)
            {
                // Messages for other sync ids reach every subscribed instance, so this check
                // filters out all but this wrapper's own.
                if (HashKey() == e.SyncId)
                {
                    syncAsyncOperation.Post(syncMessageCallback, e);
                }
                else
                {
                    // Only the wide text is traced, so a message from the narrow callback shows as
                    // empty here.
                    System.Diagnostics.Trace.WriteLine("Discarding[" + e.SyncId + "] " + e.WMessage);
                }
            }
        }

        // Called by Dispose() and ~WrapperBase
        public void CloseConnection()
        {
            // The open check and the state changes run under the lock, so two concurrent closes
            // cannot both unsubscribe or both release the site.
            lock (connectionLock)
            {
                if (!connectionOpen)
                {
                    return;
                }

                // The handler goes first, so no new messages are posted after this point even
                // while the site is being closed.
                GlobalMessageReceived -= messageReceivedEventHandler;
                messageReceivedEventHandler = null;

                // Free pointers as needed
                connectionOpen = false;

                if (rbpSiteData != null)
                {
                    // Uses the argVector field's pointer, so argVector must still be set whenever
                    // rbpSiteData is non-null.
                    rbpSiteData.CloseSite(argVector.WrappedStructurePointer);
                    rbpSiteData = null;
                }

                // The error buffer is disposed and cleared; the argVector field itself is left as
                // it is.
                if (errorBuffer != null)
                {
                    errorBuffer.Dispose();
                    errorBuffer = null;
                }
            }
        }

        /// <summary>
        /// Throws until CanRun has stored a positive __r, and on first read after construction or
        /// close it subscribes this instance to engine messages before returning the argVector
        /// field as it stands, which may be null.
        /// </summary>
        public ArgVector ArgVector
        {
            get
            {
                if (__r <= 0)
                {
                    throw new Exception("This version is not allowed to run!");
                }

                if (!connectionOpen)
                {
                    OpenConnection();
                }
                return argVector;
            }
        }

        /// <summary>
        /// Same __r check as ArgVector but without opening the message connection.
        /// </summary>
        public ErrorBuffer ErrorBuffer
        {
            get
            {
                if (__r <= 0)
                {
                    throw new Exception("This version is not allowed to run!");
                }
                return errorBuffer;
            }
        }

        public ArgVector argVector;
        public ErrorBuffer errorBuffer;
        public RBPSiteData rbpSiteData;
        private RbtpMessageReceivedEventHandler messageReceivedEventHandler;
        /// <summary>
        /// Result of the last CanRun; positive means the engine may run and makes CanRun return
        /// early afterwards.
        /// </summary>
        public static int __r = 0;
        /// <summary>
        /// Result of the last GetRL call.
        /// </summary>
        public static int __rl = 0;

        /// <summary>
        /// Prints the outer exception and, at most, its first inner exception; deeper inner
        /// exceptions are not printed.
        /// </summary>
        public static void DumpException(Exception ex)
        {
            Console.WriteLine("--------- Outer Exception Data ---------");
            WriteExceptionInfo(ex);
            ex = ex.InnerException;
            if (ex != null)
            {
                Console.WriteLine("--------- Inner Exception Data ---------");
                WriteExceptionInfo(ex);
                ex = ex.InnerException;
            }
        }

        public static void WriteExceptionInfo(Exception ex)
        {
            Console.WriteLine("Message: {0}", ex.Message);
            Console.WriteLine("Exception Type: {0}", ex.GetType().FullName);
            Console.WriteLine("Source: {0}", ex.Source);
            Console.WriteLine("StrackTrace: {0}", ex.StackTrace);
            Console.WriteLine("TargetSite: {0}", ex.TargetSite);
        }

        /// <summary>
        /// Converts the native delete result into a bool: any nonzero code is true, zero is false.
        /// </summary>
        public static bool DeleteFolder(string folderPath)
        {
            if (rbww_delete_folder(folderPath) != 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the engine's license load: it hands over the app folder, cache folder and license
        /// path, then calls rbc__ll and reads the result from a new error buffer. On success the
        /// expiry text is kept; on failure errorStr gets the code and texts and is logged without
        /// throwing. The native return code is returned and stored in __rl.
        /// </summary>
        public static int GetRL(ref string errorStr)
        {
            string licPath = null;
            IntPtr errBuf = IntPtr.Zero;
            int returnCode = 0;
            string cachePath = GarsaLioGlobal.GetGlobalCacheDir(null);
            // The app folder is only sent when set, so a null rbtp_app_dir leaves the engine's own
            // setting in place.
            if (rbtp_app_dir != null)
            {
                set_rbtp_app_dir(rbtp_app_dir);
            }
            rbl_set_local_cache_path(cachePath);
            
            // Make sure that the app dir is always absolute
            licPath = GarsaLioGlobal.GetLicensePath();
            rbc_set_license_path(licPath);

            // This function sets expiry date
            // should return success, error code <0 with err string
            errBuf = new_rbc_error_buffer(0);
            // The paths above are already set when this call runs, so it works with the current
            // app, cache and license locations.
            returnCode = rbc__ll(errBuf);

            ErrorBuffer eb = new ErrorBuffer(errBuf);
            // An ErrorCode of 0 counts as success here regardless of returnCode, and the
            // RemoteRerror field then carries the expiry text.
            if (eb.ErrorCode == 0)
            {
                expiryString = eb.RemoteRerror;
            }
            else
            {
                // For example, code -3 with texts A and B gives "Error Code: -3 - A - B" plus a
                // newline; errorStr is only written on this branch, so on success the caller's
                // string is unchanged.
                errorStr = "Error Code: " + eb.ErrorCode + " - " + eb.RemoteRerror + " - " + eb.ErrorMessage + Environment.NewLine;
				
                // Don't error out here, just write to app log
                if (GarsaLioGlobal.CurrentGarsaLioApp() == GarsaLioAppName.GarsaLioService)
                {
                    GarsaLioGlobal.WriteAppLogMessage(errorStr,true);
                }
                else
                {
                    Console.WriteLine(errorStr);
                }
            }

            // The error buffer is disposed on both paths once its fields have been read.
            eb.Dispose();
            __rl = returnCode;

            return returnCode;
        }

        /// <summary>
        /// Returns the cached __r when it is positive, so the engine is only asked again while the
        /// last result was zero or negative. Otherwise it registers CheckClient once, calls
        /// rbc_can_run, copies the time bomb, version and expiry strings from the error buffer and
        /// caches the result in __r.
        /// </summary>
        public static int CanRun()
        {
            if (__r > 0)
            {
                return __r;
            }

            if (clientCallback == null)
            {
                clientCallback = new RBTPClientDelegate(CheckClient);
                rbc_set_win_id_func(clientCallback);
            }

            IntPtr errBuf = new_rbc_error_buffer(0);

            // A null pointer from the allocator stops the check with an exception before any
            // native call uses it.
            if (errBuf == IntPtr.Zero)
            {
                throw new Exception("No error buffer created");
            }
            // returns rbmt_can_continue , rbmt_timebombed , rbmt_is_license_error
            int returnCode = rbc_can_run(errBuf);

            ErrorBuffer buf = new ErrorBuffer(errBuf);
            // The three strings are copied out before Dispose so they stay valid afterwards.
            timeBombString = buf.ErrorMessage;
            dllVersionString = buf.ErrorArgument;
            expiryString = buf.RemoteRerror;

            buf.Dispose();

            __r = returnCode;
            return returnCode;
        }

        /// <summary>
        /// Called by the engine with a buffer to fill; it copies a fixed 12-byte array into it and
        /// writes no terminator, so the native buffer must hold at least 12 bytes.
        /// </summary>
        private static void CheckClient(IntPtr buf)
        {
            byte[] encryptedClientId = { 0x58, 0x58, 0x58, 0x58, 0x58, 0x58, 0x58, 0x58, 0x2d, 0x58, 0x58, 0x58 };

            Marshal.Copy(encryptedClientId, 0, buf, encryptedClientId.Length);
        }

        /// <summary>
        /// Encodes the text in the remote encoding, then decodes those bytes with Encoding.Default;
        /// for example, "é" is two bytes in UTF-8, so under a single-byte Default page the result
        /// has two characters, one per remote byte.
        /// </summary>
        public static string ConvertStringToRemoteEncoding(string src, Encoding remoteEncoding)
        {
            byte[] inBytes = System.Text.Encoding.Unicode.GetBytes(src);

            byte[] outBytes = System.Text.Encoding.Convert(System.Text.Encoding.Unicode, remoteEncoding, inBytes);

            return Encoding.Default.GetString(outBytes);
        }

        /// <summary>
        /// Native translation callback: with isRtl equal to 1 it turns srcLen narrow bytes in the
        /// remote code page into UTF-16 at outWCharBuf, and otherwise turns srcLen UTF-16
        /// characters into remote bytes at outUniBuf.
        /// </summary>
        private static void TranslateFunction(Int32 srcLen, IntPtr wsrc, IntPtr src, Int32 destLen, IntPtr outWCharBuf, IntPtr outUniBuf, IntPtr userData, Int32 remoteEncoding, Int32 isRtl)
        {
            // Every failure, including an unknown code page number, is caught here so that no
            // managed exception returns into the native caller. The output buffer is then left
            // unwritten.
            try
            {
                // remoteEncoding is taken as a code page number; an unknown number makes
                // GetEncoding throw, which the catch below turns into a trace line.
                Encoding remoteEncode = System.Text.Encoding.GetEncoding(remoteEncoding);

                // Only the value 1 selects the narrow-to-wide direction; every other value
                // converts wide to narrow.
                if (isRtl == 1)
                {
                    // Converting ANSI TO WCHAR
                    byte[] srcAnsiBytes = new byte[srcLen + 1];

                    //copy ansi string into array
                    int i = 0;
                    // Bytes are read one at a time from the native pointer, so src must hold at
                    // least srcLen bytes.
                    for (i = 0; i < srcLen; i++)
                    {
                        srcAnsiBytes[i] = Marshal.ReadByte(src, i);
                    }
                    // The array has one extra slot for a zero byte, but the conversion below uses
                    // only the first srcLen bytes, so the zero is not converted.
                    srcAnsiBytes[i] = 0;
                    i++;
                    byte[] wcharBytes = System.Text.Encoding.Convert(
                            remoteEncode, Encoding.Unicode, srcAnsiBytes, 0, srcLen);
                    // Writes exactly the converted byte count, with no terminator added, so
                    // outWCharBuf must be large enough for the UTF-16 result.
                    Marshal.Copy(wcharBytes, 0, outWCharBuf, wcharBytes.Length);
                }
                else
                {
                    // COnverting  Wchar to Ansi
                    // Copy wchar into bytes
                    int wLen = srcLen * 2;
                    // srcLen counts UTF-16 units, so twice as many bytes are read: srcLen 3 gives
                    // wLen 6, a 7-byte array, and 6 bytes converted.
                    byte[] WBytes = new byte[wLen + 1];
                    int i = 0;
                    for (i = 0; i < wLen; i++)
                    {
                        WBytes[i] = Marshal.ReadByte(wsrc, i);
                    }

                    // As in the other branch, the trailing zero stays outside the converted range
                    // of wLen bytes.
                    WBytes[i] = 0;
                    i++;
                    // Copy  WBytes
                    byte[] ansiBytes = System.Text.Encoding.Convert(Encoding.Unicode, remoteEncode, WBytes, 0, wLen);
                    // Writes the converted bytes with no terminator; a single-byte code page gives
                    // srcLen bytes, while a multi-byte page can give more.
                    Marshal.Copy(ansiBytes, 0, outUniBuf, ansiBytes.Length);
                }
            }
            catch (Exception ex)
            {
                // Translation failures are only traced, and no exception leaves the callback into
                // native code.
                Trace.WriteLine("Exception in translation: " + ex.ToString());
            }
        }

        #region IDisposable Members
        /// <summary>
        /// Cleans up only when a connection is open; CloseConnection checks again under its lock.
        /// </summary>
        public void Dispose()
        {
            if (connectionOpen)
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// The finalizer runs the same close path, which can reach native code through CloseSite if
        /// the object was never disposed.
        /// </summary>
        ~WrapperBase()
        {
            Dispose();
        }

        #endregion

        /// <summary>
        /// Null until the first subscription; holds RbtpMessageReceivedEventHandler delegates and
        /// is only read or changed under handlerLock.
        /// </summary>
        private static ArrayList globalMessageReceivedHandlers = null;
    }
}
