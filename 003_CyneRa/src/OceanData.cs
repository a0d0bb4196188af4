/*
 * ScriptableObject describing an ocean choice: a material, named shader colour slots with
 * candidate colours, a hazard flag and a splash prefab. Turns selected colour indexes into
 * DataModel options.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "OceanData", menuName = "IxmeLix/OceanData")]
public class OceanData : ScriptableObject
{
    [System.Serializable]
    public struct ShaderColours
    {
        public string key;
        public Color[] possibleColours;
    }
    
    public string name;
    public Material material;
    public ShaderColours[] shaderColours;
    public bool isHazardous;
    public GameObject splashPrefab;
    
    /// <summary>
    /// Pairs the i-th selected index with the i-th slot's key, so selectedIndexes must be no longer
    /// than shaderColours; for example [2,0] gives (key0, 2) and (key1, 0).
    /// </summary>
    public DataModel.ShaderColourOption[] ShaderColoursToDataModelShaderColourOptions(int[] selectedIndexes)
    {
        var options = new DataModel.ShaderColourOption[selectedIndexes.Length];
        for (int i = 0; i < selectedIndexes.Length; i++)
        {
            var option = new DataModel.ShaderColourOption();
            option.key = shaderColours[i].key;
            option.index = selectedIndexes[i];
            options[i] = option;
        }
        return options;
    }
}
