// Stand-in for SmartLocalization.LocalizedText (Smart Localization, as changed by the app): a label's key, and its text before Arabic fixing.
using UnityEngine;

namespace SmartLocalization
{
    public class LocalizedText : MonoBehaviour
    {
        public string localizedKey;
        public string arabicUnfixedText;
    }
}
