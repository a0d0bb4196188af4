namespace CyneRa.Legacy
{
    // NOTE: this enum cannot be changed without db changes
    public enum EnuPolicyScope
    {
        /// <summary>
        /// These numbers are stored in the database, so changing them needs a matching data change.
        /// </summary>
        Blocked = 0,
        Class = 1,
        School = 2,
        AllSchools = 3,
        Worldwide = 4,
        /// <summary>The generator's viewing policy: every design, whatever its owner's scope (not stored on designs).</summary>
        ADMINOWNERPUBLIC = 5
    }
}
