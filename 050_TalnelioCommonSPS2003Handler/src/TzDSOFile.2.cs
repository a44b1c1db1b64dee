using System;

namespace Talnelio.Common.SPS2003Handler
{
    public partial class TzDSOFile
    {
        /// <summary>
        /// Succeeds only if the OleDocumentProperties object can be created, so a false result lets
        /// callers skip metadata handling when the library is missing. The object is created by its
        /// COM name, so the check needs no interop types (the rest of the class does).
        /// </summary>
        public static bool CheckDSOFile()
        {
            try
            {
                Type oleDocumentProperties = Type.GetTypeFromProgID("DSOFile.OleDocumentProperties");
                if (oleDocumentProperties == null)
                    return false;
                Activator.CreateInstance(oleDocumentProperties);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
