/*
 * Component holding an array of shaders assigned in the Inspector, with no behaviour of its own.
 */
using UnityEngine;

public class ShaderList : MonoBehaviour
{
    public Shader[] list;
}
