/*
 * Serializable pair of an integer layer threshold and a colour, edited in the Inspector.
 */
using UnityEngine;

[System.Serializable]
public class ColorHeight {
    [Tooltip("Minimun height to set the color.")]
    public int layer;

    [Tooltip("Color of the mesh.")]
    public Color color;
}
