/*
 * Exception that carries a numeric error code alongside its message, plus a Handled flag that
 * starts false and that a catcher can set.
 */
using System;

using System.ServiceProcess;


namespace GarsaLio.GalvoNix {
	public class RemoteCommunicationException : Exception
	{
        private bool handled        = false;
        private int  errorCode;

        public      RemoteCommunicationException(int errorCode, string message) : base(message)
		{
            this.errorCode = errorCode;
		}

        public      int     ErrorCode
		{
			get {
                return errorCode;
            }
		}

        /// <summary>
        /// Read-write, unlike ErrorCode, which is fixed at construction.
        /// </summary>
        public      bool    Handled
		{
			get {
                return handled;
            }
            set {
                this.handled = value;
            }
		}
    }
}
