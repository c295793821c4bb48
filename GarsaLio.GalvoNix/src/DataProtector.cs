/*
 * Encrypts and decrypts strings and byte arrays in two separate ways that cannot read each other's
 * output: a native library scheme that produces base64 text, and Windows DPAPI through
 * CryptProtectData and CryptUnprotectData. The static string Encrypt and Decrypt turn text into
 * UTF-16 bytes, run them through a machine-store instance and convert the cipher to or from
 * base64. The instance methods copy managed arrays into unmanaged HGlobal blobs, choose flags from
 * the store, call Crypt32, then copy the output blob back and free it. Encryption failures surface
 * as wrapped exceptions, while decryption failures surface as a null result.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace GarsaLio.GalvoNix
{

    /// <summary>
    /// Thrown by the byte-array Encrypt when CryptProtectData reports failure, with the system
    /// message text appended. That method's outer catch rewraps it, so callers find it as the
    /// InnerException of a plain Exception.
    /// </summary>
    public class DataProtectorException : Exception
    {
        public DataProtectorException() : base() { ; }
        public DataProtectorException(string message) : base(message) { ; }
        public DataProtectorException(string message, Exception innerException) : base (message, innerException) { ; }
    }

	public class DataProtector
	{
        /// <summary>
        /// The returned int is used as the byte length of the output, and out_buf_ret receives a
        /// native buffer that callers later pass to WrapperBase.rbc_free.
        /// </summary>
        [DllImport("rbtp.dll", CallingConvention=CallingConvention.Cdecl)]
        public static extern int rbc_default_encrypt_b64(
            IntPtr in_data, 
            int    in_data_len, 
            ref IntPtr out_buf_ret 
        );

        [DllImport("rbtp.dll", CallingConvention=CallingConvention.Cdecl)]
        public static extern int rbc_default_decrypt_b64(
        IntPtr in_data, 
        int in_data_len, 
        ref IntPtr out_buf_ret
        );

        [DllImport("rbtp.dll", CallingConvention=CallingConvention.Cdecl)]
        public static extern int rbc_decrypt_buffer_with_attributes(
            IntPtr args, 
            IntPtr context, 
            IntPtr crypt_engine, 
            [Out, MarshalAs(UnmanagedType.LPStr)]
            string encrypt_key, 
            IntPtr error_buf, 
            IntPtr encrypted_buffer, 
            int encrypted_buf_len, 
            ref IntPtr outbuf
            );

        [DllImport("rbtp.dll", CallingConvention=CallingConvention.Cdecl)]
        public static extern int rbc_encrypt_buffer_with_attributes(
            IntPtr args, 
            IntPtr context, 
            IntPtr crypt_engine, 
            [
                Out, 
                MarshalAs(UnmanagedType.LPStr)
            ]
            string encrypt_key, 
            IntPtr error_buf, 
            IntPtr inbuf, 
            int inbuf_len, 
            ref IntPtr outbuf 
            );


        /// <summary>
        /// Sequential layout keeps the field order the native struct expects. InitPromptstruct
        /// fills it so that no prompt is shown.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)] 
            internal struct CRYPTPROTECT_PROMPTSTRUCT
        {
            public Int32 cbSize;
            public Int32 dwPromptFlags;
            public IntPtr hwndApp;
            public
                String szPrompt;
        }

        /// <summary>
        /// cbData is the byte count of the unmanaged memory at pbData. Both are zero in a freshly
        /// constructed blob, which the cleanup code relies on.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
            internal struct DATA_BLOB
        {
            public int cbData;
            public IntPtr pbData;
        }


		/// <summary>
		/// SetLastError lets Encrypt read the failure code with Marshal.GetLastWin32Error right
		/// after the call.
		/// </summary>
		[DllImport("Crypt32.dll", SetLastError=true, CharSet=System.Runtime.InteropServices.CharSet.Auto)]

		private static extern bool 
			CryptProtectData(
			ref DATA_BLOB pDataIn, 
			String szDataDescr,
			ref DATA_BLOB pOptionalEntropy, 
			IntPtr pvReserved, 
			ref CRYPTPROTECT_PROMPTSTRUCT pPromptStruct,
			int dwFlags, 
			ref DATA_BLOB pDataOut 
			);


		[DllImport("Crypt32.dll", SetLastError=true, CharSet=System.Runtime.InteropServices.CharSet.Auto)]

		private static extern bool 
			CryptUnprotectData(
			ref DATA_BLOB pDataIn, 
			String szDataDescr,
			ref DATA_BLOB pOptionalEntropy,
			IntPtr pvReserved, 
			ref CRYPTPROTECT_PROMPTSTRUCT pPromptStruct,
			int dwFlags, 
			ref DATA_BLOB pDataOut 
			);

		
		[DllImport("kernel32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		unsafe static extern int FormatMessage(int dwFlags, ref IntPtr lpSource, 
			int dwMessageId, int dwLanguageId, ref String lpBuffer, 
			int nSize, IntPtr* Arguments );




		const int CRYPTPROTECT_UI_FORBIDDEN  = 0x1;
		const int CRYPTPROTECT_LOCAL_MACHINE = 0x4;

        /// <summary>
        /// Decides both the DPAPI flags and whether the entropy bytes are passed to Crypt32 at all.
        /// </summary>
        private Store _store;

		// Public constructor takes a store.
		public DataProtector(Store store)
		{
			_store = store;
		}


        // Encrypt string to base64 uuencode string using the
        // native library methods. DataProtector.Encrypt uses Microsoft methods
        // and is not compatible with this method
        public static string CreateUserInfoString(string dataToEncrypt)
        {
            // The same UTF-8 encoding turns the input into bytes and the native output back into
            // text.
            UTF8Encoding encodingType = new UTF8Encoding();
            byte[] inBuffer = encodingType.GetBytes(dataToEncrypt);
            string encodedBuffer = null;
            int inBufferLen = inBuffer.Length;
            int outBufferLen = 0;

            unsafe
            {
                // Pinning keeps the garbage collector from moving the array while native code
                // reads through the pointer.
                fixed (byte* inBufferIn = inBuffer) // pin
                {		
                    IntPtr outBuffer  = IntPtr.Zero;
                    
                    outBufferLen = rbc_default_encrypt_b64((IntPtr)inBufferIn, inBufferLen, ref outBuffer);

                    // A zero or negative length means there is no output, and the method returns
                    // null.
                    if (outBufferLen > 0)
                    {
                        byte[] outBytes = new byte[outBufferLen];
                        Marshal.Copy(outBuffer, outBytes, 0, outBufferLen);
                        encodedBuffer = encodingType.GetString(outBytes);
                    }

                    // Called whether or not output was produced, so outBuffer may still be
                    // IntPtr.Zero here.
                    WrapperBase.rbc_free(ref outBuffer);
                }
            }
            return encodedBuffer;
        }

        // Decrypt a base64 string generated either through
        // this mechanism or through the native library
        // mechanism. It is not compatible with either the generic
        // encrypted decrypt functions
        public static string DecodeUserInfoString(string b64EncryptedString)
        {
            UTF8Encoding encodingType = new UTF8Encoding();        
            byte[] inBuffer = encodingType.GetBytes(b64EncryptedString);
            string decodedBuffer = null;
            int inBufferLen = inBuffer.Length;
            int outBufferLen = 0;

            unsafe
            {
                fixed (byte* inBufferIn = inBuffer) // pin
                {
                    IntPtr outBuffer  = IntPtr.Zero;
                                    
                    // Same protocol as the encrypt call: the return value is the output length and
                    // the buffer is released afterwards.
                    outBufferLen = rbc_default_decrypt_b64((IntPtr)inBufferIn, inBufferLen, ref outBuffer);
                    if(outBufferLen > 0)
                    {
                        byte[] outBytes = new byte[outBufferLen];
                        Marshal.Copy(outBuffer, outBytes, 0, outBufferLen);
                        decodedBuffer = encodingType.GetString(outBytes);
                    }
                    WrapperBase.rbc_free(ref outBuffer);
                }
            }
            return decodedBuffer;
        }

        /// <summary>
        /// Null or empty text returns null without calling DPAPI. The text is encoded as UTF-16, so
        /// "ab" becomes 4 bytes.
        /// </summary>
        public static string Encrypt(string dataToEncrypt, string encodingPhrase)
        {
            if (String.IsNullOrEmpty(dataToEncrypt))
                return null;

            Encoding encoder = Encoding.Unicode;

			byte[] plaintextBytes = Encoding.Unicode.GetBytes(dataToEncrypt);
			byte[] entropyBytes = new byte[0];
			// A null or empty phrase leaves a zero-length entropy array. The machine store always
			// passes entropy to Crypt32.
			if (!String.IsNullOrEmpty(encodingPhrase))
				entropyBytes = encoder.GetBytes(encodingPhrase);
            
			DataProtector dataProtect = new DataProtector(Store.MachineStore);
			byte[] cipherbytes = dataProtect.Encrypt(plaintextBytes, entropyBytes);
			string cipherText  = Convert.ToBase64String(cipherbytes);

			return cipherText;
		}


		/// <summary>
		/// The phrase must match the one used by Encrypt, because DPAPI refuses to unprotect with
		/// different entropy, and this method then returns null.
		/// </summary>
		public static string Decrypt(string dataToDecrypt, string encoderPhrase)
		{
			Encoding encoder = Encoding.Unicode;
			// Invalid base64 makes Convert throw a FormatException, and nothing here catches it.
			byte[] cipherbytes = Convert.FromBase64String(dataToDecrypt);
			byte[] entropyBytes = new byte[0];
			if(!String.IsNullOrEmpty(encoderPhrase))
				entropyBytes = encoder.GetBytes(encoderPhrase);

			DataProtector dataProtect = new DataProtector(Store.MachineStore);
			byte[] plaintextBytes = dataProtect.Decrypt(cipherbytes, entropyBytes);
            if (plaintextBytes == null)
                return null;

            // An empty decrypted result is also reported as null.
            if(plaintextBytes.Length > 0)
            {
                string plainText = encoder.GetString(plaintextBytes);
                return plainText;
            }

            return null; 
		}


		public byte[] Encrypt(byte[] plainText)
		{
            return this.Encrypt(plainText, new byte[0]); 
		}
			
		
		/// <summary>
		/// A null plainText fails during marshalling, and that failure is rethrown and then wrapped
		/// again by the outer catch. The original exception therefore ends up two InnerException
		/// levels deep.
		/// </summary>
		public byte[] Encrypt(byte[] plainText, byte[] entropyText)
		{
			bool retVal=false;
			DATA_BLOB plainTextBlob = new DATA_BLOB();
			DATA_BLOB cipherTextBlob = new DATA_BLOB();
			DATA_BLOB entropyBlob = new DATA_BLOB();
			CRYPTPROTECT_PROMPTSTRUCT prompt = new CRYPTPROTECT_PROMPTSTRUCT();
			InitPromptstruct(ref prompt);

			int flags = 0;

			try
			{
				try
				{
					int iLength = plainText.Length;
				
					plainTextBlob.pbData = Marshal.AllocHGlobal(iLength); 
					
					if(plainTextBlob.pbData == IntPtr.Zero)
						throw new OutOfMemoryException("Unable to allocate memory for buffer.");  

					plainTextBlob.cbData = iLength;
                
					Marshal.Copy(plainText, 0, plainTextBlob.pbData, iLength);        
				}
				catch(Exception ex)
				{
					// Every marshalling failure is rewrapped here before the outer catch wraps it
					// once more.
					throw new Exception("Exception marshalling data.", ex);
				}



				// In the machine store the flags are 0x4 | 0x1 = 0x5 and the entropy is copied. In
				// any other store entropyBlob stays zeroed, so entropyText is ignored.
				if (_store == Store.MachineStore)
				{
					// using CRYPTPROTECT_LOCAL_MACHINE and CRYPTPROTECT_UI_FORBIDDEN in the flags
					flags = CRYPTPROTECT_LOCAL_MACHINE | CRYPTPROTECT_UI_FORBIDDEN;

	                int entLength;
					try
					{
						entLength = entropyText.Length;
						entropyBlob.pbData = Marshal.AllocHGlobal(entLength);
						if(entropyBlob.pbData == IntPtr.Zero)
							throw new OutOfMemoryException("Unable to allocate entropy data buffer.");   

						Marshal.Copy(entropyText, 0, entropyBlob.pbData, entLength);


						entropyBlob.cbData = entLength;
					}
					catch(Exception ex)
					{
						throw new Exception("Exception entropy marshalling data. " ,ex);
					}
				}
				else
					//only using CRYPTPROTECT_UI_FORBIDDEN in the flags
					flags = CRYPTPROTECT_UI_FORBIDDEN;

				// Passes a null description and a prompt struct with no UI.
				// CRYPTPROTECT_UI_FORBIDDEN is set in both branches.
				retVal = CryptProtectData(
					ref plainTextBlob, null, ref entropyBlob, 
					IntPtr.Zero, ref prompt, flags, ref cipherTextBlob); 

				if (!retVal)
					throw new DataProtectorException("Encryption failed. "+ GetErrorMessage(Marshal.GetLastWin32Error()));
			}
			catch(Exception e)
			{
				throw new Exception("Exception encrypting.", e);
			}
			finally
			{
				// Runs whether or not the call succeeded, so the unmanaged copies of the input
				// never outlive the method. A zero pointer means nothing was allocated.
				if(plainTextBlob.pbData != IntPtr.Zero)
					Marshal.FreeHGlobal(plainTextBlob.pbData);
				if(entropyBlob.pbData != IntPtr.Zero)
					Marshal.FreeHGlobal(entropyBlob.pbData);
			}



			// The output blob is allocated by Crypt32, copied into a managed array and released;
			// FreeHGlobal is LocalFree on Windows.
			byte[] cipherText = new byte[cipherTextBlob.cbData];		
			Marshal.Copy(cipherTextBlob.pbData, cipherText, 0, cipherTextBlob.cbData);
			Marshal.FreeHGlobal(cipherTextBlob.pbData);
			return cipherText;
		}
			
		public byte[] Decrypt(byte[] cipherText)
		{
			return this.Decrypt(cipherText, new byte[0]);
		}

		/// <summary>
		/// Exceptions raised inside the try are swallowed. The result depends only on whether
		/// Crypt32 filled the output blob, so failure returns null.
		/// </summary>
		public byte[] Decrypt(byte[] cipherText, byte[] entropyText)
		{
			bool retVal = false;
			DATA_BLOB plainTextBlob = new DATA_BLOB();
			DATA_BLOB cipherBlob = new DATA_BLOB();
			CRYPTPROTECT_PROMPTSTRUCT prompt = new CRYPTPROTECT_PROMPTSTRUCT();
			InitPromptstruct(ref prompt);

			try
			{
				try
				{
					int iLength = cipherText.Length;
					cipherBlob.pbData = Marshal.AllocHGlobal(iLength); 
					if(cipherBlob.pbData == IntPtr.Zero)
						throw new OutOfMemoryException("Unable to allocate cipherText buffer." );         
					cipherBlob.cbData = iLength;
					Marshal.Copy(cipherText, 0, cipherBlob.pbData, cipherBlob.cbData);
				}
				catch(Exception ex)
				{
					throw new Exception("Exception marshalling data.", ex);
				}

				DATA_BLOB entropyBlob = new DATA_BLOB();
				
				int dwFlags;
				// Mirrors Encrypt: the machine store uses flags 0x5 plus entropy, and any other
				// store uses 0x1 with an empty entropy blob.
				if (_store == Store.MachineStore)
				{
					dwFlags = CRYPTPROTECT_LOCAL_MACHINE | CRYPTPROTECT_UI_FORBIDDEN;
					try
					{
						int iLength = entropyText.Length;
						entropyBlob.pbData = Marshal.AllocHGlobal(iLength);
						if(entropyBlob.pbData == IntPtr.Zero)
							throw new OutOfMemoryException("Unable to allocate entropy buffer.");        
											
						entropyBlob.cbData = iLength;
						Marshal.Copy(entropyText, 0, entropyBlob.pbData, iLength);
					}
					catch(Exception ex)
					{
						throw new Exception("Exception entropy marshalling data. " , ex);
					}
				}
				else
				{
					dwFlags = CRYPTPROTECT_UI_FORBIDDEN;
				}

				retVal = CryptUnprotectData(
					ref cipherBlob, null, ref entropyBlob, IntPtr.Zero, 
					ref prompt, dwFlags, ref plainTextBlob);

				// Released whether or not the data could be unprotected.
				if(cipherBlob.pbData != IntPtr.Zero)
					Marshal.FreeHGlobal(cipherBlob.pbData); 
				if(entropyBlob.pbData != IntPtr.Zero)
					Marshal.FreeHGlobal(entropyBlob.pbData);
			}
			catch
			{
				// The flag is reset, but the outcome is still decided by checking
				// plainTextBlob.pbData below.
				retVal = false;
			}
    

            // The output pointer is set only when CryptUnprotectData succeeded. The bytes are
            // copied into a managed array before the native buffer is released.
            if(plainTextBlob.pbData != IntPtr.Zero)
            {        
			    byte[] plainText = new byte[plainTextBlob.cbData];
			    Marshal.Copy(plainTextBlob.pbData, plainText, 0, plainTextBlob.cbData);
			    Marshal.FreeHGlobal(plainTextBlob.pbData);
			    return plainText;
            }

            return null;
		}


		/// <summary>
		/// Sets cbSize to the marshalled size of the struct and clears the other fields, so no
		/// prompt text or owner window is supplied.
		/// </summary>
		private void InitPromptstruct(ref CRYPTPROTECT_PROMPTSTRUCT ps)
		{
			// Sized with Marshal.SizeOf rather than sizeof because the string field is marshalled
			// as a pointer. On a 64-bit process that is 4 + 4 + 8 + 8 = 24 bytes.
			ps.cbSize = Marshal.SizeOf(typeof(CRYPTPROTECT_PROMPTSTRUCT));
			ps.dwPromptFlags = 0;
			ps.hwndApp = IntPtr.Zero;
			ps.szPrompt = null;
		}

	
		// Description: Use this public static method to get descriptive error messages from an error number.
		// Parameters: Integer error number
		// Returns: String error message 
		static unsafe String GetErrorMessage(int errorCode)
		{
			// The combined flags are 0x100 | 0x1000 | 0x200 = 0x1300, which asks the system for
			// its own message text without inserting arguments.
			int FORMAT_MESSAGE_ALLOCATE_BUFFER = 0x00000100;
			int FORMAT_MESSAGE_IGNORE_INSERTS  = 0x00000200;
			int FORMAT_MESSAGE_FROM_SYSTEM     = 0x00001000;
			int messageSize = 255;

			string lpMsgBuf = "";         
			IntPtr ptrlpSource = new System.IntPtr();
			IntPtr prtArguments = new System.IntPtr();

			// Call Windows API method
            int dwFlags = FORMAT_MESSAGE_ALLOCATE_BUFFER | FORMAT_MESSAGE_FROM_SYSTEM | FORMAT_MESSAGE_IGNORE_INSERTS;
			// A return of 0 means no text was produced. The exception thrown in that case replaces
			// the DataProtectorException in Encrypt, and Encrypt's outer catch still wraps it.
			int retVal = FormatMessage( dwFlags, ref ptrlpSource, errorCode, 0, ref lpMsgBuf, messageSize, &prtArguments);

			if (0 == retVal)
				throw new Exception("Failed to format message for error code " 
                        + errorCode + ". ");
		
			return lpMsgBuf;
		}



	}
}
