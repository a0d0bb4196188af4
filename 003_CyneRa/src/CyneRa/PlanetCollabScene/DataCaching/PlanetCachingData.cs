/*
 * An empty class with only a parameterless constructor and no state.
 */
namespace CyneRa.PlanetCollabScene.DataCaching
{
    public class PlanetCachingData
    {
        public PlanetCachingData()
        {

        }
    }
}
