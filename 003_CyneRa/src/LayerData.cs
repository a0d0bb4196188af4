/*
 * ScriptableObject asset, made from the editor's Create menu, holding a name and colour layers,
 * eight by default.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "LayerData", menuName = "IxmeLix/LayerData")]
public class LayerData : ScriptableObject
{
    [System.Serializable]
    public struct Layer
    {
        public int layer;
        public Color colour;
    }

    public string name;
    public Layer[] layers = new Layer[8];
}
