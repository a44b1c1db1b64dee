// Stand-in for MSXML 6.0's XSLT template and processor (COM interop, namespace MSXML2), over
// System.Xml.Xsl's XslCompiledTransform: the template compiles its stylesheet document, the processor
// transforms its input document with the parameters added, into its output document (or, with no
// output set, into text that output then answers).
using System.IO;
using System.Xml;
using System.Xml.Xsl;

namespace MSXML2
{
    public interface IXSLTemplate
    {
        IXMLDOMNode stylesheet { get; set; }
        IXSLProcessor createProcessor();
    }

    public interface IXSLProcessor
    {
        object input { get; set; }
        object output { get; set; }
        void addParameter(string baseName, object parameter, string namespaceURI);
        bool transform();
    }

    public class XSLTemplate60Class : IXSLTemplate
    {
        private IXMLDOMNode _stylesheet;
        private XslCompiledTransform _transform;

        public IXMLDOMNode stylesheet
        {
            get { return _stylesheet; }
            set
            {
                _stylesheet = value;
                _transform = new XslCompiledTransform();
                _transform.Load(((DOMNode)value).Node);
            }
        }

        public IXSLProcessor createProcessor()
        {
            return new XSLProcessor(_transform);
        }
    }

    public class XSLProcessor : IXSLProcessor
    {
        private readonly XslCompiledTransform _transform;
        private readonly XsltArgumentList _arguments = new XsltArgumentList();
        private object _output;

        internal XSLProcessor(XslCompiledTransform transform)
        {
            _transform = transform;
        }

        public object input { get; set; }

        public object output
        {
            get { return _output; }
            set { _output = value; }
        }

        public void addParameter(string baseName, object parameter, string namespaceURI)
        {
            _arguments.RemoveParam(baseName, namespaceURI ?? "");
            _arguments.AddParam(baseName, namespaceURI ?? "", parameter);
        }

        public bool transform()
        {
            var result = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(result, _transform.OutputSettings))
            {
                _transform.Transform(((DOMNode)input).Node, _arguments, writer);
            }
            var document = _output as DOMDocument60Class;
            if (document != null)
                return document.loadXML(result.ToString());
            _output = result.ToString();
            return true;
        }
    }
}
