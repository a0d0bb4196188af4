/*
 * Plays a grow-in and an optional fade-in on the object it sits on, then removes itself. When
 * fading, Start sets scale to zero and switches each child renderer material that has _Color to
 * alpha-blended transparency at alpha 0, recording that material's prior blend, depth-write and
 * keyword settings. The PlayEffect coroutine then scales along scaleCurve toward finalScale and
 * raises alpha every frame. At the end it snaps to final scale and full alpha, restores the
 * recorded settings and destroys this component, leaving the GameObject in place.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.GridSystem
{
    public class RuntimeSpawnEffect : MonoBehaviour
    {
        [Header("Effect Settings")]
        public AnimationCurve scaleCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        public float duration = 1.5f;
        public bool useFade = true;

        private float timer = 0f;
        /// <summary>
        /// Fixed at 0.1 on each axis whatever the object's scale was before Start, so the object
        /// always ends at a tenth of unit scale.
        /// </summary>
        private Vector3 finalScale = Vector3.one * 0.1f;
        private Renderer[] renderers;
        // Blend settings the fade overrides, put back once the object is fully shown.
        private readonly List<(Material mat, int srcBlend, int dstBlend, int zWrite, bool alphaTest, bool alphaPremultiply)> fadeOverrides
            = new List<(Material, int, int, int, bool, bool)>();

        void Start()
        {
            transform.localScale = Vector3.zero; // เริ่มต้นขนาด 0
            // Renderers are captured once here; children added later are neither faded nor
            // restored.
            renderers = GetComponentsInChildren<Renderer>();

            if (useFade)
            {
                // เปลี่ยนโหมดทุก material เป็น Transparent ก่อนฟิก
                foreach (var rend in renderers)
                {
                    // Renderer.materials gives this renderer its own material instances, so the
                    // alpha and blend changes do not touch shared material assets.
                    foreach (var mat in rend.materials)
                    {
                        if (mat.HasProperty("_Color"))
                        {
                            Color c = mat.color;
                            c.a = 0f;
                            mat.color = c;

                            // Force เป็น Transparent Blend
                            fadeOverrides.Add((mat, mat.GetInt("_SrcBlend"), mat.GetInt("_DstBlend"), mat.GetInt("_ZWrite"),
                                mat.IsKeywordEnabled("_ALPHATEST_ON"), mat.IsKeywordEnabled("_ALPHAPREMULTIPLY_ON")));
                            // Setting _Mode alone does not change how the Standard shader draws;
                            // the blend factors, depth write, keywords and render queue below are
                            // what actually make it alpha-blend.
                            mat.SetFloat("_Mode", 2);                  // 2 = Fade
                            mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                            mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                            mat.SetInt("_ZWrite", 0);
                            mat.DisableKeyword("_ALPHATEST_ON");
                            mat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                            mat.EnableKeyword("_ALPHABLEND_ON");
                            mat.renderQueue = 3000;                   // Transparent Queue
                        }
                    }
                }
            }

            StartCoroutine(PlayEffect());
        }

        IEnumerator PlayEffect()
        {
            // Traced with duration 1.5 and a frame of 0.5 s: timer 0.5, normalized 1/3, scale 0.1
            // × curve(1/3), alpha 1/3. The loop exits on the first frame where timer reaches 1.5.
            while (timer < duration)
            {
                timer += Time.deltaTime;
                // The clamp keeps normalized at 1 on the frame where timer overshoots duration.
                float normalized = Mathf.Clamp01(timer / duration);

                // ขยายขนาด
                float scaleValue = scaleCurve.Evaluate(normalized);
                transform.localScale = finalScale * scaleValue;

                // เฟดจาง
                if (useFade)
                {
                    foreach (var rend in renderers)
                    {
                        foreach (var mat in rend.materials)
                        {
                            if (mat.HasProperty("_Color"))
                            {
                                Color c = mat.color;
                                // Alpha follows normalized linearly, independent of scaleCurve.
                                c.a = normalized;
                                mat.color = c;
                            }
                        }
                    }
                }

                yield return null;
            }

            // Snapped exactly, because a custom curve need not be 1 at time 1 and the last frame's
            // scale may differ from finalScale.
            transform.localScale = finalScale;

            if (useFade)
            {
                foreach (var rend in renderers)
                {
                    foreach (var mat in rend.materials)
                    {
                        if (mat.HasProperty("_Color"))
                        {
                            Color c = mat.color;
                            c.a = 1f;
                            mat.color = c;
                        }
                    }
                }

                // The blending and depth writing the fade needed are undone, so the shown object
                // draws as before.
                foreach (var o in fadeOverrides)
                {
                    o.mat.SetInt("_SrcBlend", o.srcBlend);
                    o.mat.SetInt("_DstBlend", o.dstBlend);
                    o.mat.SetInt("_ZWrite", o.zWrite);
                    if (o.alphaTest) o.mat.EnableKeyword("_ALPHATEST_ON");
                    if (o.alphaPremultiply) o.mat.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                }
            }

            // Destroys only this component; the spawned object itself stays.
            Destroy(this);
        }
    }
}
