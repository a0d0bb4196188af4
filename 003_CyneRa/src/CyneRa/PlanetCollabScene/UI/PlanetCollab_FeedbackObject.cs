/*
 * Fills one feedback row with a name, text and a profile sprite built from a texture. It then
 * sizes the row to the text height plus a fixed margin. The row owns the sprite it creates and
 * destroys it when the sprite is replaced or the row is destroyed.
 */
using Custom.PriorityEventService;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace CyneRa.PlanetCollabScene.UI
{    
    public class PlanetCollab_FeedbackObject : MonoBehaviour
    {
        public TextMeshProUGUI usernameTextField;
        public TextMeshProUGUI feedbackTextField;
        public Image feedbackUserProfilePhotoField;
        private float _minContentFillterSize = 100f;
        private Sprite _createdSprite;

        private void OnDestroy()
        {
            if(_createdSprite != null)
            {
                Destroy(_createdSprite);
            }
        }
        public void SetData(string username, string feedback, Texture2D texture)
        {
            // A null texture leaves the whole row untouched, including the name and text.
            if(texture == null)
            {
                return;
            }
            usernameTextField.text = username;
            feedbackTextField.text = feedback;

            if(_createdSprite != null)
            {
                Destroy(_createdSprite);
            }
            Sprite tempSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(.5f, .5f) );
            _createdSprite = tempSprite;
            feedbackUserProfilePhotoField.sprite = tempSprite;

            // Forces the text's vertical layout so its height is current before it is read.
            feedbackTextField.GetComponent<ContentSizeFitter>().SetLayoutVertical();
            Vector2 tempTextObjectSize = feedbackTextField.GetComponent<RectTransform>().rect.size;
            RectTransform tempFeedbackRect = gameObject.GetComponent<RectTransform>();

            // Set new size;
            float tempYsize = tempTextObjectSize.y + _minContentFillterSize;
            // The minimum only applies to negative heights: text 60 high gives 160, and text 0
            // high gives 100.
            if(tempYsize < _minContentFillterSize)
            {
                tempYsize = _minContentFillterSize;
            }
            tempFeedbackRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, tempYsize);
        }
    }
}
