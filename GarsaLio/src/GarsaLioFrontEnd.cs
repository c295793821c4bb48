using System;
using System.Collections.Generic;
using GarsaLio.GalvoNix;

namespace GarsaLio
{
    /// <summary>
    /// The window program's state: the global settings as last saved and the selected sync job,
    /// whose retrieves it starts.
    /// </summary>
    public class GarsaLioFrontEnd
    {
        public static GlobalSettings GlobalSettings;

        public SyncConfig CurrentConfig;

        /// <summary>
        /// Retrieves the items of the dictionary (each parent folder with the names in it) from
        /// the selected job's target into its retrieve folder.
        /// </summary>
        public void RetrieveInSelectedSync(Dictionary<string, List<string>> items)
        {
            CurrentConfig.StartSync(0, 1, items, null);
        }

        /// <summary>
        /// Retrieves all of the selected job's target.
        /// </summary>
        public void RetrieveAllInSelectedSync()
        {
            CurrentConfig.StartSync(0, 1, null, null);
        }
    }
}
