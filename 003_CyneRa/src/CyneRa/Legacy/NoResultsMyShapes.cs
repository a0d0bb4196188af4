/*
 * Shifts the no-results labels and sprites into a separate layout when the current language is
 * Arabic. Each LateUpdate, until the layout has been applied, it checks
 * ArabicFixer.IsCurrentLanguageArabic. When that is true, it replaces only the x coordinate of the
 * four labels and sets the absolute left and right anchor offsets of the three sprites from
 * inspector values, then sets init. When the language is not Arabic nothing changes and the check
 * repeats on the next frame.
 */
using UnityEngine;
using ArabicSupport;

namespace CyneRa.Legacy
{
    public class NoResultsMyShapes : MonoBehaviour
    {
        public GameObject noResultLbl1;
        public GameObject noResultLbl2;
        public GameObject noResultLbl3;
        public GameObject noResultLbl4;
        public GameObject noResultSprite1;
        public GameObject noResultSprite2;
        public GameObject noResultSprite3;

        private Vector3 originalLbl1Position;
        private Vector3 originalLbl2Position;
        private Vector3 originalLbl3Position;
        private Vector3 originalLbl4Position;
        
        /// <summary>
        /// Only the x component of each of these is applied; y and z are kept from the label's
        /// current local position.
        /// </summary>
        public Vector3 requiredArabicLbl1Position;
        public Vector3 requiredArabicLbl2Position;
        public Vector3 requiredArabicLbl3Position;
        public Vector3 requiredArabicLbl4Position;

        /// <summary>
        /// Absolute offsets for the UISprite left and right anchors, applied as they are with no
        /// conversion.
        /// </summary>
        public int requiredSprite1LeftAnchor;
        public int requiredSprite1RightAnchor;
        public int requiredSprite2LeftAnchor;
        public int requiredSprite2RightAnchor;
        public int requiredSprite3LeftAnchor;
        public int requiredSprite3RightAnchor;

        /// <summary>
        /// Becomes true only once the Arabic layout is applied, and for other languages it stays
        /// false.
        /// </summary>
        private bool init;

        private void LateUpdate()
        {
            if (!init)
            {
                if (ArabicFixer.IsCurrentLanguageArabic)
                {
                    // Building a new vector keeps the label's current y and z, so only its
                    // horizontal placement moves.
                    noResultLbl1.transform.localPosition = new Vector3(requiredArabicLbl1Position.x, noResultLbl1.transform.localPosition.y, noResultLbl1.transform.localPosition.z);
                    noResultLbl2.transform.localPosition = new Vector3(requiredArabicLbl2Position.x, noResultLbl2.transform.localPosition.y, noResultLbl2.transform.localPosition.z);
                    noResultLbl3.transform.localPosition = new Vector3(requiredArabicLbl3Position.x, noResultLbl3.transform.localPosition.y, noResultLbl3.transform.localPosition.z);
                    noResultLbl4.transform.localPosition = new Vector3(requiredArabicLbl4Position.x, noResultLbl4.transform.localPosition.y, noResultLbl4.transform.localPosition.z);

                    noResultSprite1.GetComponent<UISprite>().leftAnchor.absolute = requiredSprite1LeftAnchor;
                    noResultSprite1.GetComponent<UISprite>().rightAnchor.absolute = requiredSprite1RightAnchor;
                    noResultSprite2.GetComponent<UISprite>().leftAnchor.absolute = requiredSprite2LeftAnchor;
                    noResultSprite2.GetComponent<UISprite>().rightAnchor.absolute = requiredSprite2RightAnchor;
                    noResultSprite3.GetComponent<UISprite>().leftAnchor.absolute = requiredSprite3LeftAnchor;
                    noResultSprite3.GetComponent<UISprite>().rightAnchor.absolute = requiredSprite3RightAnchor;
                    // Setting the flag inside the Arabic branch means the layout is applied at
                    // most once per component.
                    init = true;
                }
            }
        }

    }
}
