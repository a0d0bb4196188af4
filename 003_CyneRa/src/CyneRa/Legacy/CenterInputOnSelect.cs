/*
 * Slides a parent UI element so that a selected text input ends up near world height 0.5, then
 * slides it back once the input is deselected. Awake caches the input and the parent's starting
 * local height. Start gathers every button object under the parent. InputSelected and
 * InputDeselected are the entry points; deselection restarts a coroutine that waits while the
 * pointer rests on one of those buttons before moving back. OnDisable stops any tween and snaps
 * the parent back at once.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace CyneRa.Legacy
{
    public class CenterInputOnSelect : MonoBehaviour
    {
        public Transform parentElement;

        private UIInput _input;
        /// <summary>
        /// Read in Awake before any tween can move the parent; both the return tween and OnDisable
        /// restore to this value.
        /// </summary>
        private float _localY;
        private readonly List<GameObject> _buttons = new List<GameObject>();

        private void Awake()
        {
            _input = GetComponent<UIInput>();
            _localY = parentElement.localPosition.y;
        }

        private void Start()
        {
            UIButton[] buttons = parentElement.GetComponentsInChildren<UIButton>();
            UIButtonSelectable[] selectableButtons = parentElement.GetComponentsInChildren<UIButtonSelectable>();

            foreach (UIButton button in buttons)
            {
                _buttons.Add(button.gameObject);
            }

            foreach (UIButtonSelectable button in selectableButtons)
            {
                _buttons.Add(button.gameObject);
            }
        }

        private void OnDisable()
        {
            iTween.Stop(parentElement.gameObject);
            parentElement.localPosition = new Vector3(parentElement.localPosition.x, _localY, parentElement.localPosition.z);
        }

        public void InputSelected()
        {
            // Example: an input at world y 0.2 gives deltaY 0.3, so the parent's world y is raised
            // by 0.3 and the input lands at 0.5. This is world space, unlike the local-space
            // return move.
            float deltaY = 0.5f - _input.transform.position.y;

            float targetY = (parentElement.position + Vector3.up * deltaY).y;
            iTween.Stop(parentElement.gameObject);
            iTween.MoveTo(parentElement.gameObject, iTween.Hash(
                "y", targetY, "time", 0.5f, "easetype", "easeOutBack"));
        }

        public void InputDeselected()
        {
            // Stopping by name before starting keeps at most one waiting coroutine alive when
            // deselection fires repeatedly.
            StopCoroutine("CheckDeselect");
            StartCoroutine("CheckDeselect");
        }

        private IEnumerator CheckDeselect()
        {
            // With nothing hovered, the move back starts immediately. Otherwise the loop checks
            // once per frame and only ends once the hovered object is none of the collected
            // buttons, so clicking a button does not slide the panel away first.
            if (UICamera.hoveredObject != null)
            {
                bool safe = false;
                while (!safe)
                {
                    bool safeTemp = true;
                    foreach (GameObject button in _buttons)
                    {
                        if (UICamera.hoveredObject == button)
                        {
                            safeTemp = false;
                            break;
                        }
                    }

                    safe = safeTemp;
                    yield return null;
                }
            }

            iTween.Stop(parentElement.gameObject);
            iTween.MoveTo(parentElement.gameObject, iTween.Hash(
                "y", _localY, "time", 0.5f, "islocal", true, "easetype", "easeOutBack"));
        }
    }
}
