/*
 * Handles a click on a polygon's context-wheel button. It first checks that the polygon's surface
 * is loaded. It then does one of three things: reopens that surface for sketching and starts the
 * slerp to its plane, shows a toast with the polygon's area, or deletes the polygon by removing
 * its deletable points as one undoable node deletion. When no point can be deleted, a localized
 * info popup is queued instead. The base click handling runs last in every case.
 */
using Custom.ContextWheel;
using Custom.Tool;
using CyneRa.Actions;
using CyneRa.PrintCheck;
using Sketch.Components;
using Sketch.Core;
using Sketch.Helper;
using Sketch.UI;
using Sketch.UI.ContextWheel;
using UnityEngine;

namespace Sketch.Data.ContextWheel
{
    [CreateAssetMenu(fileName = "PolygonContextWheelAction", menuName = "CustomContextWheel/Actions/PolygonContextWheelAction", order = 1)]
    public class SketchPolygonContextWheelAction : SketchContextWheelBaseAction
    {
        public PolygonContextWheelActionType actionType;

        public override void OnActionClick(GenericContextWheel parentContextWheel, GenericContextWheelButton parentBtn)
        {
            // The wheel must be a SketchPolygonContextWheel whose CustomData is a PolygonShape, or
            // the as-casts give null and the next line throws.
            var polygon = (parentContextWheel as SketchPolygonContextWheel).CustomData as PolygonShape;

            if (DrawingManager.LoadedSurfaces.ContainsKey(polygon.SurfaceId))
            {
                var targetSurface = DrawingManager.LoadedSurfaces[polygon.SurfaceId];

                if (targetSurface != null)
                {
                    switch (actionType)
                    {
                        case PolygonContextWheelActionType.EditSketch:

                            DrawingManager.Instance.CreateAndLoadSketchSurface(targetSurface.SurfaceData);
                            DrawingManager.ChangeSketchState(SketchStateType.SlerpToPlane);

                            break;
                        case PolygonContextWheelActionType.ShowInfo:

                            // A negative area prints N/A. Otherwise the unit-converted area is
                            // shown to two decimals, so a converted 12.3456 reads 12.35, followed
                            // by the square-unit suffix.
                            var areaOfMesh = PrintCheckHelper.AreaOfMesh(polygon.AttachedMeshFilter.sharedMesh);

                            PopupGenerator.ShowSketchToast($"{SmartLocalization.LanguageManager.Instance.GetTextValue("PopupLabelClosedPolygonArea")} {(areaOfMesh < 0 ? "N/A" : $"{ImperialUnitHelper.ToDisplayValueSq(areaOfMesh):F2}")}{DrawingManager.GetUnitSuffixSq()}");
                            break;
                        case PolygonContextWheelActionType.Delete:

                            DeleteSelectedObject(polygon);

                            break;
                    }
                }
            }

            base.OnActionClick(parentContextWheel, parentBtn);
        }
        protected override void DeleteSelectedObject(UnityEngine.Object targetObject)
        {
            var targetPolygon = targetObject as PolygonShape;

            var deletablePoints = targetPolygon.GetDeletablePoints();

            // A null or empty list leads to the info popup instead of a deletion.
            if(deletablePoints != null && deletablePoints.Count > 0)
            {
                var surfaceId = targetPolygon.SurfaceId;
                // The indexer relies on the surface being loaded, which OnActionClick checks
                // before it calls this method.
                var surface = DrawingManager.LoadedSurfaces[surfaceId];
                var deleteNodeAction = new SketchAction_DeleteNode(surface, deletablePoints);

                // Execute, record in history, then notify: the same sequence as the other undoable
                // wheel actions.
                deleteNodeAction.InstantExecute();
                deleteNodeAction.ApplyToHistory();
                deleteNodeAction.NotifyChanges();

                //Deselect node
                SketchCameraManager.TransformGizmo2D.ClearTargets();

                //Refresh Splines on surface
                SketchOnSurface.RebuildSplinesOnSurface(surface);
                SketchOnSurface.RebuildPolyMeshOnSurface(surface);
            }
            else
            {
                var data = new SketchMessageInfoContainer
                {
                    TitleTextLocalised = SmartLocalization.LanguageManager.Instance.GetTextValue("LabelInfo"),
                    BodyTextLocalised = SmartLocalization.LanguageManager.Instance.GetTextValue("PopupLabelRemovingPolygon")
                };

                PopupGenerator.QueuePopupWithData("SketchMessagePopup", data);
            }
        }
    }
}
