using System;
using System.IO;
using GarsaLio.GalvoNix;

namespace GarsaLio
{
    public static class AppGlobals
    {
        /// <summary>
        /// The program's folder, where its icons ship, ending in a separator.
        /// </summary>
        public static string MyAppDataFolder
        {
            get { return GarsaLioGlobal.AppFolderPath() + Path.DirectorySeparatorChar; }
        }
    }
}
