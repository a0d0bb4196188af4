/*
 * Lets one colour picker edit the material of whichever tab is selected, with either three tabs or
 * two. Init switches to wheel mode when materialTabMiddle is unset; the left and right tabs then
 * map to wheels and bearings, and otherwise the three tabs map to trucks, bushings and base.
 * SetCurrentDesign copies the design's colours into the materials, and SetCurrentColor writes the
 * picked colour to both the material and the design. PaletteColor holds surface settings for a
 * palette swatch.
 */
using UnityEngine;

namespace CyneRa.Legacy {
    public class MaterialColorPicker : MonoBehaviour
    {
        public UIButtonSelectable buttonTabLeft;
        public UIButtonSelectable buttonTabMiddle;
        public UIButtonSelectable buttonTabRight;
        public Material materialTabLeft;
        public Material materialTabMiddle;
        public Material materialTabRight;
        Material currentMaterial;
        public ColorPicker colorPicker;

        DesignInfo designInfo;
        bool bInitDone = false;

        bool bIsWheelColorPicker = false;

        public bool hasAnyColorChanged = false;

        void Start()
        {
            if(!bInitDone)
                Init();
            // Selects the material for the currently active tab and shows its colour in the
            // picker.
            OnTabChanged(null);
        }
        public void Init()
        {
            bInitDone = true;

            // Wheel mode depends only on whether the middle material is assigned.
            bIsWheelColorPicker = (materialTabMiddle == null);
            // Assignment replaces any click handlers already set on these buttons rather than
            // adding to them.
            UIEventListener.Get(buttonTabLeft.gameObject).onClick = OnTabChanged;
            UIEventListener.Get(buttonTabMiddle.gameObject).onClick = OnTabChanged;
            UIEventListener.Get(buttonTabRight.gameObject).onClick = OnTabChanged;
        }
        void OnClick()
        {
            gameObject.SetActive(false);
        }
        void OnTabChanged(GameObject go)
        {
            // The first tab that is both active and selected wins, checked left, middle, right. If
            // none qualifies, currentMaterial keeps its previous value.
            if (buttonTabLeft.gameObject.activeSelf && buttonTabLeft.isSelected)
                currentMaterial = materialTabLeft;
            else if (buttonTabMiddle.gameObject.activeSelf && buttonTabMiddle.isSelected)
                currentMaterial = materialTabMiddle;
            else if (buttonTabRight.gameObject.activeSelf && buttonTabRight.isSelected)
                currentMaterial = materialTabRight;
            
            if(currentMaterial != null)
                colorPicker.activeColor = currentMaterial.color;

            // Points the picker at the colour only when it is visible.
            if (colorPicker.gameObject.activeSelf)
                colorPicker.PointAtActiveColor();
        }

        public void SetCurrentDesign(DesignInfo design)
        {
            designInfo = design;
            if (designInfo != null)
            {                
                if(bIsWheelColorPicker)
                {
                    materialTabLeft.color = designInfo.colorWheels;
                    materialTabRight.color = designInfo.colorBearings;
                }
                else
                {
                    materialTabLeft.color = designInfo.colorTrucks;
                    materialTabMiddle.color = designInfo.colorBushings;
                    materialTabRight.color = designInfo.colorBase;
                }

                // Refreshes the picker so it shows the colour now set on the current tab's
                // material.
                OnTabChanged(null);
            }
        }

        public void SetCurrentColor(Color newColor)
        {
            // Nothing changes until a tab has resolved a material. After that, designInfo must be
            // set through SetCurrentDesign before this is called.
            if(currentMaterial != null)
            {
                currentMaterial.color = newColor;
                // Set once any colour is applied and never cleared in this class.
                hasAnyColorChanged = true;
            }
            else
                return;

            if(currentMaterial == materialTabLeft)
            {
                if(bIsWheelColorPicker)
                    designInfo.colorWheels = newColor;
                else
                    designInfo.colorTrucks = newColor;
            }
            else if(currentMaterial == materialTabMiddle)
            {
                designInfo.colorBushings = newColor;
            }
            else
            {
                if(bIsWheelColorPicker)
                    designInfo.colorBearings = newColor;
                else
                    designInfo.colorBase = newColor;
            }
        }
    }

    /// <summary>
    /// Per-swatch surface settings with defaults, plus a list of GameObjects attached to the
    /// swatch.
    /// </summary>
    public class PaletteColor : MonoBehaviour
    {
        public float metallic = 0.165f;
        public float smoothness = 0.35f;
        public float normalStrength = 0.75f;
        public int matcap = 0;

        public GameObject[] selectedObjects;
    }
}
