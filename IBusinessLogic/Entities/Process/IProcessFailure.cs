namespace IBusinessLogic.Entities.Process
{
    /// <summary>
    /// Marks a result that failed.
    /// </summary>
    public interface IProcessFailure : IProcessResult
    {
    }
}
