/*
 * Converts objects to and from XML strings with XmlSerializer. Output goes through a StringWriter
 * that reports UTF-8 as its encoding.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;


namespace LannoVex
{
    public static class Serializer
    {
        /// <summary>
        /// The input must have the root element that XmlSerializer expects for T, or Deserialize
        /// throws.
        /// </summary>
        public static T Deserialize<T>(string input) where T : class
        {
            XmlSerializer ser = new XmlSerializer(typeof(T));

            using (StringReader sr = new StringReader(input))
            {
                return (T)ser.Deserialize(sr);
            }
        }

        public static String Serialize<T>(T objectToSerialize)
        {
            // Uses the runtime type, so a derived instance is written with its own members, and a
            // null argument throws here.
            var serializer = new XmlSerializer(objectToSerialize.GetType());
            using (Utf8StringWriter textWriter = new Utf8StringWriter())
            {
                serializer.Serialize(textWriter, objectToSerialize);
                return textWriter.ToString();
            }
        }


        /// <summary>
        /// Overrides Encoding so the XML declaration says utf-8 and not the StringWriter default of
        /// utf-16.
        /// </summary>
        private class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }
        }
    }
}
