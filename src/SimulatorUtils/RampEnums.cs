namespace Utils
{
    /// <summary>
    /// Ramp type of a ramped variable (RampVar.RampType): which tags the ramp moves.
    /// </summary>
    public enum RampTypeEnum : short
    {
        TypSP = 1,      // the setpoint tag
        TypHI = 2,      // the DMC high limit tag
        TypLO = 3,      // the DMC low limit tag
        TypBOTH = 4     // both DMC limit tags
    }

    /// <summary>
    /// Variables.SetPointChangeOption: what happens when the operator changes a ramped
    /// setpoint or limit while the ramp runs (0 = no check).
    /// </summary>
    public enum SetPointChangeOptionEnum : short
    {
        AlarmIfAnyChange = 1,
        AlarmIfNotSameDirection = 2
    }
}
