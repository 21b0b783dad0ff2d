// Stand-in for the MSXML 4.0 DOM document COM class: holds the XML it loads. It is a COM object
// to the runtime, so the engine can release it.
using System.Runtime.InteropServices;
using System.Xml;

namespace MSXML2
{
    [ComImport, Guid("3A9F6C2E-1D4B-4E7A-8C5F-2B6D9E0A1F73")]
    public class DOMDocument40ClassCom
    {
    }

    public class DOMDocument40Class : DOMDocument40ClassCom
    {
        static DOMDocument40Class()
        {
            ExtensibleClassFactory.RegisterObjectCreationCallback(outer => Marshal.GetIUnknownForObject(new object()));
        }

        private readonly XmlDocument document = new XmlDocument();

        public bool loadXML(string bstrXML)
        {
            try
            {
                document.LoadXml(bstrXML);
                return true;
            }
            catch (XmlException)
            {
                return false;
            }
        }

        public string xml
        {
            get { return document.OuterXml; }
        }
    }
}
