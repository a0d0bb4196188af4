/*
 * Owner-only debug panel that, from a button or the context menu, writes random values to four
 * test parameters of the animator behind the parent FN_ClientNetworkAnimator and hands each value
 * to that component too. Update looks the component up lazily and, while damping is on, eases the
 * test float toward its target every frame. A true random bool selects that damped path for the
 * local float; false sets it at once.
 */
using FishNet.Connection;
using CyneRa.FishNetModule.Common;
using UnityEngine;

namespace CyneRa.FishNetModule.Client.Demo
{
    public class FN_ClientDebug_Animator : MonoBehaviour
    {
        [Header("Components")] [SerializeField]
        private FN_ClientNetworkAnimator _clientNetworkAnimator;

        private bool _isDampingFloat;
        private int _dampFloatHash;
        private float _dampFloatTarget;

        private void Update()
        {
            // Unity's damped SetFloat covers only part of the distance per call with a one-second
            // damp time, so it has to run every frame; it keeps going until a later pass clears
            // _isDampingFloat.
            if (_isDampingFloat && _clientNetworkAnimator != null && _clientNetworkAnimator.TargetAnimator != null)
                _clientNetworkAnimator.TargetAnimator.SetFloat(_dampFloatHash, _dampFloatTarget, 1f, Time.deltaTime);
            // The parent search repeats every frame only until the component is found.
            if (_clientNetworkAnimator != null) return;

            _clientNetworkAnimator = (FN_ClientNetworkAnimator)GetComponentInParent(typeof(FN_ClientNetworkAnimator));
        }

        private void OnGUI()
        {
            if (_clientNetworkAnimator == null) return;
            if (_clientNetworkAnimator.IsOwner == false) return;

            var buttonRect = new Rect(210, 510, 200, 50);

            if (GUI.Button(buttonRect, "Random Animator Values") == false) return;

            RandomSetAnimatorValues();
        }

        [ContextMenu("RandomSetAnimatorValues")]
        private void RandomSetAnimatorValues()
        {
            if (_clientNetworkAnimator == null) return;

            var clientAnimator = _clientNetworkAnimator.TargetAnimator;
            if (clientAnimator == null) return;

            var boolParamHash = Animator.StringToHash("FN_TestBool");
            var intParamHash = Animator.StringToHash("FN_TestInt");
            var floatParamHash = Animator.StringToHash("FN_TestFloat");
            var triggerParamHash = Animator.StringToHash("FN_TestTrigger");

            // set bool / these values are "Param: Bool" = "FN_TestBool"
            var boolValue = Random.Range(0, 2) == 0;
            // Random.Range on ints excludes its upper bound, so this yields 0 or 1 and boolValue
            // is true about half the time.
            clientAnimator.SetBool(boolParamHash, boolValue);
            _clientNetworkAnimator.SetBool(boolParamHash, boolValue);

            // set int / these values are "Param: Int" = "FN_TestInt"
            var intValue = Random.Range(0, 10);
            clientAnimator.SetInteger(intParamHash, intValue);
            _clientNetworkAnimator.SetInt(intParamHash, intValue);

            // set float / these values are "Param: Float" = "FN_TestFloat"
            var floatValue = Random.Range(0f, 10f);
            // The float range includes both ends; on the true branch the local value is not set
            // here but eased toward, say, 7.3 by Update over later frames.
            if (boolValue)
            {
                _dampFloatHash = floatParamHash;
                _dampFloatTarget = floatValue;
                _isDampingFloat = true;
                _clientNetworkAnimator.SetFloat(floatParamHash, floatValue);
            }
            else
            {
                _isDampingFloat = false;
                // Clearing the flag keeps Update from pulling the parameter back to an older
                // target; zero damp time writes the value at once.
                clientAnimator.SetFloat(floatParamHash, floatValue, 0f, 0f);
                _clientNetworkAnimator.SetFloat(floatParamHash, floatValue);
            }

            // set trigger / these values are "Param: Trigger" = "FN_TestTrigger"
            clientAnimator.SetTrigger(triggerParamHash);
            _clientNetworkAnimator.SetTrigger(triggerParamHash);
        }
    }
}
