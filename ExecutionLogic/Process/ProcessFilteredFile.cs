using IBusinessLogic.Entities.FileSystemInfo;
using IBusinessLogic.Entities.Process;

namespace ExecutionLogic.Process
{
    /// <summary>
    /// Snapshot of a ProcessFile that passed filtering; values are taken over by reference, so the
    /// same FileInformation instance is shared with the source item.
    /// </summary>
    public class ProcessFilteredFile : IProcess
    {
        public long Index { get; }               // Index of the file
        public string FileName { get; }          // Filename of the file
        public string RelativePath { get; }      // The path relative to the file path (without base directory)
        public FileInformation FileInformation { get; }

        public ProcessFilteredFile(ProcessFile processFile)
        {
            Index = processFile.Index;
            FileName = processFile.FileName;
            RelativePath = processFile.RelativePath;
            FileInformation = processFile.FileInformation;
        }
    }
}
