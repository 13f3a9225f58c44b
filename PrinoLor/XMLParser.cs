using System;
using System.Xml;
using System.Xml.XPath;

namespace PrinoLor
{
    public class XMLParser
    {
        public XMLParser()
        {
        }

		/**
		ParseXMLStringToByte
			Function:            	
				Parse the XML wrapped WS return values into pair of tag names list and data list in upper case
				
			Input:             
				string XMLstring		..	Raw XML wrapped string received from Web Service
				string serialnum		..  Serial Number of PED
				string tagname			..	Specific data tags (DATA, Response etc) to search within the XML
		
			Output:
				string[] certlist		..	list containing extracted tag names
				string[] valuelist		..	list containing extracted data
			
			Return Code:
				true					..	no error occurred during processing
				false					..	processing error
		**/
        public bool ParseXMLStringToByte(string XMLstring, string serialnum, string tagname, ref string[] certlist, ref string[] valuelist)
        {
            XmlDocument xdoc = new XmlDocument();
            int i;
            XmlNodeList xdocgen;

            // LoadXml throws XmlException on malformed input, so a false return never signals bad
            // XML. It only means no element matched.
            xdoc.LoadXml(XMLstring);
            // Matching is on the exact, case-sensitive qualified name, at any depth, in document
            // order.
            xdocgen = xdoc.GetElementsByTagName(tagname);
            int count = xdocgen.Count;
            certlist = new String[count];
            valuelist = new String[count];
            for (i = 0; i <= xdocgen.Count - 1; ++i)
            {
                // Each matched element must have at least three child nodes. A shorter one makes
                // Item return null and the InnerText call throws.
                string checktag = xdocgen[i].ChildNodes.Item(0).InnerText.Trim();
                // The second child holds the tag name and the third holds the data. Both are
                // upper-cased with the current culture's rules.
                certlist[i] = xdocgen[i].ChildNodes.Item(1).InnerText.Trim().ToUpper();
                valuelist[i] = xdocgen[i].ChildNodes.Item(2).InnerText.Trim().ToUpper();
            }
            // Both arrays are always replaced, so on false the caller gets empty arrays, not its
            // old ones.
            if (certlist.Length > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

		/**
		ParseXMLString
			Function:            	
				To Parse The XML String and Return a String (non-byte versionm, same as above function)
				
			Input:             
			
				string XMLstring		..	Raw XML wrapped string received from Web Service
				string tagname			..	Specific data tags (DATA, Response etc) to search within the XML
		
			Output:
				string[] fieldlist		..	list containing extracted tag names
				string[] valuelist		..	list containing extracted string data
			
			Return Code:
				true					..	no error occurred during processing
				false					..	processing error
		**/
        public bool ParseXMLString(string XMLstring, string tagname, ref string[] fieldlist, ref string[] valuelist)
        {
            XmlDocument xdoc = new XmlDocument();
            int i;
            XmlNodeList xdocgen;

            xdoc.LoadXml(XMLstring);
            xdocgen = xdoc.GetElementsByTagName(tagname);
            int count = xdocgen.Count;
            fieldlist = new String[count];
            valuelist = new String[count];
            for (i = 0; i <= xdocgen.Count - 1; ++i)
            {
                string checktag = xdocgen[i].ChildNodes.Item(0).InnerText.Trim();
                // This uses the same three-child layout as above, but the original case is kept.
                fieldlist[i] = xdocgen[i].ChildNodes.Item(1).InnerText.Trim();
                valuelist[i] = xdocgen[i].ChildNodes.Item(2).InnerText.Trim();
            }
            if (fieldlist.Length > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool ParseXMLElement(string XMLstring, string tagname, ref string[] fieldlist, ref string[] valuelist)
        {
            XmlDocument xdoc = new XmlDocument();

            xdoc.LoadXml(XMLstring);
            XmlNodeList xdocsss = xdoc.GetElementsByTagName(tagname);
            int count = xdocsss.Count;


            // fieldlist is not assigned here, so the caller keeps whatever array it passed in.
            valuelist = new String[count];
            XmlNodeList xdocgen = xdoc.GetElementsByTagName(tagname);
            for (int i = 0; i < xdocgen.Count; i++)
            {
                // InnerXml keeps any child markup, unlike InnerText.
                valuelist[i] = xdocgen[i].InnerXml;
                Console.WriteLine(xdocgen[i].InnerXml);
            }
            if (valuelist.Length > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
