using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using CyneRa.Legacy;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CyneRa.Maker3DStartScene
{
    /// <summary>
    /// Terms & Conditions popup: displays the current competition's terms body,
    /// with its terms URL rendered as a tappable link that opens the competition page.
    /// </summary>
    public class TermsAndConditionsPopup : UIPopupExtension, IPointerClickHandler
    {
        [Header("Text")]
        [Tooltip("Body text filled from the current competition's terms; must be a raycast target for link taps.")]
        [SerializeField] private TextMeshProUGUI _bodyText;

        [Header("Buttons")]
        [SerializeField] private Button _closeButton;

        [Header("Scroll")]
        [Tooltip("Reset to the top whenever the popup opens.")]
        [SerializeField] private ScrollRect _scrollRect;

        public override void SetData(object dataObj)
        {
            // The invisible blocker stays on while the popup is open; every close path must turn
            // it off again.
            ReferenceManagerSplash.Instance.uiBlockerInvisible.SetActive(true);

            if (_closeButton != null)
            {
                // Any earlier listener is removed first, so reopening the same instance keeps a
                // single Close call.
                _closeButton.onClick.RemoveListener(Close);
                _closeButton.onClick.AddListener(Close);
            }

            if (_bodyText != null)
            {
                _bodyText.text = BuildTermsText();
            }

            if (_scrollRect != null)
            {
                // A value of 1 is the top of a vertical ScrollRect, so long terms always open at
                // their first item.
                _scrollRect.verticalNormalizedPosition = 1f;
            }
        }

        // Drops a leading "Terms and Conditions" / "Terms & Conditions" heading,
        // normalises quotes, renumbers the terms as a list and turns the terms URL
        // into a tap-through link.
        private static string BuildTermsText()
        {
            // With no competition instance or no terms text, the body is left empty rather than
            // showing stale text.
            CompetitionDetails details = Competition.Instance != null ? Competition.Instance.currentCompetitionDetails : null;

            if (details == null ||
                string.IsNullOrEmpty(details.termsAndConditions))
            {
                return string.Empty;
            }

            // The heading is stripped first so it is not mistaken for a preamble, and quotes are
            // normalised before the URL search, so a URL containing smart quotes would no longer
            // match.
            string body = FormatAsNumberedList(NormalizeQuotes(Regex.Replace(
                details.termsAndConditions,
                @"^\s*terms\s*(?:and|&)\s*conditions[\s:.\-]*",
                string.Empty,
                RegexOptions.IgnoreCase)));

            // Make the terms URL a tap-through link.
            string url = details.termsUrl;
            if (string.IsNullOrEmpty(url))
            {
                return body;
            }

            // Only the first ordinal occurrence of the URL becomes a link; later copies stay plain
            // text.
            int index = body.IndexOf(url, StringComparison.Ordinal);
            if (index < 0)
            {
                return body;
            }

            // The link id "terms" is not checked on tap; any link in the body opens the
            // competition page.
            return body.Remove(index, url.Length)
                       .Insert(index, "<link=\"terms\"><color=#0066FF><u>" + url + "</u></color></link>");
        }

        // Replace "smart" quotes with plain ASCII apostrophes/quotes.
        private static string NormalizeQuotes(string text)
        {
            text = text.Replace('‘', '\'').Replace('’', '\'');
            text = text.Replace('“', '"').Replace('”', '"');
            return text;
        }

        // Splits the terms into items and renders each as a hanging-indented
        // numbered line. Any text before the first term is kept as a lead-in line.
        // If no numbered items are found the original text is returned trimmed.
        private static string FormatAsNumberedList(string terms)
        {
            string preamble;
            List<string> items = SplitTermItems(terms, out preamble);

            // A single item or none gains nothing from numbering, so the text is returned as
            // written, trimmed.
            if (items.Count <= 1)
            {
                return terms.Trim();
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (!string.IsNullOrEmpty(preamble))
            {
                sb.Append(preamble).Append('\n');
            }

            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append('\n');
                }

                // Hanging indent keeps wrapped lines under the item text.
                sb.Append(i + 1).Append(".  <indent=26>").Append(items[i]).Append("</indent>");
            }

            return sb.ToString();
        }

        // Produces the cleaned item bodies (markers stripped; renumbered later) and
        // any text that preceded the first term. Handles both line-per-term and
        // run-on input.
        private static List<string> SplitTermItems(string terms, out string preamble)
        {
            preamble = null;

            List<string> lines = new List<string>();
            foreach (string raw in terms.Split(new[] { '\n' }, StringSplitOptions.None))
            {
                string t = raw.Trim();
                if (t.Length > 0)
                {
                    lines.Add(t);
                }
            }

            // (1) One term per line: strip any leading "N." / "N)" marker.
            if (lines.Count > 1)
            {
                if (!Regex.IsMatch(lines[0], @"^\d+\s*[\.\)]") && Regex.IsMatch(lines[1], @"^\d+\s*[\.\)]"))
                {
                    preamble = lines[0];
                    lines.RemoveAt(0);
                }
                for (int i = 0; i < lines.Count; i++)
                {
                    lines[i] = Regex.Replace(lines[i], @"^\d+\s*[\.\)]\s*", "");
                }
                return lines;
            }

            // (2) Run-on: items separated only by inline "N. " / "N) " markers.
            if (lines.Count == 0)
            {
                return lines;
            }

            string body = lines[0];

            // Find every "N. " / "N) " marker in sequence. A marker counts if it starts
            // the text or follows whitespace. Both the marker start and the item text
            // start are recorded.
            List<int> numberStarts = new List<int>();
            List<int> itemStarts = new List<int>();
            int searchFrom = 0;
            // Markers must appear in ascending order from 1; the search stops at the first missing
            // number, so "1. a 2. b 4. c" yields two items with "b 4. c" as the second.
            for (int n = 1; n <= 99; n++)
            {
                // The lookbehind keeps decimals and version numbers like "v1. " from counting;
                // "1.5" also fails because a space is required after the dot.
                Match m = new Regex(@"(?<=^|\s)" + n + @"\s*[\.\)]\s+").Match(body, searchFrom);
                if (!m.Success)
                {
                    break;
                }
                numberStarts.Add(m.Index);
                itemStarts.Add(m.Index + m.Length);
                // Searching on from the end of the previous marker keeps markers in order, so a
                // later "1." inside text is not picked up again.
                searchFrom = m.Index + m.Length;
            }

            List<string> items = new List<string>();

            // Nothing to reformat unless at least two items were detected.
            if (numberStarts.Count < 2)
            {
                items.Add(body);
                return items;
            }

            // Text before the first term is kept as a lead-in.
            if (numberStarts[0] > 0)
            {
                // Example: "Rules: 1. Be kind 2. Have fun" gives preamble "Rules:" and items "Be
                // kind" and "Have fun".
                preamble = body.Substring(0, numberStarts[0]).Trim();
            }

            for (int i = 0; i < numberStarts.Count; i++)
            {
                // Each term runs from just after its own marker to just before the next
                // marker (or the end of the text).
                int end = (i + 1 < numberStarts.Count) ? numberStarts[i + 1] : body.Length;
                items.Add(body.Substring(itemStarts[i], end - itemStarts[i]).Trim());
            }

            return items;
        }

        // Opens the competition page when the terms link is tapped.
        public void OnPointerClick(PointerEventData eventData)
        {
            if (_bodyText == null)
            {
                return;
            }

            // The press camera is passed so hit-testing works on camera-space canvases; it is null
            // on overlay canvases.
            int linkIndex = TMP_TextUtilities.FindIntersectingLink(_bodyText, eventData.position, eventData.pressEventCamera);

            if (linkIndex < 0)
            {
                return;
            }

            ReferenceManagerStart.Instance.OpenCompetitionUrl();
        }

        private void Close()
        {
            ReferenceManagerSplash.Instance.uiBlockerInvisible.SetActive(false);
            Hide(false);
        }
    }
}
