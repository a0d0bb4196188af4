/*
 * Draws a single decoration mesh at many transforms. AddInstance collects matrices into batches,
 * and Finalise then picks a mode: with collision or without instancing it spawns child GameObjects
 * (with a MeshCollider when collision is on), otherwise it sets a flag so that Update calls
 * Graphics.DrawMeshInstanced once per batch every frame. A graphics-setting event shows or hides
 * the decorations in whichever mode is in use. Call SetCollision and SetInstancing before
 * Finalise, because Finalise reads both flags.
 */
using System;
using System.Collections.Generic;
using Custom.PriorityEventService;
using UnityEngine;
using UnityEngine.Rendering;

namespace CyneRa.PlanetCollabScene.PlanetEnvironmentSystem
{
    public class PlanetEnvironment_DecorationDrawer : MonoBehaviour
    {
        /// <summary>
        /// Batches of transforms, each holding at most _maxCount matrices.
        /// </summary>
        [SerializeField] private List<List<Matrix4x4>> _matrices           = new();
        [SerializeField] private Mesh                  _thisMesh;
        [SerializeField] private Material              _material;
        [SerializeField] private List<GameObject>      _spawnedDecorations = new();
        [SerializeField] private EventNotifier         _externalEventNotifier;

        /// <summary>
        /// Keeps each batch within the instance count that one Graphics.DrawMeshInstanced call
        /// accepts.
        /// </summary>
        private int  _maxCount         = 1023;
        private int  _currentListIndex = 0;
        /// <summary>
        /// When true, the drawer reacts to graphics-setting events.
        /// </summary>
        private bool _isCulled         = true;
        /// <summary>
        /// Gates drawing in Update; only the instanced mode turns it on.
        /// </summary>
        private bool _toggleOn;
        private bool _isInstanced = true;
        private bool _hasCollision;

        public void SetMesh(Mesh mesh)
        {
            _thisMesh = mesh;
        }

        public void SetCulling(bool b)
        {
            _isCulled = b;
        }

        public void SetInstancing(bool b)
        {
            _isInstanced = b;
        }

        public void SetCollision(bool b)
        {
            _hasCollision = b;
        }

        private void Awake()
        {
            // Removing the handler first keeps it from being attached twice.
            _externalEventNotifier.OnEventNotified -= OnExternalEventReceived;
            _externalEventNotifier.OnEventNotified += OnExternalEventReceived;
        }

        private void OnExternalEventReceived(string eventName, object eventData)
        {
            // With culling off, the handler detaches on the first event of any name, and later
            // calls to SetCulling(true) do not attach it again.
            if (!_isCulled)
            {
                _externalEventNotifier.OnEventNotified -= OnExternalEventReceived;
                return;
            }

            if (eventName == "PlanetCollab_GraphicSettingChange")
            {
                // eventData must be a boxed int. Levels 2 and above show the decorations; lower
                // levels hide them.
                if ((int)eventData >= 2)
                {
                    // Decorations with collision or without instancing exist as objects (as
                    // Finalise spawns them), so they are shown with SetActive. Otherwise the
                    // instanced draw flag is switched.
                    if (_hasCollision || !_isInstanced)
                    {
                        foreach (GameObject t in _spawnedDecorations)
                        {
                            t.SetActive(true);
                        }
                    }
                    else
                    {
                        _toggleOn = true;
                    }  
                }
                else
                {
                    if (_hasCollision || !_isInstanced)
                    {
                        foreach (GameObject t in _spawnedDecorations)
                        {
                            t.SetActive(false);
                        }
                    }
                    else
                    {
                        _toggleOn = false;
                    }
                }
            }
        }

        public void SetMaterial(Material mat)
        {
            _material                = mat;
            // Instanced drawing needs instancing enabled on the material.
            _material.enableInstancing = true;
        }

        public void AddInstance(Matrix4x4 instance)
        {
            // The first call creates the first batch.
            if (_matrices.Count == 0)
            {
                _matrices.Add(new List<Matrix4x4>());
            }

            // A full batch opens a new one, so 2500 instances end up as batches of 1023, 1023 and
            // 454.
            if (_matrices[_currentListIndex].Count >= _maxCount)
            {
                _currentListIndex++;
                _matrices.Add(new List<Matrix4x4>());
            }

            _matrices[_currentListIndex].Add(instance);
        }

        public void Finalise()
        {
            // Collision takes precedence: decorations with collision become objects even when
            // instancing is on.
            if (_hasCollision)
            {
                SpawnCollisionDecorations();
                return;
            }

            if (_isInstanced)
            {
                _toggleOn = true;
            }
            else
            {
                SpawnDecorations();
            }
        }

        private void Update()
        {
            if (!_toggleOn) return;

            foreach (List<Matrix4x4> matrixList in _matrices)
            {
                // Each batch is drawn in its own call on the 3DScene layer, casting and receiving
                // shadows.
                Graphics.DrawMeshInstanced(_thisMesh, 0, _material, matrixList.ToArray(), matrixList.Count, null,
                    ShadowCastingMode.On, true, LayerMask.NameToLayer("3DScene"));
            }
        }

        private void SpawnCollisionDecorations()
        {
            foreach (List<Matrix4x4> value in _matrices)
            {
                foreach (Matrix4x4 go in value)
                {
                    GameObject dec = new GameObject();
                    dec.transform.parent = transform;
                    dec.layer            = LayerMask.NameToLayer("3DScene");
                    // Splits the matrix into parts. Column 3 is the position, and the lengths of
                    // columns 0 to 2 are the scale, so a column 0 of (2,0,0) gives x scale 2.
                    // Columns 2 and 1 divided by their scale give the forward and up vectors for
                    // LookRotation.
                    dec.transform.position = go.GetColumn(3);
                    dec.transform.localScale = new Vector3(go.GetColumn(0).magnitude, go.GetColumn(1).magnitude,
                        go.GetColumn(2).magnitude);
                    Vector3 forward;
                    forward                = go.GetColumn(2);
                    forward                /= dec.transform.localScale.z;
                    Vector3 upwards;
                    upwards                = go.GetColumn(1);
                    upwards                /= dec.transform.localScale.y;
                    dec.transform.rotation = Quaternion.LookRotation(forward, upwards);
                    dec.AddComponent<MeshFilter>().mesh = _thisMesh;

                    if (_material != null)
                    {
                        dec.AddComponent<MeshRenderer>().sharedMaterial = _material;
                    }

                    // The collider uses the same mesh that is rendered.
                    dec.AddComponent<MeshCollider>().sharedMesh = _thisMesh;

                    _spawnedDecorations.Add(dec);
                }

                // Once spawned, the objects carry the transforms, so the batches are emptied and a
                // second Finalise spawns nothing more.
                value.Clear();
            }

            _matrices.Clear();
        }

        /// <summary>
        /// Same as SpawnCollisionDecorations but without the MeshCollider.
        /// </summary>
        private void SpawnDecorations()
        {
            foreach (List<Matrix4x4> value in _matrices)
            {
                foreach (Matrix4x4 go in value)
                {
                    GameObject dec = new GameObject();
                    dec.transform.parent = transform;
                    dec.layer            = LayerMask.NameToLayer("3DScene");
                    dec.transform.position = go.GetColumn(3);
                    dec.transform.localScale = new Vector3(go.GetColumn(0).magnitude, go.GetColumn(1).magnitude,
                        go.GetColumn(2).magnitude);
                    Vector3 forward;
                    forward                = go.GetColumn(2);
                    forward                /= dec.transform.localScale.z;
                    Vector3 upwards;
                    upwards                = go.GetColumn(1);
                    upwards                /= dec.transform.localScale.y;
                    dec.transform.rotation = Quaternion.LookRotation(forward, upwards);
                    dec.AddComponent<MeshFilter>().mesh = _thisMesh;

                    if (_material != null)
                    {
                        dec.AddComponent<MeshRenderer>().sharedMaterial = _material;
                    }

                    _spawnedDecorations.Add(dec);
                }

                value.Clear();
            }

            _matrices.Clear();
        }

        public void OnDestroy()
        {
            _externalEventNotifier.OnEventNotified -= OnExternalEventReceived;
            foreach (List<Matrix4x4> value in _matrices)
            {
                value.Clear();
            }

            _matrices.Clear();

            foreach (GameObject go in _spawnedDecorations)
            {
                Destroy(go);
            }

            _spawnedDecorations.Clear();
        }
    }
}
