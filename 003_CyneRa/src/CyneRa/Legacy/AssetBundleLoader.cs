/*
 * Loads hero parts and costume textures from asset bundles and applies their colour data. Start
 * waits on Initialize, which keeps asking AssetBundleManager for the manifest until a request
 * finishes without error. InstantiateGameObjectAsync loads a part prefab and parents it under the
 * given slot. It reads a hex-code text from disk or from the bundle and passes it to
 * ParseHexCodes, which builds base colours and colour presets for HeroPart.UpdateTexture.
 * LoadTextureAsync does the same for a costume texture on an existing renderer. For editor heroes,
 * the loaders remove the part's bundleKey + uid entry from HeroEditor.loadingParts and refresh the
 * undo, redo and clear buttons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using DataModel;
using AssetBundles;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class AssetBundleLoader : MonoBehaviour
    {
        private IEnumerator Start()
        {
            yield return (StartCoroutine(Initialize()));
        }

        protected IEnumerator Initialize()
        {
            // Keeping the loader across scene loads keeps its coroutines, including in-flight part
            // loads, alive.
            DontDestroyOnLoad(gameObject);
            AssetBundleManager.SetSourceAssetBundleDirectoryBase();
            AssetBundleLoadManifestOperation request = AssetBundleManager.Initialize();
            if (request != null)
            {
                yield return (StartCoroutine(request));
            }

            // The loop retries with no delay and no attempt limit, for as long as each new request
            // reports an error.
            while (request != null && request.WasError())
            {
                request = AssetBundleManager.Initialize();
                if (request != null)
                {
                    yield return (StartCoroutine(request));
                }
            }

            yield return (null);
        }

        /// <summary>
        /// The text format starts with a line of comma-separated base hex codes, written without
        /// '#'. After that, each odd-indexed line holds a primary and secondary pair that opens a
        /// preset, and the even-indexed line that follows lists its replacement colours. For
        /// example, "FF0000,00FF00\nAAAAAA,BBBBBB\n111111,222222" gives two base colours and one
        /// preset with primary AAAAAA, secondary BBBBBB and two replacements. Both loaders add a
        /// HeroPart before calling this.
        /// </summary>
        public void ParseHexCodes(string text, GameObject partObject, string bundleKey, bool isEditorHero, Hero heroToUse, DataHeroPartSetup existingPart = null, bool suppressColourButtons = false)
        {
            if (text != string.Empty && partObject != null)
            {
                HeroPart heroPart = partObject.GetComponent<HeroPart>();
                string[] lines = text.Split(new string[2]
                {
            "\r\n",
            "\n"
                }, StringSplitOptions.None);
                // An EXCLUDES marker on the first line aborts the method, and the texture is not
                // updated.
                if (lines[0].Contains("EXCLUDES"))
                {
                    return;
                }

                string[] lineCodes = lines[0].Split(',');
                List<Color> baseColours = new List<Color>();
                string[] baseCodes = lineCodes;
                foreach (string baseCode in baseCodes)
                {
                    Color baseColour = default(Color);
                    // The parse result is ignored, so an unreadable code still adds an entry and
                    // list positions stay aligned with the codes.
                    ColorUtility.TryParseHtmlString("#" + baseCode, out baseColour);
                    baseColours.Add(baseColour);
                }

                List<ColorPreset> presets = new List<ColorPreset>();
                ColorPreset colorPreset = null;
                // Blank and EXCLUDES lines are skipped but still advance j, so pairing follows raw
                // line position rather than the count of lines actually used.
                for (int j = 1; j < lines.Length; j++)
                {
                    if (!(lines[j] == ""))
                    {
                        if (lines[j].Contains("EXCLUDES"))
                        {
                            continue;
                        }

                        lineCodes = lines[j].Split(',');
                        // An odd line must hold at least two codes, because lineCodes[1] is read.
                        if (j % 2 == 1)
                        {
                            colorPreset = new ColorPreset();
                            Color primary = default(Color);
                            ColorUtility.TryParseHtmlString("#" + lineCodes[0], out primary);
                            colorPreset.primary = primary;
                            Color secondary = default(Color);
                            ColorUtility.TryParseHtmlString("#" + lineCodes[1], out secondary);
                            colorPreset.secondary = secondary;
                            continue;
                        }

                        // An even line relies on the preset opened by an earlier odd line, and the
                        // number of replacements equals the number of codes on this line.
                        colorPreset.replacements = new Color[lineCodes.Length];
                        for (int k = 0; k < lineCodes.Length; k++)
                        {
                            string replacementCode = lineCodes[k];
                            Color replacement = default(Color);
                            ColorUtility.TryParseHtmlString("#" + replacementCode, out replacement);
                            colorPreset.replacements[k] = replacement;
                        }

                        presets.Add(colorPreset);
                    }
                }

                heroPart.UpdateTexture(baseColours, presets, bundleKey, isEditorHero, heroToUse, existingPart, suppressColourButtons);
            }
        }

        /// <summary>
        /// The bundle name is bundleKey + "_" + assetName and the prefab inside it is named
        /// assetName. Every exit path calls heroToUse.PartLoaded(uid).
        /// </summary>
        public IEnumerator InstantiateGameObjectAsync(string bundleKey, string assetName, string uid, Transform parentTransform, int slotIndex, Hero heroToUse, DataHeroPartSetup existingPart = null, bool editorHero = true, bool suppressColourButtons = false)
        {
            AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync(bundleKey + "_" + assetName, assetName, typeof(GameObject));
            // A load that cannot start ends here, after clearing the loading key and reporting
            // the part.
            if (request == null)
            {
                if (editorHero)
                {
                    HeroEditor.Instance.loadingParts.Remove(bundleKey + uid);
                    HeroEditor.Instance.RefreshUndoRedoClearButtons();
                }

                heroToUse.PartLoaded(uid);
                yield break;
            }
            yield return (StartCoroutine(request));
            GameObject asset = request.GetAsset<GameObject>();
            if (asset != null)
            {
                GameObject partObject = UnityEngine.Object.Instantiate(asset);
                // The part is placed at the parent's origin while keeping the prefab's own local
                // scale and rotation.
                partObject.transform.parent = parentTransform;
                partObject.transform.localPosition = Vector3.zero;
                partObject.transform.localScale = asset.transform.localScale;
                partObject.transform.localRotation = asset.transform.localRotation;
                partObject.name = uid;
                HeroPart heroPart = partObject.GetComponent<HeroPart>();
                if (heroPart == null)
                {
                    heroPart = partObject.AddComponent<HeroPart>();
                }

                heroPart.meshUid = uid;
                if (editorHero)
                {
                    if (existingPart == null)
                    {
                        // The slot index is shifted by 100 to form the MeshType, so slot 3 becomes
                        // value 103. Parts restored from existingPart are not added a second time.
                        HeroEditor.Instance.AddToDataModel((MeshType)(100 + slotIndex), uid);
                    }

                    HeroEditor.Instance.displayedParts[slotIndex] = partObject;
                }

                string hexText = string.Empty;
                // A file under PATH_HEX_CODES takes precedence over the "_hex_codes" text asset in
                // the bundle.
                if (new FileInfo(MakerAssets.PATH_HEX_CODES + bundleKey + "_" + assetName + "_hex_codes").Exists)
                {
                    hexText = File.ReadAllText(MakerAssets.PATH_HEX_CODES + bundleKey + "_" + assetName + "_hex_codes");
                }
                else
                {
                    request = AssetBundleManager.LoadAssetAsync(bundleKey + "_" + assetName, assetName + "_hex_codes", typeof(TextAsset));
                    if (request != null)
                    {
                        yield return (StartCoroutine(request));
                        TextAsset hexAsset = request.GetAsset<TextAsset>();
                        if (hexAsset)
                        {
                            hexText = hexAsset.text;
                        }
                    }
                }

                // The hex-code load may have yielded, so the part or its parent could have been
                // destroyed in the meantime. Unity's null check catches destroyed objects, and the
                // load is then cleaned up and ended.
                if (partObject == null || parentTransform == null)
                {
                    if (editorHero)
                    {
                        HeroEditor.Instance.loadingParts.Remove(bundleKey + uid);
                        HeroEditor.Instance.RefreshUndoRedoClearButtons();
                    }

                    heroToUse.PartLoaded(uid);
                    yield break;
                }

                if (hexText != string.Empty)
                {
                    ParseHexCodes(hexText, partObject, bundleKey, editorHero, heroToUse, existingPart, suppressColourButtons);
                    if (existingPart == null)
                    {
                        HeroEditor.Instance.SetSelectedParentsActiveState(HeroEditor.Instance.SelectedPartHasOneColour());
                    }
                }
                else
                {
                    // Because & binds tighter than &&, this reads as not hair and (not beard and
                    // editorHero), which is true only for editor parts other than hair or beard.
                    // heroColorPresets is indexed 0 to 9 in pairs.
                    if (bundleKey != "hair" && bundleKey != "beard" & editorHero)
                    {
                        for (int i = 0; i < 5; i++)
                        {
                            // A part without colour data gets all five preset pairs set to grey,
                            // and their parent buttons are tinted and disabled.
                            ReferenceManagerStart.Instance.heroColorPresets[i * 2].color = new Color(0.914f, 0.914f, 0.914f);
                            ReferenceManagerStart.Instance.heroColorPresets[i * 2 + 1].color = new Color(0.914f, 0.914f, 0.914f);
                            if (ReferenceManagerStart.Instance.heroColorPresets[i * 2].transform.parent.parent.gameObject.GetComponent<UISprite>() != null)
                            {
                                ReferenceManagerStart.Instance.heroColorPresets[i * 2].transform.parent.parent.gameObject.GetComponent<UISprite>().color = new Color(0.7411765f, 0.8666667f, 0.8627451f);
                            }

                            if (ReferenceManagerStart.Instance.heroColorPresets[i * 2].transform.parent.parent.gameObject.GetComponent<UIButton>() != null)
                            {
                                ReferenceManagerStart.Instance.heroColorPresets[i * 2].transform.parent.parent.gameObject.GetComponent<UIButton>().enabled = false;
                            }

                            if (ReferenceManagerStart.Instance.heroColorPresets[i * 2].transform.parent.parent.gameObject.GetComponent<UIButtonScale>() != null)
                            {
                                ReferenceManagerStart.Instance.heroColorPresets[i * 2].transform.parent.parent.gameObject.GetComponent<UIButtonScale>().enabled = false;
                            }
                        }
                    }

                    if (!editorHero)
                    {
                        NGUITools.SetLayer(partObject, LayerMask.NameToLayer("Hero"));
                    }
                    else if (ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled)
                    {
                        NGUITools.SetLayer(partObject, LayerMask.NameToLayer("Shapes"));
                    }
                }

                // For slot index 11, while a sync shows the multi-hero panel, particle start size
                // and speed are divided by 40. A start size of 2, for example, becomes 0.05.
                if (slotIndex + 100 == 111 && SocialManager.Instance.syncInProgress && PopupManager.Instance.currentSyncUserPopup != null && PopupManager.Instance.currentSyncUserPopup.multiHeroPanel.activeSelf)
                {
                    ParticleSystem[] particleSystems = partObject.GetComponentsInChildren<ParticleSystem>();
                    if (particleSystems != null && particleSystems.Length != 0)
                    {
                        ParticleSystem[] shrinkingSystems = particleSystems;
                        foreach (ParticleSystem particles in shrinkingSystems)
                        {
                            ParticleSystem.MainModule main = particles.main;
                            ParticleSystem.MinMaxCurve startSize = main.startSize;
                            startSize.constantMin = startSize.constantMin / 40f;
                            startSize.constantMax = startSize.constantMax / 40f;
                            main.startSize = startSize;
                            ParticleSystem.VelocityOverLifetimeModule velocityOverLifetime = particles.velocityOverLifetime;
                            if (velocityOverLifetime.enabled)
                            {
                                velocityOverLifetime.speedModifierMultiplier = velocityOverLifetime.speedModifierMultiplier / 40f;
                            }
                        }
                    }
                }

                if (parentTransform == null)
                {
                    yield break;
                }

                // The slot's children are set to the parent's layer, overriding any layer given to
                // the part above.
                NGUITools.SetChildLayer(parentTransform, parentTransform.gameObject.layer);
                HeroEditor.Instance.UpdateClickabilityOnPart(parentTransform, state: true);
            }

            // This cleanup also runs when the bundle returned no prefab.
            if (editorHero)
            {
                HeroEditor.Instance.loadingParts.Remove(bundleKey + uid);
                HeroEditor.Instance.RefreshUndoRedoClearButtons();
            }

            heroToUse.PartLoaded(uid);
        }

        /// <summary>
        /// The texture asset is named assetName + "_tex". Unlike the prefab loader, this method
        /// never calls heroToUse.PartLoaded, and it reads hex codes only from the bundle.
        /// </summary>
        public IEnumerator LoadTextureAsync(string bundleKey, string assetName, string uid, Renderer rend, Hero heroToUse, DataHeroPartSetup existingPart = null, bool editorHero = true)
        {
            AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync(bundleKey + "_" + assetName, assetName + "_tex", typeof(Texture));
            if (request == null)
            {
                if (editorHero)
                {
                    HeroEditor.Instance.loadingParts.Remove(bundleKey + uid);
                    HeroEditor.Instance.RefreshUndoRedoClearButtons();
                }

                yield break;
            }
            yield return (StartCoroutine(request));
            Texture tex = request.GetAsset<Texture>();
            if (tex != null && rend != null)
            {
                HeroPart heroPart = rend.gameObject.GetComponent<HeroPart>();
                if (heroPart == null)
                {
                    heroPart = rend.gameObject.AddComponent<HeroPart>();
                }

                // The mesh uid comes from HeroEditor's Costume lookup by asset name, not from the
                // uid argument.
                heroPart.meshUid = HeroEditor.Instance.GetPartMeshUID(MeshType.Costume, assetName);
                request = AssetBundleManager.LoadAssetAsync(bundleKey + "_" + assetName, assetName + "_hex_codes", typeof(TextAsset));

                TextAsset asset = null;
                if (request != null)
                {
                    yield return (StartCoroutine(request));
                    asset = request.GetAsset<TextAsset>();
                }

                if (existingPart == null & editorHero)
                {
                    HeroEditor.Instance.AddToDataModel(MeshType.Costume, uid);
                }
                // Renderer.material gives this renderer its own material instance, so the texture
                // does not change other renderers sharing the material.
                rend.material.mainTexture = tex;

                rend.gameObject.name = uid;
                // A missing hex asset passes an empty string, which makes ParseHexCodes return
                // without updating the texture.
                ParseHexCodes(asset != null ? asset.text : string.Empty, rend.gameObject, bundleKey, editorHero, heroToUse, existingPart);
            }

            if (editorHero)
            {
                HeroEditor.Instance.loadingParts.Remove(bundleKey + uid);
                HeroEditor.Instance.RefreshUndoRedoClearButtons();
                // HeroEditor is told whether a texture was actually applied.
                HeroEditor.Instance.OnCostumeLoaded(tex != null && rend != null);
            }

            if (existingPart == null & editorHero)
            {
                HeroEditor.Instance.SetSelectedParentsActiveState(HeroEditor.Instance.SelectedPartHasOneColour());
            }
        }
    }
}
