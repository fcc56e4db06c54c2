namespace IBusinessLogic.Entities.Process
{
    /// <summary>
    /// Marks a result that succeeded.
    /// </summary>
    public interface IProcessSucces
    {
    }
}
