/*
 * Turns a note shape's object toward the editor shapes camera each frame while its data model's
 * facesCamera flag is set. SetNoteData must run first, because it caches the view, the shape data
 * and the camera transform that Update and FacesToCamera read. FacesToCamera either eases the
 * rotation over time or snaps it and writes the snapped rotation back to the view and data model.
 */
using UnityEngine;
using CyneRa.Legacy;

namespace CyneRa.Drawing
{
	public class AnnotationShapeFaceCamera : MonoBehaviour 
	{
		public float rotationSpeed = 5f;
		public Vector3 rotationOffset = new Vector3(90, 90, -90);
		public NoteShape noteShape;
		DataModel.DataModelShapeBase _noteData;
		Transform _to;
		ViewShape _view;
		bool _doFaceCamera;
		
		public int ShapeId => _noteData.shapeID;


		void Update()
		{
			if (_doFaceCamera)
			{
				FacesToCamera(true);
			}
			
			// The flag is copied after the rotation step, so a change to facesCamera only takes
			// effect on the next frame.
			if (_noteData.facesCamera != _doFaceCamera)
			{
				_doFaceCamera = _noteData.facesCamera;
			}
		}

		public void SetNoteData(ViewShape viewShape)
		{
			_view = viewShape;
			_noteData = viewShape.dataModelShape.modelBase;
			_to = ReferenceManagerSplash.Instance.editorShapesCamera.transform;
		}

		public void FacesToCamera(bool slerp)
		{
			var to = _to.position;

			var m = _view.transform.localToWorldMatrix;
			var aCenter = m.MultiplyPoint(_view.meshForDisplay.bounds.center);
			
			// The look direction runs from the world-space centre of the display mesh bounds to
			// the camera, with the canvas's backward vector as up.
			var rot = Quaternion.LookRotation(to - aCenter, -ShapeManager.Instance.shapeCanvas.canvas.transform.forward);
			rot *= Quaternion.Euler(rotationOffset);
			// The angle is measured before the rotation is applied, so bounds are recalculated
			// while the object is still more than 0.1 degrees from its target.
			var angle = Quaternion.Angle(rot, this.transform.rotation);

			if (slerp)
			{
				transform.rotation = Quaternion.Slerp(transform.rotation, rot, Time.deltaTime * rotationSpeed);
			}
			else
			{
				transform.rotation = rot;
				_view.SetSnapRotation(transform.rotation, ShapeManager.Instance.CurrentTime);
				_view.dataModelShape.SetRotation(ShapeManager.Instance.CurrentTime, 0);
			}

			if (angle > 0.1f)
			{
				ShapeManager.Instance.CalculateBounds();
			}
		}
	}
}
