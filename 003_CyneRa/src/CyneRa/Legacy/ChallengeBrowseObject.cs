/*
 * Displays one Challenge as an entry in a wrapped browse list. SetData fills the labels and
 * punches the scale. SetImage waits for ChallengeBrowser to load the design image, then plays a
 * pop sound only if the entry lies inside the panel's clip area. Clear resets the entry for reuse.
 * Awake records the original layout of the author, by and date labels once. Update mirrors that
 * layout for Arabic and restores it otherwise, using switchedLabels so the changes happen only on
 * a language change. ClickedObject passes the challenge on to ChallengeBrowser.
 */
using System.Collections;

using ArabicSupport;

using DarkTonic.MasterAudio;

using UnityEngine;
using CyneRa.Extensions;

namespace CyneRa.Legacy
{
    public class ChallengeBrowseObject : WrapObject
    {
        public UILabel titleLabel;
        public UILabel authorLabel;
        public UILabel createdAtLabel;
        public UILabel descriptionLabel;
        public UILabel completesLabel;
        public UILabel sharesLabel;
        public UILabel ratingLabel;
        public UILabel timespanLabel;
        public GameObject loading;
        public UITexture designTex;
        public GameObject designLoading;
        public GameObject noDesignImageObject;
        public UILabel byLabel;

        private Challenge _challenge;

        /// <summary>
        /// Serialized, so an instance copied from another carries whether its labels are currently
        /// mirrored.
        /// </summary>
        [SerializeField]
        private bool switchedLabels;

        [SerializeField]
        private Vector3 originalByLabelPosition;

        [SerializeField]
        private Vector3 originalAuthorPosition;

        /// <summary>
        /// Because this flag is serialized, a copy of an already-initialised object keeps the
        /// stored originals rather than capturing its current, possibly mirrored, layout.
        /// </summary>
        [SerializeField]
        private bool positionInitialized;

        [SerializeField]
        private Vector3 datePosition;


        [SerializeField]
        private Vector3 originalDatePosition;

        [SerializeField]
        private UIWidget.Pivot originalDatePivot;

        [SerializeField]
        private int authorFontSize = 17;

        [SerializeField]
        private int originalauthorFontSize;

        [SerializeField]
        private int originalAuthorHeight;

        [SerializeField]
        private UIWidget.Pivot originalByLabelPivot;


        /// <summary>
        /// Stays -1 until SetData has assigned a challenge.
        /// </summary>
        public int ChallengeId => _challenge == null ? -1 : _challenge.id;

        public override void Awake()
        {
            base.Awake();

            if (!positionInitialized)
            {
                originalByLabelPosition = byLabel.transform.localPosition;
                originalByLabelPivot = byLabel.pivot;
                originalAuthorPosition = authorLabel.transform.localPosition;

                originalAuthorHeight = authorLabel.height;
                originalauthorFontSize = authorLabel.fontSize;
                originalDatePosition = createdAtLabel.transform.localPosition;
                originalDatePivot = createdAtLabel.pivot;

                positionInitialized = true;
            }
        }

        public override void Update()
        {
            // Checked every frame, but labels only move when the language differs from the last
            // applied layout, so switching at runtime works in both directions.
            if (ArabicFixer.IsCurrentLanguageArabic)
            {
                if (!switchedLabels)
                {
                    switchedLabels = true;
                    authorLabel.transform.localPosition = new Vector3(-173, 38f, 0);
                    authorLabel.height = 17;

                    // authorFontSize defaults to 17 and is serialized, so it can be tuned per
                    // instance, while the height and positions here are fixed.
                    authorLabel.fontSize = authorFontSize;
                    const int shiftToRight = 33;


                    byLabel.pivot = UIWidget.Pivot.TopRight;
                    byLabel.transform.localPosition = new Vector3(shiftToRight, 38f, 0);

                    createdAtLabel.pivot = UIWidget.Pivot.Right;
                    createdAtLabel.transform.localPosition = new Vector3(shiftToRight, 0, 0);
                }
            }
            else
            {
                if (switchedLabels)
                {
                    authorLabel.transform.localPosition = originalAuthorPosition;
                    authorLabel.fontSize = originalauthorFontSize;
                    authorLabel.height = originalAuthorHeight;

                    byLabel.pivot = originalByLabelPivot;
                    byLabel.transform.localPosition = originalByLabelPosition;

                    createdAtLabel.pivot = originalDatePivot;
                    createdAtLabel.transform.localPosition = originalDatePosition;

                    switchedLabels = false;
                }
            }
        }

        public override void SetData(ISearchable isearchable)
        {
            // The "as" cast yields null for anything but a Challenge, and the next label
            // assignment would then throw.
            var challenge = isearchable as Challenge;

            loading.SetActive(false);

            _challenge = challenge;

            authorLabel.text = _challenge.authorName;
            titleLabel.text = _challenge.title;
            descriptionLabel.text = _challenge.description;
            // Example: rateSum 14 and rateCount 3 give 4.666…, shown as "4.7". A zero count shows
            // "?" instead of the NaN that 0/0 would give.
            ratingLabel.text = _challenge.rateCount == 0 ? "?" : ((float) _challenge.rateSum / (float) _challenge.rateCount).ToString("0.#");
            completesLabel.text = challenge.completes.ToString();
            sharesLabel.text = challenge.shares.ToString();
            timespanLabel.text = DesignManager.Instance.GetRelativeTimespan(challenge.creationDate, false);

            // Clear stops this tween and resets the scale, so reused entries do not keep a
            // half-finished punch.
            iTween.PunchScale(gameObject, iTween.Hash("amount", Vector3.one * 0.2f, "time", 1f));
        }

        public override void Clear()
        {
            // Only the title and description are blanked. SetData overwrites the other labels, and
            // loading stays shown until it does.
            designTex.mainTexture = null;
            noDesignImageObject.SetActive(false);
            iTween.Stop(gameObject);
            transform.localScale = Vector3.one;
            titleLabel.text = string.Empty;
            descriptionLabel.text = string.Empty;
            designLoading.SetActive(false);
            loading.SetActive(true);
        }

        public void ClickedObject()
        {
            ChallengeBrowser.Instance.SelectChallenge(_challenge);
        }

        public override IEnumerator SetImage(ISearchable iSearchable)
        {
            // The visibility check runs only after the image routine has finished.
            yield return ChallengeBrowser.Instance.SetBrowseObjectDesignImage(designTex, noDesignImageObject, designLoading, _challenge);

            var visible = true;
            // Without a UIWrapContent parent and a UIPanel grandparent, the entry is treated as
            // visible.
            if (transform.parent.GetComponent<UIWrapContent>() != null && transform.parent.parent.GetComponent<UIPanel>() != null)
            {
                float panelHeight = transform.parent.parent.GetComponent<UIPanel>().finalClipRegion.w;
                float panelTopY = transform.parent.parent.GetComponent<UIPanel>().finalClipRegion.y;
                float clipOffsetTopY = transform.parent.parent.GetComponent<UIPanel>().clipOffset.y;

                // The entry's height in the panel's space is its own local y plus the wrap
                // container's local y. finalClipRegion.y is the clip centre and .w its height.
                float posY = transform.localPosition.y + transform.parent.transform.localPosition.y;

                float posMaxY = posY + 0.5f * transform.parent.GetComponent<UIWrapContent>().itemSize;
                float posMinY = posY - 0.5f * transform.parent.GetComponent<UIWrapContent>().itemSize;

                // Visible if any part overlaps the clip band. Example: centre 0 and height 400
                // give a band of -200 to 200; posY 250 with itemSize 120 gives a bottom of 190,
                // which is below 200, so the entry counts as visible.
                visible = posMinY < (panelTopY + 0.5f * panelHeight) && posMaxY > (panelTopY - 0.5f * panelHeight);
            }

            if (visible)
            {
                MasterAudio.PlaySoundAndForget("ItemPopIn", 1, HelperExtension.GetRandomMusicalPitch());
            }
        }
    }
}
