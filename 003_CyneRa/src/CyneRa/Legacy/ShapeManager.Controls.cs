using System.Collections;
using System.Collections.Generic;
using PicaVoxel;
using UnityEngine;

namespace CyneRa.Legacy
{
	/// <summary>
	/// The manipulation controls around the selection: the shape UI icons (move, scale, rotate,
	/// shear, menu, delete...) are shown and placed on the selection's box, which is given in the
	/// canvas's space.
	/// </summary>
	public partial class ShapeManager : MonoBehaviour
	{
		/// <summary>
		/// The icons that stand on the selection box, with where each goes, in units of the box's
		/// extents along the control axes (right, up) worked out by EvaluateMode.
		/// </summary>
		static readonly Dictionary<ShapeUIType, Vector2> ControlIconPlaces = new Dictionary<ShapeUIType, Vector2>
		{
			{ ShapeUIType.MoveIcon, new Vector2(0f, 0f) },
			{ ShapeUIType.ScaleIcon, new Vector2(1f, -1f) },
			{ ShapeUIType.RotateIcon, new Vector2(1f, 1f) },
			{ ShapeUIType.ShearIcon, new Vector2(-1f, -1f) },
			{ ShapeUIType.MenuIcon, new Vector2(-1f, 1f) },
			{ ShapeUIType.MoveLeftIcon, new Vector2(-1f, 0f) },
			{ ShapeUIType.MoveRightIcon, new Vector2(1f, 0f) },
			{ ShapeUIType.MoveUpIcon, new Vector2(0f, 1f) },
			{ ShapeUIType.MoveDownIcon, new Vector2(0f, -1f) },
		};

		GameObject CachedShapeUI(ShapeUIType type)
		{
			GameObject icon;
			return cachedShapeUIs != null && cachedShapeUIs.TryGetValue(type, out icon) ? icon : null;
		}

		/// <summary>
		/// Shows or hides the selection's control icons.
		/// </summary>
		public void SetActiveManipulationControls(bool active)
		{
			foreach (ShapeUIType type in ControlIconPlaces.Keys)
			{
				GameObject icon = CachedShapeUI(type);
				if (icon != null && icon.activeSelf != active)
				{
					icon.SetActive(active);
				}
			}
		}

		/// <summary>
		/// Places the control icons on a box in the canvas's space and shows them; with nothing
		/// selected they are hidden.
		/// </summary>
		public void CreateManipulationControls(Bounds bounds, Quaternion rotation, bool global)
		{
			if (selectedShapes.Count == 0 && !designDisplaySelected)
			{
				HideManipulationControls();
				return;
			}

			EvaluateMode();
			PlaceControlIcons(bounds, rotation, shapeCanvas.canvas);
		}

		void PlaceControlIcons(Bounds bounds, Quaternion rotation, Transform space)
		{
			Vector3 right = selectionControlsRightNormalised == Vector3.zero ? Vector3.right : selectionControlsRightNormalised;
			Vector3 up = selectionControlsUpNormalised == Vector3.zero ? Vector3.up : selectionControlsUpNormalised;
			foreach (KeyValuePair<ShapeUIType, Vector2> place in ControlIconPlaces)
			{
				GameObject icon = CachedShapeUI(place.Key);
				if (icon == null)
				{
					continue;
				}
				Vector3 local = bounds.center + rotation * Vector3.Scale(bounds.extents, place.Value.x * right + place.Value.y * up);
				icon.transform.position = space != null ? space.TransformPoint(local) : local;
				if (!icon.activeSelf)
				{
					icon.SetActive(true);
				}
			}
		}

		/// <summary>
		/// The controls for a voxel box (array coordinates of the current voxel volume).
		/// </summary>
		public void CreateVoxelManipulationControls(PicaVoxelBox box, Vector3 rotation, bool global)
		{
			if (box == null || World.Instance == null || World.Instance.modifyTerrain == null || World.Instance.modifyTerrain.voxelObject == null)
			{
				return;
			}
			Frame frame = World.Instance.modifyTerrain.voxelObject.GetCurrentFrame();
			if (frame == null)
			{
				return;
			}
			CreateVoxelManipulationControls(frame.GetVoxelWorldPosition(box.BottomLeftFront), frame.GetVoxelWorldPosition(box.TopRightBack), rotation, global);
		}

		/// <summary>
		/// The controls for a voxel box given by its corner voxels' world positions.
		/// </summary>
		public void CreateVoxelManipulationControls(Vector3 boundsMin, Vector3 boundsMax, Vector3 rotation, bool global)
		{
			Bounds bounds = new Bounds((boundsMin + boundsMax) * 0.5f, Vector3.zero);
			bounds.Encapsulate(boundsMin);
			bounds.Encapsulate(boundsMax);
			EvaluateMode();
			PlaceControlIcons(bounds, Quaternion.Euler(rotation), null);
		}

		/// <summary>
		/// After a frame (once the selection's layout has settled) the icons follow the current
		/// selection.
		/// </summary>
		public IEnumerator SetIconState()
		{
			yield return null;
			if (selectedShapes.Count > 0)
			{
				CreateManipulationControls(currentSelectionBounds, currentSelectionWorldRotation, IsGlobalPosition);
			}
			else
			{
				SetActiveManipulationControls(false);
			}
		}

		/// <summary>
		/// A shape UI object made from a prefab, under parent (the manager when null).
		/// </summary>
		public GameObject CreateShapeUIPrefab(GameObject prefab, string objectName, Transform parent)
		{
			GameObject created = prefab != null ? Instantiate(prefab) : new GameObject();
			created.name = objectName;
			created.transform.SetParent(parent != null ? parent : transform, false);
			return created;
		}
	}
}
