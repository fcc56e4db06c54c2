namespace IBusinessLogic.Entities.Process
{
    /// <summary>
    /// Limited interface for the generic processing thread. The processes take care of the operations that
    /// need to be done on the files to be processed. Processes get a reference to from ProcessResult and the
    /// source file.
    /// </summary>
    public interface IProcess
    {
        /// <summary>
        /// The index which can be used to access the result for the current process from
        /// the ProcessResult that is passed to the process
        /// </summary>
        long Index { get; }
    }
}
