/*
 * Bundles what an image-related web request needs, with each constructor filling a different
 * subset and setting purpose to say which. "GetCoverPicture" carries design info, thumbnail and
 * save flags and a receiver. "LoadTextureWWW" carries a location, texture and design ids, three
 * texture-kind flags and a receiver. The remaining constructor takes its purpose from the caller,
 * with a target UI texture and a mesh UID. The request and data fields are never set by any
 * constructor.
 */
using System.Net;
using UnityEngine;


namespace CyneRa.Legacy
{
    public class RequestWithImage
    {
        public HttpWebRequest request;
        public byte[] data;

        public DesignInfo canvasInfo;

        public bool bIsThumbnail;
        public bool bSaveDesign;
        public GameObject pReceiver;

        // path and www for downloading textures
        public string completePath;
        public UITexture uiTexture;
        public string purpose; //LoadTextureWWW, Other
        public string sLocation;
        public string sTextureId;
        public string sMeshUID;
        public string sDesignId;
        public bool bIsLoadPanelTexture, bIsThumbnailTexture, bIsPhoto;

        public RequestWithImage(DesignInfo canvasInfo, bool bIsThumbnail, bool bSaveDesign, GameObject pReceiver)
        {
            purpose = "GetCoverPicture";
            this.canvasInfo = canvasInfo;
            this.bIsThumbnail = bIsThumbnail;
            this.bSaveDesign = bSaveDesign;
            this.pReceiver = pReceiver;
        }

        /// <summary>
        /// The location goes into completePath here, not sLocation, which only the third
        /// constructor fills.
        /// </summary>
        public RequestWithImage(string sLocation, UITexture tex, string purpose, string meshUID)
        {
            this.purpose = purpose;
            completePath = sLocation;
            uiTexture = tex;
            this.sMeshUID = meshUID;
        }

        public RequestWithImage(string sLocation, string sTextureId, string sDesignId, bool bIsLoadPanelTexture,
            bool bIsThumbnailTexture, bool bIsPhoto,
            GameObject pReceiver)
        {
            purpose = "LoadTextureWWW";
            this.sLocation = sLocation;
            this.sTextureId = sTextureId;
            this.sDesignId = sDesignId;
            this.bIsLoadPanelTexture = bIsLoadPanelTexture;
            this.bIsThumbnailTexture = bIsThumbnailTexture;
            this.bIsPhoto = bIsPhoto;
            this.pReceiver = pReceiver;
        }
    }
}
