/*
 * Shows one chat message by writing it into the bubble's label.
 */
using TMPro;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class ChatBubble : MonoBehaviour
    {
        public UILabel msgLabel;

        public void SetText(string msg)
        {
            msgLabel.text = msg;
        }
    }
}
