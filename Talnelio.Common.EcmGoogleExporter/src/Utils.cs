/*
 * Static helpers share no state with each other. They build a service-account credential acting
 * for a user, convert epoch milliseconds, hold a user name, capitalise a string, and pick an
 * unused folder name.
 */
using System;
using Google.Apis.Auth.OAuth2;
using System.Xml;
using System.Windows.Forms;
using Talnelio.Common.EcmExporter;
using System.Xml.Serialization;
using Google.Apis.Calendar.v3.Data;
using System.Security.Cryptography.X509Certificates;
using System.Resources;

namespace Talnelio.Common.EcmGoogleExporter
{
	static class Utils
	{
		#region CONST

		private const string KindCategory = @"http://schemas.google.com/g/2005#kind";
		private const string FolderCategory = "http://schemas.google.com/docs/2007/folders/{0}";
		private const string LabelsCategory = @"http://schemas.google.com/g/2005/labels";

		#endregion

		#region PRIVATE

		private readonly static XmlDocument doc = new XmlDocument();

		private static string _username;

		private static DateTime _photoInitialTimestamp = new DateTime(1970, 1, 1, 0, 0, 0, 0);

		#endregion

		#region PUBLIC

		/// <summary>
		/// The certificate key goes into the machine key store as exportable. Setting User makes
		/// the credential act for userName, limited to the given scopes.
		/// </summary>
		internal static ServiceCredential ImpersonateUser(string userName, params string[] scopes )
		{			
			X509Certificate2 cert = new X509Certificate2(EcmGoogleExporter.Certificate,"notasecret", 
				X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable);

			var initializer = new ServiceAccountCredential.Initializer("SERVICE_ACCOUNT_EMAIL_PLACEHOLDER");
			initializer.Scopes = scopes;
			initializer.User = userName;
			return new ServiceAccountCredential(initializer.FromCertificate(cert));

		}

		/// <summary>
		/// Counts milliseconds from the Unix epoch; for example, 1500 gives the epoch plus 1.5
		/// seconds.
		/// </summary>
		internal static DateTime GetPhotoTimestamp(UInt64 milliseconds)
		{
			return _photoInitialTimestamp.AddMilliseconds(milliseconds);
		}

		public static string Username
		{
			get
			{
				return _username;
			}
			set
			{
				_username = value;
			}
		}

		/// <summary>
		/// Only the first character is upper-cased with the current culture, so "report" becomes
		/// "Report". Null or empty input gives an empty string.
		/// </summary>
		public static string ToFirstLetterUpperCase(this string input)
		{
			if (string.IsNullOrEmpty(input))
				return string.Empty;

			var letters = input.ToCharArray();
			letters[0] = char.ToUpper(letters[0]);
			return new string(letters);
		}

		/// <summary>
		/// A non-blank name with no same-named subfolder is kept. Otherwise GetUnusedName gets the
		/// pattern name followed by {0}. The lookup uses the untrimmed name, and only the result is
		/// trimmed.
		/// </summary>
		internal static string GetUniqueName(Folder parent, string name,bool forFolder)
		{
			name = name != null && name.Trim() != string.Empty ? 
				parent.GetSubfolderByName(name) != null ?
				parent.GetUnusedName(name, name + "{0}", forFolder) : name :
				parent.GetUnusedName(name, name + "{0}", forFolder);

			return name.Trim();
		}

		#endregion
	}
}
