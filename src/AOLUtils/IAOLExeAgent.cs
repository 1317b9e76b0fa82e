namespace AOLUtils
{
    /// <summary>
    /// The host's agent for the programs started for the engine; EndExe ends them.
    /// </summary>
    public interface IAOLExeAgent
    {
        void EndExe();
    }
}
