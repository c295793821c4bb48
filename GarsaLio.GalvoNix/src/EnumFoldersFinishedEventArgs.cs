/*
 * Carries the outcome of a folder enumeration to event handlers: the enumerated path plus either
 * its folder and file lists, or the exception that stopped the enumeration.
 */
using System;
using System.Collections.Generic;


namespace GarsaLio.GalvoNix {
	public class EnumFoldersFinishedEventArgs : EventArgs {
        public string path;
        private List<object>    folders;
		private List<object>	allFiles;
		Exception				exception;


        /// <summary>
        /// Failure case: both lists are new and empty rather than null, so a handler can iterate
        /// Folders and AllFiles in either case.
        /// </summary>
        public      EnumFoldersFinishedEventArgs(string path, Exception exception)
		{
            this.exception  = exception;
            this.folders    = new List<object>();
            this.allFiles   = new List<object>();
            this.path       = path;
        }

		/// <summary>
		/// Success case: the caller's lists are kept as given, not copied, and Exception is null,
		/// so a null Exception marks success.
		/// </summary>
		public		EnumFoldersFinishedEventArgs(string path, List<object> folders, List<object> allFiles)
		{
            this.folders    = folders;
			this.allFiles   = allFiles;
			this.exception  = null;
            this.path       = path;
		}

        public      string      Path
		{
            get {
                return path;
            }
        }
		public		List<object>	Folders
		{
			get {
                return folders;
            }
		}
		public		List<object>	AllFiles
		{
			get {
                return allFiles;
            }
		}
		public		Exception		Exception
		{
			get {
                return exception;
            }
		}
    }
}
