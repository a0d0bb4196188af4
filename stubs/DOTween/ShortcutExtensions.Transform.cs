// Stand-in for DG.Tweening.ShortcutExtensions, Transform part (DOTween, asset store): move, scale, rotate, look-at,
// punch, shake, jump and path tweens of a Transform.
//
// Pattern for the shortcut stand-ins: engine types get a partial file `ShortcutExtensions.<Target>.cs`, UI types a
// partial file `DOTweenModuleUI.<Target>.cs` (both partial static classes in namespace DG.Tweening). Each shortcut is
// `DOTween.To(() => target.prop, x => target.prop = x, endValue, duration).SetTarget(target)`, returning the
// TweenerCore<...> that DOTween.To returns for the value type (float, Vector2/3/4, Color; set plugOptions for
// snapping / axis constraints / alphaOnly), so DOKill(target) and DOTween.Kill(target) find it and a destroyed target
// kills it silently. The start value is read when the tween starts, not when it is created.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static partial class ShortcutExtensions
    {
        static TweenerCore<Vector3, Vector3, VectorOptions> Vector3Tween(Transform target, DOGetter<Vector3> getter, DOSetter<Vector3> setter,
            Vector3 endValue, float duration, AxisConstraint axis, bool snapping)
        {
            var t = DOTween.To(getter, setter, endValue, duration);
            t.plugOptions.axisConstraint = axis;
            t.plugOptions.snapping = snapping;
            return t.SetTarget(target);
        }

        #region Move
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        { return Vector3Tween(target, () => target.position, x => target.position = x, endValue, duration, AxisConstraint.None, snapping); }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        { return Vector3Tween(target, () => target.position, x => target.position = x, new Vector3(endValue, 0f, 0f), duration, AxisConstraint.X, snapping); }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        { return Vector3Tween(target, () => target.position, x => target.position = x, new Vector3(0f, endValue, 0f), duration, AxisConstraint.Y, snapping); }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
        { return Vector3Tween(target, () => target.position, x => target.position = x, new Vector3(0f, 0f, endValue), duration, AxisConstraint.Z, snapping); }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        { return Vector3Tween(target, () => target.localPosition, x => target.localPosition = x, endValue, duration, AxisConstraint.None, snapping); }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        { return Vector3Tween(target, () => target.localPosition, x => target.localPosition = x, new Vector3(endValue, 0f, 0f), duration, AxisConstraint.X, snapping); }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        { return Vector3Tween(target, () => target.localPosition, x => target.localPosition = x, new Vector3(0f, endValue, 0f), duration, AxisConstraint.Y, snapping); }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
        { return Vector3Tween(target, () => target.localPosition, x => target.localPosition = x, new Vector3(0f, 0f, endValue), duration, AxisConstraint.Z, snapping); }
        #endregion

        #region Scale
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
        { return Vector3Tween(target, () => target.localScale, x => target.localScale = x, endValue, duration, AxisConstraint.None, false); }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
        { return Vector3Tween(target, () => target.localScale, x => target.localScale = x, new Vector3(endValue, endValue, endValue), duration, AxisConstraint.None, false); }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleX(this Transform target, float endValue, float duration)
        { return Vector3Tween(target, () => target.localScale, x => target.localScale = x, new Vector3(endValue, 0f, 0f), duration, AxisConstraint.X, false); }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleY(this Transform target, float endValue, float duration)
        { return Vector3Tween(target, () => target.localScale, x => target.localScale = x, new Vector3(0f, endValue, 0f), duration, AxisConstraint.Y, false); }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleZ(this Transform target, float endValue, float duration)
        { return Vector3Tween(target, () => target.localScale, x => target.localScale = x, new Vector3(0f, 0f, endValue), duration, AxisConstraint.Z, false); }
        #endregion

        #region Rotate
        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            var t = DOTween.To(() => target.rotation, x => target.rotation = x, endValue, duration);
            t.plugOptions.rotateMode = mode;
            return t.SetTarget(target);
        }

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            var t = DOTween.To(() => target.localRotation, x => target.localRotation = x, endValue, duration);
            t.plugOptions.rotateMode = mode;
            return t.SetTarget(target);
        }

        public static TweenerCore<Quaternion, Quaternion, NoOptions> DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
        { return DOTween.ApplyTo(() => target.rotation, x => target.rotation = x, endValue, duration, TweenPlugins.Quaternion).SetTarget(target); }

        public static TweenerCore<Quaternion, Quaternion, NoOptions> DOLocalRotateQuaternion(this Transform target, Quaternion endValue, float duration)
        { return DOTween.ApplyTo(() => target.localRotation, x => target.localRotation = x, endValue, duration, TweenPlugins.Quaternion).SetTarget(target); }

        /// <summary>Turns the transform to look at the given world position (computed when the tween starts); axisConstraint
        /// limits the turn to one axis, up defaults to Vector3.up.</summary>
        public static Tweener DOLookAt(this Transform target, Vector3 towards, float duration, AxisConstraint axisConstraint = AxisConstraint.None, Vector3? up = null)
        {
            return DOTween.Progress(target, duration, () =>
            {
                Quaternion from = target.rotation;
                Vector3 dir = towards - target.position;
                Quaternion to = dir.sqrMagnitude > 0f ? Quaternion.LookRotation(dir, up ?? Vector3.up) : from;
                if (axisConstraint != AxisConstraint.None)
                {
                    Vector3 e = to.eulerAngles, s = from.eulerAngles;
                    if ((axisConstraint & AxisConstraint.X) == 0) e.x = s.x;
                    if ((axisConstraint & AxisConstraint.Y) == 0) e.y = s.y;
                    if ((axisConstraint & AxisConstraint.Z) == 0) e.z = s.z;
                    to = Quaternion.Euler(e);
                }
                return p => target.rotation = Quaternion.SlerpUnclamped(from, to, p);
            }).SetEase(Ease.OutQuad);
        }
        #endregion

        #region Punch and shake
        /// <summary>Punches the scale towards punch and back, oscillating vibrato times a second with a decaying amplitude;
        /// elasticity (0..1) is how far it swings past the start on the way back. Ends at the start scale.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return DOTween.Progress(target, duration, () =>
            {
                Vector3 origin = target.localScale;
                return p => target.localScale = origin + punch * PunchFactor(p, duration, vibrato, elasticity);
            });
        }

        /// <summary>Shakes the local position with random offsets up to strength, vibrato shakes a second, each turning
        /// up to randomness degrees away from the opposite of the previous; fadeOut decays it. Ends at the start position.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        { return DOShakePosition(target, duration, new Vector3(strength, strength, strength), vibrato, randomness, snapping, fadeOut); }

        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            return DOTween.Progress(target, duration, () =>
            {
                Vector3 origin = target.localPosition;
                Vector3[] points = ShakePoints(duration, strength, vibrato, randomness, fadeOut);
                return p =>
                {
                    Vector3 v = origin + ShakeOffset(points, p);
                    if (snapping) v = new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));
                    target.localPosition = v;
                };
            });
        }

        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        { return DOShakeScale(target, duration, new Vector3(strength, strength, strength), vibrato, randomness, fadeOut); }

        public static Tweener DOShakeScale(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            return DOTween.Progress(target, duration, () =>
            {
                Vector3 origin = target.localScale;
                Vector3[] points = ShakePoints(duration, strength, vibrato, randomness, fadeOut);
                return p => target.localScale = origin + ShakeOffset(points, p);
            });
        }

        /// <summary>Shakes the local rotation by random euler offsets up to strength degrees.</summary>
        public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        { return DOShakeRotation(target, duration, new Vector3(strength, strength, strength), vibrato, randomness, fadeOut); }

        public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            return DOTween.Progress(target, duration, () =>
            {
                Quaternion origin = target.localRotation;
                Vector3[] points = ShakePoints(duration, strength, vibrato, randomness, fadeOut);
                return p => target.localRotation = origin * Quaternion.Euler(ShakeOffset(points, p));
            });
        }

        static float PunchFactor(float p, float duration, int vibrato, float elasticity)
        {
            if (p <= 0f || p >= 1f) return 0f;
            int swings = Math.Max(1, (int)Math.Round(vibrato * duration));
            float wave = Mathf.Sin(p * swings * Mathf.PI);
            if (wave < 0f) wave *= Mathf.Clamp01(elasticity);
            return wave * (1f - p);
        }

        /// <summary>The random shake offsets: each turns back from the previous by 180 ± randomness degrees.</summary>
        static Vector3[] ShakePoints(float duration, Vector3 strength, int vibrato, float randomness, bool fadeOut)
        {
            int count = Math.Max(2, (int)Math.Round(vibrato * duration));
            var points = new Vector3[count];
            Vector3 dir = UnityEngine.Random.onUnitSphere;
            for (int i = 0; i < count; i++)
            {
                if (i > 0)
                {
                    Vector3 axis = Vector3.Cross(dir, UnityEngine.Random.onUnitSphere);
                    if (axis.sqrMagnitude < 1e-6f) axis = Vector3.Cross(dir, Vector3.up);
                    if (axis.sqrMagnitude < 1e-6f) axis = Vector3.right;
                    dir = Quaternion.AngleAxis(UnityEngine.Random.Range(-randomness, randomness), axis.normalized) * -dir;
                }
                float decay = fadeOut ? (count - i) / (float)count : 1f;
                points[i] = Vector3.Scale(dir, strength) * decay;
            }
            return points;
        }

        /// <summary>Offset at progress p along origin -> points... -> origin.</summary>
        static Vector3 ShakeOffset(Vector3[] points, float p)
        {
            if (p <= 0f || p >= 1f) return Vector3.zero;
            int segments = points.Length + 1;
            float s = p * segments;
            int i = Math.Min((int)s, segments - 1);
            Vector3 a = i == 0 ? Vector3.zero : points[i - 1];
            Vector3 b = i >= points.Length ? Vector3.zero : points[i];
            return Vector3.LerpUnclamped(a, b, s - i);
        }
        #endregion

        #region Jump and path
        /// <summary>Moves to endValue (local) in numJumps jumps of height jumpPower; returns the Sequence playing it.</summary>
        public static Sequence DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            numJumps = Math.Max(1, numJumps);
            var jump = DOTween.Progress(target, duration, () =>
            {
                Vector3 start = target.localPosition;
                return p =>
                {
                    float f = p * numJumps - Mathf.Floor(p * numJumps);
                    if (p >= 1f) f = 0f;
                    Vector3 v = Vector3.LerpUnclamped(start, endValue, p) + Vector3.up * (jumpPower * 4f * f * (1f - f));
                    if (snapping) v = new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));
                    target.localPosition = v;
                };
            });
            return DOTween.Sequence().Append(jump).SetTarget(target);
        }

        /// <summary>Moves along the path from the current position through the waypoints at constant speed (Linear or
        /// CatmullRom segments); only the position is tweened.</summary>
        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D,
            int resolution = 10, Color? gizmoColor = null)
        {
            // This stub ignores pathMode and gizmoColor and returns a plain Tweener. DOTween
            // returns a TweenerCore<Vector3, Path, PathOptions>, uses pathMode when orienting with
            // SetLookAt, and draws the editor path gizmo in gizmoColor.
            return DOTween.Progress(target, duration, () =>
            {
                var nodes = new Vector3[(path == null ? 0 : path.Length) + 1];
                nodes[0] = target.position;
                if (path != null) Array.Copy(path, 0, nodes, 1, path.Length);
                Vector3[] samples = SamplePath(nodes, pathType, Math.Max(1, resolution));
                float[] lengths = new float[samples.Length];
                for (int i = 1; i < samples.Length; i++) lengths[i] = lengths[i - 1] + Vector3.Distance(samples[i - 1], samples[i]);
                return p => target.position = PointAtDistance(samples, lengths, p * lengths[lengths.Length - 1]);
            }).SetEase(Ease.OutQuad);
        }

        static Vector3[] SamplePath(Vector3[] nodes, PathType type, int resolution)
        {
            if (nodes.Length < 2) return new[] { nodes[0] };
            int steps = type == PathType.CatmullRom ? resolution : 1;
            var samples = new Vector3[(nodes.Length - 1) * steps + 1];
            int k = 0;
            for (int i = 0; i < nodes.Length - 1; i++)
            {
                Vector3 p0 = nodes[Math.Max(0, i - 1)], p1 = nodes[i], p2 = nodes[i + 1], p3 = nodes[Math.Min(nodes.Length - 1, i + 2)];
                for (int s = 0; s < steps; s++)
                {
                    float t = s / (float)steps;
                    samples[k++] = type == PathType.CatmullRom ? CatmullRom(p0, p1, p2, p3, t) : Vector3.LerpUnclamped(p1, p2, t);
                }
            }
            samples[k] = nodes[nodes.Length - 1];
            return samples;
        }

        static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float t2 = t * t, t3 = t2 * t;
            return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
        }

        static Vector3 PointAtDistance(Vector3[] samples, float[] lengths, float distance)
        {
            if (samples.Length == 1 || distance <= 0f) return samples[0];
            for (int i = 1; i < samples.Length; i++)
            {
                if (distance > lengths[i] && i < samples.Length - 1) continue;
                float seg = lengths[i] - lengths[i - 1];
                return seg > 0f ? Vector3.LerpUnclamped(samples[i - 1], samples[i], (distance - lengths[i - 1]) / seg) : samples[i];
            }
            return samples[samples.Length - 1];
        }
        #endregion
    }
}
