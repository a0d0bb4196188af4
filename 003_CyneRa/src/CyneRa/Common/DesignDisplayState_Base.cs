/*
 * Declares the shared base for design-display states, which reports a constant state name, and a
 * serializable dictionary from name to state.
 */
using Custom.Tool;

namespace CyneRa.Common
{
	[System.Serializable]
	public	class	DesignDisplayStateDictionary	: Custom.SerializableDictionary.SerializableDictionaryGeneric<string, DesignDisplayState_Base>	{}


	public	class	DesignDisplayState_Base	: CustomEventStateGeneric
	{
		public const	string	StateName	=	"DesignDisplayState_Base";

		public override	string	GetStateName	=>	StateName;
	}
}
