/*
 * Checks recipient lists and sends HTML mail over SMTP with SSL. The SendMail overloads start
 * SendMailAsync on a background thread and return true once the thread starts, so their result
 * says nothing about delivery. Send failures are only logged. SendMailAsync swaps one fixed
 * substring for another in the to, cc and bcc lists. It then builds the message with an optional
 * error note and attachment, and sends it with fixed credentials.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Authentication;
using System.Text.RegularExpressions;

namespace Talnelio.Common
{
    public static class EmailHelper
    {
        static readonly Regex EmailRegex = new Regex(df.bxy(42955), RegexOptions.Compiled);
        static readonly Regex EmailRegex2 = new Regex(df.bxy(42838), RegexOptions.Compiled);

        const string HOST = "smtp.gmail.com";
        const int PORT = 587;
        const string FROM_ADDRESS = "sender@mail.example";
        const string PASSWORD = "<PASSWORD>";

        /// <summary>
        /// Null or empty input, or the first entry failing EmailRegex, shows a message box and
        /// returns false. Entries split on StringSplits.SemiColon with empty entries dropped, so
        /// input made only of separators yields no entries and returns true.
        /// </summary>
        public static bool ToEmailIdValidate(string toAddresses)
        {
            if (!string.IsNullOrEmpty(toAddresses))
            {
                string[] totoAddresses = toAddresses.Split(StringSplits.SemiColon, StringSplitOptions.RemoveEmptyEntries);
                for (int j = 0; j < totoAddresses.Length; j++)
                {
                    string emaildId = totoAddresses[j];
                    if (!EmailRegex.IsMatch(emaildId))
                    {
                        MessageBoxes.MessageBoxManager.Instance.Show(null, df.bxy(41175));
                        return false;
                    }
                }
            }
            else
            {
                MessageBoxes.MessageBoxManager.Instance.Show(null, df.bxy(41175));
                return false;
            }
            return true;
        }

        /// <summary>
        /// True means only that the worker thread started; the SendMailAsync result is discarded.
        /// Background threads do not keep the process alive, so a mail still in progress at exit
        /// may not be sent.
        /// </summary>
        public static bool SendMail(string tomail, string subject, string body, string attachFile = null, string error = null, string cc = null, string bcc = null)
        {
            try
            {
                new System.Threading.Thread((_) =>
                {
                    SendMailAsync(tomail, subject, body, attachFile, error, cc, bcc);
                }){ IsBackground = true }.Start();
                return true;
            }
            catch (Exception e)
            {
            }
            return false;
        }

        /// <summary>
        /// Runs on the caller's thread and returns true only after SmtpClient.Send succeeds. Any
        /// exception is caught and logged, and the method returns false.
        /// </summary>
        public static bool SendMailAsync(string tomail, string subject, string body, string attachFile = null, string error = null, string cc = null, string bcc = null)
        {
            try
            {
				if (tomail != null)
                {
					if (tomail.Contains(df.bxy(41154)))
					{
						tomail = tomail.Replace(df.bxy(41154), df.bxy(41164));
                    }
                }
				if (cc != null)
                {
					if (cc.Contains(df.bxy(41154)))
					{
						cc = cc.Replace(df.bxy(41154), df.bxy(41164));
                    }
                }
                if (bcc != null)
                {
                    if (bcc.Contains(df.bxy(41154)))
                    {
                        bcc = bcc.Replace(df.bxy(41154), df.bxy(41164));
                    }
                }
                // A null tomail makes the MailMessage constructor throw, which the outer catch
                // logs at Normal level.
                using(MailMessage v = new MailMessage(df.bxy(41161), tomail))
                {
                    if (!string.IsNullOrEmpty(cc))
                    {
                        // MailAddressCollection.Add parses a comma-separated list, so one string
                        // can hold several addresses.
                        v.CC.Add(cc);
                    }
                    if (!string.IsNullOrEmpty(bcc))
                    {
                        v.Bcc.Add(bcc);
                    }
                    v.Subject = subject;
                    v.Body = body;
                    v.IsBodyHtml = true;
                    // The error text goes after the body, behind a fixed separator. Because
                    // IsBodyHtml is set, it is rendered as HTML.
                    if (!string.IsNullOrEmpty(error))
                    {
                        v.Body += df.bxy(41194) + error;
                    }
                    // An attachment problem never stops the send. A missing file or a failing
                    // Attachment constructor only puts a note in front of the body, and the
                    // failing case includes the exception text.
                    if (attachFile != null)
                    {
						if (System.IO.File.Exists(attachFile))
						{
							try
							{
								v.Attachments.Add(new Attachment(attachFile));
							}
							catch (Exception e)
							{
								v.Body = df.bxy(41120) + e?.ToString() + df.bxy(41027) + v.Body;
							}
						}
						else
						{
							v.Body = df.bxy(41089) + v.Body;
						}
					}

					// The using block disposes the MailMessage after the send, which also releases
					// the attachment's file.
					SmtpClient client = new SmtpClient(df.bxy(41038));
                    client.Port = PORT;
                    bool bSent = true;
                    // Every catch sets bSent to false, so the loop runs at most once. Success
                    // returns from inside it; any failure ends it and falls through to return
                    // false. Only failures other than AuthenticationException are logged, at High
                    // level.
                    while (bSent == true)
                    {
                        try
                        {
                            client.UseDefaultCredentials = false;
                            client.Credentials = new NetworkCredential(df.bxy(41161), df.bxy(41087));
                            client.Timeout = 60000;
                            client.DeliveryMethod = SmtpDeliveryMethod.Network;
                            client.EnableSsl = true;
                            client.Send(v);
                            return true;
                        }
                        catch (AuthenticationException exception)
                        {
                            bSent = false;
                        }
                        catch (Exception e)
                        {
                            bSent = false;
                            Log.WriteLine(LogLevel.High, df.bxy(41000), df.bxy(42972), e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Normal, df.bxy(41000), df.bxy(42972), e);
            }
            return false;
        }


        /// <summary>
        /// Sends to Options.OptionNotificationEmailId with no cc, bcc or error text. The address is
        /// read when the thread runs, not when this method is called.
        /// </summary>
        public static bool SendMail(string subject, string body, string attachFile = null)
        {
            try
            {
                new System.Threading.Thread((_) =>
                {
					SendMailAsync(Options.OptionNotificationEmailId, subject, body, attachFile);
                }) {IsBackground = true }.Start();
                return true;
            }
            catch (Exception e)
            {
            }
            return false;
        }
    }
}
