using UnityEngine;

namespace CyneRa.Legacy
{
    public class MEAccordianElement : UnityEngine.MonoBehaviour
    {
        //The button to use when contracted to expand
        public GameObject expandButton;
        //The body to show when open
        public RectTransform body;

        /// <summary>
        /// Changed only by Expand and Contract. It starts false whatever the body's state in the
        /// scene, so CloseElement ignores a body left open until Expand has run.
        /// </summary>
        public bool IsExpanded { get; private set; }

        /// <summary>
        /// The body and the expand button are always shown in opposite states.
        /// </summary>
        public void Expand()
        {
            //Enable the body tp show it
            this.body.gameObject.SetActive(true);
            //Disable the expand button
            expandButton.SetActive(false);
            IsExpanded = true;
        }

        /// <summary>
        /// Contract does not touch MEAccordian's record of the open element. Use CloseElement to
        /// keep that record in step.
        /// </summary>
        public void Contract()
        {
            //Disable the body to hide it
            this.body.gameObject.SetActive(false);
            //Enable the expand button to be shown when contracted
            expandButton.SetActive(true);
            IsExpanded = false;
        }
    }
}
