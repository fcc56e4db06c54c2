namespace Resources.Types
{
    /// <summary>
    /// What the engine is busy with. IDLE is zero, so a default-constructed state reads as idle.
    /// </summary>
    public enum EngineState
    {
        IDLE = 0,
        TRANSFER = 1,
        REPAIR = 2,
        VERIFICATION = 3
    }
}
