/*
 * String-level XML helpers, used to rename a request's root element before deserializing it and to
 * return a DataTable as XML.
 */
using System.Data;
using System.IO;
using System.Xml.Linq;

namespace prileVex.Helper
{
    static class XMLHelper
    {
        /// <summary>
        /// 替换XML的根节点名
        /// </summary>
        public static string ReplaceRootName(string xml, string rootName)
        {
            // Parse throws on malformed XML. ToString on the result leaves out any XML declaration
            // the input had.
            XDocument doc = XDocument.Parse(xml);
            doc.Root.Name = rootName;
            return doc.ToString();
        }

        /// <summary>
        /// DataTable转XML
        /// </summary>
        public static string ToXML(DataTable dt)
        {
            // DataTable.WriteXml fails when TableName is empty, so a default name is set here.
            // This also renames the caller's own table.
            if (string.IsNullOrEmpty(dt.TableName))
            {
                dt.TableName = "table";
            }
            using (StringWriter writer = new StringWriter())
            {
                // WriteSchema embeds the table schema, so the column types travel with the rows.
                dt.WriteXml(writer, XmlWriteMode.WriteSchema);
                return writer.ToString();
            }
        }
    }
}
