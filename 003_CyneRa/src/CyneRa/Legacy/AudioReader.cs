/*
 * Turns the text shown on NGUI labels or TextMeshPro texts into speech when the object's button is
 * clicked. Read joins the texts into sentences, strips markup, replaces the player name and, in
 * Arabic, swaps set terms for spoken forms, then hashes the result into a short code.
 * _PlayOrFetchClip looks for a clip named by language and short code in Resources, then at a
 * remote path, and if neither plays it asks SocialManager to generate one; AudioReceived then
 * calls Read again. While a clip plays, the MasterAudio master volume drops to 0.25, and
 * StopTalking restores it to 1.
 */
using System.Collections;
using ArabicSupport;
using SmartLocalization;
using UnityEngine;
using UnityEngine.Networking;
using DarkTonic.MasterAudio;
using System.Text.RegularExpressions;
using SmartLocalization.Editor;
using TMPro;

namespace CyneRa.Legacy
{
    public class AudioReader : MonoBehaviour
    {
        public UILabel[] labelsToRead;
        /// <summary>
        /// When this array is non-empty it is used and labelsToRead is ignored.
        /// </summary>
        public TextMeshProUGUI[] textToRead;
        public GameObject loadingIndicator;
        [HideInInspector]
        public UISprite loadingSprite;
        /// <summary>
        /// Created in Awake and plays one clip at a time; its isPlaying state lets a second click
        /// act as stop.
        /// </summary>
        AudioSource _source;
        /// <summary>
        /// Kept so OnDisable can stop and dispose the running playback or download.
        /// </summary>
        IEnumerator _textToSpeech;
        /// <summary>
        /// Hash of the last text read; AudioReceived compares incoming codes against it.
        /// </summary>
        public string ShortCode { get; private set; }
        /// <summary>
        /// True from the moment a generation request is sent until matching audio arrives or a
        /// reset or disable clears it; while true, Read does nothing.
        /// </summary>
        bool _fetchingClip;
        void Awake()
        {
            // IOS has a messed up event loop which means the arabic labels won't update properly when making events dynamically
            UIButton button = GetComponent<UIButton>();
            // NGUI's UIButton is preferred; the uGUI Button is used only when no UIButton is on
            // the object.
            if (button != null)
            {
                button.onClick.Add(new EventDelegate(Read));
            }
            else
            {
                UnityEngine.UI.Button botton = GetComponent<UnityEngine.UI.Button>();
                if (botton != null)
                {
                    botton.onClick.AddListener(Read);
                }
            }

            // Added at runtime as a non-looping, fully 2D source, so the listener's position does
            // not change the speech volume.
            _source = gameObject.AddComponent<AudioSource>();
            _source.loop = false;
            _source.playOnAwake = false;
            _source.spatialBlend = 0;

            // Falls back to the sprite's GameObject, so loadingSprite must be assigned whenever
            // loadingIndicator is left empty, or this throws.
            if (loadingIndicator == null)
            {
                loadingIndicator = loadingSprite.gameObject;
            }
        }

        void Read()
        {
            // Ignores clicks while a clip is being generated, so each reader has at most one
            // pending request.
            if (_fetchingClip)
            {
                return;
            }

            if (labelsToRead.Length == 0 && textToRead.Length == 0)
            {
                return;
            }

            // A second click while playing acts as a stop; the pending StopTalking is cancelled and
            // run at once so the master volume is restored.
            if (_source.isPlaying) // if audio is playing on the clicked button, stop the audio
            {
                _source.Stop();
                CancelInvoke("StopTalking");
                StopTalking();
                return;
            }

            // Each text is trimmed, given a closing period if the result so far lacks one, and
            // followed by a space unless it is last; "Hello" and "World." give "Hello. World.".
            string read = string.Empty;

            if (textToRead.Length != 0)
            {
                foreach (TextMeshProUGUI label in textToRead)
                {
                    // In Arabic, a text carrying LocalizedText is read from its unfixed text
                    // rather than from what it displays.
                    if (ArabicFixer.IsCurrentLanguageArabic && label.GetComponent<LocalizedText>())
                    {
                        read += label.GetComponent<LocalizedText>().arabicUnfixedText.Trim();
                    }
                    else
                    {
                        read += label.text.Trim();
                    }

                    // Connect sentences
                    if (!read.EndsWith("."))
                    {
                        read += ".";
                    }

                    // The label's position in the array decides whether it is last, so the final
                    // label gets no trailing space.
                    if (System.Array.IndexOf(textToRead, label) < textToRead.Length - 1)
                    {
                        read += " ";
                    }
                }
            }
            else
            {
                foreach (UILabel label in labelsToRead)
                {
                    // A label with a TypewriterEffect is read from the effect's text instead of
                    // from the label, and in Arabic that text is not trimmed.
                    TypewriterEffect tempEffect = label.GetComponent<TypewriterEffect>();
                    if (tempEffect)
                    {
                        if (ArabicFixer.IsCurrentLanguageArabic)
                        {
                            read += tempEffect.unfixedText;
                        }
                        else
                        {
                            read += tempEffect.mFullText.Trim();
                        }
                    }
                    else
                    {
                        if (ArabicFixer.IsCurrentLanguageArabic)
                        {
                            // Arabic labels without the effect try, in order, the unfixed text,
                            // the text before fixes, the localized value of the label's
                            // SL_NGUILabel key, and finally the printed text.
                            if (!string.IsNullOrEmpty(label.arabicUnfixedText))
                            {
                                read += label.arabicUnfixedText;
                            }
                            else if (!string.IsNullOrEmpty(label.textBeforeFixes))
                            {
                                read += label.textBeforeFixes;
                            }
                            else if (label.GetComponent<SL_NGUILabel>())
                            {
                                string localizedString = LanguageManager.Instance.GetTextValue(label.GetComponent<SL_NGUILabel>().localizedKey);
                                read += localizedString;
                            }
                            else
                            {
                                read += label.printedText.Trim();
                            }
                        }
                        else
                        {
                            read += label.printedText.Trim();
                        }
                    }

                    // Connect sentences
                    if (!read.EndsWith("."))
                    {
                        read += ".";
                    }

                    if (System.Array.IndexOf(labelsToRead, label) < labelsToRead.Length - 1)
                    {
                        read += " ";
                    }
                }
            }

            // Ends here when every source is blank; a single blank label still yields "." and
            // passes this check, so it is stopped further down.
            if (string.IsNullOrEmpty(read.Trim()))
            {
                return;
            }

            if (ArabicFixer.IsCurrentLanguageArabic)
            {
                read = RemoveEncoding(read);
                read = ReplaceEnglishWordsWithArabicTranslation(read);
            }
            else
            {
                // The username is escaped so it matches literally, and it is replaced without
                // regard to case by the fixed word "Maker" before markup is removed.
                if (!string.IsNullOrEmpty(SocialManager.Instance.m_sUsername))
                {
                    read = Regex.Replace(read, Regex.Escape(SocialManager.Instance.m_sUsername), "Maker",
                        RegexOptions.IgnoreCase);
                }

                read = RemoveEncoding(read);
            }
            // Runs before hashing; any change to the text steps above changes the short code and
            // so which stored clips are found.
            read = read.Replace("\n", " ");

            // Keeps a text that is only "." from reaching playback, as happens with one blank
            // label.
            if (read.Length > 0 && read != ".")
            {
                string shortCode = GetShortCode(read);
                _textToSpeech = _PlayOrFetchClip(shortCode, read);
                StartCoroutine(_textToSpeech);
            }

            // Logged on every click that gets past the early returns, whether or not a clip is
            // started.
            AnalyticsManager.Instance.LogEvent("TextToSpeech:Pressed");
        }

        /// <summary>
        /// The markup style is chosen by which array is filled, checking labelsToRead first:
        /// square-bracket codes such as "[ff0000]Hi[-]" become "Hi", and angle-bracket tags such as
        /// "&lt;b&gt;Hi&lt;/b&gt;" become "Hi".
        /// </summary>
        string RemoveEncoding(string text)
        {
            if (labelsToRead.Length != 0)
            {
                text = Regex.Replace(text, "\\[(.*?)\\]", "");
            }
            else if (textToRead.Length != 0)
            {
                text = Regex.Replace(text, "<[^>]*>", "");
            }

            return text;
        }

        /// <summary>
        /// Substitutions run in the listed order and match case-sensitively; the username is
        /// escaped so it matches literally and is replaced by a fixed phrase.
        /// </summary>
        static string ReplaceEnglishWordsWithArabicTranslation(string text)
        {
            text = Regex.Replace(text, "مرحبا", "مَرْحَباً");
            if (!string.IsNullOrEmpty(SocialManager.Instance.m_sUsername))
            {
                text = Regex.Replace(text, Regex.Escape(SocialManager.Instance.m_sUsername), "أيها المبدعْ");
            }

            text = Regex.Replace(text, "CyneRa", "إمبراطورية المبدعين");
            text = Regex.Replace(text, "Maker Space", "فضاء المبدعين");
            text = Regex.Replace(text, "MakerSpace", "فضاء المبدعين");
            text = Regex.Replace(text, "وحدة ال Shaper", "وِحْدَةْالأشكال");
            text = Regex.Replace(text, "وحدة Shaper", "وِحْدَةْالأشكال");
            text = Regex.Replace(text, "NILBOG", "نيلبوج");
            text = Regex.Replace(text, "BLUCK", "بلوك");
            text = Regex.Replace(text, "MAURICE", "موريس");
            text = Regex.Replace(text, "PERRYWINKLE", "بيري وينْكِل");
            text = Regex.Replace(text, "Pickles", "بيكلز");
            text = Regex.Replace(text, "إذا كنت", "إذا كُنْت");
            text = Regex.Replace(text, "إنطلق!", "إِنْطَلِق!");
            text = Regex.Replace(text, "ختمك", "خِتْمَك");
            text = Regex.Replace(text, "علم الإمارات", "عَلَم الإمارات");
            text = Regex.Replace(text, "المريخ", "المَرِّيخْ");
            text = Regex.Replace(text, "تذكر", "تَذَكَّرْ");
            text = Regex.Replace(text, "ال Basic Shapes", "أشكال أساسية");
            text = Regex.Replace(text, "Flat Shape", "أشكال مسطحة");
            text = Regex.Replace(text, "Character Parts", "أجزاء شخصية");
            text = Regex.Replace(text, "محور X", "مِحوَرِ إكْس");
            text = Regex.Replace(text, "محور Y", "مِحوَرِ وَآي");
            text = Regex.Replace(text, "لا أمل منهم أبدا.سوف", "لا أَمِّلُّ منهم أبداً. سوف");

            return text;

        }

        /// <summary>
        /// Runs as a coroutine; the download branch yields until the web request completes.
        /// </summary>
        IEnumerator _PlayOrFetchClip(string shortCode, string text)
        {
            string _languageCode = "";
            // Arabic-mode text with no Arabic characters, such as an English-only label, is looked
            // up under "en-US" instead of the loaded culture's code.
            if (ArabicFixer.IsCurrentLanguageArabic)
            {
                if (!ArabicFixer.HasArabicCharacters(text))
                {
                    _languageCode = "en-US";
                }
                else
                {
                    _languageCode = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
                }
            }
            else
            {
                _languageCode = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
            }

            // The name is "audio/" followed directly by the language code and the short code, with
            // no separator, e.g. "audio/en-US" plus the hash.
            AudioClip clip = Resources.Load<AudioClip>("audio/" + _languageCode + shortCode);
            if (clip != null)
            {
                // Background audio is lowered to a quarter while speaking; StopTalking, scheduled
                // for the clip's length, raises it back to 1.
                MasterAudio.MasterVolumeLevel = 0.25f;
                AudioClip clipToUse = clip;
                _source.clip = clipToUse;
                _source.Play();
                loadingIndicator.SetActive(false);
                Invoke("StopTalking", _source.clip.length);
            }
            else
            {
                // Uses the same name with ".ogg" added, under MakerAssets.PATH_AUDIO, decoded as
                // Ogg Vorbis.
                string uri = MakerAssets.PATH_AUDIO + _languageCode + shortCode + ".ogg";
                using (UnityWebRequest www =
                    UnityWebRequestMultimedia.GetAudioClip(uri, AudioType.OGGVORBIS))
                {
                    yield return www.SendWebRequest();

                    // A network error is only logged and an HTTP error plays nothing; in both
                    // cases the check below then requests generation.
                    if (www.isNetworkError)
                    {
                        Debug.LogError(www.error);
                    }
                    else if (!(www.isHttpError))
                    {
                        MasterAudio.MasterVolumeLevel = 0.25f;
                        AudioClip clipNew = DownloadHandlerAudioClip.GetContent(www);
                        _source.clip = clipNew;
                        _source.Play();
                        loadingIndicator.SetActive(false);
                        Invoke("StopTalking", _source.clip.length);
                    }
                }
            }

            // Reached after either branch; the source is idle only when neither a local nor a
            // downloaded clip was found.
            if (!_source.isPlaying && !_fetchingClip) // if the clip does not exist and haven't been fetched, fetch it
            {
                SocialManager.Instance.GetTextToSpeech(ShortCode, text, _languageCode, HandleSocialEvents.Instance.gameObject);
                loadingIndicator.SetActive(true);
                _fetchingClip = true;
                // Any earlier copy of the handler is removed before adding it, so repeated requests
                // keep a single subscription.
                HandleSocialEvents.Instance.audioReceivedEvent -= AudioReceived;
                HandleSocialEvents.Instance.audioReceivedEvent += AudioReceived;
            }
        }

        /// <summary>
        /// Only a reader whose last text hashed to the received code resumes; Read then rebuilds
        /// the text and repeats the lookup.
        /// </summary>
        public void AudioReceived(string shortCode) // Fetched with text to speech
        {
            if (shortCode == ShortCode) // Continue talking if the received audio shortcode matches the current shortcode
            {
                _fetchingClip = false;
                Read();
            }
        }

        /// <summary>
        /// Stores the hash in ShortCode, which AudioReceived and the generation request both read.
        /// </summary>
        string GetShortCode(string s)
        {
            ShortCode = SocialManager.Instance.GetMd5Hash(s);
            return ShortCode;
        }

        /// <summary>
        /// Called by Invoke once a clip's length has passed, or directly when a click stops
        /// playback.
        /// </summary>
        void StopTalking()
        {
            MasterAudio.MasterVolumeLevel = 1;
        }

        /// <summary>
        /// Hides the indicator, stops audio, cancels the pending volume restore and drops the event
        /// subscription.
        /// </summary>
        public void Reset()
        {
            if (loadingIndicator != null)
            {
                loadingIndicator.SetActive(false);
            }
            _fetchingClip = false;
            if (_source)
            {
                _source.Stop();
            }

            CancelInvoke("StopTalking");
            HandleSocialEvents.Instance.audioReceivedEvent -= AudioReceived;
        }

        /// <summary>
        /// Relies on Awake having set loadingIndicator, since Awake runs first on the same object.
        /// </summary>
        void OnEnable()
        {
            loadingIndicator.SetActive(false);
        }

        void OnDisable()
        {
            if (_textToSpeech != null)
            {
                StopCoroutine(_textToSpeech);
                // Disposing the iterator runs its pending finally blocks, so an in-flight
                // download's using block disposes its UnityWebRequest.
                System.IDisposable running = _textToSpeech as System.IDisposable;
                if (running != null)
                {
                    running.Dispose();
                }
            }

            // The volume is restored only while a MasterAudio instance exists.
            if (MasterAudio.Instance != null)
            {
                MasterAudio.MasterVolumeLevel = 1;
            }

            CancelInvoke("StopTalking");
            HandleSocialEvents.Instance.audioReceivedEvent -= AudioReceived;
            _fetchingClip = false;
        }
    }
}
