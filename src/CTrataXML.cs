/*
 * Loads an XML file, named relative to the program folder, when constructed. It then reads node
 * text by XPath and gives an empty string when no node matches.
 */
using System;
using System.IO;
using System.Xml;

namespace ConsumidorIASWS
{
    class CTrataXML
    {
        private XmlDocument documento = new XmlDocument();

        public CTrataXML(String arquivo)
        {
            documento.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, arquivo));
        }

        public String LePropriedadeTipoString(String xpath)
        {
            XmlNode no = documento.SelectSingleNode(xpath);
            return no == null ? "" : no.InnerText;
        }
    }
}
