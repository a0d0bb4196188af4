/*
 * Shows one gesture illustration chosen by a string key and frees its resources when the popup is
 * hidden. SetData looks the key up in a dictionary of child nodes, loads that node's sprites and
 * sets up its components; OnDisable releases them again. Two editor context-menu commands rebuild
 * the dictionary from the children of childNodeParent and clear the sprites on every node.
 */
using CyneRa.Legacy;
using UnityEngine;

namespace CyneRa.UI
{
    public class InputGesturePopup : UIPopupExtension
    {
        public Transform childNodeParent;
        public InputGesturePopupChildDictionary inputGestureChildDict;
        public InputGesturePopupChildNode LoadedChildNode { get; private set; }


        public override void OnDisable()
        {
            base.OnDisable();
            CleanUp();
        }

        public override void SetData(object dataObj)
        {
            string gestureType = dataObj as string;
            // An unknown key loads nothing and keeps whatever node was loaded before.
            if (inputGestureChildDict.ContainsKey(gestureType))
            {
                LoadedChildNode = inputGestureChildDict[gestureType];
                LoadedChildNode.LoadSpriteResource();
                LoadedChildNode.InitComponents();
            }
        }

        public void CleanUp()
        {
            // Unity's bool check also treats a destroyed node as absent.
            if(LoadedChildNode)
                LoadedChildNode.CleanUpLoadedResources();
        }

        [ContextMenu("Add Child Nodes")]
        public void AddChildNodes()
        {
            // Any existing node component on a child is replaced by a new one that recaches its
            // images. Each entry is keyed by the child GameObject's name.
            inputGestureChildDict = new InputGesturePopupChildDictionary();
            for ( int i = 0; i < childNodeParent.childCount; i++)
            {
                var childNode = childNodeParent.GetChild(i).GetComponent<InputGesturePopupChildNode>();
                if (childNode != null)
                    DestroyImmediate(childNode);
                childNode = childNodeParent.GetChild(i).gameObject.AddComponent<InputGesturePopupChildNode>();
                childNode.CacheImagesFromChildren();
                inputGestureChildDict.Add(childNodeParent.GetChild(i).name,childNode);
            }
        }
        
        [ContextMenu("Clear all sprites")]
        public void ClearAllSprites()
        {
            // Passing true includes inactive children.
            InputGesturePopupChildNode[] childNodes = GetComponentsInChildren<InputGesturePopupChildNode>(true);
            foreach (InputGesturePopupChildNode node in childNodes)
            {
                node.ClearSprites();
            }
        }
    }
}
