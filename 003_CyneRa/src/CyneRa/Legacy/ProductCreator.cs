/*
 * Runs an unattended generator that takes design requests one at a time, loads each design into
 * the editor scene and produces the output chosen by SocialManager.productCreatorType: snapshot
 * images, STL files, imported-mesh icons, GLB files or zipped OBJ folders. Requests come from an
 * Azure-style message queue over HTTP, a PHP queue, the server's failed-request list or test mesh
 * ids, and land in _productsToCreate. GenerateLoop pops the head into currentProduct and runs
 * GenerateNow, which starts the load and then waits until _isProcessing is cleared or a timeout
 * passes. Clearing can come from a finishing path (snapshot, STL, scene export), from
 * SkipCurrentDesign or from a server reply. LoadDesign and FinishLoadingDesign route each loaded
 * design by design type and product type to the snapshot, STL or scene-export coroutines.
 * currentProduct, currentDesign, _currentRequest and the processing flags describe the single item
 * in flight, and CleanUpGenerator resets them before the next one.
 */
using System;
using Pathfinding.Serialization.JsonFx;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using PicaVoxel;
using BestHTTP;

using TMPro;

using UnityEngine;
using UnityEngine.Networking;
using System.Linq;
using System.Text;
using System.Xml;



using ICSharpCode.SharpZipLib.Zip;

using CyneRa.Common;
using CyneRa.DesignExport;
using CyneRa.Utilities;

using Sketch.Core;
using Sketch.Core.Cam;
using Sketch.Helper;

namespace CyneRa.Legacy
{
	/// <summary>
	/// Lives on one scene object. Its gameObject is passed as the target object to most
	/// SocialManager upload and delete calls, and HandleReplies, from IMessageReplyHandler, is
	/// where replies for those request types are read.
	/// </summary>
	public class ProductCreator : MonoBehaviour, IMessageReplyHandler
	{
		/// <summary>
		/// Remembers an object detached by RemoveGobj together with its former parent, so
		/// ReplaceAllGobjs can reattach it. Only the parent is recorded, not the sibling index, so
		/// a restored object comes back as the last child.
		/// </summary>
		struct RemovedGobj
		{
			public GameObject obj;
			public Transform path;

			public RemovedGobj(GameObject obj, Transform path)
			{
				this.obj = obj;
				this.path = path;
			}
		}

		/// <summary>
		/// Set in Awake; if more than one ProductCreator awakens, the last one wins.
		/// </summary>
		public static ProductCreator Instance;

		/// <summary>
		/// When true, the snapshot paths also run GeneratePVR on each saved PNG and upload the
		/// resulting .pvr bytes; when false those upload arguments are null.
		/// </summary>
		public static bool ShouldGeneratePVR = false;

		public static int testCount = 0;
		public static string testSinceDate = "2018-01-01";
		public static bool testGenerateSTL = false;
		public static bool meshTester = false;
		public static bool meshRendering = false;
		public static int meshTypeForTest = 1;
		public static bool saveDefaultMeshData = false;

		/// <summary>
		/// When false, GetFromAzureQueue returns at once, so only SetDesignToRender or requests
		/// added by other paths feed the loop.
		/// </summary>
		public static bool fetchFromQueue = true;
		public static bool keepFiles = false;
		/// <summary>
		/// Makes fetching use the server's failed-request list, lets messages with any dequeue
		/// count through, stops HandleReplies from deleting queue messages and lifts the
		/// GenerateNow timeout, so an item can wait without limit.
		/// </summary>
		public static bool attemptFailures = false;
		/// <summary>
		/// When false, results are still produced on disk but the upload calls in
		/// ReadAndSendDesignImages, SendGlbDesign, SendObjDesign, CreateSTLData_Local and the
		/// legacy snapshot path are skipped.
		/// </summary>
		public static bool sendResult = true;

		/// <summary>
		/// Set before each DeleteMeshIfNotUsed call in DeleteMeshes and cleared by HandleReplies
		/// when that reply arrives, so mesh deletions go out one reply at a time.
		/// </summary>
		public static bool IsWaitingForDeleteMeshFromServer = false;

		/// <summary>
		/// GetSnapshotForLegacyModulars holds the mesh icon upload for as long as this stays true.
		/// </summary>
		public static bool waitingOnAddMesh;

		/// <summary>
		/// Filled in Start from the TextAsset names under DefaultAssets/Meshes with ".mshmeta"
		/// removed, and walked in list order by GetTestMeshIdEmptyResult.
		/// </summary>
		public List<string> defaultUids = new List<string>();
		public Camera playbackCamera;

		public bool useDefaultMeshes;
		public string currentUid;
		/// <summary>
		/// Pack ids walked in order for ConnectedComponent runs. Awake reads index 0 for that type,
		/// so the array must hold at least one entry or Awake throws.
		/// </summary>
		public int[] shapePackIds;
		public bool getMeshTestIdFailed;
		/// <summary>
		/// Index into defaultUids of the first mesh used when useDefaultMeshes is set; it must lie
		/// inside the list.
		/// </summary>
		public int defaultUidOffset;
		/// <summary>
		/// Request text of the item in flight. CleanUpGenerator sets it to empty, and
		/// SkipCurrentDesign takes an empty value to mean the reset has already happened.
		/// </summary>
		private string _currentRequest = "";
		/// <summary>
		/// Limit on Time.time, in seconds, after which GenerateLoop quits the application once the
		/// current item ends. Awake lowers it to 1800 for SnapshotImage runs.
		/// </summary>
		public int maxUpTime = 7200;
		private string _requestSubType = "";
		/// <summary>
		/// Shape pack currently requested from the server in ConnectedComponent runs;
		/// GetTestMeshIdEmptyResult moves it to the next entry of shapePackIds.
		/// </summary>
		private int _currentPackId;

		/// <summary>
		/// First-in, first-out list of pending items: fetch paths append to the end and
		/// GenerateLoop removes index 0.
		/// </summary>
		private List<ProductObject> _productsToCreate = new List<ProductObject>();
		private float _lastProcessStartTime;
		private float _lastRequestTime;
		private bool _snapshotInProgress;
		/// <summary>
		/// Handshake with GenerateNow. It is set when an item starts, cleared by every finishing or
		/// skipping path, and GenerateNow polls it to know when the item is over.
		/// </summary>
		private bool _isProcessing;
		/// <summary>
		/// Cleared together with _isProcessing. After a timeout, GenerateNow also waits for it to
		/// drop before resetting.
		/// </summary>
		private bool _isProcessingWithMCut;
		private bool _isAborting;
		/// <summary>
		/// Seconds an item may run before GenerateNow gives up: 480 normally, and four times that,
		/// 1920, for STLFile runs.
		/// </summary>
		private const int TIMEOUT_DELAY = 480;
		private const float TIMEOUT_SECONDS = 0.5f;
		/// <summary>
		/// Chosen by GetQueueToUse. It decides which queue GenerateLoop reads and which queue name
		/// DeleteMessageFromAzure tries first.
		/// </summary>
		private bool _isUsingLowPriorityQueue;
		/// <summary>
		/// Time.time after which GenerateLoop asks the server again which queue to use. It starts
		/// at 0, so the first finished item triggers a check.
		/// </summary>
		private float _nextQueueCheck;

		public List<string> meshesGenerated = new List<string>();
		public DesignInfo currentDesign;
		private bool _exportedWithMCut;
		private bool _mcutProcessing;
		/// <summary>
		/// The item being generated. Nearly every step reads its messageID, additionalID (the pop
		/// receipt), dequeueCount and request.
		/// </summary>
		public ProductObject currentProduct;
		/// <summary>
		/// Its size is sent as the x, y and z dimensions with each STL upload.
		/// </summary>
		public Bounds designBounds;
		public AssetBundleLoader assetBundleLoader;
		public Transform annotationMesh;
		public string babylonMaterialId = "";

		public string blenderPath = "";
		public string blenderScriptsPath = "";
		public string curaPath = "";
		private IEnumerator _generateCoroutine;

		/// <summary>
		/// Sent with each STL upload; it stays -1 unless something assigns it.
		/// </summary>
		[UnityEngine.Tooltip("Desired volume in mm3.")]
		public float totalVolume = -1;

		/// <summary>
		/// Passed through to SetDesignSTL with each STL upload.
		/// </summary>
		public bool usingVoxelGenForCurrentProduct = false;

		private string _repairSTLLocalStatePath = @"C:\Users\%USERNAME%\AppData\Local\Packages\CyneRaRepairSTL_p3y9avw9qdqpy\LocalState\";

		#region GENERAL

		/// <summary>
		/// Environment variables BlenderExe and BlenderScripts override the default tool locations,
		/// which sit one folder above Application.dataPath.
		/// </summary>
		void Awake()
		{
			Instance = this;

			blenderPath = Environment.GetEnvironmentVariable("BlenderExe");
			if (string.IsNullOrEmpty(blenderPath))
			{
				// For a dataPath of /app/Gen_Data this gives /app/Gen_Data/../Blender/blender.exe,
				// using the platform's separator.
				blenderPath = Application.dataPath + Path.DirectorySeparatorChar + ".." + Path.DirectorySeparatorChar + "Blender" + Path.DirectorySeparatorChar + "blender.exe";
			}

			blenderScriptsPath = Environment.GetEnvironmentVariable("BlenderScripts");
			if (string.IsNullOrEmpty(blenderScriptsPath))
			{
				blenderScriptsPath = Application.dataPath + Path.DirectorySeparatorChar + ".." + Path.DirectorySeparatorChar + "BlenderScripting";
			}

			// The engine path is derived by renaming the scripts folder, so .../BlenderScripting
			// becomes .../Cura/CuraEngine.exe. If the scripts path does not contain that name, the
			// engine is looked for inside the scripts folder itself.
			curaPath = blenderScriptsPath.Replace("BlenderScripting", "Cura") + Path.DirectorySeparatorChar + "CuraEngine.exe";

			// Snapshot runs restart more often: 1800 seconds instead of the 7200 default.
			if (SocialManager.Instance.productCreatorType == EnuProductType.SnapshotImage)
			{
				maxUpTime = 1800;
			}
			else if (SocialManager.Instance.productCreatorType == EnuProductType.ConnectedComponent)
			{
				_currentPackId = shapePackIds[0];
			}

			// The %USERNAME% token is replaced by hand because file APIs do not expand environment
			// variables inside a path string.
			_repairSTLLocalStatePath = _repairSTLLocalStatePath.Replace("%USERNAME%", Environment.GetEnvironmentVariable("USERNAME"));
		}

		/// <summary>
		/// All setup is for generator builds. When isImageMaker is false nothing below runs and
		/// GenerateLoop never starts.
		/// </summary>
		void Start()
		{
			if (SocialManager.Instance.isImageMaker)
			{
				if (SocialManager.Instance.productCreatorType == EnuProductType.ConnectedComponent)
				{
					// Every TextAsset in DefaultAssets/Meshes becomes a default uid, kept in load
					// order.
					var meshes = Resources.LoadAll<TextAsset>("DefaultAssets/Meshes");
					for (int i = 0; i < meshes.Length; i++)
					{
						defaultUids.Add(meshes[i].name.Replace(".mshmeta", ""));
					}

					if (useDefaultMeshes)
					{
						currentUid = defaultUids[defaultUidOffset];
					}
				}

                string path = "";

				// Both voxel objects are switched to culled meshing before any design is loaded.
				Singleton<World>.Instance.modifyTerrain.voxelObject.MeshingMode = MeshingMode.Culled;
				Singleton<World>.Instance.modifyTerrain.wireframeVoxelObject.MeshingMode = MeshingMode.Culled;

				if(!String.IsNullOrEmpty(path))
				{
					keepFiles = true;
					sendResult = false;
					fetchFromQueue = false;
				}

				if (path != "")
					ExtractStoredRequests(path);

				// Mesh test and mesh render runs switch to NoProduct, so GetQueueName gives an
				// empty name and the type-specific branches below do not apply.
				if (meshTester || meshRendering)
				{
					SocialManager.Instance.productCreatorType = EnuProductType.NoProduct;
				}

				if (SocialManager.Instance.productCreatorType == EnuProductType.Obj || SocialManager.Instance.productCreatorType == EnuProductType.ConnectedComponent)
				{
					keepFiles = true;
				}

				// A request_sub_type.txt one folder above the data folder makes STL runs read its
				// text and switch to failed-request mode; SocialManager's
				// attemptFailedGenerateRequests takes precedence over it.
				var fileAndFolderPathout =  Application.dataPath + Path.DirectorySeparatorChar + ".." + Path.DirectorySeparatorChar + "request_sub_type.txt";
				if (SocialManager.Instance.attemptFailedGenerateRequests)
				{
					attemptFailures = true;
					keepFiles = true;
				}
				else if (SocialManager.Instance.productCreatorType == EnuProductType.STLFile && File.Exists(fileAndFolderPathout))
				{
					_requestSubType = File.ReadAllText(fileAndFolderPathout);
					attemptFailures = true;
				}


				// The blur effect is added only when meshTypeForTest is below 100;
				// GetSnapshotForLegacyModulars later adjusts its spread and iterations.
				if ((meshRendering || SocialManager.Instance.productCreatorType == EnuProductType.ImportedMesh) && meshTypeForTest < 100)
				{
					ReferenceManagerSplash.Instance.editorShapesCamera.gameObject.AddComponent<UnityStandardAssets.ImageEffects.Blur>();
					ReferenceManagerSplash.Instance.editorShapesCamera.gameObject.GetComponent<UnityStandardAssets.ImageEffects.Blur>().blurShader = Shader.Find("Hidden/BlurEffectConeTap");
				}

				if ((meshRendering || SocialManager.Instance.productCreatorType == EnuProductType.ImportedMesh))
				{
					// Clearing only depth leaves the image drawn by earlier cameras in place.
					ReferenceManagerSplash.Instance.designBoundsCamera.clearFlags = CameraClearFlags.Depth;
					Vectrosity.VectorLine.SetCamera(ReferenceManagerSplash.Instance.editorShapesCamera);

					List<Vector2> points = new List<Vector2>();
					// Draws a closed five-point outline 2 px outside the centred 256 px square
					// that GetSnapshotForLegacyModulars crops for mesh icons. On a 1920×1080
					// screen the corners are (830, 410) and (1090, 670).
					points.Add(new Vector2((Screen.width - 256) / 2 - 2, (Screen.height - 256) / 2 - 2));
					points.Add(new Vector2((Screen.width - 256) / 2 + 256 + 2, (Screen.height - 256) / 2 - 2));
					points.Add(new Vector2((Screen.width - 256) / 2 + 256 + 2, (Screen.height - 256) / 2 + 256 + 2));
					points.Add(new Vector2((Screen.width - 256) / 2 - 2, (Screen.height - 256) / 2 + 256 + 2));
					points.Add(new Vector2((Screen.width - 256) / 2 - 2, (Screen.height - 256) / 2 - 2));
					Vectrosity.VectorLine.SetLine(Color.white, points.ToArray());
				}

				// The enumerator is kept in a field so GetTestMeshIdEmptyResult can stop this
				// exact run with StopCoroutine.
				_generateCoroutine = GenerateLoop();

				StartCoroutine(_generateCoroutine);
			}
		}

		/// <summary>
		/// Maps the product type to a queue name. Only SnapshotImage and STLFile have low-priority
		/// variants; the other listed types ignore the flag, and any unlisted type
		/// (ConnectedComponent, NoProduct and others) gets an empty string.
		/// </summary>
		string GetQueueName(bool useLowPriorityQueue)
		{
			string queueName = "";
			if (SocialManager.Instance.productCreatorType == EnuProductType.SnapshotImage)
			{
				queueName = useLowPriorityQueue ? "image-low-priority-queue" : "image-queue";
			}
			else if (SocialManager.Instance.productCreatorType == EnuProductType.STLFile)
			{
				queueName = useLowPriorityQueue ? "stl-low-priority-queue" : "stl-queue";
			}
			else if (SocialManager.Instance.productCreatorType == EnuProductType.STLTest)
			{
				queueName = "stl-test-queue";
			}
			else if (SocialManager.Instance.productCreatorType == EnuProductType.ImportedMesh)
			{
				queueName = "mesh-queue";
			}
			else if (SocialManager.Instance.productCreatorType == EnuProductType.BabylonScene)
			{
				queueName = "babylon-queue";
			}
			else if (SocialManager.Instance.productCreatorType == EnuProductType.Glb)
			{
				queueName = "glb-queue";
			}
			else if (SocialManager.Instance.productCreatorType == EnuProductType.Obj)
			{
				queueName = "obj-queue";
			}

			return queueName;
		}

		/// <summary>
		/// Fetches at most one request and appends it to _productsToCreate, choosing the source by
		/// mode: failed-request list, test mesh id, PHP queue, or an HTTP message queue with a
		/// visibility timeout. For the message queue it parses the returned XML, filters by dequeue
		/// count, and falls back once from the high-priority to the low-priority queue when nothing
		/// usable comes back.
		/// </summary>
		public IEnumerator GetFromAzureQueue(bool useLowPriorityQueue = false)
		{
			if (!fetchFromQueue)
			{
				yield break;
			}

			// Waits one frame at a time until the connection flag is set; there is no timeout
			// here.
			while (!SocialManager.IsConnectedToInternet)
			{
				yield return null;
			}

			string queueName = GetQueueName(useLowPriorityQueue);

			// Writes the current time into <queue>.log on the desktop as a heartbeat. When reading
			// the low-priority queue, the normal queue's log is touched as well, so both files
			// show recent activity.
			string filePath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\" + queueName + ".log";
			File.WriteAllText(filePath, DateTime.Now.ToString("yyyyMMdd-HHmmss"));
			if (useLowPriorityQueue)
			{
				string normalQueueName = GetQueueName(false);

				string normalQueueFilePath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\" + normalQueueName + ".log";
				File.WriteAllText(normalQueueFilePath, DateTime.Now.ToString("yyyyMMdd-HHmmss"));
			}

			// A fetched message stays hidden from other readers for this many seconds: 600 by
			// default, 360 for STLFile and 120 for ImportedMesh. If it is not deleted in that
			// window it becomes visible again.
			string visibilityTimeOutArgument = "visibilityTimeout=600&";
			if (SocialManager.Instance.productCreatorType == EnuProductType.STLFile)
			{
				visibilityTimeOutArgument = "visibilityTimeout=360&"; // 6 mins
			}
			else if (SocialManager.Instance.productCreatorType == EnuProductType.ImportedMesh)
			{
				visibilityTimeOutArgument = "visibilityTimeout=120&"; // 2 mins
			}

			string url = "";
			if (attemptFailures)
			{
				// The server's answer arrives through HandleReplies (GetFailedGenerateRequest),
				// which appends the item, so nothing is added here.
				yield return StartCoroutine(SocialManager.Instance.GetFailedGenerateRequest(gameObject));
				yield return null;
				yield break;
			}
			else if (meshRendering || SocialManager.Instance.productCreatorType == EnuProductType.ConnectedComponent)
			{
				// Post-increment: the server gets the current offset and the next call asks for
				// the following one. The default-mesh uid is passed only when useDefaultMeshes is
				// set.
				yield return StartCoroutine(SocialManager.Instance.GetTestMeshId(queueOffset++, 1, HandleSocialEvents.Instance.gameObject, _currentPackId, useDefaultMeshes ? currentUid : ""));
				yield return null;


				// If GetTestMeshIdEmptyResult ran during that call, the flag is consumed and
				// nothing is queued. Otherwise a blank ProductObject is queued so GenerateLoop
				// runs one generation step.
				if (getMeshTestIdFailed)
					getMeshTestIdFailed = false;
				else
				{
					_productsToCreate.Add(new ProductObject());
				}

				yield break;
			}
			else if (SocialManager.Instance.usePhpQueue)
			{
				// The type string is "glb" for Glb, "obj" for Obj and "stl" for every other
				// product type.
				yield return StartCoroutine(SocialManager.Instance.GetDesignToGenerateNonAzure(queueOffset++, HandleSocialEvents.Instance.gameObject, SocialManager.Instance.productCreatorType == EnuProductType.Glb ? "glb" : SocialManager.Instance.productCreatorType == EnuProductType.Obj ? "obj" : "stl"));
				yield return null;
				yield break;
			}
			else if (SocialManager.Instance.useDev)
			{
				// Dev and staging use fixed queue endpoints; otherwise the URL is built from
				// SocialManager's queueUrl and queueSas. In each case the query string carries the
				// visibility timeout followed by the access signature.
				url =
					"https://queue-dev.example/" + queueName + "/messages?" +  visibilityTimeOutArgument +
					"sv=2018-03-28&ss=q&srt=sco&sp=rwdlacup&se=2029-01-30T12:05:01Z&st=2019-01-30T04:05:01Z&spr=https&sig=DEV_QUEUE_SAS_SIGNATURE";
			}
			else if (SocialManager.Instance.activeRegion == EnuRegion.Staging)
			{
				url =
					"https://queue-staging.example/" + queueName + "/messages?" +  visibilityTimeOutArgument +
					"sv=2019-10-10&ss=qt&srt=sco&sp=rwdlacup&se=2029-06-12T10:14:16Z&st=2020-06-12T02:14:16Z&spr=https&sig=STAGING_QUEUE_SAS_SIGNATURE";
			}
			else
			{
				url = SocialManager.Instance.queueUrl + queueName + "/messages?" + visibilityTimeOutArgument + SocialManager.Instance.queueSas;
			}

			// Only the part before "?" is logged, which keeps the signature query out of the log.
			Debug.Log("Writing to " + filePath + " reading from " + url.Split('?')[0]);

			WWW www = new WWW(url);

			yield return www;

			ProductObject oProduct = new ProductObject();
			if (www.error == null)
			{
				bool addProduct = false;

				using (TextReader reader = new StringReader(www.text))
				{
					// Discards the first character of the response body before the rest is parsed
					// as XML.
					reader.Read();

					// Use xml instead
					XmlDocument xmlDoc = new XmlDocument(); // xmlDoc is the new xml document.
					// A null resolver stops the parser from fetching external resources named in
					// the document.
					xmlDoc.XmlResolver = null;
					xmlDoc.LoadXml(reader.ReadToEnd()); // load the file.
					// The first child of the root element is the first message. When the queue is
					// empty this is null, addProduct stays false and the low-priority fallback
					// below can run.
					XmlNode xmlMessage = xmlDoc.LastChild.FirstChild;

					string sDequeueCount = "";

					// Placeholder count that the TryParse below overwrites when the message
					// carries a count other than "1".
					oProduct.dequeueCount = 1;
					if (xmlMessage != null && xmlMessage.ChildNodes != null)
					{
						foreach (XmlNode node in xmlMessage.ChildNodes)
						{
							if (node.Name == "MessageId")
							{
								oProduct.messageID = node.InnerText;
							}
							else if (node.Name == "DequeueCount")
							{
								sDequeueCount = node.InnerText;
							}
							else if (node.Name == "MessageText")
							{
								oProduct.request = node.InnerText;
							}
							else if (node.Name == "PopReceipt")
							{
								oProduct.additionalID = node.InnerText;
							}
						}

						// Count "1" is a first delivery and is accepted. For example, count "3" is
						// logged as a high count and accepted, while count "6" is deleted from the
						// queue and logged as a failure, unless attemptFailures is set, in which
						// case any count is accepted.
						if (sDequeueCount == "1")
						{
							addProduct = true;
						}
						else
						{
							Debug.Log("Message DequeueCount " + sDequeueCount);
							// If the count is not numeric, TryParse sets dequeueCount to 0 and
							// nothing is added or deleted.
							if (int.TryParse(sDequeueCount, out oProduct.dequeueCount))
							{
								if (attemptFailures || oProduct.dequeueCount <= 5)
								{
									SocialManager.Instance.LogHighGenerateCount(queueName, oProduct.messageID, oProduct.request, oProduct.dequeueCount);
									addProduct = true;
								}
								else
								{
									// The message is deleted only when a MessageId was read, using
									// the pop receipt stored in additionalID.
									if (oProduct.messageID != "")
									{
										StartCoroutine(DeleteMessageFromAzure(oProduct.messageID, oProduct.additionalID));
										SocialManager.Instance.LogGenerateFail("Exceeded attempt count threshold. Dequeue count is " + oProduct.dequeueCount, queueName, oProduct.messageID, oProduct.request);
									}
								}
							}
						}
					}
				}

				if (addProduct)
				{
					Debug.Log("Adding message " + oProduct.messageID + " with request " + oProduct.request);
					// The accepted request text is written to <queue>-request.log on the desktop,
					// replacing the previous one.
					File.WriteAllText(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\" + queueName + "-request.log", oProduct.request);
					_productsToCreate.Add(oProduct);
				}
				else if (queueName == "stl-queue" || queueName == "image-queue") // high priority queue isn't getting used if there is never anything in it...
				{
					Debug.Log("nothing found in high priority queue - try low priority");
					yield return StartCoroutine(GetFromAzureQueue(true));
				}
			}
			else
			{
				// On an HTTP error nothing is queued, and GenerateLoop's empty-list branch retries
				// after its 0.5 s wait.
				Debug.Log(www.error);
			}
		}

		/// <summary>
		/// Queues a design uid directly, bypassing any queue. Its empty pop receipt makes
		/// HandleReplies skip deleting a message for it.
		/// </summary>
		public void SetDesignToRender(string messageID, string designUID)
		{
			var oProduct = new ProductObject();
			oProduct.dequeueCount = 1;
			oProduct.messageID = messageID;
			oProduct.request = designUID;
			oProduct.additionalID = "";
			_productsToCreate.Add(oProduct);
		}


		/// <summary>
		/// Called when a test-mesh request comes back empty. It sets the flag read by
		/// GetFromAzureQueue, then moves to the next default uid or the next shape pack. After the
		/// last uid or pack, it only logs.
		/// </summary>
		public void GetTestMeshIdEmptyResult()
		{
			getMeshTestIdFailed = true;

			if (useDefaultMeshes)
			{
				int index = defaultUids.IndexOf(currentUid);
				if (index < defaultUids.Count - 1)
				{
					string oldUid = currentUid;
					currentUid = defaultUids[index + 1];

					// Reusing SkipCurrentDesign clears the processing flags so GenerateNow ends
					// its wait. This function name is not one of those that delete a queue
					// message.
					SkipCurrentDesign("GetTestMeshIdEmptyResult", "failed to get default mesh with uid " + oldUid);
				}
				else
				{
					Debug.Log("ProdcutCreator: completed all default meshes");
				}
			}
			else
			{
				int index = Array.IndexOf(shapePackIds, _currentPackId);

				if (index < shapePackIds.Length - 1)
				{
					_currentPackId = shapePackIds[index + 1];
					// The offset restarts so the new pack is read from its first mesh.
					queueOffset = 0;

					Debug.Log("ProdcutCreator: next shape pack in a moment...");
					// The running loop is stopped and restarted a second later. Invoke finds the
					// target method by its name string, so renaming
					// RestartConnectedComponentGenerator would silently stop the restart.
					StopCoroutine(_generateCoroutine);
					Invoke("RestartConnectedComponentGenerator", 1f);
				}
				else
				{
					Debug.Log("ProdcutCreator: completed all shape packs");
				}
			}
		}

		private void RestartConnectedComponentGenerator()
		{
			// Drops any placeholder items left from the previous pack before a fresh loop starts.
			_productsToCreate.Clear();

			_generateCoroutine = GenerateLoop();

			StartCoroutine(_generateCoroutine);
		}

		/// <summary>
		/// Static, so it is shared by every ProductCreator and only reset when a shape pack
		/// changes.
		/// </summary>
		private static int queueOffset = 0;

		/// <summary>
		/// Parses "@@@"-separated entries, each of which must split on "&amp;" into at least three
		/// fields: message id, request and pop receipt.
		/// </summary>
		private void ExtractStoredRequests(string sStoredRequests)
		{
			Debug.Log("Extracting stored requests " + sStoredRequests);
			var tempList = sStoredRequests.Split(new string[] { "@@@" },
				StringSplitOptions.RemoveEmptyEntries);
			foreach (string s in tempList)
			{
				string[] tempSplit = s.Split('&');
				ProductObject oProduct = new ProductObject();
				oProduct.messageID = tempSplit[0];
				oProduct.request = tempSplit[1];
				oProduct.additionalID = tempSplit[2];
				_productsToCreate.Add(oProduct);
			}
		}

		/// <summary>
		/// Persists the pending list to PlayerPrefs under "&lt;productType&gt;Requests" as
		/// "messageID&amp;request" entries joined by "@@@". An empty list stores an empty string.
		/// </summary>
		private void UpdateStoredRequests()
		{
			string sStoredRequests = "";
			if (_productsToCreate.Count > 0)
			{
				string[] strs = new string[_productsToCreate.Count];
				int iIndex = 0;
				foreach (ProductObject oProduct in _productsToCreate)
				{
					strs[iIndex] = oProduct.messageID + "&" + oProduct.request;
					iIndex++;
				}

				sStoredRequests = string.Join("@@@", strs);
			}

			PlayerPrefs.SetString(SocialManager.Instance.productCreatorType + "Requests", sStoredRequests);
			PlayerPrefs.Save();
		}

		#endregion

		#region MESSAGES

		/// <summary>
		/// Reads replies by request_type. After an upload with a nonzero result it deletes the
		/// queue message, a delete-mesh reply releases DeleteMeshes, and a failed-request reply
		/// queues an item and clears the processing flags.
		/// </summary>
		public void HandleReplies(Dictionary<string, object> aData)
		{
			string sRequestType = (string)aData["request_type"];

			if (sRequestType == "SetDesignObj"
				|| sRequestType == "SetDesignImage"
				|| sRequestType == "SetDesignSTL"
				|| sRequestType == "SetMeshProcessed"
				|| sRequestType == "SetDesignGlb")
			{
				// The value must be a boxed int; the direct cast throws for any other boxed type.
				var sResult = (int)aData["result"];
				if (sResult != 0 && !attemptFailures)
				{
					var sMessageID = (string)aData["MessageID"];
					var popReceipt = (string)aData["PopReceipt"];
					// An empty pop receipt (from SetDesignToRender) or the marker "PHP" means the
					// item did not come from the HTTP queue, so no delete is sent.
					if (!string.IsNullOrEmpty(popReceipt) && popReceipt != "PHP")
					{
						StartCoroutine(DeleteMessageFromAzure(sMessageID, popReceipt));
					}
				}
			}
			else if (sRequestType == "DeleteMeshIfNotUsed")
			{
				// Releases the wait loop in DeleteMeshes.
				IsWaitingForDeleteMeshFromServer = false;
				return;
			}
			else if (sRequestType == "GetFailedGenerateRequest")
			{
				var sResult = (int)aData["result"];
				if (sResult != 0)
				{
					ProductObject oProduct = new ProductObject();
					var oRequest = (Dictionary<string, object>)aData["request"];
					if (oRequest != null)
					{
						oProduct.messageID = (string)oRequest["message_id"];
						// A fixed pop receipt is stored because these items did not come from the
						// message queue.
						oProduct.additionalID = "dummy-popreceipt";
						oProduct.request = (string)oRequest["design_uid"];
						oProduct.dequeueCount = int.Parse((string)oRequest["attempts"]);

						_productsToCreate.Add(oProduct);
					}
				}

				Debug.Log("isProcessing false - GetFailedGenerateRequest");
				// Clearing the flags here ends GenerateNow's wait even when no item was added.
				_isProcessing = false;
				_isProcessingWithMCut = false;
			}
		}

		/// <summary>
		/// Deletes a message by id and pop receipt. On failure from a high-priority queue it
		/// repeats the delete against the matching low-priority queue, because the message may have
		/// come from there.
		/// </summary>
		public IEnumerator DeleteMessageFromAzure(string messageID, string popReceipt)
		{
			// The queue name comes from the current _isUsingLowPriorityQueue value, which can
			// differ from the one in force when the message was fetched; the retry below covers
			// the high-to-low case.
			string queueName = GetQueueName(_isUsingLowPriorityQueue);

			Debug.Log("Deleting message " + messageID + "popReceipt " + popReceipt + " from " + queueName);


			Dictionary<string, string> headers = new Dictionary<string, string>();
			// The header is sent with the DELETE request as the method override.
			headers.Add("X-HTTP-Method-Override", "POST");

			string url = "";

			if (SocialManager.Instance.useDev)
			{
				url = "https://queue-dev.example/" + queueName + "/messages/" + messageID +
					  "?popreceipt=" + UnityWebRequest.EscapeURL(popReceipt) +
					  "&sv=2018-03-28&ss=q&srt=sco&sp=rwdlacup&se=2029-01-30T12:05:01Z&st=2019-01-30T04:05:01Z&spr=https&sig=DEV_QUEUE_SAS_SIGNATURE";
			}
			else if (SocialManager.Instance.activeRegion == EnuRegion.Staging)
			{
				url = "https://queue-staging.example/" + queueName + "/messages/" + messageID +
					  "?popreceipt=" + UnityWebRequest.EscapeURL(popReceipt) +
					  "&sv=2019-10-10&ss=qt&srt=sco&sp=rwdlacup&se=2029-06-12T10:14:16Z&st=2020-06-12T02:14:16Z&spr=https&sig=STAGING_QUEUE_SAS_SIGNATURE";
			}
			else
			{
				url = SocialManager.Instance.queueUrl + queueName + "/messages/" + messageID + "?popreceipt=" + UnityWebRequest.EscapeURL(popReceipt) + "&" +
					  SocialManager.Instance.queueSas;
			}

			Debug.Log("url : " + url.Split('?')[0]);

			// Yielding the request as a coroutine waits until it completes or fails.
			HTTPRequest request = new HTTPRequest(new Uri(url), HTTPMethods.Delete);
			request.Send();
			yield return StartCoroutine(request);

			// Uses the response status, then the proxy response status, and 0 when neither exists.
			int responseStatusCode = request.Response != null ? request.Response.StatusCode :
				request.ProxyResponse != null ? request.ProxyResponse.StatusCode : 0;

			// Codes 200 to 298 count as success.
			if (responseStatusCode >= 200 && responseStatusCode < 299)
			{
				Debug.Log("Deleted message " + messageID + " - code " + request.Response.StatusCode + " response " + request.Response.DataAsText + "\n" + url.Split('?')[0]);
			}
			else
			{
				if (request.Exception != null)
				{
					Debug.Log("Exception for delete message - " + request.Exception.Message);
				}
				else
				{
					Debug.Log("Delete message fail " + messageID + " - code " + (request.Response == null ? "NULL" : request.Response.StatusCode + " response " + request.Response.DataAsText) + "\n" + url.Split('?')[0]);
				}

				if (queueName == "stl-queue" || queueName == "image-queue")
				{
					queueName = GetQueueName(true);
					Debug.Log("Deleting message " + messageID + "popReceipt " + popReceipt + " from " + queueName);
					// For example, ".../stl-queue/messages/<id>" becomes
					// ".../stl-low-priority-queue/messages/<id>".
					url = url.Replace("-queue", "-low-priority-queue");
					request = new HTTPRequest(new Uri(url), HTTPMethods.Delete);
					request.Send();
					yield return StartCoroutine(request);

					responseStatusCode = request.Response != null ? request.Response.StatusCode :
						request.ProxyResponse != null ? request.ProxyResponse.StatusCode : 0;

					if (responseStatusCode >= 200 && responseStatusCode < 299)
					{
						Debug.Log("Deleted message " + messageID + " - code " + (request.Response == null ? "NULL" : request.Response.StatusCode + " response " + request.Response.DataAsText) + "\n" + url.Split('?')[0]);
					}
					else
					{
						Debug.Log("Delete message fail " + messageID + " - code " + (request.Response == null ? "NULL" : request.Response.StatusCode + " response " + request.Response.DataAsText) + "\n" + url.Split('?')[0]);
					}
				}
			}
		}

		#endregion

		#region STEPS

		/// <summary>
		/// Downloads an import file for ImportedMesh items, saves it under
		/// PATH_IMPORT/&lt;messageID&gt;/&lt;filename&gt;, and hands it straight to ProcessSTL. Any
		/// failure skips the item.
		/// </summary>
		private IEnumerator GetStlFile(string url)
		{
			WWW www = new WWW(url);

			float sPinTimer = 0f;
			// Gives up after about 120 seconds of frame time. The test below then sees isDone
			// false and takes the failure branch.
			while (!www.isDone)
			{
				if (sPinTimer > 120f)
				{
					break;
				}

				sPinTimer += Time.deltaTime;
				yield return null;
			}

			if (www.error == null && www.isDone)
			{
				// Creates the per-message import folder when it is missing.
				DirectoryInfo di = new DirectoryInfo(MakerAssets.PATH_IMPORT + currentProduct.messageID);
				if (!di.Exists)
				{
					di.Create();
				}

				try
				{
					FileStream fs = new FileStream(MakerAssets.PATH_IMPORT + currentProduct.messageID + Path.DirectorySeparatorChar + currentProduct.filename, FileMode.Create,
						FileAccess.Write);
					fs.Write(www.bytes, 0, www.bytes.Length);
					fs.Close();

					// ProcessSTL runs inside this try, so an exception thrown there is also
					// reported as a failed download.
					ProcessSTL();
				}
				catch (Exception ex)
				{
					Console.WriteLine("Exception caught in process: " + ex.ToString());

					Debug.Log("error getting stl at " + www.url);
					SkipCurrentDesign("GetStlFile", "failed to download stl file from " + url);
				}
			}
			else
			{
				Debug.Log("error getting stl at " + www.url + " with error " + www.error);
				SkipCurrentDesign("GetStlFile", "failed to download stl file from " + url);
			}
		}

		/// <summary>
		/// Walks non-manifold-mesh.txt in StreamingAssets and asks the server to delete each listed
		/// mesh if unused, waiting for each reply before sending the next.
		/// </summary>
		private IEnumerator DeleteMeshes()
		{
			int fileIndex = 0;
			string meshes = File.ReadAllText(Application.streamingAssetsPath + "/non-manifold-mesh.txt");
			int eol = 0;

			do
			{
				// Reads one uid per line. The "- 1" drops a trailing carriage return, so the file
				// is expected to have CRLF line endings. When IndexOf finds no further newline the
				// loop stops, so a last line without one is skipped.
				eol = meshes.IndexOf("\n", fileIndex);
				if (eol == -1)
				{
					break;
				}

				string uid = meshes.Substring(fileIndex, eol - fileIndex - 1);

				fileIndex = eol + 1;

				IsWaitingForDeleteMeshFromServer = true;
				SocialManager.Instance.DeleteMeshIfNotUsed(uid, gameObject);

				// HandleReplies clears the flag on the DeleteMeshIfNotUsed reply; until then this
				// coroutine yields each frame.
				while (IsWaitingForDeleteMeshFromServer)
				{
					yield return null;
				}
			}
			while (eol != -1);
		}

		/// <summary>
		/// Waits 2 seconds, then quits the application.
		/// </summary>
		private IEnumerator RestartGenerator()
		{
			yield return new WaitForSeconds(2f);

			Application.Quit();
		}


		/// <summary>
		/// Main loop. With items pending it runs one through GenerateNow, then does one of three
		/// things: quit when over maxUpTime, refresh the queue choice every five minutes, or fetch
		/// the next request. With nothing pending it waits 0.5 s and fetches.
		/// </summary>
		public IEnumerator GenerateLoop()
		{
			Debug.Log("GenerateLoop start");

			while (true)
			{
				if (_productsToCreate.Count > 0)
				{
					Debug.Log(Time.time + " - Generate request " + _productsToCreate[0].request);
					_lastProcessStartTime = Time.time;

					currentProduct = _productsToCreate[0];
					// The head item is removed before generation, and UpdateStoredRequests then
					// saves only the items still waiting.
					_productsToCreate.RemoveAt(0);
					_currentRequest = currentProduct.request;

					UpdateStoredRequests();

					// Returns only after the item finishes, is skipped, or times out.
					yield return StartCoroutine(GenerateNow());

					Debug.Log(Time.time + " - Generated");

					// maxUpTime is compared with seconds since startup. For example, at 7200 the
					// first item to end after two hours leads to a 5 s wait and then
					// RestartGenerator.
					if (Time.time > maxUpTime)
					{
						yield return new WaitForSeconds((float) 5);
						yield return StartCoroutine(RestartGenerator());
						yield break;
					}
					else if (Time.time > _nextQueueCheck)
					{
						// On a queue-check pass no request is fetched; the next loop pass, finding
						// the list empty, fetches after 0.5 s.
						yield return StartCoroutine(GetQueueToUse());
						_nextQueueCheck = Time.time + 5 * 60; // check every five minutes if we've switched queues
					}
					else
					{
						// Fetches ahead right after an item, so the next loop pass can start
						// without the 0.5 s idle wait.
						yield return StartCoroutine(GetFromAzureQueue(_isUsingLowPriorityQueue));
						Debug.Log(Time.time + " - Got from queue - count is " + _productsToCreate.Count + (_productsToCreate.Count > 0 ? " next request: " + _productsToCreate[0].request : ""));
					}
				}
				else
				{
					Debug.Log(Time.time + " - Wait before GetFromAzureQueue");
					// the StartCoroutine(GetFromAzureQueue()) done at the end of the GenerateNow will finish before we reach the end of web request, so adding that wait here to prevent us from spamming the azure queue service
					yield return new WaitForSeconds(0.5f);
					Debug.Log(Time.time + " - GetFromAzureQueue");
					yield return StartCoroutine(GetFromAzureQueue(_isUsingLowPriorityQueue));
				}
			}
		}

		/// <summary>
		/// Asks the service which queue this device should read and sets _isUsingLowPriorityQueue
		/// from the answer. Errors and answers without a "queue" key fall back to the normal queue.
		/// </summary>
		public IEnumerator GetQueueToUse()
		{
			while (!SocialManager.IsConnectedToInternet)
			{
				yield return null;
			}

			// The method name appears both in the query string and as a form field; the form also
			// sends the device name and the normal queue name as type_of.
			string url = $"{SocialManager.Instance.m_sServiceUrl}?method=GetQueuePriority";

			string typeOf = GetQueueName(false);

			WWWForm form = new WWWForm();
			form.AddField("method", "GetQueuePriority");
			form.AddField("device", SystemInfo.deviceName);
			form.AddField("type_of", typeOf);

			Debug.Log("checking queue for " + SystemInfo.deviceName + " from " + url + " queue " + typeOf);

			WWW request = new WWW(url, form);

			yield return request;

			if (request.error == null)
			{
				Dictionary<string, object> aData = new Dictionary<string, object>();
				aData = JsonReader.Deserialize(request.text) as Dictionary<string, object>;
				_isUsingLowPriorityQueue = false;
				if(aData.ContainsKey("queue"))
				{
					string queueToUse = (string)aData["queue"];

					// Any queue name containing "low-priority" selects it, for example
					// "stl-low-priority-queue".
					_isUsingLowPriorityQueue = queueToUse.Contains("low-priority");

					Debug.Log("Queue to use is : " + queueToUse + " - isUsingLowPriorityQueue: " + _isUsingLowPriorityQueue);
				}
			}
			else
			{
				Debug.Log(request.error);
				_isUsingLowPriorityQueue = false;
			}
		}

		/// <summary>
		/// Starts generation for currentProduct, then waits for the finishing paths to clear
		/// _isProcessing. On timeout it cancels any running boolean operation and waits for it,
		/// before resetting all three flags.
		/// </summary>
		public IEnumerator GenerateNow()
		{
			_isProcessing = true;
			_isAborting = false;
			_lastRequestTime = Time.time;
			// CreateOutputScene waits on this set for full-hero designs, so entries from the
			// previous item are dropped first.
			DesignDisplay.loadingIds.Clear();

			// The voxel export switch starts each item at its forced value.
			SocialManager.Instance.doVoxelExport = SocialManager.Instance.forceVoxelExport;

			// Mesh render and ConnectedComponent runs start nothing here; their work begins from
			// the fetch step, and this method only waits.
			if (!meshRendering && SocialManager.Instance.productCreatorType != EnuProductType.ConnectedComponent)
			{
				if (SocialManager.Instance.productCreatorType != EnuProductType.ImportedMesh)
				{
					// Requests the design preview for currentProduct.request; the load continues
					// through LoadDesign and the FinishLoading coroutines, whose end clears
					// _isProcessing.
					yield return StartCoroutine(SocialManager.Instance.PreviewDesign(currentProduct.request, DateTime.MaxValue, HandleSocialEvents.Instance.gameObject));
				}
				else if (SocialManager.Instance.productCreatorType == EnuProductType.ImportedMesh)
				{
					// ImportedMesh requests are "<base64 file name>,<user id>". Path.GetFileName
					// strips any folders from the decoded name, and with fewer than two fields the
					// file name and user id stay unset.
					string[] a = _currentRequest.Split(',');
					if (a.Length >= 2)
					{
						currentProduct.filename = Path.GetFileName(Encoding.UTF8.GetString(Convert.FromBase64String(a[0])));
						currentProduct.userID = Int32.Parse(a[1]);
					}
					// The download URL nests the file under the first two characters of the
					// message id. For example, message id "ab12" gives
					// "stl/import/ab/ab12/<filename>".
					string url = SocialManager.Instance.m_sAssetRootUrl + "stl/import/" + currentProduct.messageID.Substring(0, 2) + "/" + currentProduct.messageID + "/" + currentProduct.filename;

					yield return StartCoroutine(GetStlFile(url));
				}
			}

			// Keeps waiting while processing and while under 480 s, or under 1920 s for STLFile,
			// or without limit when attemptFailures is set.
			while (_isProcessing && (attemptFailures || (Time.time - _lastRequestTime < TIMEOUT_DELAY) || (SocialManager.Instance.productCreatorType == EnuProductType.STLFile && Time.time - _lastRequestTime < TIMEOUT_DELAY * 4)))
			{
				yield return null;
			}

			// Still processing here means the time limit ran out.
			if (_isProcessing)
			{
				Debug.Log("isProcessing false - GenerateNow exceeded timeout");
				_isAborting = true;

				// A running boolean operation is cancelled, and the coroutine waits for the system
				// to report it is free before going on.
				if (MCut_Dotnet.MCutController.IsBooleanSystemInUse == true)
				{
					Debug.Log("Waiting for boolean to cancel");
					MCut_Dotnet.MCutController.CancelOperation();

					while (MCut_Dotnet.MCutController.IsBooleanSystemInUse == true)
					{
						yield return null;
					}
				}

				while (_isProcessingWithMCut)
				{
					yield return null;
				}
			}

			#region CLEAN UP

			// Reset unconditionally, so the next item starts from cleared flags whatever happened
			// above.
			_isProcessing = false;
			_isProcessingWithMCut = false;
			_isAborting = false;

			#endregion
		}

		/// <summary>
		/// For ImportedMesh, runs the external tool at blenderPath on the import folder, then
		/// converts the STL it writes into the "modified" subfolder. A failure.txt written there
		/// becomes a user notification, and any missing output skips the item.
		/// </summary>
		public void ProcessSTL()
		{
			if (!new FileInfo(MakerAssets.PATH_IMPORT + currentProduct.messageID + Path.DirectorySeparatorChar + currentProduct.filename).Exists)
			{
				Debug.Log("stl file " + currentProduct.filename + " does not exist at " + MakerAssets.PATH_IMPORT + currentProduct.messageID);
				SkipCurrentDesign("ProcessMeshInBlender", "Missing .stl file");
				return;
			}

			// Output folder: PATH_IMPORT/<messageID>/modified/.
			string folderPath = MakerAssets.PATH_IMPORT + currentProduct.messageID + Path.DirectorySeparatorChar + "modified" + Path.DirectorySeparatorChar;
			DirectoryInfo di_processed = new DirectoryInfo(folderPath);
			if (!di_processed.Exists)
			{
				di_processed.Create();
			}

			string args = "\"" + MakerAssets.PATH_IMPORT + currentProduct.messageID + "\"";

			try
			{
				System.Diagnostics.Process myProcess = new System.Diagnostics.Process();
				myProcess.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
				myProcess.StartInfo.UseShellExecute = false;

				if (SocialManager.Instance.productCreatorType == EnuProductType.ImportedMesh)
				{
					myProcess.StartInfo.FileName = "\"" + blenderPath + "\"";
					// Arguments are the quoted import folder and the file name with any double
					// quotes removed, passed after "--" to the mesh_import.py script.
					myProcess.StartInfo.Arguments = "--background --python mesh_import.py -- " + args + " \"" + currentProduct.filename.Replace("\"", "") + "\"";
					myProcess.StartInfo.WorkingDirectory = blenderScriptsPath;
				}

				Debug.Log("Working directory " + myProcess.StartInfo.WorkingDirectory);

				Debug.Log("Start process: " + myProcess.StartInfo.FileName + " " + myProcess.StartInfo.Arguments);
				myProcess.EnableRaisingEvents = true;

				myProcess.Start();

				// WaitForExit blocks the calling thread, here the main thread, for up to 3600 ×
				// 1000 ms, one hour.
				if (!myProcess.WaitForExit(3600 * 1000))
				{
					myProcess.Close();
				}

				int exitCode = myProcess.ExitCode;

				Debug.Log("Process exit code " + exitCode);
				myProcess.Dispose();
			}
			catch (Exception e)
			{
				Debug.Log(e);
			}

			string filePath = "";
			if (SocialManager.Instance.productCreatorType == EnuProductType.ImportedMesh)
			{
				if (currentProduct.filename.EndsWith(".obj"))
				{
					Debug.Log("Replacing extension - obj to fbx");
					// The ".obj" part of the name becomes ".fbx", matching the file name expected
					// back from the tool; only names ending in STL are converted below.
					currentProduct.filename = currentProduct.filename.Replace(".obj", ".fbx");
				}

				filePath = MakerAssets.PATH_IMPORT + currentProduct.messageID + Path.DirectorySeparatorChar + "modified" + Path.DirectorySeparatorChar + currentProduct.filename;
			}

			FileInfo info = new FileInfo(filePath);
			if (info.Exists)
			{
				Debug.Log("file exported to : " + info.FullName);

				FileStream fs = info.OpenRead();

				byte[] buffer = new byte[fs.Length];

				fs.Read(buffer, 0, buffer.Length);
				fs.Close();

				if (SocialManager.Instance.productCreatorType == EnuProductType.ImportedMesh)
				{
					bool isScaled = false;
					// If the tool left scaled.txt in the output folder, StlToMesh is told the mesh
					// was scaled.
					if (new FileInfo(MakerAssets.PATH_IMPORT + currentProduct.messageID + Path.DirectorySeparatorChar + "modified" + Path.DirectorySeparatorChar + "scaled.txt").Exists)
					{
						isScaled = true;
					}

					// The check ignores case, so ".stl" and ".STL" both pass; anything else is
					// skipped as an invalid type.
					if (currentProduct.filename.ToUpper().EndsWith("STL"))
					{
						MakerAssets.Instance.StlToMesh(currentProduct.messageID, info.FullName, ref buffer, false, new[] { "imported", "_imported" }, false, currentProduct.userID, isScaled, true);
					}
					else
					{
						Debug.LogError("Invalid file type");
						SkipCurrentDesign("ProcessSTL", "Invalid file type " + currentProduct.filename);
					}
				}
			}
			else
			{
				string failurefilePath = MakerAssets.PATH_IMPORT + currentProduct.messageID + Path.DirectorySeparatorChar + "modified" + Path.DirectorySeparatorChar + "failure.txt";
				info = new FileInfo(failurefilePath);
				if (info.Exists)
				{
					string[] status = File.ReadAllLines(MakerAssets.PATH_IMPORT + currentProduct.messageID + Path.DirectorySeparatorChar + "modified" + Path.DirectorySeparatorChar + "failure.txt");
					Debug.Log("blender failed with the failure message : " + status);

					// The first line of failure.txt is sent as the main reason and the second,
					// when present, as extra detail.
					SocialManager.Instance.AddNotificationForUser("message", currentProduct.userID, "NotificationFailedToImport", currentProduct.filename, "", "", status[0], status.Length > 1 ? status[1] : "", true);
				}

				SkipCurrentDesign("ProcessSTL", "Couldn't find file at " + filePath);
			}
		}

		/// <summary>
		/// Skips the current design.
		/// </summary>
		public void SkipCurrentDesign(string sFunction, string sMessage, string designUID = null)
		{
			// Skips the item in flight. Failures judged permanent delete the queue message and are
			// logged; other failures leave the message in the queue. Then the scene state is reset
			// and the processing flags are cleared, which ends GenerateNow's wait.
			Debug.Log("SkipCurrentDesign " + sFunction + " - " + sMessage + " designUID " + designUID);
			// A stale callback naming a different design is ignored, so it cannot cancel the
			// current item.
			if (designUID != null && currentProduct.request != designUID)
			{
				Debug.Log("Ignoring SkipCurrentDesign - designUID doesn't match");
				return;
			}

			if (!SocialManager.Instance.isImageMaker)
			{
				Debug.LogWarning("SkipCurrentDesign was called but we are NOT an imagemaker!");
			}

			// Deleted and logged: a preview that reports the design missing or over its attempt
			// limit, and any LoadDesign or StlToMesh failure. Other callers leave the message to
			// reappear after its visibility timeout, unless other code deletes it.
			if ((sFunction == "PreviewDesign" &&
				 (sMessage.Contains("Design was not found.") || sMessage.Contains("attempts for this design exceed threshold"))) || sFunction == "LoadDesign" || sFunction == "StlToMesh")
			{
				if (!SocialManager.Instance.attemptFailedGenerateRequests)
				{
					StartCoroutine(DeleteMessageFromAzure(currentProduct.messageID, currentProduct.additionalID));
				}

				SocialManager.Instance.LogGenerateFail(sMessage, GetQueueName(false), currentProduct.messageID, currentProduct.request);
			}

			// An empty _currentRequest means CleanUpGenerator already ran for this item, so it is
			// not run twice.
			if (_currentRequest != "")
			{
				CleanUpGenerator();
			}

			Debug.Log("isProcessing false - SkipCurrentDesign");
			_isProcessing = false;
			_isProcessingWithMCut = false;
		}

		/// <summary>
		/// Routes a loaded design. Sketch designs go to the advanced module loader, or to a warning
		/// product when empty or lacking 3D shapes. Empty and unsupported legacy designs get
		/// warning products. The rest load onto the shape canvas, with this object as callback
		/// target.
		/// </summary>
		public void LoadDesign(float fTotalTime, DesignInfo designToLoad)
		{
			Debug.Log(Time.time + " - LoadDesign " + designToLoad.globalUID + " type " + designToLoad.designType + " from user " + designToLoad.authorID);
			if(designToLoad.designType == EnuDesignType.Sketch)
			{
				if (SketchDesignDataHandler.IsNotEmptySketchDesign(designToLoad))
				{
					// If it's in imagemaker mode - skip back to user design load logic
					if (SocialManager.Instance.productCreatorType == EnuProductType.SnapshotImage)
					{
						// Snapshots take any non-empty sketch, while other product types also need
						// 3D shapes. SetNo3DShapeWarningProduct therefore never sees SnapshotImage
						// from here.
						currentDesign = designToLoad;
						AdvanceModuleConfig advConfig = new AdvanceModuleConfig()
						{
							isEnable = true,
							targetDesign = currentDesign,
							moduleMode = AdvanceModuleMode.LoadInBackground,
							postProcessAction = (tempData) =>
							{
								FinishLoadingDesign();
							},
						};
						SubModuleConfigs subModuleConfigs = new SubModuleConfigs("AdvanceModuleLoader", advConfig);
						ME_EventService.TriggerEvent("ME_OnInitializingSubModule", new Custom.PriorityEventService.CustomEventData(subModuleConfigs));
					}
					else if(SketchDesignDataHandler.Has3dShapes(designToLoad))
					{
						currentDesign = designToLoad;
						AdvanceModuleConfig advConfig = new AdvanceModuleConfig()
						{
							isEnable = true,
							targetDesign = currentDesign,
							moduleMode = AdvanceModuleMode.LoadInBackground,
							postProcessAction = (tempData) =>
							{
								FinishLoadingDesign();
							},
						};
						SubModuleConfigs subModuleConfigs = new SubModuleConfigs("AdvanceModuleLoader", advConfig);
						ME_EventService.TriggerEvent("ME_OnInitializingSubModule", new Custom.PriorityEventService.CustomEventData(subModuleConfigs));
					}
					else
					{
						// Each warning path resets the scene and clears the flags in its
						// onComplete, which ends GenerateNow's wait.
						SetNo3DShapeWarningProduct(SocialManager.Instance.productCreatorType, designToLoad, () => 
						{
							CleanUpGenerator();
							_isProcessing = false;
							_isProcessingWithMCut = false;
						});
					}
				}
				else
				{
					SetEmptyDesignWarningProduct(SocialManager.Instance.productCreatorType, designToLoad, () => 
					{
						CleanUpGenerator();
						_isProcessing = false;
						_isProcessingWithMCut = false;
					});
				}
			}
			else if(designToLoad.designType != EnuDesignType.Voxel && designToLoad.designType != EnuDesignType.Hero && designToLoad.designType != EnuDesignType.HeroCostume && designToLoad.designType != EnuDesignType.HeroLook && designToLoad.shapeList.Count == 0)
			{
				// Voxel and the three hero design types are exempt from the empty-shape-list test.
				SetEmptyDesignWarningProduct(SocialManager.Instance.productCreatorType, designToLoad, () => 
				{
					CleanUpGenerator();
					_isProcessing = false;
					_isProcessingWithMCut = false;
				});
			}
			else if(designToLoad.designType == EnuDesignType.Brain || designToLoad.designType == EnuDesignType.TestTube || designToLoad.designType == EnuDesignType.Snow || designToLoad.designType == EnuDesignType.Hand)
			{
				SetUnsupportedDesignWarningProduct(SocialManager.Instance.productCreatorType, designToLoad, () => 
				{
					CleanUpGenerator();
					_isProcessing = false;
					_isProcessingWithMCut = false;
				});
			}
			else
			{
				// Clears the canvas, any active game and, for hero design types (Hero or 100 and
				// above), the hero before the new design loads.
				ShapeManager.Instance.ClearCanvas(true);

				if (GameMaker.Instance.ActiveGame != null)
				{
					GameMaker.Instance.ActiveGame.ClearItemObjects();
					GameMaker.Instance.ActiveGame = null;
				}

				if (designToLoad.designType == EnuDesignType.Hero || (int)designToLoad.designType >= 100)
				{
					HeroEditor.Instance.ResetHero(false);
				}

				currentDesign = designToLoad;


				// Loads currentDesign onto the shape canvas, passing this object for both object
				// parameters.
				ShapeManager.Instance.LoadDesign(currentDesign, gameObject, gameObject, EnuDesignType.Shaper);
			}
		}

		/// <summary>
		/// Create a dummy warning product of a make's design when the design contains no shapes...
		/// </summary>
		private void SetEmptyDesignWarningProduct(EnuProductType targetProduct, DesignInfo targetDesignToLoad, Action onComplete = null)
		{
			// Guards: a null design, or one whose uid differs from currentProduct.request, only
			// calls onComplete, so a stale design cannot produce output for the current item.
			if(targetDesignToLoad == null)
			{
				Debug.LogError("SetEmptyDesignWarningProduct: null design for request " + currentProduct.request + "...");
				onComplete?.Invoke();
				return;
			}
			if(currentProduct.request != targetDesignToLoad.globalUID)
			{
				Debug.LogError("SetEmptyDesignWarningProduct: request " + currentProduct.request + " and designId " + targetDesignToLoad.globalUID + " not matching...");
				onComplete?.Invoke();
				return;
			}

			string unusedString = string.Empty;
			switch(targetProduct)
			{
				// For snapshot, modify snapshot
				case EnuProductType.SnapshotImage:
					// Sends the stock warning images instead of a snapshot; onComplete fires when
					// the coroutine ends, and the early return stops it firing a second time
					// below.
					StartCoroutine(ReadAndSendDesignImages(global::CyneRa.Utilities.ProductCreatorPathUtils.GetEmptyDesignWarningPNGFilePath, 
						global::CyneRa.Utilities.ProductCreatorPathUtils.GetEmptyDesignWarningPNG_ThumbnailFilePath, 
					false, string.Empty, string.Empty,
					(bool status) => 
					{
						onComplete?.Invoke();
					}));
					return;
				// For STL, set dummy output file
				case EnuProductType.STLFile:
					// Uploads the stock warning STL with status and sending forced on and "Empty
					// design" as the note.
					StartCoroutine(CreateSTLData_UploadProcess(global::CyneRa.Utilities.ProductCreatorPathUtils.GetEmptyDesignWarningSTLFilePath, true, true, "Empty design", (bool status, string error) => 
					{
						onComplete?.Invoke();
					}));
					return;
				// For Glb, modify glb
				case EnuProductType.Glb:
					// Glb and Obj uploads run synchronously here; their out message is discarded.
					SendGlbDesign(global::CyneRa.Utilities.ProductCreatorPathUtils.GetEmptyDesignWarningGLBFilePath, out unusedString);
					break;
				// For Obj, modify obj
				case EnuProductType.Obj:
					SendObjDesign(global::CyneRa.Utilities.ProductCreatorPathUtils.GetEmptyDesignWarningOBJFolderPath, global::CyneRa.Utilities.ProductCreatorPathUtils.GetEmptyDesignWarningOBJZipPath, out unusedString);
					break;
				default:
					Debug.LogError("SetEmptyDesignWarningProduct: unsupported product type");
					break;
			}
			Debug.Log($"SetEmptyDesignWarningProduct: dummy {targetProduct} set...");

			// Reached for Glb, Obj and unsupported types; the coroutine cases returned above, so
			// onComplete runs once on every path.
			onComplete?.Invoke();
		}

		/// <summary>
		/// Create a dummy warning product of a make's design when the design contain unsupported shapes (3d shapes)...
		/// </summary>
		private void SetUnsupportedDesignWarningProduct(EnuProductType targetProduct, DesignInfo targetDesignToLoad, Action onComplete = null)
		{
			// Same steps as SetEmptyDesignWarningProduct, using the unsupported-design warning
			// files and the note "Unsupported design type".
			if(targetDesignToLoad == null)
			{
				Debug.LogError("SetUnsupportedDesignWarningProduct: null design for request " + currentProduct.request + "...");
				onComplete?.Invoke();
				return;
			}
			if(currentProduct.request != targetDesignToLoad.globalUID)
			{
				Debug.LogError("SetUnsupportedDesignWarningProduct: request " + currentProduct.request + " and designId " + targetDesignToLoad.globalUID + " not matching...");
				onComplete?.Invoke();
				return;
			}

			string unusedString = string.Empty;
			switch(targetProduct)
			{
				// For snapshot, modify snapshot
				case EnuProductType.SnapshotImage:
					StartCoroutine(ReadAndSendDesignImages(global::CyneRa.Utilities.ProductCreatorPathUtils.GetUnsupportedDesignWarningPNGFilePath, 
						global::CyneRa.Utilities.ProductCreatorPathUtils.GetUnsupportedDesignWarningPNG_ThumbnailFilePath, 
						false, string.Empty, string.Empty,
						(bool status) => 
						{
							onComplete?.Invoke();
						}));
					return;
				// For STL, set dummy output file
				case EnuProductType.STLFile:
					StartCoroutine(CreateSTLData_UploadProcess(global::CyneRa.Utilities.ProductCreatorPathUtils.GetUnsupportedDesignWarningSTLFilePath, 
						true, true, "Unsupported design type", (bool status, string error) => 
					{
						onComplete?.Invoke();
					}));
					return;
				// For Glb, modify glb
				case EnuProductType.Glb:
					SendGlbDesign(global::CyneRa.Utilities.ProductCreatorPathUtils.GetUnsupportedDesignWarningGLBFilePath, out unusedString);
					break;
				// For Obj, modify obj
				case EnuProductType.Obj:
					SendObjDesign(global::CyneRa.Utilities.ProductCreatorPathUtils.GetUnsupportedDesignWarningOBJFolderPath, global::CyneRa.Utilities.ProductCreatorPathUtils.GetUnsupportedDesignWarningOBJZipPath, out unusedString);
					break;
				default:
					Debug.LogError("SetUnsupportedDesignWarningProduct: unsupported product type");
					break;
			}
			Debug.Log($"SetUnsupportedDesignWarningProduct: dummy {targetProduct} set...");

			onComplete?.Invoke();
		}

		/// <summary>
		/// Create a dummy warning product of a make's design when the design contain no 3D shapes for sketch...
		/// </summary>
		private void SetNo3DShapeWarningProduct(EnuProductType targetProduct, DesignInfo targetDesignToLoad, Action onComplete = null)
		{
			// Same guards as the other warning builders. There is no SnapshotImage case, because
			// LoadDesign sends snapshot sketches to the advanced loader before the 3D-shape test.
			if(targetDesignToLoad == null)
			{
				Debug.LogError("SetNo3DShapeWarningProduct: null design for request " + currentProduct.request + "...");
				onComplete?.Invoke();
				return;
			}
			if(currentProduct.request != targetDesignToLoad.globalUID)
			{
				Debug.LogError("SetNo3DShapeWarningProduct: request " + currentProduct.request + " and designId " + targetDesignToLoad.globalUID + " not matching...");
				onComplete?.Invoke();
				return;
			}

			string unusedString = string.Empty;
			switch(targetProduct)
			{
				case EnuProductType.STLFile:
					// The note sent with the warning STL is "No 3D Shapes".
					StartCoroutine(CreateSTLData_UploadProcess(global::CyneRa.Utilities.ProductCreatorPathUtils.GetNo3DShapeWarningSTLFilePath, true, true, "No 3D Shapes", (bool status, string error) =>
					{
						onComplete?.Invoke();
					}));
					return;
				case EnuProductType.Glb:
					SendGlbDesign(global::CyneRa.Utilities.ProductCreatorPathUtils.GetNo3DShapeWarningGLBFilePath, out unusedString);
					break;
				// For Obj, modify obj
				case EnuProductType.Obj:
					SendObjDesign(global::CyneRa.Utilities.ProductCreatorPathUtils.GetNo3DShapeWarningOBJFolderPath, global::CyneRa.Utilities.ProductCreatorPathUtils.GetNo3DShapeWarningOBJZipPath, out unusedString);
					break;
				default:
					Debug.LogError("SetNo3DShapeWarningProduct: unsupported product type");
					break;
			}
			Debug.Log($"SetNo3DShapeWarningProduct: dummy {targetProduct} set...");

			onComplete?.Invoke();
		}

		/// <summary>
		/// Reads the two image files, optionally makes and reads PVR versions, then uploads them
		/// with SetDesignImage dated now. onActionComplete gets false only when the grey-image
		/// check quits.
		/// </summary>
		private IEnumerator ReadAndSendDesignImages(string snapshotTexPath, string snapShotTexThumbnailPath, bool isGeneratePVR, string tempPVRTexturePath, string tempPVRThumbnailPath, Action<bool> onActionComplete = null)
		{
			byte[] tempSnapshotTexBytes = File.ReadAllBytes(snapshotTexPath);
			byte[] tempSnapshotThumbnailBytes = File.ReadAllBytes(snapShotTexThumbnailPath);

			Debug.Log("ReadAndSendDesignImages - SnapshotTex path: " + snapshotTexPath);

			byte[] tempSketchRepSnapshotTexBytesPVR = null;
			byte[] tempSketchRepSnapshotTexThumbnailBytesPVR = null;
			if(isGeneratePVR)
			{
				// GeneratePVR writes its output beside each input; the caller must pass matching
				// .pvr paths to read back.
				yield return StartCoroutine(GeneratePVR(snapshotTexPath));
				yield return StartCoroutine(GeneratePVR(snapShotTexThumbnailPath));
				tempSketchRepSnapshotTexBytesPVR = File.ReadAllBytes(tempPVRTexturePath);
				tempSketchRepSnapshotTexThumbnailBytesPVR = File.ReadAllBytes(tempPVRThumbnailPath);
			}

			// A main PNG of exactly 1185, 1672 or 3512 bytes is treated as a grey image, per the
			// log text: the application quits instead of uploading.
			if(tempSnapshotTexBytes.Length == 1185 || tempSnapshotTexBytes.Length == 1672 || tempSnapshotTexBytes.Length == 3512)
			{
				Debug.Log("Quitting due to grey image generation");
				onActionComplete?.Invoke(false);
				Application.Quit();
				yield break;
			}
			else if(sendResult)
			{
				SocialManager.Instance.SetDesignImage(currentProduct.messageID, currentProduct.additionalID, currentProduct.dequeueCount, _currentRequest, DateTime.Now,
					tempSnapshotTexBytes, tempSnapshotThumbnailBytes,
					tempSketchRepSnapshotTexBytesPVR, tempSketchRepSnapshotTexThumbnailBytesPVR, gameObject);
			}
			onActionComplete?.Invoke(true);
		}

		/// <summary>
		/// Encodes a snapshot and its thumbnail by each target path's extension. It returns false
		/// for a null snapshot, an empty main path or an unsupported extension.
		/// </summary>
		private bool SaveSnapshotTexToPaths(Texture2D snapshotTex, Texture2D snpashotThumbnaillTex, string snapshotTexSavePath, string snapShotTexThumbnailSavePath)
		{
			if(snapshotTex == null)
			{
				return false;
			}

			if(snpashotThumbnaillTex == null)
			{
				// A missing thumbnail texture reuses the main snapshot.
				snpashotThumbnaillTex = snapshotTex;
			}

			if(string.IsNullOrEmpty(snapshotTexSavePath))
			{
				return false;
			}

			if(string.IsNullOrEmpty(snapShotTexThumbnailSavePath))
			{
				// A missing thumbnail path reuses the main path, so the thumbnail overwrites the
				// main file.
				snapShotTexThumbnailSavePath = snapshotTexSavePath;
			}

			// Extensions are compared after ToUpper, so ".png" and ".PNG" both match. JPG is
			// written at quality 95.
			string snapshotExtension = Path.GetExtension(snapshotTexSavePath).ToUpper();
			string thumbnailExtension = Path.GetExtension(snapShotTexThumbnailSavePath).ToUpper();

			// Actual snapshot
			switch(snapshotExtension)
			{
				case ".JPG":
					ImageCompression.EncodeJPGToFile(snapshotTex, 95, snapshotTexSavePath);
					break;
				case ".PNG":
					ImageCompression.EncodePNGToFile(snapshotTex, snapshotTexSavePath);
					break;
				default:
					Debug.LogError("ProductCreator - SaveSnapshotTexToPaths: unsupported snapshot export extension");
					return false;
			}

			// Thumbnail
			switch(thumbnailExtension)
			{
				case ".JPG":
					ImageCompression.EncodeJPGToFile(snpashotThumbnaillTex, 95, snapShotTexThumbnailSavePath);
					break;
				case ".PNG":
					ImageCompression.EncodePNGToFile(snpashotThumbnaillTex, snapShotTexThumbnailSavePath);
					break;
				default:
					Debug.LogError("ProductCreator - SaveSnapshotTexToPaths: unsupported snapshot export extension");
					// The main file has already been written when the thumbnail extension is
					// rejected.
					return false;
			}

			return true;
		}

		/// <summary>
		/// Entry point after a design finishes loading; it starts FinishLoadingModulars on this
		/// object.
		/// </summary>
		public void FinishLoadingDesign()
		{
			Debug.Log(Time.time + " - FinishLoadingDesign " + (currentDesign == null ? "NULL" : (currentDesign.globalUID + " type " + currentDesign.designType + " from user " + currentDesign.authorID)));
			StartCoroutine(FinishLoadingModulars(gameObject));
		}

		/// <summary>
		/// Yielding an IEnumerator runs the chosen export inside this coroutine. The flags are then
		/// cleared whether or not currentDesign was null.
		/// </summary>
		public IEnumerator FinishLoadingModulars(GameObject canvasParent)
		{
			if (currentDesign != null)
			{
				if(currentDesign.designType == EnuDesignType.Sketch)
				{
					// This technically will/should only go throug for stl file product type...
					yield return CreateAdvancedModularProducts();
				}
				else
				{
					yield return FinishLoadingLegacyModulars(canvasParent);
				}
			}

			_isProcessing = false;
			_isProcessingWithMCut = false;
		}
		
		/// <summary>
		/// Sketch designs reach here: snapshots bracket the capture with ConfigureSketchModular on
		/// and off, STL runs export locally, and Glb and Obj build an output scene.
		/// </summary>
		private IEnumerator CreateAdvancedModularProducts()
		{
			if(SocialManager.Instance.productCreatorType == EnuProductType.SnapshotImage)
			{
				DrawingManager.ConfigureSketchModular(true, SketchModularEntryType.None);
				yield return StartCoroutine(GetSnapshotforAdvancedModular());
				DrawingManager.ConfigureSketchModular(false, SketchModularEntryType.None);
			}
			else if(SocialManager.Instance.productCreatorType== EnuProductType.STLFile)
			{
				yield return StartCoroutine(CreateSTLData_Local());
			}
			else if(SocialManager.Instance.productCreatorType== EnuProductType.Glb || SocialManager.Instance.productCreatorType== EnuProductType.Obj)
			{
				yield return StartCoroutine(CreateOutputScene());
			}
			else
			{
				Debug.LogError("Generator: requesting unsupported products for advanced modular designs");
				yield break;
			}
		}		

		/// <summary>
		/// Captures a sketch design with the stereo camera, saves the same texture as
		/// &lt;uid&gt;.png and &lt;uid&gt;thumb.png in PATH_EXPORT, and uploads both. It then
		/// disposes the snapshot module, waits for confirmation, and resets the scene and flags.
		/// </summary>
		private IEnumerator GetSnapshotforAdvancedModular()
		{
			if(currentDesign == null)
			{
				Debug.LogError("Quitting because current design is now null... ");
				Application.Quit();
			}

			// Turn off editor shape camera - since background changes...
			ReferenceManagerSplash.Instance.editorShapesCamera.transform.parent.gameObject.SetActive(false);

			Texture2D tempGeneratedSketchSnapshotTex = null;
			bool isGetInMemoryTexSnapCompleted = false;
			
			// Inserted slight delay in-between because when request is immediately pickup, there's sometimes data missing (missing thumbnail OR missing entire design perA JSON).. sigh
			yield return null;

			// The stereo camera is switched on one frame before the orbit state is checked, and
			// the view is reset before the 1 s wait.
			SketchCameraManager.Instance.ToggleSketchModularCamSystem(true, SketchModuleCamType.StereoCamera);

			yield return null;

			if (SketchCameraManager.Instance != null && SketchCameraManager.Instance.CamController.CurrentState is SketchStereoOrbitCameraState stereoOrbitCameraState)
			{
				stereoOrbitCameraState.ForceResetCam(20f, true);
			}

			yield return new WaitForSeconds(1f);

			// The snapshot returns through a callback; the loop below polls the completion flag
			// once per frame.
			DrawingManager.Instance.GetAndSaveSketchSnapshot((texResult) => 
			{
				tempGeneratedSketchSnapshotTex = texResult;
				isGetInMemoryTexSnapCompleted = true;
			}, true, true);

			while(!isGetInMemoryTexSnapCompleted)
			{
				yield return null;
			}

			byte[] sketchBytes = tempGeneratedSketchSnapshotTex.EncodeToPNG();
			tempGeneratedSketchSnapshotTex.EncodeToPNG();
			if(sketchBytes == null)
			{
				Debug.Log("Quitting because bytes are now null... ");
				Application.Quit();
			}
			else
			{
				string tempSnapshotTexPath = MakerAssets.PATH_EXPORT + currentDesign.globalUID + ".png";
				string tempSnapshotThumbnailPath = MakerAssets.PATH_EXPORT + currentDesign.globalUID + "thumb.png";
				string tempPVRTexturePath = MakerAssets.PATH_EXPORT + currentDesign.globalUID + ".pvr";
				string tempPVRThumbnailPath = MakerAssets.PATH_EXPORT + currentDesign.globalUID + "thumb.pvr";

				SaveSnapshotTexToPaths(tempGeneratedSketchSnapshotTex, tempGeneratedSketchSnapshotTex, tempSnapshotTexPath, tempSnapshotThumbnailPath);
				yield return ReadAndSendDesignImages(tempSnapshotTexPath, tempSnapshotThumbnailPath, ShouldGeneratePVR, tempPVRTexturePath, tempPVRThumbnailPath);
			}

			// Dispose advanced modular snapshot mode
			bool hasAdvanceModuleDisposed = false;
			// Disposes the advanced module in SnapshotMode; postProcessAction sets the flag that
			// the loop below waits for.
			AdvanceModuleConfig snapshotExitMode = new AdvanceModuleConfig()
			{
				moduleMode = AdvanceModuleMode.SnapshotMode,
				postProcessAction = (tempData) => 
				{
					hasAdvanceModuleDisposed = true;
				}
			};
			SubModuleConfigs disposeModeSubmoduleConfigs = new SubModuleConfigs("AdvanceModuleLoader", snapshotExitMode);
			ME_EventService.TriggerEvent("ME_OnDisposingSubmodule", new Custom.PriorityEventService.CustomEventData(disposeModeSubmoduleConfigs));

			while(!hasAdvanceModuleDisposed)
			{
				yield return null;
			}

			// Turn back editor shape camera - since background changes...
			ReferenceManagerSplash.Instance.editorShapesCamera.transform.parent.gameObject.SetActive(true);

			// Resets the design state here as well; _isProcessing is then cleared again by
			// FinishLoadingModulars.
			CleanUpGenerator();

			_snapshotInProgress = false;

			_isProcessing = false;
			_isProcessingWithMCut = false;
		}

		/// <summary>
		/// Builds dummy copies of the visible sketch shapes at the origin, exports them as GLB or
		/// OBJ, removes the dummies and disposes the module's shape pool.
		/// </summary>
		private IEnumerator ExportAdvancedModularDesign(EnuProductType toProductType)
		{
			ReferenceManagerSplash.Instance.editorShapesCamera.transform.parent.gameObject.SetActive(false);

			// Create Dummy version of all visible shapes (with set transform)...
			(Transform tempAdvancedModularShapeDummyRootTransform, List<MeshFilter> tempAdvancedModularShapeDummyMeshFilters) = 
				AdvanceModuleHelper.CreateDummyAdvancedModularShapes(DrawingManager.ExtractAdvancedModularVisibleShapes(), Vector3.zero);

			// Give the new dummy shapes time to load before exporting
			yield return new WaitForSeconds(1f);

			switch(toProductType)
			{
				case EnuProductType.Glb:
					// Only the dummy root is exported for GLB, while OBJ takes the dummy mesh
					// filters directly.
					yield return ExportTransformsAsGlb(new List<Transform>() {
						tempAdvancedModularShapeDummyRootTransform
					}.ToArray(), Generator_GetGlbFilepath);
					break;
				case EnuProductType.Obj:
					OBJExporterAaro.Export(Generator_GetObjFilePath, tempAdvancedModularShapeDummyMeshFilters.ToArray());
					break;
				default:
					Debug.LogError($"Generator - ExportAdvancedModularDesign: unsupported product type {toProductType} for advanced modular designs.");
					break;
			}

			ReferenceManagerSplash.Instance.editorShapesCamera.transform.parent.gameObject.SetActive(true);
			AdvanceModuleHelper.CleanUpDummyShapes(tempAdvancedModularShapeDummyRootTransform);

			// Destroy advanced modular shape pool...
			AdvanceModuleConfig clearModeConfig = new AdvanceModuleConfig()
			{
				moduleMode = AdvanceModuleMode.LoadInBackground
			};
			
			// Disposing in LoadInBackground mode is the same pool reset CleanUpGenerator sends.
			SubModuleConfigs clearModeSubmoduleConfigs = new SubModuleConfigs("AdvanceModuleLoader", clearModeConfig);
			ME_EventService.TriggerEvent("ME_OnDisposingSubmodule", new Custom.PriorityEventService.CustomEventData(clearModeSubmoduleConfigs));
		}

		/// <summary>
		/// Fills the canvas, waits for login, hides the Hero layer from the home camera, and poses
		/// and frames hero designs. It then hands off to the snapshot, STL or scene-export step for
		/// the product type.
		/// </summary>
		private IEnumerator FinishLoadingLegacyModulars(GameObject canvasParent)
		{
			Debug.Log("FinishLoading " + (currentDesign != null ? (currentDesign.globalUID + " type " + currentDesign.designType) : "null"));
			// FillCanvas places the loaded shapes under canvasParent, here this object.
			yield return StartCoroutine(ShapeManager.Instance.FillCanvas(canvasParent));

			while (!LoginManager.Instance.hasLoggedInThisSession)
			{
				yield return null;
			}

			int lastState = ReferenceManagerSplash.Instance.home3DSceneCamera.cullingMask;
			// Clears one bit of the culling mask. If Hero were layer 8, bit 256 would be removed
			// and all other layers kept.
			ReferenceManagerSplash.Instance.home3DSceneCamera.cullingMask = lastState & ~(1 << LayerMask.NameToLayer("Hero"));

			var designType = currentDesign.designType;
			if (designType == EnuDesignType.Hero || designType == EnuDesignType.HeroCostume || designType == EnuDesignType.HeroLook)
			{
				// Each of the four waits polls every 0.1 s for up to 30 s and then moves on even
				// if still loading; a timeout is only logged.
				float timer = Time.time + 30f;
				while (!currentDesign.isDataLoaded && Time.time < timer)
				{
					yield return new WaitForSeconds(.1f);
				}
				// Elapsed time is 30 minus the time left. For example, a loop leaving 12 s on the
				// timer logs 18 seconds.
				Debug.Log("Waiting for design to be fully loaded took " + (30f - (timer - Time.time)) + " seconds" + (Time.time >= timer ? " - TIMED OUT" : ""));
				timer = Time.time + 30f;
				while (HeroEditor.Instance.IsFetchingParts() && Time.time < timer)
				{
					yield return new WaitForSeconds(.1f);
				}
				Debug.Log("Waiting for parts to fetch took " + (30f - (timer - Time.time)) + " seconds" + (Time.time >= timer ? " - TIMED OUT" : ""));
				timer = Time.time + 30f;
				while (HeroEditor.Instance.ArePartsLoading() && Time.time < timer)
				{
					yield return new WaitForSeconds(.1f);
				}
				Debug.Log("Waiting for parts to load took " + (30f - (timer - Time.time)) + " seconds" + (Time.time >= timer ? " - TIMED OUT" : ""));
				timer = Time.time + 30f;
				while (HeroEditor.Instance.AreDesignDisplaysLoading() && Time.time < timer)
				{
					yield return new WaitForSeconds(.1f);
				}
				Debug.Log("Waiting for design displays to load took " + (30f - (timer - Time.time)) + " seconds" + (Time.time >= timer ? " - TIMED OUT" : ""));
				Debug.Log("Ready.");
				if (designType == EnuDesignType.Hero)
				{
					ReferenceManagerSplash.Instance.editorHero.transform.rotation = Quaternion.Euler(90f, 180f, 0f);
				}

				yield return new WaitForSeconds(2f);

				yield return StartCoroutine(PerfManager.Instance.WaitForStableFrameRate(10f));

				NGUITools.SetLayer(ReferenceManagerSplash.Instance.editorHero.gameObject, LayerMask.NameToLayer("Shapes"));
			}
			else
			{
				NGUITools.SetLayer(ReferenceManagerSplash.Instance.editorHero.gameObject, LayerMask.NameToLayer("Hero"));
			}

			// For hero part types 100 to 114, the hero is scaled so the part's world scale becomes
			// 60 on each axis. For example, a hero local x of 2 and a part lossy x of 0.5 gives 60
			// × 2 / 0.5 = 240.
			if ((int)currentDesign.designType >= 100 && (int)currentDesign.designType < 115)
			{
				var eyePartTransform = HeroEditor.Instance.GetPartParentTransform((DataModel.MeshType)currentDesign.designType, ReferenceManagerSplash.Instance.editorHero);
				var heroTransform = ReferenceManagerSplash.Instance.editorHero.transform;
				heroTransform.localScale = new Vector3(Mathf.Abs(60f * heroTransform.localScale.x / eyePartTransform.lossyScale.x), Mathf.Abs(60f * heroTransform.localScale.y / eyePartTransform.lossyScale.y), Mathf.Abs(60f * heroTransform.localScale.z / eyePartTransform.lossyScale.z));
				// Multiplying by its own inverse gives the identity, so the hero ends exactly at
				// −90° about X.
				heroTransform.rotation *= Quaternion.Inverse(ReferenceManagerSplash.Instance.editorHero.transform.rotation);
				heroTransform.rotation *= Quaternion.Euler(-90f, 0f, 0f);
				// Moves the hero so the part's current world position lands at the origin, then 40
				// units along −Z.
				heroTransform.position -= eyePartTransform.position;
				heroTransform.position += new Vector3(0f, 0f, -40f);
			}
			else if (currentDesign.designType == EnuDesignType.Hero || currentDesign.designType == EnuDesignType.HeroLook)
			{
				var heroTransform = ReferenceManagerSplash.Instance.editorHero.transform;
				heroTransform.localScale = new Vector3(60f, 60f, 60f);
				heroTransform.rotation = Quaternion.Euler(90f, 180f, 0f);
				heroTransform.position = new Vector3(0f, 0f, 26.5f);
			}

			// SnapshotImage, mesh rendering and ImportedMesh take pictures. ConnectedComponent,
			// STLFile, STLTest and mesh tests export STL. Glb and Obj build an output scene.
			if (SocialManager.Instance.productCreatorType == EnuProductType.SnapshotImage || meshRendering || SocialManager.Instance.productCreatorType == EnuProductType.ImportedMesh)
			{
				yield return StartCoroutine(GetSnapshotForLegacyModulars());
			}
			else if (SocialManager.Instance.productCreatorType == EnuProductType.ConnectedComponent || SocialManager.Instance.productCreatorType == EnuProductType.STLFile || meshTester || SocialManager.Instance.productCreatorType == EnuProductType.STLTest)
			{
				yield return StartCoroutine(CreateSTLData_Local());
			}
			else if (SocialManager.Instance.productCreatorType == EnuProductType.Glb || SocialManager.Instance.productCreatorType == EnuProductType.Obj)
			{
				yield return StartCoroutine(CreateOutputScene());
			}
		}

		/// <summary>
		/// Converts an image with the tool in the GeneratorBuilds folder, from the GeneratorFolder
		/// working directory. It waits one frame, then blocks for up to an hour for the tool to
		/// exit.
		/// </summary>
		private IEnumerator GeneratePVR(string path)
		{
			System.Diagnostics.Process myProcess = new System.Diagnostics.Process();
			myProcess.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
			myProcess.StartInfo.UseShellExecute = false;
			myProcess.StartInfo.FileName = "\"" + Environment.GetEnvironmentVariable("GeneratorBuilds") + Path.DirectorySeparatorChar + "PVRTexToolCLI.exe\"";
			// Format PVRTC1_4_RGB with the image flipped on Y; the output file is named by the
			// tool beside the input.
			myProcess.StartInfo.Arguments = "-i \"" + path + "\" -f PVRTC1_4_RGB -flip y";
			myProcess.StartInfo.WorkingDirectory = Environment.GetEnvironmentVariable("GeneratorFolder");
			Debug.Log("Start process: " + myProcess.StartInfo.FileName);
			myProcess.EnableRaisingEvents = true;
			myProcess.Start();
			yield return null;
			if (!myProcess.WaitForExit(3600 * 1000))
			{
				myProcess.Close();
			}

			int exitCode = myProcess.ExitCode;
			myProcess.Dispose();
		}

		/// <summary>
		/// Takes the large and thumbnail pictures for legacy designs. Mesh runs save 256 and 64 px
		/// icons and upload them as mesh icons. Other designs save 512 px and thumbnail PNGs to
		/// PATH_EXPORT and upload them, plus extra mesh icons when the design has a meshUid. The
		/// scene and flags are then reset.
		/// </summary>
		private IEnumerator GetSnapshotForLegacyModulars()
		{
			foreach (var slotLoadingIndicatorParent in ReferenceManagerSplash.Instance.editorHero.GetComponent<Hero>().slotLoadingIndicatorParents)
			{
				if (slotLoadingIndicatorParent != null && slotLoadingIndicatorParent.gameObject != null)
				{
					slotLoadingIndicatorParent.gameObject.SetActive(false);
				}
			}

            // Test mode turn off home screen bits
            ReferenceManagerStart.Instance.homePageCamera.gameObject.SetActive(false);

			if (currentDesign.designType == EnuDesignType.Hero || currentDesign.designType == EnuDesignType.HeroCostume || currentDesign.designType == EnuDesignType.HeroLook)
			{
				ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(true);
			}

			// Hero part designs (type 100 and above, except HeroLook) are posed in a T-pose and
			// framed with the part camera before capture.
			if ((int)currentDesign.designType >= 100 && currentDesign.designType != EnuDesignType.HeroLook)
			{
				Debug.Log("GetSnapshot for hero part design type " + currentDesign.designType);
				ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(true);

				yield return null;

				yield return HeroEditor.Instance.AssumeTPose();

				yield return null;

				Debug.Log("GetSnapshot for hero part - is design type still the same? " + currentDesign.designType);
                HeroEditor.Instance.PartCreateSetCamera((DataModel.MeshType)currentDesign.designType, true);
				ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(true);
			}

			yield return null;
			yield return null;

			// Default capture size is 512 × 512; mesh runs below lower it to 256.
			int textureX = 512, textureY = textureX;

			_snapshotInProgress = true;

			float originalFOV = 0;

			GameObject shadowObject = null;
			GameObject outlineObject = null;
			float channelParentMeshScale = 20f;

			ReferenceManagerSplash.Instance.home3DSceneCamera.enabled = true;

			ReferenceManagerSplash.Instance.editorShapesCamera.clearFlags = CameraClearFlags.SolidColor;
			ReferenceManagerEditor.Instance.platformObject.SetActive(true);
			ReferenceManagerStart.Instance.homePageCamera.enabled = true;
			ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().bottomRight = ReferenceManagerSplash.Instance.fullScreenBottomRight;

			if (currentDesign.designType == EnuDesignType.Voxel && currentDesign.challengeType == 5)
			{
				ReferenceManagerEditor.Instance.platformObject.SetActive(false);
				GameMaker.Instance.ActiveGame = GameMaker.Instance.games[0];
				GameMaker.Instance.ActiveGame.UpdateItems();
			}

			if (meshRendering || SocialManager.Instance.productCreatorType == EnuProductType.ImportedMesh)
			{
				DataModelMesh currentMeshInfo = MeshManager.Instance.GetMeshData(currentDesign.globalUID);

				textureX = 256;
				textureY = 256;

				playbackCamera.rect = new Rect(0f, 0f, 1f, 1f);
				playbackCamera.GetComponent<UIViewport>().enabled = false;

				ReferenceManagerEditor.Instance.platformObject.SetActive(false);
				ReferenceManagerStart.Instance.homePageCamera.enabled = false;
				ReferenceManagerSplash.Instance.home3DSceneCamera.enabled = false;

				ReferenceManagerSplash.Instance.editorShapesCamera.clearFlags = CameraClearFlags.SolidColor;
				ReferenceManagerSplash.Instance.editorShapesCamera.backgroundColor = new Color(0, 0, 0, 0);

				playbackCamera.GetComponent<CameraOrbit>().ResetView(null);
				playbackCamera.GetComponent<CameraOrbit>().DoOrbit(new Vector2(30f, 0f));


				if (meshTypeForTest == 1 || SocialManager.Instance.productCreatorType == EnuProductType.ImportedMesh)
				{
					ViewShape model = ShapeManager.Instance.shapeCanvas.ShapesInCanvas[0].GetComponent<ViewShape>();
					Bounds bounds = model.meshForDisplay.bounds;

					float scaleToUse = SocialManager.Instance.productCreatorType == EnuProductType.ImportedMesh ? 1 : currentMeshInfo.initialScale;

					// Transforms the eight corners of the display mesh bounds, scaled by
					// scaleToUse (1 for ImportedMesh, otherwise the mesh's initialScale), into
					// world space.
					Vector3 point1 = model.transform.localToWorldMatrix.MultiplyPoint(bounds.center + scaleToUse * new Vector3(bounds.extents.x, bounds.extents.y, bounds.extents.z));
					Vector3 point2 = model.transform.localToWorldMatrix.MultiplyPoint(bounds.center + scaleToUse * new Vector3(-bounds.extents.x, bounds.extents.y, bounds.extents.z));
					Vector3 point3 = model.transform.localToWorldMatrix.MultiplyPoint(bounds.center + scaleToUse * new Vector3(bounds.extents.x, -bounds.extents.y, bounds.extents.z));
					Vector3 point4 = model.transform.localToWorldMatrix.MultiplyPoint(bounds.center + scaleToUse * new Vector3(-bounds.extents.x, -bounds.extents.y, bounds.extents.z));

					Vector3 point5 = model.transform.localToWorldMatrix.MultiplyPoint(bounds.center + scaleToUse * new Vector3(bounds.extents.x, bounds.extents.y, -bounds.extents.z));
					Vector3 point6 = model.transform.localToWorldMatrix.MultiplyPoint(bounds.center + scaleToUse * new Vector3(-bounds.extents.x, bounds.extents.y, -bounds.extents.z));
					Vector3 point7 = model.transform.localToWorldMatrix.MultiplyPoint(bounds.center + scaleToUse * new Vector3(bounds.extents.x, -bounds.extents.y, -bounds.extents.z));
					Vector3 point8 = model.transform.localToWorldMatrix.MultiplyPoint(bounds.center + scaleToUse * new Vector3(-bounds.extents.x, -bounds.extents.y, -bounds.extents.z));

					// Max and min of the eight corners give the world-axis-aligned box of the
					// rotated mesh.
					Vector3 max = Vector3.Max(Vector3.Max(Vector3.Max(point7, point8), Vector3.Max(point5, point6)), Vector3.Max(Vector3.Max(point3, point4), Vector3.Max(point1, point2)));
					Vector3 min = Vector3.Min(Vector3.Min(Vector3.Min(point7, point8), Vector3.Min(point5, point6)), Vector3.Min(Vector3.Min(point3, point4), Vector3.Min(point1, point2)));

					Vector3 size = new Vector3(max.x - min.x, max.y - min.y, max.z - min.z);
					float modelScreenSize = Mathf.Max(Mathf.Max(size.x, size.y), size.z);
					// Sets the FOV so the largest box side fills 70% of the capture. For example,
					// size 10, screen height 1080, texture 256 and camera distance 100 give 29.53,
					// then 2 × atan(0.148) ≈ 16.8°.
					modelScreenSize = 0.7f * modelScreenSize * Screen.height / textureY;
					var distance = playbackCamera.transform.position.magnitude;
					currentDesign.cameraFOV = 2 * Mathf.Atan(modelScreenSize * 0.5f / (distance)) * 57.29578f;
					Debug.Log("Setting cameraFOV to " + currentDesign.cameraFOV);
				}
				else if (meshTypeForTest == 3)
				{
					ReferenceManagerEditor.Instance.directionalLighting.transform.GetChild(0).GetComponent<Light>().intensity = 1.5f;

					// Mesh type 3 sizes the view from the voxel world's dimensions with the same
					// 70% rule.
					Vector3 size = Singleton<World>.Instance.SetDimensionsFromData();
					int xS = Singleton<World>.Instance.modifyTerrain.voxelObject.XSize;
					int yS = Singleton<World>.Instance.modifyTerrain.voxelObject.YSize;
					int zS = Singleton<World>.Instance.modifyTerrain.voxelObject.ZSize;
					int xMax = (int)(size.x / Singleton<World>.Instance.modifyTerrain.voxelObject.VoxelSize);
					int yMax = (int)(size.y / Singleton<World>.Instance.modifyTerrain.voxelObject.VoxelSize);
					int zMax = (int)(size.z / Singleton<World>.Instance.modifyTerrain.voxelObject.VoxelSize);

					Debug.Log("Model size is " + xMax + "," + yMax + "," + zMax);

					float modelScreenSize = Mathf.Max(Mathf.Max(size.x, size.y), size.z);
					modelScreenSize = 0.7f * modelScreenSize * Screen.height / textureY;
					var distance = playbackCamera.transform.position.magnitude;
					currentDesign.cameraFOV = 2 * Mathf.Atan(modelScreenSize * 0.5f / (distance)) * 57.29578f;
					Debug.Log("Setting cameraFOV to " + currentDesign.cameraFOV);

					var voxelObject = Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame();
					shadowObject = NGUITools.AddChild(voxelObject.transform.parent.gameObject);
					outlineObject = NGUITools.AddChild(voxelObject.transform.parent.gameObject);

					//scale up for a slightly bigger voxel
					var scale = 1.05f; 
					// Copies are scaled by 1.05, and scaleOffset is 0.025. For example, an X size
					// of 32 shifts them back by 0.025 × 32 + 0.025 = 0.825 so they stay centred on
					// the original.
					float scaleOffset = (scale - 1) * 0.5f;
                    shadowObject.transform.localScale = Vector3.one * scale;
                    shadowObject.transform.localPosition = voxelObject.transform.localPosition - new Vector3(scaleOffset * xS + scaleOffset, scaleOffset * yS + scaleOffset, 2*scaleOffset * (zS - zMax / 2)) + new Vector3(0.05f * xMax, 0, 0.1f * zMax);
					outlineObject.transform.localScale = Vector3.one * scale;
					outlineObject.transform.localPosition = voxelObject.transform.localPosition - new Vector3(scaleOffset * xS + scaleOffset, scaleOffset * yS + scaleOffset, 2 * scaleOffset * (zS - zMax / 2));

					// Each chunk mesh gets a shadow copy and an outline copy with their own
					// materials; the original chunks move to the ManipulationControls layer.
					if (voxelObject.transform.childCount > 0)
					{
						var childHolder = voxelObject.transform.GetChild(0);
						for (int i = 0; i < childHolder.childCount; i++)
						{
							var child = childHolder.GetChild(i);
							var shadowChild = NGUITools.AddChild(shadowObject);
							var outlineChild = NGUITools.AddChild(outlineObject);

							shadowChild.AddComponent<MeshFilter>();
							outlineChild.AddComponent<MeshFilter>();

							shadowChild.transform.localPosition = child.localPosition;
							outlineChild.transform.localPosition = child.localPosition;
							shadowChild.GetComponent<MeshFilter>().mesh = child.GetComponent<MeshFilter>().mesh;
							outlineChild.GetComponent<MeshFilter>().mesh = child.GetComponent<MeshFilter>().mesh;
							shadowChild.AddComponent<MeshRenderer>();
							outlineChild.AddComponent<MeshRenderer>();
                            shadowChild.GetComponent<MeshRenderer>().material = ShapeCapture.Instance.materialMeshShadow;
							outlineChild.GetComponent<MeshRenderer>().material = ShapeCapture.Instance.materialMeshOutline;

                            // Set layers
                            child.gameObject.layer = LayerMask.NameToLayer("ManipulationControls");
							shadowChild.layer = LayerMask.NameToLayer("Shapes");
							outlineChild.layer = LayerMask.NameToLayer("Water");
						}
                    }
                }
				else
				{
					// Other mesh test types just narrow the stored FOV to 30% of its value.
					currentDesign.cameraFOV *= .3f;
				}
			}
			else if (currentDesign.designType == EnuDesignType.Hero || currentDesign.designType == EnuDesignType.HeroLook)
			{
				currentDesign.cameraFOV = DesignInfo.heroPictureCameraFOV;

				if (ReferenceManagerSplash.Instance.editorHero != null)
				{
					if (currentDesign.designType == EnuDesignType.Hero)
					{
						// The camera is placed 120 units (180 for HeroLook) along the head's
						// forward direction, scaled by the tweak value, and aimed at the head for
						// Hero or at the back for HeroLook.
						ReferenceManagerSplash.Instance.editorShapesCamera.transform.position = ReferenceManagerSplash.Instance.editorHero.headTransform.position + DesignInfo.heroPictureAngleTweak * ReferenceManagerSplash.Instance.editorHero.headTransform.forward * 120f;
						Vector3 fwd = ReferenceManagerSplash.Instance.editorHero.headTransform.position - ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
						ReferenceManagerSplash.Instance.editorShapesCamera.transform.rotation = Quaternion.LookRotation(Vector3.Normalize(fwd), Vector3.back);
					}
					else
					{
						ReferenceManagerSplash.Instance.editorShapesCamera.transform.position = ReferenceManagerSplash.Instance.editorHero.headTransform.position + DesignInfo.heroPictureAngleTweak * ReferenceManagerSplash.Instance.editorHero.headTransform.forward * 180f;
						Vector3 fwd = ReferenceManagerSplash.Instance.editorHero.backTransform.position - ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
						ReferenceManagerSplash.Instance.editorShapesCamera.transform.rotation = Quaternion.LookRotation(Vector3.Normalize(fwd), Vector3.back);
					}
				}

				ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView = DesignInfo.heroPictureCameraFOV;

				ReferenceManagerSplash.Instance.home3DSceneCamera.enabled = false;

				ReferenceManagerSplash.Instance.editorShapesCamera.clearFlags = CameraClearFlags.SolidColor;
				if(currentDesign.designType == EnuDesignType.Hero)
				{
					ReferenceManagerSplash.Instance.editorShapesCamera.backgroundColor = new Color(0, 0, 0, 0);
				}
				else
				{
					// Hero pictures use a transparent background, HeroLook a solid colour.
					ReferenceManagerSplash.Instance.editorShapesCamera.backgroundColor = new Color(244f / 255f, 203f / 255f, 116f / 255f, 1);
				}

				ReferenceManagerEditor.Instance.platformObject.SetActive(false);
				ReferenceManagerStart.Instance.homePageCamera.enabled = false;
			}

			if ((int)currentDesign.designType >= 100 && currentDesign.designType != EnuDesignType.HeroLook)
			{
				ReferenceManagerSplash.Instance.editorHero.baseModelTransform.gameObject.layer = LayerMask.NameToLayer("Shapes");
				if (currentDesign.designType != EnuDesignType.HeroCostume && currentDesign.designType != EnuDesignType.HeroLook)
				{
					ReferenceManagerSplash.Instance.editorHero.baseModelTransform.gameObject.GetComponent<SkinnedMeshRenderer>().material = HeroEditor.Instance.WhiteMaterialForSnapshot;
				}
				HeroEditor.Instance.SetCameraForPart((DataModel.MeshType)currentDesign.designType);

				yield return new WaitForSeconds(2f);

                ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().SetPlatformVisibility(false);
            }
			else
			{
				if (ReferenceManagerSplash.Instance.editorHero == null)
				{
					Debug.LogError("Hero is null when loading design " + currentDesign.globalUID + " of type " + currentDesign.designType);
				}
                if (ReferenceManagerSplash.Instance.editorHero.baseModelTransform.gameObject == null)
                {
                    Debug.LogError("Hero base is null when loading design " + currentDesign.globalUID + " of type " + currentDesign.designType);
                }
				if (currentDesign.designType == EnuDesignType.Hero || currentDesign.designType == EnuDesignType.HeroLook)
				{
					ReferenceManagerSplash.Instance.editorHero.baseModelTransform.gameObject.layer = LayerMask.NameToLayer("Shapes");
				}
				else
				{
					ReferenceManagerSplash.Instance.editorHero.baseModelTransform.gameObject.layer = LayerMask.NameToLayer("Hero");
				}
			}

			float prevFOV = ReferenceManagerSplash.Instance.home3DSceneCamera.fieldOfView;
			// Picks the capture camera FOV so the view cameraFOV describes fills three quarters of
			// the crop height. For example, a screen height of 1080, cameraFOV 30 and texture 512
			// give 2 × atan(1080 × tan 15° / 384) ≈ 74°. The home camera gets the same conversion
			// and is restored from prevFOV at the end.
			float fullTexDesiredVerticalFieldOfViewDegrees = 360f * Mathf.Atan(Screen.height * Mathf.Tan(0.5f * currentDesign.cameraFOV * Mathf.Deg2Rad) / (0.75f * textureY)) / Mathf.PI;
			float screenCurrentHorizontalFieldOfViewDegrees = 360f * Mathf.Atan(Screen.height * Mathf.Tan(0.5f * ReferenceManagerSplash.Instance.home3DSceneCamera.fieldOfView * Mathf.Deg2Rad) / (0.75f * textureY)) / Mathf.PI;

			playbackCamera.fieldOfView = fullTexDesiredVerticalFieldOfViewDegrees;
			ReferenceManagerSplash.Instance.home3DSceneCamera.fieldOfView = screenCurrentHorizontalFieldOfViewDegrees;

			if (meshRendering && meshTypeForTest == 1)
			{
				ShapeManager.Instance.shapeCanvas.ShapesInCanvas[2].GetComponent<ViewShape>().meshForDisplay.RecalculateBounds();

				ReferenceManagerSplash.Instance.editorShapesCamera.gameObject.GetComponent<UnityStandardAssets.ImageEffects.Blur>().blurSpread = .2f;
			}

			if(currentDesign.designType == EnuDesignType.Hero)
			{
				ReferenceManagerSplash.Instance.editorShapesCamera.backgroundColor = new Color(0, 0, 0, 0);
			}

			yield return null;

			// perform screenshot from middle of screen, which is where camera is aimed
			int origX = (int)(.5f * (Screen.width - textureX));
			// Centres the crop; a 1920×1080 screen and a 512 texture give an origin of (704, 284).
			int origY = (int)(.5f * (Screen.height - textureY));

			Debug.Log("Taking screenshot from " + origX + "," + origY + " size: " + textureX + "," + textureY + " designType " + currentDesign.designType);

			yield return StartCoroutine(GetSnapShot.Instance.TakeScreenshotSection(origX, origY, textureX, textureY, currentDesign.designType == EnuDesignType.Hero || meshRendering || SocialManager.Instance.productCreatorType == EnuProductType.ImportedMesh));

			Texture2D tempGeneratedTex = GetSnapShot.Instance.snapShotTexture;
			byte[] bytes = tempGeneratedTex.EncodeToPNG();
			byte[] thumbBytes = null;

			if (meshRendering || SocialManager.Instance.productCreatorType == EnuProductType.ImportedMesh)
			{
				if (meshTypeForTest < 100)
				{
					ReferenceManagerSplash.Instance.editorShapesCamera.gameObject.GetComponent<UnityStandardAssets.ImageEffects.Blur>().blurSpread = .15f;
					ReferenceManagerSplash.Instance.editorShapesCamera.gameObject.GetComponent<UnityStandardAssets.ImageEffects.Blur>().iterations = 1;
				}

				// Limits the playback camera to the centre quarter of the screen before the 64 px
				// icon capture.
				playbackCamera.rect = new Rect(0.375f, 0.375f, 0.25f, 0.25f);

				yield return null;

				textureX = 64;
				textureY = textureX;

				origX = (int)(.5f * (Screen.width - textureX));
				origY = (int)(.5f * (Screen.height - textureY));

				yield return StartCoroutine(GetSnapShot.Instance.TakeScreenshotSection(origX, origY, textureX, textureY, true));

				tempGeneratedTex = GetSnapShot.Instance.snapShotTexture;
				thumbBytes = tempGeneratedTex.EncodeToPNG();

				// Both icons are written to PATH_MESHES: <uid>.png at 64 px and <uid>_lrg.png at
				// 256 px.
				File.WriteAllBytes(MakerAssets.PATH_MESHES + currentDesign.globalUID + ".png", thumbBytes);
				File.WriteAllBytes(MakerAssets.PATH_MESHES + currentDesign.globalUID + "_lrg.png", bytes);

				while (waitingOnAddMesh)
				{
					yield return null;
				}
				Debug.Log("Uploading mesh icons for " + currentDesign.globalUID);

				DataModelMesh dataMesh = MeshManager.Instance.GetMeshData(currentDesign.globalUID);
				// When the mesh's initialScale already equals 20, only the icons are sent.
				// Otherwise the scale is set to 20 and the serialized mesh data is sent along with
				// them.
				if (channelParentMeshScale == dataMesh.initialScale)
				{
					yield return StartCoroutine(SocialManager.Instance.EditMeshIcons(currentDesign.globalUID, thumbBytes, bytes, null, null, HandleSocialEvents.Instance.gameObject));
				}
				else
				{
					dataMesh.initialScale = channelParentMeshScale;
					yield return StartCoroutine(SocialManager.Instance.EditMeshIcons(currentDesign.globalUID, thumbBytes, bytes, null, dataMesh.DoSerializeBase(), HandleSocialEvents.Instance.gameObject));
				}

				if (SocialManager.Instance.productCreatorType == EnuProductType.ImportedMesh)
				{
					// For imported meshes, the queue item is marked processed after the icons go
					// up.
					SocialManager.Instance.SetMeshProcessed(currentProduct.messageID, currentProduct.additionalID, currentProduct.dequeueCount, true, gameObject);
				}
				thumbBytes = null;
			}
			else
			{
				// The thumbnail is 64 px for Hero designs and 256 px for the rest, and the FOVs
				// are recomputed for that size so the framing matches the large picture.
				textureX = currentDesign.designType == EnuDesignType.Hero ? 64 : 256;
				textureY = textureX;

				origX = (int)(.5f * (Screen.width - textureX));
				origY = (int)(.5f * (Screen.height - textureY));

				fullTexDesiredVerticalFieldOfViewDegrees = 360f * Mathf.Atan(Screen.height * Mathf.Tan(0.5f * currentDesign.cameraFOV * Mathf.Deg2Rad) / (0.75f * textureY)) / Mathf.PI;
				screenCurrentHorizontalFieldOfViewDegrees = 360f * Mathf.Atan(Screen.height * Mathf.Tan(0.5f * ReferenceManagerSplash.Instance.home3DSceneCamera.fieldOfView * Mathf.Deg2Rad) / (0.75f * textureY)) / Mathf.PI;

				ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView = fullTexDesiredVerticalFieldOfViewDegrees;
				ReferenceManagerSplash.Instance.home3DSceneCamera.fieldOfView = screenCurrentHorizontalFieldOfViewDegrees;

				yield return StartCoroutine(GetSnapShot.Instance.TakeScreenshotSection(origX, origY, textureX, textureY, currentDesign.designType == EnuDesignType.Hero));

				thumbBytes = GetSnapShot.Instance.snapShotTexture.EncodeToPNG();

				if (currentDesign == null)
				{
					Debug.Log("Quitting because current design is now null... ");
					Application.Quit();
				}
				else if (bytes == null)
				{
					Debug.Log("Quitting because bytes are now null... ");
					Application.Quit();
				}
				else
				{
					File.WriteAllBytes(MakerAssets.PATH_EXPORT + currentDesign.globalUID + ".png", bytes);
					File.WriteAllBytes(MakerAssets.PATH_EXPORT + currentDesign.globalUID + "thumb.png", thumbBytes);

					byte[] snapShotPVR = null;
					byte[] snapThumbPVR = null;

					if (ShouldGeneratePVR)
					{
						yield return StartCoroutine(GeneratePVR(MakerAssets.PATH_EXPORT + currentDesign.globalUID + ".png"));
						yield return StartCoroutine(GeneratePVR(MakerAssets.PATH_EXPORT + currentDesign.globalUID + "thumb.png"));

						snapShotPVR = File.ReadAllBytes(MakerAssets.PATH_EXPORT + currentDesign.globalUID + ".pvr");
						snapThumbPVR = File.ReadAllBytes(MakerAssets.PATH_EXPORT + currentDesign.globalUID + "thumb.pvr");
					}

					// Same grey-image test as ReadAndSendDesignImages: exactly 1185, 1672 or 3512
					// bytes quits instead of sending.
					if (bytes.Length == 1185 || bytes.Length == 1672 || bytes.Length == 3512)
					{
						Debug.Log("Quitting due to grey image generation");
						Application.Quit();
					}
					else if (sendResult)
					{
						// Unlike the warning images, these uploads carry the design's
						// modificationDate.
						SocialManager.Instance.SetDesignImage(currentProduct.messageID, currentProduct.additionalID, currentProduct.dequeueCount, _currentRequest, currentDesign.modificationDate, bytes, thumbBytes, snapShotPVR,
							snapThumbPVR, gameObject);
					}

					// Send snapshot for hero part mesh
					if (!string.IsNullOrEmpty(currentDesign.meshUid))
					{
						// Mesh icons for a hero part aim at the spine for HeroCostume and at the
						// head otherwise, then capture 256 and 64 px views at the part camera FOV.
						Transform toPoint = currentDesign.designType != EnuDesignType.HeroCostume ? ReferenceManagerSplash.Instance.editorHero.headTransform : ReferenceManagerSplash.Instance.editorHero.spineTransform;
						ReferenceManagerSplash.Instance.editorShapesCamera.transform.position = toPoint.position + DesignInfo.heroPictureAngleTweak * toPoint.forward * 120f;
						Vector3 fwd = toPoint.position - ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
						ReferenceManagerSplash.Instance.editorShapesCamera.transform.rotation = Quaternion.LookRotation(Vector3.Normalize(fwd), Vector3.back);                       

						textureX = 256;
						textureY = 256;

						originalFOV = DesignInfo.heroPartCameraFOV;
						fullTexDesiredVerticalFieldOfViewDegrees = 360f * Mathf.Atan(Screen.height * Mathf.Tan(0.5f * originalFOV * Mathf.Deg2Rad) / (0.75f * textureY)) / Mathf.PI;
						screenCurrentHorizontalFieldOfViewDegrees = 360f * Mathf.Atan(Screen.height * Mathf.Tan(0.5f * ReferenceManagerSplash.Instance.home3DSceneCamera.fieldOfView * Mathf.Deg2Rad) / (0.75f * textureY)) / Mathf.PI;

						ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView = fullTexDesiredVerticalFieldOfViewDegrees;
						ReferenceManagerSplash.Instance.home3DSceneCamera.fieldOfView = screenCurrentHorizontalFieldOfViewDegrees;

						origX = (int)(.5f * (Screen.width - textureX));
						origY = (int)(.5f * (Screen.height - textureY));

						yield return StartCoroutine(GetSnapShot.Instance.TakeScreenshotSection(origX, origY, textureX, textureY, true));

						Texture2D snapShot = GetSnapShot.Instance.snapShotTexture;

						textureX = 64;
						textureY = textureX;

						origX = (int)(.5f * (Screen.width - textureX));
						origY = (int)(.5f * (Screen.height - textureY));

						fullTexDesiredVerticalFieldOfViewDegrees = 360f * Mathf.Atan(Screen.height * Mathf.Tan(0.5f * originalFOV * Mathf.Deg2Rad) / (0.75f * textureY)) / Mathf.PI;
						screenCurrentHorizontalFieldOfViewDegrees = 360f * Mathf.Atan(Screen.height * Mathf.Tan(0.5f * ReferenceManagerSplash.Instance.home3DSceneCamera.fieldOfView * Mathf.Deg2Rad) / (0.75f * textureY)) / Mathf.PI;

						ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView = fullTexDesiredVerticalFieldOfViewDegrees;
						ReferenceManagerSplash.Instance.home3DSceneCamera.fieldOfView = screenCurrentHorizontalFieldOfViewDegrees;

						yield return StartCoroutine(GetSnapShot.Instance.TakeScreenshotSection(origX, origY, textureX, textureY, true));

						Texture2D onSkin = GetSnapShot.Instance.snapShotTexture;
						// Argument order matches the mesh icon upload above: small icon first,
						// large picture second.
						StartCoroutine(SocialManager.Instance.EditMeshIcons(currentDesign.meshUid, onSkin.EncodeToPNG(), snapShot.EncodeToPNG(), null, null, HandleSocialEvents.Instance.gameObject));
						Destroy(snapShot);
						Destroy(onSkin);
						snapShot = null;
					}
				}

				thumbBytes = null;
			}

			// Restores the home camera FOV; the capture camera FOVs changed above are left at
			// their last values.
			ReferenceManagerSplash.Instance.home3DSceneCamera.fieldOfView = prevFOV;

			ReferenceManagerSplash.Instance.editorHero.baseModelTransform.gameObject.layer = LayerMask.NameToLayer("Hero");
			CleanUpGenerator();

			// Destroys the last texture read from GetSnapShot after all bytes have been encoded.
			Destroy(tempGeneratedTex);

			if(shadowObject)
				Destroy(shadowObject);
			if(outlineObject)
				Destroy(outlineObject);

			_snapshotInProgress = false;
			Debug.Log("isProcessing false - GetSnapshot");
			_isProcessing = false;
			_isProcessingWithMCut = false;
		}

		#endregion

		#region VOXEL

		/// <summary>
		/// Turns a Model Voxel Object into a collection of Standard Unity Meshes and then exports out as .stl
		/// </summary>
		public static void VoxelExport(string filename = "VOXEL_EXPORT_TEST.stl")
		{
			// Builds a voxel volume from the canvas shapes for shaper designs, or from the hero
			// for Hero and HeroLook, and writes its chunk meshes as a binary STL to filename
			// before destroying the volume.
			Debug.Log("VOXEL export active");

			var shapes = ShapeManager.Instance.shapeCanvas.ShapesInCanvas;
			Volume voxelObject = null;

			Debug.Log("Design type is: " + ShapeManager.Instance.shapeCanvas.designType);

			if (DesignInfo.IsShaperEditor(ShapeManager.Instance.shapeCanvas.designType) && shapes.Count > 0)
			{
				// The first shape is passed for both of the first two parameters, followed by the
				// whole shape list.
				voxelObject = ShapeManager.Instance.GenerateVoxelObjectFromShapes(shapes[0], shapes[0], shapes.ToArray());
			}
			else if (ShapeManager.Instance.shapeCanvas.designType == EnuDesignType.Hero || ShapeManager.Instance.shapeCanvas.designType == EnuDesignType.HeroLook)
			{
				voxelObject = ReferenceManagerSplash.Instance.editorHero.DoVoxelExport();

			}
			else
			{
				Debug.LogError("No voxel export logic for " + ShapeManager.Instance.shapeCanvas.designType);
			}

			List<MeshFilter> meshes = new List<MeshFilter>();

			if (voxelObject != null)
			{
                // Chunk meshes are looked up by path, "Frame 1" then "Chunks".
                // GetComponentsInChildren includes the Chunks object itself, so its own
                // MeshFilter, if any, is exported too.
                var chunks = voxelObject.transform.transform.Find("Frame 1").Find("Chunks").gameObject;
                if (chunks != null)
				{
                    foreach (var chunkTransform in chunks.GetComponentsInChildren<Transform>())
                    {
                        if (chunkTransform.GetComponent<MeshFilter>())
                            meshes.Add(chunkTransform.GetComponent<MeshFilter>());
                    }
                }

                STL.ExportBinary(meshes.ToArray(), filename);
				Destroy(voxelObject.gameObject);
			}
		}

		#endregion

		/// <summary>
		/// Objects detached for an export, in the order they were removed; ReplaceAllGobjs empties
		/// it.
		/// </summary>
		List<RemovedGobj> removedGameObjects = new List<RemovedGobj>();

		/// <summary>
		/// Moves the object to the scene root so it drops out of the exported hierarchy while
		/// staying alive for ReplaceAllGobjs.
		/// </summary>
		void RemoveGobj(Transform gobj)
		{
			RemovedGobj removed = new RemovedGobj(gobj.gameObject, gobj.parent);
			removedGameObjects.Add(removed);
			gobj.SetParent(null);
		}

		/// <summary>
		/// Walks children from last to first because detaching a child shifts the indices of those
		/// after it. Active children are searched recursively, and inactive ones are detached
		/// whole, subtree included.
		/// </summary>
		void RemoveAllDisabledGobjs(Transform gobj)
		{
			for (int i = gobj.childCount - 1; i >= 0; i--)
			{
				Transform child = gobj.GetChild(i);

				if (child.gameObject.activeSelf)
				{
					RemoveAllDisabledGobjs(child);
				}
				else
				{
					RemoveGobj(child);
				}
			}
		}

		/// <summary>
		/// Reattaches in removal order and then empties the list, so a second call does nothing.
		/// </summary>
		void ReplaceAllGobjs()
		{
			foreach (RemovedGobj gobj in removedGameObjects)
			{
				gobj.obj.transform.SetParent(gobj.path);
			}

			removedGameObjects.Clear();
		}

		/// <summary>
		/// Reading renderer.material gives each renderer its own material instance before the
		/// shader is changed, so shared materials are left alone.
		/// </summary>
		void SetStandardShadersForExport_Recursive(Transform node)
		{
			var renderer = node.gameObject.GetComponent<MeshRenderer>();
			if (renderer != null)
			{
				renderer.material.shader = Shader.Find("Standard");
			}

			foreach (Transform child in node)
			{
				SetStandardShadersForExport_Recursive(child);
			}
		}

		/// <summary>
		/// True only for mesh types 109 and 114; ApplyHeroPartDesignMountTransform uses it to
		/// choose the mirrored mount.
		/// </summary>
		static bool IsMirroredHeroHandPart(DataModel.MeshType meshType)
		{
			return meshType == (DataModel.MeshType)109 || meshType == (DataModel.MeshType)114;
		}

		/// <summary>
		/// Readies the canvas shapes for GLB export. Annotations are renamed to carry their data,
		/// and shapes without a visible mesh are detached. Kept shapes get meshes rebuilt from
		/// their data model, shared per mesh id, with the shape scale folded into localScale. Each
		/// is set to the Standard shader and has its children detached.
		/// </summary>
		void PrepareCanvasShapesForGlbExport(List<Transform> tempRemovedShapeGameobjects, Dictionary<string, Mesh> uniqueMeshes)
		{
			foreach (Transform gobj in ShapeManager.Instance.canvas)
			{
				MeshRenderer meshRenderer = gobj.gameObject.GetComponent<MeshRenderer>();
				MeshFilter meshFilter = gobj.gameObject.GetComponent<MeshFilter>();
				ViewShape viewShape = gobj.gameObject.GetComponent<ViewShape>();

				if (viewShape != null && viewShape.dataModelShape.modelBase.isAnnotation)
				{
					string orderByHex = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(viewShape.dataModelShape.modelBase.text));
					string usernameHex = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(viewShape.dataModelShape.modelBase.username));

					// The name keeps everything up to and including the first "-", then adds
					// "Annotation-<orderBy>-<base64 username>-<base64 text>". For example,
					// "Shape-7" with orderBy 2 becomes "Shape-Annotation-2-...". A name without
					// "-" loses its whole prefix.
					gobj.gameObject.name = gobj.gameObject.name.Substring(0, gobj.gameObject.name.IndexOf("-") + 1) + "Annotation-" + viewShape.dataModelShape.modelBase.orderBy + "-" + usernameHex + "-" + orderByHex;

					viewShape.RemoveHighlightOnly();
				}
				else
				{
					// Kept only with an enabled renderer, a ViewShape, and a mesh with at least
					// one vertex and one triangle; annotations skip this test.
					bool keepMesh = (meshRenderer != null && viewShape != null && meshRenderer.enabled && meshFilter != null && meshFilter.sharedMesh != null && meshFilter.sharedMesh.vertexCount > 0 && meshFilter.sharedMesh.triangles.Length > 0);

					if (!keepMesh)
					{
						Debug.Log("Removing " + gobj.name);
						tempRemovedShapeGameobjects.Add(gobj);
						continue;
					}
				}

				Debug.Log("Keeping " + gobj.name);

				if (viewShape != null)
				{
					if ((viewShape.GetMeshInfo()) == null)
					{
						Debug.Log("GetMeshInfo is null");
					}
					else
					{
						Debug.Log("ViewShape == " + viewShape.timestampID + " mesh " + viewShape.GetMeshInfo().uniqueID);
					}
				}

				// Shapes with an unusual transform keep their current mesh and scale untouched.
				if (!viewShape.dataModelShape.HasUnusualTransform())
				{
					// The first shape with a given mesh id has its sharedMesh overwritten from the
					// data model; later shapes with that id are pointed at the same Mesh object.
					if (uniqueMeshes.ContainsKey(viewShape.GetMeshInfo().uniqueID))
					{
						meshFilter.sharedMesh = uniqueMeshes[viewShape.GetMeshInfo().uniqueID];
					}
					else
					{
						DataModelMesh dataModelMesh = viewShape.GetMeshInfo();
						meshFilter.sharedMesh.vertices = dataModelMesh.splitVertices;

						if (dataModelMesh.triangleSets != null)
						{
							meshFilter.sharedMesh.subMeshCount = dataModelMesh.triangleSets.Count;
							for (int i = 0; i < dataModelMesh.triangleSets.Count; i++)
							{
								meshFilter.sharedMesh.SetTriangles(dataModelMesh.triangleSets[i], i, true, dataModelMesh.triangleSetOffsets[i]);
							}
						}
						else
						{
							meshFilter.sharedMesh.triangles = dataModelMesh.splitTriangles;
						}

						meshFilter.sharedMesh.uv = dataModelMesh.splitUVs;

						uniqueMeshes.Add(dataModelMesh.uniqueID, meshFilter.sharedMesh);
					}

					// Component-wise product, for example (2, 2, 2) times (1, 0.5, 3) gives (2, 1,
					// 6).
					Vector3 scale = gobj.localScale;
					scale.Scale(viewShape.currentScale);
					gobj.localScale = scale;
				}

				meshRenderer.material.shader = Shader.Find("Standard");

				// Children are listed first, then detached to the scene root, because detaching
				// while iterating the transform would skip entries.
				foreach (Transform child in gobj.Cast<Transform>().ToList())
				{
					child.parent = null;
				}
			}

			// Separate undesired shapes to individual parents...
			foreach (Transform gobj in tempRemovedShapeGameobjects)
			{
				// Detached after the loop, so the canvas enumeration above is not disturbed.
				gobj.parent = null;
			}
		}

		/// <summary>
		/// Detaches every child of parentTransform except one that is transformToKeep, lies inside
		/// it, or contains it. A null parent does nothing, and a null keep detaches all children.
		/// </summary>
		void RemoveChildrenForExport(Transform parentTransform, Transform transformToKeep)
		{
			if (parentTransform == null)
			{
				return;
			}

			for (int i = parentTransform.childCount - 1; i >= 0; i--)
			{
				var child = parentTransform.GetChild(i);
				// Keeping ancestors as well as descendants leaves the whole parent chain to the
				// mounted canvas in place.
				if (transformToKeep != null && (child == transformToKeep || child.IsChildOf(transformToKeep) || transformToKeep.IsChildOf(child)))
				{
					continue;
				}

				RemoveGobj(child);
			}
		}

		/// <summary>
		/// Empties the hero's part slots apart from the chain holding the mounted canvas, so a
		/// single-part export shows only that part on the base body.
		/// </summary>
		void RemoveHeroPartChildrenForSinglePartExport(Transform mountedPartTransform)
		{
			// Covers the hero part slots from 100 to HeroAura. Slot 114 lies outside that
			// range and is handled separately below.
			for (DataModel.MeshType meshType = (DataModel.MeshType)100; meshType <= DataModel.MeshType.HeroAura; meshType++)
			{
				// The DominantHand slot is left alone.
				if (meshType != DataModel.MeshType.DominantHand)
				{
					RemoveChildrenForExport(HeroEditor.Instance.GetPartParentTransform(meshType), mountedPartTransform);
				}
			}

			RemoveChildrenForExport(HeroEditor.Instance.GetPartParentTransform((DataModel.MeshType)114), mountedPartTransform);
		}

		/// <summary>
		/// Same transform the legacy load gives a full hero: scale 60, rotation (90, 180, 0) and
		/// position (0, 0, 26.5).
		/// </summary>
		static void ResetEditorHeroTransformForGlbExport(Hero editorHero)
		{
			Transform heroTransform = editorHero.transform;
			heroTransform.localScale = new Vector3(60f, 60f, 60f);
			heroTransform.rotation = Quaternion.Euler(90f, 180f, 0f);
			heroTransform.position = new Vector3(0f, 0f, 26.5f);
		}

		/// <summary>
		/// Mounts the design canvas inside the hero part slot at 1/60 scale with a 90° X rotation.
		/// The offset is (0, −40, 0)/60 ≈ (0, −0.667, 0), or for mirrored parts (0, 0.667, 0) with
		/// X and Z scale negated.
		/// </summary>
		static void ApplyHeroPartDesignMountTransform(Transform mountedPartTransform, DataModel.MeshType meshType)
		{
			const float glbWorldUnitScale = 1f / 60f;
			mountedPartTransform.localRotation = Quaternion.Euler(90f, 0f, 0f);

			// Mirrored hand parts are flipped on X and Z and mounted on the opposite side
			if (IsMirroredHeroHandPart(meshType))
			{
				mountedPartTransform.localPosition = new Vector3(0f, 40f, 0f) / 60f;
				mountedPartTransform.localScale = new Vector3(-glbWorldUnitScale, glbWorldUnitScale, -glbWorldUnitScale);
				return;
			}

			mountedPartTransform.localPosition = new Vector3(0f, -40f, 0f) / 60f;
			mountedPartTransform.localScale = new Vector3(glbWorldUnitScale, glbWorldUnitScale, glbWorldUnitScale);
		}

		void RemoveHeroLoadingIndicatorsForExport(Hero editorHero)
		{
			foreach (Transform slotLoadingIndicatorParent in editorHero.slotLoadingIndicatorParents)
			{
				if (slotLoadingIndicatorParent == null)
				{
					continue;
				}

				RemoveChildrenForExport(slotLoadingIndicatorParent, null);
			}
		}

		/// <summary>
		/// Bakes the hero's skinned mesh into a static mesh on bakedHeroGameObject and parents it
		/// under the hero at −90° X. It uses white snapshot materials, or the hero's own materials
		/// converted to Standard.
		/// </summary>
		void BakeAvatarMeshForGlbExport(GameObject bakedHeroGameObject, bool useSnapshotMaterial = false)
		{
			Mesh mesh = new Mesh();
			SkinnedMeshRenderer heroSkinnedMeshRenderer = ReferenceManagerSplash.Instance.editorHero.GetComponentInChildren<SkinnedMeshRenderer>();
			if (heroSkinnedMeshRenderer == null)
			{
				Debug.LogError("BakeAvatarMeshForGlbExport failed: no SkinnedMeshRenderer found on editor hero.");
				return;
			}
			// BakeMesh captures the current pose, so the hero should already be posed before this
			// call.
			heroSkinnedMeshRenderer.BakeMesh(mesh);

			bakedHeroGameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
			MeshRenderer heroAvatarMeshRenderer = bakedHeroGameObject.AddComponent<MeshRenderer>();
			if (useSnapshotMaterial)
			{
				// Two white materials, one per submesh slot.
				heroAvatarMeshRenderer.materials = new[] { HeroEditor.Instance.WhiteMaterialForSnapshot, HeroEditor.Instance.WhiteMaterialForSnapshot };
			}
			else
			{
				List<Material> materials = new List<Material>(heroSkinnedMeshRenderer.sharedMaterials);
				// These are the renderer's shared materials and texture, edited in place, so the
				// live hero shows the changes as well.
				if (materials.Count == 1)
				{
					Material mat1 = materials[0];
					mat1.mainTexture = null;
					mat1.shader = Shader.Find("Standard");
				}

				if (materials.Count == 2)
				{
					Material mat1 = materials[0];
					Material mat2 = materials[1];
					materials.RemoveAt(1);
					Texture2D tex = (Texture2D) mat1.mainTexture;
					Color[] tex_pix = tex.GetPixels();
					for (int i = 0; i < tex_pix.Length; i++)
					{
						Color t = tex_pix[i];
						float a = t.a;
						// Flattens the overlay colour under the texture by its alpha. For example,
						// texel (1, 0, 0, 0.25) over colour (0, 0, 1) gives (0.25, 0, 0.75) with
						// alpha 1; the second material then drops out of the list.
						Color r = a * t + (1 - a) * mat2.color;
						r.a = 1;
						tex_pix[i] = r;
					}

					tex.SetPixels(tex_pix);
					tex.Apply();
					mat1.mainTexture = tex;
					mat2.color = Color.white;
					mat2.shader = Shader.Find("Standard");
				}

				heroAvatarMeshRenderer.materials = materials.ToArray();
			}
	
			bakedHeroGameObject.transform.position = ReferenceManagerSplash.Instance.editorHero.transform.position;
			bakedHeroGameObject.transform.SetParent(ReferenceManagerSplash.Instance.editorHero.transform);
			bakedHeroGameObject.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
		}

		/// <summary>
		/// Exports a hero part design mounted on a T-posed hero as GLB. It records the canvas and
		/// hero transforms, mounts the canvas in the part slot, strips other parts, loading
		/// indicators and inactive objects, bakes the body, exports, and then restores everything
		/// it moved.
		/// </summary>
		IEnumerator ExportMountedHeroPartDesignAsGlb(DataModel.MeshType mountedPartType, GameObject tempBakedHeroParentGameObject)
		{
			Hero editorHero = ReferenceManagerSplash.Instance.editorHero;
			Transform heroTransform = editorHero.transform;
			Transform canvasTransform = ShapeManager.Instance.canvas;
			Transform partParentTransform = HeroEditor.Instance.GetPartParentTransform(mountedPartType, editorHero);
			if (canvasTransform == null || partParentTransform == null)
			{
				Debug.LogError($"ExportMountedHeroPartDesignAsGlb failed: canvas or part parent missing for {mountedPartType}.");
				yield break;
			}

			// The sibling index is recorded only when the canvas has a parent, so the restore
			// below can put it back in the same place.
			Transform originalCanvasParent = canvasTransform.parent;
			int originalCanvasSiblingIndex = originalCanvasParent != null ? canvasTransform.GetSiblingIndex() : -1;
			Vector3 originalCanvasLocalPosition = canvasTransform.localPosition;
			Quaternion originalCanvasLocalRotation = canvasTransform.localRotation;
			Vector3 originalCanvasLocalScale = canvasTransform.localScale;
			Vector3 originalHeroPosition = heroTransform.position;
			Quaternion originalHeroRotation = heroTransform.rotation;
			Vector3 originalHeroLocalScale = heroTransform.localScale;

			List<Transform> tempRemovedShapeGameobjects = new List<Transform>();
			var uniqueMeshes = new Dictionary<string, Mesh>();

			// The hero is activated and moved to the Shapes layer before posing.
			editorHero.gameObject.SetActive(true);
			editorHero.gameObject.layer = LayerMask.NameToLayer("Shapes");
			ResetEditorHeroTransformForGlbExport(editorHero);

			yield return null;

			yield return HeroEditor.Instance.AssumeTPose();

			yield return null;

			// Reapplied after the pose frames, so the mount below is computed against the fixed
			// export transform.
			ResetEditorHeroTransformForGlbExport(editorHero);
			PrepareCanvasShapesForGlbExport(tempRemovedShapeGameobjects, uniqueMeshes);
			// SetParent with false keeps local values, which ApplyHeroPartDesignMountTransform
			// overwrites next.
			canvasTransform.SetParent(partParentTransform, false);
			ApplyHeroPartDesignMountTransform(canvasTransform, mountedPartType);
			RemoveHeroPartChildrenForSinglePartExport(canvasTransform);
			RemoveHeroLoadingIndicatorsForExport(editorHero);
			RemoveAllDisabledGobjs(editorHero.transform);
			// The baked body stays parented under the hero; the caller destroys it after this
			// coroutine ends.
			BakeAvatarMeshForGlbExport(tempBakedHeroParentGameObject, useSnapshotMaterial: true);
			heroTransform.rotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));

			// The whole hero root is exported, which includes the mounted canvas and the baked
			// body.
			yield return ExportTransformsAsGlb(new List<Transform>() { heroTransform }, Generator_GetGlbFilepath);

			// Reattaches the slot contents, loading indicator children and inactive objects
			// detached above; the shapes removed from the canvas are reattached separately below.
			ReplaceAllGobjs();

			foreach (Transform gobj in tempRemovedShapeGameobjects)
			{
				gobj.parent = canvasTransform;
			}

			canvasTransform.SetParent(originalCanvasParent, false);
			if (originalCanvasParent != null && originalCanvasSiblingIndex >= 0)
			{
				canvasTransform.SetSiblingIndex(originalCanvasSiblingIndex);
			}
			canvasTransform.localPosition = originalCanvasLocalPosition;
			canvasTransform.localRotation = originalCanvasLocalRotation;
			canvasTransform.localScale = originalCanvasLocalScale;

			heroTransform.position = originalHeroPosition;
			heroTransform.rotation = originalHeroRotation;
			heroTransform.localScale = originalHeroLocalScale;
		}

		/// <summary>
		/// Builds a GLB or a zipped OBJ for the loaded design. Voxel, sketch and mounted hero-part
		/// designs use their own exporters; full heroes are baked with their part meshes; normal,
		/// shaper and remaining hero-part designs export the canvas. It then uploads and either
		/// resets or skips the item.
		/// </summary>
		private IEnumerator CreateOutputScene()
		{
			yield return null;

			var transformsToExport = new List<Transform>();
			var tempBakedHeroParentGameObject = new GameObject("tempBakedHeroParentGameObject");
			var tempMeshParentGameOject = new GameObject("tempMeshParentGameOject");
			var tempRemovedShapeGameobjects = new List<Transform>();

			var uniqueMeshes = new Dictionary<string, Mesh>();
			var shapeMeshFilters = new List<MeshFilter>();

			// OBJ output goes to PATH_EXPORT/<uid>/. An existing folder has its top-level files
			// deleted first so the zip holds only this run's output.
			if (SocialManager.Instance.productCreatorType == EnuProductType.Obj)
			{
				DirectoryInfo di_folder = new DirectoryInfo(MakerAssets.PATH_EXPORT + currentDesign.globalUID);
				if (!di_folder.Exists)
				{
					di_folder.Create();
				}
				else
				{
					FileInfo[] files = di_folder.GetFiles();
					foreach (FileInfo file in files)
						file.Delete();
				}
			}

			bool exportCanvas = false;

			switch (currentDesign.designType)
			{
				case EnuDesignType.Normal:
				case EnuDesignType.Shaper:
					exportCanvas = true;
					break;

				case EnuDesignType.Voxel:
					// These branches export through their own helpers and destroy both temporary
					// objects, leaving exportCanvas false.
					yield return ExportBlockerDesign();
					Destroy(tempBakedHeroParentGameObject);
					Destroy(tempMeshParentGameOject);
					break;

				case EnuDesignType.Sketch:
					yield return ExportAdvancedModularDesign(SocialManager.Instance.productCreatorType);
					Destroy(tempBakedHeroParentGameObject);
					Destroy(tempMeshParentGameOject);
					break;

				case EnuDesignType.HeroHair:
				case EnuDesignType.HeroEye:
				case EnuDesignType.HeroNose:
				case EnuDesignType.HeroMouth:
				case EnuDesignType.HeroEar:
				case EnuDesignType.HeroBeard:
				case EnuDesignType.HeroHead:
				case EnuDesignType.HeroBack:
				case EnuDesignType.HeroRightHand:
				case EnuDesignType.HeroBase:
				{
					// For Glb, these part types use the mounted single-part export; other product
					// types bake the T-posed body and export the canvas too.
					if (SocialManager.Instance.productCreatorType == EnuProductType.Glb)
					{
						yield return ExportMountedHeroPartDesignAsGlb((DataModel.MeshType)currentDesign.designType, tempBakedHeroParentGameObject);
						Destroy(tempBakedHeroParentGameObject);
						Destroy(tempMeshParentGameOject);
						break;
					}

					ReferenceManagerSplash.Instance.editorHero.gameObject.SetActive(true);
					ReferenceManagerSplash.Instance.editorHero.gameObject.layer = LayerMask.NameToLayer("Shapes");

					yield return null;

					yield return HeroEditor.Instance.AssumeTPose();

					yield return null;

					HeroEditor.Instance.PartCreateSetCamera((DataModel.MeshType)currentDesign.designType, true);

					Mesh partBakedMesh = new Mesh();
					SkinnedMeshRenderer partHeroSkinnedMeshRenderer = ReferenceManagerSplash.Instance.editorHero.GetComponentInChildren<SkinnedMeshRenderer>();
					partHeroSkinnedMeshRenderer.BakeMesh(partBakedMesh);
					tempBakedHeroParentGameObject.AddComponent<MeshFilter>().sharedMesh = partBakedMesh;
					tempBakedHeroParentGameObject.AddComponent<MeshRenderer>().materials = new[] { HeroEditor.Instance.WhiteMaterialForSnapshot, HeroEditor.Instance.WhiteMaterialForSnapshot };
					// The baked body gets the hero position times 60, 180° about X and a scale of
					// 60.
					tempBakedHeroParentGameObject.transform.position = ReferenceManagerSplash.Instance.editorHero.transform.position * 60f;
					tempBakedHeroParentGameObject.transform.rotation = Quaternion.Euler(180f, 0f, 0f);
					tempBakedHeroParentGameObject.transform.localScale = new Vector3(60f, 60f, 60f);
					// The name "BakedHero" makes ExportTransformsAsGlb scale both its size and its
					// position by 0.002 during export.
					tempBakedHeroParentGameObject.name = "BakedHero";
					transformsToExport.Add(tempBakedHeroParentGameObject.transform);
					tempBakedHeroParentGameObject.transform.SetParent(ReferenceManagerSplash.Instance.editorHero.transform);

					exportCanvas = true;
					break;
				}

				// HeroLeftHand uses the mounted export for Glb; for other product types only the
				// canvas is exported.
				case EnuDesignType.HeroLeftHand:
					if (SocialManager.Instance.productCreatorType == EnuProductType.Glb)
					{
						yield return ExportMountedHeroPartDesignAsGlb((DataModel.MeshType)currentDesign.designType, tempBakedHeroParentGameObject);
						Destroy(tempBakedHeroParentGameObject);
						Destroy(tempMeshParentGameOject);
					}
					else
					{
						exportCanvas = true;
					}
					break;

				case EnuDesignType.Hero:
				case EnuDesignType.HeroCostume:
				case EnuDesignType.HeroLook:
				{
					bool isFullHero = currentDesign.designType == EnuDesignType.Hero || currentDesign.designType == EnuDesignType.HeroLook;

					if (isFullHero)
					{
						// Waits 10 s, then polls DesignDisplay.loadingIds once per second and
						// gives up after 62 more waits, even if loads remain.
						yield return new WaitForSeconds(10);

						Debug.Log("Currently waiting on " + DesignDisplay.loadingIds.Count + " design loads");
						int i = 0;
						while (DesignDisplay.loadingIds.Count > 0)
						{
							Debug.Log("Currently waiting on " + DesignDisplay.loadingIds.Count + " design loads");
							foreach (string id in DesignDisplay.loadingIds)
							{
								Debug.Log("id " + id);
							}

							yield return new WaitForSeconds(1f);

							if (i++ > 60)
							{
								break;
							}
						}
						Debug.Log("Ready.");

						// Loading indicator children are collected for detaching.
						foreach (Transform picture in ReferenceManagerSplash.Instance.editorHero.slotLoadingIndicatorParents)
						{
							if (picture == null)
							{
								continue;
							}

							for (int j = 0; j < picture.childCount; j++)
							{
								tempRemovedShapeGameobjects.Add(picture.GetChild(j));
							}
						}

						// Goes through every slot from 100 to HeroSound. Hand and accessory
						// slots with no meshes are skipped.
						for (DataModel.MeshType i2 = (DataModel.MeshType)100; i2 <= DataModel.MeshType.HeroSound; i2++)
						{
							switch (i2)
							{
								// These slots have no meshes to export
								case DataModel.MeshType.DominantHand:
									continue;
								case DataModel.MeshType.HandAccessoryL:
									continue;
								case DataModel.MeshType.HandAccessoryR:
									continue;
								default:
									{
										// Only the first child of each slot is examined: its own
										// mesh is kept for OBJ, and its children are filtered like
										// canvas shapes.
										Transform partTransform = HeroEditor.Instance.GetPartParentTransform(i2);
										if (partTransform != null && partTransform.childCount > 0 && partTransform.GetChild(0) != null)
										{
											Transform child = partTransform.GetChild(0);

											if (SocialManager.Instance.productCreatorType == EnuProductType.Obj)
											{
												var mf = child.GetComponent<MeshFilter>();

												if(mf != null)
												{
													// Meshes without UVs get computed ones before OBJ
													// export.
													if (mf.sharedMesh.uv.Length == 0)
														mf.sharedMesh.uv = UvCalculator.CalculateUVs(mf.sharedMesh.vertices, 1f);

													shapeMeshFilters.Add(mf);
												}
											}

											foreach (Transform gobj in child)
											{
												MeshRenderer meshRenderer = gobj.gameObject.GetComponent<MeshRenderer>();
												MeshFilter meshFilter = gobj.gameObject.GetComponent<MeshFilter>();
												ViewShape viewShape = gobj.gameObject.GetComponent<ViewShape>();

												// Same visibility test as canvas shapes: an enabled
												// renderer, a ViewShape, and a non-empty mesh with
												// triangles.
												bool keepMesh = (meshRenderer != null && gobj.gameObject.GetComponent<ViewShape>() != null && meshRenderer.enabled && meshFilter != null && meshFilter.sharedMesh != null && meshFilter.sharedMesh.vertexCount > 0 && meshFilter.sharedMesh.triangles.Length > 0);

												if (!keepMesh)
												{
													Debug.Log("Removing " + gobj.name);
													tempRemovedShapeGameobjects.Add(gobj);
												}
												else
												{
													Debug.Log("Keeping " + gobj.name);

													meshRenderer.material.shader = Shader.Find("Standard");

													// Children are listed before detaching so the loop
													// over the transform stays intact.
													foreach (Transform grandchild in gobj.Cast<Transform>().ToList())
													{
														grandchild.parent = null;
													}
		                                            
													shapeMeshFilters.Add(meshFilter);
												}
											}
										}
										break;
									}
							}
						}

						// Separate undesired shapes to individual parents...
						foreach (Transform gobj in tempRemovedShapeGameobjects)
						{
							gobj.parent = null;
						}
					}

					yield return null;

					// Bakes the current pose of the hero body; the second-material colour is
					// flattened into the first material's texture as in
					// BakeAvatarMeshForGlbExport.
					Mesh bakedMesh = new Mesh();
					SkinnedMeshRenderer heroSkinnedMeshRenderer = ReferenceManagerSplash.Instance.editorHero.GetComponentInChildren<SkinnedMeshRenderer>();
					heroSkinnedMeshRenderer.BakeMesh(bakedMesh);

					MeshFilter bakedMeshFilter = tempBakedHeroParentGameObject.AddComponent<MeshFilter>();
					bakedMeshFilter.sharedMesh = bakedMesh;
					shapeMeshFilters.Add(bakedMeshFilter);

					MeshRenderer bakedMeshRenderer = tempBakedHeroParentGameObject.AddComponent<MeshRenderer>();
					List<Material> materials = new List<Material>(heroSkinnedMeshRenderer.sharedMaterials);
					if (materials.Count == 1)
					{
						Material mat1 = materials[0];
						mat1.mainTexture = null;
						mat1.shader = Shader.Find("Standard");
					}

					if (materials.Count == 2)
					{
						Material mat1 = materials[0];
						Material mat2 = materials[1];
						materials.RemoveAt(1);
						Texture2D tex = (Texture2D) mat1.mainTexture;
						Color[] tex_pix = tex.GetPixels();
						for (int p = 0; p < tex_pix.Length; p++)
						{
							Color t = tex_pix[p];
							float a = t.a;
							Color r = a * t + (1 - a) * mat2.color;
							r.a = 1;
							tex_pix[p] = r;
						}

						tex.SetPixels(tex_pix);
						tex.Apply();
						mat1.mainTexture = tex;
						mat2.color = Color.white;
						mat2.shader = Shader.Find("Standard");
					}

					bakedMeshRenderer.materials = materials.ToArray();

					tempBakedHeroParentGameObject.transform.position = ReferenceManagerSplash.Instance.editorHero.transform.position;
					tempBakedHeroParentGameObject.transform.SetParent(ReferenceManagerSplash.Instance.editorHero.transform);
					tempBakedHeroParentGameObject.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);

					// With more than one material, a second object shows the same baked mesh with
					// the renderer's second material instance.
					if (heroSkinnedMeshRenderer.materials.Length > 1)
					{
						tempMeshParentGameOject.AddComponent<MeshFilter>().sharedMesh = bakedMesh;
						tempMeshParentGameOject.AddComponent<MeshRenderer>().material = heroSkinnedMeshRenderer.materials[1];
						tempMeshParentGameOject.transform.position = ReferenceManagerSplash.Instance.editorHero.transform.position;
						tempMeshParentGameOject.transform.SetParent(ReferenceManagerSplash.Instance.editorHero.transform);
						tempMeshParentGameOject.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
					}

					// The hero rotation is zeroed for export and set back to (90, 180, 0)
					// afterwards.
					ReferenceManagerSplash.Instance.editorHero.transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));

					for (DataModel.MeshType meshType = (DataModel.MeshType)100; meshType <= DataModel.MeshType.HeroAura; meshType++)
					{
						if (meshType != DataModel.MeshType.DominantHand)
						{
							// While painting, whole part slots are detached; otherwise their
							// renderers are switched to the Standard shader.
							if (HeroEditor.Instance._painting)
							{
								RemoveGobj(HeroEditor.Instance.GetPartParentTransform(meshType));
							}
							else
							{
								SetStandardShadersForExport_Recursive(HeroEditor.Instance.GetPartParentTransform(meshType));
							}
						}
					}

					transformsToExport.Add(ReferenceManagerSplash.Instance.editorHero.transform);
					// Inactive objects are detached so they stay out of the export;
					// ReplaceAllGobjs below puts them back.
					RemoveAllDisabledGobjs(ReferenceManagerSplash.Instance.editorHero.transform);

					switch (SocialManager.Instance.productCreatorType)
					{
						case EnuProductType.Obj:
							OBJExporterAaro.Export(Generator_GetObjFilePath, shapeMeshFilters.ToArray());
							break;
						case EnuProductType.Glb:
							yield return ExportTransformsAsGlb(transformsToExport, Generator_GetGlbFilepath);
							break;
					}

					ReplaceAllGobjs();
					ReferenceManagerSplash.Instance.editorHero.transform.rotation = Quaternion.Euler(new Vector3(90f, 180f, 0f));
					Destroy(tempBakedHeroParentGameObject);
					Destroy(tempMeshParentGameOject);
					break;
				}
			}

			if (exportCanvas)
			{
				// The canvas is turned 90° about X for export and set back to identity afterwards,
				// not to its earlier rotation.
				ShapeManager.Instance.canvas.localRotation = Quaternion.Euler(90f, 0f, 0f);

				foreach (Transform gobj in ShapeManager.Instance.canvas)
				{
					MeshRenderer meshRenderer = gobj.gameObject.GetComponent<MeshRenderer>();
					MeshFilter meshFilter = gobj.gameObject.GetComponent<MeshFilter>();
					ViewShape viewShape = gobj.gameObject.GetComponent<ViewShape>();

					if (viewShape != null && viewShape.dataModelShape.modelBase.isAnnotation)
					{
						string orderByHex = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(viewShape.dataModelShape.modelBase.text));
						string usernameHex = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(viewShape.dataModelShape.modelBase.username));

						gobj.gameObject.name = gobj.gameObject.name.Substring(0, gobj.gameObject.name.IndexOf("-") + 1) + "Annotation-" + viewShape.dataModelShape.modelBase.orderBy + "-" + usernameHex + "-" + orderByHex;

						viewShape.RemoveHighlightOnly();
					}
					else
					{
						bool keepMesh = (meshRenderer != null && viewShape != null && meshRenderer.enabled && meshFilter != null && meshFilter.sharedMesh != null && meshFilter.sharedMesh.vertexCount > 0 && meshFilter.sharedMesh.triangles.Length > 0);

						if (!keepMesh)
						{
							Debug.Log("Removing " + gobj.name);
							tempRemovedShapeGameobjects.Add(gobj);
							continue;
						}
					}

					Debug.Log("Keeping " + gobj.name);

					if (viewShape != null)
					{
						if ((viewShape.GetMeshInfo()) == null)
						{
							Debug.Log("GetMeshInfo is null");
						}
						else
						{
							Debug.Log("ViewShape == " + viewShape.timestampID + " mesh " + viewShape.GetMeshInfo().uniqueID);
						}
					}

					// Same mesh rebuild and scale folding as PrepareCanvasShapesForGlbExport, with
					// each kept filter also collected for OBJ export.
					if (!viewShape.dataModelShape.HasUnusualTransform())
					{
						if (uniqueMeshes.ContainsKey(viewShape.GetMeshInfo().uniqueID))
						{
							meshFilter.sharedMesh = uniqueMeshes[viewShape.GetMeshInfo().uniqueID];
						}
						else
						{
							DataModelMesh dataModelMesh = viewShape.GetMeshInfo();
							meshFilter.sharedMesh.vertices = dataModelMesh.splitVertices;

							if (dataModelMesh.triangleSets != null)
							{
								meshFilter.sharedMesh.subMeshCount = dataModelMesh.triangleSets.Count;
								for (int i = 0; i < dataModelMesh.triangleSets.Count; i++)
								{
									meshFilter.sharedMesh.SetTriangles(dataModelMesh.triangleSets[i], i, true, dataModelMesh.triangleSetOffsets[i]);
								}
							}
							else
							{
								meshFilter.sharedMesh.triangles = dataModelMesh.splitTriangles;
							}

							meshFilter.sharedMesh.uv = dataModelMesh.splitUVs;

							uniqueMeshes.Add(dataModelMesh.uniqueID, meshFilter.sharedMesh);
						}

						Vector3 scale = gobj.localScale;
						scale.Scale(viewShape.currentScale);
						gobj.localScale = scale;
					}

					meshRenderer.material.shader = Shader.Find("Standard");

					foreach (Transform child in gobj.Cast<Transform>().ToList())
					{
						child.parent = null;
					}

					shapeMeshFilters.Add(meshFilter);
				}

				// Separate undesired shapes to individual parents...
				foreach (Transform gobj in tempRemovedShapeGameobjects)
				{
					gobj.parent = null;
				}

				// The canvas goes into the export list after any baked hero already added for
				// hero-part designs.
				transformsToExport.Add(ShapeManager.Instance.canvas);

				switch (SocialManager.Instance.productCreatorType)
				{
					case EnuProductType.Glb:
						yield return ExportTransformsAsGlb(transformsToExport, Generator_GetGlbFilepath);
						break;
					case EnuProductType.Obj:
						OBJExporterAaro.Export(Generator_GetObjFilePath, shapeMeshFilters.ToArray());
						break;
				}

				// Removed shapes return under the canvas; detached grandchildren stay at the scene
				// root.
				foreach (Transform gobj in tempRemovedShapeGameobjects)
				{
					gobj.parent = ShapeManager.Instance.canvas;
				}

				ShapeManager.Instance.canvas.localRotation = Quaternion.Euler(0f, 0f, 0f);
				// The hero's local rotation is set to (270, 0, 0) after any canvas export,
				// whatever the design type.
				ReferenceManagerSplash.Instance.editorHero.transform.localRotation = Quaternion.Euler(270f, 0f, 0f);

				if (tempBakedHeroParentGameObject != null)
					Destroy(tempBakedHeroParentGameObject);

				if (tempMeshParentGameOject != null)
					Destroy(tempMeshParentGameOject);
			}

			string desiredMessage = "";
			// Starts true, so when sendResult is false the item counts as done without an upload.
			bool completed = true;
			if (sendResult)
			{
				switch (SocialManager.Instance.productCreatorType)
				{
					case EnuProductType.Glb:
						completed = SendGlbDesign(Generator_GetGlbFilepath, out desiredMessage);
						break;
					case EnuProductType.Obj:
						completed = SendObjDesign(Generator_GetObjFileFolderPath, Generator_GetObjFileZipPath, out desiredMessage);
						break;
                    default:
                        Debug.LogError("Scene export generation was not of accepted product type " + EnuProductType.Obj + " or " + EnuProductType.Glb + "! Given: " + SocialManager.Instance.productCreatorType);
                        break;

                }
            }

			// A failed send goes through SkipCurrentDesign under the name "CreateGLBScene", which
			// does not delete the queue message.
			if (completed)
			{
				CleanUpGenerator();
				Debug.Log("isProcessing false - CreateGLBScene");
				_isProcessing = false;
				_isProcessingWithMCut = false;
			}
			else
			{
				SkipCurrentDesign("CreateGLBScene", desiredMessage);
			}
		}

		/// <summary>
		/// Export paths keyed by the current design uid. For uid "abc": PATH_EXPORT/abc/abc.obj,
		/// the folder PATH_EXPORT/abc, the zip PATH_EXPORT/abc.zip and PATH_EXPORT/abc.glb. These
		/// read currentDesign, so it must be set.
		/// </summary>
		string Generator_GetObjFilePath => MakerAssets.PATH_EXPORT + currentDesign.globalUID + Path.DirectorySeparatorChar + currentDesign.globalUID + ".obj";
		string Generator_GetObjFileFolderPath => Path.Combine(MakerAssets.PATH_EXPORT, currentDesign.globalUID);
		string Generator_GetObjFileZipPath => Path.Combine(MakerAssets.PATH_EXPORT, currentDesign.globalUID + ".zip");
		string Generator_GetGlbFilepath => Path.Combine(MakerAssets.PATH_EXPORT, currentDesign.globalUID + ".glb");

		/// <summary>
		/// Shrinks transforms for GLB output and restores them afterwards. Those named "BakedHero"
		/// or with localScale.x of 1 or more have their scale multiplied by 0.002, and those named
		/// "Frame..." or "BakedHero" have their local position multiplied by 0.002.
		/// </summary>
		private static IEnumerator ExportTransformsAsGlb(IEnumerable<Transform> transformsToExport, string filepath)
		{
			List<Tuple<Transform, Vector3>> scaledTransforms = new List<Tuple<Transform, Vector3>>(), translatedTransforms = new List<Tuple<Transform, Vector3>>();
			List<Transform> toExport = transformsToExport.ToList();
			foreach (var transform in toExport)
			{
				// For example, a hero at scale 60 exports at 0.12, and a canvas at scale 1 at
				// 0.002.
				if (transform.name == "BakedHero" || transform.localScale.x >= 1f)
				{
					var previousScale = transform.localScale;
					transform.localScale = 0.002f * previousScale;
					scaledTransforms.Add(new Tuple<Transform, Vector3>(transform, previousScale));
				}
				if (transform.name.StartsWith("Frame") || transform.name == "BakedHero")
				{
					var previousPosition = transform.localPosition;
					transform.localPosition = 0.002f * previousPosition;
					translatedTransforms.Add(new Tuple<Transform, Vector3>(transform, previousPosition));
				}
			}
			yield return null; //flickers without a yield
			yield return ExportGLTF.ExportTransformsGenerator(toExport, filepath);
			// Original scales and positions are written back after the exporter finishes.
			foreach (var (transform, localScale) in scaledTransforms)
			{
				transform.localScale = localScale;
			}
			foreach (var (transform, localPosition) in translatedTransforms)
			{
				transform.localPosition = localPosition;
			}
		}

		/// <summary>
		/// Exports the first frame of the voxel volume. Chunks are prepared first, the frame is
		/// turned 90° about X for the export and set back to identity afterwards.
		/// </summary>
		private IEnumerator ExportBlockerDesign()
		{
			Volume blockerVolume = Singleton<World>.Instance.modifyTerrain.voxelObject;
			PicaVoxel.Frame blockerFrame = blockerVolume.Frames[0];
			var blockerTransform = blockerFrame.transform;
			blockerTransform.localRotation = Quaternion.Euler(90f, 0f, 0f); //test blockers aren't rotated for some reason?

			Shader standardShader = Shader.Find("Standard");

			List<MeshFilter> blockerMeshFilters = ExtractBlockerMeshFilters(blockerVolume, standardShader);

			// Unity defers Destroy until the end of the frame, so this yield lets the chunk
			// removals above take effect before the export reads the hierarchy.
			yield return null;

			switch (SocialManager.Instance.productCreatorType)
			{
				case EnuProductType.Glb:
					yield return ExportTransformsAsGlb(new Transform[] { blockerTransform }, Generator_GetGlbFilepath);
					break;
				case EnuProductType.Obj:
					OBJExporterAaro.Export(Generator_GetObjFilePath, blockerMeshFilters.ToArray());
					break;
			}

			blockerTransform.localRotation = Quaternion.Euler(0f, 0f, 0f);
		}

		/// <summary>
		/// What this returns: Extracts the mesh filters from this blocker volume object and cleans up it's chunk meshes and details and sets to terain textire material and returns the clean chunk mesh filters.
		/// </summary>
		private static List<MeshFilter> ExtractBlockerMeshFilters(Volume blockerVolume, Shader targetShader)
		{
			// Walks the chunk grid with the first index varying fastest, so the returned filters
			// run along X, then Y, then Z.
			var blockerFrameChunks = blockerVolume.Frames[0].GetChunks;
			List<MeshFilter> blockerMeshFilters = new List<MeshFilter>();
			for (int j = 0; j < blockerFrameChunks.GetLength(2); j++)
			{
				for (int k = 0; k < blockerFrameChunks.GetLength(1); k++)
				{
					for (int i = 0; i < blockerFrameChunks.GetLength(0); i++)
					{
						Chunk blockerChunk = blockerFrameChunks[i, k, j];

						foreach (Transform child in blockerChunk.transform)
						{
							// Child objects of each chunk are destroyed.
							GameObject.Destroy(child.gameObject);
						}

						var mf = blockerChunk.gameObject.GetComponent<MeshFilter>();
						if (mf.sharedMesh == null)
						{
							// Chunks with no mesh are destroyed and left out of the list.
							GameObject.Destroy(blockerChunk.gameObject);
						}
						else
						{
							var mr = blockerChunk.gameObject.GetComponent<MeshRenderer>();
							// Changes the shader on the shared material itself, so every chunk
							// using that material switches.
							mr.sharedMaterial.shader = targetShader;
							mf.sharedMesh.SetColors((List<Color>)null);
							blockerMeshFilters.Add(mf);
						}
					}
				}
			}
			return blockerMeshFilters;
		}

		/// <summary>
		/// Uploads a GLB file gzip-compressed in memory. It returns true without sending when
		/// sendResult is false, and false with a message when the file is missing or empty.
		/// </summary>
		bool SendGlbDesign(string glbFilePath, out string message)
		{
			if (!sendResult)
			{
				message = "Not sending because 'sendResult' is false.";
				return true;
			}
			Debug.Log("Writing to " + glbFilePath);

			FileInfo glbInfo = new FileInfo(glbFilePath);
			if (glbInfo.Exists && glbInfo.Length > 0)
			{
				FileStream fs = glbInfo.OpenRead();
				byte[] glbAsBytes = new byte[glbInfo.Length];
				fs.Read(glbAsBytes, 0, glbAsBytes.Length);
				fs.Close();

				Debug.Log("GLB SIZE before zip: " + glbAsBytes.Length);

				var outStream = new MemoryStream();
				// Finish writes the gzip trailer without closing the memory stream, so ToArray
				// below gets the complete compressed bytes.
				var gzoStream = new ICSharpCode.SharpZipLib.GZip.GZipOutputStream(outStream);
				gzoStream.Write(glbAsBytes, 0, glbAsBytes.Length);
				gzoStream.Finish();

				glbAsBytes = outStream.ToArray();

				Debug.Log("GLB SIZE after zip: " + glbAsBytes.Length);

				Debug.Log("uploading design " + currentProduct.request);
				SocialManager.Instance.SetDesignGlb(currentProduct.request, glbAsBytes, currentProduct.messageID, currentProduct.additionalID, currentProduct.dequeueCount, DateTime.Now,
					 gameObject);
				message = "";
				return true;
			}

			message = "files at " + glbFilePath + " do not exist or are empty.";

			return false;
		}

		/// <summary>
		/// Zips the OBJ folder and starts the upload without waiting for it. It returns true when
		/// sendResult is false, and false with a message when no non-empty zip was produced.
		/// </summary>
		private bool SendObjDesign(string objFolderPath, string zipFullPath, out string message)
		{
			if (!sendResult)
			{
				message = "Not sending because 'sendResult' is false.";
				return true;
			}

			// Entry names are stored as UTF-8. This setting is static and applies to every later
			// zip in the process.
			ZipStrings.CodePage = Encoding.UTF8.CodePage;
			FastZip fastZip = new FastZip();
			// Enabled so that empty directories are zipped across, which is important for letting blender autoscan texture directory
			fastZip.CreateEmptyDirectories = true;
			// Zips every file under the folder recursively; with the generator paths, the zip is
			// written beside the folder rather than inside it.
			fastZip.CreateZip(zipFullPath, objFolderPath, true, "");

			FileInfo objInfo = new FileInfo(zipFullPath);
			if (objInfo.Exists && objInfo.Length > 0)
			{
				FileStream fs = objInfo.OpenRead();
				byte[] zipAsBytes = new byte[objInfo.Length];
				fs.Read(zipAsBytes, 0, zipAsBytes.Length);
				fs.Close();
				Debug.Log("uploading OBJ ZIP SIZE : " + zipAsBytes.Length + " for design " + currentProduct.request);
				// The upload runs as a separate coroutine, so this method returns before the
				// server replies.
				StartCoroutine(SocialManager.Instance.SetDesignObj(currentProduct.request, zipAsBytes, currentProduct.messageID, currentProduct.additionalID, currentProduct.dequeueCount,
					DateTime.Now, gameObject));

				message = "";

				return true;
			}

			message = "files at " + objFolderPath + " do not exist or are empty.";

			return false;
		}

		/// <summary>
		/// Resets the per-item scene state: resets the hero for Hero designs, clears currentDesign
		/// and _currentRequest, unloads non-default meshes, empties the editor hero and disposes
		/// the advanced module pool. It does not touch the processing flags.
		/// </summary>
		public void CleanUpGenerator()
		{
			Debug.Log("Clear current design");

			if (currentDesign != null)
			{
				if(currentDesign.designType == EnuDesignType.Hero)
				{
					HeroEditor.Instance.ResetHero(false);
				}
			}

			currentDesign = null;
			_currentRequest = "";
			MeshManager.Instance.RemoveNonDefaultMeshes();
			HeroEditor.Instance.ClearEditorHero();
			// The module pool is disposed only when a DrawingManager exists.
			if(DrawingManager.Instance)
			{
				AdvanceModuleConfig clearModeConfig = new AdvanceModuleConfig()
				{
					moduleMode = AdvanceModuleMode.LoadInBackground
				};
				SubModuleConfigs clearModeSubmoduleConfigs = new SubModuleConfigs("AdvanceModuleLoader", clearModeConfig);
				ME_EventService.TriggerEvent("ME_OnDisposingSubmodule", new Custom.PriorityEventService.CustomEventData(clearModeSubmoduleConfigs));
			}
		}

		/// <summary>
		/// Exports the loaded design to PATH_EXPORT/&lt;uid&gt;/&lt;timestamp&gt;.stl and uploads
		/// it. Success resets the scene and clears the flags, while failure skips the item with the
		/// error message.
		/// </summary>
		private IEnumerator CreateSTLData_Local()
		{
			string globalUID = currentDesign.globalUID;
			EnuDesignType designType = currentDesign.designType;
			string destinationFolderpath = MakerAssets.PATH_EXPORT + globalUID;
			DirectoryInfo di_folder = new DirectoryInfo(destinationFolderpath);
			if(!di_folder.Exists)
			{
				di_folder.Create();
			}
			else // For safety...
			{
				// Only top-level files are deleted; subfolders stay.
				FileInfo[] files = di_folder.GetFiles();
				foreach (FileInfo file in files)
					file.Delete();
			}

			// The file name is the local time in yyyy-MM-dd-HH-mm-ss form.
			string stlFileName = System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".stl";
			string savedPath = destinationFolderpath + Path.DirectorySeparatorChar + stlFileName;

			// The export runs synchronously and reports success as a bool.
			bool exportStatus = STLExportService.Instance.StartImageMakerLoadedDesignSTLExportingProcess(designType, savedPath);
			yield return CreateSTLData_UploadProcess(savedPath, exportStatus, sendResult, string.Empty, (bool status, string errMsg) => 
			{
				if(status)
				{
					CleanUpGenerator();

					_isProcessing = false;
					_isProcessingWithMCut = false;
				}
				else
				{
					SkipCurrentDesign("CreateSTLData", errMsg);
				}
			});
		}

		/// <summary>
		/// Uploads a saved STL when status and shouldSendResult are true and meshTester is false,
		/// and turns a missing path or an empty or missing file into a failure. When the upload is
		/// skipped, status passes through with an empty message.
		/// </summary>
		private IEnumerator CreateSTLData_UploadProcess(string savedResultPath, bool status, bool shouldSendResult, string notes, Action<bool, string> onComplete = null)
		{
			string errorMessage = string.Empty;
			if(status && shouldSendResult && !meshTester)
			{
				if(!string.IsNullOrEmpty(savedResultPath))
				{
					FileInfo info = new FileInfo(savedResultPath);
					if (info.Exists && info.Length > 0)
					{
						FileStream fs = info.OpenRead();
						byte[] stlAsBytes = new byte[info.Length];
						fs.Read(stlAsBytes, 0, stlAsBytes.Length);
						fs.Close();

						// Waits for the upload call to finish; the design bounds size and
						// totalVolume go with the file.
						yield return SocialManager.Instance.SetDesignSTL(currentProduct.messageID, currentProduct.additionalID, 
							currentProduct.dequeueCount, DateTime.Now,
							stlAsBytes, false, usingVoxelGenForCurrentProduct, totalVolume, designBounds.size.x, designBounds.size.y, designBounds.size.z, notes, gameObject);
						errorMessage = "";
					}
					else
					{
						errorMessage = "STL file " + savedResultPath + " does not exist or is empty.";
						status = false;
					}
				}
				else
				{
					errorMessage = "STL file was not created.";
					status = false;
				}
			}
			// onComplete receives the final status and error text on every path.
			onComplete?.Invoke(status, errorMessage);
		}
	}
}
