/*
 * Flies the editor shapes camera through waypoint atoms with a DOTween sequence, then reports the
 * item complete when the sequence ends. Atom 0 holds the text passed to ItemIsComplete, atom 1 the
 * seconds per waypoint and atom 2 the ease settings. Each atom from 3 on holds a position in v0
 * and Euler angles in v1.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace CyneRa.Legacy.MiniGameKit
{
    [CreateAssetMenu(fileName = "CommandInvoke", menuName = "ScriptableObjects/CommandMoveCamera", order = 13)]
    public class CommandMoveCamera : CommandInvoke
    {
        public override void Invoke(List<Atom> parameters, GameObject sender)
        {
            var s = DOTween.Sequence();
            var waypoints = new List<Vector3>();
            bool path = false;
            bool tweenFirst = false;
            var ease1 = DG.Tweening.Ease.Linear;
            var ease2 = DG.Tweening.Ease.Linear;
            // parameters[2] reads as "ease1,ease2,flags", or as a single ease name. An ease that
            // fails to parse falls back to Linear.
            var paramStr = parameters[2].str;
            var split = paramStr.Split(',');
            // Only exactly three parts select the full form. "InQuad,OutQuad" has two parts, so
            // only InQuad is read and ease2 stays Linear. The flags are substring matches, so
            // "Path TweenFirst" sets both.
            if (split.Length == 3)
            {
                if (!Enum.TryParse(split[0], out ease1)) ease1 = DG.Tweening.Ease.Linear;
                if (!Enum.TryParse(split[1], out ease2)) ease2 = DG.Tweening.Ease.Linear;
                if (split[2].Contains("Path")) path = true;
                if (split[2].Contains("TweenFirst")) tweenFirst = true;
            }
            else
            {
                if (!Enum.TryParse(split[0], out ease1)) ease1 = DG.Tweening.Ease.Linear;
            }
            
            
            var index = 3;
            
            // Unless TweenFirst is set, the camera jumps to the first waypoint's pose and that
            // atom is dropped from the tween.
            if (!tweenFirst)
            {
                ReferenceManagerSplash.Instance.editorShapesCamera.transform.position = parameters[index].v0;
                ReferenceManagerSplash.Instance.editorShapesCamera.transform.eulerAngles = parameters[index].v1;
                index++;
            }

            // Total time is the step multiplied by the waypoints left. Example: with 6 atoms and
            // no TweenFirst, index is 4, so 2 waypoints at 1.5 seconds give 3 seconds.
            var time = (parameters.Count - index) * parameters[1].f;
            // The rotation runs over the whole time toward the last atom's v1, without passing
            // through the angles of the earlier waypoints.
            s.Append(ReferenceManagerSplash.Instance.editorShapesCamera.transform
                .DORotate(parameters[parameters.Count - 1].v1, time).SetEase(ease1));
            for (int i = index; i < parameters.Count; i++)
            {
                waypoints.Add(parameters[i].v0);
                if (!path)
                {
                    // Join gives each move the same start time as the rotation, and each move
                    // lasts one step.
                    s.Join(ReferenceManagerSplash.Instance.editorShapesCamera.transform
                        .DOMove(parameters[i].v0, parameters[1].f).SetEase(ease1));
                }
                
            }

            // In Path mode, one Catmull-Rom path through every waypoint starts at time 0 and spans
            // the whole time instead.
            if (path && waypoints.Count > 0)
            {
                s.Insert(0f, ReferenceManagerSplash.Instance.editorShapesCamera.transform
                    .DOPath(waypoints.ToArray(), time, PathType.CatmullRom, PathMode.Full3D).SetEase(ease1));
            }
            
            // ease2 shapes the timeline of the whole sequence on top of each tween's ease1.
            s.SetEase(ease2);
            GameKit gameKit = GameMaker.Instance.ActiveGame as GameKit;
            // Reporting completion needs the active game to be a GameKit.
            s.OnComplete(() => gameKit.ItemIsComplete(sender, false, parameters[0].str));

            s.Play();
        }
    }
}
