/*
 * Parses a byte array as XML and returns its root element, throwing XmlException for null or empty
 * input.
 */
using System.IO;
using System.Text;
using System.Xml;


namespace Backups
{
    internal static class XmlLoader
    {
        public static XmlNode LoadXmlElement(byte[] xmlBytes)
        {
            XmlDocument xmlDocument;
            if (xmlBytes != null && xmlBytes.Length != 0)
            {
                xmlDocument = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the document are not
                // fetched.
                xmlDocument.XmlResolver = null;
                try
                {
                    xmlDocument.Load(new MemoryStream(xmlBytes));
                }
                catch (XmlException ex)
                {
                    // The rethrown error appends the whole input, decoded as UTF-8, to the
                    // parser's message and keeps the original as the inner exception.
                    throw new XmlException(string.Concat(ex.Message, ":\n\n\"", Encoding.UTF8.GetString(xmlBytes), "\""), ex);
                }
            }
            else
            {
                throw new XmlException("XML string passed was empty");
            }
            return xmlDocument.DocumentElement;
        }
    }
}
