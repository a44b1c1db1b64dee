using System.Xml.Serialization;

namespace Talnelio.Common.SP2013OnlineHandler.XSD
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class List
    {

        private ListProperty[] propertyField;

        private string listGuidField;

        private string siteUrlField;

        public string this[string index]
        {
            get
            {
                foreach (var property in Property)
                {
                    if(string.Compare(index, property.Name, true) == 0)
                        return property.Value;
                }
                return null;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Property", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ListProperty[] Property
        {
            get
            {
                return this.propertyField;
            }
            set
            {
                this.propertyField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ListGuid
        {
            get
            {
                return this.listGuidField;
            }
            set
            {
                this.listGuidField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SiteUrl
        {
            get
            {
                return this.siteUrlField;
            }
            set
            {
                this.siteUrlField = value;
            }
        }
    }
}
