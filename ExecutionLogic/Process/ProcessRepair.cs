/*
 * Wraps one file for repair as a ProcessFile that is its own root, with the filename-only rename
 * pattern and with sorting and flattening turned off.
 */
using BrateNix;

namespace ExecutionLogic.Process
{
    public class ProcessRepair : ProcessFile
    {
        public bool UseTempFile;

        public ProcessRepair(int index, string file, bool useTempFile) : base(index, file, file, SettingProvider.Instance.VAR_FILENAME, SettingProvider.Instance.VAR_SOURCENAME, -1, false, false)
        {
            this.UseTempFile = useTempFile;
        }
    }
}
