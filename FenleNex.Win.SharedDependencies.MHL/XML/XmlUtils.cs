using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace FenleNex.Win.SharedDependencies.MHL.XML
{
    /// <summary>
    /// Reads, writes and validates the manifest and chain files. A file that is not well formed,
    /// does not fit its type or fails validation gives an XmlException, the one exception the
    /// callers catch.
    /// </summary>
    public static class XmlUtils
    {
        public static T Load<T>(string path)
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var stream = File.OpenRead(path))
            {
                try
                {
                    return (T)serializer.Deserialize(stream);
                }
                catch (InvalidOperationException ex)
                {
                    throw new XmlException($"{path} could not be read: {ex.InnerException?.Message ?? ex.Message}", ex);
                }
            }
        }

        /// <summary>
        /// Writes UTF-8 XML, indented. The document is built in memory first, so a failure leaves an
        /// existing file as it was.
        /// </summary>
        public static void Save<T>(T item, string path, XmlSerializerNamespaces namespaces = null)
        {
            var serializer = new XmlSerializer(typeof(T));
            var settings = new XmlWriterSettings
            {
                Indent = true,
                Encoding = new UTF8Encoding(false)
            };

            using (var memory = new MemoryStream())
            {
                try
                {
                    using (var writer = XmlWriter.Create(memory, settings))
                    {
                        serializer.Serialize(writer, item, namespaces);
                    }
                }
                catch (InvalidOperationException ex)
                {
                    throw new XmlException($"{path} could not be written: {ex.InnerException?.Message ?? ex.Message}", ex);
                }

                File.WriteAllBytes(path, memory.ToArray());
            }
        }

        public static void ValidateXmlFile(string xml, string xsd)
        {
            ValidateXmlFile(xml, new[] { xsd });
        }

        /// <summary>
        /// Validates the file against all the schemas together, so one may import another. The first
        /// validation error is thrown as an XmlException with its line and position. A schema that
        /// cannot be read throws its own exception, so a broken schema is not taken for a broken file.
        /// </summary>
        public static void ValidateXmlFile(string xml, string[] xsds)
        {
            var schemas = new XmlSchemaSet();
            foreach (var xsd in xsds.Where(x => !string.IsNullOrEmpty(x)))
            {
                schemas.Add(null, xsd);
            }

            var settings = new XmlReaderSettings
            {
                ValidationType = ValidationType.Schema,
                Schemas = schemas
            };
            settings.ValidationEventHandler += (sender, e) =>
            {
                if (e.Severity == XmlSeverityType.Error)
                {
                    throw new XmlException($"{xml} is not valid: {e.Message}", e.Exception, e.Exception?.LineNumber ?? 0, e.Exception?.LinePosition ?? 0);
                }
            };

            using (var reader = XmlReader.Create(xml, settings))
            {
                while (reader.Read())
                {
                }
            }
        }
    }
}
