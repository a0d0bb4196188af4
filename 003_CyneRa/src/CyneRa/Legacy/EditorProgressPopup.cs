/*
 * Shows MCutController progress as a row of child images, turning on the first children of
 * progressImageParent in proportion to the value scaled by PrintCheckHelper.ValueMapper against
 * the 100 and childCount bounds. Awake shows zero before subscribing, and OnDestroy unsubscribes.
 */
using CyneRa.PrintCheck;
using MCut_Dotnet;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class EditorProgressPopup : MonoBehaviour
    {
        public Transform progressImageParent;

        private void Awake()
        {
            OnProgress(0);
            MCutController.OnProgressChanged += OnProgress;
        }

        private void OnDestroy()
        {
            MCutController.OnProgressChanged -= OnProgress;
        }

        public void OnProgress(float value)
        {
            var mapped = Mathf.FloorToInt(PrintCheckHelper.ValueMapper(value, 100, 0, progressImageParent.childCount, 0));
            for (int i = 0; i < progressImageParent.childCount; i++)
            {
                progressImageParent.GetChild(i).gameObject.SetActive(i < mapped);
            }
        }
    }
}
