/*
 * Common base for the outfit loader states; subclasses hide StateName with their own constant and
 * override GetStateName, so the FSM can find each state by name.
 */
using Custom.Tool;

namespace CyneRa.Common.OutfitLoader
{
    public class OutfitLoaderState_Base : CustomEventStateGeneric
    {
        public const string StateName = nameof(OutfitLoaderState_Base);
        public override string GetStateName => StateName;
    }
}
