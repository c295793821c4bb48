/*
 * Exposes the FTP, shell and SFTP options of a native site record, each as the raw value from the
 * cached copy, and lazily wraps its nested common site data.
 */
using System;

namespace GarsaLio.GalvoNix
{
	public class RBCSiteData:MarshaledClassBase<ApiStructureBase.RBCSiteDataWS>
	{
		private RBCCommonSiteData commonSiteData;

		public RBCSiteData(IntPtr rbcSiteDataPtr):base(rbcSiteDataPtr)
		{}

		public RBCCommonSiteData CommonSiteData
		{
			get
			{
				// The csd wrapper is built once, on the first read that sees a non-zero pointer.
				// While the pointer is zero the result is null and later reads try again.
				IntPtr pCsd = MarshaledStructure.csd;
				if(commonSiteData==null)
					if(pCsd!=IntPtr.Zero)
						commonSiteData = new RBCCommonSiteData(MarshaledStructure.csd);
				return commonSiteData;
			}
		}

		public int UsePassiveMode { get { return MarshaledStructure.rbf_is_passive; } }
		/// <summary>
		/// The stored int is cast to the enum without any range check.
		/// </summary>
		public RbcSSLModeType SSLMode {get{return (RbcSSLModeType)MarshaledStructure.rbf_ssl_mode;}}	
		public int FtpListCommand { get { return MarshaledStructure.rbf_list_command; } }
		public int FtpListType { get { return MarshaledStructure.rbf_list_type; } }	
		public int HasLST { get { return MarshaledStructure.rbu_has_ls_T; } }
		public string LsFlags { get { return  MarshaledStructure.rbu_remote_ls_flags; } }
		public string RemoteShellOptions { get { return  MarshaledStructure.rbu_remote_shell_options; } }
		public string RemoteShell { get { return  MarshaledStructure.rbu_remote_shell_path; } }
		public int PreservesModDate { get { return MarshaledStructure.rbs_upload_preserves_mod_date; } }
		public int SftpAFlag { get { return MarshaledStructure.rbs_has_sftp_a_flag; } }

	}
}
