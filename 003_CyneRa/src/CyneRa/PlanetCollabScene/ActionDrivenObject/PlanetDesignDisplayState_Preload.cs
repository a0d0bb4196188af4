/*
 * Handles the reply to a preview request for the design this state targets, then decides whether
 * the cached merged mesh can be reused. On success it loads the design data, prepares the canvas,
 * marks the cache stale or fresh in the shared settings, sets the design on the canvas and stores
 * it on the local blackboard before signalling completion. A failed reply or missing design data
 * logs an error and signals completion with false.
 */
using System.IO;
using CyneRa.Common;
using CyneRa.Legacy;
using CyneRa.PlanetCollabScene.DataCaching;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.ActionDrivenObject
{
    public class PlanetDesignDisplayState_Preload : DesignDisplayState_Preload
    {
        protected override void OnPrewviewDesignReplyListener(string designID, bool status)
        {
            // Replies carrying another design ID are ignored.
            if (this._targetDesignID != designID)
                return;
            if (!status)
            {
                Debug.LogError("[DesignDisplayFSM]: preview design " + designID + " failed...");
                this._localEventNotifier.NotifyEvent("OnStateComplete", false);
            }
            else
            {
                // The preview reply only reports status; the design data itself is fetched here.
                this._designToLoad = DesignManager.Instance.GetDesign(this._targetDesignID);
                if (this._designToLoad == null)
                {
                    Debug.LogError("[DesignDisplayFSM]: design " + designID + " data not found...");
                    this._localEventNotifier.NotifyEvent("OnStateComplete", false);
                }
                else
                {
                    if (!this.InitCanvas())
                    {
                        Debug.LogError("[DesignDisplayFSM]: design " + designID + " data not found...");
                    }
                    else
                    {
                        // The cache flag is published before the design is set on the canvas, so
                        // the settings are on the blackboard by the time completion is signalled.
                        ValidateLocalCaches(_designToLoad);
                        _shapeCanvas.SetDesign(this._designToLoad);
                        this._localDataBlackBoard.TryAddData("DesignDisplayFSM_DesignInfo", this._designToLoad);
                        this._localEventNotifier.NotifyEvent("OnStateComplete", true);
                    }
                }
            }
        }

        /// <summary>
        /// Sets forceRegenerate and republishes the settings under "DesignDisplayFSM_Settings" on
        /// every path. Regeneration is forced when the LOD-0 merged mesh path is empty, its file is
        /// missing, or the file was last written before the design's modificationDate. For example,
        /// a cache file written before the design's latest edit is rebuilt, and one written after
        /// it is reused.
        /// </summary>
        private void ValidateLocalCaches(DesignInfo targetDesign)
        {
            string mergedMeshLODPath = PlanetCollabDataCachingHelper.GetMergedMeshLODPath(targetDesign.globalUID, 0);
            if (string.IsNullOrEmpty(mergedMeshLODPath) || !File.Exists(mergedMeshLODPath))
            {
                _localSettings.forceRegenerate = true;
                this._localDataBlackBoard.TryAddData("DesignDisplayFSM_Settings", _localSettings);
                return;
            }
            if (File.GetLastWriteTime(mergedMeshLODPath) < targetDesign.modificationDate)
            {
                _localSettings.forceRegenerate = true;
                this._localDataBlackBoard.TryAddData("DesignDisplayFSM_Settings", _localSettings);
                return;
            }
            _localSettings.forceRegenerate = false;
            this._localDataBlackBoard.TryAddData("DesignDisplayFSM_Settings", _localSettings);
        }
    }
}
