/*
 * Keeps a set of named warnings, each tied to the scene objects it concerns, and shows them as a
 * fading icon plus optional on-screen markers. AddWarning, RemoveWarning and ClearAllWarnings
 * change the currentWarnings dictionary and then call UpdateWarnings, which only sets iconVisible;
 * Update then fades the sprite's alpha toward that state each frame. OnGUI draws a texture at the
 * screen position of each warned object, adds the warning text in the second display mode, and
 * ToggleWarnings cycles those modes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class WarningManager : MonoBehaviour
    {
        //warnings
        public bool useWarnings = false;
        public GameObject warningTooltipObj;
        public UISprite sprite;
        public Texture warningTooltipTex;

        public GUISkin warningGUISkin;

        /// <summary>
        /// Maps each warning text to the objects it applies to; AddWarning keeps each list free of
        /// duplicates, and RemoveWarning drops a key whose list becomes empty.
        /// </summary>
        public Dictionary<string, List<GameObject>> currentWarnings;

        public float textCharacterXMinimum;
        public float textSizeYMinimum;
        public float avatarArmsSizeMinimum;
        public float avatarHandsSizeMinimum;
        public float shapeMinimumSize;
        public float shapeMinimumHeight;

        private bool iconVisible = false;
        /// <summary>
        /// 0 draws nothing in OnGUI, 1 draws icons only, and 2 draws icons with the warning text.
        /// </summary>
        private int displayType = 0;

        public Camera currentCamera;

        private Transform popupsCameraTransform;

        private static WarningManager instance;

        public static WarningManager Instance
        {
            get { return instance; }
        }

        void Awake()
        {
            // When useWarnings is false, this object does not set the shared instance, so Instance
            // stays null unless another manager sets it.
            if (useWarnings) instance = this;

            currentWarnings = new Dictionary<string, List<GameObject>>();

            // GameObject.Find returns only active objects, so both cameras must exist and be
            // active when this wakes, or these calls throw.
            currentCamera = GameObject.Find("ShapesCamera").GetComponent<Camera>();
            popupsCameraTransform = GameObject.Find("PopupsCamera").transform;
            displayType = 0;
        }


        public void ToggleWarnings()
        {
            // Cycles 0, 1, 2, then back to 0.
            displayType++;
            if (displayType == 3)
                displayType = 0;
        }


        /// <summary>
        /// Adds obj under the warning, creating the list on first use. If obj is already listed,
        /// the method returns before UpdateWarnings.
        /// </summary>
        public void AddWarning(string warning, GameObject obj)
        {
            if (!currentWarnings.ContainsKey(warning))
            {
                List<GameObject> tempList = new List<GameObject>();
                tempList.Add(obj);
                currentWarnings.Add(warning, tempList);
            }
            else
            {
                List<GameObject> tempList = currentWarnings[warning];
                for (int i = 0; i < tempList.Count; i++)
                {
                    if (tempList[i] == obj)
                        return;
                }

                tempList.Add(obj);
                currentWarnings[warning] = tempList;
            }

            UpdateWarnings();
        }


        /// <summary>
        /// Removes obj from the warning's list and drops the key once the list is empty; the icon
        /// then fades out when no warnings remain.
        /// </summary>
        public void RemoveWarning(string warning, GameObject obj)
        {
            if (currentWarnings.ContainsKey(warning))
            {
                List<GameObject> tempList = currentWarnings[warning];
                for (int i = 0; i < tempList.Count; i++)
                {
                    if (tempList[i] == obj)
                    {
                        tempList.RemoveAt(i);
                    }
                }

                if (tempList.Count == 0)
                {
                    currentWarnings.Remove(warning);
                }
                else
                {
                    currentWarnings[warning] = tempList;
                }
            }

            UpdateWarnings();
        }


        public void ClearAllWarnings(bool instantHide = false)
        {
            currentWarnings.Clear();
            if (instantHide)
            {
                InstantHide();
            }
            else
            {
                UpdateWarnings();
            }
        }

        /// <summary>
        /// Collects the warnings that list obj first and changes them only afterwards, since
        /// RemoveWarning can delete keys from the dictionary being walked. remove takes precedence
        /// over add when both are set.
        /// </summary>
        public void CheckObjectForWarnings(GameObject obj, bool remove, bool add)
        {
            List<string> warningsToCheck = new List<string>();
            foreach (string warning in currentWarnings.Keys)
            {
                foreach (GameObject warningObj in currentWarnings[warning])
                {
                    if (warningObj == obj)
                    {
                        bool alreadyExists = false;
                        for (int i = 0; i < warningsToCheck.Count; i++)
                        {
                            if (warningsToCheck[i] == warning)
                            {
                                alreadyExists = true;
                            }
                        }

                        if (!alreadyExists)
                            warningsToCheck.Add(warning);
                    }
                }
            }

            if (warningsToCheck.Count > 0)
            {
                foreach (string warning in warningsToCheck)
                {
                    if (remove)
                        RemoveWarning(warning, obj);
                    else if (add)
                        AddWarning(warning, obj);
                }
            }
        }


        /// <summary>
        /// Hides the icon at once instead of fading it, and also resets the overlay mode to 0.
        /// </summary>
        public void InstantHide()
        {
            Color col = sprite.color;
            col.a = 0;
            sprite.color = col;
            iconVisible = false;
            displayType = 0;
            warningTooltipObj.SetActive(false);
        }


        /// <summary>
        /// Only sets the target state; the fade itself happens in Update.
        /// </summary>
        private void UpdateWarnings()
        {
            if (currentWarnings.Count > 0)
            {
                warningTooltipObj.SetActive(true);
                iconVisible = true;
            }
            else
            {
                iconVisible = false;
            }
        }

        void Update()
        {
            // Alpha moves by 0.05 each frame, so a full fade from 0 to 1 or back takes about 20
            // frames. The tooltip object is deactivated once alpha reaches 0.
            if (iconVisible && sprite.color.a < 1)
            {
                Color col = sprite.color;
                col.a += 0.05f;
                sprite.color = col;
            }
            else if (!iconVisible && sprite.color.a > 0)
            {
                Color col = sprite.color;
                col.a -= 0.05f;
                sprite.color = col;

                if (sprite.color.a <= 0)
                {
                    warningTooltipObj.SetActive(false);
                }
            }
        }

        void OnGUI()
        {
            GUI.skin = warningGUISkin;

            if (displayType > 0)
            {
                // Markers are skipped while a text-input or yes/no popup is under the popups
                // camera.
                if (popupsCameraTransform.Find("TextInputPopup") != null || popupsCameraTransform.Find("PopupYesNo") != null)
                {
                    return;
                }
            
                foreach (string warning in currentWarnings.Keys)
                {
                    foreach (GameObject obj in currentWarnings[warning])
                    {
                        if (obj != null)
                        {
                            Vector3 position;
                            // WorldToScreenPoint measures y from the bottom while GUI rectangles
                            // measure it from the top, hence Screen.height - y. Labels are centred
                            // on the point and moved 30 pixels down.
                            position = currentCamera.WorldToScreenPoint(obj.transform.position);
                            if (displayType == 2)
                            {
                                Vector2 size = GUI.skin.label.CalcSize(new GUIContent(warning));
                                GUI.Label(new Rect(position.x - (size.x / 2.0f),
                                    Screen.height - position.y - (size.y / 2.0f) + 30, size.x, size.y), warning);
                            }

                            GUI.DrawTexture(
                                new Rect(position.x - warningTooltipTex.width / 2,
                                    Screen.height - position.y - warningTooltipTex.height / 2, warningTooltipTex.width,
                                    warningTooltipTex.height), warningTooltipTex);
                        }
                    }
                }
            }
        }
    }
}
