/*
 * Holds static helpers for Unity game code. They convert between Unity vectors and colours and
 * their serializable counterparts, compare floats and vectors within a fixed tolerance, and pick
 * random pitches. Others clear and re-layer object hierarchies, build sprites, grow arrays by one
 * element, and pack colours into an int. One helper checks whether the UI event system currently
 * has an InputFieldME selected. None of the methods keeps state between calls.
 */
using System;
using System.Linq;
using DataModel;
using CyneRa.Legacy;
using UnityEngine;
using UnityEngine.EventSystems;
using Random = UnityEngine.Random;

namespace CyneRa.Extensions
{
    public static class HelperExtension
    {
        /// <summary>
        /// Compares with the default equality for T, so obj.In(1, 2, 3) is true for obj 1 and false
        /// for obj 4; with no args it is false.
        /// </summary>
        public static bool In<T>(this T obj, params T[] args)
        {
            return args.Contains(obj);
        }
        
        public static float GetRandomMusicalPitch()
        {
            float[] pitches = new float[]
                {0.667438483f, 0.7491657f, 0.840904534f, 0.8909283f, 1f, 1.12248862f, 1.25992644f, 1.33487702f};

            // Random.Range with int bounds excludes the upper bound, so each of the eight values
            // is equally likely.
            return pitches[Random.Range(0, pitches.Length)];
        }
        public static bool AreRoughlyEqual(float a, float b)
        {
            // The tolerance is a whole unit and the comparison is strict, so 3.0 and 3.99 count as
            // equal but 3.0 and 4.0 do not.
            var epsilon = 1f;
            return Math.Abs(a - b) < epsilon;
        }
        
        public static bool AreRoughlyEqual(Vector3 a, Vector3 b)
        {
            var epsilon = 1f;
            // Each axis is tested on its own, so this is a per-axis box test rather than a
            // distance test.
            return Math.Abs(a.x - b.x) < epsilon &&
                   Math.Abs(a.y - b.y) < epsilon &&
                   Math.Abs(a.z - b.z) < epsilon;
        }

        public static SerializableVector3 ToSerializableVector(this Vector3 v)
        {
            return new SerializableVector3(v.x, v.y, v.z);
        }

        public static Color32 SerializableColorToColor32(this SerializableColor color)
        {
            return new Color32(color.r, color.g, color.b, color.a);
        }

        public static SerializableColor Color32ToSerializableColor(this Color32 color)
        {
            return new SerializableColor(color.r, color.g, color.b, color.a);
        }

        public static Vector3 ToVector(this SerializableVector3 sv)
        {
            return new Vector3(sv.x, sv.y, sv.z);
        }
        
        public static float AbsoluteDifference(this float a, float b)
        {
            if (a > b)
            {
                return a - b;
            }

            return b - a;
        }

        public static void DestroyChildren(this Transform parent)
        {
            // Runs from the last index down, so the index stays valid even though children are
            // being removed.
            for (var i = parent.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.Destroy(parent.GetChild(i).gameObject);
            }
        }
        
        // returns a sprite from a texture
        public static Sprite TextureToSprite(this Texture tex)
        {
            // The pivot sits at the sprite's centre, and the sprite uses 100 pixels per world unit
            // over the full texture rectangle.
            return Sprite.Create(tex as Texture2D, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f),
                100.0f);
        }

        public static void SetLayerRecursively(this GameObject go, int layerNumber)
        {
            // Passing true includes inactive children, and the result also contains go's own
            // transform, so the root is re-layered too.
            foreach (Transform trans in go.GetComponentsInChildren<Transform>(true))
            {
                trans.gameObject.layer = layerNumber;
            }
        }

        public static T[] AddtoArray<T>(this T[] Org, T New_Value)
        {
            // A new array is always allocated and the original is left untouched, so callers must
            // use the returned array.
            var New_Array = new T[Org.Length + 1];

            Org.CopyTo(New_Array, 0);
            New_Array[Org.Length] = New_Value;

            return New_Array;
        }
        
        public static bool IsUGUIInputSelected()
        {
            // Checks only the currently selected object for an InputFieldME component, not its
            // parents or children.
            return EventSystem.current.currentSelectedGameObject != null &&
                   EventSystem.current.currentSelectedGameObject.GetComponent<InputFieldME>() != null;
        }

        public static int ColorToInt(this Color cColor)
        {
            // Each channel is scaled to 0–255 and truncated, so 0.5 becomes 127, and red takes the
            // top byte. Opaque red (1,0,0,1) packs to 255<<24 plus 255, which is negative as an
            // int.
            int red = ((int) (cColor.r * 255)) << 24;
            int green = ((int) (cColor.g * 255)) << 16;
            int blue = ((int) (cColor.b * 255)) << 8;
            int alpha = ((int) (cColor.a * 255));

            return red + green + blue + alpha;
        }
    }
}
