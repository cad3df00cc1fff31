/*
 * Yields matching elements from an XmlReader one by one as XElement objects, without loading the
 * whole document.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;

namespace LannoVex
{
    public static class XMLReaderExtension
    {
        public static IEnumerable<XElement> ElementsNamed(this XmlReader reader, string elementName)
        {
            reader.MoveToContent();
            // Moves past the root, so the root is never yielded even when its name matches.
            reader.Read();
            while (!reader.EOF && reader.ReadState == ReadState.Interactive)
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals(elementName))
                {
                    // XNode.ReadFrom consumes the element and advances the reader, so no extra
                    // Read is needed.
                    if (XNode.ReadFrom(reader) is XElement el) yield return el;
                }
                else reader.Read();
            }
        }
    }
}
