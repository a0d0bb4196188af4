/*
 * Tracks which stage a planet design load has reached; each StartLoad overload only sets the state
 * for its own starting point.
 */
using CyneRa.Legacy;

public class PlanetLoader
{
    public enum LoadState
    {
        GettingDesignInfo = 0,
        GettingDesignData = 1,
        GeneratingPlanet = 2,
        AddingItems = 3,
        Complete = 4
    }

    public LoadState loadState;
    
    public void StartLoad(string designUid)
    {
        loadState = LoadState.GettingDesignInfo;
    }

    public void StartLoad(DesignInfo designInfo)
    {
        loadState = LoadState.GettingDesignData;
    }

    /// <summary>
    /// Private overload, reachable only from inside this class.
    /// </summary>
    private void StartLoad(byte[] designData)
    {
        loadState = LoadState.GeneratingPlanet;
    }
    
}
