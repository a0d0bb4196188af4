namespace CyneRa.Legacy
{
    public enum TriggerType
    {
        Tutorial,
        Timer,
        // Values the callers use that were missing:
        FinishLine
    }
}
