namespace IBusinessLogic.Entities.BlackWhiteList
{
    /// <summary>
    /// An entry that leaves matching items out.
    /// </summary>
    public interface IBlackList : IBlackWhiteList
    {
    }
}
