// Part of the DOTween stand-in (DOTween, asset store): the value plugins — float, int, vectors, color, euler and
// quaternion rotations — with snapping, axis constraints and rotate modes.
using System;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening.Core
{
    internal static class TweenPlugins
    {
        public static readonly FloatPlugin Float = new FloatPlugin();
        public static readonly IntPlugin Int = new IntPlugin();
        public static readonly Vector2Plugin Vector2 = new Vector2Plugin();
        public static readonly Vector3Plugin Vector3 = new Vector3Plugin();
        public static readonly Vector4Plugin Vector4 = new Vector4Plugin();
        public static readonly ColorPlugin Color = new ColorPlugin();
        public static readonly EulerPlugin Euler = new EulerPlugin();
        public static readonly QuaternionPlugin Quaternion = new QuaternionPlugin();

        static float Snap(float v, bool snapping) { return snapping ? (float)Math.Round(v) : v; }

        internal sealed class FloatPlugin : TweenPlugin<float, float, FloatOptions>
        {
            public override float ToStartValue(TweenerCore<float, float, FloatOptions> t, float current) { return current; }
            public override float Add(float a, float b) { return a + b; }
            public override float Subtract(float a, float b) { return a - b; }
            public override float Evaluate(TweenerCore<float, float, FloatOptions> t, float factor)
            {
                return Snap(t.startValue + t.changeValue * factor, t.plugOptions.snapping);
            }
        }

        internal sealed class IntPlugin : TweenPlugin<int, int, NoOptions>
        {
            public override int ToStartValue(TweenerCore<int, int, NoOptions> t, int current) { return current; }
            public override int Add(int a, int b) { return a + b; }
            public override int Subtract(int a, int b) { return a - b; }
            public override int Evaluate(TweenerCore<int, int, NoOptions> t, float factor)
            {
                return (int)Math.Round(t.startValue + t.changeValue * (double)factor);
            }
        }

        internal sealed class Vector2Plugin : TweenPlugin<UnityEngine.Vector2, UnityEngine.Vector2, VectorOptions>
        {
            public override UnityEngine.Vector2 ToStartValue(TweenerCore<UnityEngine.Vector2, UnityEngine.Vector2, VectorOptions> t, UnityEngine.Vector2 current) { return current; }
            public override UnityEngine.Vector2 Add(UnityEngine.Vector2 a, UnityEngine.Vector2 b) { return a + b; }
            public override UnityEngine.Vector2 Subtract(UnityEngine.Vector2 a, UnityEngine.Vector2 b) { return a - b; }
            public override UnityEngine.Vector2 Evaluate(TweenerCore<UnityEngine.Vector2, UnityEngine.Vector2, VectorOptions> t, float factor)
            {
                var v = t.startValue + t.changeValue * factor;
                var o = t.plugOptions;
                if (o.axisConstraint != AxisConstraint.None)
                {
                    var cur = t.getter();
                    if ((o.axisConstraint & AxisConstraint.X) != 0) cur.x = v.x;
                    if ((o.axisConstraint & AxisConstraint.Y) != 0) cur.y = v.y;
                    v = cur;
                }
                return new UnityEngine.Vector2(Snap(v.x, o.snapping), Snap(v.y, o.snapping));
            }
        }

        internal sealed class Vector3Plugin : TweenPlugin<UnityEngine.Vector3, UnityEngine.Vector3, VectorOptions>
        {
            public override UnityEngine.Vector3 ToStartValue(TweenerCore<UnityEngine.Vector3, UnityEngine.Vector3, VectorOptions> t, UnityEngine.Vector3 current) { return current; }
            public override UnityEngine.Vector3 Add(UnityEngine.Vector3 a, UnityEngine.Vector3 b) { return a + b; }
            public override UnityEngine.Vector3 Subtract(UnityEngine.Vector3 a, UnityEngine.Vector3 b) { return a - b; }
            public override UnityEngine.Vector3 Evaluate(TweenerCore<UnityEngine.Vector3, UnityEngine.Vector3, VectorOptions> t, float factor)
            {
                var v = t.startValue + t.changeValue * factor;
                var o = t.plugOptions;
                if (o.axisConstraint != AxisConstraint.None)
                {
                    var cur = t.getter();
                    if ((o.axisConstraint & AxisConstraint.X) != 0) cur.x = v.x;
                    if ((o.axisConstraint & AxisConstraint.Y) != 0) cur.y = v.y;
                    if ((o.axisConstraint & AxisConstraint.Z) != 0) cur.z = v.z;
                    v = cur;
                }
                return new UnityEngine.Vector3(Snap(v.x, o.snapping), Snap(v.y, o.snapping), Snap(v.z, o.snapping));
            }
        }

        internal sealed class Vector4Plugin : TweenPlugin<UnityEngine.Vector4, UnityEngine.Vector4, VectorOptions>
        {
            public override UnityEngine.Vector4 ToStartValue(TweenerCore<UnityEngine.Vector4, UnityEngine.Vector4, VectorOptions> t, UnityEngine.Vector4 current) { return current; }
            public override UnityEngine.Vector4 Add(UnityEngine.Vector4 a, UnityEngine.Vector4 b) { return a + b; }
            public override UnityEngine.Vector4 Subtract(UnityEngine.Vector4 a, UnityEngine.Vector4 b) { return a - b; }
            public override UnityEngine.Vector4 Evaluate(TweenerCore<UnityEngine.Vector4, UnityEngine.Vector4, VectorOptions> t, float factor)
            {
                var v = t.startValue + t.changeValue * factor;
                var o = t.plugOptions;
                if (o.axisConstraint != AxisConstraint.None)
                {
                    var cur = t.getter();
                    if ((o.axisConstraint & AxisConstraint.X) != 0) cur.x = v.x;
                    if ((o.axisConstraint & AxisConstraint.Y) != 0) cur.y = v.y;
                    if ((o.axisConstraint & AxisConstraint.Z) != 0) cur.z = v.z;
                    if ((o.axisConstraint & AxisConstraint.W) != 0) cur.w = v.w;
                    v = cur;
                }
                return new UnityEngine.Vector4(Snap(v.x, o.snapping), Snap(v.y, o.snapping), Snap(v.z, o.snapping), Snap(v.w, o.snapping));
            }
        }

        internal sealed class ColorPlugin : TweenPlugin<UnityEngine.Color, UnityEngine.Color, ColorOptions>
        {
            public override UnityEngine.Color ToStartValue(TweenerCore<UnityEngine.Color, UnityEngine.Color, ColorOptions> t, UnityEngine.Color current) { return current; }
            public override UnityEngine.Color Add(UnityEngine.Color a, UnityEngine.Color b) { return a + b; }
            public override UnityEngine.Color Subtract(UnityEngine.Color a, UnityEngine.Color b) { return a - b; }
            public override UnityEngine.Color Evaluate(TweenerCore<UnityEngine.Color, UnityEngine.Color, ColorOptions> t, float factor)
            {
                var v = t.startValue + t.changeValue * factor;
                if (!t.plugOptions.alphaOnly) return v;
                var cur = t.getter();
                cur.a = v.a;
                return cur;
            }
        }

        /// <summary>Rotation tweened through euler angles (DORotate, DOLocalRotate, DOTween.To with a Vector3 end).</summary>
        internal sealed class EulerPlugin : TweenPlugin<UnityEngine.Quaternion, UnityEngine.Vector3, QuaternionOptions>
        {
            static bool AxisAdd(RotateMode m) { return m == RotateMode.LocalAxisAdd || m == RotateMode.WorldAxisAdd; }

            public override UnityEngine.Vector3 ToStartValue(TweenerCore<UnityEngine.Quaternion, UnityEngine.Vector3, QuaternionOptions> t, UnityEngine.Quaternion current) { return current.eulerAngles; }
            public override UnityEngine.Vector3 Add(UnityEngine.Vector3 a, UnityEngine.Vector3 b) { return a + b; }
            public override UnityEngine.Vector3 Subtract(UnityEngine.Vector3 a, UnityEngine.Vector3 b) { return a - b; }

            public override void SetRelativeEndValue(TweenerCore<UnityEngine.Quaternion, UnityEngine.Vector3, QuaternionOptions> t)
            {
                if (!AxisAdd(t.plugOptions.rotateMode)) t.endValue = t.startValue + t.endValue;
            }

            public override void SetChangeValue(TweenerCore<UnityEngine.Quaternion, UnityEngine.Vector3, QuaternionOptions> t)
            {
                var mode = t.plugOptions.rotateMode;
                if (AxisAdd(mode)) { t.changeValue = t.endValue; return; }
                var d = t.endValue - t.startValue;
                if (mode == RotateMode.Fast && !t.m_Relative)
                    d = new UnityEngine.Vector3(Shortest(d.x), Shortest(d.y), Shortest(d.z));
                t.changeValue = d;
            }

            static float Shortest(float delta)
            {
                delta %= 360f;
                if (delta > 180f) delta -= 360f;
                else if (delta < -180f) delta += 360f;
                return delta;
            }

            public override UnityEngine.Quaternion Evaluate(TweenerCore<UnityEngine.Quaternion, UnityEngine.Vector3, QuaternionOptions> t, float factor)
            {
                var o = t.plugOptions;
                UnityEngine.Quaternion q;
                switch (o.rotateMode)
                {
                    case RotateMode.LocalAxisAdd: q = UnityEngine.Quaternion.Euler(t.startValue) * UnityEngine.Quaternion.Euler(t.changeValue * factor); break;
                    case RotateMode.WorldAxisAdd: q = UnityEngine.Quaternion.Euler(t.changeValue * factor) * UnityEngine.Quaternion.Euler(t.startValue); break;
                    default: q = UnityEngine.Quaternion.Euler(t.startValue + t.changeValue * factor); break;
                }
                if (o.axisConstraint == AxisConstraint.None) return q;
                var e = q.eulerAngles;
                var cur = t.getter().eulerAngles;
                if ((o.axisConstraint & AxisConstraint.X) == 0) e.x = cur.x;
                if ((o.axisConstraint & AxisConstraint.Y) == 0) e.y = cur.y;
                if ((o.axisConstraint & AxisConstraint.Z) == 0) e.z = cur.z;
                return UnityEngine.Quaternion.Euler(e);
            }
        }

        /// <summary>Rotation tweened along the shortest arc between two quaternions (DORotateQuaternion).</summary>
        internal sealed class QuaternionPlugin : TweenPlugin<UnityEngine.Quaternion, UnityEngine.Quaternion, NoOptions>
        {
            public override UnityEngine.Quaternion ToStartValue(TweenerCore<UnityEngine.Quaternion, UnityEngine.Quaternion, NoOptions> t, UnityEngine.Quaternion current) { return current; }
            public override UnityEngine.Quaternion Add(UnityEngine.Quaternion a, UnityEngine.Quaternion b) { return a * b; }
            public override UnityEngine.Quaternion Subtract(UnityEngine.Quaternion a, UnityEngine.Quaternion b) { return UnityEngine.Quaternion.Inverse(b) * a; }
            public override UnityEngine.Quaternion Evaluate(TweenerCore<UnityEngine.Quaternion, UnityEngine.Quaternion, NoOptions> t, float factor)
            {
                return UnityEngine.Quaternion.SlerpUnclamped(t.startValue, t.endValue, factor);
            }
        }
    }
}
