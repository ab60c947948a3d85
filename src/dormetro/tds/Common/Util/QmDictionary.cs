/*
 * Extends Dictionary so that XmlSerializer can write and read it. Each entry becomes an item
 * element holding a key element and a value element, each filled by a per-type XmlSerializer, and
 * ReadXml consumes exactly that layout. The class also adds an obsolete position indexer and an
 * obsolete length property.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace dormetro.tds.Common.Util
{
    [XmlRoot("dictionary")]
    public class QmDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {

        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));
            // A self-closing root has no end tag. After stepping past it, the method must return
            // before the loop and before the final ReadEndElement.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();
            if (wasEmpty)
                return;
            while (!(reader.NodeType == XmlNodeType.EndElement))
            {
                reader.ReadStartElement("item");
                reader.ReadStartElement("key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadStartElement("value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();
                // Add throws ArgumentException on a repeated key. Entries already in the
                // dictionary are kept, not cleared first.
                this.Add(key, value);
                reader.ReadEndElement();
                // Skips whitespace between items, so the loop test sees either the next item or
                // the root's closing tag.
                reader.MoveToContent();
            }
            // Consumes the root's closing tag, leaving the reader just past this dictionary.
            reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));
            // Only the items are written; the enclosing element is written by the calling
            // serializer.
            foreach (TKey key in this.Keys)
            {
                writer.WriteStartElement("item");
                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();
                writer.WriteStartElement("value");
                TValue value = this[key];
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Walks the entries in enumeration order up to the given position, so the cost grows with
        /// the index. An index outside 0 to Count-1 returns a default pair. With three entries,
        /// index 2 returns the third pair and index 3 returns default. When TKey is int, an int
        /// argument selects this indexer instead of the key lookup.
        /// </summary>
        [Obsolete("Get Dictionary Value by index")]
        public KeyValuePair<TKey, TValue> this[int index]
        {
            get
            {
                KeyValuePair<TKey, TValue> result = new KeyValuePair<TKey, TValue>();
                if (index > -1 && index < this.Count)
                {
                    int i = 0;
                    foreach (KeyValuePair<TKey, TValue> pair in this)
                    {
                        if (index == i)
                        {
                            result = pair;
                            break;
                        }
                        i++;
                    }

                }
                return result;
            }
        }

        [Obsolete]
        public int Length
        {
            get { return this.Count; }
        }	
        #endregion
    }
}
