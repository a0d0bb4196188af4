/*
 * Holds one photo's ids, URLs and accepted flag, together with its downloaded thumbnail and
 * full-size textures. SetPhoto stores a texture in one of the two slots and raises
 * onPhotoChangedE.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
  public class PhotoInfo
  {
    public delegate void PhotoChangeHandler();

    public int photoUID;

    public int ownerUID = -1;

    public string photoUrl = "";

    public string thumbnailUrl = "";

    public bool isAccepted;

    public Texture2D photoThumbnail;

    public Texture2D photoHiRes;

    public PhotoInfo()
    {
    }

    public PhotoInfo(int nPhotoUID, int nOwnerUID, string sPhotoUrl, string sThumbnailUrl, bool bIsAccepted = false)
    {
      photoUID = nPhotoUID;
      ownerUID = nOwnerUID;
      photoUrl = sPhotoUrl;
      thumbnailUrl = sThumbnailUrl;
      isAccepted = bIsAccepted;
    }

    public void SetPhoto(Texture2D photo, bool isThumbnail)
    {
      if (isThumbnail)
      {
        photoThumbnail = photo;
      }
      else
      {
        photoHiRes = photo;
      }
      // Handlers get no arguments and must read the texture fields themselves; the event fires for
      // either slot.
      if (this.onPhotoChangedE != null)
      {
        this.onPhotoChangedE();
      }
    }

    public event PhotoChangeHandler onPhotoChangedE;
  }
}
