/*
 * How design complexity is handled, from none to below-threshold only.
 */
namespace CyneRa.Common.DataModels
{
    public enum PlanetDesignComplexityStrategy
    {
        None,
        ShowWarningOnly,
        NeedUserConfirm,
        BelowThresholdOnly
    }
}
