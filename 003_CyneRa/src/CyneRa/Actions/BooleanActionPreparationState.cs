/*
 * Preparation states for a boolean action: none, the MCut path, the CSG path, or error.
 */
namespace CyneRa.Actions
{
    public enum BooleanActionPreparationState
    {
        None,
        UsingMCut,
        UsingCSG,
        Error
    }
}
