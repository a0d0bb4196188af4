/*
 * Takes focus away from the answer text field and turns off its collider so it stops receiving
 * clicks.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class QuizAnswerUIInput : MonoBehaviour
    {
        public UIInput input;
        public Collider inputCollider;
        public Transform scaleTransform;

        public void DisableInput()
        {
            input.RemoveFocus();
            inputCollider.enabled = false;
        }
    }
}
