namespace IBusinessLogic.Entities.Process
{
    /// <summary>
    /// Class IThreadProcessor
    /// This interface defines the observer for this ,implicit, Visitor pattern. Example: EscanProcessor/CopyProcessor
    /// <para>Every IProcessor operates on a file and has to update an index in ProcessResult when finished</para>
    /// </summary>
    public interface IThreadProcessor
    {
        /// <summary>
        /// Contains the index that needs to be used to get and set the status in ProcessResult
        /// </summary>
        int ResultIndex { get; }

        /// <summary>
        /// The name of the processor
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Executes the process on a particular item with a particular ProcessResult object which contains
        /// the status of all the processes for a particular item
        /// </summary>
        void Execute();
    }
}
