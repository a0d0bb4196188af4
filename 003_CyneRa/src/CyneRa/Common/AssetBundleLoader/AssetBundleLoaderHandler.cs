/*
 * Serves asset bundle load requests that arrive as events on a serialized EventNotifier, and
 * answers on the same notifier. Awake subscribes and OnDestroy unsubscribes. Start initializes the
 * bundle manifest and keeps the object alive across scene loads. A request key picks a MEC
 * coroutine that loads a prefab or a texture from the bundle named bundleKey + "_" + assetName,
 * along with a companion "_hex_codes" text. Each wait is polled frame by frame under a timeout.
 * Results go out as "InstantiateGameObjectAsyncFinish" or "LoadTextureAsyncFinish" with the
 * caller's request ID, and only while the requesting object is still active in the hierarchy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MEC;
using AssetBundles;
using Custom.PriorityEventService;
using DataModel;
using CyneRa.Legacy;

namespace CyneRa.Common.AssetBundleLoader
{
    public class AssetBundleLoaderHandler : MonoBehaviour
    {
        /// <summary>
        /// Both the source of requests and the channel for results. It must be assigned in the
        /// Inspector, because Awake and OnDestroy dereference it without a null check.
        /// </summary>
        [SerializeField] private EventNotifier _assetBundleEventNotifier;
        
        /// <summary>
        /// Unity runs an IEnumerator Start as a coroutine, so this waits for Initialize to finish.
        /// </summary>
        private IEnumerator Start()
        {
            yield return StartCoroutine(Initialize());
        }

        protected void Awake()
        {
            InitEventListener(true);
        }

        protected void OnDestroy()
        {
            InitEventListener(false);
        }

        /// <summary>
        /// Removing the handler first means a repeated call with true still leaves exactly one
        /// subscription, and a call with false leaves none.
        /// </summary>
        private void InitEventListener(bool isAdd)
        {
            _assetBundleEventNotifier.OnEventNotified -= OnEventNotified;
            if (isAdd == true)
            {
                _assetBundleEventNotifier.OnEventNotified += OnEventNotified;
            }
        }

        private void OnEventNotified(string eventKey, object eventData)
        {
            if (string.IsNullOrEmpty(eventKey))
            {
                return;
            }

            // Keys other than these two, such as the Finish keys this class raises on the same
            // notifier, fall through and are ignored.
            switch (eventKey)
            {
                case "InstantiateGameObjectAsync":
                    StartInstantiateGameObjectAsync(eventData);
                    break;
                case "LoadTextureAsync":
                    StartLoadTextureAsync(eventData);
                    break;
            }
        }

        /// <summary>
        /// Marks the object persistent and sets the bundle source directory, then loads the
        /// manifest. A fresh manifest request starts again for as long as the previous one reports
        /// an error; a null request ends the loop.
        /// </summary>
        IEnumerator Initialize()
        {
            DontDestroyOnLoad(gameObject);
            AssetBundleManager.SetSourceAssetBundleDirectoryBase();
            AssetBundleLoadManifestOperation request = AssetBundleManager.Initialize();
            if (request != null)
            {
                yield return StartCoroutine(request);
            }

            while (request != null && request.WasError())
            {
                request = AssetBundleManager.Initialize();
                if (request != null)
                {
                    yield return StartCoroutine(request);
                }
            }

            yield return null;
        }

        private void StartInstantiateGameObjectAsync(object eventData)
        {
            // The payload must be a seven-element tuple with exactly these element types in this
            // order. Type patterns do not match null, so a null string or a null requestCaller
            // drops the request without any reply.
            if (!(eventData is (string requestID, string bundleKey, string assetName, string uid, MeshType meshType, int slotIndex, GameObject requestCaller)))
            {
                return;
            }

            Timing.RunCoroutine(InstantiateGameObjectAsync(requestID, bundleKey, assetName, uid, meshType, slotIndex, requestCaller));
        }
        
        private void StartLoadTextureAsync(object eventData)
        {
            // Same contract as the prefab request, with a six-element tuple; a null renderer or
            // caller also drops the request silently.
            if (!(eventData is (string requestID, string bundleKey, string assetName, string uid, SkinnedMeshRenderer rendererObject, GameObject requestCaller)))
            {
                return;
            }
            
            Timing.RunCoroutine(LoadTextureAsync(requestID, bundleKey, assetName, uid, rendererObject, requestCaller));
        }

        /// <summary>
        /// Seconds of unscaled time allowed for each separate wait. A prefab request that also
        /// loads its bundled hex text can therefore wait up to about twice this before giving up.
        /// </summary>
        [SerializeField] private float _timeOutSecond = 30;
        
        public IEnumerator<float> InstantiateGameObjectAsync(string requestID, string bundleKey, string assetName, string uid, MeshType meshType, int slotIndex, GameObject requestCaller)
        {
            // Bundle and asset names are derived from the pair: bundleKey "hair" with assetName
            // "bob01" loads asset "bob01" of type GameObject from bundle "hair_bob01".
            AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync(bundleKey + "_" + assetName, assetName, typeof(GameObject));
            if (request == null)
            {
                yield break;
            }

            float timer = 0;
            while (!request.IsDone())
            {
                if (timer > _timeOutSecond)
                {
                    Debug.LogError("InstantiateGameObjectAsync TIMEOUT ");
                    yield break;
                }

                // Unscaled delta time keeps the timeout in real seconds even when Time.timeScale
                // changes. Yielding float.NegativeInfinity is MEC's one-frame wait. On timeout
                // only an error is logged and no finish event is sent.
                timer += Time.unscaledDeltaTime;
                yield return float.NegativeInfinity;
            }

            GameObject prefab = request.GetAsset<GameObject>();
            if (prefab != null)
            {
                string hexText = string.Empty;
                // A file on disk under MakerAssets.PATH_HEX_CODES, named after the bundle plus
                // "_hex_codes", takes precedence over the text asset inside the bundle.
                if (new System.IO.FileInfo(MakerAssets.PATH_HEX_CODES + bundleKey + "_" + assetName + "_hex_codes").Exists)
                {
                    hexText = System.IO.File.ReadAllText(MakerAssets.PATH_HEX_CODES + bundleKey + "_" + assetName + "_hex_codes");
                }
                else
                {
                    request = AssetBundleManager.LoadAssetAsync(bundleKey + "_" + assetName, assetName + "_hex_codes", typeof(TextAsset));
                    if (request != null)
                    {
                        timer = 0;
                        while (!request.IsDone())
                        {
                            if (timer > _timeOutSecond)
                            {
                                Debug.LogError("InstantiateGameObjectAsync request hexText TIMEOUT ");
                                yield break;
                            }

                            timer += Time.unscaledDeltaTime;
                            yield return float.NegativeInfinity;
                        }

                        TextAsset result = request.GetAsset<TextAsset>();
                        // If the bundled text asset is missing, hexText stays an empty string and
                        // the finish event is still sent with it.
                        if (result)
                        {
                            hexText = result.text;
                        }
                    }
                }

                if (requestCaller != null && requestCaller.activeInHierarchy == true && hexText != null)
                {
                    // The loaded prefab itself is passed on, not an instance. Listeners must
                    // unpack the tuple in the order requestID, uid, meshType, slotIndex, hexText,
                    // prefab. If the prefab failed to load, nothing is sent.
                    _assetBundleEventNotifier.NotifyEvent("InstantiateGameObjectAsyncFinish", (requestID, uid, meshType, slotIndex, hexText, prefab));
                }
            }
        }

        public IEnumerator<float> LoadTextureAsync(string requestID, string bundleKey, string assetName, string uid, SkinnedMeshRenderer rendererObject, GameObject requestCaller)
        {
            // The texture comes from the same bundle as the prefab would, under the asset name
            // assetName + "_tex".
            AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync(bundleKey + "_" + assetName, assetName + "_tex", typeof(Texture));
            if (request == null)
            {
                yield break;
            }

            float timer = 0;
            while (!request.IsDone())
            {
                if (timer > _timeOutSecond)
                {
                    Debug.LogError("LoadTextureAsync TIMEOUT");
                    yield break;
                }

                timer += Time.unscaledDeltaTime;
                yield return float.NegativeInfinity;
            }

            Texture tex = request.GetAsset<Texture>();
            if (tex != null)
            {
                // Here the hex text is read only from the bundle, never from a file on disk.
                request = AssetBundleManager.LoadAssetAsync(bundleKey + "_" + assetName, assetName + "_hex_codes", typeof(TextAsset));
                if (request == null)
                {
                    yield break;
                }

                timer = 0;
                while (!request.IsDone())
                {
                    if (timer > _timeOutSecond)
                    {
                        Debug.LogError("LoadTextureAsync request hexText  TIMEOUT");
                        yield break;
                    }

                    timer += Time.unscaledDeltaTime;
                    yield return float.NegativeInfinity;
                }

                TextAsset textAsset = request.GetAsset<TextAsset>();

                // A missing hex text asset means no event at all, whereas a missing texture is
                // still reported in the branch below.
                if (requestCaller != null && requestCaller.activeInHierarchy == true && textAsset != null)
                {
                    _assetBundleEventNotifier.NotifyEvent("LoadTextureAsyncFinish", (requestID, uid, assetName, rendererObject, tex, textAsset));
                }
            }
            else if (requestCaller != null && requestCaller.activeInHierarchy == true)
            {
                // A bundle with no such texture is reported with none, so the caller can count the
                // part as finished.
                _assetBundleEventNotifier.NotifyEvent("LoadTextureAsyncFinish", (requestID, uid, assetName, rendererObject, tex, (TextAsset)null));
            }
        }
    }
}
