/*
 * Reads values from an XML tree by keeping an array of top-level nodes, which is either given
 * directly or taken from the root element's children. Instance getters look nodes up by exact name
 * in that array and throw if it has not been prepared, while the static helpers read a child or an
 * attribute of any node. Missing values come back as an empty string or null.
 */
using System;
using System.Linq;
using System.Xml;
using Galvetix.Base.Exceptions;

namespace Galvetix.Base.Utils
{
    public class XmlDataExtractor
    {
        private XmlNode[] _xmlDoc;

        /// <summary>
        /// Each element must be an XmlNode, otherwise the cast throws InvalidCastException. The
        /// method always returns true.
        /// </summary>
        public bool PrepareDoc(object[] docRes)
        {
            _xmlDoc = new XmlNode[docRes.Length];
            for (int i = 0; i < docRes.Length; i++)
            {
                _xmlDoc[i] = (XmlNode)docRes[i];
            }
            return true;
        }
        /// <summary>
        /// Keeps the children of the document's root element.
        /// </summary>
        public bool PrepareDoc(String tekstas)
        {
            var xml = new XmlDocument();
            // With a null resolver, external DTDs and entities are not fetched while the text is
            // parsed.
            xml.XmlResolver = null;
            xml.LoadXml(tekstas);
            if (xml.ChildNodes.Count == 0)
                return false;
            else
                return PrepareDocForFile(xml);
        }

        /// <summary>
        /// Returns null both for a missing or empty node and for text that int.Parse rejects, such
        /// as "12a", because the exception is swallowed.
        /// </summary>
        public int? GetNInt(String node)
        {
            CheckXMLDoc();
            int? nInt = null;
            String s = GetString(node);
            if (s != "")
            {
                try
                {
                    nInt = int.Parse(s);
                }
                catch (Exception)
                {
                }
            }
            return nInt;
        }

        public string GetString(String node)
        {
            CheckXMLDoc();
            String result = "";
            XmlNode n = GetNode(node);
            if (n != null)
            {
                result = n.InnerText;
            }
            return result;
        }

        /// <summary>
        /// SingleOrDefault throws InvalidOperationException when two kept nodes share the same
        /// name.
        /// </summary>
        public XmlNode GetNode(String node)
        {
            return _xmlDoc.SingleOrDefault(i => i.Name == node);
        }

        private void CheckXMLDoc()
        {
            if (_xmlDoc == null)
            {
                throw new BusinessException("XML Document not initialized");
            }
        }

        /// <summary>
        /// Returns null when no node has that name, not an empty list.
        /// </summary>
        public XmlNodeList GetNodeList(String node)
        {
            CheckXMLDoc();
            XmlNode xmlNode = _xmlDoc.SingleOrDefault(i => i.Name == node);
            if (xmlNode != null)
            {
                return xmlNode.ChildNodes;
            }
            return null;
        }

        /// <summary>
        /// The name is evaluated as an XPath expression relative to the given node.
        /// </summary>
        public static string GetString(XmlNode node, String name)
        {
            string result = "";
            XmlNode xmlNode = node.SelectSingleNode(name);
            if (xmlNode != null)
            {
                result = xmlNode.InnerText;
            }
            return result;
        }

        public static String GetAttributeString(XmlNode node, String name)
        {
            string result = "";
            // Attributes is null for nodes that are not elements, which yields the empty string.
            if (node.Attributes != null)
            {
                var n = node.Attributes[name];
                if (n != null)
                {
                    result = n.Value;
                }
            }
            return result;
        }

        public bool PrepareDocForFile(XmlNode node)
        {
            // Cleared first, so a failed prepare leaves the extractor uninitialized and the
            // getters then throw BusinessException.
            _xmlDoc = null;
            if (node == null || node.ChildNodes.Count == 0)
                return false;
            else
            {
                // For an XmlDocument, the root element is used. For "<root><a>1</a><b/></root>"
                // the array keeps a and b, so GetString("a") returns "1".
                node = (node as XmlDocument)?.DocumentElement ?? node.FirstChild;
                if (node == null || node.ChildNodes.Count == 0)
                    return false;
                else
                {
                    // The children are copied into an array, so the set of kept nodes does not
                    // change if the tree is edited later.
                    var tmp = node.ChildNodes;
                    _xmlDoc = new XmlNode[tmp.Count];
                    for (int i = 0; i < tmp.Count; i++)
                    {
                        _xmlDoc[i] = tmp[i];
                    }
                    return tmp.Count > 0;
                }
            }
        }
    }
}
