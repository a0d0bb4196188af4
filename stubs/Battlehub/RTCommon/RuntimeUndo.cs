// Stand-in for Battlehub.RTCommon.RuntimeUndo (Battlehub Runtime Editor): records transform changes between Begin and End
// as one step each; Undo puts the old values back, Redo the new ones; a new record drops the redo steps.
using System.Collections.Generic;
using UnityEngine;

namespace Battlehub.RTCommon
{
    public class RuntimeUndo : IRuntimeUndo
    {
        struct Pose
        {
            public Vector3 Position;
            public Quaternion Rotation;
            public Vector3 Scale;

            public static Pose Of(Transform t) => new Pose { Position = t.localPosition, Rotation = t.localRotation, Scale = t.localScale };

            public void ApplyTo(Transform t)
            {
                t.localPosition = Position;
                t.localRotation = Rotation;
                t.localScale = Scale;
            }

            public bool SameAs(Pose other) => Position == other.Position && Rotation == other.Rotation && Scale == other.Scale;
        }

        readonly Stack<(Transform Target, Pose Before, Pose After)> m_Undo = new Stack<(Transform, Pose, Pose)>();
        readonly Stack<(Transform Target, Pose Before, Pose After)> m_Redo = new Stack<(Transform, Pose, Pose)>();
        readonly Dictionary<Transform, Pose> m_Open = new Dictionary<Transform, Pose>();

        public bool CanUndo => m_Undo.Count > 0;
        public bool CanRedo => m_Redo.Count > 0;
        public bool IsRecording => m_Open.Count > 0;
        public bool IsRecordingValues => false;

        public void BeginRecordTransform(Transform target)
        {
            if (target == null) return;
            m_Open[target] = Pose.Of(target);
        }

        public void EndRecordTransform(Transform target)
        {
            if (target == null || !m_Open.TryGetValue(target, out var before)) return;
            m_Open.Remove(target);
            var after = Pose.Of(target);
            if (after.SameAs(before)) return;
            m_Undo.Push((target, before, after));
            m_Redo.Clear();
        }

        public void Undo()
        {
            while (m_Undo.Count > 0)
            {
                var step = m_Undo.Pop();
                if (step.Target == null) continue;
                step.Before.ApplyTo(step.Target);
                m_Redo.Push(step);
                return;
            }
        }

        public void Redo()
        {
            while (m_Redo.Count > 0)
            {
                var step = m_Redo.Pop();
                if (step.Target == null) continue;
                step.After.ApplyTo(step.Target);
                m_Undo.Push(step);
                return;
            }
        }

        public void Purge()
        {
            m_Undo.Clear();
            m_Redo.Clear();
            m_Open.Clear();
        }
    }
}
