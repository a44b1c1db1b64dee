/*
 * Defines an exception that carries only a caller-supplied message.
 */
using System;

namespace Talnelio.Common.EcmDM5Exporter
{
	public class LoginMismatchException : Exception
	{
		public LoginMismatchException(string message) : base(message)
		{

		}
	}
}
