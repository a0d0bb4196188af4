/*
 * Special UI modes: grouping, boolean, or importing a design.
 */
namespace CyneRa.Legacy
{
    public enum SpecialModeUIType {
        Grouping, Boolean, ImportDesign
    }
}
