using System;

namespace GarsaLio.GalvoNix
{
	/// <summary>
	/// RbcException carries an error number and message, together with
	/// a remote error message, error arguments, an error count and
	/// whether the error is fatal.
	/// </summary>
	public class RbcException : Exception
	{
		string remoteErrorMessage;
		int errorCount;
		string errorArguments;
		int errorNumber;
		bool fatalException;
		
		/// <summary>
		/// Every value is stored as given, and only message is passed to the base Exception.
		/// </summary>
		public RbcException(
			string message,
			string remoteErrorMessage,
			string errorArguments,
			int errorNumber,
			int errorCount,
			bool fatalException)
			:base(message)
		{
			this.remoteErrorMessage = remoteErrorMessage;
			this.errorArguments = errorArguments;
			this.errorNumber = errorNumber;
			this.errorCount = errorCount;
			this.fatalException = fatalException;
		}
		
        /// <summary>
        /// RemoteErrorMessage is the remote error message string.
        /// </summary>
		public string RemoteErrorMessage
		{
			get
			{
				return remoteErrorMessage;
			}
		}

		public int ErrorCount
		{
			get
			{
				return this.errorCount;
			}
		}

		public string ErrorArguments
		{
			get
			{
				return this.errorArguments;
			}
		}
		
        /// <summary>
        /// ErrorNumber is the error code.
        /// </summary>
		public int ErrorNumber
		{
			get
			{
				return this.errorNumber;
			}
		}

		/// <summary>
		/// Stored as passed. It is not derived from errorNumber or errorCount.
		/// </summary>
		public bool FatalException
		{
			get
			{
				return fatalException;
			}
		}
	}
}
