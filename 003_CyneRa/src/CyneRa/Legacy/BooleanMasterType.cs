namespace CyneRa.Legacy
{
    /// <summary>Values of a shape's booleanMaster: NONE for a shape no boolean made; any other value is the master shape's id.</summary>
    public static class BooleanMasterType
    {
        public const int NONE = 0;
    }
}
