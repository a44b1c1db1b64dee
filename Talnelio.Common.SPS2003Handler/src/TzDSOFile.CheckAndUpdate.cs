using System;

namespace Talnelio.Common.SPS2003Handler
{
    public partial class TzDSOFile
    {
        /// <summary>
        /// Succeeds only if the OleDocumentProperties object can be created, so a false result lets
        /// callers skip metadata handling when the library is missing. The object is created by its
        /// COM name: the check asks for the DSOFile library itself, not its stand-in.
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

        /// <summary>
        /// Sets the custom properties of the open document that props name; one the document lacks
        /// is added only when addMissingProperties is set. The file takes them on Save.
        /// </summary>
        public void UpdateProperties(DsofProperty[] props, bool addMissingProperties)
        {
            if (_oDoc == null)
                throw new TalnelioException("Document '{0}' needs to be opened before updating properties.", _fileName);
            if (_oDoc.IsReadOnly)
                throw new TalnelioException("Document '{0}' was opened in ReadOnly mode.", _fileName);
            foreach (DsofProperty prop in props)
            {
                object value = prop.Value;
                DSOFile.CustomProperty custProp = _oDoc.CustomProperties[prop.Name];
                if (custProp != null)
                    custProp.Value = value;
                else if (addMissingProperties)
                    _oDoc.CustomProperties.Add(prop.Name, ref value);
            }
        }
    }
}
