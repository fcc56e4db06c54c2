/*
 * Exposes a time base only through its string form.
 */
namespace MediaEngine.Interfaces
{
    public interface ITimeBase
    {
        string ToString();
    }
}
