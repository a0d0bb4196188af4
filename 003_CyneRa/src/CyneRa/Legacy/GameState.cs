/*
 * Game states: inactive, editing or playing. Inactive is the zero default.
 */
namespace CyneRa.Legacy
{
    public enum GameState
    {
        Inactive,
        Editing,
        Playing
    }
}
