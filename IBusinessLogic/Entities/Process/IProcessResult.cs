namespace IBusinessLogic.Entities.Process
{
    /// <summary>
    /// This interface contains the cross ways for processes to communicate or share result.
    /// For none sequential actions or the reset of a process. Processes need to specify an index
    /// of the result they want to update, this index will be a constant int, int the domain specific
    /// ProcessResult
    /// </summary>
    public interface IProcessResult
    {
        /// <summary>
        /// Shared slot through which processes exchange the outcome for one item.
        /// </summary>
        string Source { get; set; }

        string Message { get; set; }
    }
}
