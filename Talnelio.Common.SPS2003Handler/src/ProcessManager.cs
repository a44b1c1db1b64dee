/*
 * Starts an external program with no window, optionally under other credentials, and keeps only
 * its process id. Close and IsRunning later look the process up again by that id.
 */
#region Using directives

using System.Diagnostics;
using System.Net;
using System.Security;

#endregion

namespace Talnelio.Common.SPS2003Handler
{
	/// <summary>
	/// Class ProcessManager.
	/// </summary>
	public class ProcessManager
	{
		#region === Attributes ===
		/// <summary>
		/// Zero before start; -1 after Close, which makes IsRunning report false.
		/// </summary>
		private int _processId = 0;
		#endregion === Attributes ===

		#region === Constructors ===
		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessManager"/> class.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="arguments">The arguments.</param>
		/// <param name="cred">The credentials.</param>
		public ProcessManager(string fileName, string arguments, NetworkCredential cred)
		{
		   ProcessStartInfo psi = new ProcessStartInfo(fileName, arguments);
			psi.UseShellExecute = false;
			// Credentials apply only when both user name and password are non-empty; otherwise the
			// program runs as the current user.
			if (cred.UserName != string.Empty && cred.Password != string.Empty)
			{
				psi.UserName = cred.UserName;
			   psi.Domain = cred.Domain;
				// ProcessStartInfo.Password accepts only a SecureString, so the plain password is
				// copied into one character by character.
				SecureString pass = new SecureString();
				string password = cred.Password;
				for (int i = 0; i < password.Length; i++)
				{
					char c = password[i];
					pass.AppendChar(c);
				}
				psi.Password = pass;
			}
			psi.CreateNoWindow = true;
			psi.LoadUserProfile = false;

			Process process = Process.Start(psi);
			_processId = process.Id;

		}


#endregion === Constructors ===

		#region === Methods ===

		/// <summary>
		/// Closes this instance.
		/// </summary>
		public void Close()
		{
			try
			{
				Process p=null;
				// Skips the lookup when no id was recorded or Close already ran.
				if (_processId > 0)
				{
					p=Process.GetProcessById(_processId);
				}
				if (p!=null)
				{
					p.Kill();
					p.Close();
					p.Dispose();
				}
			}
			catch
			{
			}
			finally
			{
				_processId = -1;
			}
		}


		internal bool IsRunning()
		{
			try
			{
				Process p = Process.GetProcessById(_processId);
				// A process that exists but is not responding is reported as not running.
				return p.Responding;
			}
			catch
			{
				return false;
			}
		}

		#endregion === Methods ===
	}
}
