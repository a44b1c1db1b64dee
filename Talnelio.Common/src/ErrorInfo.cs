/*
 * Carries a numeric error code and an XML payload for a failed command, and converts both to and
 * from XML through Utils.
 */
using System;

namespace Talnelio.Common
{
	/// <summary>
	/// An all encompasing class used for representing errors that occur during execution
	/// of a command.
	/// </summary>
	public class ErrorInfo
	{
		private int		_errorCode;
		private string	_errorXmlData;

		public ErrorInfo() {}

		public ErrorInfo(int errorCode)
		{
			_errorCode = errorCode;
		}

		public ErrorInfo(string errorXmlData)
		{
			_errorXmlData = errorXmlData;
		}

		public int ErrorCode { set{_errorCode=value;} get{return _errorCode;} }
		public string ErrorXmlData { set{_errorXmlData=value;} get{return _errorXmlData;} }

		public string Serialize()
		{
			return Utils.SerializeToXml(this);
		}

		/// <summary>
		/// Never throws for bad input: null, empty or unparseable XML each give an ErrorInfo with
		/// code 0 and null XML, and a parse failure is logged first.
		/// </summary>
		public static ErrorInfo DeSerialize(string xml)
		{
			ErrorInfo rv;
			try
			{
				if (xml == null) rv = new ErrorInfo();
				else if (xml.Length>0)
					rv = Utils.DeserializeFromXml<ErrorInfo>(xml);
				else rv = new ErrorInfo();
			}
			catch (Exception ex)
			{
				Log.WriteLine(" DeSerializing errorInfo failed", ex);

				rv = new ErrorInfo();
			}
			return rv;
		}


	}
}
