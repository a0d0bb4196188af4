/*
 * Recolours one avatar part's material. From a list of key colours it builds colour-replacement
 * and hue/saturation/lightness adjustments, then renders them from the part's original texture
 * into a separate texture with the TextureAdjustments library. ParseHexCodes turns a text of hex
 * colour lines into key colours and presets and passes them to UpdateTexture. UpdateTexture picks
 * a target colour per key from a stored part setup, the avatar's skin or hair colour, the first
 * preset, or white. It stores the adjustments in fields that UpdateColours applies, so
 * UpdateColours can rerun whenever those fields change. A private HSL struct supplies the
 * colour-space maths for the hue shifts.
 */
using DataModel;
using CyneRa.Legacy;
using System.Collections.Generic;
using UnityEngine;
using VacuumShaders.TextureAdjustments;

namespace CyneRa.Common.ColorPresets
{
    public class AvatarPart : MonoBehaviour
    {
        /// <summary>
        /// Hue is in degrees within 0 to below 360; saturation, lightness and alpha are fractions
        /// from 0 to 1.
        /// </summary>
        private struct HSLColor
        {
            public float h;
            public float s;
            public float l;
            public float a;

            public HSLColor(float h, float s, float l, float a)
            {
                this.h = h;
                this.s = s;
                this.l = l;
                this.a = a;
            }

            public HSLColor(float h, float s, float l)
            {
                this.h = h;
                this.s = s;
                this.l = l;
                a = 1f;
            }

            public HSLColor(Color c)
            {
                HSLColor hslColor = FromRGBA(c);
                h = hslColor.h;
                s = hslColor.s;
                l = hslColor.l;
                a = hslColor.a;
            }

            /// <summary>
            /// Lightness is the midpoint of the largest and smallest channel. Example: (1, 0.5, 0)
            /// has min 0 and max 1, so l 0.5 and delta 1. Since l &lt;= 0.5, s = 1/1 = 1. Red is
            /// max, so hue = (0.5 - 0)/1 = 0.5, times 60 = 30 degrees.
            /// </summary>
            public static HSLColor FromRGBA(Color c)
            {
                float hue;
                float saturation;
                float l;
                float a = c.a;
                float min = Mathf.Min(Mathf.Min(c.r, c.g), c.b);
                float max = Mathf.Max(Mathf.Max(c.r, c.g), c.b);
                l = (min + max) / 2f;
                if (min == max)
                {
                    saturation = 0f;
                    hue = 0f;
                }
                else
                {
                    float delta = max - min;
                    // The saturation denominator changes at half lightness so that s stays within
                    // 0 to 1 for both dark and light colours.
                    saturation = ((!(l <= 0.5f)) ? (delta / (2f - (max + min))) : (delta / (max + min)));
                    hue = 0f;
                    if (c.r == max)
                    {
                        hue = (c.g - c.b) / delta;
                    }
                    else if (c.g == max)
                    {
                        hue = 2f + (c.b - c.r) / delta;
                    }
                    else if (c.b == max)
                    {
                        hue = 4f + (c.r - c.g) / delta;
                    }

                    // Repeat wraps negative results into range: (1, 0, 0.5) gives (0 - 0.5)/0.5 =
                    // -1, times 60 = -60, stored as 300.
                    hue = Mathf.Repeat(hue * 60f, 360f);
                }

                return new HSLColor(hue, saturation, l, a);
            }

            public Color ToRGBA()
            {
                float r;
                float g;
                float b;
                float alpha = a;
                // n2 becomes the largest output channel and n1 the smallest. For l 0.5 and s 1, n2
                // = 0.5 * 2 = 1 and n1 = 0.
                float n2 = ((!(l <= 0.5f)) ? (l + s - l * s) : (l * (1f + s)));
                float n1 = 2f * l - n2;
                if (s == 0f)
                {
                    float grey = l;
                    b = grey;
                    g = grey;
                    r = grey;
                }
                else
                {
                    r = Value(n1, n2, h + 120f);
                    g = Value(n1, n2, h);
                    b = Value(n1, n2, h - 120f);
                }

                return new Color(r, g, b, alpha);
            }

            /// <summary>
            /// Piecewise ramp: rises from n1 to n2 over the first 60 degrees, holds n2 until 180,
            /// falls back to n1 by 240, then stays at n1. For h 30 and n1 0, n2 1, red uses 150 and
            /// gets 1; green uses 30 and gets 0.5; blue uses -90, wrapped to 270, and gets 0. The
            /// result is (1, 0.5, 0).
            /// </summary>
            private static float Value(float n1, float n2, float hue)
            {
                hue = Mathf.Repeat(hue, 360f);
                if (hue < 60f)
                {
                    return n1 + (n2 - n1) * hue / 60f;
                }

                if (hue < 180f)
                {
                    return n2;
                }

                if (hue < 240f)
                {
                    return n1 + (n2 - n1) * (240f - hue) / 60f;
                }

                return n1;
            }

            /// <summary>
            /// These helpers overwrite the struct's own fields before converting, so on a stored
            /// variable the change carries into later calls. This one forces full saturation at mid
            /// lightness.
            /// </summary>
            public Color VividColor()
            {
                l = 0.5f;
                s = 1f;
                return ToRGBA();
            }

            public Color ColorWithHue(float hue)
            {
                h = hue;
                return ToRGBA();
            }

            /// <summary>
            /// The offset is clamped into 0 to 1: lightness 0.8 plus 0.3 gives 1, not 1.1.
            /// </summary>
            public Color ColorWithLightnessOffset(float lightness)
            {
                l += lightness;
                if (l > 1f)
                {
                    l = 1f;
                }
                else if (l < 0f)
                {
                    l = 0f;
                }

                return ToRGBA();
            }

            public static implicit operator HSLColor(Color src)
            {
                return FromRGBA(src);
            }

            public static implicit operator Color(HSLColor src)
            {
                return src.ToRGBA();
            }
        }

        private string _meshUid;

        /// <summary>
        /// Only the first preset's replacements are read when targets are picked.
        /// </summary>
        private List<ColorPreset> _presets = new List<ColorPreset>();

        /// <summary>
        /// Filled by UpdateTexture; UpdateColours reads the lengths of this array and the next, so
        /// UpdateTexture must run first.
        /// </summary>
        private Adjust_ColorReplace[] _crep;

        private Adjust_HueSaturateLightness[] _hue;

        private List<Color> _colours;

        private Material _activeMaterial;

        /// <summary>
        /// The unadjusted source texture read from the material. Every render starts from it, and
        /// the result goes into _adjustedTexture, which is then put on the material.
        /// </summary>
        private Texture _originalTexture;
        private Texture2D _adjustedTexture;

        public void SetMeshUID(string meshUID)
        {
            _meshUid = meshUID;
        }

        public string GetMeshUID()
        {
            return _meshUid;
        }

        /// <summary>
        /// Joins the colour replacements and then the hue adjustments into one array for RenderAll.
        /// If there is no material or no adjustment, it returns and leaves the material unchanged.
        /// </summary>
        public void UpdateColours()
        {
            if (!(_activeMaterial != null) || _crep.Length + _hue.Length <= 0)
            {
                return;
            }

            AdjustmentBase[] adjustments = new AdjustmentBase[_crep.Length + _hue.Length];
            for (int i = 0; i < _crep.Length; i++)
            {
                // Targets with channels under 0.016 are nudged to 0.02 in one channel. For
                // example, (0.5, 0, 0) becomes (0.5, 0, 0.02), and (0, 0, 0.5) becomes (0, 0.02,
                // 0.5). A channel at exactly 0.016 matches none of these strict tests.
                if (_crep[i].targetColor.r > 0.016f && _crep[i].targetColor.g < 0.016f && _crep[i].targetColor.b < 0.016f)
                {
                    _crep[i].targetColor.b = 0.02f;
                }
                else if (_crep[i].targetColor.r < 0.016f && _crep[i].targetColor.g > 0.016f && _crep[i].targetColor.b < 0.016f)
                {
                    _crep[i].targetColor.b = 0.02f;
                }
                else if (_crep[i].targetColor.r < 0.016f && _crep[i].targetColor.g < 0.016f)
                {
                    _crep[i].targetColor.g = 0.02f;
                }

                adjustments[i] = _crep[i];
                // Without a source texture the tint is set to each replacement target in turn, so
                // the last one remains as the material colour.
                if (_originalTexture == null)
                {
                    _activeMaterial.color = _crep[i].targetColor;
                }
            }

            for (int j = 0; j < _hue.Length; j++)
            {
                adjustments[j + _crep.Length] = _hue[j];
            }

            // Rendering from the stored original each time keeps repeated calls from stacking
            // adjustments on already adjusted pixels.
            TextureAdjustments.RenderAll(_originalTexture, ref _adjustedTexture, adjustments);
            _activeMaterial.mainTexture = _adjustedTexture;
        }

        public void UpdateTexture(List<Color> coloursData, List<ColorPreset> presetData, AvatarColor avatarColor, DataHeroPartSetup existingPart = null)
        {
            List<Adjust_ColorReplace> replaceAdjustments = new List<Adjust_ColorReplace>();
            List<Adjust_HueSaturateLightness> hueAdjustments = new List<Adjust_HueSaturateLightness>();
            // Falls back to a renderer on a child object when this object has none.
            Renderer renderer = GetComponent<Renderer>();
            if (renderer == null)
            {
                renderer = GetComponentInChildren<Renderer>();
            }

            // Renderer.material gives this renderer its own material instance, so the recolouring
            // does not reach other renderers sharing the material.
            _activeMaterial = renderer.material;
            // The original is recaptured only when no adjusted texture exists yet or the material
            // now shows a different texture. Otherwise the earlier original is kept, so the
            // adjusted output is never treated as the source.
            if (_adjustedTexture == null || _activeMaterial.mainTexture != _adjustedTexture)
            {
                _originalTexture = _activeMaterial.mainTexture;
            }
            if (_originalTexture == null)
            {
                _adjustedTexture = null;
            }

            // Resets the tint so a colour left from an earlier call does not multiply the new
            // texture.
            _activeMaterial.color = Color.white;
            _presets = presetData;
            _colours = coloursData;
            if (_colours.Count > 0)
            {
                // Walks keys from last to first, so the adjustment arrays hold them in reverse
                // order. The same index still selects the preset replacement, so a key and its
                // replacement must share a position in their lines.
                for (int index = _colours.Count - 1; index >= 0; index--)
                {
                    // Keys with red or green above 0.016 get a hue shift. The rest, with near-zero
                    // red and green, get a direct colour replacement.
                    if (_colours[index].r > 0.016f || _colours[index].g > 0.016f)
                    {
                        Adjust_HueSaturateLightness hueAdjustment = new Adjust_HueSaturateLightness(true)
                        {
                            selectionType = Adjust_HueSaturateLightness.SELECTION_TYPE.COLOR_MATCH,
                            keyColor = _colours[index],
                            threshold = 0.001f
                        };
                        Color targetColor = Color.white;
                        HSLColor sourceHsl = HSLColor.FromRGBA(_colours[index]);
                        if (existingPart != null && existingPart.colorReplacements != null)
                        {
                            foreach (DataColorReplacement colorReplacement in existingPart.colorReplacements)
                            {
                                // A stored replacement applies only on exact equality with the
                                // key, after its serializable colour is converted through Color32.
                                // With no match the target stays white.
                                if (_colours[index] == (Color)DataModelShape.SerializableColorToColor32(colorReplacement.colorToReplace))
                                {
                                    targetColor = DataModelShape.SerializableColorToColor32(colorReplacement.targetColor);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            targetColor = ((_presets.Count > 0) ? _presets[0].replacements[index] : Color.white);
                        }

                        HSLColor targetHsl = HSLColor.FromRGBA(targetColor);
                        // The shift is target minus source in HSL, with saturation and lightness
                        // scaled by 100. Example: key red (0, 1, 0.5) to target blue (240, 1, 0.5)
                        // gives hue 240, saturation 0, lightness 0.
                        hueAdjustment.hue = targetHsl.h - sourceHsl.h;
                        hueAdjustment.saturation = 100f * (targetHsl.s - sourceHsl.s);
                        hueAdjustment.lightness = 100f * (targetHsl.l - sourceHsl.l);
                        hueAdjustments.Add(hueAdjustment);
                    }
                    else
                    {
                        Adjust_ColorReplace colorReplace = new Adjust_ColorReplace(true)
                        {
                            threshold = 0.024f,
                            keyColor = _colours[index]
                        };
                        // With an existing setup, the skin, hair and preset rules are skipped. An
                        // unmatched key keeps the target the adjustment was constructed with.
                        if (existingPart != null && existingPart.colorReplacements != null)
                        {
                            foreach (DataColorReplacement colorReplacement2 in existingPart.colorReplacements)
                            {
                                if (_colours[index] == (Color)DataModelShape.SerializableColorToColor32(colorReplacement2.colorToReplace))
                                {
                                    colorReplace.targetColor = DataModelShape.SerializableColorToColor32(colorReplacement2.targetColor);
                                    break;
                                }
                            }
                        }
                        else if (_colours[index].b > 0.958f)
                        {
                            colorReplace.targetColor = avatarColor.GetSkinColor();
                        }
                        else if (_colours[index].b > 0.914f)
                        {
                            colorReplace.targetColor = avatarColor.GetHairColor();
                        }
                        else
                        {
                            colorReplace.targetColor = ((_presets.Count > 0) ? _presets[0].replacements[index] : Color.white);
                        }

                        replaceAdjustments.Add(colorReplace);
                    }
                }
            }

            _crep = replaceAdjustments.ToArray();
            _hue = hueAdjustments.ToArray();
            UpdateColours();
        }

        /// <summary>
        /// Expects a first line of comma-separated hex key colours without '#'. Pairs of lines
        /// follow: a line at an odd index gives primary and secondary, and the next line gives that
        /// preset's replacements. An empty text or null part object does nothing.
        /// </summary>
        public void ParseHexCodes(string text, GameObject partObject, AvatarColor avatarColor)
        {
            if (!(text == string.Empty) && !(partObject == null))
            {
                // Splitting on both separators accepts either line-ending style.
                string[] lines = text.Split(new string[2] { "\r\n", "\n" }, System.StringSplitOptions.None);
                // A first line containing EXCLUDES leaves the part without any recolouring.
                if (lines[0].Contains("EXCLUDES"))
                {
                    return;
                }

                string[] hexCodes = lines[0].Split(',');
                List<Color> colours = new List<Color>();
                foreach (string hexCode in hexCodes)
                {
                    Color colour = default;
                    // Each entry is added whether or not it parses, so its position still matches
                    // the replacement at the same index.
                    ColorUtility.TryParseHtmlString("#" + hexCode, out colour);
                    colours.Add(colour);
                }

                List<ColorPreset> presets = new List<ColorPreset>();
                ColorPreset colorPreset = null;
                for (int i = 1; i < lines.Length; i++)
                {
                    if (!(lines[i] == ""))
                    {
                        if (lines[i].Contains("EXCLUDES"))
                        {
                            continue;
                        }

                        hexCodes = lines[i].Split(',');
                        // Blank and EXCLUDES lines are skipped but still advance i, so they shift
                        // the odd/even pairing. Example: "FF0000,00FF00" followed by
                        // "0000FF,FFFFFF" makes one preset with primary red, secondary green, and
                        // replacements blue and white.
                        if (i % 2 == 1)
                        {
                            colorPreset = new ColorPreset();
                            Color primary = default;
                            ColorUtility.TryParseHtmlString("#" + hexCodes[0], out primary);
                            colorPreset.primary = primary;
                            Color secondary = default;
                            ColorUtility.TryParseHtmlString("#" + hexCodes[1], out secondary);
                            colorPreset.secondary = secondary;
                            continue;
                        }

                        colorPreset.replacements = new Color[hexCodes.Length];
                        for (int k = 0; k < hexCodes.Length; k++)
                        {
                            string hexCode = hexCodes[k];
                            Color replacement = default;
                            ColorUtility.TryParseHtmlString("#" + hexCode, out replacement);
                            colorPreset.replacements[k] = replacement;
                        }

                        presets.Add(colorPreset);
                    }
                }

                // No existing part setup is passed, so targets come from the skin and hair rules
                // or the first preset.
                UpdateTexture(colours, presets, avatarColor);
            }
        }
    }
}
