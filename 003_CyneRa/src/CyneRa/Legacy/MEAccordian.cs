using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.Legacy
{
    /// <summary>
    /// Takes in a list of accordian elements and will handle setting up which ones are visible and which ones are not
    /// </summary>
    public class MEAccordian : MonoBehaviour
    {
        //reference to the list of elements
        public MEAccordianElement[] elements;

        //layout group reference
        public VerticalLayoutGroup layoutGroup;

        //keep track of what open element is open
        private MEAccordianElement _openElement;

        // Start is called before the first frame update
        void Start()
        {
            // Make sure first elelemtn is shown
            OpenElement(elements[0]);
        }

        /// <summary>
        /// Open element
        /// </summary>
        /// <param name="element"></param>
        public void OpenElement(MEAccordianElement element)
        {
            //Early out if already the open element
            if(_openElement == element)
                return;
            //Close the already open element if there is one
            if(_openElement != null)
                CloseElement(_openElement);
            
            //Expand the element
            element.Expand();
            //Force the update
            Canvas.ForceUpdateCanvases();
            // The canvases are forced to update first so the newly active body's size is current
            // before the layout group places its children. The open element is recorded only after
            // this. Start opens elements[0], so the array must not be empty.
            layoutGroup.SetLayoutVertical();
            //Make the element the open one
            _openElement = element;
        }

        /// <summary>
        /// Close the open element
        /// </summary>
        /// <param name="element"></param>
        public void CloseElement(MEAccordianElement element)
        {
            //Early out if element is not open
            if(!element.IsExpanded)
                return;
            
            //Close
            element.Contract();
            //If this is the open element set the open element to null
            if(_openElement == element)
                _openElement = null;
            
        }
    }
}
