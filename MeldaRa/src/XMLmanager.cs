/*
 * Builds XML documents through one XmlWriter held in a field, either into an in-memory
 * StringBuilder or straight to a file. Static XmlDocument helpers read from or edit XML. Writing
 * needs an order: StartDoc or StartFileDoc opens the writer with a comment and the root element,
 * then the write methods add content, then EndDoc or EndFileDoc closes it. EndDoc pairs with
 * StartDoc, since only StartDoc fills the builder. The static readers parse a string on each call,
 * log any exception through Utils.Error_log and return an empty string or null. The setters load a
 * file, change the first match and save the file back.
 */
using System;
using System.Xml;
using System.Text;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace MeldaRa
{
    public class XMLmanager
    {

        /// <summary>
        /// The start, write and end calls all share this writer, and each Start call replaces it.
        /// </summary>
        XmlWriter textWriter = null;
        /// <summary>
        /// Only StartDoc sends output here. StartFileDoc leaves the builder as it was.
        /// </summary>
        StringBuilder sb = null;

        public void StartDoc(
            string description,
            string docType
            )
        {
            sb = new StringBuilder();
            // With these settings, Indent puts nested elements on their own lines, CloseOutput
            // false leaves the builder usable after Close, and CheckCharacters makes characters
            // that XML does not allow throw.
            var settings = new XmlWriterSettings()
            {
                Indent = true,
                Encoding = Encoding.UTF8,
                CloseOutput = false,
                CheckCharacters = true
            };
            textWriter = XmlWriter.Create(sb, settings);
            textWriter.WriteStartDocument();
            textWriter.WriteComment(description);
            // The root element stays open until WriteEndDocument, which closes it together with
            // any other elements still open.
            textWriter.WriteStartElement(docType);

        }

        public void StartFileDoc(
            string fileName,
            string description,
            string docType
        )
        {
            var settings = new XmlWriterSettings()
            {
                Indent = true,
                Encoding = Encoding.UTF8,
                CloseOutput = false,
                CheckCharacters = true
            };
            // Output goes to the named file, which is created or overwritten.
            textWriter = XmlWriter.Create(fileName, settings);
            textWriter.WriteStartDocument();
            textWriter.WriteComment(description);
            textWriter.WriteStartElement(docType);

        }



        public void WriteElement(
            string elem,
            string str
            )
        {
            textWriter.WriteStartElement(elem);
            // WriteString escapes characters such as < and &, so str is stored as text and never
            // as markup.
            textWriter.WriteString(str);
            textWriter.WriteEndElement();

        }


        public void WriteComment(
            string comment
        )
        {
            textWriter.WriteComment(comment);
        }

        public void WriteStartElement(
            string prefix,
            string localName,
            string ns
            )
        {
            // The prefix is checked before the namespace. A non-empty prefix uses all three
            // arguments, a non-empty ns alone uses the namespace overload, and otherwise only the
            // local name is written. A null argument throws here, so pass empty strings instead.
            if (prefix.Length > 0)
            {
                textWriter.WriteStartElement(prefix, localName, ns);
                return;
            }
            if (ns.Length > 0)
            {
                textWriter.WriteStartElement(localName, ns);
                return;
            }
            textWriter.WriteStartElement(localName);
        }

        public void WriteEndElement()
        {
            textWriter.WriteEndElement();
        }

        public void WriteAttributeString(
            string prefix,
            string localName,
            string ns,
            string value
            )
        {
            // Uses the same selection as WriteStartElement. For example, prefix "" and ns "" write
            // localName="value" with no namespace.
            if (prefix.Length > 0)
            {
                textWriter.WriteAttributeString(prefix, localName, ns, value);
                return;
            }
            if (ns.Length > 0)
            {
                textWriter.WriteAttributeString(localName, ns, value);
                return;
            }
            textWriter.WriteAttributeString(localName, value);
        }


       

        public string EndDoc()
        {
            textWriter.WriteEndDocument();
            // Close flushes buffered output into sb, so the builder holds the whole document
            // before the declaration is rewritten.
            textWriter.Close();
            // A writer over a StringBuilder declares utf-16 whatever Encoding says. This rewrites
            // the declaration alone, up to its "?>", so callers can save the text as UTF-8.
            sb.Replace("utf-16", "utf-8", 0, sb.ToString().IndexOf("?>"));
            return sb.ToString();

        }

        public void EndFileDoc()
        {
            textWriter.WriteEndDocument();
            textWriter.Close();

        }



        /// <summary>
        /// Finds elements with this tag name anywhere in the document and returns the first one's
        /// InnerText, which includes the text of all its descendants. No match gives "", and a
        /// parse error is logged and also gives "".
        /// </summary>
        public static string GetElementByName(
            string xmlStr, 
            string elemName
            )
        {

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xmlStr);
                XmlNodeList nList = xmlDoc.GetElementsByTagName(elemName);
                foreach (XmlNode node in nList)
                {
                    return node.InnerText;
                }
                return "";
            }
            catch (Exception ex)
            {
                Utils.Error_log(ex);
                return "";
            }
        }


        public static string GetChildElementByName(
            string xmlStr, 
            string elemName, 
            string parentName
            )
        {

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xmlStr);
                XmlNodeList nList = xmlDoc.GetElementsByTagName(elemName);
                foreach (XmlNode node in nList)
                {
                    // Name includes any prefix, so a prefixed parent must be given as
                    // "prefix:Name". Only the direct parent is compared.
                    if (node.ParentNode.Name == parentName)
                    {
                        return node.InnerText;
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                Utils.Error_log(ex);
                return "";
            }
        }


        /// <summary>
        /// An empty list means no match, and null means xmlStr failed to parse.
        /// </summary>
        public static XmlNodeList GetElementsByName(string xmlStr,string elemName)
        {

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xmlStr);
                XmlNodeList node= xmlDoc.GetElementsByTagName(elemName);
                return node;

            }
            catch (Exception ex)
            {
                Utils.Error_log(ex);
                return null;
            }
        }

        /// <summary>
        /// An invalid XPath expression throws inside the try as well, so it is logged and gives
        /// null.
        /// </summary>
        public static XmlNodeList GetElementsByXPath(
            string xmlStr,
            string path
            )
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xmlStr);
                XmlNodeList node = xmlDoc.SelectNodes(path);
                return node;
            }
            catch (Exception ex)
            {
                Utils.Error_log(ex);
                return null;
            }
        }


        /// <summary>
        /// Unlike the other string readers, a failure here returns null while a missing node
        /// returns "", so callers can tell the two apart.
        /// </summary>
        public static string GetElementByXPath(string xmlStr, string path)
        {

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xmlStr);
                XmlNode retNode = xmlDoc.SelectSingleNode(path);
                if (retNode == null)
                    return "";
                return retNode.InnerText;

            }
            catch (Exception ex)
            {
                Utils.Error_log(ex);
                return null;
            }
        }



        /// <summary>
        /// Loads the file named by fileStr and sets the first matching element's text. Setting
        /// InnerText replaces any child elements with one text node. With no match the file is not
        /// written, and load or save errors are logged and not rethrown.
        /// </summary>
        public static void SetElementByName(
            string fileStr, 
            string elemName,
            string value
            )
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(fileStr);
                XmlNodeList nList = xmlDoc.GetElementsByTagName(elemName);
                foreach (XmlNode node in nList)
                {
                    node.InnerText = value;
                    // Saving and returning inside the loop means that only the first match is ever
                    // changed.
                    xmlDoc.Save(fileStr);
                    return;
                }
                
            }
            catch (Exception ex)
            {
                Utils.Error_log(ex);
            }
        }

        /// <summary>
        /// Changes only the first match whose direct parent is named parentName, then saves the
        /// file. The caller gets no sign of failure, because errors are logged and not rethrown.
        /// </summary>
        public static void SetChildElementByName(
            string fileStr, 
            string elemName, 
            string parentName, 
            string value
            )
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(fileStr);
                XmlNodeList nList = xmlDoc.GetElementsByTagName(elemName);
                foreach (XmlNode node in nList)
                {
                    if (node.ParentNode.Name == parentName)
                    {
                        node.InnerText = value;
                        xmlDoc.Save(fileStr);
                        return;
                    }
                }

            }
            catch (Exception ex)
            {
                Utils.Error_log(ex);
            }
        }


     }

}
