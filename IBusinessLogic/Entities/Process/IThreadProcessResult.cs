namespace IBusinessLogic.Entities.Process
{
    /// <summary>
    /// What one processor thread leaves in its slot for one file or folder.
    /// </summary>
    public interface IThreadProcessResult
    {
    }
}
