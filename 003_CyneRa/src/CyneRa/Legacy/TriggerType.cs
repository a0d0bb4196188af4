namespace CyneRa.Legacy
{
    public enum TriggerType
    {
        Tutorial,
        Timer
    }
}
