/*
 * Wraps a native common site record and exposes the remote user name, password, port, home path
 * and protocol from the cached structure copy. It frees nothing on Dispose.
 */
using System;

namespace GarsaLio.GalvoNix
{
	public class RBCCommonSiteData:MarshaledClassBase<ApiStructureBase.RBCCommonSiteDataWS>
	{
		public RBCCommonSiteData(IntPtr rbcCommonSiteDataPtr):base(rbcCommonSiteDataPtr)
		{}
		
		public string RemoteUserName { get { return MarshaledStructure.rbc_remote_user_name; } }
	
		public string RemotePassword { get { return MarshaledStructure.rbc_remote_password; } }

		public int RemotePort { get { return MarshaledStructure.rbc_remote_host_port; } }
		
		public string HomeFolder { get { return MarshaledStructure.rbc_remote_home_path; } }
		
		public Protocol RemoteProtocol { get { return MarshaledStructure.rbc_remote_protocol; } }
	}
}
