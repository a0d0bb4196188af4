using System.Collections;
using UnityEngine;

namespace CyneRa.Legacy
{
    /// <summary>
    /// A pooled cell of an infinite scroll: the scroll gives it the index of the item it shows (realIndex),
    /// the item (SetData), asks it to load the item's image (SetImage) and empties it before reuse (Clear).
    /// </summary>
    public class WrapObject : MonoBehaviour
    {
        [HideInInspector]
        public int realIndex;

        /// <summary>Shown while the cell's image loads.</summary>
        public GameObject loadingIndicator;

        /// <summary>The cell's image.</summary>
        public UITexture uiTexture;

        public virtual void Awake() { }

        public virtual void Update() { }

        /// <summary>Shows the item; the cells call this last, after filling their labels.</summary>
        public virtual void SetData(ISearchable iSearchable) { }

        public virtual IEnumerator SetImage(ISearchable iSearchable) { yield break; }

        public virtual void Clear() { }

        public virtual void ImageReceived(string id, Texture2D tex) { }
    }
}
