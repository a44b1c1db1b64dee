/*
 * Exception type for property provider failures, optionally wrapping the exception that caused
 * them.
 */
using System;

namespace Talnelio.Common.MetadataProvider
{
	public class FilePropertyProviderException : ApplicationException
	{
		public FilePropertyProviderException(string msg) : base(msg)
		{
		}

		public FilePropertyProviderException(string msg, Exception ex) : base(msg, ex)
		{
		}
	}
}
