/*
 * Dynamic sorting choice; Disabled is the zero default value.
 */
namespace Doozy.Engine.UI
{
    public enum DynamicSorting { Disabled, InFront, Behind, Custom }
}
