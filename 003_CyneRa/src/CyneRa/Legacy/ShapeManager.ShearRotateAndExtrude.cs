using System.Collections.Generic;
using System;
using CyneRa;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.Events;
using DataModel;



namespace CyneRa.Legacy 
{
	public partial class ShapeManager : MonoBehaviour 
	{
		public void ScaleShapeByEdge(float applyValue, MoveDirectionType dragDirection)
		{
            // The flag makes the points go out once per control per instance, and only while
            // online.
            if (SocialManager.Instance.m_bIsConnectedToInternet) //Award Free Points
            {
                if (!_usedScale)
                {
                    _usedScale = true;
                    SocialManager.Instance.AwardPoints("used_control_scale", null, false, -1);
                }
            }

			ActionBegun ();
			Vector3 dimensionsChange = currentSelectionBounds.size;
			Vector3 sizeFactor = Vector3.zero;

			GameObject shape = GetGroupKing();

			if (shape == null) {
				Debug.LogError ("Scaling with no object selected.");
				return;
			}

			ViewShape vs = shape.GetComponent<ViewShape> ();

			int dimenDir = -1;  //0=x, 1=y, 2=z
			// -1 means no edge drag. No dimension is replaced and dimenDir stays -1, so only the
			// clamp below can change the size. Under proportional scaling the z factor is then
			// used.
			if (applyValue != -1f) 
			{
				Vector3 flipVec= new Vector3(vs.dataModelShape.modelBase.isFlipped?-1: 1, vs.dataModelShape.modelBase.isFlippedY?-1:1, vs.dataModelShape.modelBase.isFlippedZ?-1:1);

				//Update the selection action pivot based on the control we are using to scale with.
				if (dragDirection == MoveDirectionType.Left) 
				{
					// Each branch places the pivot on the edge opposite the dragged control, so
					// that edge stays fixed while the dragged edge moves. flipVec mirrors the
					// pivot for flipped shapes.
					Vector3 newPivot = Vector3.Scale(Vector3.Scale (currentSelectionBounds.extents, selectionTopLeftNormalised -1f*selectionControlsUpNormalised + 2f*selectionControlsRightNormalised),flipVec);
					selectionActionPivot = shape.transform.localToWorldMatrix.MultiplyPoint (currentSelectionBounds.center+newPivot );
				} 
				else if (dragDirection == MoveDirectionType.Right) 
				{
					Vector3 newPivot = Vector3.Scale(Vector3.Scale (currentSelectionBounds.extents, selectionTopLeftNormalised-1f*selectionControlsUpNormalised),flipVec);
					selectionActionPivot = shape.transform.localToWorldMatrix.MultiplyPoint (currentSelectionBounds.center+newPivot );
				}
				else if (dragDirection == MoveDirectionType.Up)
				{
					Vector3 newPivot = Vector3.Scale(Vector3.Scale (currentSelectionBounds.extents, selectionTopLeftNormalised-2f*selectionControlsUpNormalised-1f*selectionControlsRightNormalised),flipVec);
					selectionActionPivot = shape.transform.localToWorldMatrix.MultiplyPoint (currentSelectionBounds.center+newPivot );
				}
				else if (dragDirection == MoveDirectionType.Down)
				{
					Vector3 newPivot = Vector3.Scale(Vector3.Scale (currentSelectionBounds.extents, selectionTopLeftNormalised-1f*selectionControlsRightNormalised),flipVec);
					selectionActionPivot = shape.transform.localToWorldMatrix.MultiplyPoint (currentSelectionBounds.center+newPivot );
				}


				//Set the dimension we are going to warp to the incoming 'applyValue', and choose the scale factors for the other 2 dimensions - the dominant dimension is chosen because it dictates the relationship between dragging and scaling better.
				dimensionsChange=currentSelectionBounds.size;
				if (dragDirection == MoveDirectionType.Left || dragDirection == MoveDirectionType.Right) 
				{
					// The first nonzero component of the control axis decides which local size the
					// dragged value replaces. This assumes the control axes line up with local
					// axes.
					if (selectionControlsRightNormalised.x != 0f) 
					{
						dimensionsChange.x = applyValue;
						dimenDir = 0;
					}
					else if (selectionControlsRightNormalised.y != 0f) 
					{
						dimensionsChange.y = applyValue;
						dimenDir = 1;
					}
					else 
					{
						dimensionsChange.z = applyValue;
						dimenDir = 2;
					}
				}
				else if (dragDirection == MoveDirectionType.Up || dragDirection == MoveDirectionType.Down)
				{
					if (selectionControlsUpNormalised.y != 0f) 
					{
						dimensionsChange.y = applyValue;
						dimenDir=1;
					}
					else if (selectionControlsUpNormalised.x != 0f)
					{
						dimensionsChange.x = applyValue;
						dimenDir=0;
					}
					else 
					{
						dimensionsChange.z = applyValue;
						dimenDir=2;
					}
				}
			}



			//Clamp the size to help ensure a minimum physical representation of the bounds and a maxmimum size in general
			dimensionsChange.x = Mathf.Clamp(dimensionsChange.x, minimumShapeScale, HeroEditor.Instance.inPartSubedit ? maximumHeroPartScale : maximumShapeScale);
			dimensionsChange.y = Mathf.Clamp(dimensionsChange.y, minimumShapeScale, HeroEditor.Instance.inPartSubedit ? maximumHeroPartScale : maximumShapeScale);
			dimensionsChange.z = Mathf.Clamp(dimensionsChange.z, minimumShapeScale, HeroEditor.Instance.inPartSubedit ? maximumHeroPartScale : maximumShapeScale);



			//calculate a scale factor based on how much, relatively, the bounds need to change in local space.
			sizeFactor = Vector3.zero;

			// Each factor is the target size over the current size. For example, a size of 2
			// dragged to 3 gives 1.5.
			sizeFactor = new Vector3(dimensionsChange.x/currentSelectionBounds.size.x, dimensionsChange.y/currentSelectionBounds.size.y, dimensionsChange.z/currentSelectionBounds.size.z);

			//cap this factor if we are scaling proportional (forcing uniform scalar).
			if( GetOptionScaleProportional() )
			{


				float scalingFactor;
				switch(dimenDir)
				{
					case 1:
						scalingFactor=sizeFactor.y;
						break;
					case 0:
						scalingFactor=sizeFactor.x;
						break;
					default:
						scalingFactor=sizeFactor.z;
						break;
				}
				// Proportional scaling applies the dragged dimension's factor to all three axes
				// and moves the pivot to the bounds centre, so the shape grows evenly.
				sizeFactor = Vector3.one*scalingFactor;
				selectionActionPivot = shape.transform.localToWorldMatrix.MultiplyPoint (currentSelectionBounds.center);
			}

			foreach(GameObject g in selectedShapes)
			{
				ViewShape vs2 = g.GetComponent<ViewShape> ();

				//Restrict growth of large shapes during the hair tutorial
				if(PopupTutorials.Instance.PopupTutorialActive && PopupTutorials.Instance.ActiveTutorialName=="Grow your hair" && GetOptionScaleProportional() && vs2.dataModelShape.GetScale(currentTime).x > 37f)
					sizeFactor =Vector3.Min(Vector3.one,sizeFactor);
				
						
				vs2.Scale (selectionActionPivot,sizeFactor, false, currentTime);
			}

			// Later drags and the scale sound below both read the selection bounds, so they are
			// recalculated right after the shapes change.
			CalculateBounds ();

			// The wireframe is dropped once the shape changes, as it no longer matches the shape.
			vs.RemoveWireframeObject();

			PlayScaleSounds (vs, sizeFactor);
		}


		//This is used when we want to make sure the selected shapes are at least the minimum size.  Useful for governing the pivot behaviour when using force scaling.
		public void AssureMinimalShapeSize(List<GameObject> shapes)
		{
			foreach (GameObject shape in shapes) 
			{
				ViewShape vs2 = shape.GetComponent<ViewShape> ();
				vs2.AssureMinimalSize (selectionActionPivot, currentTime);
			}

			CalculateBounds ();
		}


		public void ShearShape(Vector3 currentMousePos, Vector3 previousMousePos)
		{
            if (SocialManager.Instance.m_bIsConnectedToInternet) //Award Free Points
            {
                if (!_usedShear)
                {
                    _usedShear = true;
                    SocialManager.Instance.AwardPoints("used_control_shear", null, false, -1);
                }
            }

			ActionBegun ();
			
			GameObject shape = GetGroupKing();

			if (shape == null) 
			{
				Debug.LogWarning ("Attempted shear with no shape selected. Should never get here");
				return;
			}

			ViewShape vs = shape.GetComponent<ViewShape> ();

			Vector3 forward = shape.transform.worldToLocalMatrix.MultiplyVector (currentMousePos - previousMousePos);

			Vector2 newShearForces = Vector2.zero;

			if (_mode != EnuManipulationMode.RovingControls) 
			{
				newShearForces = new Vector2 (forward.x, 0f);
			} 
			else 
			{
				// With roving controls, the drag is measured along the control's right axis
				// instead of local x.
				newShearForces = new Vector2 (Vector3.Dot(selectionControlsRightNormalised, forward) , 0f);
			}

			// For example, a local drag of 20 along the control axis gives a shear of 1.
			newShearForces *= 0.05f;

			foreach(GameObject g in selectedShapes)
			{
				ViewShape vs2 = g.GetComponent<ViewShape> ();
				vs2.Shear (selectionActionPivot, newShearForces, currentTime);
			}

			CalculateBounds ();
			vs.RemoveWireframeObject();
		}


        public void RotateShape(Vector3 currentMousePos, Vector3 previousMousePos)
        {
            if (selectedShapes.Count <= 0)
                return;

            ActionBegun();

            if (SocialManager.Instance.m_bIsConnectedToInternet) //Award Free Points
            {
                if (!_usedRotate)
                {
                    _usedRotate = true;
                    SocialManager.Instance.AwardPoints("used_control_rotate", null, false, -1);
                }
            }

            GameObject shape = GetGroupKing();


            //If there is no shape selected then go back, should never get here
            if (shape == null)
            {
                Debug.LogWarning("Attempted rotate with no shape selected. Should never get here!");
                return;
            }



            Vector3 forward = shape.transform.worldToLocalMatrix.MultiplyVector(currentMousePos - previousMousePos);
            // The y component is flipped to turn a screen-down drag into the matching rotation
            // direction.
            forward.y = -forward.y;


            //If rotating in plane, we just need to generate a rotation angle based on the x dimension (with y flipped), since the center of rotation can be considered anywhere along the rotation axis..
            //if rotating in roving mode, find center of rotation, and given current previous moust positions, rotate the shape and modify the current positions to reflect the new ones.

            Vector3 rotateCentre = GetRotateCentre(shape);
            Vector3 relativePreviousMousePos = previousMousePos - rotateCentre;

            Vector3 relativeCurrentMousePos = currentMousePos - rotateCentre;
            Vector3 rotateForward = GetRotateForward(shape);

            float forwardAngleDelta = Vector3.Angle(relativePreviousMousePos, relativeCurrentMousePos);

            Vector3 crossProduct = Vector3.Cross(relativePreviousMousePos, rotateForward);
            // The sign comes from the cross product with the rotation axis, because Vector3.Angle
            // is never negative.
            if (Vector3.Dot(relativeCurrentMousePos, crossProduct) < 0)
                forwardAngleDelta = -forwardAngleDelta;




            // The start angle and origin transform are captured only on the first call while the
            // lock is false. Later calls in the same drag only add to CachedRotationDelta.
            if (!StartAngleLock)
            {
                StartAngleLock = true;

                Vector3 argDir = selectionControlsRightNormalised - selectionControlsUpNormalised;
                CachedStartRotationAngle = Vector3.Angle(argDir, selectionControlsUpNormalised);

                if (cachedOriginMatrix == null)
                {
                    cachedOriginMatrix = new GameObject("Cached Transform").transform;
                    cachedOriginMatrix.SetParent(shapeCanvas.canvas);
                }
                cachedOriginMatrix.localPosition = shape.transform.localPosition;
                cachedOriginMatrix.localRotation = shape.transform.localRotation;
                cachedOriginMatrix.localScale = shape.transform.localScale;
            }

            CachedRotationDelta += forwardAngleDelta;

            DrawCircle(shape, CachedRotationDelta);

            RotateShapeByAngle(forwardAngleDelta, rotateForward, shape); //rotate about current.
          
             
        }



        //Rotate about the inferred pivot for this rotation mode
        //angle is in degrees
        public void RotateShapeByAngle(float angle, Vector3 rotateForward, GameObject shape = null)
        {
            //Find the center of rotation - the rotating routine expects the pivot to be outside of the shape in local space, we treat the shape as a hemisphere, meaning the pivot must be outside local AABB
            if (!shape)
                shape = GetGroupKing("");

            Vector3 rotateCentre = GetRotateCentre(shape);

            RotateShapeByAngle(angle, rotateForward, rotateCentre, shape); //rotate about current.
        }
        
        //Rotate about the provided pivot.
        //angle is in degrees
        public void RotateShapeByAngle(float angle, Vector3 rotateForward, Vector3 rotateCentre, GameObject shape = null)
        {

            if (!shape)
                shape = GetGroupKing("");


            foreach(GameObject g in selectedShapes)
            {
                ViewShape vs2 = g.GetComponent<ViewShape>();

                if (_mode != EnuManipulationMode.RovingControls)
                {

                    vs2.Rotate(rotateCentre, angle, currentTime);
                }
                else
                {

                    // The 3D rotation is built about the control's forward axis, with the angle
                    // negated to match the sign convention used by the plane path.
                    vs2.Rotate3D(rotateCentre, Quaternion.AngleAxis(-angle, rotateForward), currentTime);
                }

                // This runs once per selected shape, so a larger selection triggers the sound more
                // times per step.
                PlayRotateSounds(angle);
            }

            CalculateBounds();
        }


        public void RotateShapeByEuler(Vector3 rotateEulers, GameObject shape)
        {
            Vector3 rotateCentre = GetRotateCentre(shape);

            foreach (GameObject g in selectedShapes)
            {
                ViewShape vs2 = g.GetComponent<ViewShape>();

                vs2.Rotate3DEuler(rotateCentre, rotateEulers, currentTime);
            }

            CalculateBounds();
        }

        private Vector3 GetRotateCentre(GameObject shape)
        {
            Vector3 rotateCentre = Vector3.zero;

            if (_mode != EnuManipulationMode.RovingControls)
            {
                // In plane mode the pivot is the +z face centre of the bounds. Any point along the
                // view axis gives the same 2D rotation.
                rotateCentre = shape.transform.localToWorldMatrix.MultiplyPoint(currentSelectionBounds.center + new Vector3(0f, 0f, currentSelectionBounds.extents.z));
            }
            else
            {
                //Get the global centre of rotation - the top left corner(in local space)
                Vector3 newPivot = Vector3.Scale(currentSelectionBounds.extents, selectionTopLeftNormalised - selectionControlsUpNormalised + selectionControlsRightNormalised);
                rotateCentre = shape.transform.localToWorldMatrix.MultiplyPoint(currentSelectionBounds.center + newPivot);
            }

            return rotateCentre;
        }

        private Vector3 GetRotateForward(GameObject shape)
        {
            Vector3 rotateForward = Vector3.zero;

            if (_mode != EnuManipulationMode.RovingControls)
            {
                rotateForward = shape.transform.forward;
            }
            else
            {
                rotateForward = currentSelectionWorldRotation * selectionControlsForwardNormalised;
            }

            return rotateForward;
        }


		public void ExtrudeShape(Vector3 currentMousePos, Vector3 previousMousePos, float forcedZDimension = -1f, GameObject joinedShape = null)
		{
            if (SocialManager.Instance.m_bIsConnectedToInternet) //Award Free Points
            {
                if (!_usedExtrude)
                {
                    _usedExtrude = true;
                    SocialManager.Instance.AwardPoints("used_control_extrude", null, false, -1);
                }
            }

			ActionBegun ();
			GameObject shape;
			if (joinedShape == null)
					shape = GetGroupKing (); //this is grabbing the king
			else
				shape = joinedShape;
			
			if (shape == null)
			{
				Debug.LogWarning ("Attempted extrude with no shape selected. We should never get here!");
				return;
			}

			ViewShape vs = shape.GetComponent<ViewShape> ();

			//Get the local space delta mouse position
			Vector3 forward = shape.transform.worldToLocalMatrix.MultiplyVector (currentMousePos - previousMousePos);

			//We have a locked horizontal plane, there is not reason we'll need anything but z change.
			forward.x = 0.0f;
			forward.y = 0.0f;

			float zDimension = currentSelectionBounds.size.z;

			float scaleFactorToUse;

			// -1 means no forced depth. Any other value is the target depth in local units.
			if (forcedZDimension != -1f) 
			{
				scaleFactorToUse = forcedZDimension / zDimension;
				
			}
			else
				scaleFactorToUse = (zDimension - forward.z) / zDimension;


			//Clamp to min and max heights
			if (zDimension * scaleFactorToUse < minimumShapeHeight)
				scaleFactorToUse = minimumShapeHeight / zDimension;

			if (zDimension * scaleFactorToUse > maximumShapeHeight)
				scaleFactorToUse = maximumShapeHeight / zDimension;

			// The pivot is the +z face centre of the selection bounds, taken through the transform
			// of the shape being extruded.
			Vector3 pivot = vs.transform.localToWorldMatrix.MultiplyPoint(currentSelectionBounds.center +   new Vector3 (0f, 0f, currentSelectionBounds.extents.z));
			foreach(GameObject g in selectedShapes)
			{
				ViewShape vs2 = g.GetComponent<ViewShape> ();
                // The return value is unused. The call only makes sure the mesh data is cached
                // before Scale reads it.
                MeshManager.Instance.GetMeshData(vs2.dataModelShape.modelBase.meshUID);//make sure mesh data is cached
				vs2.Scale (pivot, new Vector3 (1f, 1f, scaleFactorToUse), false, currentTime);
			}

			CalculateBounds ();
		}

		public void RaiseShape(Vector3 currentMousePos, Vector3 previousMousePos)
		{
			ActionBegun ();

			//Award Free Points
			if (SocialManager.Instance.m_bIsConnectedToInternet) {
				if (!_usedRaise) {
					_usedRaise = true;
					SocialManager.Instance.AwardPoints ("used_control_raise", null, false, -1);
				}
			}

			GameObject shape = GetGroupKing();

			if (shape == null) 
			{
				Debug.LogWarning ("Attempted RaiseShape with nothing selected. Should never get here!");
				return;
			}

			//Get the local space delta mouse position
			Vector3 forward = shape.transform.worldToLocalMatrix.MultiplyVector (currentMousePos - previousMousePos);

			//We have a locked horizontal plane, there is not reason we'll need anything but z change.
			forward.x = 0.0f;
			forward.y = 0.0f;


			//Get the forward direction in world space which we'll move on
			Vector3 worldForward = shape.transform.localToWorldMatrix.MultiplyVector (forward);// in world space

			//Now its all good, lets update the half height and position
			foreach(GameObject g in selectedShapes)
			{
				ViewShape vs2 = g.GetComponent<ViewShape> ();
				// The world-space move is along the shape's local z only, because x and y were
				// zeroed above.
				vs2.Move (worldForward, currentTime, false, true);
			}
			CalculateBounds ();
		}

		public void ResetRaise(bool stackOnShapes = true)
		{
			if (selectedShapes.Count == 0 || selectedShapes[0] == null) 
			{
				Debug.LogWarning ("ResetRaise attempted with nothing selected. Should never get here");
				return;
			}

            GameObject firstSelectedShape = selectedShapes[0];
            //To reset raise, we find the collision somewhere along the forwards/ backwards direction of the object.
            ViewShape vs = firstSelectedShape.GetComponent<ViewShape> ();

			Bounds pivotBounds = vs.meshForDisplay.bounds;
			// The reference point is the centre of the shape's +z face in world space, taken from
			// the display mesh rather than the selection bounds.
			Vector3 zeroPositionPoint = firstSelectedShape.transform.localToWorldMatrix.MultiplyPoint (pivotBounds.center + new Vector3 (0f, 0f, pivotBounds.extents.z));

			// The first shape is taken off the Shapes layer during the casts so it cannot be hit
			// by itself. It is restored below, and no return happens between these two points.
			firstSelectedShape.layer = LayerMask.NameToLayer("Ignore Raycast");

			//A valid forwards or backwards point was found
			bool foundFrontOrBackPoint = false;

			Vector3 frontOrBackPoint = Vector3.zero; //a point we'll use to calculate distance in axis to shift

			if (stackOnShapes) {
				int layerMaskShapes = 1 << LayerMask.NameToLayer("Shapes");

				// The ray starts 100 units behind the shape along its forward axis, so shapes
				// lying on either side of it can be found.
				Ray sphereCastRay = new Ray (zeroPositionPoint - 100f*firstSelectedShape.transform.forward, firstSelectedShape.transform.forward);

				RaycastHit firstHit;
				// This value is passed to SphereCast as the sphere radius. A wide sphere keeps the
				// cast from starting inside geometry and from slipping through gaps.
				float sphereDiameter = 10f*shapeCanvas.canvas.lossyScale.x; //default circle r=5 * shapeCanvas.lossyScale (which is usually 1!)  - this cylinder is used to make sure we can see into a desired direction, while not being too precise - this just needs to be large enough to prevent getting inside geometry.
                if (Physics.SphereCast(sphereCastRay,sphereDiameter, out firstHit, Mathf.Infinity,layerMaskShapes))
                    
                { 
					foundFrontOrBackPoint = true;

                    //if the sphere cast hits any of the shapes that moving is going to move, or a child thereof, step along a bit until we hit something new.  (and go back..)
                    while (foundFrontOrBackPoint && (firstHit.collider.gameObject == firstSelectedShape || shapeCanvas.ShapeHasParent(firstHit.collider.gameObject, firstSelectedShape)))
                    {
                        sphereCastRay.origin = firstHit.point + surfaceThicknessThreshold * firstSelectedShape.transform.forward;

                        foundFrontOrBackPoint = Physics.Raycast(sphereCastRay, out firstHit, Mathf.Infinity, layerMaskShapes);
                    }

                    // The hit point is projected onto the ray line, so only the distance along the
                    // forward axis matters and the shape does not slide sideways.
                    frontOrBackPoint = sphereCastRay.origin + Vector3.Dot(firstHit.point - sphereCastRay.origin, sphereCastRay.direction) * sphereCastRay.direction;


                    // This adds a small world-z offset so the shape sits just off the surface it
                    // was dropped onto.
                    frontOrBackPoint.z += 0.1f;

                }
			}
			else
			{
				foundFrontOrBackPoint = true;
				// Without stacking, the shape is dropped to the world z = 0 plane at its current x
				// and y.
				frontOrBackPoint = new Vector3 (zeroPositionPoint.x, zeroPositionPoint.y, 0);
			}



			//Sphere cast hit something! Lets pick the valid ray, towards or away in z and align
			if (foundFrontOrBackPoint) //if we found a valid hit
			{ 
				foreach (GameObject g in selectedShapes)
				{
					// Every selected shape moves by the same delta, so the group keeps its layout
					// while the first shape's front face lands on the found point.
					g.GetComponent<ViewShape> ().Move (frontOrBackPoint - zeroPositionPoint, currentTime, true, true);
				}
			}

			firstSelectedShape.layer = LayerMask.NameToLayer("Shapes");

			CalculateBounds ();

			//Returns for ResetRaise are never undone
			anyActionMade = true;
		}

		public void RotateShape3D(Vector3 currentMousePos, Vector3 previousMousePos, Vector3 allowedAxes, bool useCameraAxis = false)
		{

			bool affectingImportedMesh = MeshImporter.Instance.panel.activeSelf && MeshImporter.Instance.CurrentObject != null;
			GameObject shape = affectingImportedMesh ? MeshImporter.Instance.CurrentObject : GetGroupKing();
			if (shape == null) {
				Debug.LogWarning ("Null shape in RotateShape3D");
				return;
			}
			
			ViewShape vs = shape.GetComponent<ViewShape>();

			Vector3 prePosition = shape.transform.position;

			//Find the center of rotation - the uncalibrated world position of the center of the bounds.

			Vector3 rotateInPlaceOrigin = shape.transform.localToWorldMatrix.MultiplyPoint(affectingImportedMesh ? vs.meshForDisplay.bounds.center : currentSelectionBounds.center);

			Quaternion newRotation = Quaternion.identity; //this is a (quaternion) output from the section below, as we will reuse the angle based rotation code.
			Vector3 usedRotationAxis; //the vector around which quat rotation happens
			float combinedAxisAngle = 0f;  //the forwards/bakcwards, left/right swing angle produced by horizontal and vertical mouse movement.
            if (currentShapeAction == ShapeActionType.Rotate3Dfree)
            {
                Vector3 planeFront = ReferenceManagerSplash.Instance.editorShapesCamera.transform.position - prePosition; //we are affecting rotation of the maniupalted object's X and Y, so the Z axis is merged with the camera's one
                Vector3 planeSide = currentMousePos - previousMousePos;
                // The axis is perpendicular to both the view direction and the drag, so the shape
                // tips in the direction the mouse moves.
                usedRotationAxis = Vector3.Cross(planeFront, planeSide);
                // The rotation speed follows the curve for the current control scale, and the drag
                // length is divided by the canvas scale so that zooming does not change the
                // degrees per drag.
                combinedAxisAngle = freeRotateSpeedCurveByScalar.Evaluate(currentControlScaler) * planeSide.magnitude / shapeCanvas.canvas.lossyScale.x;                
            }
            else
            {

				// More than one allowed axis means a free choice. Only one axis is kept, picked by
				// which of the shape's right or up axes faces the camera more, so the rotation
				// does not jump between axes.
				if (allowedAxes.sqrMagnitude > 1f) //in order to reduce glitches, we need to separate the free rotation to 3 distinct sections when the user chooses an axis to follow
				{
					float axisFacingCameraRight = Vector3.Dot(ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward, shape.transform.right);
					float axisFacingCameraUp = Vector3.Dot(ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward, shape.transform.up);
					if (Mathf.Abs(axisFacingCameraRight) > Mathf.Abs(axisFacingCameraUp)) // is facing horizontally
						allowedAxes = Vector3.right;
					else // is facing vertically
						allowedAxes = Vector3.forward;
				}

				if (allowedAxes.x == 1f)
					usedRotationAxis = shape.transform.right;
				else if (allowedAxes.y == 1f)
					usedRotationAxis = shape.transform.up;
				else 
					usedRotationAxis = shape.transform.forward;

				//find the angle between the previous and current mouse pos vectors, relative to the rotate point
				Vector3 currentRelMousePos = currentMousePos - rotateInPlaceOrigin;
				Vector3 previousRelMousePos = previousMousePos - rotateInPlaceOrigin;

				combinedAxisAngle = Vector3.Angle(previousRelMousePos, currentRelMousePos);

				// The sign of the cross product against the axis decides the rotation direction,
				// because Vector3.Angle always returns a value between 0 and 180.
				Vector3 relCrossProduct = Vector3.Cross(previousRelMousePos, -usedRotationAxis);
				if (Vector3.Dot(currentRelMousePos, relCrossProduct) < 0)
					combinedAxisAngle = -combinedAxisAngle;


				// Below we are trying to find the dot product of a vector parallel to rotation axis with the camera's right vector to find ANTIparallelism.
				// If these two vectors happen to be exactly or nearly perpendicular, then the one parallel to right is likely to have started
				// "facing" backwards of the camera. In such cases, imagining the dragging axes relative to the camera view is confusing, and causes erroneous
				// drag-to-angle conversions
				// When that happens, the rotation axis always comes out as identity. Projecting the dragging delta vector onto the right vector
				// provides the dragged distance onscreen, and it is scaled with the appropriate division after multiplying the view angle consistently

				Vector3 shapePosition = rotateInPlaceOrigin;
				Vector3 vectorFromCameraToShape = shapePosition - (affectingImportedMesh ? MeshImporter.Instance.modelCamera.transform.position : ReferenceManagerSplash.Instance.editorShapesCamera.transform.position);
				vectorFromCameraToShape.Normalize();

				// This is true when the rotation axis is more than about 26 degrees (acos 0.9)
				// away from the line of sight to the shape. In that case the angle comes from the
				// on-screen drag across the axis rather than from the angle swept around the
				// pivot.
				bool weHaveAmbiguousPerspective = Mathf.Abs(Vector3.Dot(usedRotationAxis, vectorFromCameraToShape)) < 0.9f;
				if (weHaveAmbiguousPerspective)
				{
					Vector3 rightVectorPerpendicular = Vector3.Cross(usedRotationAxis, vectorFromCameraToShape);
					float rightVectorMouseDelta = Vector3.Dot(rightVectorPerpendicular, currentMousePos - previousMousePos);
					rightVectorMouseDelta /= shapeCanvas.canvas.transform.localScale.x;
					float viewAngleFOV = 60f;
					// Screen drag is mapped linearly to degrees: 60 units of drag, after dividing
					// by the canvas scale, give -180 degrees. For example, a delta of 10 at scale
					// 1 gives -30 degrees.
					combinedAxisAngle = -180f * rightVectorMouseDelta / viewAngleFOV;
					Debug.DrawRay(shapePosition, 10f * usedRotationAxis, Color.blue, 2);
					Debug.DrawRay(shapePosition, 10f * rightVectorPerpendicular, Color.cyan, 2);
					Debug.DrawLine(previousMousePos, currentMousePos, Color.green, 2);
					Debug.DrawRay(shapePosition, relCrossProduct, Color.black, 2);
				}
				if (MeshImporter.Instance.AcceptingRotation)
				{
					MeshImporter.Instance.currentRotationDrag += combinedAxisAngle;
					// The importer snaps the accumulated drag to the nearest increment. With an
					// increment of 15 and a drag of 22, Mathf.Round(1.47) is 1, giving 15. The
					// accumulator is cleared only when the snapped value changes from the last one
					// shown.
					int cummulativeDragSnapped = (int)(Mathf.Round(MeshImporter.Instance.currentRotationDrag / MeshImporter.Instance.rotationSnapIncrement)) * MeshImporter.Instance.rotationSnapIncrement;
					if (cummulativeDragSnapped != MeshImporter.Instance.previousAngleIncrement)
					{
						MeshImporter.Instance.previousAngleIncrement = cummulativeDragSnapped;
						MeshImporter.Instance.currentRotationDrag = 0;
					}
					combinedAxisAngle = cummulativeDragSnapped;
					if(combinedAxisAngle != 0)
					{
						MeshImporter.Instance.ShowSnapRotation(allowedAxes, (int)-combinedAxisAngle);
					}
				}
				
			}


            //Calibrate the rotation movement to steps that stop off at fixed degree intervals.
            PreciseRotationUI ppui = PrecisionToolUIManager.Instance.precisionSideUIDict[PrecisionUIType.Rotation] as PreciseRotationUI;
            float accumulatedDragAttempt = DimensionsManager.Instance.StepRotateDragAccumulator + combinedAxisAngle;

            // Both values are truncated toward zero, so a step fires only when the running drag
            // crosses a multiple of RotationStepUnit. With a unit of 15, an accumulator of 10 and
            // a drag of 7, the new value is 17, currentAccu is 1 and previousAccu is 0, so the
            // shape turns by exactly 15. Because of the truncation, any value from -15 to 15 maps
            // to 0, which makes the band around zero twice as wide as the others.
            float currentAccu = (int)(accumulatedDragAttempt / ppui.RotationStepUnit);
            float previousAccu = (int)(DimensionsManager.Instance.StepRotateDragAccumulator / ppui.RotationStepUnit);


            if (currentAccu != previousAccu)
            {
                // The angle applied is the number of steps crossed times the step unit. A fast
                // drag that crosses two boundaries in one frame turns by two steps.
                combinedAxisAngle = (currentAccu - previousAccu)* ppui.RotationStepUnit;
            }
            else
            {
                combinedAxisAngle = 0.0f;
            }
            

			//Quaternion building - this is the axis around which to rotate by the angle 'combinedAxisAngle'
			newRotation = Quaternion.AngleAxis(combinedAxisAngle, usedRotationAxis);
			CachedRotationDelta += combinedAxisAngle;

            // The raw, unsnapped total is stored rather than the snapped angle, so small drags
            // keep adding up until they cross the next step.
            DimensionsManager.Instance.StepRotateDragAccumulator = accumulatedDragAttempt;

            //Perform the rotation.
            if (affectingImportedMesh)
			{
				vs.Rotate3D(rotateInPlaceOrigin, newRotation, currentTime);
			}
			else
			{
				foreach (GameObject g in selectedShapes)
				{
					ViewShape vs2 = g.GetComponent<ViewShape>();
					vs2.Rotate3D(rotateInPlaceOrigin, newRotation, currentTime);
				}
			}

			affectingImportedMesh = false;
			if (!affectingImportedMesh)
			{
				CalculateBounds();
			}


			if (!affectingImportedMesh)
			{
				anyActionMade = true;
			}

			PlayRotateSounds(combinedAxisAngle);
		}




        public void RotateShapeFromPrecisionEntry(Quaternion rotation, DataModel.PrecisionType inputType)
        {
			GameObject shape = GetGroupKing();
			if (shape == null) 
			{
				Debug.LogWarning ("Null shape in RotateShape3D");
				return;
			}

			Vector3 rotateInPlaceOrigin = shape.transform.localToWorldMatrix.MultiplyPoint (currentSelectionBounds.center);
			Quaternion newRotation = rotation;
			Quaternion oldRotation = shape.transform.rotation;


			// Applying this rotation on top of oldRotation yields newRotation, so the shapes end
			// up at the entered absolute rotation.
			Quaternion combinedRotation = newRotation *Quaternion.Inverse (oldRotation);

			// An undo entry is recorded only when the rotation actually changes, so an unchanged
			// entry leaves no empty undo step.
			if (oldRotation != newRotation)
			{
				AddSelectedAndChildrenToUndo (DataModel.UndoRedoType.Rotate,inputType);

				//Perform the rotation
				foreach(GameObject g in selectedShapes)
				{
					ViewShape vs2 = g.GetComponent<ViewShape> ();
					vs2.Rotate3D(rotateInPlaceOrigin, combinedRotation, currentTime);
				}
			}

			CalculateBounds ();


			anyActionMade = true;
		}


		public void Reset3DRotation(GameObject shape)
		{
			if (shape == null) 
			{
				Debug.LogWarning ("Null shape to Reset3DRotation");
				return;
			}

			//Find the center of rotation - the world position of the center of the bounds.
			ViewShape vs2 = shape.GetComponent<ViewShape> ();


			//We will use the true visual rotate point of the shape for precise rotation control
			Bounds pivotBounds =  vs2.meshForCollision.bounds;
			
			Vector3 rotateInPlacePos = shape.transform.position;
			Vector3 rotateInPlaceOrigin = shape.transform.localToWorldMatrix.MultiplyPoint (pivotBounds.center);
			vs2.dataModelShape.SetSnapRotation(Quaternion.identity, currentTime);
			Quaternion prebacRotate = vs2.transform.rotation;//store the old rotation so we later can determine how to handle the position of the selection

            //Rotate the shape back to its plain 2D rotation around the view axis.
            float angleForAdjustingRotateIn2DCameraLikeZone = vs2.dataModelShape.GetRotation(currentTime);

			// The 2D angle from the data model is kept, and all tilt out of the view plane is
			// dropped.
			vs2.transform.localRotation = Quaternion.AngleAxis(angleForAdjustingRotateIn2DCameraLikeZone, -Vector3.forward);

			// This is the world rotation that the parent just went through, so that child shapes
			// can be turned by the same amount.
			Quaternion bacRotate = vs2.transform.rotation * Quaternion.Inverse(prebacRotate); //what rotation do child shapes need to be rotated once we rotate the parent.
			vs2.RotateAllChildShapes(vs2.transform.position, bacRotate, currentTime);

			// The shape turns about its own position, while the visible pivot is the
			// collision-bounds centre. The move below takes away the drift of that centre. For
			// example, an offset of (1,0,0) rotated 90 degrees about z becomes (0,1,0), so the
			// shape moves by (1,-1,0).
			Vector3 offsetOldCenterToPivot = rotateInPlaceOrigin - rotateInPlacePos;//Get world offset between the weird pivot and ourself
			Vector3 newRelativeCenterToOffsetPos = bacRotate*offsetOldCenterToPivot;//Rotate the pos since we did backRotate which essentially rotate shape back. 
			Vector3 resetDiff = offsetOldCenterToPivot - newRelativeCenterToOffsetPos;//Get the diff we need to move in order to make the pivot stay 
			vs2.Move(resetDiff, currentTime, true, true); //this is how we got it back after shape's rotation, for group as well

			CalculateBounds ();

			anyActionMade = true;
		}


		//play a tick sound appropriate for the move action.
		private void PlayMoveSounds(Vector3 properMouseDelta)
		{


			//Get the biggest dimension mouse delta - based on this we will know how quickly to play the ticks.
			float biggestMouseMagnitude = Mathf.Max (new float[3] { Mathf.Abs(properMouseDelta.x), Mathf.Abs(properMouseDelta.y), Mathf.Abs(properMouseDelta.z)});


			biggestMouseMagnitude = 5f * biggestMouseMagnitude;


			// A normal tick plays each time a delta crosses a whole number. A big tick plays every
			// 10 units, and also when a value crosses 0.01 in either direction.
			bool playNewTicks1=(int)( _lastTickValue1/1f) != (int)(_horizontalDelta/1f);
			bool playNewTicks2=(int)( _lastTickValue2/1f) != (int)(_verticalDelta/1f);
			bool playBigImpacts1=(int)( _lastTickValue1/10f) != (int)(_horizontalDelta/10f)
				|| (_lastTickValue1 < 0.01f && _horizontalDelta > 0.01f) || (_lastTickValue1 > 0.01f && _horizontalDelta < 0.01f);
			bool playBigImpacts2=(int)( _lastTickValue2/10f) != (int)(_verticalDelta/10f)
				|| (_lastTickValue2 < 0.01f && _verticalDelta > 0.01f) || (_lastTickValue2 > 0.01f && _verticalDelta < 0.01f);

			if (playNewTicks1 || playNewTicks2 || playBigImpacts1 || playBigImpacts2) 
			{
				// The volume runs from 0.2 to 0.9. For example, a largest delta of 0.1 becomes 0.5
				// after scaling, giving 0.2 + 0.35 = 0.55.
				float volume = 0.2f + (0.7f * Mathf.Min(1f,biggestMouseMagnitude));
				// A lower pitch marks horizontal movement and a higher pitch marks vertical
				// movement.
				float pitch = (playNewTicks1 || playBigImpacts1) ? 0.9f : 1.2f;


				if (playBigImpacts1 || playBigImpacts2)
				{

					MasterAudio.PlaySoundAndForget ("EditorTickMoveBig", volume, pitch, 0f);
				}
				else
				{
					MasterAudio.PlaySoundAndForget ("EditorTickMove", volume, pitch, 0f);
				}
				_timeOfLastTick = Time.time;

				_lastTickValue1 = _horizontalDelta;
				_lastTickValue2 = _verticalDelta;


			}
		}


		//play a tick sound appropriate for the scale action.
		private void PlayScaleSounds(ViewShape viewShape, Vector3 scaleFactor)
		{



			//Get the biggest dimension mouse delta - based on this we will know how quickly to play the ticks.
			//We'll use the rough scale factor, not the final calibrated one which deal with min-max lengths.
			float xScale = Mathf.Abs (1f-scaleFactor.x);
			float yScale = Mathf.Abs (1f-scaleFactor.y);
			float zScale = Mathf.Abs (1f-scaleFactor.z);

			float biggestMouseMagnitude = Mathf.Max (new float[3] { xScale,yScale,zScale});


			biggestMouseMagnitude = 5f * biggestMouseMagnitude;

		   
			//calculate the observed scale change, two values for horizontal and vertical axis can indicate 4 axis
			float observedScaleChange1 = Mathf.Abs(Vector3.Dot (currentSelectionBounds.size,selectionControlsRightNormalised));
			float observedScaleChange2 = Mathf.Abs(Vector3.Dot (currentSelectionBounds.size,selectionControlsUpNormalised));


			bool playNewTicks1=(int)( _lastTickValue1/1f) != (int)(observedScaleChange1/1f);
			bool playNewTicks2=(int)( _lastTickValue2/1f) != (int)(observedScaleChange2/1f);
			bool playBigImpacts1=(int)( _lastTickValue1/10f) != (int)(observedScaleChange1/10f);
			bool playBigImpacts2=(int)( _lastTickValue2/10f) != (int)(observedScaleChange2/10f);
			if (playNewTicks1 || playNewTicks2 || playBigImpacts1 || playBigImpacts2)
			{
				//Compute a volume for the scale chance, this correlates more to size change than the number of axes changed.
				
				float volume = 0.3f + (0.2f * Mathf.Min(1f, biggestMouseMagnitude));

				//calculate a unit vector representing the direction of maximum scaling.  I.e. if a shapes scale is scaled to [2,1,1] then you get a max unit vector of [1,0,0]
				Vector3 maxScaleVector = xScale > yScale && xScale > zScale ? new Vector3 (1f, 0f, 0f) : yScale > xScale && yScale > zScale ? new Vector3 (0f, 1f, 0f) : new Vector3 (0f, 0f, 1f);

				//Compute the shape size change relative to the previous selection bounds.

				Vector3 shapeSizeChanges = new Vector3(currentSelectionBounds.size.x/previousSelectionBounds.size.x, currentSelectionBounds.size.y/previousSelectionBounds.size.y, currentSelectionBounds.size.z/previousSelectionBounds.size.z);

				// Growing lowers the pitch and shrinking raises it. A size doubled along the main
				// axis gives 1 / 2 = 0.5.
				float pitch = 1f / Vector3.Dot (maxScaleVector, shapeSizeChanges);


				//cap the max pitch
				if (pitch < 0.7f)
					pitch = 0.7f - 0.5f*(0.7f - pitch);

				if (pitch < 0.4f)
					pitch = 0.4f;


				if (playBigImpacts1 || playBigImpacts2)
				{
					// Big ticks move the pitch halfway toward 1. For example, 0.6 becomes 0.8.
					pitch = 0.5f * (1f+pitch);

				}


				if (playBigImpacts1 || playBigImpacts2)
				{
					

					MasterAudio.PlaySoundAndForget ("EditorTickScaleBig", volume, pitch, 0f);
				}
				else
				{
					MasterAudio.PlaySoundAndForget ("EditorTickScale", volume, pitch, 0f);
				}
				_timeOfLastTick = Time.time;

				_lastTickValue1 = observedScaleChange1;
				_lastTickValue2 = observedScaleChange2;


			}
		}










	}

}
