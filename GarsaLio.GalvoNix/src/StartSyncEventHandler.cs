/*
 * Handler signature for StartSync, which is raised when a job's launch delay elapses.
 */
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;

namespace GarsaLio.GalvoNix
{
    public delegate void StartSyncEventHandler(object sender, StartSyncEventArgs e);
}
