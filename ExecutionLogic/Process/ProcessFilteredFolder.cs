using IBusinessLogic.Entities.FileSystemInfo;
using IBusinessLogic.Entities.Process;

namespace ExecutionLogic.Process
{
    /// <summary>
    /// Snapshot of a ProcessFolder that passed filtering; DirectoryInformation is shared with the
    /// source item, not copied.
    /// </summary>
    public class ProcessFilteredFolder : IProcess
    {
        public long Index { get; } // Index of the folder
        public string RelativePath { get; }      // The path relative to the folder path (without base directory)
        public DirectoryInformation DirectoryInformation { get; private set; }

        public ProcessFilteredFolder(ProcessFolder processFolder)
        {
            Index = processFolder.Index;
            RelativePath = processFolder.RelativePath;
            DirectoryInformation = processFolder.DirectoryInformation;
        }
    }
}
