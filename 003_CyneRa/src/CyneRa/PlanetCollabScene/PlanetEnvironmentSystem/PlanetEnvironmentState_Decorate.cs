/*
 * Scatters decoration meshes over the terrain as instanced draw batches. Enter reads the config
 * and the loaded decoration objects from the blackboard, builds a noise map and samples Poisson
 * disk points whose spacing follows that noise. Each decoration object gets its own drawer.
 * Objects carrying custom transform data are drawn exactly at those transforms. The rest are
 * scattered over jittered Poisson points by raycasting down onto colliders, so terrain colliders
 * must already exist when Enter runs. Exit destroys the loaded decoration objects and empties
 * their list.
 */
using System.Collections.Generic;
using UnityEngine;
using CyneRa.PlanetCollabScene.PlanetEnvironmentSystem.Utilities;

namespace CyneRa.PlanetCollabScene.PlanetEnvironmentSystem
{
    public class PlanetEnvironmentState_Decorate : PlanetEnvironmentState
    {
        public const string StateName = "PlanetEnvironmentState_Decorate";
        public override string GetStateName { get => StateName; }

        /// <summary>
        /// One drawer is instantiated from this prefab per decoration object, and every placement
        /// for that object is added to it as a matrix.
        /// </summary>
        [SerializeField] private PlanetEnvironment_DecorationDrawer _decorationDrawerPrefab;

        /// <summary>
        /// Shifts sample points, which run from 0 to terrain size, so the terrain is centred on the
        /// world origin; sample-space y becomes negative world z.
        /// </summary>
        private Vector3 _rayOffset;


        /// <summary>
        /// Minimum and maximum Poisson spacing, copied from the config in Enter; MinDistance
        /// interpolates between them and JitterPoints uses baseRadius.
        /// </summary>
        public float baseRadius;
        public float maxRadius;

        /// <summary>
        /// Holds the same list instance that is stored on the blackboard, so clearing it in Exit
        /// also empties the blackboard's list.
        /// </summary>
        private List<GameObject> _addressableDecoration = new List<GameObject>();

        /// <summary>
        /// Holds the points that placement reads; they are rewritten from _sampledPoints by each
        /// call to JitterPoints.
        /// </summary>
        private List<Vector2> _poissonVerticePoints = new List<Vector2>();
        private List<Vector2> _sampledPoints = new List<Vector2>();


        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);
            Debug.Log("[PLANET_ENVIRONMENT_FSM] - Enter " + GetStateName);
            _localEventNotifier.NotifyEvent("PlanetCollab_LoadingBarMessage", "~Placing decorations on the planet~");

            // Without a config the state returns before sending OnStateComplete, so it never
            // reports completion.
            if (!_localDataBlackBoard.TryGetData("PlanetEnvironmentFSM_Config", out object config)) return;
            PlanetEnvironmentConfig environmentConfig = config as PlanetEnvironmentConfig;

            // If no loaded objects are on the blackboard, the list from the previous run (empty at
            // first) is kept.
            if (_localDataBlackBoard.TryGetData("PlanetEnvironmentFSM_AddressableSpawnedReferences", out object decorationObjects))
            {
                _addressableDecoration = decorationObjects as List<GameObject>;
            }

            baseRadius = environmentConfig.minPointDistance;
            maxRadius = environmentConfig.maxPointDistance;
            int terrainSize = environmentConfig.totalTerrainSize;
            int sampleVal = terrainSize;

            // Integer division: a terrain size of 513 gives an offset of (256, 0, -256), so sample
            // point (0, 0) casts from x -256, z 256.
            _rayOffset = new Vector3(terrainSize / 2, 0, -(terrainSize / 2));

            float[,] noiseMap = Noise.GenerateNoiseMap(sampleVal, sampleVal, environmentConfig.seed,
                environmentConfig.noiseScale / 2, environmentConfig.octaves, environmentConfig.persistence, environmentConfig.lacunarity, Vector2.zero);

            // MinDistance is passed as the spacing function, so denser noise regions get larger
            // spacing; 30 is passed as the sampler's final argument.
            _poissonVerticePoints = PoissonDiskSampling.GeneratePoints(MinDistance, noiseMap, new Vector2(terrainSize, terrainSize), environmentConfig.seed, 30);
            // Keeps an untouched copy of the samples so that each jitter starts from the same
            // positions.
            _sampledPoints = new List<Vector2>(_poissonVerticePoints);

            Debug.Log("Poisson Count: " + _poissonVerticePoints.Count);

            // Each object is either placed by its custom data or scattered procedurally; the two
            // branches never both run for one object.
            foreach (GameObject currentAddress in _addressableDecoration)
            {
                PlanetEnvironment_Decorator decorObj = currentAddress.GetComponent<PlanetEnvironment_Decorator>();
                if (decorObj.customData.Count > 0)
                {
                    PlanetEnvironment_DecorationDrawer decorDrawerInstanceCustom = Instantiate(_decorationDrawerPrefab, this.transform);
                    decorDrawerInstanceCustom.gameObject.name = currentAddress.gameObject.name + "_CONTAINER";
                    if (decorObj.isRendered)
                    {
                        decorDrawerInstanceCustom.SetMaterial(currentAddress.GetComponent<MeshRenderer>().sharedMaterial);
                    }

                    decorDrawerInstanceCustom.SetMesh(currentAddress.GetComponent<MeshFilter>().sharedMesh);

                    List<CustomTransformData> theseTransforms = decorObj.customData;
                    // Unity's Destroy takes effect after the current update, and the C# object
                    // stays reachable, so decorObj's flags are still read below once its transform
                    // list has been taken.
                    Destroy(decorObj);

                    foreach (CustomTransformData location in theseTransforms)
                    {
                        PlaceCustomDecoration(currentAddress, location, decorDrawerInstanceCustom);
                    }
                    decorDrawerInstanceCustom.SetCollision(decorObj.hasCollision);
                    decorDrawerInstanceCustom.SetCulling(decorObj.isQualityCulled);
                    decorDrawerInstanceCustom.SetInstancing(decorObj.isInstanced);
                    // Finalise is called after every instance and setting has been added to this
                    // drawer.
                    decorDrawerInstanceCustom.Finalise();
                }
                else
                {
                    // The jitter is applied afresh to the originally sampled points each time, so
                    // every procedural prefab sees its own displacement, not a sum of earlier ones.
                    JitterPoints();
                    // The design zone is centred on the terrain middle in sample space, not world
                    // space, and the prefab's local scale is the scale before jitter.
                    PlaceDecoration(decorObj, environmentConfig.heightModifier, environmentConfig.designZoneSize, new Vector2(terrainSize / 2, terrainSize / 2), currentAddress.transform.localScale);
                }
            }

            _localEventNotifier.NotifyEvent("OnStateComplete", true);
        }

        public override void Execute(object dataObj)
        {

        }

        /// <summary>
        /// Only the Poisson points are cleared here; _sampledPoints keeps the last samples until
        /// the next Enter replaces it.
        /// </summary>
        public override void Exit(object dataObj)
        {
            base.Exit(dataObj);
            Debug.Log("[PLANET_ENVIRONMENT_FSM] - Exit " + GetStateName);
            _poissonVerticePoints.Clear();
            foreach (GameObject addressableDecoration in _addressableDecoration)
            {
                Destroy(addressableDecoration);
            }
            _addressableDecoration.Clear();
        }

        /// <summary>
        /// Takes position, Euler rotation and scale directly from the data, with no raycast, slope
        /// or density test.
        /// </summary>
        private void PlaceCustomDecoration(GameObject prefab, CustomTransformData t,PlanetEnvironment_DecorationDrawer parent)
        {
            Matrix4x4 spawnMatrix = Matrix4x4.TRS(t.position, Quaternion.Euler(t.rotation), t.scale);
            parent.AddInstance(spawnMatrix);
        }

        /// <summary>
        /// Mathf.Lerp clamps its factor to 0–1: with baseRadius 2 and maxRadius 6, a noise value of
        /// 0.5 gives a spacing of 4.
        /// </summary>
        private float MinDistance(float nValue)
        {
            return Mathf.Lerp(baseRadius, maxRadius, nValue);
        }

        private void JitterPoints()
        {
            // Each axis is shifted by up to half the minimum spacing; a baseRadius of 2 moves
            // points by -1 to 1 in x and y.
            float jitterVal = baseRadius / 2;

            for (int i = 0; i < _poissonVerticePoints.Count; i++)
            {
                _poissonVerticePoints[i] = _sampledPoints[i] + new Vector2(Random.Range(-jitterVal, jitterVal), Random.Range(-jitterVal, jitterVal));
            }
        }

        private void PlaceDecoration(PlanetEnvironment_Decorator decorator, float heightModifier,
            float designZoneRadius, Vector2 center, Vector3 baseScale)
        {
            PlanetEnvironment_DecorationDrawer decorDrawerInstance = Instantiate(_decorationDrawerPrefab, this.transform);
            decorDrawerInstance.gameObject.name = decorator.gameObject.name + "_CONTAINER";
            if (decorator.isRendered)
            {
                decorDrawerInstance.SetMaterial(decorator.GetComponent<MeshRenderer>().sharedMaterial);
            }

            decorDrawerInstance.SetMesh(decorator.GetComponent<MeshFilter>().sharedMesh);
            decorDrawerInstance.SetCollision(decorator.hasCollision);
            decorDrawerInstance.SetCulling(decorator.isQualityCulled);
            decorDrawerInstance.SetInstancing(decorator.isInstanced);
            foreach (Vector2 p in _poissonVerticePoints)
            {
                // Points inside the design zone radius around the centre get no decoration.
                if (Vector2.Distance(p, center) < designZoneRadius) continue;
                // The roll is an integer from 0 to 100; a massDensity of 30 keeps rolls 0 through
                // 30, which is 31 of 101 points, and 100 keeps every point.
                if (Random.Range(0, 101) > decorator.massDensity) continue;

                // Rays start at twice the height modifier, so terrain is expected to lie below
                // that height.
                Vector3 sampleOrigin = new Vector3(p.x, heightModifier * 2, -p.y) - _rayOffset;

                if (Physics.Raycast(sampleOrigin, Vector3.down, out RaycastHit hitInfo))
                {
                    // Hits on surfaces steeper than slopeAngleMax degrees from vertical are
                    // discarded.
                    if (Vector3.Angle(hitInfo.normal, Vector3.up) < decorator.slopeAngleMax)
                    {
                        // Either aligns the prefab's up axis with the surface normal or keeps the
                        // prefab's rotation; a scaleJitter of 0.2 turns a unit scale into a
                        // uniform 0.8 to 1.2.
                        Matrix4x4 spawnMatrix = Matrix4x4.TRS(hitInfo.point, decorator.orientateToNormal
                            ? Quaternion.FromToRotation(decorator.transform.up, hitInfo.normal)
                            : decorator.transform.rotation, baseScale + Vector3.one * Random.Range(-decorator.scaleJitter, decorator.scaleJitter));

                        decorDrawerInstance.AddInstance(spawnMatrix);

                        // Bursts happen only when both bounds are non-zero; the integer
                        // Random.Range excludes its maximum, so the +1 makes min 2 and max 4 give
                        // 2, 3 or 4.
                        if (decorator.burstPlacementMinAmount != 0 && decorator.burstPlacementMaxAmount != 0)
                        {
                            int spawnAmount = Random.Range(decorator.burstPlacementMinAmount, decorator.burstPlacementMaxAmount + 1);
                            BurstPlacement(decorator, sampleOrigin, spawnAmount, decorDrawerInstance, baseScale);
                        }
                    }
                }
            }

            decorDrawerInstance.Finalise();
        }

        /// <summary>
        /// Casts extra rays around the accepted point's elevated origin along a random horizontal
        /// direction; a negative distance flips that direction. Burst hits pass only the slope
        /// test, not the design-zone or density tests.
        /// </summary>
        private void BurstPlacement(PlanetEnvironment_Decorator decorator, Vector3 origin, int amount, PlanetEnvironment_DecorationDrawer parent, Vector3 baseScale)
        {
            for (int i = 0; i < amount; i++)
            {
                float angleRad = Random.value * Mathf.PI * 2f;
                Vector3 dir = new Vector3(Mathf.Sin(angleRad), 0, Mathf.Cos(angleRad));
                if (Physics.Raycast(origin + dir * Random.Range(-decorator.burstDistanceJitter, decorator.burstDistanceJitter), Vector3.down, out RaycastHit hitInfo))
                {
                    if (Vector3.Angle(hitInfo.normal, Vector3.up) < decorator.slopeAngleMax)
                    {
                        Matrix4x4 spawnMatrix = Matrix4x4.TRS(hitInfo.point, decorator.orientateToNormal
                            ? Quaternion.FromToRotation(decorator.transform.up, hitInfo.normal)
                            : decorator.transform.rotation, baseScale + Vector3.one * Random.Range(-decorator.scaleJitter, decorator.scaleJitter));
                        parent.AddInstance(spawnMatrix);
                    }
                }
            }
        }
    }
}
