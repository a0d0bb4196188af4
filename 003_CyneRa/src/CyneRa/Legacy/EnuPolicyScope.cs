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
        Worldwide = 4
    }
}
