// Stand-in for TheAmazingWireframeGenerator (VacuumShaders The Amazing Wireframe Shader): bakes wireframe data into the mesh for the wireframe shader; rendering is inert, so the component only marks the object.
using UnityEngine;

public class TheAmazingWireframeGenerator : MonoBehaviour
{
}
