namespace MediaEngine.Interfaces
{
    /// <summary>
    /// One entry of a clip's stills: a still the engine wrote, or a placeholder until it arrives.
    /// </summary>
    public interface IThumbnail
    {
    }
}
