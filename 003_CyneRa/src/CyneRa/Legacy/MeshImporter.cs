/*
 * Runs a step-by-step wizard for importing a user's mesh file. StartMeshUpload reads a local file
 * under a size limit and hands it to SocialManager for validation, and Update polls that upload
 * while _request is set. OpenMesh then asks for the mesh's metadata and file.
 * DataModelMeshFromData builds the DataModelMesh, and OnMeshDataReceived builds a preview object
 * with outline and shadow copies before opening stage 1. SetTab switches 1-based stages, and
 * NextButtonPressed moves forward until the last stage, where license checks gate SnapIcon.
 * SnapIcon renders two PNG icons and calls CompleteMesh to send edits, save and close. The static
 * Instance, _currentDataModelMesh and _currentMeshObject are shared by all these steps, so
 * OpenMesh and DataModelMeshFromData must run before the preview and stage methods, and
 * CloseMeshImporter clears them.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using DataModel;
using UnityEngine;
using SmartLocalization;
using Newtonsoft.Json;
using CyneRa.Helper;
using UnityStandardAssets.ImageEffects;
using Newtonsoft.Json.Linq;
using CyneRa;
using ArabicSupport;

namespace CyneRa.Legacy
{
	[System.Obsolete("The old mesh importer for user importing their stl files into the shaper.")]
	public class MeshImporter : MonoBehaviour
	{
		/// <summary>
		/// Assigned in Awake, so a later Awake on another importer replaces it; StartMeshUpload
		/// reads the label through this reference.
		/// </summary>
		public static MeshImporter Instance;
		
		/// <summary>
		/// Root of the importer UI; OnMeshDataReceived stops and clears the waiting list when this
		/// is not active in the hierarchy.
		/// </summary>
		public GameObject panel;
		
		[Header("Uploading")]
		public GameObject uploadProgressObject;
		/// <summary>
		/// Driven from Update with SocialManager.GetUploadProgress while _request is non-null and
		/// uploadProgressObject is active.
		/// </summary>
		public UploadProgressBar uploadProgressBar;
		public UILabel uploadProgressLabel;

		/// <summary>
		/// Shown from OpenMesh until OnMeshDataReceived finishes; while it is active, SetTab
		/// ignores every call.
		/// </summary>
		public GameObject loadingProgressObject;
		public UploadProgressBar loadingProgressBar;

		/// <summary>
		/// Both cameras are turned on only inside SnapIcon and switched off again before it
		/// completes the mesh.
		/// </summary>
		public Camera shadowCamera;
		public Camera outlineCamera;
		public List<Camera> allCameras = new List<Camera>();

		public Material materialMeshOutline, materialMeshShadow;

		public UIInput meshTitleInput;

		/// <summary>
		/// Paired by index: stage n selects tabButtons[n-1] and shows stagePanels[n-1], and Awake
		/// wires button i to SetTab(i + 1).
		/// </summary>
		public UIButtonSelectable[] tabButtons;
		public GameObject[] stagePanels;

		public Camera modelCamera;
		public UIViewport cameraViewport;
		
		[Header("Preview")]
		public Transform targetTransform;

		public GameObject rotationHandlesPrefab;
		public GameObject platform;

		/// <summary>
		/// Holds 0..1, mapped through ShapeManager's minimum and maximum shape scale in both
		/// directions.
		/// </summary>
		public UISlider scaleSlider;
		public GameObject okayButtonObject;
		public UILabel okayButtonText;

		public UIToggle licenseToggle;

		public GameObject meshImportCameraObject;
		
		public UITexture iconTexture;
		public GameObject newIconQuestionPanel, newIconSnapPanel;
		/// <summary>
		/// SetTab points cameraViewport at topLeft and bottomRight for every stage except an exact
		/// stage 2, which keeps the current corners.
		/// </summary>
		public Transform topLeft, topLeftIcon, bottomRight, bottomRightIcon;
		public UISprite iconBorder;
		public GameObject snapShotBackground;

		public GameObject licenseErrorObject;

		public GameObject licensePanelQuestion, licensePanelMine, licensePanelNotMine;

		public UIInput licenseUrlInput;

		public GameObject urlErrorObject;

		public GameObject hasBeenScaledLabelObject;
		
		public UILabel authorLabel;

		public UIInput descriptionInput;
		public UILabel selectedTokenCostLabel;
		public UISlider costSlider;

		/// <summary>
		/// Stored by OpenMesh and closed by CompleteMesh once the mesh is finished.
		/// </summary>
		private int _associatedNotificationId;

		/// <summary>
		/// Parsed from the "has_been_scaled" metadata and shown as a label on stage 1.
		/// </summary>
		private bool _hasBeenScaled;

		/// <summary>
		/// Uids queued by OpenMesh; an entry is removed when its preview is built, and the list is
		/// cleared on close or when the panel is hidden.
		/// </summary>
		private List<string> _waitingOnMeshes = new List<string>();

		/// <summary>
		/// Uids sent through EditMesh in CompleteMesh, keyed to their data; MeshEdited drops an
		/// entry when it is called for that uid.
		/// </summary>
		private Dictionary<string, DataModelMesh> _editingTheseMeshes = new Dictionary<string, DataModelMesh>();

		public float currentRotationDrag;

		/// <summary>
		/// The rotation fields below back ShowSnapRotation, which sums adjustments per axis and
		/// restarts from zero when the axis changes.
		/// </summary>
		public int rotationSnapIncrement = 5;
		public int previousAngleIncrement;
		private Vector3 _currentRotationAxis = Vector3.zero;
		private float _currentRotationValue = 0f;

		public UILabel snapRotationLabel;
		
		private Texture2D _snappedIcon;

		/// <summary>
		/// Child copies of the preview object, so destroying _currentMeshObject also takes them
		/// down.
		/// </summary>
		private GameObject _shadowMeshObj;
		private GameObject _outlineMeshObj;
		
		
		
		private DataModelMesh _currentDataModelMesh;   //in system placed mesh data
		private GameObject _currentMeshObject;   //in scene mesh (right now the only one placeable, but needed for multiple at the same time)
		private GameObject _rotationHandles;


		/// <summary>
		/// -1 means no preview yet, so ScaleSliderMoved ignores the slider until OnMeshDataReceived
		/// sets a real value.
		/// </summary>
		private float _previousScale = -1;

		/// <summary>
		/// Longest side of the loaded mesh's bounds, turned into a "Width", "Height" or "Depth"
		/// label for ShapeManager.ScaleShape.
		/// </summary>
		private Vector3 _largestAxis = Vector3.zero;

		public DataModelMesh CurrentMesh
		{
			get { return _currentDataModelMesh; }
			set { _currentDataModelMesh = value; }
		}

		public GameObject CurrentObject
		{
			get { return _currentMeshObject; }
		}


		public GameObject iconPanel;

		public bool HasBeenScaled
		{
			set { _hasBeenScaled = value; }
		}

		/// <summary>
		/// True from stage 2 until SetTab leaves it; the handles are parented to the preview
		/// object, so closing the importer also ends this.
		/// </summary>
		public bool AcceptingRotation
		{
			get { return _rotationHandles != null; }
		}

		/// <summary>
		/// Upload handle passed in by StartUploadProgress; non-null means Update keeps polling it.
		/// </summary>
		private object _request;
		
		/// <summary>
		/// Each tab button gets an EventDelegate that calls SetTab by name with i + 1, so the first
		/// button opens stage 1.
		/// </summary>
		private void Awake()
		{
			Instance = this;
			
			cameraViewport.sourceCamera = ReferenceManagerSplash.Instance.popupsCamera;
			for (int i = 0; i < tabButtons.Length; i++)
			{
				EventDelegate ed = new EventDelegate(this, "SetTab");
				ed.parameters[0].value = i + 1;
				EventDelegate.Set(tabButtons[i].onClickWhenSelecting, ed);
			}
		}

		/// <summary>
		/// Polls only while a request exists and its bar is visible. FinishUpload clears _request,
		/// so it runs once per upload.
		/// </summary>
		private void Update()
		{
			if(_request != null && uploadProgressObject.activeSelf)
			{
				bool isFinished = SocialManager.IsRequestDone(_request);
				if (!isFinished)
				{
					var progress = SocialManager.GetUploadProgress(_request);
					uploadProgressBar.sliderValue = progress;
				}
				else
				{
					FinishUpload();
				}
			}
		}

		/// <summary>
		/// Linear scan with ordinal string equality; a uid queued twice still answers true until it
		/// is removed.
		/// </summary>
		public bool IsWaitingOnMesh(string meshId)
		{
			for (int i = 0; i < _waitingOnMeshes.Count; i++)
			{
				if (_waitingOnMeshes[i] == meshId) return true;
			}
			return false;
		}
		
		/// <summary>
		/// The first "root/" is cut out by index and length 5, so "/storage/root/a.stl" becomes
		/// "/storage/a.stl". This method only sends the bytes; the progress bar appears when
		/// StartUploadProgress is given the request.
		/// </summary>
		public IEnumerator StartMeshUpload(string path)
		{
			//clean off the root/ added by the android big files check
			if (path.Contains("root/"))
			{
				int index = path.IndexOf("root/");
				path = path.Remove(index, 5);
			}

			FileInfo fileInfo = new FileInfo(path);
			if (fileInfo.Exists)
			{
				// Files over 20,000,000 bytes get an error popup and the coroutine ends without
				// uploading.
				if (fileInfo.Length > 20000000)
				{
					LanguageManager lm = LanguageManager.Instance;
					PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle45"),
						lm.GetTextValue("PopupContentFileSizeError"), lm.GetTextValue("ButtonOk"), null, "",
						PopupType.message, "", "", false);
					yield break;
				}
				var fs = fileInfo.OpenRead();
				byte[] data = new byte[fileInfo.Length];
				fs.Read(data, 0, data.Length);
				fs.Close();

				var extension = fileInfo.Extension;

				// Spaces become underscores before RemoveSpecialCharacters runs. The extension,
				// which FileInfo.Extension returns with its dot, is added back afterwards, so "My
				// Part.stl" keeps ".stl".
				string fileName = Path.GetFileNameWithoutExtension(path).Replace(" ", "_").RemoveSpecialCharacters();
				fileName += extension;
				Instance.uploadProgressLabel.text = LanguageManager.Instance.GetTextValue("UploadingTitle") + " " + fileName + "...";
				SocialManager.Instance.UploadMeshForValidation(fileName, data, HandleSocialEvents.Instance.gameObject);
			}
			else
			{
				Debug.LogError("file doesn't exist");
			}
			
			yield return null;
		}
		
		/// <summary>
		/// Hides in-app notifications while the bar is up and resets the bar before storing the
		/// handle that Update polls.
		/// </summary>
		public void StartUploadProgress(object request)
		{
			NotificationsManager.Instance.HideInAppNotifications();
			uploadProgressBar.ResetBar();
			uploadProgressObject.SetActive(true);
			_request = request;
		}

		/// <summary>
		/// Sets SocialManager's cancel flag and clears _request so Update stops polling, then
		/// brings notifications back.
		/// </summary>
		public void CancelSTLUpload()
		{
			SocialManager.Instance.cancelSTLUpload = true;
			uploadProgressObject.SetActive(false);
			_request = null;
			NotificationsManager.Instance.ShowInAppNotifications();
		}

		/// <summary>
		/// Ends polling and replaces the bar with a "mesh_uploaded" in-app notification that is
		/// shown at once.
		/// </summary>
		private void FinishUpload()
		{
			uploadProgressObject.SetActive(false);
			_request = null;
			string notificationText = LanguageManager.Instance.GetTextValue("NotificationMeshUploaded");
			InAppNotification notification = NotificationsManager.Instance.AddInAppNotification(-98, "mesh_uploaded", "",
				notificationText, "", "", "", "", "", 0, false, "", "", "", false);
			NotificationsManager.Instance.ShowSpecificNotification(notification);
		}

		/// <summary>
		/// Resets the preview view and shows the loading bar. The okay button and all stage panels
		/// stay hidden until OnMeshDataReceived calls SetTab(1). The uid is queued before metadata
		/// and the file are requested for it.
		/// </summary>
		public void OpenMesh(int notificationId, string uid, string url)
		{
			shadowCamera.enabled = false;

			loadingProgressBar.ResetBar();
			loadingProgressObject.SetActive(true);

			platform.SetActive(false);

			ReenableMeshCamera();

			okayButtonObject.SetActive(false);
			foreach (var item in stagePanels)
				item.SetActive(false);


			panel.SetActive(true);
			_associatedNotificationId = notificationId;
			authorLabel.text = "by " + SocialManager.Instance.m_sUsername;
			_waitingOnMeshes.Add(uid);
			SocialManager.Instance.GetBasicMeshInfo(new List<string>() {uid},HandleSocialEvents.Instance.gameObject);
			SocialManager.Instance.GetFile(uid, url, "", true, false, false, false, null, null);

			if (ShapeManager.Instance.isEditorEnabled)
			{
				ShapeManager.Instance.DeselectAllShapes();
			}
			
		}

		/// <summary>
		/// Needs _currentDataModelMesh set beforehand; the preview is built here only when
		/// MeshManager already has the mesh file.
		/// </summary>
		public void ShowMeshMetaData()
		{
			meshTitleInput.value = _currentDataModelMesh.GetLocalisedName();
			if (MeshManager.Instance.IsMeshFileAvailable(_currentDataModelMesh.uniqueID))
				OnMeshDataReceived();
		}

		/// <summary>
		/// Owner is always the signed-in user. "DisplayName" and "has_been_scaled" must be present
		/// as strings; the picture URLs fall back to "". The result also becomes the current mesh.
		/// </summary>
		public DataModelMesh DataModelMeshFromData(string meshUID, Dictionary<string,object> meshData)
		{
			DataModelMesh dm = new DataModelMesh();

			dm.uniqueID = meshUID;

			dm.ownerID = SocialManager.Instance.m_nUserID;
			dm.ownerName = SocialManager.Instance.m_sUsername;

			string name = (string)meshData["DisplayName"];
			string hasBeenScaled = (string) meshData["has_been_scaled"];
			// Any "t" in the lowercased text counts as true: "True" gives true, while "false" and
			// "1" give false.
			_hasBeenScaled = hasBeenScaled.ToLower().Contains("t");

			if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR" || LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.StartsWith("ar"))
				ArabicFixer.Fix(name);
			
			dm.meshName = name;
			dm.SetLocalisedName(name);
			dm.meshType = MeshType.Imported;
			dm.pictureUrl = meshData.ContainsKey("picture_url") ? (string)meshData["picture_url"] : "";
			dm.largePictureUrl = meshData.ContainsKey("large_picture_url") ? (string)meshData["large_picture_url"] : "";

			_currentDataModelMesh = dm;

			return dm;
		}

		/// <summary>
		/// Builds the preview object from the current mesh, sizes it, aims the orbit camera and
		/// adds the outline and shadow copies, then opens stage 1.
		/// </summary>
		public void OnMeshDataReceived()
		{
			if (_currentDataModelMesh == null)
				return;

			if (!panel.activeInHierarchy || _currentDataModelMesh == null)
			{
				_waitingOnMeshes.Clear();
				return;
			}

			_waitingOnMeshes.Remove(_currentDataModelMesh.uniqueID);

			DataModelShape shape = DataModelShape.CreateShape(_currentDataModelMesh.uniqueID, "",
				Vector3.zero, Vector3.one, -1, -1);
			shape.SetColor(new Color(107.0f/255, 95f/255, 83f/255), "_Color", 0.0f);

			GameObject go = new GameObject(_currentDataModelMesh.meshName);
			ViewShape vs = go.AddComponent<ViewShape>();
			vs.SetupView(shape, 0, true,false, false,true, false);

			Vector3 size = vs.meshForDisplay.bounds.size;

			float maxAxis = Mathf.Max(new float[] {size.x, size.y, size.z});

			// Ties go to x, then y, so a 10 x 10 x 4 mesh uses Vector3.right.
			if (maxAxis == size.x)
				_largestAxis = Vector3.right;
			else if (maxAxis == size.y)
				_largestAxis = Vector3.up;
			else
				_largestAxis = Vector3.forward;

			//Fit the object within the platform
			float val = Mathf.InverseLerp(ShapeManager.Instance.minimumShapeScale, ShapeManager.Instance.maximumShapeScale, maxAxis);
			// InverseLerp clamps to 0..1; with a minimum of 1, a maximum of 101 and a longest side
			// of 51 the slider gets 0.5. _previousScale is set first, so if setting the slider
			// calls ScaleSliderMoved, the values match and it returns without rescaling.
			_previousScale = val;
			scaleSlider.value = val;
				
			// The preview is shown at 1% size whatever scale the slider implies.
			go.transform.localScale = Vector3.one * 0.01f;
			_currentMeshObject = go;
			

			Vector3 bounds = vs.meshForDisplay.bounds.size;
			// Camera distance is the scaled bounds diagonal: bounds of (100, 50, 20) become (1,
			// 0.5, 0.2), about 1.14 units.
			var sm = go.transform.localToWorldMatrix.MultiplyVector(bounds);
			var distSm = sm.magnitude;
			
			meshImportCameraObject.GetComponent<CameraOrbit>().distance = distSm;
			meshImportCameraObject.GetComponent<CameraOrbit>().UpdateExternalValues();
			
			// Hidden before SetTab(1) at the end, because SetTab does nothing while this object is
			// active.
			loadingProgressObject.SetActive(false);
			
			// The outline copy shares the mesh at 1.08x scale, shifted -0.04 on each axis, and
			// sits on Ignore Raycast.
			_outlineMeshObj = NGUITools.AddChild(_currentMeshObject.transform.gameObject);
			_outlineMeshObj.transform.localScale = Vector3.one * 1.08f;
			_outlineMeshObj.transform.localPosition = Vector3.zero;
			_outlineMeshObj.transform.localPosition -= new Vector3(0.04f, 0.04f, 0.04f);
			_outlineMeshObj.AddComponent<MeshFilter>().mesh = _currentMeshObject.GetComponent<MeshFilter>().mesh;
			_outlineMeshObj.AddComponent<MeshRenderer>().material = materialMeshOutline;
			_outlineMeshObj.layer = LayerMask.NameToLayer("Ignore Raycast");
			
			// The shadow copy adds a further (0.05, 0, 0.1) shift and uses the shadow material on
			// the Carousel layer.
			_shadowMeshObj = NGUITools.AddChild(_currentMeshObject.transform.gameObject);
			_shadowMeshObj.transform.localScale = Vector3.one * 1.08f;
			_shadowMeshObj.transform.localPosition = Vector3.zero;
			_shadowMeshObj.transform.localPosition -= new Vector3(0.04f, 0.04f, 0.04f) + new Vector3(0.05f, 0, 0.1f);
			_shadowMeshObj.AddComponent<MeshFilter>().mesh = _currentMeshObject.GetComponent<MeshFilter>().mesh;
			_shadowMeshObj.AddComponent<MeshRenderer>().material = materialMeshShadow;
			_shadowMeshObj.layer = LayerMask.NameToLayer("Carousel");
			
			platform.SetActive(true);
			
			SetTab(1);
		}

		/// <summary>
		/// Clears every per-mesh field and the waiting list and destroys the preview and its
		/// copies. The cancel event is logged only when completed is false.
		/// </summary>
		public void CloseMeshImporter(bool completed = false)
		{
			panel.SetActive(false);
			okayButtonObject.SetActive(false);
			licenseToggle.value = false;
			currentRotationDrag = 0f;
			previousAngleIncrement = 0;
			_currentRotationValue = 0f;
			_currentDataModelMesh = null;
			_waitingOnMeshes.Clear();
			
			if(_currentMeshObject)
				Destroy(_currentMeshObject);
			if(_outlineMeshObj)
				Destroy(_outlineMeshObj);
			if(_shadowMeshObj)
				Destroy(_shadowMeshObj);

			_currentMeshObject = null;

			if (!completed)
				AnalyticsManager.Instance.LogEvent("MeshImport:Cancelled");
		}
		
		/// <summary>
		/// Finds the first selected tab (0 if none). SetTab is 1-based, so selected index 0 moves
		/// to stage 2.
		/// </summary>
		public void NextButtonPressed()
		{
			int buttonStage = 0;
			for (int i = 0; i < tabButtons.Length; i++)
			{
				if (tabButtons[i].isSelected)
				{
					buttonStage = i;
					break;
				}
			}

			if (buttonStage < tabButtons.Length - 1)
			{
				SetTab(buttonStage + 2);
			}
			else
			{
				// On the last tab, the "mine" panel needs the license toggle and the "not mine"
				// panel needs a URL. Each error coroutine is stopped and restarted so its timer
				// begins again.
				if (licensePanelMine.activeSelf)
				{
					if (!licenseToggle.value)
					{
						StopCoroutine("ShowForgotLicenseError");
						StartCoroutine("ShowForgotLicenseError");
						return;
					}
				}
				if (licensePanelNotMine.activeSelf)
				{
					if (licenseUrlInput.value == "")
					{
						StopCoroutine("ShowUrlEmptyError");
						StartCoroutine("ShowUrlEmptyError");
						return;
					}
				}

				StartCoroutine("SnapIcon");
			}
		}
		/// <summary>
		/// Finds the largest z among the bounds points and passes (0, 0, -highestZ) to
		/// ViewShape.Move. A highest z of 2.5 gives (0, 0, -2.5).
		/// </summary>
		public void SnapToPlatform()
		{
			Vector3[] points = ShapeManager.Instance.GetBoundsPointsNoAlloc(_currentMeshObject);
			float highestZ = float.NegativeInfinity;
			for (int j = 0; j < points.Length; j++)
			{
				if (points[j].z > highestZ)
					highestZ = points[j].z;
			}
			
			var vs = _currentMeshObject.GetComponent<ViewShape>();
			Vector3 finalPosition = new Vector3(0, 0, -highestZ);
			vs.Move(finalPosition, ShapeManager.Instance.CurrentTime, true, true);
			AnalyticsManager.Instance.LogEvent("MeshImport:Button:Snap");
		}

		/// <summary>
		/// Adjustments of +5 and +5 about y show "y : 10"; switching to x starts again from 0. The
		/// label hides 2.5 seconds after the last call, because the hide coroutine is restarted
		/// each time.
		/// </summary>
		public void ShowSnapRotation(Vector3 axis, int adjustment)
		{
			if(axis != _currentRotationAxis)
			{
				_currentRotationValue = 0f;
				_currentRotationAxis = axis;
			}

			_currentRotationValue += adjustment;

			string label;
			if (axis == Vector3.right)
				label = "x";
			else if (axis == Vector3.up)
				label = "y";
			else
				label = "z";

			snapRotationLabel.text = label + " : " + _currentRotationValue.ToString();
			snapRotationLabel.gameObject.SetActive(true);

			StopCoroutine("HideAngleLabel");
			StartCoroutine("HideAngleLabel");
		}
		IEnumerator HideAngleLabel()
		{
			yield return new WaitForSeconds(2.5f);
			snapRotationLabel.gameObject.SetActive(false);
		}
		/// <summary>
		/// Resets the object's 3D rotation and the running total, and hides the angle label at
		/// once.
		/// </summary>
		public void ResetRotation()
		{
			ShapeManager.Instance.Reset3DRotation(_currentMeshObject);
			_currentRotationValue = 0f;
			StopCoroutine("HideAngleLabel");
			snapRotationLabel.gameObject.SetActive(false);
			AnalyticsManager.Instance.LogEvent("MeshImport:Button:ResetRotation");
		}
		
		/// <summary>
		/// Shows the error at the tween's start colour, then after 3 seconds plays the colour tween
		/// forward; the object stays active.
		/// </summary>
		IEnumerator ShowForgotLicenseError()
		{
			AnalyticsManager.Instance.LogEvent("MeshImport:Error:License");
			licenseErrorObject.SetActive(true);
			var tweenColour = licenseErrorObject.GetComponent<TweenColor>();
			UIWidget widget = licenseErrorObject.GetComponent<UISprite>();
			widget.color = tweenColour.from;
			yield return new WaitForSeconds(3);
			tweenColour.ResetToBeginning();
			tweenColour.PlayForward();
		}

		IEnumerator ShowUrlEmptyError()
		{
			AnalyticsManager.Instance.LogEvent("MeshImport:Error:Url");
			urlErrorObject.SetActive(true);
			var tweenColour = urlErrorObject.GetComponent<TweenColor>();
			UIWidget widget = urlErrorObject.GetComponent<UISprite>();
			widget.color = tweenColour.from;
			yield return new WaitForSeconds(3);
			tweenColour.ResetToBeginning();
			tweenColour.PlayForward();
		}

		/// <summary>
		/// Stage is 1-based; a stage outside the tab count leaves no tab selected and no panel
		/// shown. The button reads "Done" only when stage equals the tab count.
		/// </summary>
		public void SetTab(int stage)
		{
			if (loadingProgressObject.activeInHierarchy) return;
			
			for (int i = 0; i < tabButtons.Length; i++)
			{
				tabButtons[i].ChangeSelection(stage - 1 == i);
			}

			for (int i = 0; i < stagePanels.Length; i++)
			{
				stagePanels[i].SetActive(i == stage - 1);
			}
			
			string buttonText = LanguageManager.Instance.GetTextValue((stage == tabButtons.Length) ? "ButtonDone" : "ButtonNext").ToUpper();
			okayButtonText.text = buttonText;
			
			if (!okayButtonObject.activeSelf)
				okayButtonObject.SetActive(true);

			platform.SetActive(false);

			// Stages 1 and 2 reactivate the preview object, so _currentMeshObject must exist
			// before SetTab is called.
			if (stage < 3)
			{
				cameraViewport.topLeft = topLeft;
				cameraViewport.bottomRight = bottomRight;

				if (!_currentMeshObject.activeSelf)
					_currentMeshObject.SetActive(true);
				
				if (!okayButtonObject.activeSelf)
					okayButtonObject.SetActive(true);
			}
			
			if (stage == 1)
			{
				if(_rotationHandles)
					Destroy(_rotationHandles);
				
				platform.SetActive(true);
				hasBeenScaledLabelObject.SetActive(_hasBeenScaled);
			}
			else if (stage == 2)
			{
				// move to center
				_rotationHandles = Instantiate(rotationHandlesPrefab);
				_rotationHandles.transform.parent = _currentMeshObject.transform;
				Bounds b = _currentMeshObject.GetComponent<ViewShape>().meshForDisplay.bounds;
				_rotationHandles.transform.localPosition = b.center;
				_rotationHandles.transform.localRotation = Quaternion.identity;
				_rotationHandles.transform.localScale = Vector3.one;
			}
			else if (stage >= 3)
			{
				if(_rotationHandles)
					Destroy(_rotationHandles);
				
				cameraViewport.topLeft = topLeft;
				cameraViewport.bottomRight = bottomRight;

				// Stage 5 resets to the ownership question. This runs after the okay button was
				// turned on above, so SetLicensePanel can hide it again.
				if (stage == 5)
				{
					SetLicensePanel("question");
				}
			}
			AnalyticsManager.Instance.LogEvent("MeshImport:Button:Tab");
		}

		public void CostSliderMoved(UISlider slider)
		{
			// The 0..1 slider value maps to 1..50, as in CompleteMesh. For example, 0.25 gives 12.5, which
			// Mathf.RoundToInt rounds to even, giving 12. A value of 0 still gives 1.
			int value = Mathf.Clamp(Mathf.RoundToInt(slider.value * 50f), 1, 50);
			selectedTokenCostLabel.text = value.ToString();
		}

		/// <summary>
		/// Shows one of the three license panels; the okay button is hidden only for "question",
		/// and any other string hides all three panels.
		/// </summary>
		private void SetLicensePanel(string panel)
		{
			licensePanelQuestion.SetActive(panel == "question");
			licensePanelMine.SetActive(panel == "mine");
			licensePanelNotMine.SetActive(panel == "not_mine");

			okayButtonObject.SetActive(panel != "question");
		}

		public void YesButtonPressed()
		{
			SetLicensePanel("mine");
			AnalyticsManager.Instance.LogEvent("MeshImport:Button:Ownership");
		}

		public void NoButtonPressed()
		{
			SetLicensePanel("not_mine");
			AnalyticsManager.Instance.LogEvent("MeshImport:Button:Ownership");
		}
		
		/// <summary>
		/// Renders the preview twice at frame end and reads the screen into a 256 px large icon and
		/// a 64 px small icon. Every other enabled scene camera is switched off during the capture
		/// and back on afterwards, and the result ends in CompleteMesh.
		/// </summary>
		IEnumerator SnapIcon()
		{
			platform.SetActive(false);
			shadowCamera.enabled = true;
			yield return new WaitForEndOfFrame();
			modelCamera.GetComponent<UIViewport>().enabled = false;

			// Camera rect width and height become 260 pixels in viewport units: on a 1040 x 520
			// screen that is 0.25 x 0.5.
			float scaleX = 260f / Screen.width;
			float scaleY = 260f / Screen.height;
			modelCamera.rect = new Rect(modelCamera.rect.x, modelCamera.rect.y, scaleX, scaleY);

			Vector2 bottomLeft = modelCamera.ViewportToScreenPoint(new Vector3(0, 0));

			List<Camera> enabledCameras = new List<Camera>();
			List<Camera> allCameras = new List<Camera>(ReferenceManagerSplash.Instance.sceneCameras);
			allCameras.AddRange(ReferenceManagerStart.Instance.sceneCameras);
			allCameras.AddRange(ReferenceManagerEditor.Instance.sceneCameras);

			foreach (var camera in allCameras)
			{
				if(camera == shadowCamera || camera == modelCamera || camera == outlineCamera)
					continue;

				if(camera != null && camera.enabled)
				{
					enabledCameras.Add(camera);
					camera.enabled = false;
				}
			}



			outlineCamera.gameObject.SetActive(true);
			

			shadowCamera.gameObject.GetComponent<Blur>().blurSpread = 0.6f;
			shadowCamera.gameObject.SetActive(true);

			yield return new WaitForEndOfFrame();

			_snappedIcon = new Texture2D((int) 256, (int) 256, TextureFormat.RGB24, false);
			_snappedIcon.ReadPixels(new Rect(bottomLeft.x, bottomLeft.y, 256, 256), 0, 0);
			_snappedIcon.Apply();
			_snappedIcon.name = "MeshImporter SnapIcon";

			byte[] bytes = _snappedIcon.EncodeToPNG();

			shadowCamera.gameObject.GetComponent<Blur>().blurSpread = 0.1f;
			float originalFieldOfView = modelCamera.fieldOfView;
			// Height is widened fourfold, so the new field of view is 2 * atan(4 * tan(fov / 2)):
			// 30 degrees becomes about 94, and the mesh appears a quarter size.
			float distance = modelCamera.transform.position.magnitude;
			float height = 2.0f * distance * Mathf.Tan(modelCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
			height *= 4;
			modelCamera.fieldOfView = 2.0f*Mathf.Atan(height*0.5f/distance)*Mathf.Rad2Deg;
			
			yield return new WaitForEndOfFrame();
			
			Texture2D iconTexture = new Texture2D((int) 64, (int) 64, TextureFormat.RGB24, false);
			// A 64 px window at viewport 0.375 sits about centred in the 260 px view (0.375 * 260
			// is about 97 px in), framing the quarter-size render.
			bottomLeft = modelCamera.ViewportToScreenPoint(new Vector3(0.375f, 0.375f));
			iconTexture.ReadPixels(new Rect(bottomLeft.x, bottomLeft.y, 64, 64), 0, 0);
			iconTexture.Apply();
			iconTexture.name = "MeshImporter SnapIcon thumb";

			byte[] bytesIcon = iconTexture.EncodeToPNG();

			modelCamera.fieldOfView = originalFieldOfView;

			// The small icon is saved as uid.png and the large one as uid_lrg.png under
			// MakerAssets.PATH_MESHES.
			File.WriteAllBytes(MakerAssets.PATH_MESHES + _currentDataModelMesh.uniqueID + ".png", bytesIcon);
			File.WriteAllBytes(MakerAssets.PATH_MESHES + _currentDataModelMesh.uniqueID + "_lrg.png", bytes);
			
			_currentDataModelMesh.largeTexture = _snappedIcon;
			_currentDataModelMesh.texture = iconTexture;
			
			shadowCamera.gameObject.SetActive(false);
			outlineCamera.gameObject.SetActive(false);

			foreach (var c in enabledCameras)
			{
				c.enabled = true;
			}
			
			StartCoroutine(SocialManager.Instance.EditMeshIcons(_currentDataModelMesh.uniqueID, bytesIcon, bytes, null, null, HandleSocialEvents.Instance.gameObject));
			
			modelCamera.GetComponent<UIViewport>().enabled = true;
			CompleteMesh();
		}

		public void MeshEdited(string meshId)
		{
			if (_editingTheseMeshes.ContainsKey(meshId))
			{
				_editingTheseMeshes.Remove(meshId);
			}
		}

		/// <summary>
		/// Needs an internet connection and a title of at least 3 characters; when called from
		/// SnapIcon, the icons are already written and sent before these checks.
		/// </summary>
		public void CompleteMesh()
		{
			if (SocialManager.Instance.m_bIsConnectedToInternet)
			{
				LanguageManager lm = LanguageManager.Instance;

				if (meshTitleInput.value.Length < 3)
				{
					PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle45"),
						lm.GetTextValue("PopupContentShortTitle"), lm.GetTextValue("ButtonOk"), null);
					return;
				}
				
				SnapToPlatform();
				
				// Snapping first means the scale, snap rotation and position stored in the data
				// model include the platform placement.
				ViewShape vs = _currentMeshObject.GetComponent<ViewShape>();
				_currentDataModelMesh.ScaleAndRotate(vs.dataModelShape.GetScale(ShapeManager.Instance.CurrentTime).x,
					vs.dataModelShape.GetSnapRotation(ShapeManager.Instance.CurrentTime),
					vs.dataModelShape.GetPosition(ShapeManager.Instance.CurrentTime));
				
				string sourceURL = "";
				// The source URL is sent only when the "not mine" panel is open; otherwise it
				// stays "".
				if (licensePanelNotMine.activeSelf)
				{
					sourceURL = licenseUrlInput.value;
					_currentDataModelMesh.source_link = sourceURL;
				}

				int tokenCost = Mathf.Clamp(Mathf.RoundToInt(costSlider.value * 50f), 1, 50);

				DataModelTag tagData = new DataModelTag();
				tagData.text = "_imported";
				tagData.userID = SocialManager.Instance.m_nUserID;
				tagData.languageCode = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
				// The "_imported" tag is added only when DesignActionHelper.TagExists does not
				// find it.
				if (!DesignActionHelper.TagExists(in _currentDataModelMesh.tagDatas, in tagData))
				{
					_currentDataModelMesh.tagDatas.Add(tagData);
				}
				SocialManager.Instance.EditMesh(_currentDataModelMesh.uniqueID, meshTitleInput.value,
					descriptionInput.value, tokenCost, "_imported", sourceURL,
					_currentDataModelMesh.DoSerializeBase(), true, "", HandleSocialEvents.Instance.gameObject);

				SocialManager.Instance.AddMeshToDrawer(_currentDataModelMesh.uniqueID, EnuDesignType.Shaper, HandleSocialEvents.Instance.gameObject);
				// Dictionary.Add throws if this uid is still listed, for example when it is
				// completed twice before MeshEdited removes it.
				_editingTheseMeshes.Add(_currentDataModelMesh.uniqueID, _currentDataModelMesh);

				PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitleShapeReady"),
					lm.GetTextValue("PopupContentShapeReady"), lm.GetTextValue("ButtonOk"), null);

				NotificationsManager.Instance.CloseNotification(_associatedNotificationId, false, false);
				
				_currentDataModelMesh.Save(true, true, true, false, false);
				MeshManager.Instance.AddMeshData(_currentDataModelMesh);

				// These fields are set after the first Save, so the second save below writes them:
				// full Save when MeshManager has no entry for the uid, SaveMetadata otherwise.
				_currentDataModelMesh.isInDrawer = true;
				_currentDataModelMesh.unlocked = true;
				_currentDataModelMesh.SetLocalisedDescription(descriptionInput.value);
				_currentDataModelMesh.cost = tokenCost;
				_currentDataModelMesh.meshName = meshTitleInput.value;

				//update categories data & UI when we Drawer Open
				if (HandleSocialEvents.Instance.meshInCategoriesIds.ContainsKey("_imported"))
				{
					// Put at the front of the "_imported" list only when that category already has
					// an entry.
					HandleSocialEvents.Instance.meshInCategoriesIds["_imported"].Insert(0, _currentDataModelMesh.uniqueID);		
				}
				PopulateAssets.Instance.AddNewShape(_currentDataModelMesh.uniqueID, "_imported");

				if (MeshManager.Instance.GetMeshData(_currentDataModelMesh.uniqueID) == null)
				{
					_currentDataModelMesh.Save(true, true, false, false, false);
					MeshManager.Instance.AddMeshData(_currentDataModelMesh);
				}
				else
				{
					_currentDataModelMesh.SaveMetadata();
				}
				AnalyticsManager.Instance.LogEvent("MeshImport:Completed");
				// Closing with completed set does not log "MeshImport:Cancelled".
				CloseMeshImporter(true);
			}
			else
			{
				LanguageManager lm = LanguageManager.Instance;
				PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("ConnectionRequiredTitle"),
					lm.GetTextValue("ConnectionErrorTryAgain"), lm.GetTextValue("ButtonOk"), null);
			}
		}

		public void ReenableMeshCamera()
		{
			meshImportCameraObject.SetActive(true);
		}

		/// <summary>
		/// Ignored until a preview exists and when the value has not changed.
		/// </summary>
		public void ScaleSliderMoved(UISlider slider)
		{
			if(_previousScale == -1 || _currentMeshObject == null)
				return;
			
			if(slider.value == _previousScale)
				return;

			//Value is between min and max shape scale
			float val = Mathf.Lerp(ShapeManager.Instance.minimumShapeScale, ShapeManager.Instance.maximumShapeScale, slider.value);
			// The lower bound is raised to 5: with a minimum of 1, a maximum of 101 and a slider
			// of 0.02, 3 becomes 5.
			val = Mathf.Clamp(val, 5, ShapeManager.Instance.maximumShapeScale);
	            
			SetScale(val);
			// Stored in slider units so the equality check above compares slider values.
			_previousScale = slider.value;
		}

		/// <summary>
		/// Does nothing without a ViewShape. Otherwise it passes the new scale and the longest-axis
		/// label to ShapeManager.ScaleShape.
		/// </summary>
		private void SetScale(float scale)
		{
			ViewShape scalingShape = _currentMeshObject.GetComponent<ViewShape>();
	        
			if (scalingShape == null)
				return;
	        
			Vector3 oldSize = scalingShape.meshForDisplay.bounds.size;
	        
			string label = LabelFromAxis(_largestAxis);
			ShapeManager.Instance.ScaleShape(Vector3.zero, Vector3.zero, scale, label, true);
				
			_previousScale = scale;
		}

		/// <summary>
		/// Any axis other than right or up, including zero before a mesh loads, gives "Depth".
		/// </summary>
		private string LabelFromAxis(Vector3 axis)
		{
			if(axis == Vector3.right)
				return "Width";
			if(axis == Vector3.up)
				return "Height";
			return "Depth";
		}
	}
}
