// Stand-in for XML of MqUtilsNET, the maker's utility library, which is not to be had here. It
// writes and reads ADO's persisted XML layout: an s:Schema with one s:AttributeType a column, then
// rs:data with one z:row a record, its values as attributes (a null value has no attribute).
using System;
using System.Data;
using System.Xml;

namespace MqUtilsNET
{
    public static class XML
    {
        private const string NS_S = "uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882";
        private const string NS_DT = "uuid:C2F41010-65B3-11d1-A29F-00AA00C14882";
        private const string NS_RS = "urn:schemas-microsoft-com:rowset";
        private const string NS_Z = "#RowsetSchema";

        public static void RecordsetToADOXML(ADODB.Recordset recordset, string filePath)
        {
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true };
            using (XmlWriter w = XmlWriter.Create(filePath, settings))
            {
                w.WriteStartElement("xml");
                w.WriteAttributeString("xmlns", "s", null, NS_S);
                w.WriteAttributeString("xmlns", "dt", null, NS_DT);
                w.WriteAttributeString("xmlns", "rs", null, NS_RS);
                w.WriteAttributeString("xmlns", "z", null, NS_Z);
                w.WriteStartElement("s", "Schema", NS_S);
                w.WriteAttributeString("id", "RowsetSchema");
                w.WriteStartElement("s", "ElementType", NS_S);
                w.WriteAttributeString("name", "row");
                w.WriteAttributeString("content", "eltOnly");
                int number = 1;
                foreach (ADODB.Field field in recordset.Fields)
                {
                    w.WriteStartElement("s", "AttributeType", NS_S);
                    w.WriteAttributeString("name", XmlConvert.EncodeLocalName(field.Name));
                    w.WriteAttributeString("rs", "name", NS_RS, field.Name);
                    w.WriteAttributeString("rs", "number", NS_RS, (number++).ToString());
                    w.WriteStartElement("s", "datatype", NS_S);
                    w.WriteAttributeString("dt", "type", NS_DT, "string");
                    w.WriteAttributeString("dt", "maxLength", NS_DT, field.DefinedSize.ToString());
                    w.WriteEndElement();
                    w.WriteEndElement();
                }
                w.WriteStartElement("s", "extends", NS_S);
                w.WriteAttributeString("type", "rs:rowbase");
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteStartElement("rs", "data", NS_RS);
                foreach (var record in recordset.Records)
                {
                    w.WriteStartElement("z", "row", NS_Z);
                    foreach (ADODB.Field field in recordset.Fields)
                    {
                        object value = record[field.Name];
                        if (value != null && value != DBNull.Value)
                        {
                            w.WriteAttributeString(XmlConvert.EncodeLocalName(field.Name), value.IfNull());
                        }
                    }
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                w.WriteEndElement();
            }
        }

        /// <summary>Reads a file in that layout into a DataSet of one table of text columns.</summary>
        public static DataSet XMLADOFileToDataSet(string filePath)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(filePath);
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("s", NS_S);
            ns.AddNamespace("rs", NS_RS);
            ns.AddNamespace("z", NS_Z);

            DataTable table = new DataTable("Table");
            foreach (XmlElement attr in doc.SelectNodes("//s:Schema/s:ElementType/s:AttributeType", ns))
            {
                string name = attr.GetAttribute("name", NS_RS);
                if (name == "") name = XmlConvert.DecodeName(attr.GetAttribute("name"));
                table.Columns.Add(name, typeof(string)).ExtendedProperties["xmlName"] = attr.GetAttribute("name");
            }
            foreach (XmlElement row in doc.SelectNodes("//rs:data/z:row", ns))
            {
                DataRow dr = table.NewRow();
                foreach (DataColumn column in table.Columns)
                {
                    XmlAttribute value = row.GetAttributeNode((string)column.ExtendedProperties["xmlName"]);
                    dr[column] = value == null ? (object)DBNull.Value : value.Value;
                }
                table.Rows.Add(dr);
            }
            DataSet ds = new DataSet();
            ds.Tables.Add(table);
            return ds;
        }
    }
}
