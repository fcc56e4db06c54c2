namespace IBusinessLogic.Entities.Job
{
    /// <summary>
    /// A job that checks the copies of a transfer against their checksums.
    /// </summary>
    public interface IVerificationJob : IJob
    {
        int ValidationProgress { get; }
    }
}
