/*
 * Runs mesh boolean operations through a native wrapper, executing each pairwise boolean as a
 * queued thread job and chaining many of them inside MEC coroutines. MultiCCBoolean applies every
 * cut input to the source pieces, and MultiCCUnion merges a list of inputs into as few bodies as
 * it can. Both coroutines first classify each pair with InOutQuery and call AsyncBoolean only for
 * a standard intersection. They then poll IsBooleanInternalProcessing once per frame until a
 * completion callback clears it. Steps pass results through the static ProcessedMeshResults list
 * and the coroutineError string, so AsyncBoolean accepts one boolean at a time, and
 * CancelOperation kills the tracked coroutines and asks the native side to stop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using MEC;
using Custom.Tool;
using UnityThreadJobManager = Custom.Tool.UnityThreadJobManager;

namespace MCut_Dotnet
{
    /// <summary>
    /// Works as a scene singleton, but nearly all of its state is static, so every running
    /// coroutine and callback shares the same flags, result list and error string.
    /// </summary>
    public class MCutController : MonoBehaviour
    {
        /// <summary>
        /// Holds the first component to run Awake; any later duplicate removes itself there.
        /// </summary>
        public static MCutController Instance;
        /// <summary>
        /// Raised on the Unity main thread with the native progress value clamped to 0..99.
        /// </summary>
        public static Action<float> OnProgressChanged;
        /// <summary>
        /// Raised directly from MultiCCUnionInternal with a 0..1 fraction derived from how many
        /// inputs have left the queue.
        /// </summary>
        public static Action<float> OnMutiCCUnionProgressChanged;

        /// <summary>
        /// Shared error channel, where empty means the last step succeeded. Failure callbacks write
        /// it, and the coroutines read it after each wait for a boolean.
        /// </summary>
        public static string coroutineError;

        /// <summary>
        /// Singleton tag for MultiCCBoolean. It is started with SingletonBehavior.Wait, so a second
        /// call waits for the running one instead of replacing it.
        /// </summary>
        public const string MultiCCBooleanActionTag = "MultiCCBoolean";
        /// <summary>
        /// Singleton tag for MultiCCUnion. It is started with SingletonBehavior.Overwrite, so a new
        /// union call kills a union still running.
        /// </summary>
        public const string MultiCCUnionActionTag = "MultiCCUnion";

        /// <summary>
        /// Becomes true in Start once the native progress callback is registered. The _Triangulated
        /// and _Polygon connectivity checks return false until then.
        /// </summary>
        public static bool HasInitialized {get; private set;}=false;
        /// <summary>
        /// Acts both as the lock and as the flag the coroutines poll. AsyncBoolean sets it when it
        /// accepts a job, and every completion path resets it.
        /// </summary>
        public static bool IsBooleanInternalProcessing {get; private set;} = false; 
        /// <summary>
        /// Set by CancelOperation only while a boolean is running. It is reset by the completion
        /// callbacks and at the start of MultiCCBoolean and MultiCCUnion.
        /// </summary>
        public static bool IsCancelling {get; private set;}=false;
        /// <summary>
        /// True from the first real merge step of MultiCCUnionInternal until its wrapped completion
        /// callback runs.
        /// </summary>
        public static bool IsMultiCCUnionActive {get; private set;}=false;
        /// <summary>
        /// Set by CancelMultiCCUnionOperation and checked by MultiCCUnionInternal before each step,
        /// after each boolean and during the final rebuild.
        /// </summary>
        public static bool IsCancellingMultiCCUnion {get; private set;}=false;

        /// <summary>
        /// Holds every handle returned by MultiCCBoolean and MultiCCUnion. Only CancelOperation
        /// empties it, so finished handles stay in it until a cancel.
        /// </summary>
        public static List<CoroutineHandle> OperationQueue{get; private set;} = new List<CoroutineHandle>();

        /// <summary>
        /// Since finished handles remain in OperationQueue, this checks IsRunning on each handle
        /// rather than the count. It returns true if any of them is still running.
        /// </summary>
        public static bool IsBooleanSystemInUse
        {
            get
            {
                if (OperationQueue.Count==0) return false;

                foreach (var each in OperationQueue)
                {
                    if (each.IsRunning) return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Holds the output of the latest boolean step and, at the end, the list handed to the
        /// completion callbacks. The success callbacks clear the current instance before replacing
        /// it, so callers must copy a returned list if they need it beyond the next operation.
        /// </summary>
        public static List<TriangleMeshResult> ProcessedMeshResults{get; private set;} = new List<TriangleMeshResult> ();

        /// <summary>
        /// Keeps only the first instance. Destroy(this) removes only this component, not its
        /// GameObject.
        /// </summary>
        private void Awake()
        {
            if (Instance != null)
            {
                Destroy(this);
                return;
            }
            Instance = this;

            // Prepares UnityThreadJobManager, whose ExecuteInUpdate is used by
            // ProgressChangeListener to reach the main thread.
            UnityThreadJobManager.InitUnityThread(false);
        }

        private void Start()
        {
            // Registers the native progress callback once. HasInitialized is set only after this
            // call returns.
            MCut_Wrapper_Dotnet.SetCallback(new MCut_Wrapper_Dotnet.CSCALLBACK(ProgressChangeListener));
            HasInitialized = true; 
        }

        /// <summary>
        /// Called by the native wrapper with a progress value. It defers the event to the Unity
        /// update loop, so OnProgressChanged listeners run on the main thread.
        /// </summary>
        public static void ProgressChangeListener(ref int progress)
        {
            // Keeps the reported value below 100. For example, 120 becomes 99 and -5 becomes 0, so
            // completion is announced by the job callbacks, not by progress.
            float clampedProgress = Mathf.Clamp(progress, 0, 99);

            // The clamped value is captured by the closure, so the queued action still reports it
            // even if the native side has moved on.
            UnityThreadJobManager.ExecuteInUpdate(()=>
            {
                OnProgressChanged?.Invoke(clampedProgress);
            });
        }


        /// <summary>
        /// Begin the internal process of cancellation request
        /// </summary>
        public static bool CancelOperation()
        {
            // Kills every tracked coroutine, including those that already finished, then forgets
            // all handles.
            if (OperationQueue!=null && OperationQueue.Count>0)
            {
                foreach (var op in OperationQueue)
                {
                    MEC.Timing.KillCoroutines(op);
                }
                OperationQueue.Clear();
            }
        
            // Sends the native cancel request only once per running boolean. IsCancelling stays
            // true until OnAsyncBooleanComplete or a success or failure callback resets it.
            if (IsBooleanInternalProcessing && IsCancelling == false)
            {
                IsCancelling = true;
                MCut_Wrapper_Dotnet.CancelOperation();
            }

            // Returns true only while a native cancellation is pending. It returns false when no
            // boolean was running, even though the coroutines were still killed.
            return IsCancelling;
        }

        /// <summary>
        /// Sets the union-specific flag first so MultiCCUnionInternal sees it, then runs the
        /// general cancel. Returns false when no union is active.
        /// </summary>
        public static bool CancelMultiCCUnionOperation()
        {
            if (IsMultiCCUnionActive && IsCancellingMultiCCUnion == false)
            {
                IsCancellingMultiCCUnion = true;
                CancelOperation();
            }

            return IsCancellingMultiCCUnion;
        }


        /// <summary>
        /// Internal coroutine applying every cut input to every source input
        /// </summary>
        /// <param name="srcInputs"></param>
        /// <param name="cutInputs"></param>
        /// <param name="doAction"></param>
        IEnumerator<float> MultiCCBooleanInternal(MCutInput[] srcInputs, MCutInput[] cutInputs, McutOperationType doAction, McutVersionType mcutVersionType, float minVolumeResult = 1, Action<List<TriangleMeshResult>,string> onMultiCCBooleanComplete = null,bool ignoreNonCriticalError=true)
        {
            // Rejects Union because this loop handles one cutter at a time. The callback receives
            // a null list and the error, and merging is left to MultiCCUnion.
            if (doAction == McutOperationType.Union)
            {
                coroutineError = "MultiCCBoolean Error: Use Union method instead...";

                onMultiCCBooleanComplete?.Invoke(null, coroutineError);
                yield break;
            }

            // Empty source or cut arrays end the run with a null list and an error that gives both
            // counts.
            if (srcInputs.Length ==0 || cutInputs.Length == 0)
            {
                coroutineError = "MultiCCBoolean Error: Empty source or cut... src count: "+ srcInputs.Length + 
                    " cut count: "+ cutInputs.Length;

                onMultiCCBooleanComplete?.Invoke(null, coroutineError);
                yield break;
            }

            //Debug log
            string queueNameStr = "";
            foreach (var input in srcInputs)
            {
                queueNameStr += input.TargetName + "-";
            }
            queueNameStr += "cutby-";
            foreach (var input in cutInputs)
            {
                queueNameStr += input.TargetName + "-";
            }

            // Clears the shared error for this run. tempFailedPairError keeps the message of the
            // last failed pair so it can be reported at the end even after later pairs succeed.
            coroutineError = string.Empty;
            string tempFailedPairError = string.Empty;

            // currentSourceInputQueue holds the pieces the current cutter is applied to.
            // nextSourceInputQueue collects what each cutter produces, and finalResults gathers
            // the pieces that will be rebuilt into meshes.
            List<MCutInput> currentSourceInputQueue = new List<MCutInput>();
            List<MCutInput> nextSourceInputQueue = new List<MCutInput>();
            List<MCutInput> finalResults = new List<MCutInput>();

            currentSourceInputQueue.AddRange(srcInputs);

            // Sort queue to keep a deterministic processing order
            MCutHelper.SortMeshQueue(currentSourceInputQueue, out string middleDebug);


            // The outer loop, going through every cut mesh
            for (int cutIndex = 0; cutIndex < cutInputs.Length; cutIndex++)
            {
                // Cancellation is checked before each cutter, after each boolean and during the
                // final rebuild. Each check ends the run with a null list.
                if (IsCancelling)
                {
                    coroutineError = "MultiCCBoolean Error: User cancelled";

                    onMultiCCBooleanComplete?.Invoke(null, coroutineError);
                    yield break;
                }

                MCutInput tempCurrentCutInput = cutInputs[cutIndex];
                // The cutter is validated once per outer pass, and that validated copy is used
                // against every source piece.
                tempCurrentCutInput = MCutHelper.ValidateInput(tempCurrentCutInput, true);    

                // The inner loop, going through every currently built source meshes
                for (int sourceIndex = 0; sourceIndex < currentSourceInputQueue.Count; sourceIndex++)
                {
                    var tempCurrentSourceInput = currentSourceInputQueue[sourceIndex];
                    // Each source is validated here, which is why InOutQuery below is called with
                    // ignoreValidation set to true, avoiding a second validation.
                    tempCurrentSourceInput = MCutHelper.ValidateInput(tempCurrentSourceInput, true);

                    // Captured before the boolean so output pieces, which have no transform, still
                    // carry the scale of their parents for the later volume test.
                    var tempParentMaxLossyScale = MCutHelper.GetReferredLossyScale(tempCurrentSourceInput, tempCurrentCutInput);

                    // Classifies the pair first, so the costly native boolean runs only for the
                    // StandardIntersection case.
                    var inOutResult = InOutQuery(tempCurrentSourceInput, tempCurrentCutInput, mcutVersionType, true);

                    switch (inOutResult)
                    {
                        // Both meshes' surfaces cross, so a real boolean is needed. AsyncBoolean
                        // is told not to rebuild Unity meshes, because surviving pieces are
                        // rebuilt once at the end.
                        case InOutQueryResultType.StandardIntersection:

                            coroutineError = string.Empty;
                            AsyncBoolean(tempCurrentSourceInput, tempCurrentCutInput, doAction,
                            OnBooleanSuccessInternal,
                            OnBooleanFailedInternal,
                            mcutVersionType,false);
                    
                            // 1. Wait for boolean to be complete
                            while (IsBooleanInternalProcessing)
                            {
                                // Yields one frame per poll. OnBooleanSuccessInternal or
                                // OnBooleanFailedInternal releases the flag when the job ends.
                                yield return Timing.WaitForOneFrame;
                            }

                            // 2. Check for cancellation
                            if (IsCancelling)
                            {
                                coroutineError = "MultiCCBoolean Error: User cancelled";

                                onMultiCCBooleanComplete?.Invoke(null, coroutineError);
                                yield break;
                            }

                            // 3. Split mutiple cc results into queue
                            if (string.IsNullOrEmpty(coroutineError))
                            {
                                // Every connected component of the result becomes its own source
                                // for the next cutter. For example, source "A" subtracted by cut
                                // "B" that splits into two pieces yields "A_Subtraction_B_0" and
                                // "A_Subtraction_B_1".
                                if (ProcessedMeshResults != null && ProcessedMeshResults.Count > 0)
                                {
                                    for (int i = 0; i < ProcessedMeshResults.Count; i++)
                                    {
                                        if (ProcessedMeshResults[i] != null)
                                        {
                                            MCutInput nextInput = new MCutInput();
                                            nextInput.TargetName = string.Format(
                                                "{0}_{1}_{2}_{3}",
                                                tempCurrentSourceInput.TargetName,
                                                doAction,
                                                tempCurrentCutInput.TargetName,
                                                i);
                                            // Vertices from the native result are already in world
                                            // space, so no transform is attached and IsWorldSpace
                                            // is set to true.
                                            nextInput.ShapeTransform = null;
                                            nextInput.Verts = ProcessedMeshResults[i].MeshVertices;
                                            nextInput.PolygonIndices = ProcessedMeshResults[i].MeshIndices;
                                            nextInput.ObjString = ProcessedMeshResults[i].ObjString;
                                            nextInput.IsWorldSpace = true;
                                            nextInput.ReferredLossyScale = tempParentMaxLossyScale;

                                            nextSourceInputQueue.Add(nextInput);                                            
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Kept for the batch, as the next pair resets coroutineError.
                                tempFailedPairError = coroutineError;
                            }
                            break;
                        // The source lies entirely within the cutter, so no boolean is run.
                        // Subtraction drops the source, and intersection keeps the source
                        // unchanged.
                        case InOutQueryResultType.SourceInsideCut:

                            if (doAction == McutOperationType.Subtraction)
                            {
                                // Do not add since sourceMesh is inside cutMesh.
                            }
                            else if (doAction == McutOperationType.Intersection)
                            {
                                // Add sourceMesh into queue since sourceMesh is inside cutMesh.
                                nextSourceInputQueue.Add(tempCurrentSourceInput);
                            }
                            else if (doAction == McutOperationType.Union)
                            {
                                // Add cutMesh into queue since sourceMesh is inside cutMesh.
                                nextSourceInputQueue.Add(tempCurrentCutInput);
                            }
                            else
                            {
                                Debug.LogError($"MultiBoolean: Unsupported McutOperationType {doAction}");
                            }

                            break;
                        // The cutter lies entirely within the source. Subtraction keeps the source
                        // as it is, and intersection keeps the cutter itself as the overlapping
                        // volume.
                        case InOutQueryResultType.CutInsideSource:

                            if (doAction == McutOperationType.Subtraction)
                            {
                                // Add sourceMesh into queue since cutMesh is inside sourceMesh.
                                // But subtraction discard inversed normal geometry
                                // e.g. 5 dim box - 3 dim sphere = 5 dim box
                                nextSourceInputQueue.Add(tempCurrentSourceInput);
                            }
                            else if (doAction == McutOperationType.Intersection)
                            {
                                // Add cutMesh into queue since cutMesh is inside sourceMesh.
                                nextSourceInputQueue.Add(tempCurrentCutInput);
                            }
                            else if (doAction == McutOperationType.Union)
                            {
                                // Enhance stability, fall back to original version.
                                // Add sourceMesh into queue since cutMesh is inside sourceMesh.
                                nextSourceInputQueue.Add(tempCurrentSourceInput);
                            }
                            else
                            {
                                Debug.LogError($"MultiBoolean: Unsupported McutOperationType {doAction}");
                            }

                            break;
                        // The meshes are disjoint. Subtraction keeps the source untouched, and
                        // intersection contributes nothing for this pair.
                        case InOutQueryResultType.NoIntersection:

                            if (doAction == McutOperationType.Subtraction)
                            {
                                // Add sourceMesh into queue since no intersection between cutMesh and sourceMesh.
                                nextSourceInputQueue.Add(tempCurrentSourceInput);
                            }
                            else if (doAction == McutOperationType.Intersection)
                            {   
                                // If intersection operation, then all outputs should be discard
                            }
                            else if (doAction == McutOperationType.Union)
                            {   
                                // In the union operation, geometry without any intersection should stay in final result.
                                nextSourceInputQueue.Add(tempCurrentSourceInput);
                            }
                            else
                            {
                                Debug.LogError($"MultiBoolean: Unsupported McutOperationType {doAction}");
                            }
                            break;
                        // Any other reply is logged. With ignoreNonCriticalError true the run
                        // continues, but this source piece is not carried into
                        // nextSourceInputQueue.
                        case InOutQueryResultType.Unknown:
                        default:

                            Debug.LogError("MultiBoolean: Unsupported InOutQueryResultType");

                            if (ignoreNonCriticalError == false)
                            {
                                coroutineError = "MultiBoolean: Unsupported InOutQueryResultType";

                                onMultiCCBooleanComplete?.Invoke(null, coroutineError);
                                yield break;
                            }
                            break;
                    }

                }

                // Yields one frame between cutters so a long batch spreads over frames.
                yield return Timing.WaitForOneFrame;


                // For intersection, currentSourceInputQueue is never replaced, so each cutter is
                // applied to the original sources. For example, sources S1 and S2 with cutters C1
                // and C2 collect S1∩C1, S2∩C1, S1∩C2 and S2∩C2.
                if (doAction == McutOperationType.Intersection)
                {       
                    // Intersection must be processed cut by cut, since itails process in linear sequence.
                    finalResults.AddRange(nextSourceInputQueue);
                    nextSourceInputQueue.Clear();
                }
                else
                {
                    // Subtraction and Union need to process them cut by cut, this it dose not required remnants in prevous queue to be 
                    // processing portion...
                    if (cutIndex == cutInputs.Length - 1)
                    {
                        // Reach the last cut operator, merge both list, then clear source queue
                        finalResults.AddRange(nextSourceInputQueue);
                    }
                    else
                    {
                        // For subtraction, the survivors of this cutter become the sources for the
                        // next one. For example, with cutters C1 and C2, only (S−C1)−C2 pieces
                        // reach finalResults after the last cutter.
                        if (nextSourceInputQueue.Count> 0)
                        {
                            // The old pieces are dropped because every one of them has either been
                            // replaced by its outputs or intentionally discarded.
                            currentSourceInputQueue.Clear();

                            // Treat the results by operation type and cut mesh intersections , then sort by name 
                            currentSourceInputQueue.AddRange(nextSourceInputQueue);
                            
                            // Sorted again so the next cutter meets the pieces in the same
                            // deterministic order as on the first pass.
                            MCutHelper.SortMeshQueue(currentSourceInputQueue, out middleDebug);

                            // Emptied so the next cutter's outputs are not mixed with this
                            // cutter's outputs.
                            nextSourceInputQueue.Clear();
                        }
                        else
                        {
                            // Deadending during the process, meaning no more meshes left after split
                            break;                            
                        }
                        

                    }

                
                }

            }// end of outer loop ... goes through every cut mesh

            // Cleared before the final meshes are added. This same list object is what the
            // completion callback receives.
            ProcessedMeshResults.Clear();

            MCutHelper.SortMeshQueue(finalResults, out string log2);

            // Converts each surviving piece into a rebuilt Unity mesh. This is the only rebuild in
            // the MultiCCBoolean path.
            for (int index = 0; index < finalResults.Count; index ++ )
            {
                if (IsCancelling)
                {
                    coroutineError = "MultiCCBoolean Error: User cancelled";

                    onMultiCCBooleanComplete?.Invoke(null, coroutineError);
                    yield break;
                }

                // Created from the input description. Its vertex data is parsed and the mesh is
                // built on the next two lines.
                TriangleMeshResult tempResult = new TriangleMeshResult(finalResults[index],false, false);

                MCutHelper.ValidateAndParseVertexData(tempResult);
                ObjToMeshHelper.RebuildMesh(ref tempResult);

                // Keeps only pieces whose computed volume, scaled by the carried lossy scale,
                // exceeds minVolumeResult. With the default of 1, a piece measuring 0.4 is
                // dropped.
                if (MCutHelper.GetReversedVolumeOfMesh(tempResult.TriangulatedMesh, tempResult.ReferredLossyScale) > minVolumeResult)
                {
                    ProcessedMeshResults.Add(tempResult);
                }
                else
                {
                    // Discarded pieces destroy their freshly built Mesh so it is not left
                    // allocated on the Unity side.
                    UnityEngine.Object.Destroy(tempResult.TriangulatedMesh);
                }
            }

            // Return results
            coroutineError = tempFailedPairError;
            // A non-empty error alongside a non-null list means some pairs failed but the
            // remaining pieces were still produced.
            onMultiCCBooleanComplete?.Invoke(ProcessedMeshResults, coroutineError);
        }


        /// <summary>
        /// To execute one boolean, must wrap inside of thread
        /// </summary>
        /// <param name="srcMCutInput"></param>
        /// <param name="cutMCutInput"></param>
        /// <param name="doAction"></param>
        private bool AsyncBoolean(MCutInput srcMCutInput, MCutInput cutMCutInput, McutOperationType doAction, Action<List<TriangleMeshResult>> onSuccess, Action<string> onFail,
            McutVersionType mcutVersionType, bool autoRebuildMesh = true)
        {
            // Refuses to start while another boolean is in flight. It returns false without
            // calling either callback.
            if (IsBooleanInternalProcessing == true) return false;
            // The lock is taken before queueing, so the flag is already set when the coroutine
            // starts polling.
            IsBooleanInternalProcessing = true;

            // A fresh job is built for each call, and the two inputs and the operation are bound
            // to it by Initialize.
            MCutJob job = new MCutJob();

            // Assign input values for this job
            job.Initialize(srcMCutInput, cutMCutInput, doAction, mcutVersionType);

            // Add this job into Job Queue, hook up onComplete with OnAsyncBooleanComplete
            CustomThreadJobSystem.Instance.QueueJob(job, (state, retJob) =>
            {
                // Forwards the job's final state together with the caller's callbacks and the
                // rebuild choice.
                OnAsyncBooleanComplete(state, retJob, onSuccess, onFail, autoRebuildMesh);
            });

            // True only means the job was queued. Success or failure arrives later through the
            // callbacks.
            return true;
        }


        /// <summary>
        /// Reads the static MCutJob.MCutResult and MCutJob.ErrorMsg rather than the job argument,
        /// which relies on the single-job lock from AsyncBoolean.
        /// </summary>
        private void OnAsyncBooleanComplete(JobState state, CustomNativeJob job, Action<List<TriangleMeshResult>> onSuccessAction, Action<string> onFailAction, bool autoRebuildMesh)
        {   
            // Any state other than Completed is reported as a failure, and both control flags are
            // released.
            if (state !=JobState.Completed)
            {
                onFailAction?.Invoke("Action cancelled or interrupted");

                IsCancelling = IsBooleanInternalProcessing = false;
                return;
            }

            // Treats a null or empty result, or any error text at all, as a failure, even if some
            // meshes were returned.
            if (MCutJob.MCutResult == null || MCutJob.MCutResult.Count == 0 || string.IsNullOrEmpty(MCutJob.ErrorMsg) == false)
            {
                onFailAction?.Invoke(MCutJob.ErrorMsg);

                IsCancelling = IsBooleanInternalProcessing = false;
                return;
            }

            // Check winding order first... to preprocess the result in case of imbalanced winding...
            for (int resultIndex = 0; resultIndex < MCutJob.MCutResult.Count; resultIndex++)
            {
                // A cancel requested mid-processing stops the loop. The remaining items stay
                // unprocessed, and the failure branch below reports the cancel.
                if (IsCancelling==true)
                {   
                    break;
                }

                // Null entries are skipped here but stay in the list passed to onSuccess.
                // MultiCCBooleanInternal checks for them, and MultiCCUnionInternal checks only the
                // count.
                if (MCutJob.MCutResult[resultIndex] == null)
                {
                    continue;
                }

                
                TriangleMeshResult itemResult = MCutJob.MCutResult[resultIndex];           

                // Parses the vertex data first, since the winding check below reads MeshVertices.
                MCutHelper.ValidateAndParseVertexData(itemResult);

                 // winding order validate
                WindOrderType windingOrder = MCutHelper.GetMeshWindingOrder(itemResult.MeshVertices.ToArray(), itemResult.MeshIndices);
                // Reverses the indices of any result whose winding is not clockwise, so every
                // result is clockwise, the order Unity treats as front-facing.
                if (windingOrder != WindOrderType.CW)
                {   
                    itemResult.MeshIndices = MCutHelper.ReverseWindingOrder(itemResult.MeshIndices);
                }

                // The coroutines pass false here and rebuild meshes themselves after filtering or
                // merging.
                if (autoRebuildMesh)
                {
                    ObjToMeshHelper.RebuildMesh(ref itemResult);
                }
            }

            // A cancel that arrives during post-processing is reported through onFailAction, even
            // though the native job completed.
            if (IsCancelling == false)
            {
                onSuccessAction?.Invoke(MCutJob.MCutResult);
            }
            else
            {
                onFailAction?.Invoke("Warning: Boolean Operation has been cancelled");
            }

            // The flags are released only after the callbacks run, so a coroutine cannot resume
            // between a callback and this reset.
            IsCancelling = IsBooleanInternalProcessing =  false;
        }



        /// <summary>
        /// Clears the previous list instance, which empties any list handed out earlier, then
        /// stores a copy of the new results.
        /// </summary>
        private void OnBooleanSuccessInternal(List<TriangleMeshResult> retMeshes)
        {       
            ProcessedMeshResults.Clear();
            ProcessedMeshResults = new List<TriangleMeshResult> (retMeshes);

            IsCancelling = IsBooleanInternalProcessing  = false;
        }

        /// <summary>
        /// Records the message for the polling coroutine and empties the results so a stale list is
        /// never read as this step's output.
        /// </summary>
        private void OnBooleanFailedInternal(string errMsg)
        {
            coroutineError = errMsg;

            ProcessedMeshResults.Clear();
            IsCancelling = IsBooleanInternalProcessing = false;         
        }




        // External call
        public CoroutineHandle MultiCCBoolean(MCutInput[] srcInputs, MCutInput[] cutInputs, McutOperationType doAction, McutVersionType mcutVersionType,
            float minVolumeResult =1, Action<List<TriangleMeshResult>, string> onMultiCCBooleanComplete=null, bool ignoreNonCriticalError = true)
        {
            // Clears a cancel flag left over from an earlier run, so the new coroutine is not
            // stopped at its first check.
            IsCancelling=false;

            // With SingletonBehavior.Wait, a call made while another MultiCCBoolean runs starts
            // after that one finishes.
            CoroutineHandle cHandle = Timing.RunCoroutineSingleton(
                MultiCCBooleanInternal(srcInputs, cutInputs, doAction, mcutVersionType,
                minVolumeResult, onMultiCCBooleanComplete, ignoreNonCriticalError),
                MultiCCBooleanActionTag, SingletonBehavior.Wait);

            // Tracked so CancelOperation can kill the coroutine.
            OperationQueue.Add(cHandle);

            return cHandle;
        }

        /// <summary>
        /// Resets both cancel flags, then starts the union with Overwrite, so a previous union
        /// coroutine still running is killed.
        /// </summary>
        public CoroutineHandle MultiCCUnion (List<MCutInput> srcMCutInputs, McutVersionType mcutVersionType, Action<List<TriangleMeshResult>,string> onMultiCCUnionComplete)
        {
            IsCancelling = false;
            IsCancellingMultiCCUnion = false;

            CoroutineHandle cHandle = Timing.RunCoroutineSingleton(MultiCCUnionInternal(srcMCutInputs, mcutVersionType, onMultiCCUnionComplete), 
                MultiCCUnionActionTag, SingletonBehavior.Overwrite);

            OperationQueue.Add(cHandle);

            return cHandle;
        }


        /// <summary>
        /// Keeps one accumulator body and scans the remaining inputs against it. A merge into one
        /// body, or a source that encloses the accumulator, replaces the accumulator and restarts
        /// the scan. A scan that ends without change emits the accumulator and takes the next
        /// remaining input.
        /// </summary>
        private IEnumerator<float> MultiCCUnionInternal(List<MCutInput> srcMCutInputs, McutVersionType mcutVersionType, Action<List<TriangleMeshResult>, string> onMultiCCUnionComplete)
        {   
            // With fewer than two inputs it only sets coroutineError and stops. The completion
            // callback is not invoked, and IsMultiCCUnionActive stays false.
            if(srcMCutInputs.Count == 0 || srcMCutInputs.Count == 1)
            {
                coroutineError = "MultiCCUnion: nothing to perform union operation";
                yield break;
            }

            IsMultiCCUnionActive = true;

            coroutineError = string.Empty;
            int inputTotalCount = srcMCutInputs.Count;

            // Clear all control state after boolean complete
            Action<List<TriangleMeshResult>, string> tempClonedCallback = onMultiCCUnionComplete;
            // Wraps the caller's callback so every exit through it first clears all four control
            // flags.
            onMultiCCUnionComplete = (tempResults, tempErrorMsg) =>
            {
                IsCancelling  = IsBooleanInternalProcessing = IsMultiCCUnionActive = IsCancellingMultiCCUnion = false;
                tempClonedCallback?.Invoke( tempResults, tempErrorMsg );
            };
            

            // Inputs are keyed by UniqueId, so two inputs with the same id make Dictionary.Add
            // throw.
            Dictionary<string, MCutInput> processCandidateDictionary = new Dictionary<string, MCutInput>();
            // Copy from src meshes to cached dictionary
            foreach (var input in srcMCutInputs)
            {
                processCandidateDictionary.Add(input.UniqueId, input);
            }

            // The key list is the queue of inputs still waiting to be merged. Inputs are removed
            // from it as they are consumed, dropped or emitted.
            List<string> currentProcessKeyQueue = new List<string>(processCandidateDictionary.Keys);
            List<TriangleMeshResult> finalResults = new List<TriangleMeshResult>();

            OnMutiCCUnionProgressChanged?.Invoke(0);


            // The first key becomes the initial accumulator and leaves the queue.
            string nextProcessingId = currentProcessKeyQueue[0];
            var currentCutInput = processCandidateDictionary[nextProcessingId];
            currentProcessKeyQueue.Remove(nextProcessingId);
            // Assuming vertices from source point are in world space
            if (currentCutInput.IsWorldSpace == false)
            {
                currentCutInput = MCutHelper.FromLocalToWorld(currentCutInput);
            }

            // Any non-empty value here stops the loop, but bodies already in finalResults are
            // still rebuilt and returned.
            string errorMsgInProcess = string.Empty;

            // The inner loop, going through every currently built source meshes
            for (int sourceIndex = 0; sourceIndex < currentProcessKeyQueue.Count;)
            {
                // Checked before each step, so a cancel requested between booleans stops at the
                // next step with a null result.
                if (IsCancellingMultiCCUnion)
                {
                    errorMsgInProcess = "MultiCCUnion: Operation Cancelled...";

                    onMultiCCUnionComplete?.Invoke(null, errorMsgInProcess);
                    yield break;
                }

                // update progress with approximation, counter downs while processCandidate count downs...
                int completedCount = inputTotalCount - currentProcessKeyQueue.Count;
                // Gives an approximate progress value. For example, with 5 inputs and 2 still
                // queued, it reports (5−2)/5 = 0.6.
                float progress = (inputTotalCount > 0) ? Mathf.Clamp01((float)completedCount / inputTotalCount) : 0f;
                OnMutiCCUnionProgressChanged?.Invoke(progress);

                // The loop advances sourceIndex manually, and each case below decides whether it
                // steps forward or restarts at 0.
                var currenSourceKey = currentProcessKeyQueue[sourceIndex];
                var tempCurrentSourceInput = processCandidateDictionary[currenSourceKey];

                // Assuming vertices from source point are in world space
                if (tempCurrentSourceInput.IsWorldSpace == false)
                {
                    // Converted to world space so both meshes are compared in the same frame.
                    tempCurrentSourceInput = MCutHelper.FromLocalToWorld(tempCurrentSourceInput);
                }

                // Unlike MultiCCBooleanInternal, this call lets InOutQuery validate both inputs.
                var inOutResult = InOutQuery(tempCurrentSourceInput, currentCutInput, mcutVersionType);

                switch (inOutResult)
                {
                    case InOutQueryResultType.StandardIntersection:

                        // (1) Baking union process
                        // To boolean include wait process for previous processing.
                        AsyncBoolean(tempCurrentSourceInput, currentCutInput, McutOperationType.Union,
                            OnMultiCCUnionPartialSuccess, OnMultiCCUnionPartialFailed, mcutVersionType, autoRebuildMesh: false);

                        // Also stops waiting once IsCancelling is set, so a cancel is noticed
                        // without waiting for the job callback.
                        while (IsBooleanInternalProcessing == true && IsCancelling == false)
                        {
                            yield return Timing.WaitForOneFrame;
                        }

                        if (IsCancellingMultiCCUnion)
                        {
                            errorMsgInProcess = "MultiCCUnion: Operation Cancelled...";

                            onMultiCCUnionComplete?.Invoke(null, errorMsgInProcess);
                            yield break;
                        }

                        // coroutineError is cleared only at the start of the run, so any failure
                        // message stays set and ends the loop below.
                        if (string.IsNullOrEmpty(coroutineError) == true)
                        {
                            // Only a single-body union replaces the accumulator. A result of
                            // several pieces is not used, and the source stays queued for a later
                            // accumulator.
                            if (ProcessedMeshResults != null && ProcessedMeshResults.Count==1)
                            {
                                // Built in world space from the merged mesh. This becomes the new
                                // accumulator for the rest of the scan.
                                MCutInput partialResultInput = new MCutInput();
                                partialResultInput.ShapeTransform = null;
                                partialResultInput.TargetName = ProcessedMeshResults[0].meshName;
                                partialResultInput.Verts =  ProcessedMeshResults[0].MeshVertices;
                                partialResultInput.DoubleVerts= ProcessedMeshResults[0].MeshDoubleVerts;
                                partialResultInput.PolygonIndices= ProcessedMeshResults[0].MeshIndices;
                                partialResultInput.ObjString= ProcessedMeshResults[0].ObjString;
                                partialResultInput.IsWorldSpace = true;

                                // Reset new cutter
                                currentProcessKeyQueue.Remove(currenSourceKey);
                                nextProcessingId = partialResultInput.UniqueId;
                                currentCutInput =  partialResultInput;

                                // Reset index to 0 and recall boolean...
                                sourceIndex = 0;  
                            }
                            else
                            {
                                // Move to next piece    
                                sourceIndex ++;
                            }

                        }
                        else
                        {
                            // A failed union sets the message that breaks the loop. The current
                            // accumulator and the inputs still queued are not added to
                            // finalResults.
                            errorMsgInProcess = coroutineError;
                        }
                        break;
                    // A source fully inside the accumulator adds nothing to the union, so it is
                    // removed and the scan restarts.
                    case InOutQueryResultType.SourceInsideCut:

                        // Source inside cut, keep cut and source goes out
                        // in this case source can be dispose from queue for being completely inside of cut object.

                        // (2) Remove current piece from the queue, the inside of other object shoudn't appear inside out union model
                        currentProcessKeyQueue.Remove(currenSourceKey);
                        // Restarts at 0 because removing an element shifts the later keys down by
                        // one.
                        sourceIndex = 0;

                        break;



                    // The accumulator lies inside this source, so the source becomes the
                    // accumulator and the old accumulator is discarded.
                    case InOutQueryResultType.CutInsideSource:

                        // Cut inside source, keep source and cut goes to next 
                        // in this case cut can be dispose from queue for being completely inside of source object.

                        // (3) replace next cut mesh with current source mesh, original cut mesh dispose.
                        nextProcessingId = tempCurrentSourceInput.UniqueId;
                        currentCutInput = tempCurrentSourceInput;

                        // The source is removed from the queue because it now serves as the
                        // accumulator.
                        currentProcessKeyQueue.Remove(nextProcessingId);
                        sourceIndex = 0;

                        break;
                    // The meshes are disjoint, so the source stays queued for a later accumulator.
                    case InOutQueryResultType.NoIntersection:
                        // Just go through to the next candidate mesh

                        // (4) Move to next source mesh

                        sourceIndex ++;
                        break;
                    // The enum name becomes the error text, which stops the loop.
                    case InOutQueryResultType.Unknown:
                    default:
                        // error 

                        errorMsgInProcess = inOutResult.ToString();
                        break;
                }

                // Leaves the loop on any error. The results collected so far still go through the
                // rebuild below.
                if (string.IsNullOrEmpty(errorMsgInProcess) == false)
                {
                    break;
                }

                // Yields one frame per step so the scan spreads over frames.
                yield return Timing.WaitForOneFrame;

                // if leftover is only 1 single body... no union needed to is only single body...
                if (currentProcessKeyQueue.Count == 0)
                {
                    // 1 original Cut mesh + 1 result union mesh = 2 final input mesh
                    TriangleMeshResult tempResult = new TriangleMeshResult(currentCutInput,false, false);
                    // No inputs remain, so the accumulator is emitted as the last body and the
                    // loop ends.
                    finalResults.Add(tempResult);        
                    
                    break;                 
                }
                else
                {
                    // The scan passed every remaining input without a merge or replacement, so the
                    // accumulator cannot grow further.
                    if (sourceIndex >= currentProcessKeyQueue.Count)
                    {
                        // Only one input remains, and it has already been found not to merge. Both
                        // it and the accumulator are emitted separately. For example, with A∪B
                        // merged first and C disjoint, the output is A∪B and C.
                        if (currentProcessKeyQueue.Count==1)
                        {
                            // 1 original Cut mesh + 1 leftover mesh, when it is last loop
                            if (currentCutInput.IsWorldSpace==false)
                            {
                                currentCutInput = MCutHelper.FromLocalToWorld(currentCutInput);
                            }

                            TriangleMeshResult endResult = new TriangleMeshResult(currentCutInput,false, false);
                            finalResults.Add(endResult);

                            var leftOverKey = currentProcessKeyQueue[0];
                            var leftOverInput = processCandidateDictionary[leftOverKey];

                            // Assuming vertices from source point are in world space
                            if (leftOverInput.IsWorldSpace == false)
                            {
                                leftOverInput = MCutHelper.FromLocalToWorld(leftOverInput);
                            }

                            TriangleMeshResult leftOverResult = new TriangleMeshResult(leftOverInput, false, false);
                            finalResults.Add(leftOverResult);
                            currentProcessKeyQueue.Remove(leftOverKey);

                            sourceIndex = 0;                           

                            break;
                        }
                        else
                        {
                            // Two or more inputs remain. The finished accumulator is emitted, and
                            // the first remaining input starts a new scan as the accumulator.
                            if (currentCutInput.IsWorldSpace==false)
                            {
                                currentCutInput = MCutHelper.FromLocalToWorld(currentCutInput);
                            }

                            TriangleMeshResult tempResult = new TriangleMeshResult(currentCutInput, false, false);
                            finalResults.Add(tempResult);

                            // (5) Reach the end of current process queue, use next one as cutter begin another loop...
                            var nextKey = currentProcessKeyQueue[0];
                            var nextInput = processCandidateDictionary[nextKey];

                            // Assuming vertices from source point are in world space
                            if (nextInput.IsWorldSpace == false)
                            {
                                nextInput = MCutHelper.FromLocalToWorld(nextInput);
                            }

                            currentCutInput = nextInput;
                            currentProcessKeyQueue.Remove(nextKey);

                            sourceIndex = 0;
                        }
                    }
                }   


            } // end of loop 
            

            // Cleared so the callback receives only this run's rebuilt bodies.
            ProcessedMeshResults.Clear();

            // Rebuild mesh for all results
            for (int queueIndex = 0; queueIndex < finalResults.Count; queueIndex ++)
            {
                // A cancel during the rebuild also ends the run with a null result.
                if (IsCancellingMultiCCUnion)
                {
                    errorMsgInProcess = "MultiCCUnion: Operation Cancelled...";

                    onMultiCCUnionComplete?.Invoke(null, errorMsgInProcess);
                    yield break;
                }

                TriangleMeshResult tempResult = finalResults[queueIndex];

                // Meshes are built here because the union steps passed autoRebuildMesh false.
                // Unlike MultiCCBoolean, there is no volume filter.
                MCutHelper.ValidateAndParseVertexData(tempResult);
                ObjToMeshHelper.RebuildMesh(ref tempResult);

                ProcessedMeshResults.Add(tempResult);
            }


            // On success errorMsgInProcess is empty. After an early error it carries the message
            // together with the bodies emitted before it.
            onMultiCCUnionComplete?.Invoke(ProcessedMeshResults, errorMsgInProcess);
        }



        /// <summary>
        /// Releases only the processing flag. OnAsyncBooleanComplete resets IsCancelling right
        /// after this callback returns.
        /// </summary>
        void OnMultiCCUnionPartialSuccess(List<TriangleMeshResult> retMeshes)
        {
            ProcessedMeshResults.Clear();
            ProcessedMeshResults = new List<TriangleMeshResult>(retMeshes);

            IsBooleanInternalProcessing = false;
        }

        /// <summary>
        /// Stores the message that MultiCCUnionInternal copies into errorMsgInProcess, which stops
        /// its loop.
        /// </summary>
        void OnMultiCCUnionPartialFailed(string errMsg)
        {
            coroutineError = errMsg;

            ProcessedMeshResults.Clear();
            IsBooleanInternalProcessing = false;
        }


        /// <summary>
        /// Exports the input as OBJ text, copies it to unmanaged ANSI memory and asks the native
        /// side for a connectivity verdict. Unlike the _Triangulated and _Polygon variants, it does
        /// not check HasInitialized.
        /// </summary>
        public  bool IsSingleConnectedComponent(MCutInput targetInput)
        {
            // Multiple CC check can only accept single obj, so merge all indexable to single model
            string modelString = MeshToObjHelper.ExportToObjStr(targetInput);

            // Writes the exported model to a debug file under MCutHelper.MCutDebugObjectPath with
            // a fixed name, so each call overwrites the previous one.
            MCutHelper.ExportWinDebugFile(System.IO.Path.Combine(MCutHelper.MCutDebugObjectPath,"SingleCCValidateInput.obj"), modelString);

            // convert old to new object for communication with library
            IntPtr objPtr = Marshal.StringToHGlobalAnsi(modelString);

            // Create a char pointer for server side...
            IntPtr returnStrPtr = IntPtr.Zero;
            string returnStr =  string.Empty;

            // The reply comes back through a native string pointer, which is converted to a
            // managed string on the next line.
            MCut_Wrapper_Dotnet.IsSingleConnectedComponent(objPtr, out returnStrPtr);

            MCutHelper.MarshalUnmananagedStr2ManagedStr(returnStrPtr, out returnStr);

            // clear memory after usage
            Marshal.FreeHGlobal(objPtr);

            // Only the exact reply "1" counts as one connected component. Any other reply,
            // including an empty one, returns false.
            return returnStr == "1" ? true : false;
        }

        /// <summary>
        /// Works the same way as IsSingleConnectedComponent, but builds the OBJ text from a
        /// GameObject.
        /// </summary>
        public bool IsSingleConnectedComponent_GO(GameObject srcGameObject)
        {
            // Multiple CC check can only accept single obj, so merge all indexable to single model
            string modelString = MeshToObjHelper.ExportToObjStr(srcGameObject);

            MCutHelper.ExportWinDebugFile(System.IO.Path.Combine(MCutHelper.MCutDebugObjectPath,"SingleCCValidateInput.obj"), modelString);

            // convert old to new object for communication with library
            IntPtr objPtr = Marshal.StringToHGlobalAnsi(modelString);

            // Create a char pointer for server side...
            IntPtr returnStrPtr = IntPtr.Zero;
            string returnStr = string.Empty;

            MCut_Wrapper_Dotnet.IsSingleConnectedComponent(objPtr, out returnStrPtr);

            MCutHelper.MarshalUnmananagedStr2ManagedStr(returnStrPtr, out returnStr);

            // clear memory after usage
            Marshal.FreeHGlobal(objPtr);

            return returnStr == "1" ? true : false;
        }

        /// <summary>
        /// Returns false until Start has registered the native callback. Otherwise it builds OBJ
        /// text from raw vertices and a flat triangle index array.
        /// </summary>
        public  bool IsSingleConnectedComponent_Triangulated(Vector3[] targetVerts, int[] triangulatedIndices)
        {
            if (HasInitialized == false)
            {
                return false;
            }

            // The flat index list is converted with a group size of 3 into the nested list form
            // the OBJ exporter takes.
            ConversionHelper.ConvertToListList(triangulatedIndices.ToList(), 3, out List< List<int> > targetTriangles);
            // Vector3 positions are converted into a list of doubles for the exporter.
            List<double> convertedVerts = ConversionHelper.ConvertToDoubleList(targetVerts.ToList());

            string modelString = MeshToObjHelper.ExportToObjStr("SingleConnectComponentCheckExport",
                true,null,convertedVerts,targetTriangles);

            // convert old to new object for communication with library
            IntPtr objPtr = Marshal.StringToHGlobalAnsi(modelString);

            // Create a char pointer for server side...
            IntPtr returnStrPtr = IntPtr.Zero;
            string returnStr =  string.Empty;

            MCut_Wrapper_Dotnet.IsSingleConnectedComponent(objPtr, out returnStrPtr);

            MCutHelper.MarshalUnmananagedStr2ManagedStr(returnStrPtr, out returnStr);

            // clear memory after usage
            Marshal.FreeHGlobal(objPtr);

            return returnStr == "1" ? true : false;
        }

        /// <summary>
        /// Works like the _Triangulated variant, but the face lists are passed to the exporter
        /// unchanged.
        /// </summary>
        public bool IsSingleConnectedComponent_Polygon(Vector3[] targetVerts, List<List<int>> targetTriangles)
        {
            if (HasInitialized == false)
            {
                return false;
            }

            List<double> convertedVerts = ConversionHelper.ConvertToDoubleList(targetVerts.ToList());

            string modelString = MeshToObjHelper.ExportToObjStr("SingleConnectComponentCheckExport",
                true, null, convertedVerts, targetTriangles);

            // convert old to new object for communication with library
            IntPtr objPtr = Marshal.StringToHGlobalAnsi(modelString);

            // Create a char pointer for server side...
            IntPtr returnStrPtr = IntPtr.Zero;
            string returnStr = string.Empty; 

            MCut_Wrapper_Dotnet.IsSingleConnectedComponent(objPtr, out returnStrPtr);

            MCutHelper.MarshalUnmananagedStr2ManagedStr(returnStrPtr, out returnStr);

            // clear memory after usage
            Marshal.FreeHGlobal(objPtr);

            return returnStr == "1" ? true : false;
        }

        /// <summary>
        /// Classifies how the two meshes relate in space, using the native dispatch result. Set
        /// ignoreValidation to true only when the caller has already run ValidateInput on both
        /// inputs.
        /// </summary>
        public InOutQueryResultType InOutQuery(MCutInput srcInput, MCutInput cutInput, McutVersionType mcutVersionType, bool ignoreValidation = false)
        {
            string srcObjStr = string.Empty;
            string cutObjStr =string.Empty;

            if (ignoreValidation == false)
            {
                // Use to sure an explicit convert in most of the situations
                srcInput = MCutHelper.ValidateInput(srcInput, true);
                cutInput = MCutHelper.ValidateInput(cutInput, true);
            }


            // Apply the mesh model to mcut c++ invoke
            srcObjStr = MeshToObjHelper.ExportToObjStr(srcInput);
            cutObjStr = MeshToObjHelper.ExportToObjStr(cutInput);

            // Debug purpose only...
            string dataPath = Application.persistentDataPath;
            // Both debug files use fixed names under persistentDataPath, so each query overwrites
            // the previous pair.
            string srcOut_path = System.IO.Path.Combine(dataPath, "MCut_Src.obj");
            string cutOut_path = System.IO.Path.Combine(dataPath, "MCut_Cut.obj");

            // Debug purpose only...
            MCutHelper.ExportWinDebugFile(srcOut_path, srcObjStr);
            MCutHelper.ExportWinDebugFile(cutOut_path, cutObjStr);

            // convert old to new object for communication with library
            IntPtr srcObjPtr = Marshal.StringToHGlobalAnsi(srcObjStr);
            IntPtr cutObjPtr = Marshal.StringToHGlobalAnsi(cutObjStr);

            // Create a char pointer for server side...
            IntPtr returnStrPtr = IntPtr.Zero;
            string returnStr =  string.Empty;

            // The boolean argument is true only for McutVersionType.ImprovedV1, and the reply is a
            // dispatch-type name.
            MCut_Wrapper_Dotnet.InOutQuery(srcObjPtr, cutObjPtr, mcutVersionType == McutVersionType.ImprovedV1, out returnStrPtr);

            MCutHelper.MarshalUnmananagedStr2ManagedStr(returnStrPtr, out returnStr);

            // clear memory after usage
            Marshal.FreeHGlobal(srcObjPtr);
            Marshal.FreeHGlobal(cutObjPtr);

            // Maps the native dispatch names onto the enum. Any other reply, including an empty
            // one, becomes Unknown.
            switch (returnStr)
            {
                case "MC_DISPATCH_INTERSECTION_TYPE_STANDARD":
                    return InOutQueryResultType.StandardIntersection;
                case "MC_DISPATCH_INTERSECTION_TYPE_INSIDE_CUTMESH":
                    return InOutQueryResultType.SourceInsideCut;
                case "MC_DISPATCH_INTERSECTION_TYPE_INSIDE_SOURCEMESH":
                    return InOutQueryResultType.CutInsideSource;
                case "MC_DISPATCH_INTERSECTION_TYPE_NONE":
                    return InOutQueryResultType.NoIntersection;
                default:
                    return InOutQueryResultType.Unknown;
            }
        }
    }
}
