using System.Collections.Generic;
using System.Xml.Serialization;

namespace IBusinessLogic.Entities.Scratch
{
    /// <summary>
    /// The command document for the grading application's watch folder: one insert command that
    /// puts each clip in a slot of its own, in the timeline (construct) of the group, and names the
    /// file the application logs the command to.
    /// </summary>
    [XmlRoot("commands")]
    public class ScratchModel : Commands
    {
        [XmlAttribute("logfile")]
        public string LogFile { get; set; }

        public ScratchModel()
        {
        }

        public ScratchModel(string logFile, string project, string commandId, string group, string timeline)
        {
            LogFile = logFile;
            var groupElement = new Group { Name = group };
            groupElement.Constructs.ConstructList.Add(new Construct { Name = timeline });
            var command = new Command { Project = project, Id = commandId };
            command.Groups.GroupList.Add(groupElement);
            CommandList.Add(command);
        }

        /// <summary>
        /// Adds the file as the next slot of the timeline (indexes from 0), with its hash and the
        /// metadata, which may be null, as data items.
        /// </summary>
        public void AddSlot(string file, string name, string hashType, string hash, Dictionary<string, string> metadata)
        {
            var shot = new Shot { FileName = file, Name = name };
            shot.MetaData.AddDataItem(hashType, hash);
            foreach (var item in metadata ?? new Dictionary<string, string>())
            {
                shot.MetaData.AddDataItem(item.Key, item.Value);
            }

            Slots slots = CommandList[0].Groups.GroupList[0].Constructs.ConstructList[0].Slots;
            var slot = new Slot { Index = slots.SlotList.Count };
            slot.Shots.ShotList.Add(shot);
            slots.SlotList.Add(slot);
        }
    }
}
