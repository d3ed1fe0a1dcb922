/*
 * Serializes a set of StoredParam values (name, table, value, old value, key flag) to and from XML
 * by hand. The result has a Row element carrying rowId and ObjectName attributes and one Property
 * element per parameter with its fields as attributes. ToXML and FromXML wrap XmlSerializer around
 * these IXmlSerializable methods. Because everything is stored as attributes, values read back are
 * strings.
 */
using System;
using System.Data.Common;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;
using System.Globalization;
using OBRIVIA.Utilities.General;

namespace OBRIVIA.Data
{
    [Serializable()]
    [XmlRoot(ElementName ="Row")]
    public class StoredParamCollection : ClassCollection<StoredParam>, IXmlSerializable
    {
        public string rowId;
        public string ObjectName;

        public StoredParamCollection(string RowIdentifier, string Name)
        {
            this.rowId = RowIdentifier;
            this.ObjectName = Name;
        }
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to build the collection when
        /// reading.
        /// </summary>
        public StoredParamCollection() { }
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(StoredParam));

            this.rowId = reader.GetAttribute("rowId");
            this.ObjectName = reader.GetAttribute("ObjectName");

            // Reading stops at the first node not named Property, such as the closing Row tag.
            while (reader.Read() && reader.Name == "Property")
            {
                StoredParam value = (StoredParam)serializer.Deserialize(reader);
                this.Add(reader.GetAttribute("TableName") + "." + reader.GetAttribute("Name"), value);
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(StoredParam));

            // Attributes must be written before any child element, so rowId and ObjectName go
            // first.
            writer.WriteAttributeString("rowId", this.rowId);
            writer.WriteAttributeString("ObjectName", this.ObjectName);

            foreach (StoredParam param in this.Values)
            {
                // Each parameter becomes a Property element through StoredParam.WriteXml.
                serializer.Serialize(writer, param);
            }
        }

        public string ToXML()
        {
            using (var stringwriter = new System.IO.StringWriter())
            {
                // GetType() lets a derived collection serialize as its own type.
                var ser = new XmlSerializer(this.GetType());
                ser.Serialize(stringwriter, this);
                return stringwriter.ToString();
            }
        }

        public static StoredParamCollection FromXML(string XmlText)
        {
            // Null, empty or white-space text returns null instead of a collection.
            if (String.IsNullOrWhiteSpace(XmlText))
                return null;
            using (var stringReader = new StringReader(XmlText))
            {
                var serializer = new XmlSerializer(typeof(StoredParamCollection));
                return (StoredParamCollection)serializer.Deserialize(stringReader);
            }
        }
    }

    [Serializable()]
    [XmlRoot(ElementName ="Property")]
    public class StoredParam: IXmlSerializable
    {
        public string Name = "";
        public string TableName = "";
        public object Value = null;
        public object OldValue = null;
        public bool IsKey = false;

        public StoredParam() : base()
        {
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            this.Name = reader.GetAttribute("Name");
            // GetAttribute returns a string, or null when the attribute is absent, so blank values
            // that WriteXml omitted come back as null.
            this.Value = reader.GetAttribute("Value");
            this.OldValue = reader.GetAttribute("OldValue");
            this.TableName = reader.GetAttribute("TableName");
            // IsKey is written with bool.ToString, as "True" or "False", and read back through
            // Util.ConvertToBoolean.
            this.IsKey = Util.ConvertToBoolean(reader.GetAttribute("IsKey"));
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Name", this.Name);
            // Only Value's type selects the format; an OldValue that is not a DateTime is
            // written as its own text.
            if (this.Value is DateTime)
            {
                // The "s" format (yyyy-MM-ddTHH:mm:ss) keeps dates independent of culture; a
                // DateTime Value is written even when IsBlank would report it blank.
                writer.WriteAttributeString("Value", ((DateTime)this.Value).ToString("s", CultureInfo.InvariantCulture));
                if (!Util.IsBlank(this.OldValue))
                {
                    writer.WriteAttributeString("OldValue", this.OldValue is DateTime ? ((DateTime)this.OldValue).ToString("s", CultureInfo.InvariantCulture) : this.OldValue.ToString());
                }
            }
            else if (this.Value is decimal)
            {
                // The dot separator keeps decimals culture-neutral: 1234.5m is written as
                // "1234.5", and a string OldValue is parsed with the same format.
                NumberFormatInfo setDecimal = new NumberFormatInfo();
                setDecimal.NumberDecimalSeparator = ".";
                if (!Util.IsBlank(this.Value))
                    writer.WriteAttributeString("Value", Convert.ToDecimal(this.Value).ToString(setDecimal));
                if (!Util.IsBlank(this.OldValue))
                    writer.WriteAttributeString("OldValue", Convert.ToDecimal(this.OldValue, setDecimal).ToString(setDecimal));
            }
            else
            {
                // Other types use plain ToString, so a double follows the current culture's number
                // format.
                if (!Util.IsBlank(this.Value))
                    writer.WriteAttributeString("Value", this.Value.ToString());
                if (!Util.IsBlank(this.OldValue))
                    writer.WriteAttributeString("OldValue", this.OldValue.ToString());
            }
            // TableName and IsKey are written on every element, even when the table name is empty.
            writer.WriteAttributeString("TableName", this.TableName);
            writer.WriteAttributeString("IsKey",this.IsKey.ToString());
        }
    }
}
