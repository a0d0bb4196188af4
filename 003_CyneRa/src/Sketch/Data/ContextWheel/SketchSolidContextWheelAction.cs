/*
 * Handles a click on a solid shape's context-wheel button. By action type it either starts a new
 * sketch surface at the last clicked hit point and normal, or deletes or clones the solid together
 * with its group as an undoable action. The remaining case shows a toast with the solid's volume
 * and a display name cut to 20 characters. The base click handling runs after every case.
 */
using Custom.ContextWheel;
using Custom.Tool;
using CyneRa.Actions;
using CyneRa.Legacy;
using CyneRa.PrintCheck;
using Sketch.Components;
using Sketch.Core;
using Sketch.Helper;
using Sketch.UI;
using Sketch.UI.ContextWheel;
using Sketch.UI.Hierarchy;
using System;
using UnityEngine;

namespace Sketch.Data.ContextWheel
{
    [CreateAssetMenu(fileName = "SolidContextWheelAction", menuName = "CustomContextWheel/Actions/SolidContextWheelAction", order = 1)]
    public class SketchSolidContextWheelAction : SketchContextWheelBaseAction
    {
        public SolidContextWheelActionType actionType;

        public override void OnActionClick(GenericContextWheel parentContextWheel, GenericContextWheelButton parentBtn)
        {
            var solidShape = (parentContextWheel as SketchSolidContextWheel).CustomData as SolidShape;

            switch (actionType)
            {
                case SolidContextWheelActionType.SketchSurface:

                    // This case does not use the solid at all; the plane comes from the last
                    // recorded click hit point and normal.
                    var surfaceData = new SurfaceData(SketchOnSurface.LastClickHitNormal, SketchOnSurface.LastClickHitPoint, null);

                    DrawingManager.Instance.CreateAndLoadSketchSurface(surfaceData);
                    DrawingManager.ChangeSketchState(SketchStateType.SlerpToPlane);

                    break;
                case SolidContextWheelActionType.RemoveSolid:

                    // The targets come from SketchGroupHelper with the group included, not just
                    // the clicked solid.
                    var deleteShapeAction = new ShaperAction_DeleteType(SketchGroupHelper.GetShapeGameObjectsIncludingGroup(solidShape), (ShapeCanvas)DrawingManager.SketchDesignDataHandler.SketchShapeCanvas, false);

                    deleteShapeAction.InstantExecute();
                    deleteShapeAction.ApplyToHistory();
                    deleteShapeAction.NotifyChanges();

                    SketchCameraManager.TransformGizmo3D.ClearTargets();

                    break;
                case SolidContextWheelActionType.Clone:

                    var cloneAction = new StereoAction_CloneSolidShape(SketchGroupHelper.GetShapesIncludingGroup(solidShape), DrawingManager.SketchDesignDataHandler.SketchShapeCanvas, true);

                    cloneAction.InstantExecute();
                    cloneAction.ApplyToHistory();
                    cloneAction.NotifyChanges();

                    break;
                case SolidContextWheelActionType.ShowInfo:

                    var areaOfMesh = PrintCheckHelper.GetLocalVolumeOfMesh(solidShape.AttachedMeshFilter.sharedMesh);

                    Vector3 scale = solidShape.transform.localScale;
                    // Only the shape's own local scale is applied. Scale (2, 1, 3) gives a factor
                    // of 6, so a local volume of 0.5 becomes 3. One negative axis makes the
                    // product negative.
                    float scaleFactor = scale.x * scale.y * scale.z;

                    areaOfMesh *= scaleFactor;

                    // Zero or negative volume prints N/A, which includes a shape mirrored on one
                    // scale axis.
                    string sizeString = areaOfMesh > 0 ? $"{ImperialUnitHelper.ToDisplayValueCubed(areaOfMesh):F2}" : "N/A";

                    string defaultName = SketchOtherDataHelper.GetDefaultSolidShapeDisplayName(solidShape.LocalSketchViewShape);
                    string fullName = SketchOtherDataHelper.ResolveDisplayName(DrawingManager.SketchDesignDataHandler.LoadedDesign, solidShape.LocalSketchViewShape.dataModelShape.modelBase.shapeID, defaultName);

                    // A name over 20 characters is cut to its first 20 and shown with ...
                    // appended, so a 25-character name shows 20 characters plus the dots.
                    string displayName = fullName.Substring(0, Math.Min(fullName.Length, 20));

                    PopupGenerator.ShowSketchToast($"[{displayName}{(fullName.Length > 20 ? "..." : "")}]: {SmartLocalization.LanguageManager.Instance.GetTextValue("PopupLabelClosedSolid", false)}{sizeString}{DrawingManager.GetUnitSuffixCubed()}");

                    break;
            }

            base.OnActionClick(parentContextWheel, parentBtn);
        }
    }
}
