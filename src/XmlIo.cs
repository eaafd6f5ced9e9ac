/*
 * Ties one file path to XML serialization: Load reads the whole file into a T, and Save writes
 * data over it. Each call builds an XmlSerializer for T and closes the file when done.
 */
using System.IO;
using System.Xml.Serialization;

namespace Havoc {
    /// <summary>
    /// Reads and writes one object as an XML file.
    /// </summary>
    internal class XmlIo {
        private readonly string _path;

        internal XmlIo(string path) {
            _path = path;
        }

        internal T Load<T>() {
            using (var reader = new StreamReader(_path)) {
                return (T) new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        internal void Save<T>(T data) {
            using (var writer = new StreamWriter(_path)) {
                new XmlSerializer(typeof(T)).Serialize(writer, data);
            }
        }
    }
}
