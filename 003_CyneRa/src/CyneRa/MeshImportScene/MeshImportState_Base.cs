using System;
using System.Collections.Generic;
using System.IO;
using Custom.PriorityEventService;
using Custom.Tool;
using CyneRa.Legacy;
using NodeCanvas.Framework;
using UnityEngine;

namespace CyneRa.MeshImportScene
{
    public class MeshImportState_Base : MonoBehaviour, ICustomStateGeneric
    {
        public const string StateName = "MeshImportState_Base";
        public virtual string GetStateName => StateName;

        protected enum Internal_StateStatusType
        {
            Uninitialized,
            Processing,
            DelayForSuccessStateChange,
            DelayForFailedStateChange
        }

        protected Internal_StateStatusType _stateProcessingStatus = Internal_StateStatusType.Uninitialized;
        protected float _internalDelayTime = 1f;
        protected float _internalTimer = 0f;
        
        public virtual void Enter(object dataObj)
        {
            //Do nothing
        }

        public virtual void Execute(object dataObj)
        {
            //Do nothing
        }

        public virtual void Exit(object dataObj)
        {
            //Do nothing
        }

        public virtual void Dispose()
        {
            //Do nothing
        }

        protected virtual void CleanUpRuntimeDatas()
        {
            _stateProcessingStatus = Internal_StateStatusType.Uninitialized;
            _internalTimer = 0f;
        }

        protected void WaitForUITransitionDelayStateChange(Action sucessAction, Action failAction, Action finalAction)
        {
            switch (_stateProcessingStatus)
            {
                case Internal_StateStatusType.DelayForSuccessStateChange:
                case Internal_StateStatusType.DelayForFailedStateChange:
                    _internalTimer += Time.deltaTime;
                    if (_internalTimer < _internalDelayTime)
                    {
                        return;
                    }

                    switch (_stateProcessingStatus)
                    {
                        case Internal_StateStatusType.DelayForSuccessStateChange:
                            sucessAction?.Invoke();
                            break;
                        case Internal_StateStatusType.DelayForFailedStateChange:
                            failAction?.Invoke();
                            break;
                    }

                    finalAction?.Invoke();
                    break;
            }
        }

        protected virtual bool ValidateStateStatus()
        {
            MeshImporterEventService.TriggerEvent("MeshImportEvent_ThrowError",
                new CustomEventData(string.Empty));
            return false;
        }
    }

    public class MeshImportState_Dispose : MeshImportState_Base
    {
        public new const string StateName = "MeshImportState_Dispose";
        public override string GetStateName => StateName;

        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);
            CleanUpAllDatas();
        }

        private void CleanUpAllDatas()
        {
            NodeCanvas.Framework.GlobalBlackboard mainCanvasBlackBoard = NodeCanvas.Framework.GlobalBlackboard.Find("CyneRaBlackBoard");

            var snapshotTexture = mainCanvasBlackBoard.GetVariableValue<Texture2D>("MeshImport_SnapshotTexture");
            mainCanvasBlackBoard.RemoveVariable("MeshImport_SnapshotTexture");

            if (snapshotTexture != null) { Destroy(snapshotTexture); }

            //Remove variable from blackboard
            mainCanvasBlackBoard.RemoveVariable("MeshImport_CurrentImportedMeshData");
            mainCanvasBlackBoard.RemoveVariable("MeshImport_ImportedDataModelMesh");
            mainCanvasBlackBoard.RemoveVariable("MeshImport_ImportedViewShape");

            //Force dispose all existing shapes
            ShapeManager.Instance.DeleteAllShapes(true);
            MeshImporterEventService.TriggerEvent("MeshImportEvent_DisposeAll");
        }
    }
    
    public class MeshImportState_Idle : MeshImportState_Base
    {
        public new const string StateName = "MeshImportState_Idle";
        public override string GetStateName => StateName;

        private NodeCanvas.Framework.GlobalBlackboard _meshImporterBlackboard;

        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);

            InitLocalBlackboard();
            InitExternalComponents();
        }

        private void InitLocalBlackboard()
        {
            if (_meshImporterBlackboard != null) { return; }
            _meshImporterBlackboard = NodeCanvas.Framework.GlobalBlackboard.Find("CyneRaBlackBoard");
        }

        private void InitExternalComponents()
        {
            if(_meshImporterBlackboard == null) { return; }

            if (_meshImporterBlackboard.GetVariableValue<Camera>("CyneRa_ShapeCamera") == null)
            {
                _meshImporterBlackboard.AddVariable<Camera>("CyneRa_ShapeCamera",
                    ReferenceManagerSplash.Instance.editorShapesCamera);
            }
        }
    }

    public class MeshImportState_Resync : MeshImportState_Base
    {
        public new const string StateName = "MeshImportState_Resync";
        public override string GetStateName => StateName;

        private NodeCanvas.Framework.GlobalBlackboard _meshImporterBlackboard;

        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);
            
            MeshImporterEventService.TriggerEvent("MeshImportEvent_ShowLoadingCover");
            _stateProcessingStatus = Internal_StateStatusType.Processing;

            InitLocalBlackboard();
            
            //Validate status before processing
            if(ValidateStateStatus() == false) {return;}
            
            ResyncShapeTransformToMesh();
            
            _stateProcessingStatus = Internal_StateStatusType.DelayForSuccessStateChange;
        }

        public override void Execute(object dataObj)
        {
            base.Execute(dataObj);
            
            WaitForUITransitionDelayStateChange(null, null,
                () =>
                {
                    MeshImporterEventService.TriggerEvent("MeshImportEvent_HideLoadingCover");
                    MeshImporterEventService.TriggerEvent("MeshImportEvent_TryChangeFSMState", new CustomEventData("MeshImportState_Idle"));   
                });
        }

        public override void Exit(object dataObj)
        {
            base.Exit(dataObj);

            CleanUpRuntimeDatas();
        }

        protected override bool ValidateStateStatus()
        {
            var importedDataModelMesh =
                _meshImporterBlackboard.GetVariableValue<DataModelMesh>("MeshImport_ImportedDataModelMesh");
            var importedViewShape =
                _meshImporterBlackboard.GetVariableValue<ViewShape>("MeshImport_ImportedViewShape");
            
            if (importedDataModelMesh == null) { return base.ValidateStateStatus(); }
            if(importedViewShape == null) { return  base.ValidateStateStatus(); }

            return true;
        }

        private void InitLocalBlackboard()
        {
            if (_meshImporterBlackboard != null) { return; }
            _meshImporterBlackboard = NodeCanvas.Framework.GlobalBlackboard.Find("CyneRaBlackBoard");
        }

        private void ResyncShapeTransformToMesh()
        {
            //Convert Mesh to smooth shape using the transform of the shape (Local to world)
            //Replace snap shape with the newly generated shape
            var importedDataModelMesh =
                _meshImporterBlackboard.GetVariableValue<DataModelMesh>("MeshImport_ImportedDataModelMesh");
            var importedViewShape =
                _meshImporterBlackboard.GetVariableValue<ViewShape>("MeshImport_ImportedViewShape");
            
            var localShapePosition = importedViewShape.dataModelShape.GetPosition();
            var localShapeRotation = importedViewShape.dataModelShape.GetSnapRotation();
            var localShapeScale = importedViewShape.dataModelShape.GetScale();
            
            _meshImporterBlackboard.RemoveVariable("MeshImport_ImportedViewShape");
            ShapeManager.Instance.DeleteGivenShape(new List<GameObject>{importedViewShape.gameObject});
            
            importedDataModelMesh.vertices = GetWorldSpaceVertices(localShapePosition, localShapeRotation, localShapeScale,
                importedDataModelMesh.vertices);
            importedDataModelMesh.uv = UvCalculator.CalculateUVs(importedDataModelMesh.vertices, 1.0f);
            importedDataModelMesh.GenerateSmoothSplitMesh();

            var newViewShape = ShapeManager.Instance.AddAndSelectShape(Vector3.zero, importedDataModelMesh.uniqueID);
            _meshImporterBlackboard.AddVariable<ViewShape>("MeshImport_ImportedViewShape", newViewShape);
        }

        private Vector3[] GetWorldSpaceVertices(in Vector3 shapePos, in Quaternion shapeRot, in Vector3 shapeScale, in Vector3[] meshVertices)
        {
            Vector3[] worldSpaceVertices = new Vector3[meshVertices.Length];
            for (var i = 0; i < meshVertices.Length; i++)
            {
                worldSpaceVertices[i] = shapeRot * Vector3.Scale(meshVertices[i], shapeScale) + shapePos;
            }

            return worldSpaceVertices;
        }
    }

    public class MeshImportState_Screenshot : MeshImportState_Base
    {
        public new const string StateName = "MeshImportState_Screenshot";
        public override string GetStateName => StateName;

        private Coroutine _takeScreenShotCoroutine = null;
        private NodeCanvas.Framework.GlobalBlackboard _meshImporterBlackboard;

        //Temp data reserved for resetting screenshot status after perform screenshot
        private int _isDesignAreaOn;
        private WorkspacePanel.FloorState _cachedFloorState;
        private CameraClearFlags _cachedCamClearFlags;
        private Color _cachedCamBackgroundColor;
        
        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);

            InitLocalBlackboard();
            
            OnRequestToTakeSnapshot();
        }

        public override void Exit(object dataObj)
        {
            base.Exit(dataObj);

            CleanUpRuntimeDatas();
        }

        protected override void CleanUpRuntimeDatas()
        {
            base.CleanUpRuntimeDatas();
            
            if (_takeScreenShotCoroutine != null) { ResetAndCleanupSnapshotSettings(); }
            ResetExistingCoroutine();
        }

        private void OnRequestToTakeSnapshot()
        {
            if (_stateProcessingStatus != Internal_StateStatusType.Uninitialized) { return; }
            
            //Force all existing valid shapes to be deselected, and reset design floor visibility to false
            _stateProcessingStatus = Internal_StateStatusType.Processing;

            MeshImporterEventService.TriggerEvent("MeshImportEvent_ShowLoadingCover");
            ResetExistingCoroutine();
            CleanUpExistingTexture();

            CacheAndConfigSnapshotSettings();

            //Calculate the pixels we want to cut out from the screen shot
            int offsetSection = 0; //offsets the left and right equally
            int isSquareSnapshot_Value = 0;

#if UNITY_IOS && !UNITY_EDITOR
        isSquareSnapshot_Value = 1;
#endif

            int width = isSquareSnapshot_Value == 1 ? Screen.width : Screen.width > 512 ? 512 : Screen.width;
            int height = offsetSection == 1 ? Screen.height : width;

            int x = (int) (0.5f * (Screen.width - width));
            int y = (int) (0.5f * (Screen.height - height));

            var targetCam = _meshImporterBlackboard.GetVariableValue<Camera>("CyneRa_ShapeCamera");

            _takeScreenShotCoroutine = StartCoroutine(TakeScreenshotSection(targetCam, x, y, width, height,
                (tempResult) =>
                {
                    _takeScreenShotCoroutine = null;
                    _meshImporterBlackboard.AddVariable("MeshImport_SnapshotTexture", tempResult);
                    _stateProcessingStatus = Internal_StateStatusType.Uninitialized;

                    ResetAndCleanupSnapshotSettings();

                    MeshImporterEventService.TriggerEvent("MeshImport_SnapshotTexture");
                    MeshImporterEventService.TriggerEvent("MeshImportEvent_HideLoadingCover");
                    MeshImporterEventService.TriggerEvent("MeshImportEvent_TryChangeFSMState",
                        new CustomEventData("MeshImportState_Idle"));
                }));
        }

        private void CacheAndConfigSnapshotSettings()
        {
             _isDesignAreaOn = PlayerPrefs.GetInt("PlateVisibility", 1);
            
            _cachedFloorState = DesignManager.Instance.workspace.platformState;
            _cachedCamClearFlags = ReferenceManagerSplash.Instance.editorShapesCamera.clearFlags;
            _cachedCamBackgroundColor = ReferenceManagerSplash.Instance.editorShapesCamera.backgroundColor;

            DesignManager.Instance.workspace.SetDesignAreaVisibility(false);
            DesignManager.Instance.workspace.SetFloorState(WorkspacePanel.FloorState.None);
            ReferenceManagerSplash.Instance.editorShapesCamera.clearFlags = CameraClearFlags.Color;
            ReferenceManagerSplash.Instance.editorShapesCamera.backgroundColor = new Color(0, 0, 0, 0);
            ShapeManager.Instance.DeselectAllShapes();
        }

        private void ResetAndCleanupSnapshotSettings()
        {
            DesignManager.Instance.workspace.SetDesignAreaVisibility(_isDesignAreaOn == 1);
            DesignManager.Instance.workspace.SetFloorState(_cachedFloorState);
            ReferenceManagerSplash.Instance.editorShapesCamera.clearFlags = _cachedCamClearFlags;
            ReferenceManagerSplash.Instance.editorShapesCamera.backgroundColor = _cachedCamBackgroundColor;
        }
        
        private void CleanUpExistingTexture()
        {
            InitLocalBlackboard();
            
            Texture2D tempResult = _meshImporterBlackboard.GetVariableValue<Texture2D>("MeshImport_SnapshotTexture");
            _meshImporterBlackboard.RemoveVariable("MeshImport_SnapshotTexture");

            if (tempResult != null)
            {
                Destroy(tempResult);
            }
        }

        private void InitLocalBlackboard()
        {
            if (_meshImporterBlackboard != null) { return; }
            _meshImporterBlackboard = NodeCanvas.Framework.GlobalBlackboard.Find("CyneRaBlackBoard");
        }

        private void ResetExistingCoroutine()
        {
            if (_takeScreenShotCoroutine == null) { return; }
            
            StopCoroutine(_takeScreenShotCoroutine);
            _takeScreenShotCoroutine = null;
        }

        private System.Collections.IEnumerator TakeScreenshotSection(Camera targetCam, int offsetX, int offsetY, int width, int height, Action<Texture2D> onComplete)
        {
            yield return new WaitForSeconds(1);

            int srcWidth = width;
            int srcHeight = height;
            if (offsetX < 0)
            {
                srcWidth += 2 * offsetX;
                srcHeight += 2 * offsetX;
                offsetY -= offsetX;
                offsetX -= (offsetX);
            }

            if (offsetY < 0)
            {
                srcWidth += 2 * offsetY;
                srcHeight += 2 * offsetY;
                offsetX -= (offsetY);
                offsetY -= offsetY;
            }

            if (srcWidth > Screen.width)
            {
                srcWidth = Screen.width;
            }

            if (srcHeight > Screen.height)
            {
                srcHeight = Screen.height;
            }

            yield return new WaitForEndOfFrame();

            Texture2D tempResultScreenShotTex = new Texture2D(srcWidth, srcHeight, TextureFormat.ARGB32, false);

            //Use a render texture to capture the screen shot in this state. Ignore the depth buffer entirely.
#if UNITY_IOS && !UNITY_EDITOR
            var renderTexture = new RenderTexture(Screen.width, Screen.height, 0);
#else
            var renderTexture = new RenderTexture(Screen.width, Screen.height, 24);
#endif
            targetCam.targetTexture = renderTexture;
            targetCam.Render();

            RenderTexture.active = renderTexture;

            //Read screen pixels
            Rect srcRect = new Rect(offsetX, offsetY, srcWidth, srcHeight);
            tempResultScreenShotTex.ReadPixels(srcRect, 0, 0);
            tempResultScreenShotTex.Apply();

            //Reset render texture
            targetCam.targetTexture = null;
            RenderTexture.active = null;

            //Clean fresh render texture that is just created in this function
            DestroyImmediate(renderTexture);

            tempResultScreenShotTex.name = $"Snapshot {srcWidth} x {srcHeight}";
            onComplete?.Invoke(tempResultScreenShotTex);
        }
    }

    public class MeshImportState_Submit : MeshImportState_Base
    {
        public new const string StateName = "MeshImportState_Submit";
        public override string GetStateName => StateName;

        private NodeCanvas.Framework.GlobalBlackboard _meshImporterBlackboard;

        private Texture2D _importedMeshTexture_Small;
        private Texture2D _importedMeshTexture_Large;
        
        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);
            
            InitLocalBlackboard();
            OnSubmitMeshToServer();
        }

        public override void Execute(object dataObj)
        {
            base.Execute(dataObj);

            WaitForUITransitionDelayStateChange(
                () =>
                {
                    MeshImporterEventService.TriggerEvent("MeshImportEvent_UploadToServerCompleted", 
                        new CustomEventData(true));
                },
                () =>
                {
                    MeshImporterEventService.TriggerEvent("MeshImportEvent_UploadToServerCompleted", 
                        new CustomEventData(false));
                }, 
                () =>
                {
                    _stateProcessingStatus = Internal_StateStatusType.Uninitialized;
                });
        }

        public override void Exit(object dataObj)
        {
            base.Exit(dataObj);
            
            CleanUpRuntimeDatas();
            MeshImporterEventService.TriggerEvent("MeshImportEvent_HideLoadingCover");
        }

        private void InitLocalBlackboard()
        {
            if (_meshImporterBlackboard != null) { return; }
            _meshImporterBlackboard = NodeCanvas.Framework.GlobalBlackboard.Find("CyneRaBlackBoard");
        }

        private void OnSubmitMeshToServer()
        {
            _stateProcessingStatus = Internal_StateStatusType.Processing;
            
            MeshImporterEventService.TriggerEvent("MeshImportEvent_ShowLoadingCover");
            var importedDataModelMesh =
                _meshImporterBlackboard.GetVariableValue<DataModelMesh>("MeshImport_ImportedDataModelMesh");

            //Get tags and send it to the server first
            var tags = new List<string>();
            foreach (var tag in importedDataModelMesh.tagDatas)
            {
                tags.Add(tag.text);
            }
            
            //Save mesh to local-client first before request the add mesh action
            importedDataModelMesh.isGenerated = false;
            importedDataModelMesh.ownerID = SocialManager.Instance.m_nUserID;
            importedDataModelMesh.Save(true, true, true, false, false);
            
            //Request SocialManager to add the mesh data into the server
            SocialManager.Instance.AddMesh(
                importedDataModelMesh.uniqueID,
                importedDataModelMesh.meshName,
                !string.IsNullOrEmpty(importedDataModelMesh.GetLocalisedDescription())
                    ? importedDataModelMesh.GetLocalisedDescription()
                    : string.Empty,
                importedDataModelMesh.cost,
                importedDataModelMesh.designUid,
                importedDataModelMesh.parentUID,
                importedDataModelMesh.readOnly,
                importedDataModelMesh.isPublic,
                importedDataModelMesh.isInDrawer,
                importedDataModelMesh.isInToyDesignerDrawer,
                importedDataModelMesh.isInVoxelDrawer,
                importedDataModelMesh.isInHeroDrawer,
                importedDataModelMesh.meshType,
                string.Join(",", tags.ToArray()),
                importedDataModelMesh.DoSerializeBase(),
                null,
                null,
                null,
                false,
                -1,
                false,
                false,
                gameObject,
                false);
        }
        
        public void HandleReplies(Dictionary<string, object> aData)
        {
            if (_stateProcessingStatus != Internal_StateStatusType.Processing) { return; }
            
            switch ((string) aData["request_type"])
            {
                case "AddMesh":
                    if ((ServerReply) aData["result"] != ServerReply.Failed)
                    {
                        string meshUID = (string)aData["MeshUID"];
                        
                        //Take the local snapshot texture and transform to small and large texture, and request server to edit its icons
                        var snapshotTex = _meshImporterBlackboard.GetVariableValue<Texture2D>("MeshImport_SnapshotTexture");

                        _importedMeshTexture_Small = MeshImporterTextureHelper.Scaled(snapshotTex, 128, 128, FilterMode.Trilinear);
                        _importedMeshTexture_Large = MeshImporterTextureHelper.Scaled(snapshotTex, 256, 256, FilterMode.Trilinear);
                        
                        var importedDataModelMesh =
                            _meshImporterBlackboard.GetVariableValue<DataModelMesh>("MeshImport_ImportedDataModelMesh");
                        
                        StartCoroutine(SocialManager.Instance.EditMeshIcons(meshUID, _importedMeshTexture_Small.EncodeToPNG(),
                            _importedMeshTexture_Large.EncodeToPNG(), null, importedDataModelMesh.DoSerializeBase(), gameObject)); 
                    }
                    else
                    {
                        _stateProcessingStatus = Internal_StateStatusType.DelayForFailedStateChange;
                    }
                    break;
                 case "EditMeshIcons":
                     if ((ServerReply) aData["result"] != ServerReply.Failed)
                     {
                         //Request SocialManager to add the mesh data into the cc store
                         var importedDataModelMesh =
                             _meshImporterBlackboard.GetVariableValue<DataModelMesh>("MeshImport_ImportedDataModelMesh");
                         var bytes = importedDataModelMesh.DoSerializeBase();
                         
                         SocialManager.Instance.AddCCMesh(importedDataModelMesh.uniqueID, bytes, gameObject);
                     }
                     else
                     {
                         _stateProcessingStatus = Internal_StateStatusType.DelayForFailedStateChange;
                     }
                     break;
                case "AddCCMesh":
                    if ((ServerReply)aData["result"] != ServerReply.Failed)
                    {
                        _stateProcessingStatus = Internal_StateStatusType.DelayForSuccessStateChange;
                    }
                    else
                    {
                        _stateProcessingStatus = Internal_StateStatusType.DelayForFailedStateChange;   
                    }
                    break;
            }
        }
        
        protected override void CleanUpRuntimeDatas()
        {
            base.CleanUpRuntimeDatas();
            
            if(_importedMeshTexture_Small != null) { Destroy(_importedMeshTexture_Small); }
            if(_importedMeshTexture_Large != null) { Destroy(_importedMeshTexture_Large); }
        }
        
        //Testing function, save generated texture to the mobile device
        private void SaveToLocal_Test(Texture2D targetTex, string name)
        {
            string dirPath = MakerAssets.PATH_EXPORT;
            DirectoryInfo dir = new DirectoryInfo(dirPath);
            if (!dir.Exists)
            {
                System.IO.Directory.CreateDirectory(dirPath);
            }

            FileStream fs = new FileInfo(dirPath + name + ".png").OpenWrite();
            var pngData = targetTex.EncodeToPNG();

            fs.SetLength(0);
            fs.Flush();

            fs.Write(pngData, 0, pngData.Length);
            fs.Close();
        }
    }
}
