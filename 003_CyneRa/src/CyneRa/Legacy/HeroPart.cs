/*
 * Recolours a hero part's texture by turning its list of key colours into colour adjustments.
 * UpdateTexture reads the renderer's material and sorts each key colour into one of two kinds: a
 * hue/saturation/lightness shift when red or green is above 0.016, or a straight colour
 * replacement otherwise. It picks targets from saved part data, skin or hair colours or the first
 * preset, then calls UpdateColours to render the original texture into an adjusted copy.
 * SetColourPreset and SetColourSkinHair later edit the same arrays in place and re-render. They
 * rely on the colours list keeping the order it had when UpdateTexture built them. HSLColor
 * supplies the RGB/HSL conversion that turns target colours into shifts.
 */
using System.Collections.Generic;
using VacuumShaders.TextureAdjustments;
using DataModel;
using UnityEngine;
using VacuumShaders.TextureAdjustments;

namespace CyneRa.Legacy
{
    public class HeroPart : MonoBehaviour
    {
        public string meshUid;

        /// <summary>
        /// Replaced wholesale by UpdateTexture; each preset's replacements list is indexed by
        /// position in colours, so it must be at least as long as colours.
        /// </summary>
        public List<ColorPreset> presets = new List<ColorPreset>();
        /// <summary>
        /// Replacements for key colours whose red and green are both at or below 0.016, stored in
        /// reverse order of colours, so crep[0] belongs to the last such entry.
        /// </summary>
        public Adjust_ColorReplace[] crep;
        /// <summary>
        /// Shifts for the remaining key colours, also in reverse colour order and parallel to
        /// hueTargets.
        /// </summary>
        public Adjust_HueSaturateLightness[] hue;
        /// <summary>
        /// The absolute target colour for each hue entry; the shift itself only stores differences,
        /// so GetColorReplacements reads the targets from here.
        /// </summary>
        public Color[] hueTargets;
        public List<Color> colours; //list of all the replaceable colours

        /// <summary>
        /// Set by UpdateTexture; UpdateColours does nothing until it is.
        /// </summary>
        private Material _activeMaterial;
        /// <summary>
        /// Null when the material has no main texture, in which case UpdateColours sets the
        /// material colour directly instead.
        /// </summary>
        private Texture _originalTexture; //what we'll start with and base all the others off
        /// <summary>
        /// Passed by ref to RenderAll and cleared when there is no source texture.
        /// </summary>
        private Texture2D _adjustedTexture; //what gets set on the material and is updated to reflect changes
        #region Colours

        /// <summary>
        /// Combines every replacement and then every hue shift into one adjustment array,
        /// replacements first. It renders the untouched original through them, so repeated calls
        /// never compound earlier results. Needs UpdateTexture to have filled crep and hue; with
        /// both arrays empty the material is left as it is.
        /// </summary>
        public void UpdateColours(bool writeToDataModel)
        {
            if (_activeMaterial != null && crep.Length + hue.Length > 0)
            {
                AdjustmentBase[] adj = new AdjustmentBase[crep.Length + hue.Length];
                for (int i = 0; i < crep.Length; i++)
                {
                    // Edits targetColor in place before use. A target with red above 0.016 and
                    // green and blue below it gets blue 0.02, and the same with green instead of
                    // red also gets blue 0.02. One with red and green both below it gets green
                    // 0.02. Example: (1, 0, 0) becomes (1, 0, 0.02).
                    if (crep[i].targetColor.r > 0.016f && crep[i].targetColor.g < 0.016f && crep[i].targetColor.b < 0.016f)
                    {
                        crep[i].targetColor.b = 0.02f;
                    }
                    else if (crep[i].targetColor.r < 0.016f && crep[i].targetColor.g > 0.016f && crep[i].targetColor.b < 0.016f)
                    {
                        crep[i].targetColor.b = 0.02f;
                    }
                    else if (crep[i].targetColor.r < 0.016f && crep[i].targetColor.g < 0.016f)
                    {
                        crep[i].targetColor.g = 0.02f;
                    }

                    adj[i] = crep[i];

                    // if there's no texture then the colour won't get updated in updateTextures, so do it ourselves
                    if (_originalTexture == null)
                    {
                        // With several replacements each one overwrites the colour, so the last
                        // entry in crep decides it.
                        _activeMaterial.color = crep[i].targetColor;
                    }
                }

                for (int i = 0; i < hue.Length; i++)
                {
                    adj[i + crep.Length] = hue[i];
                }

                // render from originalTexture to the texture that's active
                TextureAdjustments.RenderAll(_originalTexture, ref _adjustedTexture, adj);
                _activeMaterial.mainTexture = _adjustedTexture;

                if (writeToDataModel)
                {
                    // UpdateTexture passes false, while SetColourPreset and SetColourSkinHair pass
                    // true, so only those edits are sent through HeroEditor.
                    HeroEditor.Instance.UpdateColoursOnDataModelPart(this);
                }
            }
        }

        /// <summary>
        /// Maps each key colour to its final target. Replacements use targetColor directly, and hue
        /// entries use hueTargets because their shift holds only differences. Dictionary.Add throws
        /// if the same key colour appears twice across both arrays. hue must have at least as many
        /// entries as hueTargets, which UpdateTexture keeps equal.
        /// </summary>
        public Dictionary<Color, Color> GetColorReplacements()
        {
            var result = new Dictionary<Color, Color>();

            foreach (var r in crep) 
            {
                result.Add(r.keyColor, r.targetColor);
            }

            for (var i = 0; i < hueTargets.Length; i++)
            {
                result.Add(hue[i].keyColor, hueTargets[i]);
            }

            return result;
        }

        /// <summary>
        /// Rebuilds all adjustments from scratch for a newly loaded part and renders them. When
        /// existingPart has replacements, a target comes from the entry whose colorToReplace equals
        /// the key colour; an unmatched hue colour gets white. Hue colours skip existingPart in
        /// image-maker mode and use the first preset instead. Without existingPart data,
        /// replacement colours use skin for blue above 0.958, hair for blue above 0.914, else
        /// presets[0], else white.
        /// </summary>
        public void UpdateTexture(List<Color> coloursData, List<ColorPreset> presetData, string bundleKey, bool isEditorHero, Hero heroToUse, DataHeroPartSetup existingPart = null, bool suppressColourButtons = false)
        {
            List<Adjust_ColorReplace> creps = new List<Adjust_ColorReplace>();
            List<Adjust_HueSaturateLightness> hues = new List<Adjust_HueSaturateLightness>();
            List<Color> hueTargs = new List<Color>(); //used for colour presets

            Renderer renderer = GetComponent<Renderer>();
            if (renderer == null)
            {
                renderer = GetComponentInChildren<Renderer>();
            }
            // With no renderer on the object or its children, renderer is null here and this line
            // throws.
            _activeMaterial = renderer.material;
            _originalTexture = _activeMaterial.mainTexture;
            if (_originalTexture == null)
            {
                _adjustedTexture = null;
            }
            // Resets the tint so a colour left by an earlier part, or by UpdateColours' no-texture
            // path, does not carry over.
            _activeMaterial.color = Color.white;

            presets = presetData;
            colours = coloursData;
            // && binds tighter than ||, so buttons are shown for every key except hair and beard,
            // and always for an object named medusa.
            if (bundleKey != "hair" && bundleKey != "beard" || gameObject.name == "medusa")
            {
                ShowPartPresetButtons();
            }

            if (colours.Count > 0)
            {
                // Iterates from the last colour to the first, which fixes the reverse order crep
                // and hue are built in; SetColourPreset and SetColourSkinHair walk the same way to
                // match indices.
                for (int i = colours.Count - 1; i >= 0; i--)
                {
                    if (colours[i].r > 0.016f || colours[i].g > 0.016f) //if it's red or green then use hue saturation
                    {
                        Adjust_HueSaturateLightness hue = new Adjust_HueSaturateLightness(true);
                        hue.selectionType = Adjust_HueSaturateLightness.SELECTION_TYPE.ColorCustom;
                        hue.keyColor = colours[i];
                        hue.threshold = 0.001f;

                        Color col = Color.white;
                        HSLColor cb = HSLColor.FromRGBA(colours[i]);
                        
                        if (existingPart != null && existingPart.colorReplacements != null && !SocialManager.Instance.isImageMaker)
                        {
                            foreach (DataModel.DataColorReplacement r in existingPart.colorReplacements)
                            {
                                if (colours[i] == DataModelShape.SerializableColorToColor32(r.colorToReplace))
                                {
                                    col = DataModelShape.SerializableColorToColor32(r.targetColor);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // replacements is indexed by the colour's own position in colours, not
                            // by how many hue entries came before it.
                            col = presets.Count > 0 ? presets[0].replacements[i] : Color.white;
                        }
                        hueTargs.Add(col);

                        HSLColor ca = HSLColor.FromRGBA(col);

                        // Stores the shift from key to target. Key (1, 0, 0) has h 0, s 1, l 0.5,
                        // and target (0.2, 0.6, 0.2) has h 120, s 0.5, l 0.4. That gives hue 120,
                        // saturation -50 and lightness -10.
                        hue.hue = (ca.h - cb.h);
                        hue.saturation = 100 * (ca.s - cb.s);
                        hue.lightness = 100 * (ca.l - cb.l);

                        hues.Add(hue);
                    }
                    else
                    {
                        Adjust_ColorReplace crep = new Adjust_ColorReplace(true);
                        crep.threshold = 0.024f;
                        crep.keyColor = colours[i];
                        if (existingPart != null && existingPart.colorReplacements != null)
                        {
                            foreach (DataModel.DataColorReplacement r in existingPart.colorReplacements)
                            {
                                if (colours[i] == DataModelShape.SerializableColorToColor32(r.colorToReplace))
                                {
                                    crep.targetColor = DataModelShape.SerializableColorToColor32(r.targetColor);
                                    break;
                                }
                            }
                        }
                        else if (colours[i].b > 0.958f)
                        {
                            crep.targetColor = heroToUse.skinColour;
                        }
                        else if (colours[i].b > 0.914f)
                        {
                            crep.targetColor = heroToUse.hairColour;
                        }
                        else
                        {
                            crep.targetColor = presets.Count > 0 ? presets[0].replacements[i] : Color.white;
                        }

                        creps.Add(crep);
                    }    
                }
            }

            // Assigned only after the loop, so UpdateColours below sees the complete new set.
            crep = creps.ToArray();
            hue = hues.ToArray();
            hueTargets = hueTargs.ToArray();

            UpdateColours(false);
            
            // Moves the part onto the Shapes layer, the layer HighlightManager raycasts against.
            if (ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled && isEditorHero)
            {
                NGUITools.SetLayer(gameObject, LayerMask.NameToLayer("Shapes"));
            }
        }

        /// <summary>
        /// Fills all five editor buttons from presets in order; slots beyond presets.Count get grey
        /// at 0.914 per channel and are disabled. HeroEditor must hold at least five buttons.
        /// </summary>
        public void ShowPartPresetButtons()
        {
            for (int i = 0; i < 5; i++)
            {
                HeroEditor.Instance.presetColourButtons[i].SetColours((i < presets.Count) ? presets[i].primary : new Color(0.914f, 0.914f, 0.914f), (i < presets.Count) ? presets[i].secondary : new Color(0.914f, 0.914f, 0.914f));
                HeroEditor.Instance.presetColourButtons[i].SetEnabled(i < presets.Count);
            }
        }

        /// <summary>
        /// Applies preset index to every hue entry and to replacement entries whose key blue is
        /// below 0.914, leaving skin and hair replacements untouched. cr and hu count up while i
        /// counts down, reproducing UpdateTexture's order, so crep[cr] and hue[hu] belong to
        /// colours[i]. A colourInt other than -1 replaces the preset target for those replacements
        /// with the picked colour; hue entries still take the preset.
        /// </summary>
        public void SetColourPreset(int index, int colourInt = -1)
        {
            int cr = -1;
            int hu = -1;

            for (int i = colours.Count - 1; i >= 0; i--)
            {
                if (colours[i].r > 0.016f || colours[i].g > 0.016f) //if it's red or green then use hue saturation
                {
                    hu++;

                    Adjust_HueSaturateLightness preset = hue[hu];
                    hueTargets[hu] = presets[index].replacements[i];

                    HSLColor initial = HSLColor.FromRGBA(colours[i]);
                    HSLColor final = HSLColor.FromRGBA(presets[index].replacements[i]);

                    preset.hue = (final.h - initial.h);
                    preset.saturation = 100 * (final.s - initial.s);
                    preset.lightness = 100 * (final.l - initial.l);
                }
                else
                {
                    cr++;

                    if (colours[i].b < 0.914f)
                    {
                        Adjust_ColorReplace c = crep[cr];
                        if (colourInt != -1)
                        {
                            c.targetColor = ColorPicker.IntToColor(colourInt);
                        }
                        else
                        {
                            c.targetColor = presets[index].replacements[i];
                        }
                    }
                    
                }
            }

            // Passes true so the change is written back through HeroEditor.
            UpdateColours(true);
        }

        /// <summary>
        /// Retargets replacement entries to colour. With skin set it targets those whose key blue
        /// is above 0.958; otherwise those with blue strictly between 0.914 and 0.958. cr counts
        /// only replacement colours, matching crep's reverse order. With colours null nothing is
        /// retargeted but UpdateColours still runs.
        /// </summary>
        public void SetColourSkinHair(Color colour, bool skin)
        {
            int cr = -1;

            if (colours != null)
            {
                for (int i = colours.Count - 1; i >= 0; i--)
                {
                    if (colours[i].r <= 0.016f && colours[i].g <= 0.016f)
                    {
                        cr++;

                        if ((!skin && colours[i].b > 0.914f && colours[i].b < 0.958f) || (skin && colours[i].b > 0.958f))
                        {
                            Adjust_ColorReplace c = crep[cr];
                            c.targetColor = colour;
                        }
                    }
                }
            }
            
            UpdateColours(true);
        }
        #endregion

        /// <summary>
        /// HSL value with h in degrees from 0 up to 360 and s, l and a in 0..1 when built from a
        /// Unity Color.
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
                this.a = 1;
            }

            public HSLColor(Color c)
            {
                HSLColor temp = FromRGBA(c);
                this.h = temp.h;
                this.s = temp.s;
                this.l = temp.l;
                this.a = temp.a;
            }

            /// <summary>
            /// Lightness is the mean of the largest and smallest channel, and grey (min == max)
            /// gives zero hue and saturation. Example (0.2, 0.6, 0.2): l is 0.4 and delta 0.4, so s
            /// is 0.4 / 0.8 = 0.5. Green is max, so h = 2 + 0 = 2, and times 60 that is 120.
            /// </summary>
            public static HSLColor FromRGBA(Color c)
            {
                float h, s, l;
                float a = c.a;

                float min = Mathf.Min(Mathf.Min(c.r, c.g), c.b);
                float max = Mathf.Max(Mathf.Max(c.r, c.g), c.b);
                l = (min + max) / 2.0f;

                if (min == max)
                {
                    s = 0;
                    h = 0;
                }
                else
                {
                    float delta = max - min;
                    if (l <= 0.5f)
                        s = delta / (max + min);
                    else
                        s = delta / (2 - (max + min));

                    h = 0f;
                    if (c.r == max)
                    {
                        h = (c.g - c.b) / delta;
                    }
                    else if (c.g == max)
                    {
                        h = 2 + (c.b - c.r) / delta;
                    }
                    else if (c.b == max)
                    {
                        h = 4 + (c.r - c.g) / delta;
                    }

                    // Repeat wraps negative values from the red sector, e.g. -0.5 times 60 = -30
                    // becomes 330.
                    h = Mathf.Repeat(h * 60, 360);
                }

                return new HSLColor(h, s, l, a);
            }

            /// <summary>
            /// Inverse of FromRGBA. Example h 120, s 0.5, l 0.4 gives q 0.6 and p 0.2. Red samples
            /// hue 240 and gets p, green samples 120 and gets q, and blue samples 0 and gets p,
            /// giving (0.2, 0.6, 0.2).
            /// </summary>
            public Color ToRGBA()
            {
                float r, g, b;
                float a = this.a;
                float q = l <= 0.5f ? l * (1 + s) : l + s - l * s;
                float p = 2 * l - q;

                if (s == 0)
                {
                    float gray = l;
                    b = gray;
                    g = gray;
                    r = gray;
                }
                else
                {
                    r = Value(p, q, h + 120);
                    g = Value(p, q, h);
                    b = Value(p, q, h - 120);
                }

                return new Color(r, g, b, a);
            }

            /// <summary>
            /// Piecewise-linear channel curve over the wrapped hue: it ramps from n1 to n2 across 0
            /// to 60, holds n2 up to 180, ramps back to n1 by 240 and stays n1 up to 360.
            /// </summary>
            private static float Value(float n1, float n2, float hue)
            {
                hue = Mathf.Repeat(hue, 360);

                if (hue < 60.0f)
                {
                    return n1 + (n2 - n1) * hue / 60;
                }
                else if (hue < 180.0f)
                {
                    return n2;
                }
                else if (hue < 240.0f)
                {
                    return n1 + (n2 - n1) * (240 - hue) / 60;
                }

                return n1;
            }

            /// <summary>
            /// Changes the struct's own l and s before converting, so a stored HSLColor keeps the
            /// full saturation afterwards.
            /// </summary>
            public Color VividColor()
            {
                l = .5f;
                s = 1;
                return ToRGBA();
            }

            //Returns the color with hue offset by amount in degrees
            public Color ColorWithHue(float hue)
            {
                // h takes the argument as given, and the struct keeps that hue after the call.
                h = hue;
                return ToRGBA();
            }

            //Returns the color with lightness offset by amount
            public Color ColorWithLightnessOffset(float lightness)
            {
                // Clamped to 0..1 after adding, and the struct keeps the new lightness.
                l += lightness;

                if (l > 1.0f)
                {
                    l = 1.0f;
                }
                else if (l < 0f)
                {
                    l = 0f;
                }

                return ToRGBA();
            }


            /// <summary>
            /// Lets Color and HSLColor be assigned to each other directly; each direction runs a
            /// full conversion.
            /// </summary>
            public static implicit operator HSLColor(Color src)
            {
                return FromRGBA(src);
            }

            public static implicit operator Color(HSLColor src)
            {
                return src.ToRGBA();
            }
        }
    }
}
