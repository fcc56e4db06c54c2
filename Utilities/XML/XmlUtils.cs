using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Utilities.XML
{
    /// <summary>
    /// Writes objects as XML files.
    /// </summary>
    public static class XmlUtils
    {
        /// <summary>
        /// Writes the object as indented UTF-8 XML. An object that cannot be serialized gives an
        /// XmlException; a missing folder gives the DirectoryNotFoundException of the file system.
        /// </summary>
        public static void Save<T>(T item, string path)
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) }))
            {
                try
                {
                    serializer.Serialize(writer, item);
                }
                catch (InvalidOperationException ex)
                {
                    throw new XmlException($"{path} could not be written: {ex.InnerException?.Message ?? ex.Message}", ex);
                }
            }
        }
    }
}
