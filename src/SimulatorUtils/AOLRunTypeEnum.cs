namespace AOLDUtilM
{
    /// <summary>
    /// Run types of the engine process (TheEngine.RunType, EngineDLLAppContent.m_AOLRunType:
    /// 0 watch, 1 online, 2 offline study on the simulator).
    /// </summary>
    public class AOLRunTypeEnum
    {
        public enum AOLRunType : short
        {
            RTOWatch = 0,
            SimulatorOffline = 2
        }
    }
}
