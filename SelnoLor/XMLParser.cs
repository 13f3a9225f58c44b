/*
 * Reads XML text and, for every element with a given tag name, copies values into ref string
 * arrays. The arrays are resized to the match count. Each method returns false only when nothing
 * matched. All three parsers set XmlResolver to null before loading, so DTDs and external entities
 * are not fetched, and LoadXml throws XmlException on malformed input. The first two read each
 * element's first and second child as a name/value pair, and one of them also uppercases both. The
 * third takes each element's whole inner markup.
 */
using System;
using System.Xml;
 
namespace SelnoLor
{
    public class XMLParser
    {
        public XMLParser()
        {}
        public Boolean ParseXMLStringToByte(String XMLstring, String serialnum, String tagname, ref String[] certlist, ref String[] valuelist)
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;
            XmlNodeList list;
            int i = 0;

            xmldoc.LoadXml(XMLstring);
            list = xmldoc.GetElementsByTagName(tagname);
            int size = list.Count;
            Array.Resize(ref certlist, size);
            Array.Resize(ref valuelist, size);
            // Each matched element needs at least two child nodes; ChildNodes.Item returns null
            // for a missing index and the InnerText access then throws.
            for (i = 0; i <= (list.Count - 1); i += 1)
            {
                list.Item(i).ChildNodes.Item(0).InnerText.Trim();
                // Both values are trimmed and uppercased, so callers comparing against them must
                // use uppercase.
                certlist[i] = list.Item(i).ChildNodes.Item(0).InnerText.Trim().ToUpper();
                valuelist[i] = list.Item(i).ChildNodes.Item(1).InnerText.Trim().ToUpper();
            }
            if (certlist.Length == 0) return false;
            else return true;
        }

        public Boolean ParseXMLString(String XMLstring, String tagname, ref String[] fieldlist, ref String[] valuelist)
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;
            XmlNodeList list;
            int i = 0;

            xmldoc.LoadXml(XMLstring);
            list = xmldoc.GetElementsByTagName(tagname);
            int size = list.Count;
            Array.Resize(ref fieldlist, size);
            Array.Resize(ref valuelist, size);
            for (i = 0; i <= (list.Count - 1); i += 1)
            {
                list.Item(i).ChildNodes.Item(0).InnerText.Trim();
                fieldlist[i] = list.Item(i).ChildNodes.Item(0).InnerText.Trim(); ;
                valuelist[i] = list.Item(i).ChildNodes.Item(1).InnerText.Trim();
            }
            if (fieldlist.Length == 0) return false;
            else return true;
        }

        /// <summary>
        /// Only valuelist is filled; fieldlist is left as passed in.
        /// </summary>
        public Boolean ParseXMLElement(String XMLstring, String tagname, ref String[] fieldlist, ref String[] valuelist)
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;
            xmldoc.LoadXml(XMLstring);
            int size = xmldoc.GetElementsByTagName(tagname).Count;
            Array.Resize(ref valuelist, size);
            XmlNodeList list = xmldoc.GetElementsByTagName(tagname);

            for (int i = 0; i < list.Count; i += 1)
            {
                // InnerXml keeps child markup, so nested elements come back as XML text rather
                // than plain text.
                valuelist[i] = list[i].InnerXml;
                Console.WriteLine(list[i].InnerXml);
            }
            if (valuelist.Length == 0) return false;
            else return true;
        }
    }
}
