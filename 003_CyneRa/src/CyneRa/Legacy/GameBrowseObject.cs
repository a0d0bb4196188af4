/*
 * Fills one Game Browser tile from a Challenge with the title (reshaped when it has Arabic
 * characters), author, average rating, completes, shares and a difficulty icon, then plays a
 * punch-scale tween. Clear resets the tile so it can be reused, and destroys its texture on
 * low-memory devices or states. SetImage loads the design texture through GameBrowser, then plays
 * a pop sound if the tile overlaps the grid panel's visible clip region. A click passes the stored
 * challenge to GameBrowser.SelectGame.
 */
using System.Collections;
using CyneRa.Extensions;
using DarkTonic.MasterAudio;
using ArabicSupport;

using UnityEngine;

namespace CyneRa.Legacy
{
    // Helper class for units in the Game Browser menu.
    public class GameBrowseObject : WrapObject
    {
        public UILabel titleLabel, authorLabel, completesLabel, sharesLabel;
        public UISprite difficultySprite;
        public UILabel ratingLabel;

        public UITexture designTex;

        public GameObject designLoading, filled, unfilled;

        private Challenge _challenge;

        /// <summary>
        /// This is -1 until SetData has stored a challenge.
        /// </summary>
        public int ChallengeId => _challenge == null ? -1 : _challenge.id;

        public override void SetData(ISearchable iSearchable)
        {
            var challenge = iSearchable as Challenge;

            _challenge = challenge;

            string title = _challenge.title;
            if (ArabicFixer.HasArabicCharacters(title))
            {
                title = ArabicFixer.Fix(title, true);
            }
            titleLabel.text = title;

            authorLabel.text = _challenge.authorName;
            // The result is the average rating with at most one decimal, for example 14/4 gives
            // "3.5" and 12/4 gives "3"; a zero count shows "?" and avoids dividing by zero.
            ratingLabel.text = _challenge.rateCount == 0 ? "?" : ((float)_challenge.rateSum / _challenge.rateCount).ToString("0.#");
            completesLabel.text = challenge.completes.ToString();
            sharesLabel.text = challenge.shares.ToString();
            
            // A difficulty of -1 hides the icon.
            difficultySprite.gameObject.SetActive(!challenge.difficulty.Equals(-1));
            unfilled.SetActive(false);
            filled.SetActive(true);

            // Up to 3 is easy, 4 to 7 is medium and above 7 is hard, so a difficulty of 5 shows
            // "difficultyMedium".
            if (challenge.difficulty != -1)
            {
                if (challenge.difficulty <= 3)
                    difficultySprite.spriteName = "difficultyEasy";
                else
                {
                    if (challenge.difficulty <= 7)
                        difficultySprite.spriteName = "difficultyMedium";
                    else
                        difficultySprite.spriteName = "difficultyHard";
                }
            }

            iTween.PunchScale(base.gameObject, iTween.Hash(
                "amount", Vector3.one * 0.2f,
                "time", 1f));
        }

        public override void Clear()
        {
            if (PerfManager.Instance != null)
            {
                if (PerfManager.Instance.IsLowMemoryDevice() || PerfManager.Instance.IsInLowMemoryState(15728640L))
                {
                    // The texture is destroyed only under memory pressure; otherwise the reference
                    // is just dropped below.
                    Destroy(designTex.mainTexture);
                }
            }
            designTex.mainTexture = null;
            // Stopping the punch tween and resetting the scale keeps a reused tile from keeping a
            // half-finished scale.
            iTween.Stop(gameObject);
            base.transform.localScale = Vector3.one;
            titleLabel.text = string.Empty;
            designLoading.SetActive(false);
            filled.SetActive(false);
            unfilled.SetActive(true);
        }

        public void OnClick()
        {
            GameBrowser.Instance.SelectGame(_challenge);
        }

        public override IEnumerator SetImage(ISearchable iSearchable)
        {
            yield return GameBrowser.Instance.SetUITextureImage(new UITexture[1]
            {
                this.designTex
            },
            this.designLoading,
            this._challenge,
            true);

            // The tile's vertical span, taken from its local y plus the parent's local y and
            // offset by half of UIWrapContent.itemSize, is compared with the clip region's y
            // widened by half its height (w).
            float tileEdge = GameBrowser.Instance.gridPanel.GetComponent<UIPanel>().finalClipRegion.w;
            float visibleClipYMin = GameBrowser.Instance.gridPanel.GetComponent<UIPanel>().finalClipRegion.y;
            float visibleClipYMax = GameBrowser.Instance.gridPanel.GetComponent<UIPanel>().clipOffset.y;
            float tileCurrentYMax = transform.localPosition.y + transform.parent.transform.localPosition.y;
            float tileCurrentYMin = tileCurrentYMax + 0.5f * transform.parent.GetComponent<UIWrapContent>().itemSize;

            if (tileCurrentYMax - 0.5f * transform.parent.GetComponent<UIWrapContent>().itemSize < visibleClipYMin + 0.5f * tileEdge && tileCurrentYMin > visibleClipYMin - 0.5f * tileEdge)
            {
                // The pop sound plays with a random musical pitch only for tiles found inside the
                // visible clip region.
                MasterAudio.PlaySoundAndForget("ItemPopIn", 1f, pitch: HelperExtension.GetRandomMusicalPitch());
            }
        }
    }
}
