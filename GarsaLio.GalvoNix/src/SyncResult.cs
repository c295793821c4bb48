/*
 * Turns an optional ErrorBuffer and a process exit code into a read-only result. A buffer, when
 * given, supplies all error fields. Without one, a nonzero exit code yields IsFatalError 1 and
 * ErrorCode 1 with a null message, and (null, 0) leaves every field at zero.
 */
namespace GarsaLio.GalvoNix
{
	/// <summary>
	/// Holds the outcome of a synchronization run.
	/// </summary>
	public class SyncResult
	{
		private int isFatalError;
		private int exitCode;
		private int errorCode;
		private string errorMessage;

		public SyncResult(ErrorBuffer errorBuffer, int exCode)
		{
			exitCode = exCode;
			if(errorBuffer != null)
			{
				errorCode = errorBuffer.ErrorCode;
				errorMessage = errorBuffer.ErrorMessage;
				isFatalError = errorBuffer.IsFatalError;
			}
			else if(exitCode != 0)
			{
				isFatalError = 1;
				errorCode = 1;
			}
		}

		public int IsFatalError 
		{
			get {return isFatalError;}
		}
		public int ExitCode
		{
			get {return exitCode;}
		}
		public int ErrorCode
		{
			get {return errorCode;}
		}
		public string ErrorMessage
		{
			get {return errorMessage;}
		}
	}
}
