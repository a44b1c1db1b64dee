/*
 * Keeps the process-wide license state in static fields and connects the saved license file, a
 * locally generated trial key and callers. Initialize must run first. It loads the saved license
 * and parks it as the temporary key if it is invalid. If loading fails, it builds a 14-day trial
 * key and saves it through SetKey. GetKey and SetKey share one lock, and SetKey writes the file
 * only when the key ID changes.
 */
using System;
using Talnelio.Common.Branding;

namespace Talnelio.Common.License
{
	/// <summary>
	/// Automatically loads, saves and allows to search for licences.
	/// </summary>
	public static class LicenseManager
	{
		static string m_syncObj = "";
		/// <summary>
		/// Set only by Initialize's validity check or by SetKey; GetKey throws while it is null.
		/// </summary>
		static LicenseKey m_validatedKey;
		/// <summary>
		/// Holds a loaded but invalid key so the update form can still show it.
		/// </summary>
		static LicenseKey m_temporaryKey;

		/// <summary>
		/// Attempts to automatically initialize the active license.
		/// </summary>
		/// <returns>True if a valid license has been found and validated.</returns>
		public static bool Initialize()
		{
			m_temporaryKey = null;
			m_validatedKey = null;
			try
			{
				m_validatedKey = new LicenseFileHandler().LoadLicense();
				Branding.Branding.ProductBranding = m_validatedKey.ProductBranding;
			}
			catch (Exception ex)
			{
				Log.WriteLine(LogLevel.Error, typeof(LicenseManager).Name,
					"Failed to load saved license: {0}", ex);

				// Temporarily extend trial period
				LicenseKey key = new LocalKeyHandler().LoadLicense();
				// The dates are rebased on every failed load, so failures on day 0 and on day 10
				// each give an expiry 14 days after that call.
				key.GenerationDate = DateTime.Now;
				key.ExpirationDate = DateTime.Now.AddDays(14);

				// After changing the generation and expiration dates, we need to re-set the license key
				// so it gets stored in a valid state (e.g. for resuming trial period after application restart)
				SetKey(key);

				// SetKey found m_validatedKey null and stored the trial key, so GetKey succeeds
				// even though this returns false.
				return false;
			}

			// continue trial, validate key
			if (!m_validatedKey.IsValid())
			{
				m_temporaryKey = m_validatedKey;
				m_validatedKey = null;

				return false;
			}

			return true;
		}

		/// <summary>
		/// gets the saved License
		/// </summary>
		/// <returns>the License</returns>
		public static LicenseKey GetKey()
		{
			lock(m_syncObj)
			{
				if(m_validatedKey==null)
					throw new InvalidOperationException("LicenseKey has not been availiable, (Can't get null LicesnseKey)");
				return m_validatedKey;
			}
		}
		internal static LicenseKey GetTemporaryKey()
		{
			return m_temporaryKey;
		}

		/// <summary>
		/// Validates and sets the current license key
		/// </summary>
		/// <param name="key">The license key.</param>
		public static void SetKey(LicenseKey key)
		{
			if (key == null)
				throw new ArgumentNullException("key", "Variable key can't be null");
			lock (m_syncObj)
			{
				//This "avoids" resaving the license file if it hasnt been modified
				if (m_validatedKey != null)
				{
					//Compare the license IDs
					if (key.ID == m_validatedKey.ID)
						return;
				}
				LicenseFileHandler f = new LicenseFileHandler();
				m_validatedKey = key;
				f.SaveLicense(m_validatedKey);
			}
		}

		/// <summary>
		/// Saves the current license in LicenseFileHandlers current position.
		/// </summary>
		public static void SaveKey()
		{
			new LicenseFileHandler().SaveLicense(m_validatedKey);
		}
	}
}
