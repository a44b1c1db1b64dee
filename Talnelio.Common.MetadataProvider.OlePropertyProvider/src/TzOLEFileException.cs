/*
 * Exception for OLE property reading, created by OleFile for timeouts; the params constructor
 * builds its message with string.Format.
 */
namespace Talnelio.Common.MetadataProvider.OlePropertyProvider
{
    using System;

    public class TzOLEFileException : ApplicationException
    {
        public TzOLEFileException(string msg):base(msg)
        {
            
        }

        public TzOLEFileException(string msg, params object[] args):base(string.Format(msg,args))
        {
            
        }


    }
}
