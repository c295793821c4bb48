/*
 * Sends plain-text mail through an SMTP server whose host, port, SSL flag, credentials and
 * addresses come from the GlobalSettings loaded for a user name. SendMessageTo mails
 * caller-supplied text to a given address, while Send mails a sync notification to the configured
 * log address and can attach a log file. Both apply the same fallbacks for sender and port, then
 * either authenticate as the current Windows user or use a stored user name and password. Both
 * report failure by returning false and, when an exception was caught, by filling the ref error
 * string. The second region holds raw-socket helpers that exchange SMTP commands and reply codes,
 * and a routine that prints mail account values from the registry to the console.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Net.Mail;
using System.Net;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.IO;

namespace GarsaLio.GalvoNix
{
	public class SmtpDirect
	{
        #region Main Method
        /// <summary>
        /// Returns false without touching errorMesg when the host, recipient or message is empty;
        /// errorMesg is written only when building or sending throws. A null fromAddress takes
        /// LogMailFrom, while an empty one is kept and then replaced by the fallback sender below.
        /// </summary>
        public static bool SendMessageTo(string username,string message,string subject,string toAddress, string fromAddress, ref string errorMesg)
        {
            GlobalSettings settings = GlobalSettings.LoadSettings(username);

            string smtpHost = settings.SmtpServer;
            string smtpUser = settings.SmtpUser;
            string smtpPass = null;
            int port = settings.SmtpPort;
            string fromAddr = (fromAddress != null ? fromAddress : settings.LogMailFrom);
            bool useSsl = settings.SmtpUseSSL;
            bool useDncServer = settings.SmtpUseDNC;
            StringBuilder errors = new StringBuilder();

            if (String.IsNullOrEmpty(smtpHost))
            {
                return false;
            }

            if (String.IsNullOrEmpty(toAddress))
            {
                return false;
            }

            if (String.IsNullOrEmpty(message))
            {
                return false;
            }

            // Use blank email address
            if (String.IsNullOrEmpty(fromAddr))
            {
                fromAddr = "sync_user@mailer.example";
            }

            // Decrypt password
            if(!String.IsNullOrEmpty(settings.SmtpPass))
            {
                // Decryption runs only for a non-empty stored password; otherwise smtpPass stays
                // null and is later passed to the credential as "".
                smtpPass = DataProtector.Decrypt(settings.SmtpPass, GlobalSettings.smtpPTKey);
            }

            // Use default port
            if (port == 0)
            {
                // A port of 0 means none is configured: SSL picks 465 and plain picks 25, the
                // usual SMTP ports. Any nonzero port is used as is.
                if (useSsl)
                {
                    port = 465;
                }
                else
                {
                    port = 25;
                }
            }

            SmtpClient smClient = null;
            MailMessage msg = null;
            try
            {
                // Logon to smarthost
                smClient = new SmtpClient(smtpHost);
                smClient.Port = port;
                smClient.EnableSsl = useSsl;

                // Don't send default credentials
                smClient.UseDefaultCredentials = false;

                smClient.DeliveryMethod = SmtpDeliveryMethod.Network;

                // With default credentials SmtpClient signs in as the current Windows user and the
                // stored user name and password are ignored. Otherwise a credential is attached
                // only when a user name is set, so an empty user name sends without
                // authentication.
                if (useDncServer)
                {
                    smClient.UseDefaultCredentials = true;
                }
                else
                {
                    if (!String.IsNullOrEmpty(smtpUser))
                    {
                        smClient.Credentials = new NetworkCredential(String.IsNullOrEmpty(smtpUser) ? "" : smtpUser, String.IsNullOrEmpty(smtpPass) ? "" : smtpPass, null);
                    }
                }
                // Prepare message
                msg = new MailMessage(fromAddr,toAddress);
				msg.Body = message;
                msg.Subject = subject;

                // Send the message
                smClient.Send(msg);

            }
            catch (Exception e)
            {
                // Every failure in this block, such as a malformed address, a refused connection
                // or a rejected login, becomes one error line and is not rethrown.
                errors.Append("Sending message failed: " + e.Message);
            }
            finally
            {
                // Runs on success and on failure, so the message and client are released before
                // the result is returned.
                if (msg != null) msg.Dispose();
                if (smClient != null) smClient.Dispose();
            }

            if (errors.Length > 0)
            {
                errorMesg = errors.ToString();
                return false;
            }

            return true;
        }


		/// <summary>
		/// Sends to LogMailAddress rather than a caller-given address, and the subject always
		/// carries syncName and body. Returns false with errorMesg untouched when the host or the
		/// log address is empty; an empty body is not rejected.
		/// </summary>
		public static bool Send(string username,string syncName, string body, string logpath, bool isMailTest,ref string errorMesg)
		{
            GlobalSettings settings = GlobalSettings.LoadSettings(username);

            string smtpHost = settings.SmtpServer;
            string smtpUser = settings.SmtpUser;
            string smtpPass = null;
            int port = settings.SmtpPort;
            string toAddr = settings.LogMailAddress;
            string fromAddr = settings.LogMailFrom;
            bool useSsl = settings.SmtpUseSSL;
            bool useDncServer = settings.SmtpUseDNC;
            StringBuilder errors = new StringBuilder();

			if (String.IsNullOrEmpty(smtpHost))
			{
				return false;
			}

			if (String.IsNullOrEmpty(toAddr))
			{
				return false;
			}

            // Use blank email address
            if (String.IsNullOrEmpty(fromAddr))
            {
                fromAddr = "sync_user@mailer.example";
            }

		    // Decrypt password
            if(!String.IsNullOrEmpty(settings.SmtpPass))
            {
                smtpPass = DataProtector.Decrypt(settings.SmtpPass, GlobalSettings.smtpPTKey);
            }

            // Use default port
            if (port == 0)
            {
                if (useSsl)
                {
                    port = 465;
                }
                else
                {
                    port = 25;
                }
            }

			SmtpClient smClient = null;
			MailMessage msg = null;
			try
			{
				// Prepare message
				msg = new MailMessage(fromAddr,toAddr);
				// The subject repeats the body text. For example, syncName "Docs" and body
				// "finished " give "GarsaLio Docs: finished ".
				msg.Subject = "GarsaLio " + syncName + ": " + body;
				
				// Test mode uses a fixed body and never attaches the log, but the subject still
				// repeats syncName and body.
				if (isMailTest)
				{
                    msg.Body = "GarsaLio Notification Email Test! ";
				}
				else
				{
                    // For example, syncName "Docs" and body "finished " give "GarsaLio Docs:
                    // finished at " followed by the local time and a newline, because "at " is
                    // appended directly after body.
                    msg.Body = "GarsaLio " + syncName + ": " + body + "at " + DateTime.Now + Environment.NewLine;
					
					if(!String.IsNullOrEmpty(logpath))
					{
						msg.Body += " Log attached";
                        // If the log cannot be opened, for example because the file is missing,
                        // the message is still sent without it. The method then returns false with
                        // "Error attaching log" in errorMesg, and if sending also fails both texts
                        // are joined.
                        try
                        {
                            Attachment logfile = new Attachment(logpath,"application/octet-stream");

                            // Mark file creation, last access and last write times
                            System.Net.Mime.ContentDisposition disposition = logfile.ContentDisposition;
                            // Copies the file's creation, write and access times into the
                            // attachment's Content-Disposition header.
                            disposition.CreationDate = System.IO.File.GetCreationTime(logpath);
                            disposition.ModificationDate = System.IO.File.GetLastWriteTime(logpath);
                            disposition.ReadDate = System.IO.File.GetLastAccessTime(logpath);

                            if(logfile != null)
							    msg.Attachments.Add(logfile);
                        }
                        catch (Exception e)
                        {
							errors.Append("Error attaching log: " + e.Message);
                        }
					}
				}

				// Logon to smarthost
				smClient = new SmtpClient(smtpHost);
                smClient.Port = port;
                smClient.EnableSsl = useSsl;
				
				// Don't send default credentials
				smClient.UseDefaultCredentials = false;
								
				smClient.DeliveryMethod = SmtpDeliveryMethod.Network;

                // The same credential choice as in SendMessageTo: either the current Windows user,
                // or a stored user name with the password or "".
                if (useDncServer)
                {
                    smClient.UseDefaultCredentials = true;
                }
                else
                {
                    if (!String.IsNullOrEmpty(smtpUser))
                    {
                        smClient.Credentials = new NetworkCredential(String.IsNullOrEmpty(smtpUser) ? "" : smtpUser, String.IsNullOrEmpty(smtpPass) ? "" : smtpPass, null);
                    }
                }
				
				
				// Send the message
				smClient.Send(msg);
				
			}
			catch (Exception e)
			{
				// Names the sync in the message so the caller can tell which run failed to mail.
				errors.Append("Mailing log failed for " + syncName + ": " + e.Message);
			}
			finally
			{
				// Disposing the message also closes the attached log file.
				if (msg != null) msg.Dispose();
				if (smClient != null) smClient.Dispose();
			}

			// Errors can come from the attachment step alone, so false here does not always mean
			// that no mail was sent.
			if (errors.Length > 0)
			{
				errorMesg = errors.ToString();
				return false;
			}

			return true;
		}
        #endregion

        #region SMTP Direct (Not Used anymore)		
        /// <summary>
        /// Standard SMTP reply codes: 220 service ready, 250 action completed, 354 start mail
        /// input, 221 closing the connection.
        /// </summary>
        enum SMTPResponse : int
		{CONNECT_SUCCESS=220,
			GENERIC_SUCCESS=250,
			DATA_SUCCESS=354,
			QUIT_SUCCESS=221
		}
        /// <summary>
        /// Encodes as ASCII, so characters outside that range are sent as '?', and passes the whole
        /// buffer to a single Send call.
        /// </summary>
        private static void Senddata(Socket s, string msg)
         		{
			byte[] outbytes=System.Text.Encoding.ASCII.GetBytes(msg);
			s.Send(outbytes, 0, outbytes.Length, SocketFlags.None);
		}

        /// <summary>
        /// Waits for a reply and compares its three-digit code with the expected one. For example,
        /// "250 OK" parses to 250 and matches GENERIC_SUCCESS, so it returns true; "550 ..."
        /// returns false.
        /// </summary>
        private static bool Check_Response(Socket s, SMTPResponse response_expected)
		{
			string sResponse,sCode;
			Int32 iCode;
			byte[] bytes=new byte[1024];

			// Polls every 100 ms until bytes are waiting, with no time limit.
			while (s.Available == 0)
			{
				System.Threading.Thread.Sleep(100);
			}
			s.Receive(bytes, 0, s.Available, SocketFlags.None);
			sResponse=System.Text.Encoding.ASCII.GetString(bytes);
			//is it the code we are looking for?
			sCode=sResponse.Substring(0,3);
			// Throws FormatException when the first three characters are not digits.
			iCode=System.Convert.ToInt32(sCode);
			if (iCode != (Int32)response_expected)
			{
				return false;
			}

			return true;
		}

        /// <summary>
        /// Reads byte-array values from a profile subkey under the current user, decodes them as
        /// ASCII and prints them, then blocks until a key is pressed.
        /// </summary>
        public static void ReadSettings()
		{
			RegistryKey root = Registry.CurrentUser;
			root = root.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\Windows" + " Messaging Subsystem\\Profiles\\Outlook\\9375CFF0413111d3B88A00104B2A6676\\00000004");
			ASCIIEncoding ascii = new ASCIIEncoding();

			// A missing subkey makes OpenSubKey return null, so nothing is printed. A missing
			// value comes back as null and makes GetString throw.
			if(root != null)
			{
				byte[] account = (byte[])root.GetValue("Account Name");
				byte[] disp = (byte[])root.GetValue("Display Name");
				byte[] email = (byte[])root.GetValue("Email");
				byte[] pop3 = (byte[])root.GetValue("POP3 Server");
                byte[] user = (byte[])root.GetValue("POP3 User");
				byte[] smtp  = (byte[])root.GetValue("SMTP Server");

				Console.Write("Account Name: " + ascii.GetString(account).ToString() + "\n" 
					+ "Display Name: " + ascii.GetString(disp).ToString() + "\n" 
					+ "Email: " + ascii.GetString(email).ToString() + "\n"
					+ "POP3 Server: " + ascii.GetString(pop3).ToString() + "\n"
					+ "POP3 User: " + ascii.GetString(user).ToString() + "\n"
					+ "SMTP Server: " + ascii.GetString(smtp).ToString()
					);
				Console.ReadKey();
			}
		}
        #endregion
		
	}
}
