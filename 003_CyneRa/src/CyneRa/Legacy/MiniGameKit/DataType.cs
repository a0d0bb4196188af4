/*
 * Data kinds. None is declared last, so the zero default is Event.
 */
namespace CyneRa.Legacy.MiniGameKit
{
	public enum DataType
	{
		Event,
		Command,
		Int,
		Float,
		BlockerColour,
		OneVector,
		TwoVectors,
		ThreeVectors,
		String,
        CommandPlayAnimation,
        None
	}
}
