/*
 * A ScriptableObject asset describing one wheel entry: its label, icon and optional nested wheel
 * data, plus the hooks a wheel button calls when it is set up (a no-op here) and when it is
 * clicked.
 */
using UnityEngine;

namespace Custom.ContextWheel
{
    [CreateAssetMenu(fileName = "ContextWheelAction", menuName = "CustomContextWheel/Actions/GenericContextWheelAction", order = 1)]
    public class GenericContextWheelAction : ScriptableObject
    {
        public string               actionName;
        public Sprite               actionSprite;
        public GenericContextWeelData  nestedContextWheelData;

        public virtual void OnActionInit(GenericContextWheel parentContextWheel, GenericContextWheelButton parentBtn){}
        public virtual void OnActionClick(GenericContextWheel parentContextWheel, GenericContextWheelButton parentBtn)
        {
            //hide the parent
            parentContextWheel.ParentSpawner.HideContextWheel(parentContextWheel);

            if (nestedContextWheelData != null && parentBtn != null && parentBtn.ParentContextWheel != null)
            {
                // ParentData is written on the nested data object itself, linking it back to the
                // data of the wheel that holds the button.
                nestedContextWheelData.ParentData = parentBtn.ParentContextWheel.LocalContextWheelData;

                // Pass the chain of custom data
                parentContextWheel.ParentSpawner.SpawnNestedContextWheel(nestedContextWheelData, parentBtn.ParentContextWheel, parentBtn.ParentContextWheel.CustomData);
            }
        }
    }
}
