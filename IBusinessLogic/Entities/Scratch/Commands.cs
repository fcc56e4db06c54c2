/*
 * XML object model for a command document: Commands holds command elements, each nesting groups,
 * constructs, slots and shots, and a shot carries a file, a name and key/value metadata. Every
 * container constructor creates an empty child list or child object. A freshly built tree can
 * therefore be filled by adding to lists without null checks, and it serializes empty wrapper
 * elements rather than omitting them.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IBusinessLogic.Entities.Scratch
{
    public class Commands
    {
        /// <summary>
        /// XmlElement on a list makes each entry a repeated command element directly under the
        /// root, with no extra wrapper element.
        /// </summary>
        [XmlElement("command")]
        public List<Command> CommandList { get; set; }

        public Commands()
        {
            CommandList = new List<Command>();
        }
    }

    public class Command
    {
        /// <summary>
        /// Always serializes as "insert". The empty setter lets XmlSerializer treat this as a
        /// read/write property, and any value read from XML is discarded.
        /// </summary>
        [XmlAttribute("action")]
        public string Action
        {
            get { return "insert"; }
            set {}
        }

        [XmlAttribute("project")]
        public string Project { get; set; }

        [XmlAttribute("command_id")]
        public string Id { get; set; }

        [XmlElement("groups")]
        public Groups Groups { get; set; }

        public Command()
        {
            Groups = new Groups();
        }
    }

    public class Groups
    {
        [XmlElement("group")]
        public List<Group> GroupList { get; set; }

        public Groups()
        {
            GroupList = new List<Group>();
        }
    }

    public class Group
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlElement("constructs")]
        public Constructs Constructs { get; set; }

        public Group()
        {
            Constructs = new Constructs();
        }

    }

    public class Constructs
    {
        [XmlElement("construct")]
        public List<Construct> ConstructList { get; set; }

        public Constructs()
        {
            ConstructList = new List<Construct>();
        }
    }

    public class Construct
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlElement("slots")]
        public Slots Slots { get; set; }

        public Construct()
        {
            Slots = new Slots();
        }
    }

    public class Slots
    {
        [XmlElement("slot")]
        public List<Slot> SlotList { get; set; }

        public Slots()
        {
            SlotList = new List<Slot>();
        }
    }

    public class Slot
    {
        [XmlAttribute("index")]
        public string SlotIndex { get; set; }

        /// <summary>
        /// Typed view over the index attribute string. Reading parses it, so a missing or
        /// non-numeric attribute makes int.Parse throw; setting 7 stores "7".
        /// </summary>
        [XmlIgnore]
        public int Index
        {
            get { return int.Parse(SlotIndex); }
            set { SlotIndex = value.ToString(); }
        }

        [XmlElement("shots")]
        public Shots Shots { get; set; }

        public Slot()
        {
            Shots = new Shots();
        }
    }

    public class Shots
    {
        [XmlElement("shot")]
        public List<Shot> ShotList { get; set; }

        public Shots()
        {
            ShotList = new List<Shot>();
        }
    }

    public class Shot
    {
        /// <summary>
        /// Like Command.Action, this is fixed at "0" on output and ignores deserialized values.
        /// </summary>
        [XmlAttribute("layer")]
        public string Layer
        {
            get { return "0"; }
            set { }
        }

        [XmlElement("file")]
        public string FileName { get; set; }

        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("metadata")]
        public MetaData MetaData { get; set; }

        public Shot()
        {
            MetaData = new MetaData();
        }

    }

    public class MetaData
    {

        [XmlElement("dataitem")]
        public List<DataItem> DataItemList { get; set; }

        public MetaData()
        {
            DataItemList = new List<DataItem>();
        }

        /// <summary>
        /// Appends without checking for an existing key, so repeated keys produce repeated dataitem
        /// elements in insertion order.
        /// </summary>
        public void AddDataItem(string key, string value)
        {
            DataItemList.Add(new DataItem
            {
                Key = key,
                Value = value
            });
        }
    }

    public class DataItem
    {
        [XmlElement("key")]
        public string Key { get; set; }

        [XmlElement("value")]
        public string Value { get; set; }
    }
}
