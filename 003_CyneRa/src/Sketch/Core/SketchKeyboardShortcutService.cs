/*
 * Turns configured key combinations into sketch events. KeyboardShortcutRef pairs a list of
 * KeyCodes with an action string. On Start the service copies candidateShortcutEvents into
 * RegistedShortcuts. On each Update, while DrawingManager exists, the advanced module is active
 * and preview mode is off, it checks every registered combination and fires
 * "SketchKeyboardShortcutEventTriggered" with the action string as data, which
 * SketchInternalEventHandler listens for.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Custom.PriorityEventService;

namespace Sketch.Core
{
    [Serializable]
    public class KeyboardShortcutRef
    {
        /// <summary>
        /// Order matters: every key except the last must be held down, and the last key must be
        /// pressed on the current frame.
        /// </summary>
        public List<KeyCode> shortCuts;
        public string triggeredActionStr;
    }

    public class SketchKeyboardShortcutService : MonoBehaviour
    {
        public static SketchKeyboardShortcutService Instance;

        /// <summary>
        /// should be updated from the static predefined enum string consts defined somewhere, e.g: "SketchEvent_Redo"
        /// </summary>
        public Dictionary<string, KeyboardShortcutRef> RegistedShortcuts { get; private set; } = new Dictionary<string, KeyboardShortcutRef>();

        /// <summary>
        /// This is read only in Start, so later changes do not reach RegistedShortcuts until
        /// ResetAndRegisterShortCutEvents runs again.
        /// </summary>
        public SketchKeyboardShortCutEventDictionary candidateShortcutEvents = new SketchKeyboardShortCutEventDictionary();

        private void Awake()
        {
            if (Instance != null)
            {
                Destroy(this);
                return;
            }

            Instance = this;
        }
        private void Start()
        {
            ResetAndRegisterShortCutEvents();
        }

        private void OnDestroy()
        {
            RegistedShortcuts.Clear();
        }

        private void Update()
        {
            if (!DrawingManager.Instance) return;

            // ignore if in quick sketch module
            if (!DrawingManager.IsAdvanceModuleActive)
            {
                return;
            }

            if (DrawingManager.IsInPreviewMode) return;

            HandleShortcutTriggers();
        }

        private void ResetAndRegisterShortCutEvents()
        {
            RegistedShortcuts.Clear();
            if (candidateShortcutEvents != null && candidateShortcutEvents.Count > 0)
            {
                foreach (var kp_shortCut in candidateShortcutEvents)
                {
                    RegistedShortcuts.Add(kp_shortCut.Key, kp_shortCut.Value);
                }
            }
        }

        private void HandleShortcutTriggers()
        {
            // The keys are copied so that a listener changing RegistedShortcuts while an event
            // fires does not break the loop; the ContainsKey check then skips entries removed in
            // the meantime.
            List<string> keys = new List<string>(RegistedShortcuts.Keys);
            if (keys == null)
            {
                return;
            }

            if (keys.Count == 0)
            {
                return;
            }

            foreach (string eventName in keys)
            {
                if (RegistedShortcuts.ContainsKey(eventName))
                {
                    KeyboardShortcutRef kRef = RegistedShortcuts[eventName];
                    // Each entry is checked on its own, so one press can fire several actions:
                    // with entries [Z] and [LeftControl, Z], pressing Z while holding Control
                    // fires both.
                    if (kRef != null && AreKeyCodePressed(kRef.shortCuts) && !string.IsNullOrEmpty(kRef.triggeredActionStr))
                    {
                        SketchEventService.TriggerEvent("SketchKeyboardShortcutEventTriggered", new CustomEventData(kRef.triggeredActionStr));
                    }
                }
            }
        }

        /// <summary>
        /// A null or empty list falls through to true, so such an entry fires on every frame that
        /// passes the Update guards, provided its action string is set.
        /// </summary>
        private bool AreKeyCodePressed(List<KeyCode> shortCuts)
        {
            if (shortCuts != null && shortCuts.Count > 0)
            {
                if (shortCuts.Count <= 1)
                {
                    if (!Input.GetKeyDown(shortCuts[0]))
                    {
                        return false;
                    }
                }
                else
                {
                    for (int i = 0; i < shortCuts.Count; i++)
                    {
                        KeyCode iKey = shortCuts[i];

                        // For [LeftControl, Z], this is true only on the frame Z goes down while
                        // Control is held; holding both keys does not fire again on later frames.
                        if (i == shortCuts.Count - 1)
                        {
                            // check for pressed key pos
                            if (!Input.GetKeyDown(iKey))
                            {
                                return false;
                            }
                        }
                        else
                        {
                            if (!Input.GetKey(iKey))
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }
    }
}
