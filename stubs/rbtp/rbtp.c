/*
 * Stand-in for rbtp.dll, the native sync engine of GarsaLio, which cannot be had on this
 * platform. It exports the calls the managed code makes, with the signatures of its DllImports,
 * and fills the structures in the layouts that ApiStructureBase declares.
 *
 * "Remote" hosts are served from a folder on this machine: the environment variable
 * GARSALIO_SERVED_HOSTS names a folder with one subfolder per host name, and path /a/b on host H
 * is that folder's H/a/b. A host without a subfolder fails to connect.
 *
 * The licence calls (rbc__ll, rbc_can_run) always refuse: no licence can be had here.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/time.h>
#include <time.h>
#include <unistd.h>

typedef uint16_t wchar16;

/* ---- layouts, field for field as in ApiStructureBase ---- */

typedef struct {
    uint64_t _magick;
    wchar16 *rbww_error_message;
    char *rbc_error_message, *rbc_remote_error, *rbc_error_arg;
    int rbc_error_code, rbc_is_fatal_error, rbc_error_count;
    uint64_t __magick;
} rbc_error_buffer;

typedef struct {
    uint64_t _magick;
    int rbc_persistent_conn_timeout, rbc_is_anonymous, rbc_is_root, rbc_remote_host_port,
        rbc_remote_path_separator;
    char *rbc_remote_host_name, *rbc_remote_user_name, *rbc_remote_password,
        *rbc_local_archive_flags, *rbc_local_unarchive_flags, *rbc_site_id;
    int rbc_remote_protocol;
    char *rbc_local_compress_path, *rbc_local_uncompress_path, *rbc_local_ssh_path,
        *rbc_local_transfer_tool_path, *rbc_local_sftp_path, *rbc_local_scp_path,
        *rbc_local_archiver_path, *rbc_local_unarchiver_path, *rbc_remote_home_path;
    void *rbg, *rvc;
    int rbc_local_archiver_type;
    uint64_t __magick;
} rbc_common_site_data;

typedef struct {
    uint64_t _magick;
    rbc_common_site_data *csd;
    void *unp;
    int rbu_has_mac_ls, rbu_remote_os_type;
    char *rbu_remote_shell_path, *rbu_remote_shell_options, *rbu_remote_uuencode_path,
        *rbu_remote_uudecode_path;
    int rbu_remote_cp_type;
    char *rbu_remote_tar_path, *rbu_remote_ls_path, *rbu_remote_chgrp_path,
        *rbu_remote_chown_path, *rbu_remote_chmod_path, *rbu_remote_df_command,
        *rbu_remote_df_type_flag, *rbu_remote_shell_search_path, *rbu_remote_su_passwd,
        *rbu_remote_su_user_name, *rbu_remote_archiver_path, *rbu_remote_unarchiver_path;
    int rbu_remote_archiver_type;
    char *rbu_remote_archive_flags, *rbu_remote_unarchive_flags, *rbu_remote_compress_path,
        *rbu_remote_uncompress_path, *rbu_remote_ls_flags, *rbu_remote_shell_init_seq;
    int rbu_has_ls_T, rbu_remove_cache_dir, rbf_ssl_mode, rbf_list_command, rbf_list_type,
        rbf_line_ending, rbf_is_passive, rbf_ftp_transfer_mode;
    char *rbf_ftp_account_name;
    int rbf_encrypt_data_conn, rbs_ssh_client, rbs_ssh_proxy_host_port, rbs_use_ssh_proxy,
        rbs_has_sftp_a_flag, rbe_sync_list_protocol, rbe_sync_transfer_protocol,
        rbs_upload_preserves_mod_date, rbs_ssh_mode, rbs_remote_transfer_tool_type;
    char *rbs_remote_transfer_tool_path, *rbs_ssh_proxy_host, *rbs_ssh_proxy_user,
        *rbs_ssh_proxy_pass, *rbs_scp_pass, *rbs_scp_passphrase, *rbs_known_host_file;
    uint64_t __magick;
} rbc_site_data;

typedef struct {
    uint64_t _magick;
    rbc_site_data *rbc;
    int rbp_handle_policy;
    void *rbt_handles, *rbs_handles, *rbf_handles;
    int sftp_status, ssh_status, ftp_status;
    int rbp_max_persistent_handles, rbp_max_handles, rbp_op_count, rbp_has_data_loaded;
    uint64_t __magick;
    /* past the managed layout: the stand-in's own connection data */
    int proxy_type, proxy_port;
    char *proxy_server, *proxy_user, *proxy_password;
} rbp_site_data;

typedef struct {
    void *rbp_paths_to_exclude, *rbp_names_to_exclude, *rbp_extensions_to_exclude;
    int rbp_exclude_binary_files, rbp_exclude_dot_files, rbp_use_scheduled_sync,
        rbp_is_preview_sync, rbp_sync_check_destination, rbp_sync_mirror_mode,
        rbp_sync_archives_filenames, rbp_sync_encrypt_contents, rbp_sync_schedule_day,
        rbp_sync_schedule_hour, rbp_sync_schedule_minute, rbc_sync_flag;
} rbc_sync_options;

#define MAX_PATH_LEN 4096
#define MAX_LONG_BUF 32768
typedef struct {
    uint64_t _magick;
    uint64_t rbc_current_bytes_transferred, rbc_total_bytes_transferred, rbc_current_file_size,
        rbc_total_transfer_size, rbc_current_progress_percent, rbc_total_progress_percent,
        rbc_current_transfer_avg, rbc_total_transfer_avg, rbc_current_ETA, rbc_total_ETA,
        rbc_current_transfer_start, rbc_total_transfer_start, rbc_current_time_lapsed,
        rbc_total_time_lapsed, rbc_last_report_time, rbc_last_read_time, rbc_last_write_time,
        rbc_total_transfer_ended, rbc_progress_message_count, rbc_sync_message_count;
    void *rbc_current_handle;
    uint64_t rbc_remote_dir_loads;
    char *rbc_progress_message_ptr, *rbc_current_file_name_ptr;
    wchar16 *rbww_progress_message_ptr, *rbc_local_db_file;
    uint64_t rbww_progress_message_count;
    char rbww_progress_message[MAX_LONG_BUF * 2];
    uint64_t rbc_sync_runner_pid, rbc_tot_matches, rbc_tot_src_files, rbc_total_file_ops,
        rbc_total_files_renamed, rbc_total_files_transferred, rbc_total_files_deleted,
        rbc_total_changed_folders, rbc_total_src_size, rbc_total_dest_loaded_size,
        rbc_total_files_encrypted, rbc_total_files_with_error, rbc_tot_src_loads,
        rbc_tot_target_loads;
    int rbc_display_type;
    uint64_t rbp_system_wake_time;
    char rbc_current_file_name[MAX_PATH_LEN], rbc_current_eta_string[MAX_PATH_LEN],
        rbc_total_eta_string[MAX_PATH_LEN];
    char rbc_progress_message[MAX_LONG_BUF], rbc_sync_message[MAX_LONG_BUF];
    uint64_t rbc_progress_name_count;
    uint64_t __magick;
} rbc_progress_info;

typedef struct rbc_linked_string_buf {
    char *str;
    struct rbc_linked_string_buf *next;
} rbc_linked_string_buf;

typedef struct {
    uint64_t _magick;
    volatile int rbc_status_flag; /* offset 8: 1 runs, 0 stops (ArgVector.Aborted) */
    void *rbc_status_flagptr;
    wchar16 *rbww_sync_name, *rbww_encoding_name, *rbww_db_path, *rbww_src_path,
        *rbww_target_path, *rbww_log_path, *rbww_tmp_dir_name;
    int rbc_opcode;
    char *rbc_src_path, *rbc_target_path;
    int64_t rbc_num_files;
    void *rbc_files;
    int rbc_log_level, rbc_log_modules, rbc_need_init, rbc_remote_encoding;
    char *rbc_encoding_name, *rbc_remote_error_file, *rbc_local_error_file;
    int rbc_uses_compress;
    char *rbc_encrypt_key;
    unsigned char rbc_crypt_context[140];
    void *rbf_ssl_data_conn, *rbc_sync_period_name;
    int rbc_is_recursive, rbc_maintain_symbolic_links, rbc_should_report_progress,
        rbc_perm_changed_mask, rbc_new_permissions, rbc_max_error_count, rbc_num_retries,
        rbc_is_new_empty, rbc_rtr_transfer_type, rbc_rtr_transfer_policy,
        rbc_rtr_transfer_recovery_policy, rbp_checksum_policy;
    rbc_sync_options rbp_sync_options;
    char *rbc_sync_id;
    rbc_linked_string_buf *rbc_arguments_buf;
    int64_t rbc_user_data;
    int rbww_shadow_copy_enabled;
    wchar16 *rbww_local_op_cache_dir;
    rbp_site_data *rbp_control_site, *rbp_target_site;
    int64_t rbc_op_start;
    rbc_progress_info *rbc_progress_info;
    int is_progress_info_inherited;
    void *rbc_progress_reader, *rbc_log_fp;
    int is_log_fp_inherited, is_scheduled_sync, p1_run_result, p2_run_result;
    int64_t rbe_last_p2_run_no, rbe_last_p2_run_time, rbe_sync_run_no;
    void *rbp_name_hash_list;
    uint64_t __magick;
} rbc_arg_vector;

typedef struct {
    uint64_t _magick;
    char *rbc_file_name, *rbc_remote_file_name, *rbc_new_file_name;
    wchar16 *rbww_file_name, *rbww_new_file_name;
    char *rbc_links, *rbc_owner, *rbc_group, *rbc_size, *rbc_creation_date, *rbc_modify_date;
    wchar16 *rbww_link_to;
    char *rbc_link_to;
    int rbc_filetype, rbc_permissions, rbc_has_time_of_day;
    uint64_t rbc_sum, rbc_mod_time, rbc_inode;
    char *rbc_link_target_path;
    int rbc_link_target_perms, rbc_link_target_filetype;
    uint64_t rbc_collective_size, rbc_user_flags;
    void *rbc_user_data;
    uint64_t rbc_name_hash;
    void *rbc_normalize_offsets;
    uint64_t __magick;
} rbc_file_info;

typedef struct {
    uint64_t _magick, rbc_dir_inode, rbc_buf_time_stamp;
    char *rbc_full_path;
    wchar16 *rbww_full_path;
    rbc_file_info *rbc_line_bufs;
    void *rbc_dir_contents_buf;
    int rbc_number_of_lines, rbc_number_of_links, rbc_number_of_folders, rbc_number_of_files;
    uint64_t rbc_collective_size, rbc_changed_in_run_no, db_hash_array[6];
    int rbww_is_win_buffer, unused_1;
    uint64_t __magick;
} rbc_parsed_dir_buffer;

typedef struct {
    uint64_t _magick;
    void *args, *error_buf;
    int64_t seconds;
    char *timer_name;
    void *timer_thread;
    unsigned char timer_handles[8];
    uint64_t __magick;
} rbww_timer_args;

typedef struct {
    unsigned char *data;
    int64_t len, cap;
} rbc_data_buffer;

enum { FT_REGULAR = 1, FT_DIR = 2 };
enum { MSG_GENERAL_INFO = 4 };
enum { MOD_SYNC = 8 };
enum { SEV_INFO = 2, SEV_WARNING = 4, SEV_ERROR = 8 };

/* ---- registered callbacks and settings ---- */

typedef void (*info_func)(uint64_t, int, int, int, const char *, int);
typedef void (*winfo_func)(uint64_t, int, int, int, const wchar16 *, int);
typedef void (*shadow_copy_func)(uint64_t, const wchar16 *, wchar16 *);
static info_func g_info;
static winfo_func g_winfo;
static shadow_copy_func g_shadow;
#define SHADOW_PATH_CHARS 4096

void set_rbtp_app_dir(const char *dir) { (void)dir; }
int rbl_set_local_cache_path(const wchar16 *path) { (void)path; return 1; }
int rbc_set_license_path(const char *path) { (void)path; return 1; }
void rbc_set_win_id_func(void *f) { (void)f; }
void rbc_set_win_translate_func(void *f) { (void)f; }
void rbc_set_info_func(info_func f) { g_info = f; }
void rbww_set_info_func(winfo_func f) { g_winfo = f; }
void rbc_set_shadow_copy_func(shadow_copy_func f) { g_shadow = f; }
void rbc_set_log_attributes(void *args, int modules, int level)
{
    if (args) {
        ((rbc_arg_vector *)args)->rbc_log_modules = modules;
        ((rbc_arg_vector *)args)->rbc_log_level = level;
    }
}

/* ---- text helpers ---- */

static char *dupstr(const char *s) { return s ? strdup(s) : NULL; }

static size_t w16len(const wchar16 *w) { size_t n = 0; while (w && w[n]) n++; return n; }

/* UTF-16 to UTF-8; n code units, or up to the terminator when n is (size_t)-1 */
static char *w16_to_utf8(const wchar16 *w, size_t n)
{
    if (!w) return NULL;
    if (n == (size_t)-1) n = w16len(w);
    char *out = malloc(n * 3 + 1), *p = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        if (c < 0x80) *p++ = (char)c;
        else if (c < 0x800) { *p++ = 0xC0 | (c >> 6); *p++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *p++ = 0xE0 | (c >> 12); *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F); }
        else { *p++ = 0xF0 | (c >> 18); *p++ = 0x80 | ((c >> 12) & 0x3F); *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F); }
    }
    *p = 0;
    return out;
}

static wchar16 *utf8_to_w16(const char *s)
{
    if (!s) return NULL;
    const unsigned char *u = (const unsigned char *)s;
    wchar16 *out = malloc((strlen(s) + 1) * sizeof(wchar16)), *p = out;
    while (*u) {
        uint32_t c = *u++;
        if (c >= 0xF0) { c = ((c & 7) << 18) | ((u[0] & 0x3F) << 12) | ((u[1] & 0x3F) << 6) | (u[2] & 0x3F); u += 3; }
        else if (c >= 0xE0) { c = ((c & 15) << 12) | ((u[0] & 0x3F) << 6) | (u[1] & 0x3F); u += 2; }
        else if (c >= 0xC0) { c = ((c & 31) << 6) | (u[0] & 0x3F); u += 1; }
        if (c >= 0x10000) { c -= 0x10000; *p++ = 0xD800 + (c >> 10); *p++ = 0xDC00 + (c & 0x3FF); }
        else *p++ = (wchar16)c;
    }
    *p = 0;
    return out;
}

static char *vformat(const char *fmt, va_list ap)
{
    char *s = NULL;
    if (vasprintf(&s, fmt, ap) < 0) s = NULL;
    return s;
}

static char *format(const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    char *s = vformat(fmt, ap);
    va_end(ap);
    return s;
}

/* a local path as the managed side writes it, with Windows separators */
static char *local_path(const char *p)
{
    char *s = dupstr(p);
    for (char *c = s; c && *c; c++) if (*c == '\\') *c = '/';
    size_t n = s ? strlen(s) : 0;
    while (n > 1 && s[n - 1] == '/') s[--n] = 0;
    return s;
}

/* ---- messages and errors ---- */

static void send_message(uint64_t sync_id, int severity, const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    char *text = vformat(fmt, ap);
    va_end(ap);
    if (!text) return;
    /* the engine's messages end with a line break */
    char *msg = format("%s\n", text);
    free(text);
    if (!msg) return;
    if (g_winfo) {
        wchar16 *w = utf8_to_w16(msg);
        g_winfo(sync_id, MSG_GENERAL_INFO, MOD_SYNC, severity, w, (int)w16len(w));
        free(w);
    } else if (g_info) {
        g_info(sync_id, MSG_GENERAL_INFO, MOD_SYNC, severity, msg, (int)strlen(msg));
    }
    free(msg);
}

static void clear_error(rbc_error_buffer *eb)
{
    free(eb->rbww_error_message); free(eb->rbc_error_message);
    free(eb->rbc_remote_error); free(eb->rbc_error_arg);
    eb->rbww_error_message = NULL; eb->rbc_error_message = eb->rbc_remote_error = eb->rbc_error_arg = NULL;
}

static void set_error(void *buf, int code, int fatal, const char *fmt, ...)
{
    rbc_error_buffer *eb = buf;
    if (!eb) return;
    va_list ap;
    va_start(ap, fmt);
    char *msg = vformat(fmt, ap);
    va_end(ap);
    clear_error(eb);
    eb->rbc_error_message = msg;
    eb->rbww_error_message = utf8_to_w16(msg);
    eb->rbc_remote_error = dupstr("");
    eb->rbc_error_arg = dupstr("");
    eb->rbc_error_code = code;
    eb->rbc_is_fatal_error = fatal;
    eb->rbc_error_count++;
}

void *new_rbc_error_buffer(int err)
{
    rbc_error_buffer *eb = calloc(1, sizeof *eb);
    eb->rbc_error_code = err;
    return eb;
}

void free_rbc_error_buffer(void **ptr)
{
    if (!ptr || !*ptr) return;
    clear_error(*ptr);
    free(*ptr);
    *ptr = NULL;
}

/* ---- licence: always refused ---- */

int rbc__ll(void *error_buf)
{
    set_error(error_buf, -101, 1, "No licence can be had: this engine stand-in refuses every licence.");
    return -1;
}

int rbc_can_run(void *error_buf)
{
    set_error(error_buf, -101, 1, "No licence can be had: this engine stand-in refuses every licence.");
    return -1;
}

/* ---- memory ---- */

void *rbc_alloc(int size) { return calloc(1, size > 0 ? (size_t)size : 1); }
void rbc_free(void **buf) { if (buf && *buf) { free(*buf); *buf = NULL; } }

/* ---- sites and served hosts ---- */

void *new_rbp_site_data_w(const char *host, int proto, int port, const char *user, const char *password,
                          const char *home, int is_passive, int ssl_mode, int proxy_type,
                          const char *proxy_server, const char *proxy_user, const char *proxy_password,
                          int proxy_port)
{
    rbp_site_data *s = calloc(1, sizeof *s);
    s->rbc = calloc(1, sizeof *s->rbc);
    s->rbc->csd = calloc(1, sizeof *s->rbc->csd);
    rbc_common_site_data *c = s->rbc->csd;
    c->rbc_remote_host_name = dupstr(host);
    c->rbc_remote_user_name = dupstr(user);
    c->rbc_remote_password = dupstr(password);
    c->rbc_remote_home_path = dupstr(home);
    c->rbc_remote_protocol = proto;
    c->rbc_remote_host_port = port ? port : (proto == 2 ? 21 : 22);
    c->rbc_remote_path_separator = '/';
    s->rbc->rbf_is_passive = is_passive;
    s->rbc->rbf_ssl_mode = ssl_mode;
    s->proxy_type = proxy_type;
    s->proxy_port = proxy_port;
    s->proxy_server = dupstr(proxy_server);
    s->proxy_user = dupstr(proxy_user);
    s->proxy_password = dupstr(proxy_password);
    return s;
}

void rbp_close_site(void *args, void *site) { (void)args; (void)site; }

void free_rbp_site_data(void *args, void **ptr)
{
    (void)args;
    if (!ptr || !*ptr) return;
    rbp_site_data *s = *ptr;
    rbc_common_site_data *c = s->rbc->csd;
    free(c->rbc_remote_host_name); free(c->rbc_remote_user_name); free(c->rbc_remote_password);
    free(c->rbc_remote_home_path); free(c); free(s->rbc);
    free(s->proxy_server); free(s->proxy_user); free(s->proxy_password);
    free(s);
    *ptr = NULL;
}

static rbp_site_data *served_site(rbc_arg_vector *av)
{
    if (!av) return NULL;
    return av->rbp_target_site ? av->rbp_target_site : av->rbp_control_site;
}

/* The folder that serves the site's host, or NULL with the error set. */
static char *host_root(rbp_site_data *site, void *error_buf)
{
    const char *served = getenv("GARSALIO_SERVED_HOSTS");
    const char *host = site ? site->rbc->csd->rbc_remote_host_name : NULL;
    struct stat st;
    if (!host || !*host || !served || strchr(host, '/') || strcmp(host, "..") == 0) {
        set_error(error_buf, -2, 1, "Could not connect to host %s: no such host is served here.", host ? host : "");
        return NULL;
    }
    char *root = format("%s/%s", served, host);
    if (stat(root, &st) != 0 || !S_ISDIR(st.st_mode)) {
        set_error(error_buf, -2, 1, "Could not connect to host %s: no such host is served here.", host);
        free(root);
        return NULL;
    }
    return root;
}

static char *served_path(const char *root, const char *remote)
{
    if (!remote || !*remote) return dupstr(root);
    return format("%s%s%s", root, remote[0] == '/' ? "" : "/", remote);
}

/* ---- arg vectors ---- */

static rbc_arg_vector *alloc_arg_vector(void *control_site, void *target_site, int op)
{
    rbc_arg_vector *av = calloc(1, sizeof *av);
    av->rbc_status_flag = 1;
    av->rbp_control_site = control_site;
    av->rbp_target_site = target_site;
    av->rbc_opcode = op;
    av->rbc_op_start = time(NULL);
    return av;
}

static wchar16 *w16dup(const wchar16 *w)
{
    if (!w) return NULL;
    size_t n = w16len(w) + 1;
    wchar16 *d = malloc(n * sizeof *d);
    memcpy(d, w, n * sizeof *d);
    return d;
}

void *new_rbc_arg_vector(void *control_site, void *target_site, void *src_vector, int op)
{
    (void)src_vector;
    return alloc_arg_vector(control_site, target_site, op);
}

void *new_rbc_arg_vector_v3_w(int op, int log_level, int log_modules, int need_init,
                              const wchar16 *wsync_name, const wchar16 *wencoding_name,
                              const wchar16 *wdb_path, const wchar16 *tmp_dir_name,
                              const wchar16 *wop_cache_path, const wchar16 *wsrc_path,
                              const wchar16 *wtarget_path, const char *src_path,
                              const char *target_path, void *args_array, const char *sync_id,
                              const char *encrypt_key, uint64_t user_data, int64_t sync_run_no,
                              void *control_site, void *target_site, int remote_encoding,
                              int is_mirror_mode, int encodes_filenames, int encrypts_contents,
                              int check_sync_destination, int exclude_dot_files,
                              int is_scheduled_sync, int is_preview_sync, int shadow_copy_enabled)
{
    rbc_arg_vector *av = alloc_arg_vector(control_site, target_site, op);
    av->rbc_log_level = log_level;
    av->rbc_log_modules = log_modules;
    av->rbc_need_init = need_init;
    av->rbww_sync_name = w16dup(wsync_name);
    av->rbww_encoding_name = w16dup(wencoding_name);
    av->rbww_db_path = w16dup(wdb_path);
    av->rbww_tmp_dir_name = w16dup(tmp_dir_name);
    av->rbww_local_op_cache_dir = w16dup(wop_cache_path);
    av->rbww_src_path = w16dup(wsrc_path);
    av->rbww_target_path = w16dup(wtarget_path);
    av->rbc_src_path = src_path ? dupstr(src_path) : w16_to_utf8(wsrc_path, (size_t)-1);
    av->rbc_target_path = target_path ? dupstr(target_path) : w16_to_utf8(wtarget_path, (size_t)-1);
    av->rbc_arguments_buf = args_array;
    av->rbc_sync_id = dupstr(sync_id);
    av->rbc_encrypt_key = dupstr(encrypt_key);
    av->rbc_user_data = (int64_t)user_data;
    av->rbe_sync_run_no = sync_run_no;
    av->rbc_remote_encoding = remote_encoding;
    av->rbp_sync_options.rbp_sync_mirror_mode = is_mirror_mode;
    av->rbp_sync_options.rbp_sync_archives_filenames = encodes_filenames;
    av->rbp_sync_options.rbp_sync_encrypt_contents = encrypts_contents;
    av->rbp_sync_options.rbp_sync_check_destination = check_sync_destination;
    av->rbp_sync_options.rbp_exclude_dot_files = exclude_dot_files;
    av->rbp_sync_options.rbp_use_scheduled_sync = is_scheduled_sync;
    av->rbp_sync_options.rbp_is_preview_sync = is_preview_sync;
    av->is_scheduled_sync = is_scheduled_sync;
    av->rbww_shadow_copy_enabled = shadow_copy_enabled;
    av->rbc_progress_info = calloc(1, sizeof(rbc_progress_info));
    return av;
}

static void free_string_list(rbc_linked_string_buf *l)
{
    while (l) { rbc_linked_string_buf *n = l->next; free(l->str); free(l); l = n; }
}

void free_rbc_arg_vector(void **ptr)
{
    if (!ptr || !*ptr) return;
    rbc_arg_vector *av = *ptr;
    free(av->rbww_sync_name); free(av->rbww_encoding_name); free(av->rbww_db_path);
    free(av->rbww_tmp_dir_name); free(av->rbww_local_op_cache_dir); free(av->rbww_src_path);
    free(av->rbww_target_path); free(av->rbc_src_path); free(av->rbc_target_path);
    free(av->rbc_sync_id); free(av->rbc_encrypt_key); free(av->rbc_progress_info);
    free_string_list(av->rbp_sync_options.rbp_names_to_exclude);
    free_string_list(av->rbp_sync_options.rbp_extensions_to_exclude);
    free_string_list(av->rbp_sync_options.rbp_paths_to_exclude);
    free(av);
    *ptr = NULL;
}

int rbp_cancel_batch_op(void *args)
{
    if (args) ((rbc_arg_vector *)args)->rbc_status_flag = 0;
    return 1;
}

/* ---- string lists ---- */

static void list_append(rbc_linked_string_buf **list, char *s)
{
    rbc_linked_string_buf *n = calloc(1, sizeof *n);
    n->str = s;
    while (*list) list = &(*list)->next;
    *list = n;
}

void *new_rbc_linked_string_buf(const char *add)
{
    rbc_linked_string_buf *l = NULL;
    if (add) list_append(&l, dupstr(add));
    return l;
}

int rbc_add_string(rbc_linked_string_buf **list, const char *add)
{
    list_append(list, dupstr(add ? add : ""));
    return 1;
}

int rbww_add_string(rbc_linked_string_buf **list, const wchar16 *wadd, const char *add)
{
    list_append(list, wadd ? w16_to_utf8(wadd, (size_t)-1) : dupstr(add ? add : ""));
    return 1;
}

void free_rbc_linked_string_buf(rbc_linked_string_buf **list)
{
    if (!list) return;
    free_string_list(*list);
    *list = NULL;
}

static int add_exclusion(void **list, const wchar16 *wstr, const char *str)
{
    list_append((rbc_linked_string_buf **)list, wstr ? w16_to_utf8(wstr, (size_t)-1) : dupstr(str ? str : ""));
    return 1;
}

int rbc_add_to_names_to_exclude(rbc_arg_vector *av, const wchar16 *wstr, const char *str)
{ return add_exclusion(&av->rbp_sync_options.rbp_names_to_exclude, wstr, str); }
int rbc_add_to_extensions_to_exclude(rbc_arg_vector *av, const wchar16 *wstr, const char *str)
{ return add_exclusion(&av->rbp_sync_options.rbp_extensions_to_exclude, wstr, str); }
int rbc_add_to_paths_to_exclude(rbc_arg_vector *av, const wchar16 *wstr, const char *str)
{ return add_exclusion(&av->rbp_sync_options.rbp_paths_to_exclude, wstr, str); }

static int in_list(rbc_linked_string_buf *l, const char *s)
{
    for (; l; l = l->next) if (strcmp(l->str, s) == 0) return 1;
    return 0;
}

/* ---- logging ---- */

void rbww_log(rbc_arg_vector *av, int message_type, int module, int level, const wchar16 *wmsg)
{
    char *msg = w16_to_utf8(wmsg, (size_t)-1);
    uint64_t id = av ? (uint64_t)av->rbc_user_data : 0;
    (void)message_type; (void)module;
    if (msg) send_message(id, level, "%s", msg);
    free(msg);
}

/* ---- the sync ---- */

typedef struct {
    rbc_arg_vector *av;
    void *error_buf;
    uint64_t id;
    uint64_t copied, deleted, folders;
    int failed;
} sync_run;

static int stopped(sync_run *r) { return r->av->rbc_status_flag == 0; }

static void report_progress(sync_run *r, const char *name, uint64_t size, uint64_t done)
{
    rbc_progress_info *p = r->av->rbc_progress_info;
    if (!p) return;
    snprintf(p->rbc_current_file_name, MAX_PATH_LEN, "%s", name);
    snprintf(p->rbc_progress_message, MAX_LONG_BUF, "Copying %s", name);
    p->rbc_current_file_size = size;
    p->rbc_current_progress_percent = size ? done * 100 / size : 100;
    p->rbc_progress_message_count++;
    p->rbc_progress_name_count++;
}

static int excluded(sync_run *r, const char *rel, const char *name)
{
    rbc_sync_options *o = &r->av->rbp_sync_options;
    if (o->rbp_exclude_dot_files && name[0] == '.') return 1;
    if (in_list(o->rbp_names_to_exclude, name)) return 1;
    const char *dot = strrchr(name, '.');
    if (dot) {
        for (rbc_linked_string_buf *l = o->rbp_extensions_to_exclude; l; l = l->next)
            if (strcmp(l->str[0] == '.' ? l->str + 1 : l->str, dot + 1) == 0) return 1;
    }
    for (rbc_linked_string_buf *l = o->rbp_paths_to_exclude; l; l = l->next) {
        const char *p = l->str[0] == '/' ? l->str + 1 : l->str;
        size_t n = strlen(p);
        if (n && strncmp(rel, p, n) == 0 && (rel[n] == 0 || rel[n] == '/')) return 1;
    }
    return 0;
}

/* The path to read a source file from: the shadow copy's, when shadow copy is on and one is handed back. */
static char *read_path_for(sync_run *r, const char *src)
{
    if (!r->av->rbww_shadow_copy_enabled || !g_shadow) return dupstr(src);
    wchar16 *worig = utf8_to_w16(src);
    wchar16 *wnew = calloc(SHADOW_PATH_CHARS, sizeof(wchar16));
    g_shadow(r->id, worig, wnew);
    char *path = wnew[0] ? w16_to_utf8(wnew, (size_t)-1) : dupstr(src);
    free(worig); free(wnew);
    return path;
}

static int copy_file(sync_run *r, const char *src, const char *dst, const char *rel, const struct stat *st)
{
    char *from = read_path_for(r, src);
    int in = open(from, O_RDONLY);
    free(from);
    if (in < 0) { set_error(r->error_buf, errno, 0, "Cannot read %s: %s", src, strerror(errno)); return 0; }
    int out = open(dst, O_WRONLY | O_CREAT | O_TRUNC, st->st_mode & 0777);
    if (out < 0) { set_error(r->error_buf, errno, 0, "Cannot write %s: %s", dst, strerror(errno)); close(in); return 0; }
    char buf[65536];
    ssize_t n;
    uint64_t done = 0;
    while (!stopped(r) && (n = read(in, buf, sizeof buf)) > 0) {
        if (write(out, buf, (size_t)n) != n) { set_error(r->error_buf, errno, 0, "Cannot write %s: %s", dst, strerror(errno)); break; }
        done += (uint64_t)n;
        r->av->rbc_progress_info->rbc_total_bytes_transferred += (uint64_t)n;
        report_progress(r, rel, (uint64_t)st->st_size, done);
    }
    close(in); close(out);
    if (done != (uint64_t)st->st_size) { unlink(dst); return 0; }
    struct timespec times[2] = { st->st_atim, st->st_mtim };
    utimensat(AT_FDCWD, dst, times, 0);
    return 1;
}

static int remove_tree(const char *path)
{
    struct stat st;
    if (lstat(path, &st) != 0) return 0;
    if (S_ISDIR(st.st_mode)) {
        DIR *d = opendir(path);
        struct dirent *e;
        while (d && (e = readdir(d))) {
            if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, "..")) continue;
            char *child = format("%s/%s", path, e->d_name);
            remove_tree(child);
            free(child);
        }
        if (d) closedir(d);
        return rmdir(path) == 0;
    }
    return unlink(path) == 0;
}

static void sync_dir(sync_run *r, const char *src, const char *dst, const char *rel)
{
    DIR *d = opendir(src);
    struct dirent *e;
    if (!d) { set_error(r->error_buf, errno, 0, "Cannot read folder %s: %s", src, strerror(errno)); r->failed = 1; return; }
    mkdir(dst, 0777);
    while (!stopped(r) && (e = readdir(d))) {
        if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, "..")) continue;
        char *crel = *rel ? format("%s/%s", rel, e->d_name) : dupstr(e->d_name);
        char *s = format("%s/%s", src, e->d_name), *t = format("%s/%s", dst, e->d_name);
        struct stat ss, ts;
        if (excluded(r, crel, e->d_name) || stat(s, &ss) != 0) {
            /* passed over */
        } else if (S_ISDIR(ss.st_mode)) {
            if (stat(t, &ts) != 0) { r->folders++; send_message(r->id, SEV_INFO, "New folder: %s", crel); }
            sync_dir(r, s, t, crel);
        } else if (stat(t, &ts) != 0 || ts.st_size != ss.st_size || ts.st_mtime != ss.st_mtime) {
            if (r->av->rbp_sync_options.rbp_is_preview_sync) {
                send_message(r->id, SEV_INFO, "Would copy: %s", crel);
            } else if (copy_file(r, s, t, crel, &ss)) {
                r->copied++;
                send_message(r->id, SEV_INFO, "Copied: %s", crel);
            } else if (!stopped(r)) {
                r->failed = 1;
                send_message(r->id, SEV_ERROR, "Failed to copy: %s", crel);
            }
        }
        free(crel); free(s); free(t);
    }
    closedir(d);
    if (stopped(r) || !r->av->rbp_sync_options.rbp_sync_mirror_mode) return;
    /* mirror mode: what the source lacks goes from the target */
    d = opendir(dst);
    while (d && !stopped(r) && (e = readdir(d))) {
        if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, "..")) continue;
        char *crel = *rel ? format("%s/%s", rel, e->d_name) : dupstr(e->d_name);
        char *s = format("%s/%s", src, e->d_name), *t = format("%s/%s", dst, e->d_name);
        struct stat ss;
        if (stat(s, &ss) != 0 && !excluded(r, crel, e->d_name)) {
            if (r->av->rbp_sync_options.rbp_is_preview_sync) {
                send_message(r->id, SEV_INFO, "Would delete: %s", crel);
            } else if (remove_tree(t)) {
                r->deleted++;
                send_message(r->id, SEV_INFO, "Deleted: %s", crel);
            }
        }
        free(crel); free(s); free(t);
    }
    if (d) closedir(d);
}

/* The local source and the target, local or on the served host; NULL target with the error set. */
static char *target_root(rbc_arg_vector *av, void *error_buf)
{
    rbp_site_data *site = av->rbp_target_site;
    char *target = local_path(av->rbc_target_path);
    if (!site) return target;
    char *root = host_root(site, error_buf);
    char *path = root ? served_path(root, target) : NULL;
    free(root); free(target);
    return path;
}

static int finish_run(sync_run *r, const char *what)
{
    if (stopped(r)) {
        set_error(r->error_buf, 0, 0, "");
        send_message(r->id, SEV_WARNING, "%s aborted: %llu file(s) copied.", what, (unsigned long long)r->copied);
        return 2;
    }
    r->av->p1_run_result = 1;
    r->av->p2_run_result = r->failed ? 0 : 1;
    send_message(r->id, SEV_INFO, "%s finished: %llu file(s) copied, %llu deleted, %llu new folder(s).", what,
                 (unsigned long long)r->copied, (unsigned long long)r->deleted, (unsigned long long)r->folders);
    if (r->failed) {
        rbc_error_buffer *eb = r->error_buf;
        if (eb && eb->rbc_error_code == 0) set_error(eb, 5, 0, "%s ended with errors.", what);
        return 1;
    }
    return 0;
}

int rbwwe_sync_folder(rbc_arg_vector *av, void *error_buf)
{
    sync_run r = { av, error_buf, (uint64_t)av->rbc_user_data, 0, 0, 0, 0 };
    char *src = local_path(av->rbc_src_path);
    struct stat st;
    av->p1_run_result = av->p2_run_result = 0;
    send_message(r.id, SEV_INFO, "Sync %s started, run %lld.", av->rbc_sync_id ? av->rbc_sync_id : "", (long long)av->rbe_sync_run_no);
    if (!src || stat(src, &st) != 0 || !S_ISDIR(st.st_mode)) {
        set_error(error_buf, 2, 1, "The source folder %s does not exist.", src ? src : "");
        send_message(r.id, SEV_ERROR, "The source folder %s does not exist.", src ? src : "");
        free(src);
        return 2;
    }
    char *dst = target_root(av, error_buf);
    if (!dst) {
        send_message(r.id, SEV_ERROR, "%s", ((rbc_error_buffer *)error_buf)->rbc_error_message);
        free(src);
        return 2;
    }
    sync_dir(&r, src, dst, "");
    free(src); free(dst);
    return finish_run(&r, "Sync");
}

/* Copies one item, file or folder, from the served target into dst. */
static void retrieve_item(sync_run *r, const char *from, const char *dst, const char *name)
{
    struct stat st;
    char *s = format("%s/%s", from, name), *t = format("%s/%s", dst, name);
    if (stat(s, &st) == 0) {
        if (S_ISDIR(st.st_mode)) sync_dir(r, s, t, name);
        else if (copy_file(r, s, t, name, &st)) { r->copied++; send_message(r->id, SEV_INFO, "Retrieved: %s", name); }
        else r->failed = 1;
    }
    free(s); free(t);
}

int rbwwe_retrieve_folder(rbc_arg_vector *av, void *error_buf)
{
    sync_run r = { av, error_buf, (uint64_t)av->rbc_user_data, 0, 0, 0, 0 };
    char *dst = local_path(av->rbc_src_path);
    char *root = target_root(av, error_buf);
    if (!root) { free(dst); return 2; }
    mkdir(dst, 0777);
    send_message(r.id, SEV_INFO, "Retrieve into %s started.", dst);
    rbc_linked_string_buf *l = av->rbc_arguments_buf;
    if (!l) {
        sync_dir(&r, root, dst, "");
    }
    /* the list holds groups: a folder path (starting with '/'), then names of items in it */
    char *from = dupstr(root);
    for (; l && !stopped(&r); l = l->next) {
        if (l->str[0] == '/') {
            free(from);
            char *target = local_path(av->rbc_target_path);
            from = strncmp(l->str, target, strlen(target)) == 0 ? format("%s%s", root, l->str + strlen(target))
                                                                 : served_path(root, l->str);
            free(target);
        } else if (*l->str && !strchr(l->str, '/') && strcmp(l->str, "..") != 0) {
            retrieve_item(&r, from, dst, l->str);
        }
    }
    free(from); free(root); free(dst);
    return finish_run(&r, "Retrieve");
}

/* ---- folder listings ---- */

static int by_name(const void *a, const void *b)
{
    return strcmp(((const rbc_file_info *)a)->rbc_file_name, ((const rbc_file_info *)b)->rbc_file_name);
}

/* a folder's entries, sorted by name */
static rbc_parsed_dir_buffer *load_dir(const char *path)
{
    DIR *d = opendir(path);
    if (!d) return NULL;
    rbc_parsed_dir_buffer *b = calloc(1, sizeof *b);
    int cap = 16;
    b->rbc_line_bufs = calloc((size_t)cap, sizeof(rbc_file_info));
    b->rbc_full_path = dupstr(path);
    b->rbww_full_path = utf8_to_w16(path);
    struct dirent *e;
    while ((e = readdir(d))) {
        if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, "..")) continue;
        char *full = format("%s/%s", path, e->d_name);
        struct stat st;
        if (stat(full, &st) == 0) {
            if (b->rbc_number_of_lines == cap) {
                cap *= 2;
                b->rbc_line_bufs = realloc(b->rbc_line_bufs, (size_t)cap * sizeof(rbc_file_info));
            }
            rbc_file_info *fi = &b->rbc_line_bufs[b->rbc_number_of_lines++];
            memset(fi, 0, sizeof *fi);
            fi->rbc_file_name = dupstr(e->d_name);
            fi->rbc_remote_file_name = dupstr(e->d_name);
            fi->rbww_file_name = utf8_to_w16(e->d_name);
            fi->rbc_size = format("%lld", (long long)st.st_size);
            fi->rbc_filetype = S_ISDIR(st.st_mode) ? FT_DIR : FT_REGULAR;
            fi->rbc_permissions = st.st_mode & 0777;
            fi->rbc_mod_time = (uint64_t)st.st_mtime;
            fi->rbc_inode = (uint64_t)st.st_ino;
            if (S_ISDIR(st.st_mode)) b->rbc_number_of_folders++; else b->rbc_number_of_files++;
        }
        free(full);
    }
    closedir(d);
    qsort(b->rbc_line_bufs, (size_t)b->rbc_number_of_lines, sizeof(rbc_file_info), by_name);
    return b;
}

void free_rbc_parsed_dir_buffer(void **ptr)
{
    if (!ptr || !*ptr) return;
    rbc_parsed_dir_buffer *b = *ptr;
    for (int i = 0; i < b->rbc_number_of_lines; i++) {
        rbc_file_info *fi = &b->rbc_line_bufs[i];
        free(fi->rbc_file_name); free(fi->rbc_remote_file_name); free(fi->rbww_file_name); free(fi->rbc_size);
    }
    free(b->rbc_line_bufs); free(b->rbc_full_path); free(b->rbww_full_path); free(b);
    *ptr = NULL;
}

int rbp_load_dir(rbc_arg_vector *av, void *error_buf, void **target, const char *dir_path, int mode)
{
    (void)mode;
    rbp_site_data *site = served_site(av);
    char *root = host_root(site, error_buf);
    if (!root) return 0;
    const char *path = dir_path;
    if (!path || !*path) {
        rbc_common_site_data *c = site->rbc->csd;
        if (!c->rbc_remote_home_path || !*c->rbc_remote_home_path) {
            free(c->rbc_remote_home_path);
            c->rbc_remote_home_path = dupstr("/");
        }
        path = c->rbc_remote_home_path;
    }
    char *full = served_path(root, path);
    *target = load_dir(full);
    if (!*target) set_error(error_buf, errno, 0, "Cannot list %s on %s: %s", path, site->rbc->csd->rbc_remote_host_name, strerror(errno));
    free(root); free(full);
    return *target ? 1 : 0;
}

int rbww_load_dir_data(void *args, void *error_buf, void **return_buf, void *return_data,
                       const wchar16 *wdir_path, int dirmode)
{
    (void)args; (void)return_data; (void)dirmode;
    char *u = w16_to_utf8(wdir_path, (size_t)-1);
    char *path = local_path(u && *u ? u : "/");
    *return_buf = load_dir(path);
    if (!*return_buf) set_error(error_buf, errno, 0, "Cannot list %s: %s", path, strerror(errno));
    free(u); free(path);
    return *return_buf ? 1 : 0;
}

int rbp_newfile(rbc_arg_vector *av, void *error_buf, const char *target_path, int ftype, void *src_file_info)
{
    (void)src_file_info;
    char *root = host_root(served_site(av), error_buf);
    if (!root) return 0;
    char *full = served_path(root, target_path);
    int ok = ftype == FT_DIR ? mkdir(full, 0777) == 0 : (close(open(full, O_WRONLY | O_CREAT | O_EXCL, 0666)) == 0);
    if (!ok) set_error(error_buf, errno, 0, "Cannot create %s: %s", target_path, strerror(errno));
    free(root); free(full);
    return ok;
}

int rbc_is_parent_path(const char *parent, const char *child)
{
    if (!parent || !child) return 0;
    size_t n = strlen(parent);
    while (n > 1 && parent[n - 1] == '/') n--;
    if (strncmp(parent, child, n) != 0) return 0;
    return child[n] == '/' || child[n] == 0 || (n == 1 && parent[0] == '/');
}

/* No name database exists here: lookups report none. */
int rbwwe_get_name_mappings_for_path(void *args, const wchar16 *local, const char *remote, void *toc,
                                     uint32_t handle, int version, void **mapping)
{
    (void)args; (void)local; (void)remote; (void)toc; (void)handle; (void)version;
    *mapping = NULL;
    return 0;
}

int rbe_find_name_mapping_in_buf(void *args, void *nmap, const char *archived, char **real_name,
                                 wchar16 **real_w_name, uint64_t *orig_size)
{
    (void)args; (void)nmap; (void)archived; (void)real_name; (void)real_w_name; (void)orig_size;
    return 0;
}

int rbww_open_db_file(void *args, const wchar16 *db_path, int needs_write, uint32_t *handle, int *version,
                      void **toc, int min_version)
{
    (void)args; (void)db_path; (void)needs_write; (void)handle; (void)version; (void)toc; (void)min_version;
    return 0;
}

void rbww_close_file(uint32_t handle) { (void)handle; }
void free_rbc_name_mappings(void **buf) { if (buf) *buf = NULL; }

/* ---- data buffers and base64 ---- */

void *new_rbc_data_buffer(int64_t init_size)
{
    rbc_data_buffer *b = calloc(1, sizeof *b);
    b->cap = init_size > 0 ? init_size : 256;
    b->data = malloc((size_t)b->cap);
    return b;
}

void free_rbc_data_buffer(void **ptr)
{
    if (!ptr || !*ptr) return;
    free(((rbc_data_buffer *)*ptr)->data);
    free(*ptr);
    *ptr = NULL;
}

int64_t rbc_data_buf_data_length(rbc_data_buffer *b) { return b ? b->len : 0; }

int write_to_rb_data(rbc_data_buffer *b, const void *in, int len, void *ptr)
{
    (void)ptr;
    if (!b || len < 0) return 0;
    if (b->len + len > b->cap) {
        while (b->len + len > b->cap) b->cap *= 2;
        b->data = realloc(b->data, (size_t)b->cap);
    }
    memcpy(b->data + b->len, in, (size_t)len);
    b->len += len;
    return 1;
}

static const char B64[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";

static int b64_encode(const unsigned char *in, int len, char **out)
{
    char *o = malloc((size_t)(len + 2) / 3 * 4 + 1), *p = o;
    for (int i = 0; i < len; i += 3) {
        uint32_t v = (uint32_t)in[i] << 16 | (i + 1 < len ? in[i + 1] << 8 : 0) | (i + 2 < len ? in[i + 2] : 0);
        *p++ = B64[v >> 18]; *p++ = B64[(v >> 12) & 63];
        *p++ = i + 1 < len ? B64[(v >> 6) & 63] : '=';
        *p++ = i + 2 < len ? B64[v & 63] : '=';
    }
    *p = 0;
    *out = o;
    return (int)(p - o);
}

/* -1 when the text is not base64 */
static int b64_decode(const char *in, int len, unsigned char **out)
{
    unsigned char *o = malloc((size_t)len / 4 * 3 + 1);
    int n = 0;
    uint32_t v = 0, bits = 0, pad = 0;
    for (int i = 0; i < len; i++) {
        const char *c = in[i] ? strchr(B64, in[i]) : NULL;
        if (in[i] == '=') { pad++; continue; }
        if (!c || pad) { free(o); return -1; }
        v = v << 6 | (uint32_t)(c - B64);
        bits += 6;
        if (bits >= 8) { bits -= 8; o[n++] = (unsigned char)(v >> bits); }
    }
    if (len % 4 != 0) { free(o); return -1; }
    o[n] = 0;
    *out = o;
    return n;
}

int rbc_encode_base64(const unsigned char *in, int len, char **out) { return b64_encode(in, len, out); }

int rbc_encode_string_to_base64(const char *in, char **out)
{
    return in ? b64_encode((const unsigned char *)in, (int)strlen(in), out) : 0;
}

int rbc_decode_base64(const char *in, int len, unsigned char **out)
{
    int n = b64_decode(in, len, out);
    return n < 0 ? 0 : n;
}

/* ---- saved passwords: the stand-in's own reversible encoding ---- */

static const unsigned char PW_MAGIC[4] = { 'G', 'L', 'p', '1' };

static uint64_t fnv1a(uint64_t h, const unsigned char *p, size_t n)
{
    for (size_t i = 0; i < n; i++) { h ^= p[i]; h *= 1099511628211ULL; }
    return h;
}

static void keystream_xor(unsigned char *p, size_t n, uint64_t seed)
{
    uint64_t x = seed ? seed : 0x9E3779B97F4A7C15ULL;
    for (size_t i = 0; i < n; i++) {
        x ^= x << 13; x ^= x >> 7; x ^= x << 17;
        p[i] ^= (unsigned char)(x >> 24);
    }
}

int rbc_default_encrypt_b64(const unsigned char *in, int len, char **out)
{
    size_t n = 4 + 8 + (size_t)len;
    unsigned char *blob = malloc(n);
    uint64_t tag = fnv1a(14695981039346656037ULL, in, (size_t)len);
    memcpy(blob, PW_MAGIC, 4);
    memcpy(blob + 4, &tag, 8);
    memcpy(blob + 12, in, (size_t)len);
    keystream_xor(blob + 12, (size_t)len, tag ^ 0x5DEECE66DULL);
    int r = b64_encode(blob, (int)n, out);
    free(blob);
    return r;
}

int rbc_default_decrypt_b64(const char *in, int len, unsigned char **out)
{
    unsigned char *blob = NULL;
    int n = b64_decode(in, len, &blob);
    *out = NULL;
    if (n < 12 || memcmp(blob, PW_MAGIC, 4) != 0) { free(blob); return 0; }
    uint64_t tag;
    memcpy(&tag, blob + 4, 8);
    keystream_xor(blob + 12, (size_t)n - 12, tag ^ 0x5DEECE66DULL);
    if (fnv1a(14695981039346656037ULL, blob + 12, (size_t)n - 12) != tag) { free(blob); return 0; }
    unsigned char *plain = malloc((size_t)n - 12 + 1);
    memcpy(plain, blob + 12, (size_t)n - 12);
    plain[n - 12] = 0;
    free(blob);
    *out = plain;
    return n - 12;
}

/* ---- retrieve definitions ---- */

static const char DEF_MAGIC[] = "GarsaLio retrieve definition 3\n";

int rbww_write_retrieve_def(void *args, void *error_buf, const char *key, int key_len, rbc_data_buffer *dict,
                            const wchar16 *wndb_path, const wchar16 *woutput_path)
{
    (void)args;
    char *out_path = local_path(w16_to_utf8(woutput_path, (size_t)-1));
    char *ndb = w16_to_utf8(wndb_path, (size_t)-1);
    FILE *f = out_path ? fopen(out_path, "wb") : NULL;
    if (!f) {
        set_error(error_buf, errno, 1, "Cannot write the retrieve definition %s: %s", out_path ? out_path : "", strerror(errno));
        free(out_path); free(ndb);
        return 0;
    }
    int ndb_len = ndb ? (int)strlen(ndb) : 0;
    int64_t data_len = dict ? dict->len : 0;
    fwrite(DEF_MAGIC, 1, sizeof DEF_MAGIC - 1, f);
    fwrite(&key_len, sizeof key_len, 1, f);
    fwrite(key, 1, (size_t)key_len, f);
    fwrite(&ndb_len, sizeof ndb_len, 1, f);
    if (ndb_len) fwrite(ndb, 1, (size_t)ndb_len, f);
    fwrite(&data_len, sizeof data_len, 1, f);
    if (data_len) fwrite(dict->data, 1, (size_t)data_len, f);
    int ok = fclose(f) == 0;
    free(out_path); free(ndb);
    return ok;
}

int rbww_read_retrieve_def(void *args, void *error_buf, const wchar16 *wdef_input_path, const wchar16 *wroot,
                           unsigned char **config_data, char **key, int *def_version, int *host_type)
{
    (void)args; (void)wroot;
    char *path = local_path(w16_to_utf8(wdef_input_path, (size_t)-1));
    FILE *f = path ? fopen(path, "rb") : NULL;
    char magic[sizeof DEF_MAGIC];
    int key_len = 0, ndb_len = 0;
    int64_t data_len = 0;
    int ok = f && fread(magic, 1, sizeof DEF_MAGIC - 1, f) == sizeof DEF_MAGIC - 1
             && memcmp(magic, DEF_MAGIC, sizeof DEF_MAGIC - 1) == 0
             && fread(&key_len, sizeof key_len, 1, f) == 1 && key_len >= 0 && key_len < 4096;
    char *k = ok ? calloc(1, (size_t)key_len + 1) : NULL;
    ok = ok && fread(k, 1, (size_t)key_len, f) == (size_t)key_len
         && fread(&ndb_len, sizeof ndb_len, 1, f) == 1 && ndb_len >= 0 && fseek(f, ndb_len, SEEK_CUR) == 0
         && fread(&data_len, sizeof data_len, 1, f) == 1 && data_len >= 0 && data_len < (1 << 24);
    unsigned char *data = ok ? malloc((size_t)data_len + 1) : NULL;
    ok = ok && fread(data, 1, (size_t)data_len, f) == (size_t)data_len;
    if (f) fclose(f);
    if (!ok) {
        set_error(error_buf, 22, 1, "%s is not a retrieve definition.", path ? path : "");
        free(k); free(data); free(path);
        return 0;
    }
    data[data_len] = 0;
    *config_data = data;
    *key = k;
    *def_version = 3;
    *host_type = 0;
    free(path);
    return 1;
}

/* Each field is a native int length, then the bytes; the cursor moves past it. */
static int next_field(unsigned char **cursor, unsigned char **bytes)
{
    int len;
    memcpy(&len, *cursor, sizeof len);
    *cursor += sizeof len;
    *bytes = *cursor;
    if (len > 0) *cursor += len;
    return len;
}

int rbww_read_string_config_value(unsigned char **cursor, char **ret, wchar16 **wret)
{
    unsigned char *bytes;
    int len = next_field(cursor, &bytes);
    *ret = NULL; *wret = NULL;
    if (len <= 0) return len;
    /* a field written as UTF-16 holds zero bytes, one written as UTF-8 never does */
    if (memchr(bytes, 0, (size_t)len)) {
        wchar16 *w = calloc((size_t)len / 2 + 1, sizeof *w);
        memcpy(w, bytes, (size_t)len / 2 * 2);
        *wret = w;
        *ret = w16_to_utf8(w, (size_t)-1);
    } else {
        *ret = calloc(1, (size_t)len + 1);
        memcpy(*ret, bytes, (size_t)len);
        *wret = utf8_to_w16(*ret);
    }
    return len;
}

int rbww_read_b64_string_config_value(unsigned char **cursor, unsigned char **ret)
{
    unsigned char *bytes;
    int len = next_field(cursor, &bytes);
    *ret = NULL;
    if (len <= 0) return len;
    int n = b64_decode((const char *)bytes, len, ret);
    return n < 0 ? 0 : n;
}

/* ---- wake timers: the run itself is started by the managed timer ---- */

void *rbww_set_waketimer(void *args, void *error_buf, const char *timer_name, int64_t seconds)
{
    (void)error_buf;
    rbww_timer_args *t = calloc(1, sizeof *t);
    t->args = args;
    t->seconds = seconds;
    t->timer_name = dupstr(timer_name);
    return t;
}

void rbww_cancel_wake_timer(rbww_timer_args *t) { if (t) t->seconds = 0; }

void rbww_free_timer_args(void **ptr)
{
    if (!ptr || !*ptr) return;
    free(((rbww_timer_args *)*ptr)->timer_name);
    free(*ptr);
    *ptr = NULL;
}
