using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Tlog.UserControls;

namespace TlogStructs.Data
{
    /// <summary>
    /// This is just a PoC.
    /// It serializes a TLog into an xml document.
    /// TLog values are stored as attributes of the "t" Element 
    /// Element order is definded by the values of ty and st attributes!
    /// This would have to be changed to store value in appropriate under elements.
    /// So, this class is not useful in productive use.
    /// </summary>
    public class SerializedTlog : IXmlSerializable
    {
        public SerializedTlog()
        {
            Records = new List<TlogDataRecord>();
        }

        public List<TlogDataRecord> Records
        {
            get; set; 
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Every "t" element must carry both "ty" and "st". A missing or empty one throws, and a
        /// value that is not a number from 0 to 255 makes byte.Parse throw. Records is replaced
        /// only after all elements are read.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            var recordCollection = new List<TlogDataRecord>();
            reader.MoveToContent();
            while (reader.ReadToFollowing("t"))
            {
                var typeCode = reader.GetAttribute("ty");
                var subTypeCode = reader.GetAttribute("st");
                if(!string.IsNullOrEmpty(typeCode) && !string.IsNullOrEmpty(subTypeCode))
                {
                    var typeCodeByte = byte.Parse(typeCode);
                    var subTypeCodeByte = byte.Parse(subTypeCode);

                    var dataRecord = TlogDataRecordFactory.CreateInstance(typeCodeByte, subTypeCodeByte);
                    recordCollection.Add(dataRecord);
                }
                else
                {
                    throw new Exception();
                }
            }
            Records = recordCollection;
        }

        /// <summary>
        /// Each record writes its own XML. An empty list writes nothing.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            foreach(var record in Records)
            {
                record.WriteXml(writer);
            }
        }
    }
}
