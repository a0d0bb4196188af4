/*
 * Every LateUpdate resets the required sibling Scrollbar's handle size to the inspector value, so
 * the handle keeps that size whatever else changes it.
 */
using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI
{
    using UnityEngine.UI;
    [RequireComponent(typeof(Scrollbar))]
    public class ForceUpdateScrollBarValue : MonoBehaviour
    {
        [SerializeField]
        private float _forcevalue;

        private Scrollbar _scrollbar;

        private void Awake()
        {
            _scrollbar = GetComponent<Scrollbar>();
        }

        private void LateUpdate()
        {
            _scrollbar.size = _forcevalue;
        }
    }
}
