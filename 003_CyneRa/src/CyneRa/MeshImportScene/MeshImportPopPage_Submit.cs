/*
 * Shows a read-only summary of the imported mesh with its snapshot, and turns Back and Submit into
 * mesh-import events. The summary is built once in Start from the blackboard's imported mesh and
 * snapshot texture, so it reflects their values when the page first starts. The page only displays
 * the snapshot; disposing it drops the reference without destroying the texture.
 */
using NodeCanvas.Framework;
using CyneRa.Legacy;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.MeshImportScene
{
    public class MeshImportPopPage_Submit : MeshImportPopPage_Base
    {
         [Header("External Components")]
         [SerializeField] private TextMeshProUGUI _headerText = null;
         [SerializeField] private TextMeshProUGUI _messageText = null;
         [SerializeField] private RawImage _snapshotImage = null;
         [SerializeField] private Button _submitBtn = null;
         [SerializeField] private Button _backBtn = null;

        public override string PageName { get; } = LocalPageName;
        public const string LocalPageName = "MeshImportPopPage_Submit";
        
        //Global BlackBoard For Data Transference
        private GlobalBlackboard _meshImporterBlackboard = null;
        
#region  LifeCycle methods
        private void Start()
        {
            InitListeners(true);
            InitLocalBlackboard();
            // Must follow InitLocalBlackboard, since ParseMeshDetails reads from the blackboard
            // straight away.
            ParseMeshDetails();
        }

        private void OnDestroy()
        {
            InitListeners(false);
            DisposePage();
        }

#endregion  //  LifeCycle methods

#region  Local methods
        private void InitListeners(bool isAdd)
        {
            _backBtn.onClick.RemoveAllListeners();
            _submitBtn.onClick.RemoveAllListeners();
            
            if (isAdd == false) return;
            
            _backBtn.onClick.AddListener(OnBackBtnClickListener);
            _submitBtn.onClick.AddListener(OnSubmitBtnClickListener);
        }

        private void InitLocalBlackboard()
        {
            if (_meshImporterBlackboard != null) return;
            _meshImporterBlackboard = GlobalBlackboard.Find("CyneRaBlackBoard");
        }

        private void ParseMeshDetails()
        {
            // The imported mesh must already be on the blackboard; each summary line below reads
            // one of its fields directly.
            var importedDataModelMesh = _meshImporterBlackboard.GetVariableValue<DataModelMesh>("MeshImport_ImportedDataModelMesh");

            var messageHolder = string.Empty; 
            messageHolder += ("Name: " + importedDataModelMesh.meshName + "\n");
            messageHolder += ("Description: " + importedDataModelMesh.localisedDescription + "\n");
            messageHolder += $"Cost: {importedDataModelMesh.cost}\n";
            messageHolder += $"Total number of vertices: {importedDataModelMesh.vertices.Length}\n";
            // The triangle array holds three vertex indices per triangle, so 36 entries are
            // reported as 12 triangles.
            messageHolder += $"Total number of triangles: {importedDataModelMesh.triangles.Length / 3}\n";
            messageHolder += $"Mesh type: {importedDataModelMesh.meshType}\n";
            messageHolder += $"Default scale: {importedDataModelMesh.initialScale}\n";
                
            _messageText.text = messageHolder;
            
            var snapshotTexture = _meshImporterBlackboard.GetVariableValue<Texture2D>("MeshImport_SnapshotTexture");
            _snapshotImage.texture = snapshotTexture;
        }

        /// <summary>
        /// The reference is cleared before the base call and the texture is left alive, unlike on
        /// the Snapshot page, which destroys what it shows.
        /// </summary>
        public override void DisposePage()
        {
            _snapshotImage.texture = null;
            
            base.DisposePage();
        }

        private void OnBackBtnClickListener()
        {
            MeshImporterEventService.TriggerEvent("MeshImport_UIEvent_OnBackBtnClick");
        }

        /// <summary>
        /// Only raises the submit event; the popup shows the upload result when its completion
        /// event arrives.
        /// </summary>
        private void OnSubmitBtnClickListener()
        {
            MeshImporterEventService.TriggerEvent("MeshImport_UIEvent_OnSubmitBtnClick");
        }

#endregion  //  Local methods
    }
}
