using System;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.PlanetEnvironmentSystem
{
    /// <summary>
    /// A hand-set placement from the environment config or a decorator: world position, Euler
    /// rotation in degrees and scale.
    /// </summary>
    [Serializable]
    public class CustomTransformData
    {
        public Vector3 position;
        public Vector3 rotation;
        public Vector3 scale = Vector3.one;
    }
}
