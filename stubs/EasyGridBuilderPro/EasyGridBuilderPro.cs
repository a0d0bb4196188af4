// Stand-in for LorleVia.EasyGridBuilderPro.EasyGridBuilderPro (Easy Grid Builder Pro): a placement grid; keeps its mode and
// the buildable chosen; the pointer is taken from the stand-in Input, snapped to the cell size on the y = origin plane.
using UnityEngine;

namespace LorleVia.EasyGridBuilderPro
{
    public class EasyGridBuilderPro : MonoBehaviour
    {
        public float cellSize = 1f;

        public GridMode gridMode { get; private set; }
        public string activeBuildableName { get; private set; }
        public int placedCount { get; private set; }

        public void SetGridModeReset() { gridMode = GridMode.None; }
        public void SetGridModeBuilding() { gridMode = GridMode.BuildMode; }
        public void SetGridModeDestruction() { gridMode = GridMode.DestructMode; }

        public void TriggerBuildableListUI(string buildableName) { activeBuildableName = buildableName; }

        public void TriggerBuildableDestroy() { activeBuildableName = null; }

        public void TriggerBuildablePlacement()
        {
            if (gridMode == GridMode.BuildMode && !string.IsNullOrEmpty(activeBuildableName)) placedCount++;
        }

        /// <summary>True when the chosen buildable can't be placed (no buildable, or not building).</summary>
        public bool NotPlaceableVisualCallerBuildableFreeObject()
        {
            return gridMode != GridMode.BuildMode || string.IsNullOrEmpty(activeBuildableName);
        }

        public bool IsPointerOverUI()
        {
            var eventSystem = UnityEngine.EventSystems.EventSystem.current;
            return eventSystem != null && eventSystem.IsPointerOverGameObject();
        }

        public Vector3 GetMouseWorldSnappedPosition()
        {
            var cam = Camera.main;
            if (cam == null) return Vector3.zero;
            var ray = cam.ScreenPointToRay(Input.mousePosition);
            var plane = new Plane(Vector3.up, transform.position);
            if (!plane.Raycast(ray, out float distance)) return Vector3.zero;
            Vector3 p = ray.GetPoint(distance);
            float size = cellSize <= 0f ? 1f : cellSize;
            return new Vector3(Mathf.Round(p.x / size) * size, p.y, Mathf.Round(p.z / size) * size);
        }
    }
}
