using System;
using System.Globalization;
using System.Xml;

namespace XML.XMLmanager.EasXml
{
    /// <summary>
    /// Register properties that the map gives, each as a child element of a Register.
    /// </summary>
    public enum Properties
    {
        NumericAddress
    }

    /// <summary>
    /// Reads a register map: a Registers element holding Register elements, each with a Name
    /// attribute and one child element per property. A value starting with 0x is hexadecimal.
    /// </summary>
    public class XMLRegisterFieldsPropertyRead
    {
        private XmlDocument document;

        /// <summary>
        /// Loads the map at once, so a bad path or a malformed file fails here.
        /// </summary>
        public XMLRegisterFieldsPropertyRead(string path)
        {
            try
            {
                document = new XmlDocument();
                document.Load(path);
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Cannot load register map {0}: {1}", path, ex.Message), ex);
            }
        }

        public uint GetRegisterPropertyAsUint(string registerName, Properties property)
        {
            XmlElement value = null;
            foreach (XmlElement register in document.GetElementsByTagName("Register"))
            {
                if (register.GetAttribute("Name") == registerName)
                {
                    value = register[property.ToString()];
                }
            }
            if (value == null)
            {
                throw new Exception(String.Format("Register {0} has no {1} in the register map", registerName, property));
            }
            string text = value.InnerText.Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return UInt32.Parse(text.Substring(2), NumberStyles.HexNumber);
            }
            return UInt32.Parse(text);
        }
    }
}
