using System.Xml.Serialization;

namespace FenleNex.Win.SharedDependencies.MHL.Legacy
{
    /// <summary>
    /// Written as a name attribute with the value as text. The parameterless constructor lets
    /// XmlSerializer create it.
    /// </summary>
    public class SourceInfoField
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlText]
        public string Value { get; set; }

        public SourceInfoField(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public SourceInfoField()
        {
        }
    }
}
