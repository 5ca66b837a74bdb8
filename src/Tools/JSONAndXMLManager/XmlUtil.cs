using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace FirstFloor.ModernUI.App.Tools.JSONAndXMLManager
{
    /// <summary>
    /// XML of the POS replies, of the gateway log entries and of the EmvAuthorize answer. Objects are
    /// written with XmlSerializer and without the xsi/xsd namespace attributes.
    /// </summary>
    public static class XmlUtil
    {
        /// <summary>
        /// omitXmlDeclaration false gives a whole document, as the POS reply. True gives only the
        /// element, to be put inside the log's SOAP envelope. A null object gives "".
        /// </summary>
        public static string ObjectToXmlSerializer(object obj, bool omitXmlDeclaration)
        {
            if (obj == null)
            {
                return "";
            }
            XmlSerializerNamespaces xmlNs = new XmlSerializerNamespaces();
            xmlNs.Add("", "");
            XmlWriterSettings settings = new XmlWriterSettings { OmitXmlDeclaration = omitXmlDeclaration, Indent = true, Encoding = new UTF8Encoding(false) };
            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                {
                    new XmlSerializer(obj.GetType()).Serialize(writer, obj, xmlNs);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// The root element alone, without the XML declaration.
        /// </summary>
        public static string XmlContent(string xml)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xml);
            return xmlDoc.DocumentElement.OuterXml;
        }

        /// <summary>
        /// The same document indented, its declaration kept as written.
        /// </summary>
        public static string FormatXml(string xml)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xml);
            using (StringWriter stringWriter = new StringWriter())
            {
                using (XmlTextWriter writer = new XmlTextWriter(stringWriter) { Formatting = Formatting.Indented })
                {
                    xmlDoc.WriteTo(writer);
                }
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// The root element must carry the type's name and no namespace.
        /// </summary>
        public static object Deserialize(Type type, string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return new XmlSerializer(type).Deserialize(reader);
            }
        }
    }
}
