/*
 * Single-method contract for particle units that receive untyped data through SetData.
 */
#region

using UnityEngine;

#endregion

namespace CyneRa.PlanetCollabScene.PlanetParticleSystem
{
    public interface IParticleUnit
    {
        void SetData(object data);
    }
}
