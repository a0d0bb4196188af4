/*
 * A video popup that also shows a title and description. SetData expects a (title, description,
 * url) string tuple and fills both texts and StreamVideoURL; any other data changes nothing.
 */
using CyneRa.UI;
using TMPro;
using UnityEngine;

namespace Sketch.UI
{
    public class SketchUnityVideoPlayPopup: UnityVideoPlayPopup
    {
        [Header("SketchUnityVideoPlayPopup Setup")]
        public TextMeshProUGUI titleText;
        public TextMeshProUGUI descriptionText;

        public override void SetData(object dataObj)
        {
            // ReSharper disable once UnusedVariable
            if (dataObj is (string title, string description, string videoUrl))
            {
                titleText.text = title;
                descriptionText.text = description;
                StreamVideoURL = videoUrl;
            }
        }
    }
}
