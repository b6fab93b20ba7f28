/*
 * Saves objects to, and loads them from, files in the application's per-user isolated storage. The
 * byte format comes from a writer or reader delegate, and the XML and JSON variants plug in the
 * DataContract functions from SerializationHelper.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using EvleTo.Serialization;
using EvleTo.Http;

namespace EvleTo.Persistence
{
    public static class PersistenceHelper
    {
        #region "save/load (generic)"

        /// <summary>
        /// FileMode.Create truncates any existing file at path, so each save replaces the previous
        /// content completely.
        /// </summary>
        public static void Save<T>(this T obj, string path, Action<Stream, T> objectWriter)
        {
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication ())
            using (var isoStream = new IsolatedStorageFileStream(path, FileMode.Create, storage))
            {
                objectWriter.Invoke(isoStream, obj);
            }
        }

        /// <summary>
        /// FileMode.Open fails when no file exists at path. The reader must finish with the stream
        /// before it returns, because the stream is disposed immediately afterwards.
        /// </summary>
        public static T Load<T>(string path, Func<Stream, T> objectReader)
        {
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            using (var isoStream = new IsolatedStorageFileStream(path, FileMode.Open, storage))
            {
                return objectReader.Invoke (isoStream);
            }
        }

        #endregion


        public static void SaveAsXml<T>(this T obj, string path)
        {
            obj.Save (path, SerializationHelper.WriteObjectAsXml<T>);
        }

        public static T LoadAsXml<T>(string path)
        {
            return Load (path, SerializationHelper.ReadObjectFromXmlStream<T>);
        }

        public static void SaveAsJson<T>(this T obj, string path)
        {
            obj.Save (path, SerializationHelper.WriteObjectAsJson<T>);
        }

        public static T LoadAsJson<T>(string path)
        {
            return Load (path, SerializationHelper.ReadObjectFromJsonStream<T>);
        }
    }
}
