/*
 * Replaces the scene's current EventSystem with an instance of a configured prefab that also gets
 * a StandaloneInputModuleExtent, so the input helpers find that module type through
 * EventSystem.current. OnDestroy undoes the swap by destroying the instance and reactivating the
 * earlier EventSystem's object.
 */
using System.Collections;
using CyneRa.Common.InputSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using Custom.Editor;

namespace CyneRa.PlanetCollabScene.InputSystem
{
    public class PlanetInputManager : MonoBehaviour
    {
        [SerializeField] private GameObject _eventSystemGameObject;

        [InspectorReadOnly, SerializeField] private EventSystem _previousEventSystemObject;

        [InspectorReadOnly, SerializeField] private GameObject _currentEventSystemGameObject;

        protected virtual void Awake()
        {
            StartCoroutine(InitializeInputModule());
        }

        private void OnDestroy()
        {
            if (_currentEventSystemGameObject != null)
            {
                Destroy(_currentEventSystemGameObject.gameObject);
            }

            if (_previousEventSystemObject != null && _previousEventSystemObject.gameObject != null)
            {
                _previousEventSystemObject.gameObject.SetActive(true);
            }
        }

        protected virtual IEnumerator InitializeInputModule()
        {
            _previousEventSystemObject = EventSystem.current;
            // Expects an EventSystem to exist at Awake; the old one is deactivated before the new
            // instance is created.
            _previousEventSystemObject.gameObject.SetActive(false);
            _currentEventSystemGameObject = Instantiate(_eventSystemGameObject, transform);
            // The module is added after instantiation, so the prefab does not need to carry one.
            _currentEventSystemGameObject.gameObject.AddComponent<StandaloneInputModuleExtent>();
            yield return null;
        }
    }
}
