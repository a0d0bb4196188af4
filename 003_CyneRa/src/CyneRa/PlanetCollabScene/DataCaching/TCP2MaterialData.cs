/*
 * Takes a snapshot of a Material's colors, floats, pivot vector, matcap texture name and six
 * shader keyword flags, and can rebuild a new Material from it. The Material constructor reads the
 * properties by their shader names. SaveMaterialAsync and LoadMaterialAsync store these fields on
 * disk in a fixed order. ToMaterial applies them to a fresh material made from the shader that it
 * finds by name.
 */
using UnityEngine;
using CyneRa.Common;

namespace CyneRa.PlanetCollabScene.DataCaching
{
    [System.Serializable]
    public class TCP2MaterialData
    {
        public string shaderName;
        public string matCapName;
        public SerializableColor color;
        public SerializableColor highlightColor;
        public SerializableColor shadowColor;
        public SerializableColor outlineColor;
        public SerializableColor outlineInnerColor;
        public SerializableColor specularColor;
        public float outlineWidth;
        public float outlineScale;
        public int outlineRef;
        public int colorWriteMask;
        public int stencilWrite;
        public Vector4 pivotPoint;
        public float shininess;
        public float specSmooth;
        public float rampThreshold;
        public float rampSmooth;
        public bool kwDisableWrappedLight;
        public bool kwRampText;
        public bool kwBump;
        public bool kwSpecToon;
        public bool kwMatcap;
        public bool kwMatcapMask;

        /// <summary>
        /// LoadMaterialAsync calls this constructor and then fills every field through an
        /// initializer and assignments.
        /// </summary>
        public TCP2MaterialData()
        {

        }
        /// <summary>
        /// Expects the material's shader to define each property read here. Only _MatCap and
        /// _OutlineInnerColor are checked with HasProperty, and a missing inner outline color is
        /// stored as white.
        /// </summary>
        public TCP2MaterialData(Material mat)
        {
            shaderName = mat.shader.name;
            // The texture is read only when the property exists and a texture is assigned, so a
            // material with an empty matcap slot stores an empty name.
            matCapName = mat.HasProperty("_MatCap") && mat.GetTexture("_MatCap") != null ? mat.GetTexture("_MatCap").name : string.Empty;
            color = mat.GetColor("_Color");
            highlightColor = mat.GetColor("_HColor");
            shadowColor = mat.GetColor("_SColor");
            outlineColor = mat.GetColor("_OutlineColor");
            outlineInnerColor = mat.HasProperty("_OutlineInnerColor") == true ? mat.GetColor("_OutlineInnerColor") : Color.white;
            specularColor = mat.GetColor("_SpecColor");
            outlineWidth = mat.GetFloat("_OutlineWidth");
            outlineScale = mat.GetFloat("_OutlineScale");
            // These integer settings are stored as floats on the material and truncated here, so
            // 2.7 becomes 2. ToMaterial writes them back as floats.
            outlineRef = (int) mat.GetFloat("_OutlineRef");
            colorWriteMask = (int) mat.GetFloat("_ColorMask");
            stencilWrite = (int) mat.GetFloat("_StencilWrite");
            pivotPoint = mat.GetVector("_Pivot");
            shininess = mat.GetFloat("_Shininess");
            specSmooth = mat.GetFloat("_SpecSmooth");
            rampThreshold = mat.GetFloat("_RampThreshold");
            rampSmooth = mat.GetFloat("_RampSmooth");
            // Each flag records whether that keyword is enabled on the source material.
            kwDisableWrappedLight = mat.IsKeywordEnabled("TCP2_DISABLE_WRAPPED_LIGHT");
            kwRampText = mat.IsKeywordEnabled("TCP2_RAMPTEXT");
            kwBump = mat.IsKeywordEnabled("TCP2_BUMP");
            kwSpecToon = mat.IsKeywordEnabled("TCP2_SPEC_TOON");
            kwMatcap = mat.IsKeywordEnabled("TCP2_MC");
            kwMatcapMask = mat.IsKeywordEnabled("TCP2_MCMASK");
        }
        
        /// <summary>
        /// Makes a new Material on every call from Shader.Find(shaderName), so the named shader
        /// must be findable at runtime.
        /// </summary>
        public Material ToMaterial()
        {
            var newMat = new Material(Shader.Find(shaderName));
            newMat.SetColor("_Color", color);
            newMat.SetColor("_HColor", highlightColor);
            newMat.SetColor("_SColor", shadowColor);
            newMat.SetColor("_OutlineColor", outlineColor);
            // The inner outline color is set only when the shader has that property, which mirrors
            // the check in the constructor.
            if (newMat.HasProperty("_OutlineInnerColor") == true)
            {
                newMat.SetColor("_OutlineInnerColor", outlineInnerColor);    
            }
            newMat.SetColor("_SpecColor", specularColor);
            // The matcap is found by name through GetMatCapTexture, so only textures in the
            // blackboard list can be restored. When no texture matches, the slot is set to null.
            // An empty name leaves the slot untouched.
            if (newMat.HasProperty("_MatCap") && matCapName != string.Empty)
            {
                newMat.SetTexture("_MatCap", PlanetCollabDataCachingHelper.GetMatCapTexture(matCapName));
            }
            newMat.SetFloat("_OutlineWidth", outlineWidth);
            newMat.SetFloat("_OutlineScale", outlineScale);
            newMat.SetFloat("_OutlineRef", outlineRef);
            newMat.SetFloat("_ColorMask", colorWriteMask);
            newMat.SetFloat("_StencilWrite", stencilWrite);
            newMat.SetVector("_Pivot", pivotPoint);
            newMat.SetFloat("_Shininess", shininess);
            newMat.SetFloat("_SpecSmooth", specSmooth);
            newMat.SetFloat("_RampThreshold", rampThreshold);
            newMat.SetFloat("_RampSmooth", rampSmooth);
            // Keywords are only ever enabled here, so a false flag leaves the new material's
            // default keyword state in place.
            if (kwDisableWrappedLight == true)
            {
                newMat.EnableKeyword("TCP2_DISABLE_WRAPPED_LIGHT");    
            }
            if (kwRampText == true)
            {
                newMat.EnableKeyword("TCP2_RAMPTEXT");     
            }
            if (kwBump == true)
            {
               newMat.EnableKeyword("TCP2_BUMP");   
            }
            if (kwSpecToon == true)
            {
               newMat.EnableKeyword("TCP2_SPEC_TOON");   
            }
            if (kwMatcap == true)
            {
                newMat.EnableKeyword("TCP2_MC");   
            }
            if (kwMatcapMask == true)
            {
                newMat.EnableKeyword("TCP2_MCMASK");   
            }
            return newMat;
        }
    }
}
