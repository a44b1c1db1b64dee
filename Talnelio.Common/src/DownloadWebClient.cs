/*
 * Extends WebClient so every request it builds carries a set timeout and, for HTTP requests, a
 * shared cookie container and user-agent string. GetWebRequest reads the properties each time it
 * builds a request, so a change applies to later downloads.
 */
using System.Net;

namespace Talnelio.Common
{
	public class DownloadWebClient : WebClient
	{
		/// <summary>
		/// Milliseconds, copied to WebRequest.Timeout; the parameterless constructor passes 60000,
		/// one minute.
		/// </summary>
		private int timeout;

		private CookieContainer cookieContainer;

		private string userAgent;

		public int Timeout
		{
			get
			{
				return timeout;
			}
			set
			{
				timeout = value;
			}
		}

		public string UserAgent
		{
			get
			{
				return userAgent;
			}
			set
			{
				userAgent = value;
			}
		}

		public CookieContainer CookieContainer
		{
			get
			{
				return cookieContainer;
			}
			set
			{
				cookieContainer = value;
			}
		}

		public DownloadWebClient()
			: this(60000)
		{
		}

		public DownloadWebClient(int timeout)
		{
			Timeout = timeout;
			cookieContainer = new CookieContainer();
			userAgent = df.bxy(41321);
		}

		public DownloadWebClient(int timeout, CookieContainer container, string userAgent)
		{
			Timeout = timeout;
			CookieContainer = container;
			this.userAgent = userAgent;
		}

		/// <summary>
		/// Only an HttpWebRequest gets the cookies and user agent; other request types get just the
		/// timeout. One container is reused, so cookies from one response go out on later requests.
		/// </summary>
		protected override WebRequest GetWebRequest(System.Uri address)
		{
			WebRequest webRequest = base.GetWebRequest(address);
			if (webRequest != null)
			{
				webRequest.Timeout = Timeout;
				if (webRequest is HttpWebRequest)
				{
					(webRequest as HttpWebRequest).CookieContainer = CookieContainer;
					(webRequest as HttpWebRequest).UserAgent = userAgent;
				}
			}
			return webRequest;
		}
	}
}
