/*
 * Converts objects to and from XML or JSON text and streams with DataContractSerializer and
 * DataContractJsonSerializer. The string methods go through a MemoryStream of UTF-8 bytes, so each
 * format depends on just one stream reader and one stream writer. The client and persistence
 * helpers reuse those same functions.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using EvleTo.Http;

namespace EvleTo.Serialization
{
	public static class SerializationHelper
	{
        #region "deserialize"

        /// <summary>
        /// The text is encoded to UTF-8 bytes before the reader sees it. graph must not be null,
        /// because Encoding.GetBytes throws ArgumentNullException on null.
        /// </summary>
        public static T Deserialize<T>(this string graph, Func<Stream, T> objectReader)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(graph)))
            {
                return objectReader.Invoke(stream);
            }
        }
        
        public static T DeserializeXml<T>(this string graph)
        {
            return graph.Deserialize(ReadObjectFromXmlStream<T>);
        }

        public static T DeserializeJson<T>(this string graph)
        {
            return graph.Deserialize(ReadObjectFromJsonStream<T>);
        }
        #endregion
        
        #region "Serialize"

        /// <summary>
        /// Writes into a memory stream, rewinds it and decodes the bytes as UTF-8 text. Without the
        /// Seek, the reader would start at the end of the stream and return an empty string.
        /// </summary>
        public static string Serialize<T>(this T obj, Action<Stream, T> objectWriter)
        {
            using (var memoryStream = new MemoryStream())
            {
                obj.SerializeToStream(memoryStream, objectWriter);
                memoryStream.Seek(0, SeekOrigin.Begin);

                StreamReader reader = new StreamReader(memoryStream, Encoding.UTF8);

                return reader.ReadToEnd();
            }
        }

        public static string SerializeXml<T>(this T obj)
        {
            return obj.Serialize(WriteObjectAsXml);
        }

        public static string SerializeJson<T>(this T obj)
        {
            return obj.Serialize(WriteObjectAsJson);
        }

        public static void SerializeToStream<T>(this T obj, Stream stream, Action<Stream, T> objectWriter)
        {
            objectWriter(stream, obj);
        }

        public static void SerializeAsXmlToStream<T>(this T obj, Stream stream)
        {
            obj.SerializeToStream(stream, WriteObjectAsXml);
        }

        public static void SerializeAsJSonToStream<T>(this T obj, Stream stream)
        {
            obj.SerializeToStream(stream, WriteObjectAsJson);
        }
        #endregion


        #region "Stream Reader/Writer"

        /// <summary>
        /// Each call builds a new serializer for typeof(T). No serializer instance is cached or
        /// shared between calls.
        /// </summary>
        public static T ReadObjectFromXmlStream<T>(Stream s)
        {
            var dcs = new DataContractSerializer(typeof(T));
            return (T)dcs.ReadObject(s);
        }

        public static T ReadObjectFromJsonStream<T>(Stream s)
        {
            var ser = new DataContractJsonSerializer(typeof(T));
            return (T)ser.ReadObject(s);
        }

        /// <summary>
        /// The contract comes from typeof(T), the type the caller used, and not from obj.GetType().
        /// </summary>
        public static void WriteObjectAsXml<T>(Stream s, T obj)
        {
            var dcs = new DataContractSerializer(typeof(T));
            dcs.WriteObject(s, obj);
        }

        public static void WriteObjectAsJson<T>(Stream s, T obj)
        {
            var ser = new DataContractJsonSerializer(typeof(T));
            ser.WriteObject(s, obj);
        }
        #endregion

        #region "DeserializeFromStream"

        /// <summary>
        /// The stream is neither rewound nor disposed here. The caller owns it and must position it
        /// at the start of the data.
        /// </summary>
        public static T DeserializeFromStream<T>(Stream stream, Func<Stream, T> objectReader)
        {
            return objectReader(stream);
        }

        public static T DeserializeFromXmlStream<T>(Stream stream)
        {
            return DeserializeFromStream(stream, ReadObjectFromXmlStream<T>);
        }

        public static T DeserializeFromJSonStream<T>(Stream stream)
        {
            return DeserializeFromStream(stream, ReadObjectFromJsonStream<T>);
        }
        #endregion

    }
}
